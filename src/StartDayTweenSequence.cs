/*
 * Plays the day-change calendar animation. A full-screen canvas group fades in, then the day
 * number and day name panels slide vertically from the previous day to the current one, and the
 * group fades out and is destroyed. Start ties the calendar's new-day event to the animation. If a
 * new calendar arrives first, the animation instead waits for the case-start sequence and runs
 * with day -1. When a day is initialized with no animation pending, the group is destroyed at
 * once.
 */
using System.Collections;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Handles day start tween animations
/// </summary>
public class StartDayTweenSequence : TransitionSequence
{
    [Header("Scene")]
    [SerializeField]
    private CalendarSaver _calendarSaver;

    [SerializeField]
    private MusicPlayer _musicPlayer;

    [SerializeField]
    private StartCaseTweenSequence _startCaseSequence;

    [SerializeField]
    private CameraController _cameraController;

    [Header("Tween")]
    [SerializeField]
    private float _dayTransitionFadeout = 0.5f;

    [SerializeField]
    private float _dayFadeOutDelay = 1f;

    [SerializeField]
    private float _loadingScreenDelay = 1f;
    
    [SerializeField]
    private ObjectDuration<CanvasGroup> _dayTransitionGroup;

    [SerializeField]
    private ObjectDuration<RectTransform> _dayIndexLayout;

    [SerializeField]
    private float _dayIndexAnchorYChange = -1f;
    
    [SerializeField]
    private ObjectDuration<RectTransform> _dayNameLayout;
    
    [SerializeField]
    private float _dayNameAnchorYChange = 1f;

    [Header("Data")]
    [SerializeField]
    private TMP_Text _currentDayIndexText;

    [SerializeField]
    private TMP_Text _previousDayIndexText;

    [SerializeField]
    private Localize _currentDayNameLoc;

    [SerializeField]
    private Localize _previousDayNameLoc;

    [SerializeField]
    private UnityEvent _onSequenceStarted;
    [SerializeField]
    private UnityEvent _onSequenceStopped;

    private bool _playingCutscene;

    private IEnumerator Start()
    {
        // Subscribed before the wait, so a new calendar raised while the saver is still loading
        // still switches to the cutscene path.
        AllCalendarData.OnNewCalendar += WaitForCaseStart;

        //wait until calendar saver is loaded
        yield return new WaitUntil(() => _calendarSaver.AllCalendarData != null);

        //if not playing cutscene, subscribe
        if (!_playingCutscene)
        {
            // Both handlers are skipped if WaitForCaseStart ran during the wait; the calendar then
            // shows only after the case-start sequence.
            _calendarSaver.AllCalendarData.OnCurrentDayInitialized += CleanUpThis;
            _calendarSaver.AllCalendarData.OnNewDay += ShowAnimatedCalendar;
        }
    }

    private void OnDestroy()
    {
        AllCalendarData.OnNewCalendar -= WaitForCaseStart;

        if(_calendarSaver != null && _calendarSaver.AllCalendarData != null)
        {
            _calendarSaver.AllCalendarData.OnCurrentDayInitialized -= CleanUpThis;
            _calendarSaver.AllCalendarData.OnNewDay -= ShowAnimatedCalendar;
        }
    }

    private void WaitForCaseStart(int calendarIndex)
    {
        if(_calendarSaver.AllCalendarData != null)
        {
            // Removing CleanUpThis keeps the day-initialized event from destroying the group
            // before the delayed calendar plays.
            _calendarSaver.AllCalendarData.OnCurrentDayInitialized -= CleanUpThis;
        }

        _playingCutscene = true;
        
        // Added to the case sequence's completion list, so the calendar runs after the case-start
        // animation; -1 makes it show the group at full alpha rather than fading in.
        _startCaseSequence.OnComplete(() => ShowAnimatedCalendar(-1));
    }

    /// <summary>
    /// Play the animated calendar transition tween sequence
    /// </summary>
    /// <param name="day">Day of the week</param>
    public void ShowAnimatedCalendar(int day)
    {
        //avoid starting more than once
        if (!StartSequence())
        {
            return;
        }
        
        AppendCallback(_sequence, () => _onSequenceStarted?.Invoke());
        AppendCallback(_sequence, _cameraController.DisableCameraMove);
        AppendCallback(_sequence, _cameraController.CenterCameraView);

        if (day == -1)
        {
            // Set while the sequence is being built, not tweened, so the group covers the screen
            // even while playback waits on the loading screen.
            _dayTransitionGroup.Object.alpha = 1f;
        }
        else
        {
            AppendCanvasGroupFade(_sequence, _dayTransitionGroup.Object, 1f, _dayTransitionGroup.Duration);
        }

        AppendCallback(_sequence, () => _musicPlayer.SetMusic(PixelCrushers.CustomEnum.ETrack.AMBIENCE));
        
        // With CurrentDay 2, the current text reads "3" and the previous reads "2", while the name
        // terms come from days 2 and 1.
        _currentDayIndexText.text = (_calendarSaver.AllCalendarData.CurrentDay + 1).ToString();
        _previousDayIndexText.text = _calendarSaver.AllCalendarData.CurrentDay.ToString();

        _currentDayNameLoc.SetTerm(CalendarUtility.GetDayTerm(_calendarSaver.AllCalendarData.CurrentDay));
        _previousDayNameLoc.SetTerm(CalendarUtility.GetDayTerm(_calendarSaver.AllCalendarData.CurrentDay - 1));

        //move calendar
        Vector2 dayIndexMax = _dayIndexLayout.Object.anchorMin;
        // Each rect's anchorMin and anchorMax shift by the same Y change, so it slides by that
        // fraction of its parent's height without resizing. The crossed names hold the shifted
        // anchorMin (…Max) and anchorMax (…Min).
        dayIndexMax.y += _dayIndexAnchorYChange;
        
        Vector2 dayIndexMin = _dayIndexLayout.Object.anchorMax;
        dayIndexMin.y += _dayIndexAnchorYChange;
        
        Vector2 dayNameMax = _dayNameLayout.Object.anchorMin;
        dayNameMax.y += _dayNameAnchorYChange;

        Vector2 dayNameMin = _dayNameLayout.Object.anchorMax;
        dayNameMin.y += _dayNameAnchorYChange;

        // The Joins start with the Append, so all four anchor tweens run together and the delay
        // waits for the longest.
        _sequence.Append(_dayIndexLayout.Object.DOAnchorMax(dayIndexMin, _dayIndexLayout.Duration));
        _sequence.Join(_dayIndexLayout.Object.DOAnchorMin(dayIndexMax, _dayIndexLayout.Duration));
        _sequence.Join(_dayNameLayout.Object.DOAnchorMax(dayNameMin, _dayNameLayout.Duration));
        _sequence.Join(_dayNameLayout.Object.DOAnchorMin(dayNameMax, _dayNameLayout.Duration));
        
        AppendDelay(_sequence, _dayFadeOutDelay);
        AppendCanvasGroupFade(_sequence, _dayTransitionGroup.Object, 0f, _dayTransitionFadeout);

        OnComplete(() => _onSequenceStopped?.Invoke());
        OnComplete(() => _cameraController.ToggleCameraMove(true));
        OnComplete(CleanUpThis);

        // The sequence stays paused from StartSequence; while the loading screen shows, playback
        // waits until it hides plus _loadingScreenDelay seconds.
        if (LoadingScreen.IsVisible)
        {
            StartCoroutine(WaitForLoadingScreenToStart());
            return;
        }

        _sequence.Play();
    }

    private IEnumerator WaitForLoadingScreenToStart()
    {
        yield return new WaitUntil(() => !LoadingScreen.IsVisible);
        yield return new WaitForSeconds(_loadingScreenDelay);
        _sequence.Play();
    }

    private void CleanUpThis(int day)
    {
        // Destroys only when no calendar sequence is pending; otherwise the sequence's CleanUpThis
        // completion callback does it.
        if(_sequence == null)
        {
            CleanUpThis();
        }
    }

    private void CleanUpThis()
    {
        Destroy(_dayTransitionGroup.Object.gameObject);
    }
}
