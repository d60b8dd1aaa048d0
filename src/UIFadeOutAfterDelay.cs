/*
 * On enable, waits the delay, then fades the group's alpha to zero over _timeToFade and calls
 * OnFadeComplete; the coroutines run through CoroutineAssistant.
 */
using UnityEngine;
using UnityEngine.Events;

public class UIFadeOutAfterDelay : MonoBehaviour
{
    [SerializeField] private float _delayBeforeFade = 15f;
    [SerializeField] private float _timeToFade = 1.5f;
    [SerializeField] private CanvasGroup _fadeGroup = null;

    public UnityAction<UIFadeOutAfterDelay> OnFadeComplete
    {
        get;
        set;
    }

    private Coroutine _startFadeRoutine = null;
    private Coroutine _fadeRoutine = null;

    private void OnEnable()
    {
        // A wait that is already pending is not restarted by a second enable.
        if (_startFadeRoutine == null)
        {
            _startFadeRoutine = CoroutineAssistant.AssistCoroutine(DelayedStartFading());
        }
    }

    private System.Collections.IEnumerator DelayedStartFading()
    {
        yield return new WaitForSeconds(_delayBeforeFade);

        // Cleared first so StartFade does not stop this routine while it is running.
        _startFadeRoutine = null;
        StartFade();


    }

    private void StartFade()
    {
        // Stops a running fade and any pending wait so only one fade drives alpha.
        if (_fadeRoutine != null)
        {
            StopCoroutine(_fadeRoutine);
            _fadeRoutine = null;
        }

        if (_startFadeRoutine != null)
        {
            StopCoroutine(_startFadeRoutine);
            _startFadeRoutine = null;
        }

        _fadeRoutine = CoroutineAssistant.AssistCoroutine(TimedFade());
    }

    private System.Collections.IEnumerator TimedFade()
    {
        float remainingTime = _timeToFade;

        while (remainingTime > 0f)
        {
            remainingTime -= Time.deltaTime;

            // Alpha follows remaining time over total time: with 1.5 s, 0.75 s in it is 0.5.
            _fadeGroup.alpha = Mathf.Clamp01(remainingTime / _timeToFade);

            yield return null;
        }

        _fadeGroup.alpha = 0f;

        _fadeRoutine = null;
        OnFadeComplete?.Invoke(this);
    }
}
