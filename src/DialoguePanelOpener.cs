/*
 * Shows or hides the current conversation's dialogue panel, either at once or after a delay that
 * runs as a coroutine on this component.
 */
using System.Collections;
using UnityEngine;
using PixelCrushers.DialogueSystem;

public class DialoguePanelOpener : MonoBehaviour
{
    public void EnableDialoguePanel(float delay = -1f)
    {
        ToggleDialoguePanel(true, delay);
    }



    public void DisableDialoguePanel(float delay = -1f)
    {
        ToggleDialoguePanel(false, delay);
    }



    public void ToggleDialoguePanel(bool enable, float delay = -1f)
    {
        // A zero or negative delay, including the -1 default, toggles at once. A delay of 0.5, for
        // example, waits half a second of scaled time first.
        if (delay <= 0)
        {
            ToggleDialoguePanelInstant(enable);
        }
        else
        {
            // The delay runs on this component, so disabling or destroying this object before it
            // elapses cancels the toggle.
            StartCoroutine(DelayedTogglePanel(enable, delay));
        }
    }



    private IEnumerator DelayedTogglePanel(bool enable, float delay)
    {
        yield return new WaitForSeconds(delay);
        
        ToggleDialoguePanelInstant(enable);
    }



    public void ToggleDialoguePanelInstant(bool enable)
    {
        // The check runs after any delay, so a conversation that ended in the meantime, or a
        // missing manager, is left untouched.
        if (DialogueManager.Instance != null && DialogueManager.Instance.isConversationActive)
        {
            DialogueManager.Instance.SetDialoguePanel(enable, false);
        }
    }
}
