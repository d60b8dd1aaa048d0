/*
 * Postpones a tutorial section until a specific dialogue entry runs. On early entry it calls
 * AbortStart and starts a coroutine that waits for an active conversation plus one more frame. It
 * then asks the DialogueEntryHelper for the entry matching the configured node type and listens to
 * that entry's onExecute. When that entry executes, or when no such entry exists, the linked
 * sequence opens and the component destroys itself.
 */
using System.Collections;
using PixelCrushers.CustomEnum;
using PixelCrushers.DialogueSystem;
using Peldedex.Logs;
using UnityEngine;

[RequireComponent(typeof(TutorialSection))]
public class DelayUntilDialogueEntryVisited : MonoBehaviour
{
    [HideInInspector, SerializeField] private TutorialSection _linkedSection;
    [SerializeField] private DialogueEntryHelper _entryHelper;
    [SerializeField] private ENodeType _typeToWaitFor = ENodeType.ValueToAssignEnumWithPopUpInEditor;

    /// <summary>
    /// Kept so OnDestroy can remove the listener from the same entry it was added to.
    /// </summary>
    private DialogueEntry _subscribedEntry;
    
    private void Awake()
    {
        _linkedSection.OnSectionEarlyEntered += StartDelay;
    }

    private void StartDelay()
    {
        _linkedSection.AbortStart();
        // Started on this component, so destroying the component also stops the pending wait.
        StartCoroutine(SubscribeOnceDialogueStarted());     // We need to wait until the conversation has actually started loading...
    }

    private IEnumerator SubscribeOnceDialogueStarted()
    {
        yield return new WaitUntil(() => DialogueManager.IsConversationActive);
        yield return null;      // Just to make sure...

        _subscribedEntry = _entryHelper.GetDialogueEntryFromType(_typeToWaitFor);
        // A missing entry opens the sequence at once, because no listener could ever fire.
        if (_subscribedEntry == null)
        {
            this.PostWarning("Attempted to subscribe to dialogue entry of type {0} but it didn't exist in the current conversation!", _typeToWaitFor);
            OpenAfterDelay();
            yield break;
        }
        
        _subscribedEntry.onExecute.AddListener(OpenAfterDelay);
    }
    
    private void OpenAfterDelay()
    {
        _linkedSection.LinkedSequence.Open();
        Destroy(this);
    }

    private void OnDestroy()
    {
        _linkedSection.OnSectionEarlyEntered -= StartDelay;

        if (_subscribedEntry != null)
        {
            _subscribedEntry.onExecute.RemoveListener(OpenAfterDelay);
        }
    }
}
