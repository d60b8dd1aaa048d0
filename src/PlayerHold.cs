using Peldedex.Logs;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

public class PlayerHold : MonoBehaviour
{
    [SerializeField]
    private InputActionReference _holdInput;

    [SerializeField]
    private UnityEvent _onHeld;

    [SerializeField]
    private UnityEvent _onRelease;

    private Camera _mainCamera;
    private float _zOffset;

    public bool IsAllowedInput { get; set; } = true;

    /// <summary>
    /// Squared distance moved by the held object since the last fixed step, per second.
    /// </summary>
    public float MovementSpeed
    {
        get
        {
            if (_attached == null)
            {
                return 0.0f;
            }
            // Example: moving 0.1 units in a 0.02 s fixed step gives 0.01 / 0.02 = 0.5.
            return (_attached.Position - _lastPosition).sqrMagnitude / Time.fixedDeltaTime;
        }
    }
    private Vector2 _lastPosition = Vector3.one;

    [SerializeField]
    private InputActionReference _controllerMovementInput;
    private Vector2 _controllerStickInput = Vector2.zero;

    [SerializeField]
    private float _controllerMovementSpeed = 100.0f;

    private CanHold _attached;
    private CanHold _hovered;

    private void Start()
    {
        _mainCamera = Camera.main;
        _holdInput.action.performed += TryHoldObject;
        _holdInput.action.Enable();
    }

    /// <summary>
    /// Can be used by a UnityEvent if needed.
    /// </summary>
    public void EnableInputActions()
    {
        _controllerMovementInput.action.performed += UpdateStickValue;
        _controllerMovementInput.action.canceled += UpdateStickValue;
        _controllerMovementInput.action.Enable();
    }

    /// <summary>
    /// Necessary to prevent exceptions if the object is unpressed.
    /// </summary>
    private void OnDestroy()
    {
        // Releasing first means the release event still fires and no canceled handler is left
        // pointing at this object.
        TryReleaseObject(default);
        _holdInput.action.performed -= TryHoldObject;
        _holdInput.action.canceled -= TryReleaseObject;
    }

    private void UpdateStickValue(InputAction.CallbackContext context)
    {
        _controllerStickInput = context.ReadValue<Vector2>();

        if (_attached != null)
        {
            // For a gamepad, holding begins with the first stick input, since Attach does not set
            // IsHeld for that device.
            _attached.IsHeld = true;
        }
    }

    private void TryHoldObject(InputAction.CallbackContext context)
    {
        if (!IsAllowedInput)
        {
            return;
        }

        // Only one object can be held at a time; a new press while holding is ignored.
        if (_attached != null)
        {
            return;
        }

        if (_hovered != null)
        {
            Attach(_hovered);
        }
    }

    private void TryReleaseObject(InputAction.CallbackContext context)
    {
        if (_attached != null)
        {
            // The release handler is removed at once, so each Attach gets at most one release.
            _holdInput.action.canceled -= TryReleaseObject;
            _attached.IsHeld = false;
            _attached = null;

            _onRelease?.Invoke();
        }
    }

    /// <summary>
    /// For UnityEvents
    /// </summary>
    public void Release()
    {
        TryReleaseObject(default);
    }

    /// <summary>
    /// Can be used by a UnityEvent if needed.
    /// </summary>
    /// <param name="tryRelease">Should be false if the player isn't holding their key down.</param>
    public void Attach(CanHold canHold, bool tryRelease = true)
    {
        _attached = canHold;

        // Mouse and keyboard start dragging immediately; a gamepad waits for stick input.
        if (InputDeviceManager.ActiveDeviceType != EDeviceType.Gamepad)
        {
            _attached.IsHeld = true;
        }

        _onHeld?.Invoke();

        if (_mainCamera == null)
        {
            _mainCamera = Camera.main;
        }
      
        // Depth between the camera and the object, kept so the drag does not change the object's
        // Z.
        _zOffset = _mainCamera.transform.position.z - _attached.transform.position.z;

        if (tryRelease)
        {
            // With tryRelease false the hold lasts until Release is called, not until the button
            // goes up.
            _holdInput.action.canceled += TryReleaseObject;
        } 
    }

    private void FixedUpdate()
    {
        if (_attached && _attached.IsHeld && IsAllowedInput)
        {
            Vector2 position = Vector2.zero;
         
            // Mouse moves around the world, as does touch. Gamepad is position-less and needs to be handled differently.
            if (InputDeviceManager.ActiveDeviceType == EDeviceType.Mouse || InputDeviceManager.ActiveDeviceType == EDeviceType.Keyboard)
            {
                Vector2 mousePosition = Mouse.current.position.value;
                position = _mainCamera.ScreenToWorldPoint(mousePosition); // Imperfect
            }
            else if (InputDeviceManager.ActiveDeviceType == EDeviceType.Gamepad)
            {
                // Gamepad moves relative to the current spot: speed 100 with full stick and a 0.02
                // s step gives 2 units.
                position = _attached.Position + _controllerMovementSpeed * _controllerStickInput * Time.deltaTime; // Imperfect
            }

            // Vector2 to Vector3
            Vector3 calculatedPosition = new Vector3(position.x, position.y, _mainCamera.transform.position.z);

            // Calculated posiiton must be moved forward with respect to the camera a distance equal 
            // to the distance along the vector of camera facing j such that the new object position 
            // Z is the same as it was before.
            // This is because the cameras are top down orthographic, and the object is along the X, Y plane.
            calculatedPosition -= _mainCamera.transform.forward * _zOffset;

            // Recorded before the move, so MovementSpeed reports this step's displacement.
            _lastPosition = _attached.Position;

            // Now safe to move
            _attached.MoveTo(calculatedPosition);
        }
        else
        {
            TryHover();
        }
    }

    private void TryHover()
    {
        if (!IsAllowedInput)
        {
            return;
        }

        Vector2 position = Vector2.zero;

        // Other devices cast from the screen origin because they have no pointer position.
        if (InputDeviceManager.ActiveDeviceType == EDeviceType.Mouse)
        {
            position = Mouse.current.position.value;
        }

        RaycastHit2D[] hitData = Physics2D.RaycastAll(_mainCamera.ScreenToWorldPoint(position), _mainCamera.transform.forward);

        CanHold canHold = null;

        foreach (RaycastHit2D hitData2D in hitData)
        {
            CanHold temp = hitData2D.collider.GetComponent<CanHold>();

            if (temp == null)
            {
                continue;
            }

            // The current hover wins if it is still under the pointer, so overlapping objects do
            // not flicker between each other.
            if (temp != _hovered)
            {
                canHold = temp;
            }
            else
            {
                canHold = _hovered;
                break;
            }
        }

        // Hover events fire only on a change, stop before start.
        if (canHold != _hovered)
        {
            if (_hovered != null)
            {
                _hovered.StopHover();
            }

            _hovered = canHold;

            if (_hovered != null)
            {
                _hovered.StartHover();
            }
        }
    }
}
