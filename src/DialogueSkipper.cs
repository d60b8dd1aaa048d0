using UnityEngine;
using UnityEngine.InputSystem;
using PixelCrushers.DialogueSystem;

public class DialogueSkipper : MonoBehaviour
{
    [SerializeField]
    private InputActionReference _inputAction;
    [SerializeField]
    private AbstractTypewriterEffect _typewriterEffect;
    [SerializeField]
    private AbstractDialogueUI _dialogueUI;

    #region Enable/Cleaning
    private void Awake()
    {
        // Bound in Awake for the object's whole lifetime; disabling the component does not stop
        // skipping.
        _inputAction.action.performed += SkipDialogue;
        _inputAction.action.Enable();
    }
    private void OnDestroy()
    {
        _inputAction.action.performed -= SkipDialogue;
    }
    #endregion

    #region Skipping
    /// <summary>
    /// Skip dialogue forward when the action is triggered
    /// </summary>
    private void SkipDialogue(InputAction.CallbackContext context)
    {
        // If we're in the middle of a conversation, then continue to each line
        if (DialogueManager.Instance != null && DialogueManager.isConversationActive)
        {
            // The first press completes the typing and the second press continues, so a single
            // press never skips an unread line.
            if (_typewriterEffect.isPlaying)
            {
                _typewriterEffect.Stop(); // Finish typing out the text before continuing
            }
            else
            {
                _dialogueUI.OnContinue();
            }
        }
    }
    #endregion
}
