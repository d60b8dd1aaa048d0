/*
 * Shows the current day number, one-based, in the attached text component. With a CalendarSaver,
 * it waits for calendar data and follows OnCurrentDayInitialized; without one, it shows the static
 * CalendarSaver.CurrentDay once.
 */
using System.Collections;
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TMP_Text))]
public class DayUpdater : MonoBehaviour
{
    [SerializeField] private CalendarSaver _calendarSaver;

    private TMP_Text _dayText;

    private void Awake() => _dayText = GetComponent<TMP_Text>();

    private IEnumerator Start()
    {
        if (_calendarSaver != null)
        {
            // AllCalendarData is null until save data is applied or CalendarManager creates it.
            yield return new WaitUntil(() => _calendarSaver.AllCalendarData != null);
            UpdateDay(_calendarSaver.AllCalendarData.CurrentDay);

            _calendarSaver.AllCalendarData.OnCurrentDayInitialized += UpdateDay;
        }
        else
        {
            // Shows 0 if no calendar has yet set the static day, which starts at -1.
            UpdateDay(CalendarSaver.CurrentDay);
        }
    }

    private void OnDestroy()
    {
        if (_calendarSaver != null && _calendarSaver.AllCalendarData != null)
            _calendarSaver.AllCalendarData.OnCurrentDayInitialized -= UpdateDay;
    }

    /// <summary>
    /// Day index 0 is displayed as "1".
    /// </summary>
    private void UpdateDay(int day) => _dayText.text = (day + 1).ToString();
}
