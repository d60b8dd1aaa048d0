/*
 * One step of a TutorialSequence. It holds the step's localized text and raises events that helper
 * components listen to when the step is entered, left or completed. It forwards highlight,
 * blackout, popup placement and cursor requests to its linked sequence. It also keeps completion
 * and return-prevention flags that other components query.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;

public class TutorialSection : MonoBehaviour
{
    public enum ETutorialStartMode
    {
        Invalid,
        CanStart,
        DelayStart,
        AbortStart
    }

    [SerializeField] private LocalizedString _sectionText = string.Empty;

    [HideInInspector][SerializeField] private TutorialSequence _linkedSequence = null;
    private bool _completed = false;
    private bool _preventReturning = false;
    /// <summary>
    /// One-shot: EnterSection resets it to CanStart after use.
    /// </summary>
    private ETutorialStartMode _startMode = ETutorialStartMode.CanStart;

    public event UnityAction OnSectionEarlyEntered;
    public event UnityAction OnSectionEntered;
    public event UnityAction OnSectionLeft;
    public event UnityAction OnSectionCompleted;

    public LocalizedString SectionText { get { return _sectionText;} }
    public TutorialSequence LinkedSequence {  get { return _linkedSequence; } }

    public void EnterSection()
    {
        // Early listeners run before the mode is read, so such a handler can call DelayStart or
        // AbortStart to change how this same entry proceeds.
        OnSectionEarlyEntered?.Invoke();
        switch (_startMode)
        {
            case ETutorialStartMode.DelayStart:
                _linkedSequence.AbortiveHide();
                break;
            case ETutorialStartMode.AbortStart:
                _linkedSequence.AbortiveClose();
                break;
            // CanStart and Invalid both raise OnSectionEntered.
            default:
                OnSectionEntered?.Invoke();
                break;
        }
        _startMode = ETutorialStartMode.CanStart;
    }

    public void AbortStart()
    {
        _startMode = ETutorialStartMode.AbortStart;
    }

    public void DelayStart()
    {
        _startMode = ETutorialStartMode.DelayStart;
    }

    public void LeaveSection()
    {
        OnSectionLeft?.Invoke();
    }

    /// <summary>
    /// Completion is recorded before the sequence is asked to move on.
    /// </summary>
    public void WantToLeave()
    {
        SetCompleted();
        _linkedSequence.NextOrClose();
    }

    public void SetCompleted()
    {
        // Completion is reported once; repeat calls neither notify the sequence nor raise the
        // event again.
        if (_completed)
        {
            return;
        }

        _completed = true;
        // The sequence is notified before this section's own listeners.
        _linkedSequence.OnSectionCompleted();
        OnSectionCompleted?.Invoke();
    }

    public bool CanGoPast() { return _completed; }

    public void SetReturnPrevention(bool preventReturn)
    {
        _preventReturning = preventReturn;
    }

    public bool PreventReturning() {  return _preventReturning; }

    public void SetBlackoutCanvasActive(bool active)
    {
        _linkedSequence.SetBlackoutCanvasActive(active);
    }

    public void SetBlackoutSpriteActive(bool active)
    {
        _linkedSequence.SetBlackoutSpriteActive(active);
    }

    public void SendCanvasToFront(Canvas canvas)
    {
        _linkedSequence.SendCanvasToFront(canvas);
    }

    public void SendSpriteToFront(SpriteRenderer renderer)
    {
        _linkedSequence.SendSpriteToFront(renderer);
    }

    public void PlacePopUpDefault()
    {
        _linkedSequence.PlacePopUpDefault();
    }

    public void PlacePopUpOnSlot(int slotIndex)
    {
        _linkedSequence.PlacePopUpOnSlot(slotIndex);
    }

    public void SetCursorFreed(bool freed)
    {
        _linkedSequence.SetCursorFreed(freed);
    }
}
