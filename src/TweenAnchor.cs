/*
 * Slides a RectTransform's anchors between a start pair and an end pair over a set duration. Play
 * runs forward and Reverse runs back, each raising its own event when it finishes.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

public class TweenAnchor : MonoBehaviour
{
    [SerializeField]
    private RectTransform _target;
    [SerializeField]
    private Vector2 _startAnchorMin;
    [SerializeField]
    private Vector2 _endAnchorMin;
    [SerializeField]
    private Vector2 _startAnchorMax;
    [SerializeField]
    private Vector2 _endAnchorMax;
    [SerializeField]
    private float _duration = 1f;
    [SerializeField]
    private bool _lockX;
    [SerializeField]
    private bool _lockY;

    [SerializeField]
    private UnityEvent _onPlayEnded;
    [SerializeField]
    private UnityEvent _onReverseEnded;

    private Tween _currentTween;

    private void Start()
    {
        // A locked axis copies the current anchor values into both the start and end pairs, so
        // tweens leave that axis where it is.
        if (_lockX)
        {
            _startAnchorMin.x = _target.anchorMin.x;
            _startAnchorMax.x = _target.anchorMax.x;
            _endAnchorMin.x = _target.anchorMin.x;
            _endAnchorMax.x = _target.anchorMax.x;
        }

        if (_lockY)
        {
            _startAnchorMin.y = _target.anchorMin.y;
            _startAnchorMax.y = _target.anchorMax.y;
            _endAnchorMin.y = _target.anchorMin.y;
            _endAnchorMax.y = _target.anchorMax.y;
        }
    }

    public void Play()
    {
        StartCoroutine(PlayAsync());
    }

    public void Reverse()
    {
        StartCoroutine(PlayAsync(true));
    }

    private IEnumerator PlayAsync(bool reverse = false)
    {
        //min always first to avoid combination errors
        _currentTween = _target.DOAnchorMin(reverse ? _startAnchorMin : _endAnchorMin, _duration);
        // Both tweens start at once with the same duration. Only the anchorMax tween is kept and
        // waited on, and it ends together with the anchorMin one.
        _currentTween = _target.DOAnchorMax(reverse ? _startAnchorMax : _endAnchorMax, _duration);
        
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
