/*
 * Binds the save window's shortcuts for deleting the selected slot, cycling filter toggles and a
 * rename mode; rename is not bound when Steam reports a Steam Deck. Entering rename moves focus to
 * the slot's name field, disables the listed button triggers and enables alternate actions that
 * also leave rename. Leaving reverses each step and returns focus to the slot.
 * _slotBeingNameEdited is the only rename state, and null means not renaming.
 */
using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class SaveWindowInput : MonoBehaviour
{
	[SerializeField] private InputActionReference _deleteSaveInput;
	[SerializeField] private InputActionReference _renameSaveInput;
	[SerializeField] private InputActionReference _cycleFilter;
	[SerializeField] private List<Toggle> _togglesToCycle;

	[SerializeField] private List<InputActionReference> _leaveRenameAlternateInputs;
	[SerializeField] private List<UIButtonInputTrigger> _triggersToDisableDuringRename;

	private SaveSlotButton _slotBeingNameEdited;

	#region Bindings
	private void OnEnable()
	{
		Enable();
	}

	private void OnDisable()
	{
		Disable();
	}

	private void OnDestroy()
	{
		Disable();
	}

	public void Enable()
	{
		_deleteSaveInput.action.Enable();
		// Each OnEnable adds these handlers again and OnDisable's Disable removes them, so the two
		// calls must stay paired.
		_deleteSaveInput.action.performed += TryDeleteSave;
		if (!SteamUtils.IsSteamRunningOnSteamDeck())
		{
			_renameSaveInput.action.Enable();
			_renameSaveInput.action.performed += TryStartRename;
		}
		if (_cycleFilter != null)
		{
			_cycleFilter.action.Enable();
			_cycleFilter.action.performed += CycleFilter;
		}
	}

	private void CycleFilter(InputAction.CallbackContext callbackContext)
	{
		float scrolled = callbackContext.ReadValue<float>();
		if (Mathf.Approximately(scrolled, 0))
			return;

		if (scrolled > 0)
			GoNextFilter();
		else
			GoPreviousFilter();
	}

	public void GoNextFilter()
	{
		// Finds the toggle that is on and turns on the one after it, wrapping from the last toggle
		// to index 0.
		for (int i = 0, length = _togglesToCycle.Count; i < length; ++i)
		{
			if (!_togglesToCycle[i].isOn)
				continue;

			if (++i >= _togglesToCycle.Count)
				i = 0;
			_togglesToCycle[i].isOn = true;
		}
	}

	public void GoPreviousFilter()
	{
		for (int i = 0, length = _togglesToCycle.Count; i < length; ++i)
		{
			if (!_togglesToCycle[i].isOn)
				continue;

			// Wraps from index 0 to the last toggle.
			if (--i < 0)
				i = _togglesToCycle.Count - 1;
			_togglesToCycle[i].isOn = true;
		}
	}

	private void TryStartRename(InputAction.CallbackContext obj)
	{
		// The rename input acts as a toggle: pressing it again while renaming leaves rename mode.
		if (_slotBeingNameEdited != null)
		{
			TryStopRename();
			return;
		}

		GameObject selected = EventSystem.current.currentSelectedGameObject;
		// Only a selected object that carries SaveSlotButton itself can be renamed.
		if (selected == null || !selected.TryGetComponent(out SaveSlotButton saveSlot))
			return;

		EventSystem.current.SetSelectedGameObject(saveSlot.OverrideNameField.gameObject);
		_slotBeingNameEdited = saveSlot;

		foreach (UIButtonInputTrigger UIButtonInputTrigger in _triggersToDisableDuringRename)
		{
			UIButtonInputTrigger.Disable();
		}

		foreach (InputActionReference leaveRenameAlternateInput in _leaveRenameAlternateInputs)
		{
			leaveRenameAlternateInput.action.Enable();
			// These alternate actions are only unsubscribed on exit, so they are left enabled
			// afterwards.
			leaveRenameAlternateInput.action.performed += TryStopRename;
		}
	}

	private void TryStopRename()
	{
		if (_slotBeingNameEdited == null)
			return;

		foreach (UIButtonInputTrigger UIButtonInputTrigger in _triggersToDisableDuringRename)
		{
			UIButtonInputTrigger.Enable();
		}

		UnsubscribeAlternateRenameInputs();

		EventSystem.current.SetSelectedGameObject(_slotBeingNameEdited.gameObject);
		_slotBeingNameEdited = null;
	}

	private void UnsubscribeAlternateRenameInputs()
	{
		foreach (InputActionReference leaveRenameAlternateInput in _leaveRenameAlternateInputs)
		{
			leaveRenameAlternateInput.action.performed -= TryStopRename;
		}
	}

	private void TryStopRename(InputAction.CallbackContext a) => TryStopRename();

	private void TryDeleteSave(InputAction.CallbackContext obj)
	{
		GameObject selected = EventSystem.current.currentSelectedGameObject;
		// Unlike rename, the SaveSlotUI here is looked up on the selected object's parent.
		if (selected == null || !selected.transform.parent.TryGetComponent(out SaveSlotUI saveSlot))
			return;

		saveSlot.DeleteSaveSlotButton.DeleteSaveSlot(null);
	}

	public void Disable()
	{
		_deleteSaveInput.action.performed -= TryDeleteSave;
		// Removing a handler that was never added does nothing, so this also holds on a Steam
		// Deck, where rename was never bound.
		_renameSaveInput.action.performed -= TryStartRename;
		if (_cycleFilter != null)
			_cycleFilter.action.performed -= CycleFilter;

		// Leaves rename mode and restores the disabled button triggers, but not focus.
		if (_slotBeingNameEdited != null)
		{
			foreach (UIButtonInputTrigger UIButtonInputTrigger in _triggersToDisableDuringRename)
			{
				UIButtonInputTrigger.Enable();
			}

			UnsubscribeAlternateRenameInputs();
			_slotBeingNameEdited = null;
		}
	}
	#endregion
}
