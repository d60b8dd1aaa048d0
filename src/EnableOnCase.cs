/*
 * Shows or hides its GameObject by comparing the calendar's current case index with _caseIndex,
 * either once at start or each time the current day is initialized.
 */
using System.Collections;
using UnityEngine;

public class EnableOnCase : MonoBehaviour
{
    [SerializeField] private int _caseIndex;
    [SerializeField] private CalendarSaver _calendarSaver;
    [SerializeField] private bool _isReverse;
    [Tooltip("If the case happened or is happening still show it if true, false will only show on that case")]
    [SerializeField] private bool _isPersistent = true;
    [SerializeField] private bool _fromEvent = true;
    [SerializeField] private bool _shouldCareAboutSmaller = true;

    private AllCalendarData _calendarData => _calendarSaver.AllCalendarData;

    //-------------------------------------------------
    // Methods
    //-------------------------------------------------
    #region Methods

    private IEnumerator Start()
    {
        // Calendar data may not exist on the first frame, so nothing is decided until it does.
        yield return new WaitUntil(() => _calendarData != null);

        if (_fromEvent)
        {
            // With _fromEvent set, nothing changes until the next day initialization.
            _calendarData.OnCurrentDayInitialized += EnableObjectOnCase;
        }
        else
        {
            EnableObjectOnCase(_calendarData.CurrentCalenderIndex);
        }
    }

    private void OnDestroy()
    {
        _calendarData.OnCurrentDayInitialized -= EnableObjectOnCase;
    }

    /// <summary>
    /// The day argument is not read; only CurrentCalenderIndex decides. With _caseIndex 3: index 2
    /// hides the object when _shouldCareAboutSmaller is set, even if _isReverse is set. Index 5
    /// shows it when persistent and hides it otherwise, and _isReverse inverts both results.
    /// </summary>
    private void EnableObjectOnCase(int day)
    {
        if (_calendarData.CurrentCalenderIndex < _caseIndex && _shouldCareAboutSmaller)
        {
            gameObject.SetActive(false);
            return;
        }

        bool enable;
        if (_isPersistent)
        {
            enable = _calendarData.CurrentCalenderIndex >= _caseIndex;
        }
        else
        {
            enable = _calendarData.CurrentCalenderIndex == _caseIndex;
        }

        if (_isReverse)
        {
            enable = !enable;
        }

        gameObject.SetActive(enable);
    }

    #endregion
}
