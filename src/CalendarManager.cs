/*
 * Drives the bar's day flow once the Save System has applied save data. With saved calendar data,
 * it advances or re-initializes the current day, then overwrites every day after it with defaults
 * from the calendar assets. Without saved data, it builds all cases from those assets first and
 * then initializes day 0. InitializeDay sorts the day's events by their dialogue flags, loads the
 * event customers, and later seats the regular customers behind a fade. State is shared through
 * CalendarSaver.AllCalendarData, whose InitializeCurrentDay calls back into InitializeDay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using PixelCrushers;
using PixelCrushers.CustomEnum;
using PixelCrushers.DialogueSystem;
using Peldedex;
using Peldedex.Logs;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.ResourceManagement.AsyncOperations;

[RequireComponent(typeof(CustomerEventStarter))]
public class CalendarManager : MonoBehaviour
{
    public const int DAYS_IN_WEEK = 7;

    [SerializeField] private CalendarSaver _calendarSaver;
    [SerializeField] private CustomerLoader _customerLoader;
    [SerializeField] private CustomerSaver _customerSaver;
    [SerializeField] private CustomerSeatingFade _customerSeatingFade;
    [SerializeField] private UnityEvent _onCustomerShown;
    [SerializeField] private ActiveCustomerSaver _activeCustomerSaver;
    /// <summary>
    /// One default calendar asset per case, in case order; its index is the case index used in
    /// AllCalendarData.Calendars.
    /// </summary>
    [SerializeField] private List<AssetReferenceT<DefaultCalendar>> _calenders = new List<AssetReferenceT<DefaultCalendar>>();

    private CustomerEventStarter _customerEventStarter;

    /// <summary>
    /// Set by the first ShowCustomers call; every later call only raises
    /// OnFinishedSeatingCustomers.
    /// </summary>
    private bool _receivedShowCustomers;
    /// <summary>
    /// Set by GoNextDay and consumed by the next Initialize, which then advances the day instead of
    /// re-initializing the current one.
    /// </summary>
    private bool _goNextDay;

    public delegate void NextDayEvent();

    public delegate void CustomerEnteredBarEvent(Customer customer);

    public delegate void FinishedSeatingCustomersEvent();

    public event NextDayEvent OnNextDayStarted;
    public event CustomerEnteredBarEvent OnBarCustomerLoaded;
    public event CustomerEnteredBarEvent OnEventCustomerLoaded;
    public event FinishedSeatingCustomersEvent OnFinishedSeatingCustomers;

    private void Awake()
    {
        _customerEventStarter = GetComponent<CustomerEventStarter>();

        // The loading screen stays open until SetCustomersInBar or ShowCustomersInternal closes
        // it.
        LoadingScreen.Open(this, false);
    }

    /// <summary>
    /// Initialization starts only after the Save System has applied save data, so
    /// CalendarSaver.ApplyData has already run.
    /// </summary>
    private void Start() => SaveSystem.saveDataApplied += LoadCompleted;

    private void OnDestroy() => SaveSystem.saveDataApplied -= LoadCompleted;

    private void LoadCompleted() => StartCoroutine(Initialize());

    public IEnumerator Initialize()
    {
        yield return _customerSaver.InitializationWait;

        if (_calendarSaver.AllCalendarData != null)
        {
            if (_goNextDay)
            {
                _calendarSaver.AllCalendarData.GoNextDay();
            }
            else
            {
                _calendarSaver.AllCalendarData.InitializeCurrentDay();
            }

            // Reset the go next day check to avoid weird cases like deadline doesn't work anymore.
            _goNextDay = false;

            // The merge runs after the day is initialized; it only replaces days after the current
            // one, so the day just initialized keeps its saved data.
            StartCoroutine(UpdateCalendarData());
        }
        else
        {
            // With no saved calendar, the constructor raises OnNewCalendar for case 0, and the
            // current day is initialized only after every calendar asset has been converted.
            _calendarSaver.AllCalendarData = new AllCalendarData(this);
            StartCoroutine(CreateMainCalendarData(_calendarSaver.AllCalendarData.InitializeCurrentDay));
        }
    }

    private IEnumerator UpdateCalendarData()
    {
        yield return _customerLoader.InitializationWait;

        // Read after GoNextDay has run, so a day just advanced to counts as already saved.
        int calendarCaseIndex = _calendarSaver.AllCalendarData.CurrentCalenderIndex;
        int calendarDayIndex = _calendarSaver.AllCalendarData.CurrentDay;

        // Example: saved at case 1, day 5, case 0 and days 0 to 5 of case 1 stay as saved, while
        // day 6 onward of case 1 and every day of later cases are replaced by asset defaults.
        for (int caseIndex = 0, caseCount = _calenders.Count; caseIndex < caseCount; caseIndex++)
        {
            // Only update the calendars once it reaches the same day as the save data or further.
            if (caseIndex < calendarCaseIndex)
            {
                continue;
            }

            // Each asset load is awaited before the next starts, so cases are handled in order.
            yield return LoadCalendar(_calenders[caseIndex], delegate(DefaultCalendar loadedDefaultCalendar)
            {
                CalendarData loadedCaseData = GetDefaultCalendarData(loadedDefaultCalendar);

                // Check if the newly stored case has been added before, else add it as a new case
                if (_calendarSaver.AllCalendarData.Calendars.Count <= caseIndex)
                {
                    // A case missing from the save is appended and takes its unlock day from the
                    // asset; a case already saved keeps its saved ComputerUnlockDay.
                    _calendarSaver.AllCalendarData.Calendars.Add(new CalendarData());
                    _calendarSaver.AllCalendarData.Calendars[caseIndex].ComputerUnlockDay =
                        loadedCaseData.ComputerUnlockDay;
                }

                for (int dayIndex = 0, dayCount = loadedCaseData.Days.Count; dayIndex < dayCount; dayIndex++)
                {
                    // Add/update default day data only if the day is passed the calendar day or the next cases
                    if (caseIndex == calendarCaseIndex && dayIndex <= calendarDayIndex)
                    {
                        continue;
                    }

                    // Check if the newly stored day has been added before, else add it as a new day
                    if (_calendarSaver.AllCalendarData.Calendars[caseIndex].Days.Count <= dayIndex)
                    {
                        // A placeholder extends the list so that the assignment below can index
                        // dayIndex.
                        _calendarSaver.AllCalendarData.Calendars[caseIndex].Days.Add(new DayData());
                    }

                    _calendarSaver.AllCalendarData.Calendars[caseIndex].Days[dayIndex] = loadedCaseData.Days[dayIndex];
                }
            });

            // The asset is released once the callback has converted it.
            _calenders[caseIndex].ReleaseAsset();
        }
    }

    private IEnumerator CreateMainCalendarData(Action callback)
    {
        yield return _customerLoader.InitializationWait;

        foreach (AssetReferenceT<DefaultCalendar> defaultCalendarAssetRef in _calenders)
        {
            yield return LoadCalendar(defaultCalendarAssetRef,
                delegate(DefaultCalendar loadedCalendar)
                {
                    // Calendars is filled in asset order, so each case index matches its
                    // _calenders index.
                    _calendarSaver.AllCalendarData.Calendars.Add(GetDefaultCalendarData(loadedCalendar));
                });

            defaultCalendarAssetRef.ReleaseAsset();
        }

        callback?.Invoke();
    }

    private CalendarData GetDefaultCalendarData(DefaultCalendar defaultCalendar)
    {
        CalendarData calendarData = new CalendarData();
        calendarData.ComputerUnlockDay = defaultCalendar.ComputerUnlockDay;

        foreach (DefaultDay defaultDay in defaultCalendar.Days)
        {
            DayData dayData = new DayData();

            foreach (KeyValuePair<AssetReferenceT<Customer>, DayInfo> customerDefaultDay in
                     (Dictionary<AssetReferenceT<Customer>, DayInfo>)defaultDay.CustomerAssetRefs)
            {
                bool useCustomerID = false;

                // int.MinValue is the lookup's not-found result; such entries are skipped with a
                // warning, and because both lists of a pair are appended together, their alignment
                // holds.
                int customerID = _customerLoader.GetCustomerIdFromGUID(customerDefaultDay.Key.AssetGUID);
                if (customerID != int.MinValue)
                {
                    useCustomerID = true;

                    dayData.Customers.Add(customerID);
                    dayData.DayMoodSeat.Add(customerDefaultDay.Value);
                }

                if (!useCustomerID)
                    this.PostWarning(
                        $"We didn't find a customer used in the calendar in the database please update the database");
            }

            foreach (KeyValuePair<AssetReferenceT<Customer>, EventInfo> eventDefaultDay in
                     (Dictionary<AssetReferenceT<Customer>, EventInfo>)defaultDay.CustomerEventAssetRefs)
            {
                bool useCustomerID = false;

                int customerID = _customerLoader.GetCustomerIdFromGUID(eventDefaultDay.Key.AssetGUID);
                if (customerID != int.MinValue)
                {
                    useCustomerID = true;

                    dayData.EventCustomers.Add(customerID);
                    dayData.EventDayInfo.Add(eventDefaultDay.Value);
                }

                if (!useCustomerID)
                    this.PostWarning(
                        $"We didn't find a customer used in the calendar in the database please update the database");
            }

            calendarData.Days.Add(dayData);
        }

        return calendarData;
    }

    public void InitializeDay(DayData currentDayData)
    {
        // Lets CustomerEventStarter's OnShowCustomers trigger the regular seating.
        _customerEventStarter.OnShowCustomers += ShowCustomers;
        List<int> eventCustomerToLoad = new List<int>();
        List<EventInfo> eventCustomerInfo = new List<EventInfo>();
        List<int> customerToRemove = new List<int>();

        for (int customerIndex = 0, customerCount = currentDayData.EventCustomers.Count;
             customerIndex < customerCount;
             customerIndex++)
        {
            // An event whose flags hold and that is not end-of-day is loaded now; one whose flags
            // fail and that is not end-of-day is dropped from the day; end-of-day events are left
            // for FinishUpDay whatever their flags.
            if (AreFlagsEnabled(currentDayData.EventDayInfo[customerIndex].EnabledDialogueFlags) &&
                !currentDayData.EventDayInfo[customerIndex].IsEndOfDayEvent)
            {
                eventCustomerToLoad.Add(currentDayData.EventCustomers[customerIndex]);
                eventCustomerInfo.Add(currentDayData.EventDayInfo[customerIndex]);
            }
            else if (!AreFlagsEnabled(currentDayData.EventDayInfo[customerIndex].EnabledDialogueFlags) &&
                     !currentDayData.EventDayInfo[customerIndex].IsEndOfDayEvent)
            {
                customerToRemove.Add(currentDayData.EventCustomers[customerIndex]);
            }
        }

        // Removal happens after the loop, because removing inside it would shift the indices being
        // walked; the loop variable holds customer IDs, not indices.
        foreach (int index in customerToRemove)
        {
            _calendarSaver.AllCalendarData.RemoveCustomerEventFromCurrentDay(index);
        }

        _customerEventStarter.SetupCustomersEvents(eventCustomerToLoad, eventCustomerInfo);

        StartCoroutine(SetCustomersInBar(eventCustomerToLoad, currentDayData));
    }

    public void StartSetCustomersInBar(List<int> eventCustomerToLoad, DayData currentDayData)
    {
        StartCoroutine(SetCustomersInBar(eventCustomerToLoad, currentDayData));
    }

    public IEnumerator SetCustomersInBar(List<int> eventCustomerToLoad, DayData currentDayData)
    {
        yield return _customerLoader.InitializationWait;

        foreach (int customerID in eventCustomerToLoad)
        {
            yield return _customerLoader.LoadCustomerWithID(customerID, false);
            yield return _customerLoader.LoadTalkingSprites(_customerLoader.Customers[customerID]);

            // Event customers always start the day unserved.
            _customerLoader.Customers[customerID].Served = false;

            OnEventCustomerLoaded?.Invoke(_customerLoader.Customers[customerID]);
        }

        // Continue with seating the customers of the day when there's no events today
        if (eventCustomerToLoad.Count == 0)
        {
            ShowCustomers();
        }
        else
        {
            // With events queued, the loading screen closes here, and regular seating waits for
            // the OnShowCustomers handler.
            LoadingScreen.Close(this);
        }
    }

    private void ShowCustomers()
    {
        if (_receivedShowCustomers)
        {
            OnFinishedSeatingCustomers?.Invoke();
            return;
        }

        _receivedShowCustomers = true;
        StartCoroutine(ShowCustomersInternal(true));
    }

    private IEnumerator ShowCustomersInternal(bool throwEvent)
    {
        if (throwEvent)
        {
            // The fade-in finishes before any customer is placed, and the fade-out starts only
            // after all of them are placed.
            _customerSeatingFade.DoFadeIn();
            _onCustomerShown?.Invoke();
            yield return new WaitForSeconds(_customerSeatingFade.FadeInDuration);
        }

        DayData currentDayData = _calendarSaver.AllCalendarData.CurrentDayData;

        _customerEventStarter.SetupCustomerSeats(currentDayData.Customers);

        for (int customerIndex = 0, customerCount = currentDayData.Customers.Count;
             customerIndex < customerCount;
             customerIndex++)
        {
            // Customers whose flags don't hold are neither loaded nor shown.
            if (!AreFlagsEnabled(currentDayData.DayMoodSeat[customerIndex].EnabledDialogueFlags))
            {
                continue;
            }

            int customerID = currentDayData.Customers[customerIndex];

            // The currently active customer is skipped entirely, including its day settings.
            if (_activeCustomerSaver.CurrentActiveCustomerData != null &&
                customerID == _activeCustomerSaver.CurrentActiveCustomerData.CustomerID)
            {
                continue;
            }

            yield return _customerLoader.LoadCustomerWithID(customerID, false);
            yield return _customerLoader.LoadTalkingSprites(_customerLoader.Customers[customerID]);
            SetCustomerDaySettings(_customerLoader.Customers[customerID],
                currentDayData.DayMoodSeat[customerIndex]);

            // Without throwEvent, the customer is configured but not announced.
            if (!throwEvent)
            {
                continue;
            }

            // When the active customer is in a multi-customer conversation, its partners receive
            // their day settings but no OnBarCustomerLoaded.
            if (_activeCustomerSaver.CurrentActiveCustomerData != null &&
                _activeCustomerSaver.CurrentActiveCustomerData.CustomerID >= 0 &&
                _customerLoader.Customers.ContainsKey(_activeCustomerSaver.CurrentActiveCustomerData.CustomerID) &&
                _customerLoader.Customers[_activeCustomerSaver.CurrentActiveCustomerData.CustomerID].IsMultiConvo)
            {
                Customer selectedCustomer = _customerLoader.Customers[
                    _activeCustomerSaver.CurrentActiveCustomerData.CustomerID];

                bool foundCustomerMulti = false;
                foreach (KeyValuePair<ETalkingSeatPosition, DictionaryCustomerInt>
                         fellowBartender in
                         (Dictionary<ETalkingSeatPosition, DictionaryCustomerInt>)selectedCustomer.MultiConvoCustomers)
                {
                    if (fellowBartender.Value.CustomerID != customerID)
                    {
                        continue;
                    }

                    foundCustomerMulti = true;
                    break;
                }

                if (foundCustomerMulti)
                {
                    continue;
                }
            }

            OnBarCustomerLoaded?.Invoke(_customerLoader.Customers[currentDayData.Customers[customerIndex]]);
        }

        LoadingScreen.Close(this);

        if (!throwEvent)
        {
            yield break;
        }

        OnFinishedSeatingCustomers?.Invoke();
        _customerSeatingFade.DoFadeOut();
    }

    private void SetCustomerDaySettings(Customer customer, DayInfo day)
    {
        // Set Customer Preferences based on the day information
        if (day.OverrideMood)
        {
            customer.BadMood = day.BadMood;
        }

        // ESeat.DefaultSeat in the day entry means the customer's own Seat is used.
        customer.CurrentSeat = day.Seat != ESeat.DefaultSeat ? day.Seat : customer.Seat;
        customer.CanBeSpokenTo = day.CanBeSpokenTo;

        customer.ActionCount = day.ActionCount;
        customer.Served = day.HasServedDrink;

        // Drink state is restored only for served customers; an unserved entry leaves the
        // customer's alcohol level, drink and ruined state as they were.
        if (day.HasServedDrink)
        {
            customer.CurrentAlcoholLevel = day.AlcoholLevel;
            customer.DrinkID = day.DrinkID;
            customer.Ruined = day.Ruined;
        }
    }

    public void GoNextDay()
    {
        // This only records the request and notifies listeners; the day advances in Initialize
        // after the next save-data application.
        _goNextDay = true;
        OnNextDayStarted?.Invoke();
    }

    private bool AreFlagsEnabled(List<DialogueFlags> dialogueFlags)
    {
        bool allFlagsCorrect = true;
        foreach (DialogueFlags flag in dialogueFlags)
        {
            bool variable = DialogueLua.GetVariable(flag.DialogueFlag, false);
            allFlagsCorrect &= variable == flag.ShouldBeTrue;
        }

        return allFlagsCorrect;
    }

    private IEnumerator LoadCalendar(AssetReferenceT<DefaultCalendar> calendar, Action<DefaultCalendar> callback)
    {
        AsyncOperationHandle<DefaultCalendar> asyncOperationCalendar = calendar.LoadAssetAsync();

        yield return asyncOperationCalendar;

        // The loaded asset goes to the callback before the caller releases it.
        callback(asyncOperationCalendar.Result);
    }
}
