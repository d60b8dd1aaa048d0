using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Transition sequences should be derivatives of this, acts as a base
/// for frequently re-used functions
/// </summary>
public class TransitionSequence : MonoBehaviour
{
    /// <summary>
    /// Indicates if the sequence has been played
    /// </summary>
    public bool HasPlayed
    {
        get;
        private set;
    }

    /// <summary>
    /// Tween sequence for this
    /// </summary>
    protected Sequence _sequence;

    /// <summary>
    /// Callbacks to invoke on complete
    /// </summary>
    protected List<TweenCallback> _onCompleteCallbacks;

#region APPENDERS

    /// <summary>
    /// Starts the sequence, if we already have one,return false
    /// </summary>
    /// <returns>Boolean indicating if we have a sequence</returns>
    public virtual bool StartSequence()
    {
        // Returns false while a sequence is still running, which callers use as a guard against
        // starting twice; a sequence killed before it completed no longer blocks.
        if (_sequence != null && _sequence.IsActive())
        {
            return false;
        }

        _sequence = DOTween.Sequence();

        // Created paused so callers can append steps before playing; on completion ClearSequence
        // runs the stored callbacks.
        _sequence.Pause().OnComplete(ClearSequence);

        return true;
    }
    
    /// <summary>
    /// Fade a sprite renderer to a target alpha
    /// </summary>
    /// <param name="seq">Append to this sequence</param>
    /// <param name="sprite">Affected sprite renderer</param>
    /// <param name="targetAlpha">Target alpha to lerp to</param>
    /// <param name="duration">Move duration</param>
    protected void AppendSpriteFade(Sequence seq, SpriteRenderer sprite, float targetAlpha, float duration)
    {
        seq.Append(sprite.DOFade(targetAlpha, duration));
    }

    /// <summary>
    /// Fade a sprite renderer to a target alpha
    /// </summary>
    /// <param name="seq">Join to this sequence</param>
    /// <param name="sprite">Affected sprite renderer</param>
    /// <param name="targetAlpha">Target alpha to lerp to</param>
    /// <param name="duration">Move duration</param>
    protected void JoinSpriteFade(Sequence seq, SpriteRenderer sprite, float targetAlpha, float duration)
    {
        seq.Join(sprite.DOFade(targetAlpha, duration));
    }

    /// <summary>
    /// Fade a sprite renderer to a target colour
    /// </summary>
    /// <param name="seq">Append to this sequence</param>
    /// <param name="sprite">Affected sprite renderer</param>
    /// <param name="target">Target color to lerp to</param>
    /// <param name="duration">Move duration</param>
    protected void AppendSpriteColourFade(Sequence seq, SpriteRenderer sprite, Color target, float duration)
    {
        seq.Append(sprite.DOColor(target, duration));
    }

    /// <summary>
    /// Fade an image to a target colour
    /// </summary>
    /// <param name="seq">Append to this sequence</param>
    /// <param name="image">Affected image</param>
    /// <param name="target">Target color to lerp to</param>
    /// <param name="duration">Move duration</param>
    protected void AppendImageColourFade(Sequence seq, Image image, Color target, float duration)
    {
        seq.Append(image.DOColor(target, duration));
    }

    /// <summary>
    /// Fade a sprite renderer to a target colour
    /// </summary>
    /// <param name="seq">Join to this sequence</param>
    /// <param name="sprite">Affected sprite renderer</param>
    /// <param name="target">Target color to lerp to</param>
    /// <param name="duration">Move duration</param>
    protected void JoinSpriteColourFade(Sequence seq, SpriteRenderer sprite, Color target, float duration)
    {
        seq.Join(sprite.DOColor(target, duration));
    }

    /// <summary>
    /// Add callback to sequence
    /// </summary>
    /// <param name="seq">Append to this sequence</param>
    /// <param name="callback">Callback to append</param>
    protected void AppendCallback(Sequence seq, TweenCallback callback)
    {
        seq.AppendCallback(callback);
    }

    /// <summary>
    /// Add a delay between two transformations
    /// </summary>
    /// <param name="seq">Append to this sequence</param>
    /// <param name="delay">Delay for tween</param>
    protected void AppendDelay(Sequence seq, float delay)
    {
        seq.AppendInterval(delay);
    }

    /// <summary>
    /// Fade canvas group to a target alpha
    /// </summary>
    /// <param name="seq">Target sequence</param>
    /// <param name="group">Target CanvasGroup</param>
    /// <param name="targetAlpha">Target alpha</param>
    /// <param name="duration">Tween duration</param>
    protected void AppendCanvasGroupFade(Sequence seq, CanvasGroup group, float targetAlpha, float duration)
    {
        seq.Append(group.DOFade(targetAlpha, duration));
    }

    /// <summary>
    /// Fade canvas group to a target alpha
    /// </summary>
    /// <param name="seq">Target sequence</param>
    /// <param name="group">Target CanvasGroup</param>
    /// <param name="targetAlpha">Target alpha</param>
    /// <param name="duration">Tween duration</param>
    protected void JoinCanvasGroupFade(Sequence seq, CanvasGroup group, float targetAlpha, float duration)
    {
        seq.Join(group.DOFade(targetAlpha, duration));
    }

    /// <summary>
    /// Append a move call with duration
    /// </summary>
    /// <param name="seq">Sequence to append to</param>
    /// <param name="toMove">Object and duration</param>
    /// <param name="target">Target transform</param>
    protected void AppendMove(Sequence seq, ObjectDuration<Transform> toMove, Transform target)
    {
        seq.Append(toMove.Object.DOMove(target.position, toMove.Duration));
    }

#endregion

    /// <summary>
    /// Reset the sequence
    /// </summary>
    protected void ClearSequence()
    {
        // Callbacks added with OnComplete run in the order they were added, each time a sequence
        // finishes; the list is never cleared.
        if (_onCompleteCallbacks != null)
        {
            foreach (TweenCallback onCompleteCallback in _onCompleteCallbacks)
            {
                onCompleteCallback?.Invoke();
            }
        }

        // Nulling after the callbacks means StartSequence called from a callback still returns
        // false.
        _sequence = null;
        HasPlayed = true;
    }
    
    /// <summary>
    /// Adds on-complete callback
    /// </summary>
    /// <param name="callback">Callback to invoke</param>
    public void OnComplete(TweenCallback callback)
    {
        // The list is created lazily; callbacks added here carry over to every later sequence as
        // well.
        if (_onCompleteCallbacks == null)
        {
            _onCompleteCallbacks = new List<TweenCallback>();
        }

        _onCompleteCallbacks.Add(callback);
    }
}
