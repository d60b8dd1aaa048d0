/*
 * Manages gamepad focus and shortcut ownership for one window on the main canvas stack. It
 * alternates between two subscriptions. While this window is visible and another window opens, it
 * disables its listed button triggers and switches to watching for closes. When a close leaves
 * this window on top, it re-enables them and goes back to watching for opens.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(UIWindow))]
public class UIWindowInput : MonoBehaviour
{
    [SerializeField] private GameObject _firstSelectedInWindow = null;
    [SerializeField] private UIButtonInputTrigger[] _inputTriggersToDisableWhenNotTopWindow = null;

    private UIWindow _window = null;
    private UIWindowStack _stack = null;

    private void Start()
    {
        _window = GetComponent<UIWindow>();
        _stack = UICanvas.GetCanvasWindowStack(ECanvasType.Main);
        _stack.OnWindowOpened += DisableInputTriggers;
    }

    public void SelectFirstElement()
    {
        // Focus is given only when a gamepad is the active device and an element has been set.
        if (_firstSelectedInWindow != null && InputDeviceManager.ActiveDeviceType == EDeviceType.Gamepad)
        {
            EventSystem.current.SetSelectedGameObject(_firstSelectedInWindow);
        }
    }

    public void DisableInputTriggers(UIWindow newWindow)
    {
        // Skipped when the opened window is this one or this window is hidden, so only a window
        // covered by another loses its shortcuts.
        if (_window != newWindow && !_window.IsHidden && _inputTriggersToDisableWhenNotTopWindow != null)
        {
            foreach (UIButtonInputTrigger trigger in _inputTriggersToDisableWhenNotTopWindow)
            {
                trigger.Disable();
            }

            _stack.OnWindowOpened -= DisableInputTriggers;
            _stack.OnWindowClosed += CheckIfTopWindowAndEnableInput;
        }
    }

    public void CheckIfTopWindowAndEnableInput(UIWindow window)
    {
        if (_window == _stack.TopWindow)
        {
            foreach (UIButtonInputTrigger trigger in _inputTriggersToDisableWhenNotTopWindow)
            {
                trigger.Enable();
            }

            _stack.OnWindowClosed -= CheckIfTopWindowAndEnableInput;
            _stack.OnWindowOpened += DisableInputTriggers;
        }
    }

    public void SetFirstSelectedElement(GameObject firstSelectedElement)
    {
        // Only fills an empty slot; a serialized or earlier value takes precedence.
        if (_firstSelectedInWindow == null)
        {
            _firstSelectedInWindow = firstSelectedElement;
        }
    }

    private void OnDestroy()
    {
        _stack.OnWindowClosed -= CheckIfTopWindowAndEnableInput;
        _stack.OnWindowOpened -= DisableInputTriggers;
    }
}
