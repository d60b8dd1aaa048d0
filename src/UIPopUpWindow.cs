/*
 * Popup window that is filled in asynchronously. SetupPopUpWindow reparents the window, then a
 * coroutine on the CoroutineAssistant sets the title, message and position. It instantiates one
 * addressable button per callback, activates the window, announces the buttons through a static
 * delegate, selects the first button and rebuilds the layout. OnDestroy clears every button's
 * press handlers and releases the button instances through Addressables.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

using I2.Loc;
using UnityEngine.ResourceManagement.AsyncOperations;

public class UIPopUpWindow : UIWindow
{
    public delegate void OnPopUp(UIPopUpWindow popUpComponent);
    public delegate void OnPopUpButtons(List<UIPopUpButton> buttons);

    public static OnPopUp OnPopUpCreated;
    public static OnPopUpButtons OnPopUpButtonsCreated;

    [Header("Text")]
    [SerializeField] Localize _message;
    [SerializeField] Localize _title;

    [Header("Buttons")]
    [SerializeField] AssetReference _buttonPrefab;
    [SerializeField] RectTransform _buttonParent;
    [SerializeField] UnityEvent<GameObject> _onFirstButtonCreated;

    [SerializeField] RectTransform _layoutObject;

    RectTransform _rectTransform;

    /// <summary>
    /// Null until LinkButtons first runs. It is only ever appended to, so a second setup adds
    /// buttons after the existing ones.
    /// </summary>
    List<UIPopUpButton> _buttons;

    public List<UIPopUpButton> Buttons => _buttons;



    void OnDestroy()
    {
        foreach (var button in _buttons)
        {
            var buttonComponent = (Component)button;

            // Nulling OnPressed drops every linked handler, including the close link, before the
            // button is released.
            buttonComponent.GetComponent<UIButton>().OnPressed = null;
            Addressables.Release(buttonComponent.gameObject);
        }


        _buttons.Clear();
    }



    public void SetupPopUpWindow(Transform parent, LocalizedString title, string message , Vector2 position, bool localPosition, Dictionary<LocalizedString, UnityAction> buttonCallbacks)
    {
        // Passing false for worldPositionStays keeps the window's local transform values under the
        // new parent.
        if (parent != null)
            gameObject.transform.SetParent(parent, false);

        // The coroutine runs on the shared host instead of this component, which lets it start
        // even while this window is inactive. FillInformation activates the window later.
        CoroutineAssistant.AssistCoroutine(FillInformation(title, message, position, localPosition, buttonCallbacks));
    }

    IEnumerator FillInformation(LocalizedString title, string message, Vector2 position, bool localPosition, Dictionary<LocalizedString, UnityAction> buttonCallbacks)
    {
        SetTitle(title);
        SetMessage(message);
        
        if (localPosition)
            PositionLocal(position);
        else
            PositionWorld(position);

        // Buttons are created one after another, each awaited, so the window only becomes active
        // once every button exists.
        yield return LinkButtons(buttonCallbacks);

        gameObject.SetActive(true);

        OnPopUpButtonsCreated?.Invoke(_buttons);

        // The EventSystem selection goes to the first button. With an empty callback dictionary,
        // nothing is selected.
        if (_buttons.Count > 0)
        {
            EventSystem.current.SetSelectedGameObject(_buttons[0].gameObject);
            _onFirstButtonCreated?.Invoke(_buttons[0].gameObject);
        }

        if (_layoutObject != null)
        {
            // The layout is rebuilt last so it accounts for all the new buttons and text in the
            // same frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_layoutObject);
        }
    }



    public void SetMessage(string message)
    {
        if (_message != null)
        {
            // Writes the raw string straight into the TMP_Text, bypassing localization, whereas
            // SetTitle sets a localization term.
            _message.GetComponent<TMP_Text>().text = message;
        }
    }

    public void SetTitle(LocalizedString title)
    {
        if (_title != null)
        {
            _title.SetTerm(title.mTerm);
        }
    }

    /// <summary>
    /// Sets the world position. PositionLocal below sets anchoredPosition, which is measured from
    /// the anchors. Both methods cache the RectTransform on first use.
    /// </summary>
    public void PositionWorld(Vector2 position)
    {
        if (_rectTransform == null)
            _rectTransform = GetComponent<RectTransform>();

        _rectTransform.position = position;
    }

    public void PositionLocal(Vector2 position)
    {
        if (_rectTransform == null)
            _rectTransform = GetComponent<RectTransform>();

        _rectTransform.anchoredPosition = position;
    }



    IEnumerator LinkButtons(Dictionary<LocalizedString, UnityAction> buttonCallbacks)
    {
        if (_buttons is null)
            _buttons = new List<UIPopUpButton>();

        foreach (var buttonInfo in buttonCallbacks)
        {
            // Passing trackHandle true makes Addressables record which handle produced this
            // instance, so the instance can later be released from its GameObject alone.
            var buttonInstantiationOp = Addressables.InstantiateAsync(_buttonPrefab.RuntimeKey, _buttonParent, instantiateInWorldSpace: false, trackHandle: true);
            yield return buttonInstantiationOp;

            UIPopUpButton button = buttonInstantiationOp.Result.GetComponent<UIPopUpButton>();

            button.SetText(buttonInfo.Key);

            // Close window callback
            button.LinkCallback(UIWindow.Back);

            // Custom delegate callback
            if (!(buttonInfo.Value is null))
                button.LinkCallback(buttonInfo.Value);

            _buttons.Add(button);
        }
    }
}
