/*
 * A serializable value that pairs a calendar index with a day index, both defaulting to zero.
 */
using UnityEngine;

[System.Serializable]
public struct CalendarDay
{
    public int CalendarIndex;
    public int DayIndex;

    public CalendarDay(int calendarIndex = 0, int dayIndex = 0)
    {
        CalendarIndex = calendarIndex;
        DayIndex = dayIndex;
    }
}
