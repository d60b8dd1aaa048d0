/*
 * Moves the gamepad cursor by jumping to whichever selectable the selector reports as newly
 * active. UpdatePosition only records the target world position and sets a dirty flag. The next
 * UpdateGamepadScreenPosition then pushes that position once through _currentPositionUpdate and
 * clears the flag.
 */
using UnityEngine;

public class GridBasedCursorDragger : CursorDragger
{
	[SerializeField] private GameObjectSelector _selector;


	// ------------
	// Internal
	// ------------
	private bool _positionChanged;

	private Vector2 _position = Vector2.zero;


	// ------------
	// Monos
	// ------------
	private void Start()
	{
		_selector.OnActiveSelectionChanged += UpdatePosition;
	}

	private void OnDestroy()
	{
		_selector.OnActiveSelectionChanged -= UpdatePosition;
	}

	protected override void UpdateGamepadScreenPosition()
	{
		if (!_positionChanged)
			return;

		_currentPositionUpdate?.Invoke(_position);
		_positionChanged = false;
	}

	private void UpdatePosition(GameObjectSelectable prevSelectable, GameObjectSelectable newSelectable)
	{
		_positionChanged = true;
		_position = newSelectable.transform.position;
	}
}
