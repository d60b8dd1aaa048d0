using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

[RequireComponent(typeof(Scrollbar))]
public class DialogueScrollbar : MonoBehaviour
{
    [SerializeField]
    private InputActionReference _scrollbarInput;
    [SerializeField]
    private float _scrollSensitivity = 0.2f;
    [SerializeField]
    private bool _enableForMouse;
    [SerializeField]
    private ScrollRect _scrollRect;

    private Scrollbar _scrollbar;
    private bool _readEveryFrame;

    private void Awake()
    {
        _scrollbar = GetComponent<Scrollbar>();
    }

    #region Enable/Cleaning
    private void OnEnable()
    {
        if (_scrollbarInput != null)
        {
            // Subscribed only when an input reference is set.
            InputDeviceManager.Instance.OnInputDeviceChange += EnableOnGamepad;
            // Applies the current device right away; Invalid stands in for "no previous device".
            EnableOnGamepad(EDeviceType.Invalid, InputDeviceManager.ActiveDeviceType);
        }
    }

    private void OnDisable()
    {
        InputDeviceManager.Instance.OnInputDeviceChange -= EnableOnGamepad;
        CleanScrollbar();
    }
    #endregion

    /// <summary>
    /// Moves the scrollbar with the held input while the action is enabled
    /// </summary>
    private void Update()
    {
        if (!_readEveryFrame || !_scrollbarInput.action.enabled)
        {
            return;
        }

        float input = _scrollbarInput.action.ReadValue<float>();
        MoveScrollbar(input);
    }

    /// <summary>
    /// Enables scroll wheel input if on gamepad
    /// </summary>
    private void EnableOnGamepad(EDeviceType previous, EDeviceType current)
    {
        // Gamepads always scroll; a mouse scrolls only when enabled for it.
        if (current == EDeviceType.Gamepad || (_enableForMouse && current == EDeviceType.Mouse))
        {
            // With a ScrollRect, input is read every frame in Update; without one, only when the
            // action is performed.
            if (_scrollRect)
            {
                _readEveryFrame = true;
            }
            else
            {
                _readEveryFrame = false;
                _scrollbarInput.action.performed += MoveScrollbar;
            }
            _scrollbarInput.action.Enable();
        }
        else
        {
            _readEveryFrame = false;
            CleanScrollbar();
        }
    }

    /// <summary>
    /// Moves the scrollbar by the input, scaled by the scroll sensitivity
    /// </summary>
    private void MoveScrollbar(float input)
    {
        if (_scrollRect)
        {
            // Dividing by the content height keeps the scroll speed steady in pixels as the log
            // grows longer.
            _scrollbar.value += _scrollSensitivity / _scrollRect.content.rect.size.y * input * Time.deltaTime;
        }
        else
        {
            _scrollbar.value += _scrollSensitivity * input * Time.deltaTime;
        }
    }

    /// <summary>
    /// Transforms the Input system callback format into a float one
    /// </summary>
    private void MoveScrollbar(InputAction.CallbackContext context)
    {
        MoveScrollbar(context.ReadValue<float>());
    }

    /// <summary>
    /// Cleans all connected actions and events
    /// </summary>
    private void CleanScrollbar()
    {
        if (_scrollbarInput!= null)
        {
            // Removing a handler that was never added does nothing, so this is safe to run on
            // every path.
            _scrollbarInput.action.performed -= MoveScrollbar;
            _scrollbarInput.action.Disable();
        }
    }
}
