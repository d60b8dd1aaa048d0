/*
 * Drives the shaker's shaking motion with DOTween and lets outside code fade its sprites.
 * ShakeForTime builds a separate sequence of yoyo-looped random moves and rotations that raises
 * the shake-hit event. ChangeOrientation and StopShake share the _shakeSequence field: one loops
 * endlessly, the other kills it and tweens back to the pose recorded in Start. Element 0 of
 * _shakerElements is the top, and the NonTop methods fade only the rest.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;
using System;

/// <summary>
/// Allows the shaker to shake and hit all the points.
/// </summary>
public class MiniGameShaker : MonoBehaviour, IHaveMultipleFadeableSpriteRenderers
{
    [SerializeField] private float _overallShakeDuration = 0.3f;
    [SerializeField] private float _shakeDistanceMultiplier = 0.5f;
    [SerializeField] private float _rotation = 20f;
    [SerializeField] private UnityEvent _onShakeHit = null;
    [SerializeField] private ParticleSystem _backgroundEffect = null;
    [SerializeField] private SpriteRenderer[] _shakerElements = null;

    private Vector2 _startPosition = Vector2.zero;

    private Sequence _shakeSequence;

    private void Start()
    {
        // Stored as a Vector2, so z is dropped and StopShake returns the shaker to z = 0.
        _startPosition = transform.position;
    }

    /// <summary>
    /// Method to shake. A sequence of animation is looped a set amount of times - each which spawns a new one each loop.
    /// </summary>
    /// <param name="delay"></param>
    /// <param name="time"></param>
    /// <param name="shakesBeforeOrientationChange"></param>
    /// <param name="totalAmountOfShakes"></param>
    /// <returns></returns>
    public Sequence ShakeForTime(float delay, float time, int shakesBeforeOrientationChange, int totalAmountOfShakes)
    {
        Sequence sequence = DOTween.Sequence();
        sequence.AppendInterval(delay);
        // Integer division gives the number of micro sequences: 50 shakes at 5 per change gives
        // 10, and 52 would also give 10 because the remainder is lost. A value of zero here throws
        // DivideByZeroException.
        for (int i = 0; i < totalAmountOfShakes / shakesBeforeOrientationChange; i++)
        {
            Sequence micro = DOTween.Sequence();
            // Each step takes time / totalAmountOfShakes, so 3 seconds over 50 shakes gives 0.06
            // s; 10 micros of 5 loops each fill 3 s. The target is picked when the sequence is
            // built, from the position at call time.
            Tween move = transform.DOMove(GetMoveTarget(), time / totalAmountOfShakes);
            Tween rotate = transform.DORotate(SetRotationTarget(), time / totalAmountOfShakes);
            micro.Insert(0, move);
            micro.Insert(0, rotate);
            micro.InsertCallback(0, CallShakeHit);
            micro.SetLoops(shakesBeforeOrientationChange, LoopType.Yoyo);
            sequence.Append(micro);
        }
        return sequence;
    }

    public void HideBackground()
    {
        var m = _backgroundEffect.main;
        m.loop = false;
    }

    private void CallShakeHit()
    {
        _onShakeHit?.Invoke();
    }


    /// <summary>
    /// Alternate way of shaking that always shakes. Was useful in testing.
    /// </summary>
    public void ChangeOrientation()
    {
        _shakeSequence.Kill();
        _shakeSequence = DOTween.Sequence();
        Tween move = transform.DOMove(GetMoveTarget(), _overallShakeDuration);
        Tween rotate = transform.DORotate(SetRotationTarget(), _overallShakeDuration);
        _shakeSequence.Insert(0, move);
        _shakeSequence.Insert(0, rotate);
        // A loop count of -1 repeats until StopShake or another ChangeOrientation kills it.
        _shakeSequence.SetLoops(-1, LoopType.Yoyo);
        _shakeSequence.Play();
    }

    private Vector3 GetMoveTarget()
    {
        // The random offset lies within a circle of radius _shakeDistanceMultiplier, so up to 0.5
        // units with the default.
        return transform.position + (Vector3)UnityEngine.Random.insideUnitCircle * _shakeDistanceMultiplier;
    }
    private Vector3 SetRotationTarget()
    {
        return new Vector3(0, 0, UnityEngine.Random.Range(-_rotation, _rotation));
    }

    public void StopShake(bool discard)
    {
        StopShake();
    }

    public void StopShake()
    {
        _shakeSequence.Kill();

        Sequence backToStart = DOTween.Sequence();
        Tween move = transform.DOMove(_startPosition, _overallShakeDuration);
        Tween rotate = transform.DORotate(Vector3.zero, _overallShakeDuration);
        backToStart.Insert(0, move);
        backToStart.Insert(0, rotate);

        backToStart.Play();
    }

    public float GetAlpha()
    {
        // Reads only the first sprite and expects all sprites to share its alpha, since SetAlpha
        // writes the same value to each.
        return _shakerElements[0].color.a;
    }

    public void SetAlpha(float alpha)
    {
        foreach (var s in _shakerElements)
        {
            SetAlpha(s, alpha);
        }
    }

    public float GetAlphaNonTop()
    {
        // Reads element 1, so the array needs at least two sprites.
        return _shakerElements[1].color.a;
    }
    public void SetAlphaNonTop(float alpha)
    {
        for (int i = 1; i < _shakerElements.Length; i++)
        {
            SetAlpha(_shakerElements[i], alpha);
        }
    }
    private void SetAlpha(SpriteRenderer sprite, float alpha)
    {
        Color color = sprite.color;
        color.a = alpha;
        sprite.color = color;
    }

    public SpriteRenderer GetTop()
    {
        return _shakerElements[0];
    }
}
