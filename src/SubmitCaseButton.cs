/*
 * Sends the dialogue to the SubmitCase node on press. Unlike the other option buttons, it hides
 * its whole object rather than only disabling it when no submit option is reported.
 */
using PixelCrushers;
using UnityEngine;

[RequireComponent(typeof(UIButton))]
public class SubmitCaseButton : MonoBehaviour
{
    private UIButton _button;

    private void Awake()
    {
        DialogueEntryHelper.OnHasSubmitCaseOption += EnableSubmitCaseOption;
        _button = GetComponent<UIButton>();
        _button.OnPressed += GoToSubmitCase;
        EnableSubmitCaseOption(false);
    }

    private void OnDestroy()
    {
        DialogueEntryHelper.OnHasSubmitCaseOption -= EnableSubmitCaseOption;
        _button.OnPressed -= GoToSubmitCase;
    }

    private void EnableSubmitCaseOption(bool hasOption)
    {
        // Deactivating the object leaves the subscription made in Awake in place, so a later true
        // report turns it back on.
        gameObject.SetActive(hasOption);
        _button.Interactable = hasOption;
    }

    private void GoToSubmitCase(UIButton button)
    {
        DialogueStarter.GoToNode(CustomEnum.ENodeType.SubmitCase);
    }
}
