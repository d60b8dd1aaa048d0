/*
 * Popup button that attaches parameterless callbacks to its press event and sets its label from a
 * localization term.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

using I2.Loc;

public class UIPopUpButton : UIButton
{
    [SerializeField] Localize _buttonText;

    public void LinkCallback(UnityAction callback)
    {
        // Each call adds another handler that ignores the pressed button. Handlers run in the
        // order they were linked.
        OnPressed += (UIButton button) => callback();
    }

    public void SetText(LocalizedString text)
    {
        _buttonText.SetTerm(text.mTerm);
    }
}
