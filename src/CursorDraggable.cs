/*
 * Makes a scene object follow a shared CursorDragger while it is attached. It lets go when a
 * release input fires, when the dragger reports that all attachments were released, or when the
 * object is destroyed. StartDrag sets the attached flag, subscribes to the release input,
 * registers with the dragger and listens for its all-released event. Release undoes those steps
 * and then runs the stop-drag stack and the UnityEvent. An optional occupier restarts the drag
 * when it disconnects. On stop it is connected either to the active selection or back to its
 * original slot.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using Object = UnityEngine.Object;

public class CursorDraggable : MonoBehaviour
{
    [SerializeField] public CursorDragger CursorDragger;

    [SerializeField] private GameObjectSelectableOccupier _occupier;

    [SerializeField] private bool _dragOnStart;
    /// <summary>
    /// When false, Attach is called with clear set, so the dragger first tells every other attached
    /// draggable to release.
    /// </summary>
    [SerializeField] private bool _additive;
    [SerializeField] private bool _onStopDragConnectToActiveSelection = false;

    [Header("Input")]
    [SerializeField] private InputActionReference _mouseReleaseInputAction;
    [SerializeField] private bool _useCancel = false;

    public UnityEvent OnDragStopped;
    public EventStack OnDragStoppedStack = new EventStack();
        
    /// <summary>
    /// Guards Release so that teardown runs once, even when the input callback and the dragger's
    /// all-released event both fire.
    /// </summary>
    private bool _isAttached = false;

    private void Start()
    {
        if (_dragOnStart)
        {
            StartDrag();
        }

        if (_occupier)
        {
            // A disconnect from the occupier puts the object straight back into dragging.
            _occupier.OnDisconnect.AddListener(StartDrag);
            if (_onStopDragConnectToActiveSelection)
            {
                OnDragStoppedStack.Push(_occupier.ConnectToActiveSelection);
            }
            else
            {
                OnDragStoppedStack.Push(_occupier.ConnectToOriginal);
            }
        }
    }

    public void StartDrag()
    {
        _isAttached = true;
        ListenToInput();
        // Attach comes before the listener is added, so a clearing Attach does not release this
        // object through its own clear.
        CursorDragger.Attach(this, !_additive);
        CursorDragger.OnAllAttachmentsReleased.AddListener(DraggerReleased);
    }
        
    public void ReleaseInput(InputAction.CallbackContext context)
    {
        Release();
    }

    private void DraggerReleased()
    {
        Release();
    }
        
    public void Release()
    {
        if(!_isAttached)
        {
            return;
        }
        
        // The flag and the listener are cleared before CursorDragger.Release. If that call drops
        // the count to zero and fires OnAllAttachmentsReleased, it does not re-enter this method.
        _isAttached = false;
        CursorDragger.OnAllAttachmentsReleased.RemoveListener(DraggerReleased);
        CursorDragger.Release(this);
        StopListenToInput();
        
        // The stack receives this GameObject and runs before the plain UnityEvent.
        OnDragStoppedStack?.Invoke(gameObject);
        OnDragStopped?.Invoke();
    }

    private void ListenToInput()
    {
        if (_mouseReleaseInputAction == null)
        {
            return;
        }
        
        // Picks which phase of the action counts as a release: canceled when set, performed
        // otherwise. StopListenToInput must check the same flag to unsubscribe the matching phase.
        if (_useCancel)
        {
            _mouseReleaseInputAction.action.canceled += ReleaseInput;
        }
        else
        {
            _mouseReleaseInputAction.action.performed += ReleaseInput;    
        }

        // StopListenToInput only unsubscribes, so the action stays enabled after the drag ends.
        _mouseReleaseInputAction.action.Enable();
    }

    private void StopListenToInput()
    {
        if (_mouseReleaseInputAction == null)
        {
            return;
        }
        
        if (_useCancel)
        {
            _mouseReleaseInputAction.action.canceled -= ReleaseInput;
        }
        else
        {
            _mouseReleaseInputAction.action.performed -= ReleaseInput;
        }
    }

    /// <summary>
    /// Called by CursorDragger with world positions. The Vector2 converts to a Vector3 with z = 0,
    /// so the object is also moved onto the z = 0 plane.
    /// </summary>
    public virtual void SetToPosition(Vector2 worldPosition)
    {
        transform.position = worldPosition;
    }

    private void OnDestroy()
    {
        if (_occupier)
        {
            _occupier.OnDisconnect.RemoveListener(StartDrag);
        }
        
        // Repeats the teardown from Release but skips both stop-drag callbacks, so a destroyed
        // object does not trigger a connect.
        if (_isAttached)
        {
            _isAttached = false;
            CursorDragger.OnAllAttachmentsReleased.RemoveListener(DraggerReleased);
            CursorDragger.Release(this);
            StopListenToInput();
        }
    }
}
