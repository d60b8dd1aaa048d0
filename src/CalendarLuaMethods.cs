/*
 * Exposes calendar queries and customer-removal actions to Dialogue System Lua scripts,
 * registering the functions while the component is enabled and unregistering them when it is
 * disabled. Every removal first turns a customer GUID into a numeric ID through the customer
 * loader. It then edits the AllCalendarData held by the calendar saver, so changes land in the
 * same data the saver holds. Week, calendar and current-day removals all end in
 * RemoveCustomerFromDay.
 */
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class CalendarLuaMethods : MonoBehaviour
{
    [SerializeField]
    private CalendarSaver _calendarSaver;
    [SerializeField]
    private CustomerLoader _customerLoader;
    [SerializeField]
    private CustomerEventStarter _customerEventStarter;

    private void OnEnable()
    {
        // Each lambda only identifies which method to bind. Lua calls supply their own arguments,
        // and every name registered here must also be unregistered in OnDisable.
        Lua.RegisterFunction("GetCurrentDayOfWeek", this, SymbolExtensions.GetMethodInfo(() => GetCurrentDayOfWeek()));
        Lua.RegisterFunction("GetCurrentDayOfMonth", this, SymbolExtensions.GetMethodInfo(() => GetCurrentDayOfMonth()));
        Lua.RegisterFunction("GetCurrentWeek", this, SymbolExtensions.GetMethodInfo(() => GetCurrentWeek()));

        Lua.RegisterFunction("RemoveCustomerFromWeek", this, SymbolExtensions.GetMethodInfo(() => RemoveCustomerFromWeek(string.Empty, string.Empty)));

        Lua.RegisterFunction("RemoveCustomerFromAllCalendars", this, SymbolExtensions.GetMethodInfo(() => RemoveCustomerFromAllCalendars(string.Empty)));
        Lua.RegisterFunction("RemoveCustomerFromCurrentCalendars", this, SymbolExtensions.GetMethodInfo(() => RemoveCustomerFromCurrentCalendars(string.Empty)));

        Lua.RegisterFunction("RemoveEventCustomerFromCurrentDay", this, SymbolExtensions.GetMethodInfo(() => RemoveEventCustomerFromCurrentDay(string.Empty)));
        Lua.RegisterFunction("RemoveCustomerFromCurrentDay", this, SymbolExtensions.GetMethodInfo(() => RemoveCustomerFromCurrentDay(string.Empty)));

        Lua.RegisterFunction("EndCalendar", this, SymbolExtensions.GetMethodInfo(() => EndCalendar()));
    }

    private void OnDisable()
    {
        Lua.UnregisterFunction("GetCurrentDayOfWeek");
        Lua.UnregisterFunction("GetCurrentDayOfMonth");
        Lua.UnregisterFunction("GetCurrentWeek");

        Lua.UnregisterFunction("RemoveCustomerFromWeek");

        Lua.UnregisterFunction("RemoveCustomerFromAllCalendars");
        Lua.UnregisterFunction("RemoveCustomerFromCurrentCalendars");

        Lua.UnregisterFunction("RemoveEventCustomerFromCurrentDay");
        Lua.UnregisterFunction("RemoveCustomerFromCurrentDay");

        Lua.UnregisterFunction("EndCalendar");
    }

    public double GetCurrentDayOfWeek()
    {
        // Days are counted from zero, so CurrentDay 9 gives 9 % 7 = 2.
        return _calendarSaver.AllCalendarData.CurrentDay % 7;
    }

    public double GetCurrentDayOfMonth()
    {
        return _calendarSaver.AllCalendarData.CurrentDay;
    }

    public double GetCurrentWeek()
    {
        // The addition and division happen on ints before widening to double, so the result is
        // truncated: CurrentDay 13 gives 14 / 7 = 2, and CurrentDay 5 gives 6 / 7 = 0.
        return (_calendarSaver.AllCalendarData.CurrentDay + 1) / 7;
    }

    /// <summary>
    ///     Removes the customer from every day of the given week in the current calendar.
    /// </summary>
    public void RemoveCustomerFromWeek(string customerGUID, string weekStr)
    {
        int week = 0;
        // A string that fails to parse leaves week at 0.
        int.TryParse(weekStr, out week);

        int calendarIndex = _calendarSaver.AllCalendarData.CurrentCalenderIndex;
        CalendarData calendarData = _calendarSaver.AllCalendarData.Calendars[calendarIndex];

        int customerID = GetCustomerIdFromGUID(customerGUID);

        // Weeks are counted from 1, so week "2" covers day indices 7 through 13 of the current
        // calendar.
        int firstDayInWeek = ((week - 1) * 7);
        for(int i = firstDayInWeek; i < firstDayInWeek + 7; i++)
        {
            RemoveCustomerFromDay(calendarData.Days[i], customerID);
        }
    }

    public void RemoveCustomerFromAllCalendars(string customerGUID)
    {
        AllCalendarData allCalendarData = _calendarSaver.AllCalendarData;
        int customerID = GetCustomerIdFromGUID(customerGUID);
        // The loop starts at the current calendar index, so earlier calendars keep the customer.
        for(int i = allCalendarData.CurrentCalenderIndex, count = allCalendarData.Calendars.Count; i < count; i++)
        {
            RemoveCustomerFromCalendar(allCalendarData.Calendars[i], customerID);
        }
    }

    public void RemoveCustomerFromCurrentCalendars(string customerGUID)
    {
        AllCalendarData allCalendarData = _calendarSaver.AllCalendarData;
        int customerID = GetCustomerIdFromGUID(customerGUID);
        // Only the calendar at CurrentCalenderIndex is edited.
        RemoveCustomerFromCalendar(allCalendarData.Calendars[allCalendarData.CurrentCalenderIndex], customerID);
    }

    private void RemoveCustomerFromCalendar(CalendarData calendar, int customerID)
    {
        // The loop bound is Count, so every day of each calendar is visited.
        for(int i = 0, count = calendar.Days.Count; i < count; i++)
        {
            RemoveCustomerFromDay(calendar.Days[i], customerID);
        }
    }

    private void RemoveCustomerFromDay(DayData day, int customerID)
    {
        // The search runs from the end and stops at the first hit, so only the last occurrence of
        // the ID is removed from each list.
        for(int i = day.Customers.Count - 1; i >= 0; i--)
        {
            if(day.Customers[i] == customerID)
            {
                day.Customers.RemoveAt(i);
                // DayMoodSeat is index-aligned with Customers, so the same index is removed from
                // both to keep the pairs matched.
                day.DayMoodSeat.RemoveAt(i);
                break;
            }
        }

        for (int i = day.EventCustomers.Count - 1; i >= 0; i--)
        {
            if (day.EventCustomers[i] == customerID)
            {
                day.EventCustomers.RemoveAt(i);
                // EventDayInfo is kept index-aligned with EventCustomers in the same way.
                day.EventDayInfo.RemoveAt(i);
                break;
            }
        }
    }

    private void RemoveEventCustomerFromCurrentDay(string customerGUID)
    {
        int customerID = GetCustomerIdFromGUID(customerGUID);
        // The event is removed from the event starter first, and then from the current day in the
        // saved calendar data.
        _customerEventStarter.RemoveEvent(customerID);
        _calendarSaver.AllCalendarData.RemoveCustomerEventFromCurrentDay(customerID);
    }

    private void RemoveCustomerFromCurrentDay(string customerGUID)
    {
        int calendarIndex = _calendarSaver.AllCalendarData.CurrentCalenderIndex;
        int dayIndex = _calendarSaver.AllCalendarData.CurrentDay;
        CalendarData calendarData = _calendarSaver.AllCalendarData.Calendars[calendarIndex];

        int customerID = GetCustomerIdFromGUID(customerGUID);
        // Both the regular and the event lists of the current day are searched.
        RemoveCustomerFromDay(calendarData.Days[dayIndex], customerID);
    }

    private int GetCustomerIdFromGUID(string customerGUID)
    {
        return _customerLoader.GetCustomerIdFromGUID(customerGUID);
    }

    private void EndCalendar()
    {
        // Running conversations are stopped before the CaseEnd scene is loaded through the save
        // system.
        DialogueManager.StopAllConversations();
        SaveSystem.LoadScene(SceneLoader.TypeToSceneName(EScenetype.CaseEnd));
    }
}
