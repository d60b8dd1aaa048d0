/*
 * Serializable settings for one pop-up window, with the steps that open it and wire its buttons.
 * Create stores the actions and placement, listens on the main canvas window stack and opens the
 * window asset. When a pop-up opens, PopUpCreated sets it up and switches to listening for its
 * close, and PopUpClosed then runs the close action. ReplaceTag fills <tag> placeholders in the
 * message, and the result is used until ResetTagCleanMessage clears it.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;

[Serializable]
public class PopUpData
{
    [SerializeField] private AssetReferenceT<GameObject> _windowAssetRef = null;
    [SerializeField] private UnityEvent _openPopUp = null;

    [SerializeField] private LocalizedString _title = null;
    [SerializeField] private LocalizedString _message = null;
    [SerializeField] private List<LocalizedString> _buttonsString = new List<LocalizedString>();

    /// <summary>
    /// Empty means no replacement has been made, so the localized message is used as is.
    /// </summary>
    private string _tagCleanMessage = string.Empty;

    private UnityAction _closeAction;
    private List<UnityAction> _buttonActions = new List<UnityAction>();
    private Transform _parent = null;
    private Vector2 _position = Vector2.zero;
    private bool _localPosition = false;

    private UIWindowStack _currentWindowStack = null;
    private UIPopUpWindow _currentWindow = null;

    public UIPopUpWindow CurrentPopUpWindow => _currentWindow;

    public void Create(List<UnityAction> buttonActions, UnityAction closeAction = null, Transform parent = null, Vector2 position = default, bool localPosition = true)
    {
        // The list is copied, so later changes to the caller's list do not affect the buttons.
        _buttonActions = new List<UnityAction>(buttonActions);
        _closeAction = closeAction;
        _parent = parent;
        _position = position;
        _localPosition = localPosition;

        if (_currentWindowStack == null)
        {
            _currentWindowStack = UICanvas.GetCanvasWindowStack(ECanvasType.Main);
        }

        _currentWindowStack.OnWindowOpened += PopUpCreated;

        UIWindow.Open(_windowAssetRef);
    }

    void PopUpCreated(UIWindow popUpComponent)
    {
        // A window that is not a pop-up returns before the unsubscribe, so this keeps waiting for
        // the next opened window.
        if (!(popUpComponent is UIPopUpWindow))
        {
            Peldedex.Logs.Log.PostWarning("Was waiting for pop up opened but received a normal window instead");
            return;
        }

        _currentWindow = popUpComponent as UIPopUpWindow;

        _openPopUp?.Invoke();

        _currentWindowStack.OnWindowOpened -= PopUpCreated;
        _currentWindowStack.OnWindowClosed += PopUpClosed;

        if (_buttonsString.Count != _buttonActions.Count)
        {
            Peldedex.Logs.Log.PostWarning("The amount of actions given isn't the same as localized string, something might go wrong");
        }

        Dictionary<LocalizedString, UnityAction> actionsFinal = new Dictionary<LocalizedString, UnityAction>();

        // Button i gets action i. The loop runs over the strings, so there must be at least as
        // many actions as strings, and any extra actions are dropped.
        for (int i = 0, j = _buttonsString.Count; i < j; i++)
        {
            actionsFinal.Add(_buttonsString[i], _buttonActions[i]);
        }

        _currentWindow.SetupPopUpWindow(_parent, _title, string.IsNullOrEmpty(_tagCleanMessage) ? _message.ToString() : _tagCleanMessage, _position, _localPosition, actionsFinal);
    }

    void PopUpClosed(UIWindow window)
    {
        // Closes of other windows on the stack are ignored, and the listener stays subscribed.
        if (_currentWindow != window)
        {
            return;
        }

        _currentWindowStack.OnWindowClosed -= PopUpClosed;

        _closeAction?.Invoke();
    }

    public void ResetTagCleanMessage()
    {
        _tagCleanMessage = string.Empty;
    }

    public void ReplaceTag(string tag, LocalizedString replacement)
    {
        if (string.IsNullOrEmpty(_tagCleanMessage))
        {
            _tagCleanMessage = _message.ToString();
        }

        // Example: the message "Delete <slot>?" with tag "slot" and replacement "Save 2" becomes
        // "Delete Save 2?". Later calls work on the already-replaced text.
        _tagCleanMessage = _tagCleanMessage.Replace("<" + tag + ">", replacement.ToString());
    }
}
