/*
 * Builds the save-slot list by instantiating one SaveSlotUI prefab per slot through Addressables.
 * In save mode only the manual slots are listed, empty ones included. In load mode auto saves are
 * included too, entries are sorted by save time, and only slots with a scene name are shown.
 * Spawns run as parallel coroutines, and a countdown raises _onSlotsPopulated when the last one
 * finishes. Auto/manual visibility filters are applied at end of frame, and the first visible slot
 * is reselected if the current selection was lost.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.ResourceManagement.AsyncOperations;
using PixelCrushers;
using UnityEngine.EventSystems;

public class SaveSlotPopulator : MonoBehaviour
{
	[SerializeField]
	private AssetReferenceT<GameObject> _saveSlotPrefab;
	[SerializeField]
	private Transform _saveSlotContent;
	[SerializeField]
	private bool _isLoad;
	[SerializeField]
	private UnityEvent _onSlotsPopulated;
	[SerializeField]
	private UnityEvent _onSlotDeleted;
	private List<SaveSlotUI> _saveSlots = new List<SaveSlotUI>();
	/// <summary>
	/// Counts spawn coroutines still pending; CreateSaveSlot decrements it.
	/// </summary>
	private int _slotsToSpawn;
	/// <summary>
	/// Non-null while a visibility refresh is queued, so several filter changes within one frame
	/// share a single pass.
	/// </summary>
	private Coroutine _delayedRegenerateVisibility;
	private bool _showAutoSaves = true;
	private bool _showManualSaves = true;

	private void OnDestroy()
	{
		DestroySlots();
	}

	private void Start()
	{
		PopulateSlots();
	}

	public void PopulateSlots()
	{
		// A copy is used so that trimming and sorting leave CustomSaveSystem's own list untouched.
		List<SaveGameInfo> saveInfos = new List<SaveGameInfo>(CustomSaveSystem.Instance.SaveGameInfo);
		// In load mode both manual and auto slots are walked; for example, 10 manual and 3 auto
		// saves give indices 12 down to 0.
		int lastSlotIndex = CustomSaveSystem.Instance.AmountOfSaves + CustomSaveSystem.Instance.AmountOfAutoSaves - 1;
		if (!_isLoad && saveInfos.Count > CustomSaveSystem.Instance.AmountOfSaves)
		{
			saveInfos.RemoveRange(CustomSaveSystem.Instance.AmountOfSaves, saveInfos.Count - CustomSaveSystem.Instance.AmountOfSaves);
		}
		if (_isLoad)
		{
			// Saves are sorted oldest first; since the loop below runs from the last index down,
			// the newest save's slot is requested first.
			saveInfos.Sort((SaveGameInfo saveLeft, SaveGameInfo saveRight) => saveLeft.SaveTime.CompareTo(saveRight.SaveTime));
		}
		_slotsToSpawn = 0;
		if (!_isLoad)
		{
			lastSlotIndex = CustomSaveSystem.Instance.AmountOfSaves - 1;
		}
		for (int index = lastSlotIndex; index >= 0; index--)
		{
			SaveGameInfo item = new SaveGameInfo();
			int slotID = index;
			// Indices past the end of the list get an empty SaveGameInfo and use the index itself
			// as the slot. Otherwise the slot ID is the entry's position in the unsorted list, so
			// sorting never changes which slot is saved to or loaded from.
			if (index <= saveInfos.Count - 1)
			{
				item = saveInfos[index];
				slotID = CustomSaveSystem.Instance.SaveGameInfo.IndexOf(saveInfos[index]);
			}
			// Save mode spawns every slot, empty ones included; load mode skips slots with no
			// scene name.
			if (!string.IsNullOrEmpty(item.Scenename) || !_isLoad)
			{
				_slotsToSpawn++;
				StartCoroutine(CreateSaveSlot(slotID, item));
			}
		}
	}

	private IEnumerator CreateSaveSlot(int slotID, SaveGameInfo saveInfo)
	{
		AsyncOperationHandle<GameObject> loadOp = Addressables.InstantiateAsync(_saveSlotPrefab.RuntimeKey, _saveSlotContent, instantiateInWorldSpace: false, trackHandle: true);
		yield return loadOp;
		GameObject item = loadOp.Result;
		SaveSlotUI component = item.GetComponent<SaveSlotUI>();
		// Each slot's visibility follows the filter for its type.
		bool isVisible = (CustomSaveSystem.IsAutoSave(slotID) ? _showAutoSaves : _showManualSaves);
		// Only the first visible slot to finish loading is selected, because AnySlotActive then
		// finds an active one.
		bool setSelected = isVisible && !AnySlotActive();
		component.Setup(this, slotID, saveInfo, _isLoad, setSelected);
		item.SetActive(isVisible);
		_saveSlots.Add(component);
		// When this reaches 0 the populated event fires; if no slot was spawned at all, it never
		// fires.
		int remainingSlots = _slotsToSpawn - 1;
		_slotsToSpawn = remainingSlots;
		if (remainingSlots == 0)
		{
			_onSlotsPopulated?.Invoke();
		}
	}

	private bool AnySlotActive()
	{
		foreach (SaveSlotUI saveSlot in _saveSlots)
		{
			if (saveSlot.gameObject.activeSelf)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// These four handlers act only when their toggle is switched on; switching a toggle off does
	/// nothing.
	/// </summary>
	public void SetManualSavesVisible(bool toggleIsOn)
	{
		if (toggleIsOn)
		{
			SetManualSaveVisibility(visible: true);
		}
	}

	public void SetManualSavesHidden(bool toggleIsOn)
	{
		if (toggleIsOn)
		{
			SetManualSaveVisibility(visible: false);
		}
	}

	public void SetAutoSavesVisible(bool toggleIsOn)
	{
		if (toggleIsOn)
		{
			SetAutoSaveVisibility(visible: true);
		}
	}

	public void SetAutoSavesHidden(bool toggleIsOn)
	{
		if (toggleIsOn)
		{
			SetAutoSaveVisibility(visible: false);
		}
	}

	private void SetManualSaveVisibility(bool visible)
	{
		_showManualSaves = visible;
		if (_delayedRegenerateVisibility == null)
		{
			_delayedRegenerateVisibility = StartCoroutine(RegenerateObjectActivity());
		}
	}

	private void SetAutoSaveVisibility(bool visible)
	{
		_showAutoSaves = visible;
		if (_delayedRegenerateVisibility == null)
		{
			_delayedRegenerateVisibility = StartCoroutine(RegenerateObjectActivity());
		}
	}

	private IEnumerator RegenerateObjectActivity()
	{
		// Waiting until end of frame lets every filter change made in the same frame be applied in
		// one pass.
		yield return new WaitForEndOfFrame();
		foreach (SaveSlotUI saveSlot in _saveSlots)
		{
			if (saveSlot.IsAutoSaveSlot())
			{
				saveSlot.gameObject.SetActive(_showAutoSaves);
			}
			else if (!saveSlot.IsAutoSaveSlot())
			{
				saveSlot.gameObject.SetActive(_showManualSaves);
			}
		}
		// The first visible slot is reselected only when nothing is selected or the selected
		// object was just hidden.
		if (EventSystem.current.currentSelectedGameObject == null || !EventSystem.current.currentSelectedGameObject.activeInHierarchy)
		{
			ReselectFirstEntry();
		}
		_delayedRegenerateVisibility = null;
	}

	private void ReselectFirstEntry()
	{
		foreach (SaveSlotUI saveSlot in _saveSlots)
		{
			if (saveSlot.gameObject.activeSelf)
			{
				saveSlot.SetSelected();
				break;
			}
		}
	}

	public void ResetSlots()
	{
		DestroySlots();
		PopulateSlots();
	}

	/// <summary>
	/// The slots were created with InstantiateAsync and a tracked handle, so they are released
	/// through Addressables rather than destroyed.
	/// </summary>
	private void DestroySlots()
	{
		foreach (SaveSlotUI saveSlot in _saveSlots)
		{
			Addressables.Release<GameObject>(saveSlot.gameObject);
		}
		_saveSlots.Clear();
	}

	/// <summary>
	/// The deleted event is raised first, and then the first active slot is selected.
	/// </summary>
	public void OnSlotDeleted()
	{
		_onSlotDeleted?.Invoke();
		ReselectFirstEntry();
	}
}
