/*
 * Reports whether the mouse is over any graphic on this canvas. Each frame it raycasts the mouse
 * position through the GraphicRaycaster and treats any hit as obstruction. OnObstructedChanged
 * fires only when that state flips, so listeners see changes rather than every frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

[RequireComponent(typeof(GraphicRaycaster))]
public class UIObstruction : MonoBehaviour
{
	public UIObstructionEvent OnObstructedChanged;


	// ------------
	// Internal
	// ------------
	private GraphicRaycaster _raycaster;
	private PointerEventData _pointerData;
	private List<RaycastResult> _raycastResults = new();
	private bool _obstructed;

	public bool Obstructed => _obstructed;


	// ------------
	// Monos
	// ------------
	private void Start()
	{
		_raycaster = GetComponent<GraphicRaycaster>();
		_pointerData = new PointerEventData(EventSystem.current);
	}

	private void Update()
	{
		_pointerData.position = Mouse.current.position.value;

		_raycaster.Raycast(_pointerData, _raycastResults);
		bool newObstruction = _raycastResults.Count > 0;
		// Raycast appends to the list, so it is emptied after counting; otherwise one old hit
		// would keep reporting obstruction.
		_raycastResults.Clear();

		if (newObstruction != _obstructed)
		{
			_obstructed = newObstruction;
			OnObstructedChanged?.Invoke(_obstructed);
		}
	}

	public delegate void UIObstructionEvent(bool obstruction);
}
