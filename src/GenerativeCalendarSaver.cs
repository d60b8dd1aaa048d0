/*
 * Loads each addressable calendar asset in list order and turns it into CalendarData, with
 * customers resolved to IDs through the customer loader. Each loaded calendar also adds a chapter
 * dropdown option and is then released. After loading, it wires the chapter dropdown and day
 * slider and selects chapter 0. As a Pixel Crushers Saver it serializes the whole AllCalendarData
 * on record, and on apply it restores the data and sets the dropdowns and slider without firing
 * their listeners. Chapter, location and day changes are reported through the three public
 * actions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Peldedex.Logs;
using Peldedex;
using I2.Loc;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.UI;
using PixelCrushers;
using UnityEngine.ResourceManagement.AsyncOperations;
using TMPro;

public class GenerativeCalendarSaver : PixelCrushers.Saver
{
	/// <summary>
	/// Calendars are 0 indexed, default common starts with 1st calendar
	/// </summary>
	[SerializeField]
	private List<AssetReferenceT<DefaultCalendar>> _availableCalendars = new List<AssetReferenceT<DefaultCalendar>>();
	[SerializeField]
	private TMP_Dropdown _chapterDropdown;
	[SerializeField]
	private TMP_Dropdown _locationDropdown;
	[SerializeField]
	private int _barSceneIndex;
	[SerializeField]
	private int _homeSceneIndex = 1;
	[SerializeField]
	private Slider _daySlider;
	/// <summary>
	/// Created in Start and replaced as a whole by ApplyData; it holds the calendars, the chosen
	/// chapter index and a zero-based current day.
	/// </summary>
	private AllCalendarData _allCalendarData;
	[SerializeField]
	private CustomerLoader _customerLoader;
	/// <summary>
	/// Also raised once by the explicit SetCurrentChapter(0) at the end of LoadCalendars.
	/// </summary>
	public UnityAction<CalendarData> OnChapterChanged;
	public UnityAction<EScenetype> OnLocationChanged;
	public UnityAction<int> OnDayChanged;

	public override void Start()
	{
		_allCalendarData = new AllCalendarData();
		_locationDropdown.onValueChanged.AddListener(ChangeLocation);
		// Calendars arrive over several frames, so Calendars stays empty until the coroutine has
		// finished, and GetCurrentCalendar must not be called before then.
		StartCoroutine(LoadCalendars());
	}

	private IEnumerator LoadCalendars()
	{
		_chapterDropdown.options.Clear();
		foreach (AssetReferenceT<DefaultCalendar> defaultCalendarAssetRef in _availableCalendars)
		{
			// Yielding the nested routine waits for each load to finish before the next starts, so
			// the dropdown option at position i always matches Calendars[i].
			yield return LoadCalendar(defaultCalendarAssetRef, (DefaultCalendar loadedDefaultCalendar) => {
				_allCalendarData.Calendars.Add(GetDefaultCalendarData(loadedDefaultCalendar));
				_chapterDropdown.options.Add(new TMP_Dropdown.OptionData(loadedDefaultCalendar.name));
			});
			// The asset can be released here because its contents have already been read into the
			// CalendarData list.
			defaultCalendarAssetRef.ReleaseAsset();
		}
		_chapterDropdown.value = 0;
		_chapterDropdown.RefreshShownValue();
		// Listeners are attached only after all options exist, so setting the value to 0 above
		// raises nothing; chapter 0 is applied by the explicit call below instead.
		_chapterDropdown.onValueChanged.AddListener(SetCurrentChapter);
		_daySlider.onValueChanged.AddListener(SetCurrentDay);
		SetCurrentChapter(0);
	}

	private IEnumerator LoadCalendar(AssetReferenceT<DefaultCalendar> calendar, System.Action<DefaultCalendar> callback)
	{
		AsyncOperationHandle<DefaultCalendar> asyncOperationCalendar = calendar.LoadAssetAsync<DefaultCalendar>();
		yield return asyncOperationCalendar;
		callback.Invoke(asyncOperationCalendar.Result);
	}

	/// <summary>
	/// For each default day, every customer whose asset GUID resolves to an ID (anything but
	/// int.MinValue) is added to Customers, and its value to DayMoodSeat at the same index.
	/// Unresolved customers are skipped with a warning, so the two lists stay the same length. A
	/// day keeps its entry in Days even if none of its customers resolve.
	/// </summary>
	private CalendarData GetDefaultCalendarData(DefaultCalendar defaultCalendar)
	{
		CalendarData calendarData = new CalendarData();
		calendarData.ComputerUnlockDay = defaultCalendar.ComputerUnlockDay;
		foreach (DefaultDay day in defaultCalendar.Days)
		{
			DayData dayData = new DayData();
			foreach (var customerInfo in day.CustomerAssetRefs)
			{
				bool found = false;
				int customerID = _customerLoader.GetCustomerIdFromGUID(customerInfo.Key.AssetGUID);
				if (customerID != int.MinValue)
				{
					found = true;
					dayData.Customers.Add(customerID);
					dayData.DayMoodSeat.Add(customerInfo.Value);
				}
				if (!found)
				{
					this.PostWarning($"We didn't find a customer used in the calendar in the database please update the database");
				}
			}
			// Event customers follow the same rule into the parallel EventCustomers and
			// EventDayInfo lists.
			foreach (var customerInfo in day.CustomerEventAssetRefs)
			{
				bool found = false;
				int customerID = _customerLoader.GetCustomerIdFromGUID(customerInfo.Key.AssetGUID);
				if (customerID != int.MinValue)
				{
					found = true;
					dayData.EventCustomers.Add(customerID);
					dayData.EventDayInfo.Add(customerInfo.Value);
				}
				if (!found)
				{
					this.PostWarning($"We didn't find a customer used in the calendar in the database please update the database");
				}
			}
			calendarData.Days.Add(dayData);
		}

		return calendarData;
	}

	public override string RecordData()
	{
		// The location caption is stored as the saved scene name so that ApplyData can pick the
		// home or bar dropdown index from it.
		SaveSystem.currentSavedGameData.sceneName = _locationDropdown.captionText.text;
		return SaveSystem.Serialize(_allCalendarData);
	}

	public override void ApplyData(string data)
	{
		_allCalendarData = SaveSystem.Deserialize<AllCalendarData>(data, null);
		_chapterDropdown.SetValueWithoutNotify(_allCalendarData.CurrentCalenderIndex);
		_chapterDropdown.RefreshShownValue();
		// The slider is one-based, as in SetCurrentDay.
		_daySlider.SetValueWithoutNotify(_allCalendarData.CurrentDay + 1);
		// The value was set without notify, so no change event ran; an attached UISlider is told
		// to regenerate explicitly.
		if (_daySlider.TryGetComponent(out UISlider sliderFiller))
		{
			sliderFiller.Regenerate();
		}
		// Only the exact name "HomePhaseDemo" selects the home index; any other name, empty
		// included, selects the bar index.
		if (SaveSystem.currentSavedGameData.sceneName == "HomePhaseDemo")
		{
			_locationDropdown.SetValueWithoutNotify(_homeSceneIndex);
		}
		else
		{
			_locationDropdown.SetValueWithoutNotify(_barSceneIndex);
		}
		_locationDropdown.RefreshShownValue();
	}

	public CalendarData GetCurrentCalendar()
	{
		return _allCalendarData.Calendars[_allCalendarData.CurrentCalenderIndex];
	}

	/// <summary>
	/// The stored day is zero-based and gets 1 added only at home: slider 3 stores day 2, which
	/// returns 3 at HomeDemo and 2 anywhere else.
	/// </summary>
	public int GetCurrentDay()
	{
		return _allCalendarData.CurrentDay + (GetCurrentLocation() == EScenetype.HomeDemo ? 1 : 0);
	}

	/// <summary>
	/// The index argument is unused; the location is read back from the caption text.
	/// </summary>
	private void ChangeLocation(int a)
	{
		OnLocationChanged?.Invoke(GetCurrentLocation());
	}

	/// <summary>
	/// The match is on the exact caption text, so the dropdown labels must equal these strings; any
	/// other label yields Invalid.
	/// </summary>
	public EScenetype GetCurrentLocation()
	{
		switch (_locationDropdown.captionText.text)
		{
			case "HomePhaseDemo":
				return EScenetype.HomeDemo;
			case "BarPhase":
				return EScenetype.Dialogue;
			default:
				return EScenetype.Invalid;
		}
	}

	/// <summary>
	/// The slider maximum becomes the chapter's day count, in the one-based units that
	/// SetCurrentDay expects. CurrentDay is left unchanged, and chapter must be a valid index into
	/// Calendars.
	/// </summary>
	public void SetCurrentChapter(int chapter)
	{
		_allCalendarData.CurrentCalenderIndex = chapter;
		_daySlider.maxValue = _allCalendarData.Calendars[chapter].Days.Count;
		OnChapterChanged?.Invoke(GetCurrentCalendar());
	}

	private void SetCurrentDay(float dayValue)
	{
		// Example: a slider value of 3.4 rounds to 3 and is stored as day 2.
		int calendarDay = Mathf.RoundToInt(dayValue);
		_allCalendarData.CurrentDay = calendarDay - 1;
		OnDayChanged?.Invoke(GetCurrentDay());
	}
}
