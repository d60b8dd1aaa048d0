/*
 * Opens a dropdown from a bound input action and, while it is open, hands navigation over to it.
 * OpenDropdown disables the listed actions and the virtual mouse, shows the list, and subscribes
 * CloseDropdown to both the value-change and closed events. CloseDropdown undoes each of those
 * steps and unsubscribes itself, so the two methods must stay paired.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(UIDropdown))]
public class DropdownInputTrigger : MonoBehaviour
{
	[SerializeField] private SelectableInputOverrider _inputOverrider;
	[SerializeField] private InputActionReference _inputTrigger;
	[SerializeField] private List<InputActionReference> _actionsToDisable;
	[SerializeField] private VirtualMouseEventSystem _vmEventSystem;

	// ------------
	// Internal
	// ------------
	private UIDropdown _dropdown;


	// ------------
	// Monos
	// ------------
	private void Start()
	{
		_dropdown = GetComponent<UIDropdown>();

		// The handler is attached once here, while the action itself is switched on and off with
		// the component in OnEnable and OnDisable.
		_inputTrigger.action.performed += OpenDropdown;
	}

	private void OnEnable()
	{
		_inputTrigger.action.Enable();
	}

	private void OnDisable()
	{
		_inputTrigger.action.Disable();
	}

	private void OnDestroy()
	{
		_inputTrigger.action.performed -= OpenDropdown;
	}
	
	private void OpenDropdown(InputAction.CallbackContext context)
	{
		// Nothing is disabled when there are no options or when the overrider blocks selectable
		// input; a null overrider counts as allowing it.
		if (_dropdown.DropDown.options.Count <= 0)
			return;
		if (_inputOverrider != null && !_inputOverrider.CanUseSelectableInput)
			return;

		foreach (InputActionReference inputActionReference in _actionsToDisable)
		{
			inputActionReference.action.Disable();
		}

		_vmEventSystem.HideVirtualCursor();
		_vmEventSystem.Disable(true);
		_dropdown.Show();
		_dropdown.OnValueChange += CloseDropdown;
		_dropdown.OnClosed += CloseDropdown;
	}

	private void CloseDropdown()
	{
		foreach (InputActionReference inputActionReference in _actionsToDisable)
		{
			inputActionReference.action.Enable();
		}

		_vmEventSystem.ShowVirtualCursor();
		_vmEventSystem.Enable();
		_dropdown.OnValueChange -= CloseDropdown;
		_dropdown.OnClosed -= CloseDropdown;
	}

	/// <summary>
	/// Lets the int-carrying value-change event reach the parameterless cleanup; the chosen value
	/// is ignored.
	/// </summary>
	private void CloseDropdown(int value)
	{
		CloseDropdown();
	}
}
