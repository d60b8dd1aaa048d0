/*
 * Turns the open button into a toggle. The first press opens the window and subscribes to the main
 * window stack, and a later press goes back only if that window is on top. The window is tracked
 * through the stack's open event, and the open flag is cleared on that window's close event.
 * Presses are ignored while the stack has an operation.
 */
using UnityEngine;

public class UIWindowOpenCloseButton : UIWindowOpenButton
{
    private bool _windowIsOpen;
    protected UIWindow _window;
    private UIWindowStack _mainWindowStack;

    protected override void Awake()
    {
        base.Awake();
        // The stack may not exist yet at Awake; TryGetMainWindowStack looks it up again when
        // needed.
        _mainWindowStack = UICanvas.GetCanvasWindowStack(ECanvasType.Main);
    }

    protected override void OpenWindow(UIButton button)
    {
        if (!_windowIsOpen && TryGetMainWindowStack() && !_mainWindowStack.HasOperation())
        {
            _windowIsOpen = true;
            if(TryGetMainWindowStack())
            {
                // WindowOpened unsubscribes on the first open event, while WindowClosed stays
                // subscribed until this button's window closes.
                _mainWindowStack.OnWindowOpened += WindowOpened;
                _mainWindowStack.OnWindowClosed += WindowClosed;
            }
           
            base.OpenWindow(button);
        }
        else if(TryGetMainWindowStack() && !_mainWindowStack.HasOperation() && 
            _mainWindowStack.TopWindow == _window && _mainWindowStack.TryBackIfTopWindow(_window))
        {
            _windowIsOpen = false;
        }
    }

    protected virtual void WindowOpened(UIWindow openedWindow)
    {
        // The first window opened after the press is taken as this button's window.
        _window = openedWindow;
        if (TryGetMainWindowStack())
        {
            _mainWindowStack.OnWindowOpened -= WindowOpened;
        }
    }

    void WindowClosed(UIWindow closedWindow)
    {
        // Closes of other windows are ignored, so the flag stays set until this window goes.
        if(_window == closedWindow)
        {
            _windowIsOpen = false;
            if (TryGetMainWindowStack())
            {
                _mainWindowStack.OnWindowClosed -= WindowClosed;
            }
        }
    }

    bool TryGetMainWindowStack()
    {
        // A cached stack is reused, and a null lookup is retried on the next call.
        if(_mainWindowStack != null)
        {
            return true;
        }

        _mainWindowStack = UICanvas.GetCanvasWindowStack(ECanvasType.Main);
        if(_mainWindowStack == null)
        {
            return false;
        }

        return true;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Handlers still subscribed are removed here, for example when the window is open as this
        // object is destroyed.
        if(_mainWindowStack != null)
        {
            _mainWindowStack.OnWindowOpened -= WindowOpened;
            _mainWindowStack.OnWindowClosed -= WindowClosed;
        }
    }
}
