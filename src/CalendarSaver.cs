/*
 * Bridges AllCalendarData and the Save System by serializing it in RecordData and restoring it in
 * ApplyData. It also mirrors the current day and case into static fields that other code can read
 * without a scene reference. When the saved string is empty or cannot be deserialized,
 * AllCalendarData stays null, and CalendarManager.Initialize then builds the calendars from the
 * default assets.
 */
using System;
using PixelCrushers;
using PixelCrushers.CustomEnum;
using Peldedex;
using Peldedex.Logs;
using UnityEngine;

public class CalendarSaver : Saver
{
    [Header("Scene References")]
    [SerializeField] private CalendarManager _calendarManager;

    /// <summary>
    /// Both stay -1 until a calendar is assigned, and AllCalendarData.GoNextDay keeps them current
    /// afterwards.
    /// </summary>
    public static int CurrentDay = -1;
    public static int CurrentCalendar = -1;

    private AllCalendarData _allCalendarData;

    public AllCalendarData AllCalendarData
    {
        get => _allCalendarData;
        set
        {
            // The value must not be null, because the next line reads its fields.
            _allCalendarData = value;

            CurrentDay = _allCalendarData.CurrentDay;
            CurrentCalendar = _allCalendarData.CurrentCalenderIndex;
        }
    }

    public override void ApplyData(string mainCalendarData)
    {
        if (mainCalendarData == null || String.IsNullOrEmpty(mainCalendarData))
        {
            this.PostWarning(
                $"Save data did not include the main calendar data, initializing the manager for the data");
            return;
        }

        AllCalendarData tmpData = SaveSystem.Deserialize<AllCalendarData>(mainCalendarData);

        // We need to add this check for save data before the main calendar data addition, because deserializing will fail here
        if (tmpData == null)
        {
            this.PostWarning(
                $"Unable to convert saved string to main calendar data, might be old save data. Initializing from default values");

            return;
        }

        this.AllCalendarData = tmpData;

        // Reattaches the scene manager so InitializeCurrentDay can reach InitializeDay.
        AllCalendarData.CalendarManager = _calendarManager;
    }

    public override string RecordData()
    {
        return SaveSystem.Serialize(_allCalendarData);
    }
}
