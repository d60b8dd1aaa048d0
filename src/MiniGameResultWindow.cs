/*
 * Each time the object is enabled, it scales the window through the configured steps in order and
 * raises an event when the last step finishes.
 */
using System;
using DG.Tweening;
using Peldedex.Logs;
using UnityEngine;
using UnityEngine.Events;

public class MiniGameResultWindow : MonoBehaviour
{
    // for each entry in _scaleSteps.Sequence.Append(transform.DOScale(transform, entry.Scale, entry.Duration))
    [SerializeField]
    private ScaleTween[] _scaleSteps;
    
    private Sequence _scaleSequence;

    [SerializeField]
    private UnityEvent _onSequenceComplete;

    private void OnEnable()
    {
        // A sequence still running from an earlier enable is left alone; the field is cleared only
        // on completion, which lets a later enable start again.
        if (_scaleSequence != null)
        {
            this.PostWarning("Already scaling mini game result window, something might've gone wrong");
            return;
        }

        _scaleSequence = DOTween.Sequence();

        foreach (ScaleTween window in _scaleSteps)
        {
            Tween scaleWindow = transform.DOScale(window.Scale, window.Duration);

            _scaleSequence.Append(scaleWindow);
        }

        _scaleSequence.OnComplete(ThrowCompleteEvent);
        _scaleSequence.Play();
    }

    private void ThrowCompleteEvent()
    {
        _scaleSequence = null;

        _onSequenceComplete?.Invoke();
    }
}

/// <summary>
/// One step holds a target scale and the seconds taken to reach it.
/// </summary>
[Serializable]
public class ScaleTween
{
    public Vector3 Scale;
    public float Duration;
}
