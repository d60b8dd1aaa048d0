/*
 * Carries one RectTransform at a time by reparenting it under a drag parent that follows the
 * pointer in world space each frame. The pointer comes from the pointer action in mouse mode and
 * from the virtual mouse when the active device is a gamepad; device changes switch the mode. The
 * component is enabled only while something is held. Release hands the item to _onRelease
 * listeners without reparenting it.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class UIDragger : MonoBehaviour
{
    [SerializeField] private Canvas _dragCanvas = null;
    [SerializeField] private RectTransform _dragParent = null;
    [SerializeField] UIDropArea _dropArea = null;

    [SerializeField] InputActionReference _pointer = null;

    [SerializeField] VirtualMouseControl _virtualMouse = null;
    private bool _followVirtualMouse = false;

    [SerializeField] UnityEvent<RectTransform> _onRelease = null;
    [SerializeField] UnityEvent<RectTransform> _onAttach = null;

    private RectTransform _dragging = null;
    private Vector2 _pointerPosition = Vector2.zero;

    public UIDropArea DropArea
    {
        get
        {
            return _dropArea;
        }
    }

    public Canvas TargetCanvas
    {
        get
        {
            return _dragCanvas;
        }
    }

    private void Start()
    {
        _pointer.action.performed += UpdatePointerPosition;
        _pointer.action.Enable();

        InputDeviceManager.Instance.OnInputDeviceChange += UpdatePointerReference;

        // Called once directly with the current device so the mode is set before any change event.
        UpdatePointerReference(EDeviceType.Invalid, InputDeviceManager.ActiveDeviceType);
    }

    private void OnDestroy()
    {
        _pointer.action.performed -= UpdatePointerPosition;
        _pointer.action.Disable();

        InputDeviceManager.Instance.OnInputDeviceChange -= UpdatePointerReference;
    }

    private void UpdatePointerPosition(InputAction.CallbackContext context)
    {
        // In gamepad mode Update reads the virtual mouse instead, so pointer events are ignored.
        if (!_followVirtualMouse)
        {
            Vector2 pointerPosition = context.ReadValue<Vector2>();
            _pointerPosition = _dragCanvas.worldCamera.ScreenToWorldPoint(pointerPosition);
        }
    }

    private void UpdatePointerReference(EDeviceType oldDevice, EDeviceType newDevice)
    {
        // Only a gamepad switches to virtual mouse mode; any other device uses pointer events.
        _followVirtualMouse = (newDevice == EDeviceType.Gamepad);

        if (_followVirtualMouse)
        {
            _pointerPosition = _dragCanvas.worldCamera.ScreenToWorldPoint(_virtualMouse.Position);
        }
    }

    public void Attach(RectTransform newDrag)
    {
        if (_dragging != null)
        {
            return;
        }

        if (newDrag != null)
        {
            _dragging = newDrag;

            // if this is first being pulled into the dragger, we need to set it. Otherwise, the virtual mouse should already
            // be in place.
            if (_followVirtualMouse)
            {
                if (_dragCanvas.transform != _dragging.parent)
                {
                    // Moves the virtual mouse onto the item's screen position so picking it up
                    // causes no jump.
                    _virtualMouse.Position = _dragCanvas.worldCamera.WorldToScreenPoint(_dragging.transform.position);
                    _pointerPosition = _dragging.transform.position;
                }
                else
                {
                    _pointerPosition = _dragCanvas.worldCamera.ScreenToWorldPoint(_virtualMouse.Position);
                }
            }

            // Placing the parent at the pointer before reparenting with world position kept fixes
            // the item's offset from the pointer for the whole drag.
            _dragParent.transform.position = _pointerPosition;
            _dragging.SetParent(_dragParent, true);
            _onAttach?.Invoke(newDrag);

            // Turns Update on; Update turns itself off once nothing is held.
            enabled = true;
        }
    }

    public void Release()
    {
        if (_dragging != null)
        {
            _onRelease?.Invoke(_dragging);
            _dragging = null;
            enabled = false;
        }
    }

    public void Update()
    {
        if (_dragging == null)
        {
            enabled = false;
            
            return;
        }

        if (_followVirtualMouse)
        {
            _pointerPosition = _dragCanvas.worldCamera.ScreenToWorldPoint(_virtualMouse.Position);
        }

        // make the sprite follow the mouse around.
        _dragParent.transform.position = _pointerPosition;
    }

    public void AttachToPosition(RectTransform rectTransform, Vector2 position)
    {
        // Places the item directly and reparents it to the canvas, keeping its world position,
        // without touching the held item.
        rectTransform.position = position;
        rectTransform.SetParent(_dragCanvas.transform);
        _onRelease?.Invoke(rectTransform);
    }
}
