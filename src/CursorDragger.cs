/*
 * Converts the current pointer position to world space each frame and broadcasts it to every
 * attached CursorDraggable through _currentPositionUpdate. Draggables join with Attach, which can
 * first clear the others, and leave with Release. An attachment counter fires
 * _onFirstAttachmentGained on the step from 0 to 1. On the step from 1 to 0 it hides the virtual
 * cursor when a gamepad is active and fires OnAllAttachmentsReleased. InputDeviceManager's active
 * device type selects the pointer source.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;

public class CursorDragger : MonoBehaviour
{
    public UnityEvent<GameObject> OnAttachmentGained;
    [SerializeField] private VirtualMouseControl _virtualMouseControl;
    [SerializeField] private bool _showVirtualCursorOnGamepad = true;
    [SerializeField] private Camera _camera;

    protected UnityEvent<Vector2> _currentPositionUpdate = new UnityEvent<Vector2>();
    /// <summary>
    /// Only the exact transitions to 1 and to 0 raise events. Attach and Release calls must be
    /// paired for those transitions to land.
    /// </summary>
    protected int _attachedCount;
    [SerializeField] private UnityEvent _onFirstAttachmentGained;
    [FormerlySerializedAs("_onAllAttachmentsReleased")] public UnityEvent OnAllAttachmentsReleased;

    /// <summary>
    /// Changes no count or listener itself and relies on each listening draggable calling Release.
    /// Example: two attached (count 2) and a third attaches with clear: both release, the count
    /// drops to 0, and AttachmentGained then brings it to 1.
    /// </summary>
    public void Clear()
    {
        OnAllAttachmentsReleased?.Invoke();
    }
        
    public void Attach(CursorDraggable newDragged, bool clear)
    {
        if (clear)
        {
            Clear();
        }
        
        AttachmentGained(newDragged);
        _currentPositionUpdate.AddListener(newDragged.SetToPosition);
        OnAttachmentGained?.Invoke(newDragged.gameObject);
    }

    public void Release(CursorDraggable toRelease)
    {
        AttachmentLost();
        _currentPositionUpdate.RemoveListener(toRelease.SetToPosition);
    }
    
    /// <summary>
    /// Keyboard follows the virtual cursor like a gamepad. Touch updates nothing, so attached
    /// objects stay where they are.
    /// </summary>
    private void Update()
    {
        if (InputDeviceManager.ActiveDeviceType == EDeviceType.Gamepad)
        {
            UpdateGamepadScreenPosition();
        }
        else if (InputDeviceManager.ActiveDeviceType == EDeviceType.Mouse)
        {
            UpdateMouseScreenPosition();
        }
        else if (InputDeviceManager.ActiveDeviceType == EDeviceType.Touch)
        {
            
        }
        else if (InputDeviceManager.ActiveDeviceType == EDeviceType.Keyboard)
        {
            UpdateGamepadScreenPosition();
        }
    }

    private void UpdateScreenPosition(Vector2 screenPosition)
    {
        // The Vector2 cast drops the z component of the converted point.
        var worldPosition = (Vector2)_camera.ScreenToWorldPoint(screenPosition);
        _currentPositionUpdate?.Invoke(worldPosition);
    }
    
    protected virtual void UpdateGamepadScreenPosition()
    {
        // No position is broadcast while the virtual cursor is hidden, so attached objects hold
        // still.
        if (!_virtualMouseControl.IsHidden())
        {
            UpdateScreenPosition(_virtualMouseControl.Position);
        }
    }

    protected virtual void UpdateMouseScreenPosition()
    {
        UpdateScreenPosition(Mouse.current.position.value);
    }

    private void AttachmentGained(CursorDraggable newDragged)
    {
        _attachedCount++;
        if (_attachedCount != 1)
        {
            return;
        }
        
        _onFirstAttachmentGained?.Invoke();
    }

    private void AttachmentLost()
    {
        _attachedCount--;
        if (_attachedCount != 0)
        {
            return;
        }
        
        // Runs only when the last attachment is gone and the gamepad is the active device.
        if (_showVirtualCursorOnGamepad && InputDeviceManager.ActiveDeviceType == EDeviceType.Gamepad)
        {
            _virtualMouseControl.Hide();
        }

        OnAllAttachmentsReleased?.Invoke();
    }
}
