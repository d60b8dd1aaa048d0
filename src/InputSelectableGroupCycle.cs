/*
 * Turns a one-dimensional input action into cycle events: positive values raise OnCycleRight,
 * negative ones OnCycleLeft, and values close to zero are ignored. The action is enabled in Start
 * and is not disabled here; OnDestroy only detaches the handler.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class InputSelectableGroupCycle : MonoBehaviour
{
	public CycleTriggeredEvent OnCycleLeft;
	public CycleTriggeredEvent OnCycleRight;

	[SerializeField] private InputActionReference _cycleInput;


	// ------------
	// Monos
	// ------------
	private void Start()
	{
		_cycleInput.action.performed += InterpretInput;
		_cycleInput.action.Enable();
	}

	private void OnDestroy()
	{
		if (_cycleInput != null && _cycleInput.action != null)
			_cycleInput.action.performed -= InterpretInput;
	}

	// ------------
	// Helpers
	// ------------
	private void InterpretInput(InputAction.CallbackContext context)
	{
		float value = context.ReadValue<float>();
		if (Mathf.Approximately(value, 0))
			return;

		int direction = (int)Mathf.Sign(value);
		if (direction > 0)
			OnCycleRight?.Invoke();
		else if (direction < 0)
			OnCycleLeft?.Invoke();
	}

	public delegate void CycleTriggeredEvent();
}
