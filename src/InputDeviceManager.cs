/*
 * A scene-persistent single instance that tracks which kind of device last performed an input
 * action, using InputSystem.onActionChange. It publishes device-type and gamepad-type changes
 * through events, and shows, hides or locks the cursor when switching between mouse and gamepad.
 */
using UnityEngine;
using UnityEngine.UI;
using PixelCrushers;
using UnityEngine.InputSystem;
using Steamworks;
using UnityEngine.InputSystem.DualShock;
using Peldedex.Logs;

public class InputDeviceManager : MonoBehaviour
{
    public InputDeviceChangeEvent OnInputDeviceChange;
    public GamepadDeviceChangeEvent OnGamepadDeviceChange;

    /// <summary>
    /// The static accessors below read through this field, so they need an instance to have woken
    /// first.
    /// </summary>
    private static InputDeviceManager _instance;
    public static InputDeviceManager Instance => _instance;

    private bool _showCursor = true;
    private EDeviceType _deviceType;
    private EGamepadType _gamepadType;

    public static EDeviceType ActiveDeviceType => _instance._deviceType;
    public static EGamepadType ActiveGamepadType => _instance._gamepadType;

    const string VIRTUALMOUSE_DISPLAYNAME = "VirtualMouse";

    private void Awake()
    {
        // The first instance is kept across scene loads; a later one destroys only this component,
        // not its GameObject.
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(this);
        }
        else
        {
            this.PostWarning("Another device manager was found, destroying this one");
            Destroy(this);
        }
    }

    void Start()
    {
        InputSystem.onActionChange += UpdateActiveDevice;
    }

    void UpdateActiveDevice(object inputInfo, InputActionChange change)
    {
        // Parsed as (change == ActionPerformed) == false, so every change other than a performed
        // action is ignored.
        if (change == InputActionChange.ActionPerformed == false)
        {
            return;
        }

        var action = inputInfo as InputAction;
        var device = action.activeControl.device;

        if (device is Keyboard)
        {
            UpdateDeviceTypeOnChange(EDeviceType.Keyboard, action);
            return;
        }

        if (device is Mouse)
        {
            // Events from a device with this display name never switch the device type.
            if (device.displayName == VIRTUALMOUSE_DISPLAYNAME)
            {
                return; 
            }

            // Only mouse button actions count; pointer movement alone does not switch to mouse.
            if (action.type != InputActionType.Button)
            {
                return;
            }
            // Entering mouse mode restores the cursor visibility last requested through
            // ShowCursor.
            if (_deviceType != EDeviceType.Mouse)
            {
                UnsafeShowCursor(_showCursor);
            }

            UpdateDeviceTypeOnChange(EDeviceType.Mouse, action);
            return;
        }

        if (device is Gamepad)
        {
            var value = action.ReadValueAsObject();
            // Zero readings, such as a released trigger or a centred stick, do not count as
            // gamepad use.
            if((value is float && (float)value == 0f) || 
                (value is Vector2 && (Vector2)value == Vector2.zero))
            {
                return;
            }

            // SetGamepadType sits on the left of the OR, so it always runs and keeps the gamepad
            // type current even when already in gamepad mode.
            if (SetGamepadType(device) || _deviceType != EDeviceType.Gamepad)
            {
                CursorControl.SetLockModeCursor(CursorLockMode.Locked);
                UnsafeShowCursor(false);
            }

            UpdateDeviceTypeOnChange(EDeviceType.Gamepad, action);
            return;
        }

        if (device is Touchscreen)
        {
            UpdateDeviceTypeOnChange(EDeviceType.Touch, action);
            return;
        }

        // Any other device class is recorded as Invalid.
        UpdateDeviceTypeOnChange(EDeviceType.Invalid, action);
    }

    private void UpdateDeviceTypeOnChange(EDeviceType newDeviceType, InputAction action)
    {
        if (_deviceType != newDeviceType)
        {
            // Handlers run before the field is updated, so ActiveDeviceType still returns the old
            // type inside them.
            OnInputDeviceChange?.Invoke(_deviceType, newDeviceType);
            _deviceType = newDeviceType;
        }
    }

    private bool SetGamepadType(InputDevice usedDevice)
    {
        // Starts from the current type, so an unrecognised gamepad keeps the previous one; running
        // on Steam Deck then overrides whatever was found.
        EGamepadType gamepadType = _gamepadType;

        if (usedDevice is DualShockGamepad)
        {
            gamepadType = EGamepadType.Playstation;
        }
        else if (usedDevice is UnityEngine.InputSystem.XInput.XInputController)
        {
            gamepadType = EGamepadType.Xbox;
        }
        
        if (SteamUtils.IsSteamRunningOnSteamDeck())
        {
            gamepadType = EGamepadType.SteamDeck;
        }

        if (_gamepadType != gamepadType)
        {
            OnGamepadDeviceChange?.Invoke(_gamepadType, gamepadType);
            _gamepadType = gamepadType;

            return true;
        }

        return false;
    }

    void UnsafeShowCursor(bool show)
    {
        CursorControl.ShowCursor(show);
    }

    /// <summary>
    /// The request is always stored, but it only takes effect now if the mouse is the active
    /// device.
    /// </summary>
    public void ShowCursor(bool show)
    {
        _showCursor = show;

        if (ActiveDeviceType == EDeviceType.Mouse)
        {
            CursorControl.ShowCursor(show);
        }
    }

    public void WarpCursorToCenter()
    {
        if (ActiveDeviceType == EDeviceType.Mouse)
        {
            // Moves the pointer to the middle of the screen, only in mouse mode.
            Mouse.current.WarpCursorPosition(new Vector2(Screen.width * 0.5f, Screen.height * 0.5f));
        }
    }

    public delegate void InputDeviceChangeEvent(EDeviceType previous, EDeviceType current);
    public delegate void GamepadDeviceChangeEvent(EGamepadType previous, EGamepadType current);
}
