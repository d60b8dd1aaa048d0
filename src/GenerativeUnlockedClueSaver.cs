/*
 * Saves which clues are unlocked and shows one toggle per clue. A coroutine waits for a dialogue
 * manager, then loads the clue asset named by each database item's ClueReference field, one after
 * another, and creates a toggle for each. Calendar listeners are attached only after all loads
 * finish. Toggling edits the unlocked list, and loading a save pushes the list back onto the
 * toggles. On destroy, the listeners are detached and every loaded clue asset is released.
 */
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using Peldedex;
using Peldedex.Logs;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class GenerativeUnlockedClueSaver : Saver
{
    [SerializeField]
    private GenerativeClueSetting _clueTemplate;
    [SerializeField]
    private GenerativeCalendarSaver _calendarSaver;

    /// <summary>
    /// Keyed by database item name; it holds the loaded clue assets that OnDestroy releases.
    /// </summary>
    private Dictionary<string, KeyedClue> _loadedClues = new Dictionary<string, KeyedClue>();

    private List<GenerativeClueSetting> _clueSettings = new List<GenerativeClueSetting>();

    private UnlockedClueData _unlockedClues = new UnlockedClueData();

    public override void Start()
    {
        base.Start();
		StartCoroutine(FillFlagOptions());
	}

    public override void OnDestroy()
    {
        base.OnDestroy();
        _calendarSaver.OnChapterChanged -= AssumeFoundCluesAfterChapterChange;
        _calendarSaver.OnDayChanged -= AssumeFoundCluesAfterDayChange;
        _calendarSaver.OnLocationChanged -= AssumeFoundCluesAfterLocationChange;

        // Release all loaded clue resources
        foreach(KeyValuePair<string, KeyedClue> kvp in _loadedClues)
        {
            Addressables.Release(kvp.Value.Clue);
        }
    }

    private IEnumerator FillFlagOptions()
    {
        // Wait until a dialogue manager instance is available
        if (!DialogueManager.hasInstance)
        {
            // Polls each frame until a manager exists; nothing is instantiated here.
            yield return new WaitUntil(() =>
            {
                return DialogueManager.hasInstance;
            });
        }

        foreach (Item item in DialogueManager.masterDatabase.items)
        {
            Field clueField = item.AssignedField("ClueReference");
            // Items without a clue reference are skipped with a warning.
            if (clueField == null)
            {
				this.PostWarning("Failed to find a clue field on item {0}", item.Name);
                continue;
            }

			// Each load is awaited before the next item starts, so toggles appear in database
			// order.
			AsyncOperationHandle<Clue> clueLoadOp = Addressables.LoadAssetAsync<Clue>(clueField.value);
			yield return clueLoadOp;
            // Dictionary.Add throws if two items share a name.
            _loadedClues.Add(item.Name, new KeyedClue(clueField.value, clueLoadOp.Result));
            GenerativeClueSetting newClue = Instantiate(_clueTemplate, _clueTemplate.transform.parent);
            newClue.Initialize();
            newClue.OnToggled += OnToggleValueChanged;
            // Every toggle is mounted as off; the unlocked list changes only through toggles or
            // ApplyData.
            newClue.MountClue(clueLoadOp.Result, clueLoadOp.Result.Name, false);
            newClue.gameObject.SetActive(true);
            _clueSettings.Add(newClue);
        }

        // These are attached here rather than in Start, so calendar changes are handled only once
        // all clues are loaded. OnDestroy removes them either way, since removing an unattached
        // delegate does nothing.
        _calendarSaver.OnChapterChanged += AssumeFoundCluesAfterChapterChange;
        _calendarSaver.OnDayChanged += AssumeFoundCluesAfterDayChange;
        _calendarSaver.OnLocationChanged += AssumeFoundCluesAfterLocationChange;
    }

    /// <summary>
    /// Keeps at most one entry per clue ID. Switching on adds an entry only if none exists, and
    /// switching off removes the found entry if there is one.
    /// </summary>
    private void OnToggleValueChanged(GenerativeClueSetting clueSetting, bool isOn)
    {
        int clueIndex = _unlockedClues.UnlockedClues.FindIndex((SavedClueEntry clue) =>
        {
            return clue.ClueId == clueSetting.Clue.Id;
        });

        if(isOn)
        {
            if(clueIndex < 0)
            {
				SavedClueEntry newEntry = new SavedClueEntry();
				newEntry.ClueId = clueSetting.Clue.Id;
				newEntry.ClueType = clueSetting.Clue.Type;

				_unlockedClues.UnlockedClues.Add(newEntry);
			}
        }
        else
        {
            if(clueIndex >= 0)
            {
                _unlockedClues.UnlockedClues.RemoveAt(clueIndex);
			}
        }
    }

    private void AssumeFoundCluesAfterLocationChange(EScenetype newLocation)
    {
		AssumeFoundCluesForDayOnCalendar(_calendarSaver.GetCurrentCalendar(), _calendarSaver.GetCurrentDay());
	}

    private void AssumeFoundCluesAfterDayChange(int newDay)
    {
		AssumeFoundCluesForDayOnCalendar(_calendarSaver.GetCurrentCalendar(), newDay);
	}

    private void AssumeFoundCluesAfterChapterChange(CalendarData newChapter)
    {
		AssumeFoundCluesForDayOnCalendar(newChapter, _calendarSaver.GetCurrentDay());
	}

    private void AssumeFoundCluesForDayOnCalendar(CalendarData calendar, int day)
    {

    }

    public override void ApplyData(string data)
    {
        // Each toggle is then set on exactly when the loaded list has an entry with its clue ID.
        _unlockedClues = SaveSystem.Deserialize<UnlockedClueData>(data, null);

        foreach(GenerativeClueSetting clueSetting in _clueSettings)
        {
            clueSetting.ForceToSetting(_unlockedClues.UnlockedClues.Find(
                (SavedClueEntry clue) => { return clue.ClueId == clueSetting.Clue.Id; }
                ) != null);
        }
    }

    public override string RecordData()
    {
        return SaveSystem.Serialize(_unlockedClues);
    }
}
