/*
 * Lets an input action interact with the GameObjectSelectable on this object. The listener is
 * attached and the action enabled on enable, when _enableShortcutOnEnable is set, or through
 * Enable, and both are undone on disable. Each accepted trigger clears the overrider's
 * CanUseSelectableInput before interacting.
 */
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(GameObjectSelectable))]
public class SelectableInputTrigger : MonoBehaviour
{
	[SerializeField] private bool _enableShortcutOnEnable = true;
	[SerializeField] private SelectableInputOverrider _selectableInputOverrider;
	[SerializeField] private VirtualMouseEventSystem _virtualMouseEventSystem;
	[SerializeField] private InputActionReference _inputTrigger;

	// ------------
	// Internal
	// ------------
	private InputAction _inputTriggerAction;
	private GameObjectSelectable _gameObjectSelectable;

	// ------------
	// Monos
	// ------------
	private void Awake()
	{
		_gameObjectSelectable = GetComponent<GameObjectSelectable>();
		_inputTriggerAction = _inputTrigger.action;
	}

	public void Enable() => EnableInputListener();

	public void Disable() => DisableInputListener();

	private void OnEnable()
	{
		if (_enableShortcutOnEnable)
			Enable();
	}

	private void OnDisable()
	{
		Disable();
	}

	public void DisableInputListener()
	{
		_inputTriggerAction.performed -= TriggerSelectable;
		_inputTriggerAction.Disable();
	}

	public void EnableInputListener()
	{
		// Calls must alternate with DisableInputListener; a second call adds the handler again,
		// and one press then triggers twice.
		_inputTriggerAction.performed += TriggerSelectable;
		_inputTriggerAction.Enable();
	}

	// ------------
	// Helpers
	// ------------
	private void TriggerSelectable(InputAction.CallbackContext context)
	{
		if (!_gameObjectSelectable.IsInteractable || !_gameObjectSelectable.isActiveAndEnabled || !_selectableInputOverrider.CanUseSelectableInput)
			return;

		// Clearing the flag first blocks further shortcut presses until the overrider sets it
		// back, for example when its owner list empties.
		_selectableInputOverrider.CanUseSelectableInput = false;
		_gameObjectSelectable.Interact();
	}

	private void OnDestroy()
	{
		_inputTriggerAction.performed -= TriggerSelectable;
	}
}
