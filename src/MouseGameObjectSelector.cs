/*
 * Picks the sprite-backed GameObjectSelectable under a pointer each frame and hands it to the
 * GameObjectSelector. The component enables itself only while the active input device matches
 * _pointerType, no UI covers the pointer and no loading screen is open. Whenever it ends up
 * disabled it clears the previous selection. Subclasses change where the pointer is by overriding
 * _pointerPosition.
 */
using Peldedex.Logs;
using UnityEngine;
using UnityEngine.InputSystem;

public class MouseGameObjectSelector : MonoBehaviour
{
	[SerializeField] private EDeviceType _pointerType = EDeviceType.Mouse;
	[SerializeField] private GameObjectSelector _gameObjectSelector;
	[SerializeField] private UIObstruction _uiObstructor;


	// ------------
	// Internal
	// ------------
	private Camera _mainCamera;
	/// <summary>
	/// Reused hit buffer, so only the first 10 intersections per frame are considered.
	/// </summary>
	private RaycastHit2D[] _raycastHits = new RaycastHit2D[10];

	protected virtual Vector2 _pointerPosition => Mouse.current.position.value;


	// ------------
	// Monos
	// ------------
	private void Start()
	{
		_mainCamera = Camera.main;

		_uiObstructor.OnObstructedChanged += HandleUIObstruction;

		InputDeviceManager.Instance.OnInputDeviceChange += CheckPointerType;
		enabled = InputDeviceManager.ActiveDeviceType == _pointerType && !_uiObstructor.Obstructed;

		if (LoadingScreen.IsOpen)
			HandleUIObstruction(true);
	}

	protected virtual void CheckPointerType(EDeviceType previousDevice, EDeviceType newDevice)
	{
		enabled = newDevice == _pointerType && !_uiObstructor.Obstructed;
		if (!enabled)
			_gameObjectSelector.DeselectPrevious();
	}

	public void HandleUIObstruction(bool obstructed)
	{
		enabled = !obstructed && InputDeviceManager.ActiveDeviceType == _pointerType;

		if (LoadingScreen.IsOpen)
		{
			enabled = false;
		}

		if (!enabled)
			_gameObjectSelector.DeselectPrevious();
	}

	protected virtual void Update()
	{
		Ray ray = _mainCamera.ScreenPointToRay(_pointerPosition);
		// The ray reaches 100 units from the camera.
		int hitsCount = Physics2D.GetRayIntersectionNonAlloc(ray, _raycastHits, 100f);
		GameObjectSelectable targetSelectable = null;
		SpriteRenderer targetSpriteRenderer = null;
		int targetLayer = -1;
		for (int i = 0; i < hitsCount; ++i)
		{
			if (!_raycastHits[i].transform.TryGetComponent(out GameObjectSelectable selectable))
				continue;

			if (!_raycastHits[i].transform.TryGetComponent(out SpriteRenderer spriteRenderer))
			{
				this.PostWarning("Found a game object selectable ({0}) without a sprite renderer. This means it cannot be selected!", selectable.gameObject.name);
				continue;
			}

			int newLayer = SortingLayer.GetLayerValueFromID(spriteRenderer.sortingLayerID);
			// Keeps the hit on the highest sorting layer, then the highest sortingOrder; on a full
			// tie the earlier hit stays. Example: layer value 2 with order 5 beats layer value 1
			// with order 50.
			if (targetSelectable != null && 
				(newLayer < targetLayer || newLayer == targetLayer && spriteRenderer.sortingOrder <= targetSpriteRenderer.sortingOrder))
				continue;

			targetSelectable = selectable;
			targetSpriteRenderer = spriteRenderer;
			targetLayer = newLayer;
		}

		if (targetSelectable == null)
			_gameObjectSelector.DeselectPrevious();
		else
			_gameObjectSelector.SetSelected(targetSelectable);
	}

	private void OnDestroy()
	{
		InputDeviceManager.Instance.OnInputDeviceChange -= CheckPointerType;
	}
}
