/*
 * Makes the button interactable only while the dialogue helper reports a give-clue option,
 * starting disabled until the first report.
 */
using UnityEngine;

[RequireComponent(typeof(UIButton))]
public class OpenCluesButton : MonoBehaviour
{
    private UIButton _button;

    private void Awake()
    {
        DialogueEntryHelper.OnHasGiveClueOption += EnableGiveClueOption;
        _button = GetComponent<UIButton>();
        EnableGiveClueOption(false);
    }

    private void OnDestroy()
    {
        DialogueEntryHelper.OnHasGiveClueOption -= EnableGiveClueOption;
    }

    private void EnableGiveClueOption(bool hasOption)
    {
        _button.Interactable = hasOption;
    }
}
