/*
 * Plays the transition from a case cutscene into play. A title card is shown only for the first
 * cutscene stop after a new calendar begins. Start hooks ShowCaseTitleCard to the cutscene
 * player's stop event and NewCalendarStarted to the calendar's new-calendar event.
 * NewCalendarStarted sets _shouldPlayTitleCard and fills in the card's localized terms;
 * ShowCaseTitleCard reads and clears that flag when it builds the sequence.
 */
using System.Collections;
using DG.Tweening;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;

public class StartCaseTweenSequence : TransitionSequence
{
    [SerializeField]
    private float _titleCardTransitionFadeout = 0.5f;
    [SerializeField]
    private float _titleCardFadeInDelay = 1f;
    [SerializeField]
    private float _titleCardFadeoutDelay = 1f;

    [SerializeField]
    private CutsceneCasePlayer _cutscenePlayer;
    [SerializeField]
    private Questionnaire _questionnaire;
    [SerializeField]
    private CalendarSaver _calendarSaver;
    [SerializeField]
    private CameraController _cameraController;

    [SerializeField]
    private ObjectDuration<CanvasGroup> _playableCutsceneCanvasGroup;
    [SerializeField]
    private ObjectDuration<CanvasGroup> _blackBarsCanvasGroup;
    [SerializeField]
    private ObjectDuration<CanvasGroup> _titleCardBackgroundCanvasGroup;
    [SerializeField]
    private ObjectDuration<CanvasGroup> _titleCardCanvasGroup;
    [SerializeField]
    private Localize _caseNumber;
    [SerializeField]
    private Localize _caseTitle;

    [SerializeField]
    private UnityEvent _onSequenceStarted;
    [SerializeField]
    private UnityEvent _onSequenceStopped;

    private bool _shouldPlayTitleCard;

    private void Start()
    {
        // Without a cutscene player nothing triggers the title card sequence, though new calendars
        // still set the flag and fill in the text.
        if (_cutscenePlayer != null)
        {
            _cutscenePlayer.OnCutsceneStopped += ShowCaseTitleCard;
        }

        AllCalendarData.OnNewCalendar += NewCalendarStarted;
    }

    private void OnDestroy()
    {
        AllCalendarData.OnNewCalendar -= NewCalendarStarted;

        if (_cutscenePlayer != null)
        {
            _cutscenePlayer.OnCutsceneStopped -= ShowCaseTitleCard;
        }
    }

    private void NewCalendarStarted(int caseIndex)
    {
        _shouldPlayTitleCard = true;
        StartCoroutine(FillInTitlecard());
    }

    private IEnumerator FillInTitlecard()
    {
        // The questionnaire's active entry is read only after its initialization wait has
        // finished.
        yield return _questionnaire.InitializationWait;
        _caseNumber.SetTerm(_questionnaire.Active.EndCaseCaseNumber.mTerm);
        _caseTitle.SetTerm(_questionnaire.Active.EndCaseTitle.mTerm);
    }

    private void ShowCaseTitleCard()
    {
        if (!StartSequence())
        {
            return;
        }

        // Invoked directly, before any step runs, unlike the stopped event, which waits for
        // completion.
        _onSequenceStarted?.Invoke();

        AppendCallback(_sequence, _cameraController.DisableCameraMove);
        AppendCallback(_sequence, _cameraController.CenterCameraView);
        AppendCanvasGroupFade(_sequence, _playableCutsceneCanvasGroup.Object, 0, _playableCutsceneCanvasGroup.Duration);
        // This background fade takes its length from _titleCardCanvasGroup's Duration, not from
        // the background group's own.
        AppendCanvasGroupFade(_sequence, _titleCardBackgroundCanvasGroup.Object, 1, _titleCardCanvasGroup.Duration);
        AppendCanvasGroupFade(_sequence, _blackBarsCanvasGroup.Object, 0, _blackBarsCanvasGroup.Duration);
        AppendDelay(_sequence, _titleCardFadeInDelay);

        // Cleared once used, so later cutscene stops in the same calendar skip the card and go
        // from the fade-in delay straight to disabling the overlay camera.
        if (_shouldPlayTitleCard)
        {
            AppendCanvasGroupFade(_sequence, _titleCardCanvasGroup.Object, 1, _titleCardCanvasGroup.Duration);
            AppendDelay(_sequence, _titleCardFadeoutDelay);
            AppendCanvasGroupFade(_sequence, _titleCardCanvasGroup.Object, 0, _titleCardTransitionFadeout);
            _shouldPlayTitleCard = false;
        }

        AppendCallback(_sequence, _cutscenePlayer.DisableOverlayCamera);
        OnComplete(delegate {
            _onSequenceStopped?.Invoke();
        });

        _sequence.Play();
    }
}
