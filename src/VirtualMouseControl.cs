/*
 * Moves an on-screen cursor with a gamepad stick. The stick value is cached on performed and
 * canceled, and canceled reads zero. Each Update moves Position by stick × _deltaMovementSpeed ×
 * frame time, and LateUpdate clamps it to the screen and places the visual there. The cursor
 * object is shown only while a gamepad is the active device and camera movement is enabled. Every
 * show or hide recentres it.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class VirtualMouseControl : MonoBehaviour
{
    [SerializeField] private RectTransform _canvasRectTransform = null;
    [SerializeField] private Transform _mouseVisual = null;

    [SerializeField] private CameraController _cameraController = null;
    [SerializeField] private InputActionReference _gamepadMovement = null;

    [SerializeField] private bool _useGamepadInput = true;
    [SerializeField] private float _deltaMovementSpeed = 1000f;

    /// <summary>
    /// Last value from the camera controller, kept so device changes can also require it before
    /// showing the cursor.
    /// </summary>
    private bool _cameraMoveEnabled = true;
    private Vector2 _gamepadStickInput = Vector2.zero;

    private Vector2 _newPosition = Vector2.zero;

    /// <summary>
    /// Example: full right stick (1, 0) at speed 1000 with a 0.016 s frame moves the cursor 16
    /// pixels right.
    /// </summary>
    private Vector2 _gamepadDeltaPosition => _gamepadStickInput * _deltaMovementSpeed * Time.deltaTime;

    public Vector2 Position { get => _newPosition; set => _newPosition = value; }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public bool IsHidden()
    {
        return !gameObject.activeSelf;
    }

    private void Start()
    {
        if (_useGamepadInput)
        {
            _gamepadMovement.action.performed += UpdateStickValue;
            _gamepadMovement.action.canceled += UpdateStickValue;
            _gamepadMovement.action.Enable();
        }

        if (_cameraController != null)
        {
            _cameraController.OnCameraMoveEnabled += ShowCursorOnCameraMoveEnabled;
        }

        InputDeviceManager.Instance.OnInputDeviceChange += ShowCursorOnInputDeviceChanged;
        // Applies the currently active device at startup instead of waiting for a change event.
        ShowCursorOnInputDeviceChanged(EDeviceType.Invalid, InputDeviceManager.ActiveDeviceType);
    }

    private void OnDestroy()
    {
        if (_gamepadMovement != null)
        {
            _gamepadMovement.action.performed -= UpdateStickValue;
            _gamepadMovement.action.canceled -= UpdateStickValue;
        }

        if (_cameraController != null)
        {
            _cameraController.OnCameraMoveEnabled -= ShowCursorOnCameraMoveEnabled;
        }

        InputDeviceManager.Instance.OnInputDeviceChange -= ShowCursorOnInputDeviceChanged;
    }

    private void ShowCursorOnInputDeviceChanged(EDeviceType oldDevice, EDeviceType newDevice)
    {
        SetEnabled(_cameraMoveEnabled && newDevice == EDeviceType.Gamepad);
    }

    private void ShowCursorOnCameraMoveEnabled(bool enable)
    {
        CacheCameraMoveEnabled(enable);
        SetEnabled(enable && InputDeviceManager.ActiveDeviceType == EDeviceType.Gamepad);
    }

    private void SetEnabled(bool enable)
    {
        SetCenter();
        gameObject.SetActive(enable);
    }

    private void CacheCameraMoveEnabled(bool enable)
    {
        _cameraMoveEnabled = enable;
    }

    private void UpdateStickValue(InputAction.CallbackContext context)
    {
        _gamepadStickInput = context.ReadValue<Vector2>();
    }

    public void SetCenter()
    {
        Position = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
    }

    private void Update()
    {
        if (_useGamepadInput)
        {
            Position += _gamepadDeltaPosition;
        }

        // Counters the canvas scale so the cursor keeps a steady on-screen size; a canvas scale of
        // 0.5 gives the cursor a local scale of 2.
        transform.localScale = Vector3.one * (1 / _canvasRectTransform.localScale.x);
    }

    private void LateUpdate()
    {
        Vector2 clamped = _newPosition;
        // The clamped value is written back to _newPosition, so holding the stick against an edge
        // does not build up distance to travel back.
        clamped.x = Mathf.Clamp(clamped.x, 0, Screen.width);
        clamped.y = Mathf.Clamp(clamped.y, 0, Screen.height);
        _newPosition = clamped;

        _mouseVisual.localPosition = clamped;
    }
}
