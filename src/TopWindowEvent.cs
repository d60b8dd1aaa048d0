/*
 * Raises a serialized UnityEvent whenever a window closes on the Main canvas stack and this
 * object's window is left as that stack's top window.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(UIWindow))]
public class TopWindowEvent: MonoBehaviour
{
    #region Unity Lifetime
    
    [SerializeField] private UnityEvent _onTopWindow;
    
    private UIWindow _window;
    private UIWindowStack _stack;
    
    private void Start()
    {
        _window = GetComponent<UIWindow>();
        _stack = UICanvas.GetCanvasWindowStack(ECanvasType.Main);

        _stack.OnWindowClosed += ThrowTopWindowEvent;
    }

    private void OnDestroy()
    {
        _stack.OnWindowClosed -= ThrowTopWindowEvent;
    }

    #endregion
    private void ThrowTopWindowEvent(UIWindow window)
    {
        // The closed window is ignored; only whether this window is now on top decides, so closing
        // any window stacked above it fires the event.
        if (_window != _stack.TopWindow)
            return;

        _onTopWindow?.Invoke();
    }
}
