/*
 * Maps a day index to a weekday localization term, where day 0 is Monday and the cycle repeats
 * every 7 days. Passing false for shortVersion appends the full-name suffix.
 */
using DG.Tweening;
using UnityEngine;

public static class CalendarUtility
{
    private const string MONDAY_TERM = "UI/MONDAY";
    private const string TUESDAY_TERM = "UI/TUESDAY";
    private const string WEDNESDAY_TERM = "UI/WEDNESDAY";
    private const string THURSDAY_TERM = "UI/THURSDAY";
    private const string FRIDAY_TERM = "UI/FRIDAY";
    private const string SATURDAY_TERM = "UI/SATURDAY";
    private const string SUNDAY_TERM = "UI/SUNDAY";
    private const string FULL_DAY_TERM = "_FULL";


    public static string GetDayTerm(int dayIndex, bool shortVersion = true)
    {
        // Default for any remainder outside 0 to 6, such as a negative index: -1 % 7 is -1 in C#.
        string day = SUNDAY_TERM;
        // Example: dayIndex 9 gives 9 % 7 = 2, so "UI/WEDNESDAY", or "UI/WEDNESDAY_FULL" with
        // shortVersion false.
        switch (dayIndex % 7)
        {
            case 0:
                day = MONDAY_TERM;
                break;

            case 1:
                day = TUESDAY_TERM;
                break;

            case 2:
                day = WEDNESDAY_TERM;
                break;

            case 3:
                day = THURSDAY_TERM;
                break;

            case 4:
                day = FRIDAY_TERM;
                break;

            case 5:
                day = SATURDAY_TERM;
                break;

            case 6:
                day = SUNDAY_TERM;
                break;
        }

        if (!shortVersion)
        {
            day += FULL_DAY_TERM;
        }

        return day;
    }
}
