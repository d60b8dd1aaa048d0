/*
 * Holds the saved calendar state: a list of cases, each a list of days, and each day a DayData
 * with two pairs of index-aligned lists, one for seated customers and one for event customers.
 * AllCalendarData tracks the current case and day and advances them with GoNextDay, rolling into
 * the next case after the last day. It keeps CalendarSaver's static day and case in step and
 * raises its events before handing the current DayData to CalendarManager.InitializeDay. Its
 * per-customer helpers act on CurrentDayData, and HasCustomersLeft checks Dialogue System
 * variables against each entry's flags.
 */
using System;
using System.Collections.Generic;
using PixelCrushers;
using PixelCrushers.CustomEnum;
using PixelCrushers.DialogueSystem;
using Peldedex;
using UnityEngine;
using Action = System.Action;

/// <summary>
/// Customers[i] and DayMoodSeat[i] describe the same customer, as do EventCustomers[i] and
/// EventDayInfo[i]; the methods below add or remove both entries of a pair together to keep that
/// alignment.
/// </summary>
[Serializable]
public class DayData
{
    public List<int> Customers = new List<int>();
    public List<DayInfo> DayMoodSeat = new List<DayInfo>();

    public List<int> EventCustomers = new List<int>();
    public List<EventInfo> EventDayInfo = new List<EventInfo>();

    public void RemoveCustomer(int customerID)
    {
        // Only the first match is removed; an ID that isn't present leaves both lists unchanged.
        int customerIndex = Customers.IndexOf(customerID);
        if (customerIndex >= 0)
        {
            Customers.RemoveAt(customerIndex);
            DayMoodSeat.RemoveAt(customerIndex);
        }
    }

    public void AddSeatedCustomer(Customer customer)
    {
        // A customer already listed keeps its existing entry, so a second call neither duplicates
        // nor refreshes the snapshot.
        if (Customers.Contains(customer.CustomerID))
        {
            return;
        }

        Customers.Add(customer.CustomerID);
        // Snapshot of the customer's live state; OverrideMood is false, so
        // CalendarManager.SetCustomerDaySettings won't write BadMood back onto the customer when
        // the day is reloaded.
        DayInfo newDayMoodSeat = new DayInfo
        {
            BadMood = customer.BadMood,
            Seat = customer.Seat,
            CanBeSpokenTo = customer.CanBeSpokenTo,
            ActionCount = customer.ActionCount,
            HasServedDrink = customer.Served,
            AlcoholLevel = customer.CurrentAlcoholLevel,
            DrinkID = customer.DrinkID,
            Ruined = customer.Ruined,
            OverrideMood = false
        };

        customer.CurrentSeat = customer.Seat;

        DayMoodSeat.Add(newDayMoodSeat);
    }

    public void RemoveCustomerInteraction(int customerID)
    {
        int customerIndex = Customers.IndexOf(customerID);
        if (customerIndex >= 0)
        {
            // Only the flag changes; the customer stays in the day, but CanAnyCustomersSpeak no
            // longer counts it.
            DayMoodSeat[customerIndex].CanBeSpokenTo = false;
        }
    }

    public void RemoveEvent(int customerID)
    {
        int customerIndex = EventCustomers.IndexOf(customerID);
        if (customerIndex >= 0)
        {
            EventDayInfo.RemoveAt(customerIndex);
        }

        // List.Remove drops the first occurrence, which is the same index found above, so both
        // event lists stay aligned; with EventCustomers [4, 7], removing 7 drops EventDayInfo[1]
        // and leaves [4].
        EventCustomers.Remove(customerID);
    }

    public void UpdateCustomerActions(int customerID, int actions, bool served, int alcoholLevel, int drinkID,
        bool ruined)
    {
        // IDs not in Customers are ignored; the mood, seat and speaking parts of the entry are
        // left as they were.
        int customerIndex = Customers.IndexOf(customerID);
        if (customerIndex >= 0)
        {
            DayMoodSeat[customerIndex].ActionCount = actions;
            DayMoodSeat[customerIndex].HasServedDrink = served;
            DayMoodSeat[customerIndex].AlcoholLevel = alcoholLevel;
            DayMoodSeat[customerIndex].DrinkID = drinkID;
            DayMoodSeat[customerIndex].Ruined = ruined;
        }
    }

    public void RemoveAllCustomers()
    {
        // Only the seated customers are cleared; EventCustomers and EventDayInfo are left
        // untouched.
        Customers.Clear();
        DayMoodSeat.Clear();
    }
}

[Serializable]
public class CalendarData
{
    /// <summary>
    /// Compared against CurrentDay in AllCalendarData.InitializeCurrentDay.
    /// </summary>
    public int ComputerUnlockDay;
    public List<DayData> Days = new List<DayData>();
}

[Serializable]
public class AllCalendarData
{
    public delegate void InitializeNewCalendarEvent(int caseIndex);

    public delegate void InitializeNewDayEvent(int day);

    public delegate void ComputerDayPassedEvent();

    /// <summary>
    /// These two events are static, so they are raised for every AllCalendarData instance; handlers
    /// on the instance events below are lost when CalendarSaver.AllCalendarData is replaced.
    /// </summary>
    public static event ComputerDayPassedEvent OnComputerDayPassed;

    public static event InitializeNewCalendarEvent OnNewCalendar;

    public int CurrentCalenderIndex;
    public int CurrentDay;

    public event InitializeNewDayEvent OnNewDay;
    public event InitializeNewDayEvent OnCurrentDayInitialized;

    public List<CalendarData> Calendars = new List<CalendarData>();

    public CalendarManager CalendarManager;

    /// <summary>
    /// Throws if the case or day index is outside the lists, for example before CalendarManager has
    /// filled Calendars for a newly created instance.
    /// </summary>
    public DayData CurrentDayData => Calendars[CurrentCalenderIndex].Days[CurrentDay];

    public CalendarDay CurrentCalendarDay => new CalendarDay(CurrentCalenderIndex, CurrentDay);

    /// <summary>
    /// True on the last day of the current case; with 28 days that is CurrentDay 27.
    /// </summary>
    public bool IsDeadlineDay => CurrentDay == Calendars[CurrentCalenderIndex].Days.Count - 1;

    /// <summary>
    /// Also true when Calendars is empty, since Count - 1 is then -1.
    /// </summary>
    public bool IsFinalCase => CurrentCalenderIndex >= Calendars.Count - 1;

    /// <summary>
    /// An empty calendar with no manager that raises no event, for the debug save editor
    /// (GenerativeCalendarSaver) and for deserializing.
    /// </summary>
    public AllCalendarData()
    {
    }

    public AllCalendarData(CalendarManager calendarManager, int currentCalenderIndex = 0)
    {
        this.CalendarManager = calendarManager;
        CurrentCalenderIndex = currentCalenderIndex;

        // Raised from the constructor, before Calendars has been filled, so handlers get only the
        // case index.
        OnNewCalendar?.Invoke(CurrentCalenderIndex);
    }

    public void GoNextDay()
    {
        CurrentDay++;

        // Stepping past the last day rolls into the next case at day 0 instead; that path skips
        // the autosave and OnNewDay.
        if (CurrentDay >= Calendars[CurrentCalenderIndex].Days.Count)
        {
            GoNextCalendar();
            return;
        }

        // The autosave runs after the increment but before the static mirror, OnNewDay and the
        // day's initialization.
        CustomSaveSystem.AutoSave();

        CalendarSaver.CurrentDay = CurrentDay;
        CalendarSaver.CurrentCalendar = CurrentCalenderIndex;

        OnNewDay?.Invoke(CurrentDay);

        InitializeCurrentDay();
    }

    private void GoNextCalendar()
    {
        // The index is not checked against Calendars.Count; InitializeCurrentDay reads Calendars
        // at the new index, so that case must exist.
        CurrentCalenderIndex++;
        CurrentDay = 0;

        CalendarSaver.CurrentDay = CurrentDay;
        CalendarSaver.CurrentCalendar = CurrentCalenderIndex;

        OnNewCalendar?.Invoke(CurrentCalenderIndex);

        InitializeCurrentDay();
    }

    public void InitializeCurrentDay()
    {
        // Fires on every initialized day from the unlock day onward, not only once; with
        // ComputerUnlockDay 3, days 3, 4 and later each raise it, while the default int.MaxValue
        // never does.
        if (CurrentDay >= Calendars[CurrentCalenderIndex].ComputerUnlockDay)
        {
            OnComputerDayPassed?.Invoke();
        }

        OnCurrentDayInitialized?.Invoke(CurrentDay);

        // Needs CalendarManager to be set; the parameterless constructor leaves it null, and
        // CalendarSaver.ApplyData reattaches it after deserializing.
        CalendarManager.InitializeDay(CurrentDayData);
    }

    public void AddCustomerToCurrentDayAsSeated(Customer customer)
    {
        CurrentDayData.AddSeatedCustomer(customer);
    }

    public void RemoveCustomerFromCurrentDay(int customerID)
    {
        CurrentDayData.RemoveCustomer(customerID);
    }

    public void RemoveCustomerInteractionFromCurrentDay(int customerID)
    {
        CurrentDayData.RemoveCustomerInteraction(customerID);
    }

    public void RemoveCustomerEventFromCurrentDay(int customerID)
    {
        CurrentDayData.RemoveEvent(customerID);
    }

    public void UpdateCustomerActionsServed(int customerID, int actions, bool served, int alcoholLevel,
        int drinkID, bool ruined)
    {
        CurrentDayData.UpdateCustomerActions(customerID, actions, served, alcoholLevel, drinkID, ruined);
    }

    public bool HasCustomersLeft()
    {
        // True only when at least one entry can be spoken to and has all its dialogue flags
        // satisfied.
        if (CurrentDayData.Customers.Count > 0 && CanAnyCustomersSpeak())
        {
            return true;
        }

        return false;
    }

    private bool CanAnyCustomersSpeak()
    {
        foreach (DayInfo day in CurrentDayData.DayMoodSeat)
        {
            if (!day.CanBeSpokenTo || !AreFlagsEnabled(day.EnabledDialogueFlags))
            {
                continue;
            }

            return true;
        }

        return false;
    }

    private bool AreFlagsEnabled(List<DialogueFlags> dialogueFlags)
    {
        // Each flag's Dialogue System variable, read with false as the default, must equal
        // ShouldBeTrue; a single mismatch makes the result false, and an empty list yields true.
        bool allFlagsCorrect = true;
        foreach (DialogueFlags flag in dialogueFlags)
        {
            bool variable = DialogueLua.GetVariable(flag.DialogueFlag, false);
            allFlagsCorrect &= variable == flag.ShouldBeTrue;
        }

        return allFlagsCorrect;
    }
}
