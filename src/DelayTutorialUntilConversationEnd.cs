/*
 * Postpones a tutorial section until the current dialogue conversation ends. On early entry, if a
 * conversation is running, it calls AbortStart and waits for DialogueStarter.OnConversationEnded,
 * then opens the linked sequence and destroys itself.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

[RequireComponent(typeof(TutorialSection))]
public class DelayTutorialUntilConversationEnd : MonoBehaviour
{
    [HideInInspector, SerializeField] private TutorialSection _linkedSection;

    private void Awake()
    {
        _linkedSection.OnSectionEarlyEntered += StartDelay;
    }
    
    
    private void StartDelay()
    {
        // With no active conversation the section starts normally, and this component stays
        // subscribed for later entries.
        if (!DialogueManager.isConversationActive)
        {
            return;
        }
        
        _linkedSection.AbortStart();
        DialogueStarter.OnConversationEnded += OpenAfterDelay;
    }

    /// <summary>
    /// The customer, conversation and inspect flag are ignored; the end of any conversation
    /// releases the section.
    /// </summary>
    private void OpenAfterDelay(Customer customer, Conversation conversation, bool hadInspect)
    {
        _linkedSection.LinkedSequence.Open();
        Destroy(this);
    }

    private void OnDestroy()
    {
        _linkedSection.OnSectionEarlyEntered -= StartDelay;
        DialogueStarter.OnConversationEnded -= OpenAfterDelay;
    }
}
