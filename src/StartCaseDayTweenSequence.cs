/*
 * Shows a calendar that scrolls month by month from a cutscene's starting month to its ending
 * month, then fades the screen to black. ShowAnimatedCalendar builds the sequence and holds it
 * back while a loading screen is visible. After save data is applied, CleanUpThis is also
 * subscribed to day initialization, where it destroys the transition group unless KeepTransition
 * was called first. The completion actions destroy the group regardless of that flag.
 */
using System.Collections;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class StartCaseDayTweenSequence : TransitionSequence
{
    [SerializeField]
    private float _dayTransitionFadeout = 0.5f;
    [SerializeField]
    private float _dayFadeOutDelay = 1f;
    [SerializeField]
    private float _loadingScreenDelay = 1f;
    /// <summary>
    /// Added to the y of both anchors to get each scroll target. At -1, the layout moves down by
    /// one full parent height.
    /// </summary>
    [SerializeField]
    private float _dayIndexAnchorYChange = -1f;

    /// <summary>
    /// Anchors captured at the start of a run. SetNextDays snaps the layout back to them before
    /// each following month.
    /// </summary>
    private Vector2 _startIndexMinAnchor = Vector2.zero;
    private Vector2 _startIndexMaxAnchor = Vector2.zero;

    [Header("Scene")]
    [SerializeField]
    private CalendarSaver _calendarSaver;
    [SerializeField]
    private CameraController _cameraController;

    [Header("Tween")]
    [SerializeField]
    private ObjectDuration<CanvasGroup> _dayTransitionGroup;
    [SerializeField]
    private ObjectDuration<RectTransform> _dayIndexLayout;
    [SerializeField]
    private ObjectDuration<Image> _fullFade;

    [Header("Data")]
    [SerializeField]
    private TMP_Text _currentDayIndexText;
    [SerializeField]
    private TMP_Text _previousDayIndexText;
    [SerializeField]
    private Localize _timeSkippedText;

    [SerializeField]
    private UnityEvent _onSequenceStarted;
    [SerializeField]
    private UnityEvent _onSequenceStopped;

    private bool _shouldKeep;

    /// <summary>
    /// Month numbers wrap at this count, both for the month span and in GetNextDay.
    /// </summary>
    private static int AMOUNT_IN_MONTH = 12;

    private void Awake()
    {
        PixelCrushers.SaveSystem.saveDataApplied += LoadCompleted;
    }

    private void OnDestroy()
    {
        PixelCrushers.SaveSystem.saveDataApplied -= LoadCompleted;

        if (_calendarSaver.AllCalendarData != null)
        {
            _calendarSaver.AllCalendarData.OnCurrentDayInitialized -= CleanUpThis;
        }
    }

    private void LoadCompleted()
    {
        if (_calendarSaver.AllCalendarData != null)
        {
            // Subscribed when save data is applied. With no calendar data at that point, day
            // initialization never triggers cleanup.
            _calendarSaver.AllCalendarData.OnCurrentDayInitialized += CleanUpThis;
        }
    }

    public void KeepTransition()
    {
        _shouldKeep = true;
    }

    public void ShowAnimatedCalendar(CaseCutsceneData cutsceneData, UnityAction callback)
    {
        if (!StartSequence())
        {
            return;
        }

        // These camera changes happen at once, not as sequence steps, so they apply even while
        // play waits for the loading screen.
        _cameraController.DisableCameraMove();
        _cameraController.CenterCameraView();

        // As the first step, the started event fires when the sequence begins playing, not when it
        // is built.
        AppendCallback(_sequence, () => { _onSequenceStarted?.Invoke(); });

        _dayTransitionGroup.Object.alpha = 1;
        _previousDayIndexText.text = cutsceneData.StartingMonth.ToString();
        _currentDayIndexText.text = GetNextDay(_previousDayIndexText.text);

        _startIndexMinAnchor = _dayIndexLayout.Object.anchorMin;
        _startIndexMaxAnchor = _dayIndexLayout.Object.anchorMax;

        Vector2 startIndexMinAnchor = _startIndexMinAnchor;
        Vector2 startIndexMaxAnchor = _startIndexMaxAnchor;

        startIndexMinAnchor.y += _dayIndexAnchorYChange;
        startIndexMaxAnchor.y += _dayIndexAnchorYChange;

        _timeSkippedText.SetTerm(cutsceneData.TimeSkippedString.mTerm);

        // Months to scroll: with start 11 and end 2, the end becomes 14 and the span is 14 - 11 =
        // 3. Equal start and end give 0, so no scrolling happens.
        int endingMonth = cutsceneData.EndingMonth;

        if (cutsceneData.EndingMonth < cutsceneData.StartingMonth)
        {
            endingMonth += AMOUNT_IN_MONTH;
        }

        endingMonth -= cutsceneData.StartingMonth;

        // Each month takes the tween duration plus an equal interval. A 0.5 s layout duration at
        // Speed 2 gives a 1 s tween and a 1 s hold per month.
        float duration = _dayIndexLayout.Duration * cutsceneData.Speed;

        for (int i = 0; i < endingMonth; ++i)
        {
            _sequence.Append(_dayIndexLayout.Object.DOAnchorMax(startIndexMaxAnchor, duration));
            _sequence.Join(_dayIndexLayout.Object.DOAnchorMin(startIndexMinAnchor, duration));
            _sequence.AppendInterval(duration);

            // There is no reset after the final month, so the layout stays scrolled on the last
            // number. Tracing start 11: the texts are 11/12, then a scroll; reset to 12/1, then a
            // scroll; reset to 1/2, then a scroll, ending on 2.
            if (i + 1 < endingMonth)
            {
                _sequence.AppendCallback(delegate { SetNextDays(); });
            }
        }

        AppendDelay(_sequence, _dayFadeOutDelay);
        AppendImageColourFade(_sequence, _fullFade.Object, Color.black, _fullFade.Duration);

        OnComplete(delegate {
            _onSequenceStopped?.Invoke();
            _cameraController.ToggleCameraMove(true);
            callback?.Invoke();
        });
        // Uses the parameterless CleanUpThis, which ignores _shouldKeep.
        OnComplete(CleanUpThis);

        // With a loading screen up, the already built sequence waits in the coroutine until the
        // screen hides, plus _loadingScreenDelay.
        if (LoadingScreen.IsVisible)
        {
            StartCoroutine(WaitForLoadingScreenToStart());
        }
        else
        {
            _sequence.Play();
        }
    }

    private IEnumerator WaitForLoadingScreenToStart()
    {
        yield return new WaitUntil(() => { return !LoadingScreen.IsVisible; });
        yield return new WaitForSeconds(_loadingScreenDelay);
        _sequence.Play();
    }

    /// <summary>
    /// The day index is not used; it only matches the signature of OnCurrentDayInitialized.
    /// </summary>
    public void CleanUpThis(int dayIndex)
    {
        if (!_shouldKeep)
        {
            CleanUpThis();
        }
    }

    public void CleanUpThis()
    {
        // Destroys the transition group's whole GameObject, not only its CanvasGroup.
        Destroy(_dayTransitionGroup.Object.gameObject);
    }

    private void SetNextDays()
    {
        _dayIndexLayout.Object.anchorMin = _startIndexMinAnchor;
        _dayIndexLayout.Object.anchorMax = _startIndexMaxAnchor;

        _previousDayIndexText.text = _currentDayIndexText.text;
        _currentDayIndexText.text = GetNextDay(_currentDayIndexText.text);
    }

    private string GetNextDay(string day)
    {
        int numberOfDay = 0;

        // Unparsable text leaves 0, which gives 1. For inputs 0 to 12 the result stays within 1 to
        // 12: 11 gives 12 % 12 = 0, shown as 12, and 12 gives 13 % 12 = 1.
        int.TryParse(day, out numberOfDay);
        numberOfDay = (numberOfDay + 1) % AMOUNT_IN_MONTH;

        if (numberOfDay == 0)
        {
            numberOfDay = AMOUNT_IN_MONTH;
        }

        return numberOfDay.ToString();
    }
}
