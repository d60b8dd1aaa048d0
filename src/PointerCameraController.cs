/*
 * Steers the CameraController's target from the mouse or a gamepad stick through a virtual
 * pointer. In CenterLocked mode the pointer's x stays pinned to screen center and horizontal
 * motion pans the camera. Once the target passes the allowed horizontal offset, the mode switches
 * to FreeLeft or FreeRight: the pointer moves freely and the camera's x is held. Crossing back
 * over the center returns to locked mode. The pointer's height always sets the vertical camera
 * offset, and the camera controller's input events turn the whole component on and off.
 */
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(CameraController))]
public class PointerCameraController : MonoBehaviour
{
    [SerializeField] private VirtualMouseControl _virtualMouse;
    [SerializeField] private Camera _camera;
    [SerializeField] private InputActionReference _disableMovementInput;
    /// <summary>
    /// Fraction of half the screen height that the pointer's y may range over.
    /// </summary>
    [SerializeField] private float _yScreenSpaceMaxProgress = 0.85f;

    [Header("Controller")]
    [SerializeField] private float _controllerMovementSpeed = 1000f;
    [SerializeField] private InputActionReference _controllerMovementInput;

    private CameraController _cameraController;
    /// <summary>
    /// In pixels; a 1080-pixel screen with 0.85 gives 459.
    /// </summary>
    private float _screenSpaceYRange;

    private bool _allowInput = true;

    private EMouseControlPosition _controlPosition = EMouseControlPosition.CenterLocked;
    private Vector2 _controllerStickInput = Vector2.zero;

    /// <summary>
    /// Stick movement in pixels for this frame; a full up stick at speed 1000 over a 0.016 s frame
    /// gives 16 pixels.
    /// </summary>
    private Vector2 _deltaVirtualMouse => _controllerStickInput * _controllerMovementSpeed * Time.deltaTime;

    //--------------------------------------
    // Methods
    //--------------------------------------
    #region Methods

    private void Start()
    {
        _cameraController = GetComponent<CameraController>();

        _cameraController.OnCameraInputEnabled += EnablePointerBehaviour;
        _cameraController.OnCameraInputDisabled += DisablePointerBehaviour;

        // Computed once, from the screen height at Start.
        _screenSpaceYRange = Screen.height * 0.5f * _yScreenSpaceMaxProgress;

        AllowInput(true);

        // Holding this input pauses camera movement and shows the cursor; releasing it resumes.
        _disableMovementInput.action.performed += DisableCameraControlOnInput;
        _disableMovementInput.action.canceled += EnableCameraControlOnInput;

        _controllerMovementInput.action.performed += UpdateStickValue;
        // Canceled reads zero, so the virtual pointer stops when the stick is released.
        _controllerMovementInput.action.canceled += UpdateStickValue;

        _controllerMovementInput.action.Enable();

        // The cursor is confined and hidden because the virtual pointer stands in for it.
        PixelCrushers.CursorControl.SetLockModeCursor(CursorLockMode.Confined);
        InputDeviceManager.Instance.ShowCursor(false);
    }

    private void UpdateStickValue(InputAction.CallbackContext context)
    {
        _controllerStickInput = context.ReadValue<Vector2>();
    }

    /// <summary>
    /// _allowInput also gates EnableCameraControlOnInput, so a release cannot resume movement while
    /// input is disallowed.
    /// </summary>
    private void AllowInput(bool allow)
    {
        _allowInput = allow;

        if (allow)
        {
            _disableMovementInput.action.Enable();
        }
        else
        {
            _disableMovementInput.action.Disable();
        }
    }

    private void OnDestroy()
    {
        _cameraController.OnCameraInputEnabled -= EnablePointerBehaviour;
        _cameraController.OnCameraInputDisabled -= DisablePointerBehaviour;

        _disableMovementInput.action.performed -= DisableCameraControlOnInput;
        _disableMovementInput.action.canceled -= EnableCameraControlOnInput;

        _controllerMovementInput.action.performed -= UpdateStickValue;
        _controllerMovementInput.action.canceled -= UpdateStickValue;

        PixelCrushers.CursorControl.SetLockModeCursor(CursorLockMode.Confined);
        InputDeviceManager.Instance.ShowCursor(true);
    }

    private void EnablePointerBehaviour()
    {
        enabled = true;
        AllowInput(true);

        _controlPosition = EMouseControlPosition.CenterLocked;

        // Locked mode starts from screen center.
        Mouse.current.WarpCursorPosition(_cameraController.ScreenCenter);

        InputDeviceManager.Instance.ShowCursor(false);
    }

    private void DisablePointerBehaviour()
    {
        enabled = false;
        AllowInput(false);

        InputDeviceManager.Instance.ShowCursor(true);
    }

    private void Update()
    {
        Vector2 screenCenter = _cameraController.ScreenCenter;

        // The real cursor is warped back to center x every frame, so horizontal mouse motion only
        // reaches MoveCamera as delta.
        if (_controlPosition == EMouseControlPosition.CenterLocked)
        {
            Vector2 pos = Vector2.zero;
            pos.x = screenCenter.x;
            if (InputDeviceManager.ActiveDeviceType == EDeviceType.Mouse)
            {
                pos.y = Mouse.current.position.ReadValue().y;
                Mouse.current.WarpCursorPosition(pos);
            }
            else if (InputDeviceManager.ActiveDeviceType == EDeviceType.Gamepad)
            {
                pos.y = _virtualMouse.Position.y + _deltaVirtualMouse.y;
            }

            _virtualMouse.Position = pos;
        }
        else
        {
            var position = _virtualMouse.Position;
            if (InputDeviceManager.ActiveDeviceType == EDeviceType.Mouse)
            {
                position = Mouse.current.position.ReadValue();
                _virtualMouse.Position = position;
            }
            else if (InputDeviceManager.ActiveDeviceType == EDeviceType.Gamepad)
            {
                position = _deltaVirtualMouse + _virtualMouse.Position;
                _virtualMouse.Position = position;
            }

            var pointerWorldPos = _camera.ScreenToWorldPoint(position);
            // Crossing back over center returns to locked mode and snaps the camera target's x to
            // the pointer's world x.
            if ((position.x < screenCenter.x && _controlPosition == EMouseControlPosition.FreeRight) ||
                (position.x > screenCenter.x && _controlPosition == EMouseControlPosition.FreeLeft))
            {
                _controlPosition = EMouseControlPosition.CenterLocked;
                _cameraController.MoveCameraTarget(
                    new Vector3(pointerWorldPos.x, _cameraController.CameraTarget.y, _cameraController.CameraTarget.z),
                    false);
            }
        }

        MoveCamera();
    }

    /// <summary>
    /// Mouse input uses its raw delta and position; gamepad input uses the stick delta and the
    /// virtual pointer.
    /// </summary>
    private void MoveCamera()
    {
        Vector2 delta = _deltaVirtualMouse;
        Vector2 position = _virtualMouse.Position;

        if (InputDeviceManager.ActiveDeviceType == EDeviceType.Mouse)
        {
            delta = Mouse.current.delta.ReadValue();
            position = Mouse.current.position.ReadValue();
        }

        var cameraTarget = _cameraController.CameraTarget;

        // Delta is scaled by the controller's sensitivity and the frame time.
        var toMove = (Vector3)(delta * _cameraController.Sensitivity * Time.deltaTime);
        var target = cameraTarget + toMove;
        var centerPos = _cameraController.WorldCenter;
        var maxOffset = _cameraController.MaxCameraOffset;

        if (_controlPosition == EMouseControlPosition.CenterLocked)
        {
            var halfXOffset = maxOffset.x;

            // Leaving center ± maxOffset.x switches to a free mode; the target is still applied
            // this frame.
            if (target.x > centerPos.x + halfXOffset)
            {
                _controlPosition = EMouseControlPosition.FreeRight;
            }
            else if (target.x < centerPos.x - halfXOffset)
            {
                _controlPosition = EMouseControlPosition.FreeLeft;
            }
        }
        else
        {
            // In the free modes the camera's x is held and only its y follows the pointer.
            target.x = cameraTarget.x;
        }

        // Maps the pointer height to -1..1. With center y 540 and range 459, y 770 gives 230/459 ≈
        // 0.5 and y 1000 clamps to 1.
        float ySpacePos = Mathf.Clamp(position.y - _cameraController.ScreenCenter.y, -_screenSpaceYRange, _screenSpaceYRange) / _screenSpaceYRange;

        target.y = centerPos.y + (ySpacePos * maxOffset.y);

        _cameraController.MoveCameraTarget(target, duringGameTime: false);
    }

    /// <summary>
    /// Pauses camera movement and reveals the cursor.
    /// </summary>
    private void DisableCameraControlOnInput(InputAction.CallbackContext context)
    {
        _cameraController.ToggleCameraMove(false);
        InputDeviceManager.Instance.ShowCursor(true);
    }

    private void EnableCameraControlOnInput(InputAction.CallbackContext context)
    {
        if (_allowInput == false)
        {
            return;
        }

        if (InputDeviceManager.ActiveDeviceType == EDeviceType.Mouse)
        {
            // Puts the real cursor back where the virtual pointer is, so control resumes from the
            // same spot.
            Mouse.current.WarpCursorPosition(_virtualMouse.Position);
        }

        StartCoroutine(DelayedToggleCameraMove(true));
        InputDeviceManager.Instance.ShowCursor(false);
    }

    /// <summary>
    /// Turns camera movement back on one frame later, after the cursor warp.
    /// </summary>
    private System.Collections.IEnumerator DelayedToggleCameraMove(bool enable)
    {
        yield return null;
        _cameraController.ToggleCameraMove(true);
    }

    #endregion
}
