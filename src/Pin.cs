/*
 * Lets the player join a clue into a pin connection handled by PinConnector. With a gamepad,
 * pressing the UIButton connects this pin. With other devices, selecting it connects it, and
 * hovering marks it as the potential end of a drag that the connector adds on release. Clue
 * exposes the attached clue's Id, or -1 when none is attached. ClueListPopulator turns the
 * shortcut trigger on and off as the clue's button gains or loses selection.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(UIButton))]
public class Pin : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private PinConnector _pinConnector;

    private UIButton _button;
    private UIButtonInputTrigger _shortcutTrigger;

    [SerializeField] private ClueUI _attachedClueUI;
    public ClueUI AttachedClue => _attachedClueUI;

    public int Clue
    {
        get
        {
            if (_attachedClueUI == null)
            {
                return -1;
            }

            return _attachedClueUI.Clue.Id;
        }
    }

    public bool IsHover { get; private set; }

    public bool IsSelected { get; private set; }

    private void Start()
    {
        _button = GetComponent<UIButton>();
        _shortcutTrigger = GetComponent<UIButtonInputTrigger>();

        InputDeviceManager.Instance.OnInputDeviceChange += EnableButtonForGamepad;
        // Called once with Invalid as the previous device so the button wiring matches the device
        // already active at start.
        EnableButtonForGamepad(EDeviceType.Invalid, InputDeviceManager.ActiveDeviceType);
    }

    private void OnDestroy()
    {
        InputDeviceManager.Instance.OnInputDeviceChange -= EnableButtonForGamepad;
        // Removing a handler that was never added is a no-op, so this is fine whatever device was
        // last active.
        _button.OnPressed -= StartPinConnection;
    }

    /// <summary>
    /// Only a gamepad uses the button press path; the select and pointer handlers below return
    /// early for a gamepad.
    /// </summary>
    private void EnableButtonForGamepad(EDeviceType previous, EDeviceType current)
    {
        if (current == EDeviceType.Gamepad)
        {
            _button.OnPressed += StartPinConnection;
        }
        else
        {
            _button.OnPressed -= StartPinConnection;
        }
    }

    public void SetConnector(PinConnector pinConnector)
    {
        _pinConnector = pinConnector;
    }

    private void StartPinConnection(UIButton button)
    {
        if (_pinConnector)
        {
            _pinConnector.ConnectPins(this);
        }
    }

    public void EnableShortcut(UIElement element)
    {
        if (_shortcutTrigger != null)
        {
            _shortcutTrigger.Enable();
        }
    }

    public void DisableShortcut(UIElement element)
    {
        if (_shortcutTrigger != null)
        {
            _shortcutTrigger.Disable();
        }
    }

    #region Events
    /// <summary>
    /// A select from mouse or other non-gamepad input starts or extends the connection. IsSelected
    /// is tracked only for those devices.
    /// </summary>
    public void OnSelect(BaseEventData eventData)
    {
        if (InputDeviceManager.ActiveDeviceType == EDeviceType.Gamepad) {
            return;
        }

        IsSelected = true;

        if (_pinConnector)
        {
            _pinConnector.ConnectPins(this);
        }
    }

    public void OnDeselect(BaseEventData eventData)
    {
        if (InputDeviceManager.ActiveDeviceType == EDeviceType.Gamepad) {
            return;
        }

        IsSelected = false;
    }

    /// <summary>
    /// While a connection line is being drawn, the hovered pin becomes the connector's candidate
    /// for the drag release.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (InputDeviceManager.ActiveDeviceType == EDeviceType.Gamepad)
        {
            return;
        }

        if (_pinConnector && _pinConnector.Connecting)
        {
            _pinConnector.AddPinConnection(this);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (InputDeviceManager.ActiveDeviceType == EDeviceType.Gamepad)
        {
            return;
        }

        if (_pinConnector && _pinConnector.Connecting)
        {
            _pinConnector.RemovePinConenction();
        }
    }
    #endregion
}
