/*
 * Loads the questionnaire for the current case through Addressables whenever save data is applied
 * or a new calendar begins. Each load first fetches the database, picks the per-case reference,
 * releases the database, and then loads that questionnaire. InitializationWait lets callers yield
 * until the load has finished. A new request stops any loads still running and releases the
 * previous questionnaire.
 */
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;

public class Questionnaire : MonoBehaviour
{
    //-------------------------------------------------
    // Initialization
    //-------------------------------------------------
    [SerializeField] private AssetReferenceT<QuestionnaireDatabase> _questionnaireDatabase;
    [SerializeField] private CalendarSaver _calendarSaver;

    /// <summary>
    /// -1 until the first questionnaire is opened.
    /// </summary>
    private int _caseIndex = -1;

    private QuestionnaireData _activeQuestionnaire;

    private bool _isInitialized;
    private WaitUntil _initializationWait;

    private Coroutine _coroutineLoadQuestionnaireDatabase;
    private Coroutine _coroutineLoadQuestionnaire;

    public QuestionnaireData Active => _activeQuestionnaire;
    public int CaseIndex => _caseIndex;

    /// <summary>
    /// Cached and reused. Because OpenQuestionnaire clears _isInitialized, yielding on it again
    /// waits for the newest load.
    /// </summary>
    public WaitUntil InitializationWait
    {
        get
        {
            if (_initializationWait == null)
            {
                _initializationWait = new WaitUntil(() => _isInitialized);
            }

            return _initializationWait;
        }
    }

    //-------------------------------------------------
    // Methods
    //-------------------------------------------------

    #region Methods

    private void Awake()
    {
        PixelCrushers.SaveSystem.saveDataApplied += OpenQuestionnaire;
        AllCalendarData.OnNewCalendar += OpenQuestionnaire;
    }

    private void OnDestroy()
    {
        if (_activeQuestionnaire != null)
        {
            Addressables.Release(_activeQuestionnaire);
        }

        PixelCrushers.SaveSystem.saveDataApplied -= OpenQuestionnaire;
        AllCalendarData.OnNewCalendar -= OpenQuestionnaire;
    }

    private void OpenQuestionnaire(int newCaseIndex)
    {
        // Releases the previous questionnaire's Addressables load before a new one replaces it.
        if (_activeQuestionnaire != null)
        {
            Addressables.Release(_activeQuestionnaire);
        }

        _caseIndex = newCaseIndex;
        _isInitialized = false;

        // Stops loads still running so a slower, older load cannot overwrite the new case's data.
        if (_coroutineLoadQuestionnaireDatabase != null)
        {
            StopCoroutine(_coroutineLoadQuestionnaireDatabase);
        }

        if (_coroutineLoadQuestionnaire != null)
        {
            StopCoroutine(_coroutineLoadQuestionnaire);
        }

        _coroutineLoadQuestionnaireDatabase = StartCoroutine(LoadQuestionnaireDatabase(StartLoadActiveQuestionnaire));
    }

    /// <summary>
    /// Does nothing while calendar data is not yet available.
    /// </summary>
    private void OpenQuestionnaire()
    {
        if (_calendarSaver.AllCalendarData != null)
        {
            OpenQuestionnaire(_calendarSaver.AllCalendarData.CurrentCalenderIndex);
        }
    }

    private IEnumerator LoadQuestionnaireDatabase(UnityAction<QuestionnaireDatabase> callback)
    {
        var databaseLoadOp = Addressables.LoadAssetAsync<QuestionnaireDatabase>(_questionnaireDatabase.RuntimeKey);
        yield return databaseLoadOp;

        var database = databaseLoadOp.Result;

        callback?.Invoke(database);

        _coroutineLoadQuestionnaireDatabase = null;
    }

    private void StartLoadActiveQuestionnaire(QuestionnaireDatabase database)
    {
        // The case index selects the list entry, so case 2 uses the third reference. The database
        // is released once that reference has been read.
        _coroutineLoadQuestionnaire = StartCoroutine(LoadQuestionnaire(database.QuestionnairePerCase[_caseIndex]));
        Addressables.Release(database);
    }

    private IEnumerator LoadQuestionnaire(AssetReferenceT<QuestionnaireData> questionnaireAssetRef)
    {
        var dataLoadOp = Addressables.LoadAssetAsync<QuestionnaireData>(questionnaireAssetRef.RuntimeKey);
        yield return dataLoadOp;

        _activeQuestionnaire = dataLoadOp.Result;

        // This is what InitializationWait waits for.
        _isInitialized = true;
        _coroutineLoadQuestionnaire = null;
    }

    #endregion
}
