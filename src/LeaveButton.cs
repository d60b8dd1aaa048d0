/*
 * Sends the dialogue to the Leave node on press. The dialogue helper's leave-option event drives
 * whether the button is interactable.
 */
using PixelCrushers;
using UnityEngine;

[RequireComponent(typeof(UIButton))]
public class LeaveButton : MonoBehaviour
{
    private UIButton _button;

    private void Awake()
    {
        DialogueEntryHelper.OnHasLeaveOption += EnableLeaveOption;
        _button = GetComponent<UIButton>();
        _button.OnPressed += GoToLeave;
        // Starts non-interactable until the helper reports a leave option.
        EnableLeaveOption(false);
    }

    private void OnDestroy()
    {
        DialogueEntryHelper.OnHasLeaveOption -= EnableLeaveOption;
        _button.OnPressed -= GoToLeave;
    }

    private void EnableLeaveOption(bool hasOption)
    {
        _button.Interactable = hasOption;
    }

    private void GoToLeave(UIButton button)
    {
        DialogueStarter.GoToNode(CustomEnum.ENodeType.Leave);
    }
}
