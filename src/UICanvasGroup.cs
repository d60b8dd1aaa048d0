/*
 * Fades a CanvasGroup's alpha toward 0 or 1: Show and Hide set the target and restart progress,
 * and Update, which runs only while this component is enabled, lerps from the alpha captured at
 * the start. Reaching the target disables the component, which is how the coroutine versions
 * detect that the fade is done. The immediate variants set alpha directly, and SetInteractable
 * toggles input and raycast blocking.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;

[RequireComponent(typeof(CanvasGroup))]
public class UICanvasGroup : MonoBehaviour
{
    #region Fields

    private CanvasGroup _canvasGroup;
    
    [SerializeField] private bool _disableOnAlphaZero;

    private float _targetAlpha = 1;

    private float _changeStartValue;
    
    [SerializeField]
    [FormerlySerializedAs("_alphaSmoothTime")]
    private float _alphaChangeVelocity = 0.5f;
    private float _progress;

    private float _startingAlpha = 1;

    #endregion

    #region Properties

    public float Alpha => _canvasGroup.alpha;

    #endregion

    #region MonoBehaviour

    private void Awake()
    {
        SetCanvasGroup();

        _startingAlpha = _canvasGroup.alpha;
        _targetAlpha = _canvasGroup.alpha;
    }

    private void Update()
    {
        UpdateAlpha();
    }

    //Must always start before showing anything
    private void StartChange()
    {
        enabled = true;

        _changeStartValue = _canvasGroup.alpha;
        // Starting from the current alpha lets a fade reverse midway from where it is.
        _progress = 0;
    }

    public void ShowCanvas()
    {
        // Activated first, since a hidden canvas may have been deactivated through
        // _disableOnAlphaZero.
        gameObject.SetActive(true);
        SetCanvasGroup();

        _targetAlpha = 1;
        StartChange();
    }

    public void HideCanvas()
    {
        _targetAlpha = 0;
        StartChange();
    }

    public void ShowCanvasImmediate()
    {
        SetCanvasGroup();
        _targetAlpha = 1;
        _canvasGroup.alpha = _targetAlpha;
    }

    public void HideCanvasImmediate()
    {
        SetCanvasGroup();
        _targetAlpha = 0;
        _canvasGroup.alpha = _targetAlpha;
        
        if (_disableOnAlphaZero)
            gameObject.SetActive(false);
    }

    private void UpdateAlpha()
    {
        // Within Mathf.Approximately's tolerance the fade ends and alpha is snapped exactly to the
        // target.
        if (Mathf.Approximately(_targetAlpha, _canvasGroup.alpha))
        {
            // Disables the Clip Rect mask on a buy due to a Scroll Rect having a small inertia when in a disabled state
            if (Mathf.Approximately(_targetAlpha, 0) && _disableOnAlphaZero)
                gameObject.SetActive(false);

            _canvasGroup.alpha = _targetAlpha;
            enabled = false;
            return;
        }

        // Example: from 1 to 0 at velocity 0.5 and 60 fps, progress grows about 0.0083 per frame
        // and reaches 1 after about 120 frames; Lerp clamps progress beyond 1.
        _canvasGroup.alpha = Mathf.Lerp(_changeStartValue, _targetAlpha, _progress += _alphaChangeVelocity * Time.deltaTime);
    }

    /// <summary>
    /// Increases from 0 to 1 alpha
    /// </summary>
    public IEnumerator ShowCanvasEnumerator()
    {
        yield return SmoothAlphaCanvasEnumerator(1);
    }

    /// <summary>
    /// Decreases from 1 to 0 alpha
    /// </summary>
    public IEnumerator HideCanvasEnumerator()
    {
        yield return SmoothAlphaCanvasEnumerator(0);
    }

    private IEnumerator SmoothAlphaCanvasEnumerator(float target)
    {
        _targetAlpha = target;
        StartChange();

        // Waits on enabled, which UpdateAlpha clears once the target is reached.
        WaitUntil waitTillDone = new WaitUntil(() => enabled == false);
        
        yield return waitTillDone;
    }

    #endregion

    #region Utility Methods

    private void SetCanvasGroup()
    {
        if (_canvasGroup == null)
        {
            _canvasGroup = GetComponent<CanvasGroup>();
        }
    }

    public void SetInteractable(bool interact)
    {
        SetCanvasGroup();

        _canvasGroup.interactable = interact;
        // blocksRaycasts follows interactable, so a non-interactive group also lets clicks pass
        // through.
        _canvasGroup.blocksRaycasts = interact;
    }

    #endregion
}
