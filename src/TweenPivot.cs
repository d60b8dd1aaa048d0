/*
 * Animates a RectTransform's pivot to an end value, or back to a start value, with DOTween. When
 * the tween finishes, it raises the UnityEvent for that direction.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using DG.Tweening;
using UnityEngine.Events;

public class TweenPivot : MonoBehaviour
{
    [SerializeField] private RectTransform _target;
    [SerializeField] private float _duration = 1;
    [SerializeField] private Vector2 _startPivot;
    [SerializeField] private Vector2 _endPivot;
    [SerializeField] private UnityEvent _onPlayEnded;
    [SerializeField] private UnityEvent _onReverseEnded;
    private Tween _currentTween;

    public void Play()
    {
        StartCoroutine(PlayAsync());
    }

    public void Reverse()
    {
        StartCoroutine(PlayAsync(true));
    }

    IEnumerator PlayAsync(bool reverse = false)
    {
        // The tween starts from the current pivot, so reversing part way goes back from wherever
        // the pivot is.
        _currentTween = _target.DOPivot(reverse ? _startPivot : _endPivot, _duration);
        // WaitForCompletion also returns when the tween is killed, so the ended event fires in
        // that case too.
        yield return _currentTween.WaitForCompletion();
        if (reverse)
        {
            _onReverseEnded.Invoke();
        }
        else
        {
            _onPlayEnded.Invoke();
        }
    }
}
