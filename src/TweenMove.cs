/*
 * Moves a transform with DOTween to a target transform's position and back to the position it had
 * when it was set, in world or local space. Only one tween is tracked at a time, and starting a
 * new move kills the previous one. Completion or cancellation fires the matching UnityEvent and
 * clears the tween, so IsMoving turns false.
 */
using UnityEngine;

using DG.Tweening;
using UnityEngine.Events;

public class TweenMove : MonoBehaviour
{
    [SerializeField] private Transform _moveTransform;
    [SerializeField] private float _movementDuration = 1f;
    private Tweener _movementTween;
    [SerializeField] private Transform _targetPosition;
    private Vector3 _startPosition = Vector3.zero;
    [SerializeField] private bool _local;
    [SerializeField] private UnityEvent _onTweenComplete, _onTweenCancelled;

    public void SetTarget(Transform target)
    {
        // The start position is recorded here, so Return goes back to where the transform was when
        // it was set, not to where it was before the last move.
        _moveTransform = target;
        if (_local)
        {
            _startPosition = _moveTransform.localPosition;
        }
        else
        {
            _startPosition = _moveTransform.position;
        }
    }

    private void Awake()
    {
        if (_moveTransform != null)
        {
            SetTarget(_moveTransform);
        }
    }

    public void SetDuration(float duration)
    {
        _movementDuration = duration;
    }

    public bool IsMoving()
    {
        return _movementTween != null;
    }

    public void StartMovement()
    {
        if(_moveTransform == null)
        {
            // With no transform assigned, this object itself is moved and its current position
            // becomes the start.
            SetTarget(transform);
        }
        // Killing the old tween runs its OnKill while it still equals _movementTween, so a
        // replaced move raises the cancelled event.
        _movementTween?.Kill();
        if (_local)
        {
            // The target position is read once, so a target that moves later is not followed.
            _movementTween = _moveTransform.DOLocalMove(_targetPosition.localPosition, _movementDuration);
        }
        else
        {
            _movementTween = _moveTransform.DOMove(_targetPosition.position, _movementDuration);
        }
        _movementTween.OnComplete(ThrowEventOnMovementComplete);
        Tweener tween = _movementTween;
        // Capturing the tween lets the callback tell whether it is still the current one. After a
        // normal finish, OnComplete has already cleared the field, so the automatic kill that
        // follows raises no cancelled event.
        _movementTween.OnKill(() => { if (_movementTween == tween) ThrowEventOnMovementKill(); });
        _movementTween.Play();
    }

    public void Return()
    {
        // Return needs a transform already set by Awake, SetTarget or an earlier StartMovement.
        _movementTween?.Kill();
        if (_local)
        {
            _movementTween = _moveTransform.DOLocalMove(_startPosition, _movementDuration);
        }
        else
        {
            _movementTween = _moveTransform.DOMove(_startPosition, _movementDuration);
        }
        _movementTween.OnComplete(ThrowEventOnMovementComplete);
        Tweener tween = _movementTween;
        _movementTween.OnKill(() => { if (_movementTween == tween) ThrowEventOnMovementKill(); });
        _movementTween.Play();
    }

    void ThrowEventOnMovementComplete()
    {
        _movementTween = null;
        _onTweenComplete?.Invoke();
    }

    void ThrowEventOnMovementKill()
    {
        _movementTween = null;
        _onTweenCancelled?.Invoke();
    }

}
