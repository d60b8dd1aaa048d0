/*
 * Lets the virtual cursor act as a pointer for selection. While this component is enabled, Update
 * raycasts the UI at the cursor position and selects the first Selectable hit, or clears the
 * selection when nothing is hit. A gamepad enables it, a keyboard or mouse disables it, and touch
 * leaves it unchanged. _amountOfWindowsOpen counts main-stack windows. Any opening disables this,
 * hides the cursor and blocks selectable input, and closing the last window under a gamepad
 * restores all three.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class VirtualMouseEventSystem : MonoBehaviour
{
    [SerializeField] private VirtualMouseControl _virtualMouse = null;
    [SerializeField] private bool _startEnabled = false;

    [SerializeField] private UnityEngine.Events.UnityEvent _onEnable = null;
    [SerializeField] private UnityEngine.Events.UnityEvent _onDisable = null;

    [SerializeField] private GameObject _mindPalace = null;
    [SerializeField] private SelectableInputOverrider _selectableInputOverrider = null;

    private List<RaycastResult> _eventSystemRaycastHits = new List<RaycastResult>();
    private PointerEventData _pointerEventData;

    private int _amountOfWindowsOpen = 0;

    private void Start()
    {
        // Starts disabled so the branch below decides; otherwise Enable would return early because
        // enabled is already true.
        enabled = false;
        _pointerEventData = new PointerEventData(EventSystem.current);
        InputDeviceManager.Instance.OnInputDeviceChange += CheckDevice;
        UICanvas.GetCanvasWindowStack(ECanvasType.Main).OnWindowOpened += OpenedWindowEvent;
        UICanvas.GetCanvasWindowStack(ECanvasType.Main).OnWindowClosed += ClosedWindowEvent;

        if (_startEnabled && InputDeviceManager.ActiveDeviceType == EDeviceType.Gamepad)
        {
            Enable();
        }
        else
        {
            Disable();
        }
    }

    private void OnDestroy()
    {
        InputDeviceManager.Instance.OnInputDeviceChange -= CheckDevice;
        UIWindowStack stack = UICanvas.GetCanvasWindowStack(ECanvasType.Main);

        if (stack != null)
        {
            stack.OnWindowOpened -= OpenedWindowEvent;
            stack.OnWindowClosed -= ClosedWindowEvent;
        }
    }

    private void CheckDevice(EDeviceType oldDevice, EDeviceType newDevice)
    {
        switch (newDevice)
        {
            case EDeviceType.Keyboard:
            case EDeviceType.Mouse:
                Disable();
                break;
            case EDeviceType.Gamepad:
                // A gamepad does not turn pointer selection on while a window is open; closing the
                // last window does that instead.
                if (_amountOfWindowsOpen <= 0)
                    Enable();
                break;
            case EDeviceType.Touch:
                break;
        }
    }

    public void Enable()
    {
        if (enabled)
            return;

        enabled = true;
        _onEnable?.Invoke();
    }

    private void OpenedWindowEvent(UIWindow window)
    {
        _amountOfWindowsOpen++;
        // Forced, so _onDisable fires even when the component is already disabled.
        Disable(true);

        HideVirtualCursor();
        _selectableInputOverrider.CanUseSelectableInput = false;
    }


    private void ClosedWindowEvent(UIWindow window)
    {
        _amountOfWindowsOpen--;

        // Example: with two windows open the count is 2; the first close leaves 1 and nothing
        // happens, and the second reaches 0 and restores the cursor if a gamepad is active.
        if (_amountOfWindowsOpen == 0 && InputDeviceManager.ActiveDeviceType == EDeviceType.Gamepad)
        {
            Enable();

            ShowVirtualCursor();
            _selectableInputOverrider.CanUseSelectableInput = true;
        }
    }

    public void Disable(bool force = false)
    {
        if (!enabled && !force)
            return;

        enabled = false;
        _onDisable?.Invoke();
    }

    private void Update()
    {
        _pointerEventData.position = _virtualMouse.Position;

        EventSystem.current.RaycastAll(_pointerEventData, _eventSystemRaycastHits);

        if (_eventSystemRaycastHits.Count == 0)
        {
            EventSystem.current.SetSelectedGameObject(null);
            return;
        }

        // Hits without a Selectable are passed over, and the first one that has one is selected.
        foreach (RaycastResult hit in _eventSystemRaycastHits)
        {
            if (hit.gameObject.GetComponent<Selectable>() != null)
            {
                EventSystem.current.SetSelectedGameObject(hit.gameObject);
                break;
            }
        }

        _eventSystemRaycastHits.Clear();
    }

    public void ShowVirtualCursor()
    {
        _virtualMouse.gameObject.SetActive(true);
    }

    public void HideVirtualCursor()
    {
        _virtualMouse.gameObject.SetActive(false);
    }
}
