/*
 * A calendar asset describing one case: its default days and the day the computer unlocks, which
 * CalendarManager copies into CalendarData.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObject/Calendars/Calendar")]
public class DefaultCalendar : ScriptableObject
{
    // 4 weeks (a month)
    public const int AMOUNT_OF_DAYS = 28;
    public const int AMOUNT_OF_DEMODAYS = 16;

    /// <summary>
    /// With int.MaxValue, no CurrentDay reaches the unlock day, so the computer event never fires
    /// for this case.
    /// </summary>
    public int ComputerUnlockDay = int.MaxValue;
    /// <summary>
    /// AMOUNT_OF_DAYS only sets the initial capacity; the number of days is whatever the asset
    /// holds.
    /// </summary>
    public List<DefaultDay> Days = new List<DefaultDay>(AMOUNT_OF_DAYS);
}
