/*
 * Drives one tutorial as a list of sections shown page by page in a pop-up on the tutorial canvas.
 * All progress lives in one index: -1 means not started, 0 to Count-1 is the section being shown,
 * and Count means completed. Open asks the shared parameters component for the pop-up window, and
 * its callback fills the window and enters the current section. Next and Previous leave one
 * section before entering the other. Close, AbortiveHide and AbortiveClose each end the display
 * differently, and each raises OnSequenceClosed so listeners can undo what they did on open.
 */
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using PixelCrushers.CustomEnum;
using Peldedex.Logs;
using UnityEngine;
using UnityEngine.Events;

public class TutorialSequence : MonoBehaviour
{
    [SerializeField] private ETutorialSegment _representedSegment;
    [SerializeField] private LocalizedString _sequenceTitle = string.Empty;
    [SerializeField] private int _popUpSlot;
    [SerializeField] private List<TutorialSection> _sections = null;

    [SerializeField] private UnityEvent _onTutorialOpened = null;
    [SerializeField] private UnityEvent _onTutorialHidden = null;
    [SerializeField] private UnityEvent _onTutorialClosed = null;

    public event UnityAction OnSequenceOpened;
    public event UnityAction OnSequenceClosed;

    /// <summary>
    /// With 3 sections, -1 is not started, 0 to 2 are the pages and 3 is completed; Completed and
    /// InProgress both read this value.
    /// </summary>
    private int _currentSection = -1;
    public bool Completed
    {
        get => _currentSection >= _sections.Count;
        set
        {
            // Only true is accepted; false logs a warning and leaves the index unchanged, so a
            // completed sequence cannot be restarted through this property.
            if (value)
            {
                _currentSection = _sections.Count;
            }
            else
            {
                this.PostWarning("Tried to set Completed on TutorialSequence to false, this is not supported!");
            }
        }
    }

    public bool InProgress
    {
        // Setting true rewinds to the first section, and setting false returns to not started.
        get => _currentSection >= 0 && !Completed;
        set
        {
            if (value)
            {
                _currentSection = 0;
            }
            else
            {
                _currentSection = -1;
            }
        }
    }

    public int CurrentSection
    {
        get => _currentSection;
    }

    [HideInInspector, SerializeField] private TutorialSequenceSharedParameters _sharedParameters = null;
    private TutorialPopUp _activePopUp = null;
    private Tweener _runningMoveTween;

    public void Open()
    {
        // Disabled tutorials also mark the sequence completed, so it stays closed later even if
        // tutorials are turned back on.
        if (SettingsManager.DisableTutorials || Completed)
        {
            Completed = true;
            return;
        }

        // The guard keeps an index already set by OpenAtIndex or a save, so the sequence resumes
        // there instead of at section 0.
        if (!InProgress)
        {
            InProgress = true;
        }

        _onTutorialOpened?.Invoke();

        // A pop-up kept by AbortiveHide is reused directly; otherwise the window is opened,
        // possibly frames later, and OnPopUpOpened runs as its callback.
        if (_activePopUp != null)
        {
            OnPopUpOpened(_activePopUp);
        }
        else
        {
            _sharedParameters.OpenPopUpWindow(OnPopUpOpened);
        }
    }

    public void OpenAtIndex(int index)
    {
        if (Completed)
        {
            return;
        }

        // Clamps into the valid pages, so with 4 sections an index of 9 opens section 3 and -2
        // opens section 0.
        _currentSection = Mathf.Clamp(index, 0, _sections.Count - 1);
        Open();
    }

    public ETutorialSegment GetRepresentedSegment()
    {
        return _representedSegment;
    }

    private void OnPopUpOpened(UIWindow window)
    {
        if (window is not TutorialPopUp popUp)
        {
            this.PostError("Attempted to open tutorial sequence, but opened pop up window did not have appropriate TutorialPopUp component!");
            return;
        }

        _activePopUp = popUp;
        // The pop-up must be reactivated because AbortiveHide only deactivates the pop-up it
        // keeps.
        _activePopUp.gameObject.SetActive(true);
        TeleportPopUpToSlot(_popUpSlot);
        _activePopUp.LinkTutorialSequence(this);
        _activePopUp.SetTitleText(_sequenceTitle);
        RegeneratePopUp();

        // OnSequenceOpened listeners run before the current section's EnterSection.
        OnSequenceOpened?.Invoke();

        _sections[_currentSection].EnterSection();
    }

    private void RegeneratePopUp()
    {
        if (_activePopUp)
        {
            _activePopUp.SetBodyText(_sections[_currentSection].SectionText);
            // The page number shown is one-based: index 1 of 4 sections displays 2 of 4.
            _activePopUp.SetPageNumber(_currentSection + 1, _sections.Count);
            _activePopUp.SetArrowInteractability();
        }
    }

    public void TeleportPopUpToSlot(int slotIndex)
    {
        if (_activePopUp == null)
            return;

        // Moves the pop-up to the slot at once, unlike PlacePopUpOnSlot, which moves it with a
        // tween.
        if (UICanvas.GetCanvasWindowStack(ECanvasType.Tutorial).TryGetComponent(out PopUpSlots slots))
        {
            slots.TeleportToSlot(_activePopUp.transform as RectTransform, slotIndex);
        }
        else
        {
            this.PostWarning("No PopUpSlots found on Tutorial Canvas!");
        }
    }

    public void PlacePopUpDefault()
    {
        PlacePopUpOnSlot(_popUpSlot);
    }

    public void PlacePopUpOnSlot(int slotIndex)
    {
        if (_activePopUp == null)
            return;

        if (UICanvas.GetCanvasWindowStack(ECanvasType.Tutorial).TryGetComponent(out PopUpSlots slots))
        {
            // Killing the previous tween stops two moves from fighting over the same transform;
            // the completion callback clears the reference once a move ends.
            _runningMoveTween?.Kill();
            _runningMoveTween = slots.PlaceOnSlot(_activePopUp.transform as RectTransform, slotIndex);

            _runningMoveTween?.OnComplete(SetTweenNull);
        }
        else
        {
            this.PostWarning("No PopUpSlots found on Tutorial Canvas!");
        }
    }

    private void SetTweenNull()
    {
        _runningMoveTween = null;
    }

    public void Close()
    {
        // Listeners are told before the window closes and the section is left; the guard skips
        // LeaveSection when the index already equals Count.
        OnSequenceClosed?.Invoke();

        _sharedParameters.ClosePopUpWindow();
        _activePopUp = null;

        if (_currentSection < _sections.Count)
        {
            _sections[_currentSection].LeaveSection();
        }

        _onTutorialClosed?.Invoke();
        // Marks the sequence done so later Open calls return at once.
        Completed = true;
    }

    public void AbortiveHide()
    {
        _onTutorialHidden?.Invoke();

        if (_activePopUp != null)
        {
            _activePopUp.gameObject.SetActive(false);
        }

        // Hiding on the first page resets to not started, so the next Open begins at section 0 and
        // a save records it as not in progress; hiding later keeps the page. The section is not
        // left, and the pop-up reference is kept for reuse.
        if (_currentSection == 0)
        {
            InProgress = false;
        }

        OnSequenceClosed?.Invoke();
    }

    public void AbortiveClose()
    {
        // Drops the pop-up and closes its window without leaving the section or marking it
        // completed, so the sequence stays in progress at its current page.
        _onTutorialClosed?.Invoke();

        if (_activePopUp != null)
        {
            _activePopUp.gameObject.SetActive(false);
            _activePopUp = null;
        }

        OnSequenceClosed?.Invoke();
        _sharedParameters.ClosePopUpWindow();
    }

    public bool CanGoNext()
    {
        // Both checks need a valid current index; the second lets the section block moving on
        // until its own condition is met.
        return _currentSection < _sections.Count - 1 && _sections[_currentSection].CanGoPast();
    }

    public bool AtEndAndAllowedToPass()
    {
        // True on the last page once that section may be passed, for example at index 2 of 3
        // sections.
        return _currentSection >= _sections.Count - 1 && _sections[_currentSection].CanGoPast();
    }

    public bool CanGoPrevious()
    {
        return _currentSection > 0 && !_sections[_currentSection].PreventReturning();
    }

    public void NextSection()
    {
        if (!CanGoNext())
        {
            return;
        }

        _sections[_currentSection].LeaveSection();
        _sections[++_currentSection].EnterSection();
        RegeneratePopUp();
    }

    public void NextOrClose()
    {
        // With 3 sections, index 2 closes the sequence while 0 or 1 advance; advancing still does
        // nothing if the section blocks it.
        if (_currentSection >= _sections.Count - 1 || SettingsManager.DisableTutorials)
        {
            Close();
            return;
        }

        NextSection();
    }

    public void PreviousSection()
    {
        if (!CanGoPrevious())
        {
            return;
        }

        _sections[_currentSection].LeaveSection();
        _sections[--_currentSection].EnterSection();
        RegeneratePopUp();
    }

    public void OnSectionCompleted()
    {
        // Rebuilds the pop-up text, page number and arrow state after a section reports
        // completion.
        RegeneratePopUp();
    }

    public void SetBlackoutCanvasActive(bool active)
    {
        // These methods forward to the shared parameters component, so the sequences that
        // reference it share its blackout, sorting and camera lock.
        _sharedParameters.SetBlackoutCanvasActive(active);
    }

    public void SetBlackoutSpriteActive(bool active)
    {
        _sharedParameters.SetBlackoutSpriteActive(active);
    }

    public void SendCanvasToFront(Canvas canvas)
    {
        _sharedParameters.SendCanvasToFront(canvas);
    }

    public void SendSpriteToFront(SpriteRenderer renderer)
    {
        _sharedParameters.SendSpriteToFront(renderer);
    }

    public void SetCursorFreed(bool freed)
    {
        _sharedParameters.SetCursorFreed(freed);
    }
}
