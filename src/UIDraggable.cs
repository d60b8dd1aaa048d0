/*
 * Raises its drag-start and drag-end events with its own RectTransform, both from pointer drags
 * and from gamepad input. On a gamepad, moving while the button is held starts a drag and
 * releasing the button ends it. Those handlers are attached only by LinkInput and are removed on
 * disable or destroy.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.InputSystem;

/// <summary>
/// Allows for the registering of draggable callbacks. Intended for use with UIDragger.
/// </summary>
public class UIDraggable : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler
{
    [SerializeField] private Pin _pin = null;
    [SerializeField] private InputActionReference _gamepadInput = null;
    [SerializeField] private InputActionReference _gamepadMove = null;

    [SerializeField] UnityEvent<RectTransform> _onDragStart = null;
    [SerializeField] UnityEvent<RectTransform> _onDragEnd = null;

    private bool _pressingButton = false;
    private bool _isLinked = false;

    public void RegisterDragStart(UnityAction<RectTransform> dragStartCallback)
    {
        _onDragStart.AddListener(dragStartCallback);
    }

    public void RegisterDragEnd(UnityAction<RectTransform> dragEndCallback)
    {
        _onDragEnd.AddListener(dragEndCallback);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // No drag starts while the pin reports it is selected; gamepad starts go through this same
        // check.
        if (_pin.IsSelected)
        {
            return;
        }

        _onDragStart?.Invoke(transform as RectTransform);
    }

    private void OnBeginDrag(InputAction.CallbackContext context)
    {
        if (_pressingButton)
        {
            // Null picks the PointerEventData overload, since a struct context cannot be null.
            OnBeginDrag(null);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        _onDragEnd?.Invoke(transform as RectTransform);
    }

    private void OnEndDrag(InputAction.CallbackContext context)
    {
        // Stopping the move input while the button is held keeps the drag going.
        if (!_pressingButton)
        {
            OnEndDrag(null);
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        // unused, but still required for drag tracking to work.
    }

    private void Start()
    {
        // Only enables the actions; the handlers are subscribed in LinkInput.
        _gamepadInput.action.Enable();
        _gamepadMove.action.Enable();
    }

    private void OnDestroy()
    {
        UnlinkInput();
    }

    private void OnDisable()
    {
        UnlinkInput();
    }

    public void LinkInput()
    {
        // Guards against subscribing twice, which would run each handler twice per input.
        if (_isLinked)
        {
            return;
        }

        _gamepadInput.action.performed += ButtonInputGiven;
        _gamepadInput.action.canceled += ButtonInputGiven;
        _gamepadMove.action.performed += OnBeginDrag;
        _gamepadMove.action.canceled += OnEndDrag;

        _isLinked = true;
    }

    public void UnlinkInput()
    {
        _isLinked = false;
        // Clearing the flag means a button still held at disable does not count once relinked.
        _pressingButton = false;

        _gamepadInput.action.performed -= ButtonInputGiven;
        _gamepadInput.action.canceled -= ButtonInputGiven;
        _gamepadMove.action.performed -= OnBeginDrag;
        _gamepadMove.action.canceled -= OnEndDrag;
    }

    private void ButtonInputGiven(InputAction.CallbackContext context)
    {
        // Performed on press sets the flag, and canceled on release clears it.
        _pressingButton = context.phase == InputActionPhase.Performed;

        if (!_pressingButton)
        {
            // just released, stop the drag
            OnEndDrag(context);
        }
    }
}
