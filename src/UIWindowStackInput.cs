/*
 * Keeps gamepad focus inside the window stack on this object. A newly opened window gets its first
 * element selected through UIWindowInput. So does the window left on top after a close, and the
 * top window when input switches to a gamepad with nothing selected.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(UIWindowStack))]
public class UIWindowStackInput : MonoBehaviour
{
    private UIWindowStack _stack = null;

    private void Awake()
    {
        _stack = GetComponent<UIWindowStack>();
        _stack.OnWindowOpened += SelectFirst;
        _stack.OnWindowClosed += SelectFirstOnPreviousWindow;
    }

    private void Start()
    {
        InputDeviceManager.Instance.OnInputDeviceChange += SetFirstSelected;
    }

    private void OnDestroy()
    {
        InputDeviceManager.Instance.OnInputDeviceChange -= SetFirstSelected;
        _stack.OnWindowOpened -= SelectFirst;
        _stack.OnWindowClosed -= SelectFirstOnPreviousWindow;
    }

    private void SelectFirst(UIWindow window)
    {
        // Windows without UIWindowInput are skipped.
        UIWindowInput inputWindow = window.GetComponent<UIWindowInput>();
        if (inputWindow != null)
        {
            inputWindow.SelectFirstElement();
        }
    }

    private void SelectFirstOnPreviousWindow(UIWindow window)
    {
        // An emptied stack has no window to focus.
        if (_stack.TopWindow == null)
        {
            return;
        }

        UIWindowInput inputWindow = _stack.TopWindow.GetComponent<UIWindowInput>();
        if (inputWindow != null)
        {
            inputWindow.SelectFirstElement();
        }
    }
    private void SetFirstSelected(EDeviceType previous, EDeviceType newDevice)
    {
        if (_stack.TopWindow == null)
        {
            return;
        }

        UIWindowInput inputWindow = _stack.TopWindow.GetComponent<UIWindowInput>();

        // Only fills empty focus, so switching to a gamepad does not move an existing selection.
        if (inputWindow != null && newDevice == EDeviceType.Gamepad && EventSystem.current.currentSelectedGameObject == null)
        {
            inputWindow.SelectFirstElement();
        }
    }
}
