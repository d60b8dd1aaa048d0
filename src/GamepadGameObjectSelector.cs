/*
 * Runs the mouse selector's sprite picking at the virtual cursor's position, then also raycasts UI
 * under that cursor. It makes the event system select any hit whose parent carries an Indicator,
 * so with several such hits the last one in the raycast list ends up selected.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class GamepadGameObjectSelector : MouseGameObjectSelector
{
	[SerializeField] private Transform _virtualMouse;

	protected override Vector2 _pointerPosition => _virtualMouse.position;

	protected override void Update()
	{
		base.Update();

		// The sprite picking in base.Update has already run by this point; only the UI pass is
		// skipped for a hidden cursor.
		if (!_virtualMouse.gameObject.activeInHierarchy)
			return;

		PointerEventData pointerEventData = new(EventSystem.current) { position = _pointerPosition };
		List<RaycastResult> raycastResults = new();

		EventSystem.current.RaycastAll(pointerEventData, raycastResults);
		foreach (RaycastResult raycastResult in raycastResults)
		{
			if (raycastResult.gameObject.transform.parent != null && raycastResult.gameObject.transform.parent.TryGetComponent(out Indicator _))
				EventSystem.current.SetSelectedGameObject(raycastResult.gameObject);
		}
	}
}
