/*
 * Keeps the current event-system selection visible in a vertical ScrollRect for non-mouse input.
 * Each frame it maps the selected object to its ancestor directly under the scroll content,
 * measures that row against the visible mask, and eases verticalNormalizedPosition toward a value
 * that brings the row into view. It switches itself off whenever the input device manager reports
 * the mouse.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(ScrollRect))]
public class GamepadScrollRectInput : MonoBehaviour
{
	[SerializeField] private float _autoScrollSpeed = 10;
	[SerializeField] private float _yPadding = 20;


	// ------------
	// Internal
	// ------------
	private ScrollRect _scrollRect;
	private RectTransform _scrollRectTransform;
	private RectTransform _layoutListGroup;
	private RectTransform _selectedRectTransform;
	private GameObject _lastCheckedGameObject;

	private GameObject _selectedGameObject => EventSystem.current.currentSelectedGameObject;


	// ------------
	// Monos
	// ------------
	private void Start()
	{
		_scrollRect = GetComponent<ScrollRect>();
		_scrollRectTransform = _scrollRect.GetComponent<RectTransform>();
		_layoutListGroup = _scrollRect.content;

		// Run once with the current device so the starting enabled state matches it before any
		// change event arrives.
		UpdateActive(EDeviceType.Invalid, InputDeviceManager.ActiveDeviceType);
		InputDeviceManager.Instance.OnInputDeviceChange += UpdateActive;
	}

	private void OnDestroy()
	{
		InputDeviceManager.Instance.OnInputDeviceChange -= UpdateActive;
	}

	private void UpdateActive(EDeviceType old, EDeviceType newDevice)
	{
		enabled = newDevice != EDeviceType.Mouse;
	}

	private void Update()
	{
		UpdateSelectedReference();

		if (_selectedRectTransform == null)
			return;

		UpdateScrollRectPosition();
	}

	private void UpdateSelectedReference()
	{
		// Only re-resolved when the selection changes to a non-null object; a null selection keeps
		// the previous row as the scroll target.
		if (_selectedGameObject != _lastCheckedGameObject && _selectedGameObject != null)
		{
			_selectedRectTransform = _selectedGameObject.GetComponent<RectTransform>();

			// Climbs until the parent is the content rect; a parent that is not a RectTransform
			// casts to null and ends the loop.
			while (_selectedRectTransform != null && _selectedRectTransform.parent != null && _selectedRectTransform.parent != _layoutListGroup)
				_selectedRectTransform = _selectedRectTransform.parent as RectTransform;

			// Make sure we only keep registered list elements
			if (_selectedRectTransform != null && _selectedRectTransform.parent == null)
				_selectedRectTransform = null;
		}

		_lastCheckedGameObject = _selectedGameObject;
	}

	private void UpdateScrollRectPosition()
	{
		// Distance from the content top down to the row's top edge, plus _yPadding. Example:
		// anchoredPosition.y -150, height 100, pivot.y 0.5, padding 20 gives 150 - (50 - 20) =
		// 120.
		float selectionPosition = -_selectedRectTransform.anchoredPosition.y - (_selectedRectTransform.rect.height * (1 - _selectedRectTransform.pivot.y) - _yPadding);
		float topPanelPositio = _layoutListGroup.anchoredPosition.y;
		float elementHeight = _selectedRectTransform.rect.height;
		float maskHeight = _scrollRectTransform.rect.height;

		float scrollOffset = GetScrollOffset(selectionPosition, topPanelPositio, elementHeight, maskHeight);
		float scrollRectValue = _scrollRect.verticalNormalizedPosition + scrollOffset / _layoutListGroup.rect.height;
		if (scrollOffset < 0) // scrolled up
		{
			scrollRectValue -= Mathf.Abs(scrollOffset) / _layoutListGroup.rect.height;
		}
		else if (scrollOffset > 0) // scrolled down
		{
			scrollRectValue += scrollOffset / _layoutListGroup.rect.height;
		}

		scrollRectValue = Mathf.Clamp01(scrollRectValue); 

		// SmoothStep clamps its t, so with speed 10 at 60 fps (t about 0.17) each frame covers
		// part of the remaining gap; unscaled time keeps it moving while timeScale is 0.
		_scrollRect.verticalNormalizedPosition = Mathf.SmoothStep(
			_scrollRect.verticalNormalizedPosition,
			scrollRectValue,
			Time.unscaledDeltaTime * _autoScrollSpeed
		);
	}

	private float GetScrollOffset(float selectionPosition, float listAnchorPosition, float elementHeight, float maskHeight)
	{
		// Within half a row of the list's scroll position the offset is positive, and past the
		// bottom it is negative. Example: list 0, mask 300, height 100, selection 250 gives 350 >
		// 300, so 300 - 350 = -50; fully visible rows return 0.
		if (selectionPosition < listAnchorPosition + (elementHeight * 0.5f))
		{
			return listAnchorPosition + maskHeight - (selectionPosition - elementHeight);
		}
		else if (selectionPosition + elementHeight > listAnchorPosition + maskHeight)
		{
			return listAnchorPosition + maskHeight - (selectionPosition + elementHeight);
		}

		return 0;
	}
}
