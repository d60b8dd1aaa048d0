/*
 * Slides a RectTransform's anchored position toward a target over time, and pushes made during a
 * slide add to the pending target. The component stays disabled except while a slide runs, so
 * Update only advances an active slide.
 */
using UnityEngine;

public class UIPushable : MonoBehaviour
{
    [SerializeField]
    private float       _durationPerPush    = 1f;

    [SerializeField]
    private RectTransform _targetTransform;

    private float       _remainingDuration;
    private float       _totalDuration;

    Vector2     _startPosition      = Vector2.zero;
    Vector2     _targetPosition     = Vector2.zero;

    private void Awake()
    {
        enabled = false;
    }

    public void PushInDirection(Vector2 direction, bool addFullDuration = true)
    {
        _startPosition = _targetTransform.anchoredPosition;

        if (!enabled)
        {
            _targetPosition = _startPosition;
        }

        // If idle, the target is first reset to the current position. During a slide the direction
        // adds to the remaining target, so two pushes of (0, 80) end 160 away.
        _targetPosition += direction;

        if (addFullDuration)
        {
            _remainingDuration += _durationPerPush;
        }
        else
        {
            _remainingDuration = _durationPerPush;
        }

        _totalDuration = _remainingDuration;

        enabled = true;
    }

    private void Update()
    {
        _remainingDuration -= Time.deltaTime;
        // The ratio runs from 1 to 0. SmoothStep clamps it, so a negative remainder on the last
        // frame lands exactly on the target.
        Vector2 newPosition = Vector2.Lerp(_targetPosition, _startPosition, Mathf.SmoothStep(0f, 1f, (_remainingDuration / _totalDuration)));
        _targetTransform.anchoredPosition = newPosition;

        if (_remainingDuration <= 0f)
        {
            _remainingDuration = 0f;
            enabled = false;
        }
    }
}
