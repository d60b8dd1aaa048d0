/*
 * Keeps the saved list of found customers and shows one slider per saveable customer. The sliders
 * are built once the customer loader finishes. After that, manual overrides edit the list one
 * customer at a time, while any chapter, day or location change on the calendar rebuilds the whole
 * list from the calendar's events. Overrides and rebuilds publish the list through
 * OnFoundCustomersChanged, and ApplyData and RecordData move it to and from the save string.
 */
using PixelCrushers;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class GenerativeCustomerSaver : Saver
{
    [SerializeField]
    private GenerativeCalendarSaver _calendarSaver;
    [SerializeField]
    private GenerativeCustomerData _affectionSliderTemplate;
    [SerializeField]
    private CustomerLoader _customerLoader;

    private List<GenerativeCustomerData> _affectionSliders = new List<GenerativeCustomerData>();

    private AllCustomersSaveData _foundCustomerData = new AllCustomersSaveData();

    public UnityAction<AllCustomersSaveData> OnFoundCustomersChanged;

	public override void Start()
    {
        base.Start();
        StartCoroutine(GenerateSliders());
        _calendarSaver.OnChapterChanged += RegenerateAfterChapterChange;
        _calendarSaver.OnDayChanged += RegenerateAfterDayChange;
        _calendarSaver.OnLocationChanged += RegenerateAfterLocationChange;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        _calendarSaver.OnChapterChanged -= RegenerateAfterChapterChange;
        _calendarSaver.OnDayChanged -= RegenerateAfterDayChange;
        _calendarSaver.OnLocationChanged -= RegenerateAfterLocationChange;
    }

    /// <summary>
    /// Waits for all customers to load. It then clones the template under the same parent for each
    /// customer marked for saving and links the clone to a fresh record keyed by the customer ID.
    /// </summary>
    private IEnumerator GenerateSliders()
    {
        yield return _customerLoader.LoadAllCustomersSilent();

        foreach(KeyValuePair<int, Customer> kvp in _customerLoader.Customers)
        {
            if (!kvp.Value.ShouldSaveCustomer)
                continue;

			GenerativeCustomerData newSlider = Instantiate(_affectionSliderTemplate, _affectionSliderTemplate.transform.parent);
            newSlider.Initialize();
			_affectionSliders.Add(newSlider);
			newSlider.gameObject.SetActive(true);
			newSlider.LinkCustomerData(new Customer.CustomerData(kvp.Key), kvp.Value.TrueName, false);
            newSlider.OnFoundOverride += OnFoundOverride;
		}
	}

    /// <summary>
    /// Keeps the list free of duplicates. Marking an already found customer returns without raising
    /// the event, while unmarking an absent one still raises it.
    /// </summary>
    private void OnFoundOverride(Customer.CustomerData customer, bool found)
    {
        bool alreadyFound = _foundCustomerData.CustomerData.Contains(customer);
        if (found)
        {
            if (alreadyFound)
                return;

            _foundCustomerData.CustomerData.Add(customer);
        }
        else
        {
			if (alreadyFound)
				_foundCustomerData.CustomerData.Remove(customer);
		}
    
        OnFoundCustomersChanged?.Invoke(_foundCustomerData);
    }

    private void RegenerateAfterDayChange(int newDay)
    {
		RegenerateForDayOnCalendar(_calendarSaver.GetCurrentCalendar(), newDay);
	}

    private void RegenerateAfterLocationChange(EScenetype newLocation)
    {
		RegenerateForDayOnCalendar(_calendarSaver.GetCurrentCalendar(), _calendarSaver.GetCurrentDay());
	}

    private void RegenerateAfterChapterChange(CalendarData calendar)
    {
        RegenerateForDayOnCalendar(calendar, _calendarSaver.GetCurrentDay());
	}

    /// <summary>
    /// Rebuilds from scratch, counting the event customers on days 0 up to day - 1 as found. Day 0
    /// therefore finds nobody, and day 3 reads Days[0] to Days[2]. Each slider is then set to
    /// match, and the found ones are added back to the list.
    /// </summary>
    private void RegenerateForDayOnCalendar(CalendarData calendar, int day)
    {
        _foundCustomerData.CustomerData.Clear();

        HashSet<int> customerIdMap = new HashSet<int>();
        for (int i = 0; i < day; i++)
        {
            foreach(int event_customerId in calendar.Days[i].EventCustomers)
            {
				customerIdMap.Add(event_customerId);
			}
        }

        foreach(GenerativeCustomerData customerSlider in _affectionSliders)
        {
            int customerId = customerSlider.LinkedCustomerData.CustomerID;
            if (customerIdMap.Contains(customerId))
            {
				customerSlider.SetFound(true);
				_foundCustomerData.CustomerData.Add(customerSlider.LinkedCustomerData);
			}
            else
            {
				customerSlider.SetFound(false);
			}
        }
    
        OnFoundCustomersChanged?.Invoke(_foundCustomerData);
	}

	public override void ApplyData(string data)
    {
        // Replaces the list wholesale. Only sliders already created are updated, and no change
        // event is raised here.
        _foundCustomerData = SaveSystem.Deserialize<AllCustomersSaveData>(data, null);

        foreach(GenerativeCustomerData customerData in _affectionSliders)
        {
            Customer.CustomerData customerDataMatch = _foundCustomerData.CustomerData.Find((Customer.CustomerData cd) =>
            {
                return cd.CustomerID == customerData.LinkedCustomerData.CustomerID;
            });

            // Matching is by customer ID. Sliders with no saved record drop their leftover data,
            // and matched ones are relinked to the saved record.
            if(customerDataMatch == null)
            {
                customerData.ClearLingeringData();
                continue;
            }

            customerData.ForcedRelinkFoundCustomer(customerDataMatch);
		}
	}

	public override string RecordData()
    {
        return SaveSystem.Serialize(_foundCustomerData);
	}
}
