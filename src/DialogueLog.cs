using System.Collections;
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

/// <summary>
/// Controls a log of dialogue in the scene
/// </summary>
public class DialogueLog : MonoBehaviour
{


    //--------------------
    //  VARIABLES
    //--------------------
    #region Private Variables
    [SerializeField]
    private AssetReferenceT<GameObject> _dialogueLogEntry;
    [SerializeField]
    private Transform _dialogueLog;
    [SerializeField]
    private ScrollRect _dialogueLogScroll;
    [SerializeField]
    private float _scrollUpDuration = 1;
    [SerializeField]
    private bool _showLogImmediately = true;
    [SerializeField]
    private CustomerLoader _customerLoader;
    [SerializeField]
    private bool _fadeEntryBeforeMove;

    /// <summary>
    /// Tracks every spawned entry so CleanLog can release it through Addressables; an entry is
    /// added only once instantiation finishes.
    /// </summary>
    private List<DialogueLogEntry> _dialogueLogEntries = new List<DialogueLogEntry>();
    /// <summary>
    /// Entries waiting to be shown in order; the head stays queued until its log entry finishes
    /// creating, so new arrivals never jump ahead.
    /// </summary>
    private Queue<DialogueEntry> _queuedEntries = new Queue<DialogueEntry>();
    /// <summary>
    /// Only used when the log trails one line behind: holds the line currently on screen until the
    /// next one arrives.
    /// </summary>
    private DialogueEntry _currentDialogueEntry;
    private Coroutine _queueClearingRoutine;
    private Coroutine _createCoroutine;
    private AsyncOperationHandle<GameObject> _pendingEntryHandle;
    /// <summary>
    /// Cached when a conversation starts, so every entry in that conversation uses the same
    /// colouring and naming mode.
    /// </summary>
    private bool _isMultiEaves;
    #endregion


    //--------------------
    //  METHODS
    //--------------------
    #region Unity Callbacks
    /// <summary>
    /// Initialize variables and connect to events
    /// </summary>
    private void Awake()
    {
        // Subscribed in Awake rather than OnEnable, so the log keeps listening while the object is
        // disabled.
        DialogueStarter.OnConversationStarted += ConversationStarted;
        DialogueStarter.OnConversationEnded += ConversationEnded;
        ConversationController.OnNewConversationState += NewDialogueEntryEntered;
        VerifyCustomerLoader();
    }

    /// <summary>
    /// Disconnect from events and clean the log
    /// </summary>
    private void OnDestroy()
    {
        CleanLog();
        // The start and end events are only unsubscribed while the dialogue manager still exists;
        // the conversation-state event is always unsubscribed.
        if (DialogueManager.Instance != null)
        {
            DialogueStarter.OnConversationStarted -= ConversationStarted;
            DialogueStarter.OnConversationEnded -= ConversationEnded;
        }
        ConversationController.OnNewConversationState -= NewDialogueEntryEntered;
    }
    #endregion

    #region Listeners
    /// <summary>
    /// Reports important data about a dialogue interaction's beginning
    /// </summary>
    private void ConversationStarted(Customer customer, Conversation conversation, bool fromDrinkMixing)
    {
        // Each conversation starts with an empty log and cancels any entries still being spawned
        // from the previous one.
        CleanLog();
        _isMultiEaves = customer.IsMultiConvo || customer.IsEavesConvo;
    }

    /// <summary>
    /// Cleans and finalizes data of a dialogue interaction's completions
    /// </summary>
    private void ConversationEnded(Customer customer, Conversation conversation, bool fromDrinkMixing)
    {
        // Cleared before cleaning so a later state change does not log the last line of the
        // finished conversation.
        _currentDialogueEntry = null;
        CleanLog();
    }

    /// <summary>
    /// Whenever new dialogue texts appear, we can log the entry
    /// </summary>
    private void NewDialogueEntryEntered(ConversationState conversationState)
    {
        if (_showLogImmediately)
        {
            // Lines with empty text, such as pure script or routing nodes, are not logged.
            if (conversationState != null && !string.IsNullOrEmpty(conversationState.subtitle.dialogueEntry.DialogueText))
            {
                EnqueueNewDialogueEntry(conversationState.subtitle.dialogueEntry);
            }
        }
        else
        {
            // Add the previous dialogue entry to the log
            if (_currentDialogueEntry != null && !string.IsNullOrEmpty(_currentDialogueEntry.DialogueText))
            {
                // The line being replaced is logged once the next state arrives, in queue order.
                EnqueueNewDialogueEntry(_currentDialogueEntry);
            }

            // We're saving it so that we can grab the previously-rendered dialogue data from conversation state
            if (conversationState != null)
            {
                _currentDialogueEntry = conversationState.subtitle.dialogueEntry;
            }
        }
    }
    #endregion

    /// <summary>
    /// Starts a coroutine to spawn log entries in a specified order
    /// </summary>
    private void EnqueueNewDialogueEntry(DialogueEntry entry)
    {
        _queuedEntries.Enqueue(entry);
        // Only one draining routine runs at a time; later entries just join the queue.
        if (_queueClearingRoutine == null)
        {
            _queueClearingRoutine = CoroutineAssistant.AssistCoroutine(SequentiallySpawnQueuedEntries());
        }
    }

    /// <summary>
    /// Spawns the queued log entries one after another
    /// </summary>
    private IEnumerator SequentiallySpawnQueuedEntries()
    {
        while (_queuedEntries.Count > 0)
        {
            // Peek, not Dequeue, so the queue still reads as non-empty while this entry is being
            // created.
            _createCoroutine = CoroutineAssistant.AssistCoroutine(CreateLogEntry(_queuedEntries.Peek()));
            yield return _createCoroutine;
            _createCoroutine = null;
            _queuedEntries.Dequeue();
        }
        // Cleared last so the next enqueue knows it must start a new draining routine.
        _queueClearingRoutine = null;
    }

    /// <summary>
    /// Creates a new dialogue log entry and formats it within the log
    /// </summary>
    private IEnumerator CreateLogEntry(DialogueEntry term)
    {
        // Instantiate the entry
        AsyncOperationHandle<GameObject> asyncDialogueEntryHandle = Addressables.InstantiateAsync(_dialogueLogEntry.RuntimeKey, _dialogueLog, instantiateInWorldSpace: false, trackHandle: true);
        _pendingEntryHandle = asyncDialogueEntryHandle;
        // trackHandle lets the instance be freed later with Addressables.Release on its
        // GameObject.
        yield return asyncDialogueEntryHandle;
        _pendingEntryHandle = default;

        // Setup the entry
        var dialogueLogEntry = asyncDialogueEntryHandle.Result.GetComponent<DialogueLogEntry>();
        _dialogueLogEntries.Add(dialogueLogEntry);
        // Looked up again here because the loader may not have existed when Awake ran.
        VerifyCustomerLoader();
        dialogueLogEntry.SetupDialogueLogEntry(term, _customerLoader, _isMultiEaves);

        // New dialogue entries should always be at the bottom of the scrollbar
        _dialogueLogScroll.verticalNormalizedPosition = 0f;

        // Get the entry's height
        float offset = ((RectTransform)dialogueLogEntry.transform).sizeDelta.y;
        yield return dialogueLogEntry.WaitUntilMessageFilled();

        // Setup the new position
        _dialogueLogScroll.movementType = ScrollRect.MovementType.Unrestricted;
        var dialogueLogLocalPos = _dialogueLog.transform.localPosition;
        // For example, an entry 40 tall before filling and 100 tall after moves the log up by 60.
        var entryDeltaSizeY = ((RectTransform)dialogueLogEntry.transform).sizeDelta.y - offset;
        var elapsedTime = 0f;

        // Chooses whether the text fades in during the scroll or after it.
        if (_fadeEntryBeforeMove)
        {
            dialogueLogEntry.DoFadeIn();
        }

        // Smoothly move the log up to make room for the new entry at the bottom
        while (elapsedTime < _scrollUpDuration)
        {
            elapsedTime += Time.deltaTime;
            // The Lerp clamps at the end, so the last frame lands exactly on the full offset even
            // if elapsedTime overshoots.
            _dialogueLog.transform.localPosition = new Vector3(dialogueLogLocalPos.x, dialogueLogLocalPos.y + Mathf.Lerp(0, entryDeltaSizeY, elapsedTime / _scrollUpDuration));
            yield return null;
        }

        // Clamping is turned back on only after the move, so the content is not snapped back
        // partway.
        _dialogueLogScroll.movementType = ScrollRect.MovementType.Clamped;

        // Start the fade in
        if (!_fadeEntryBeforeMove)
        {
            dialogueLogEntry.DoFadeIn();
        }

        // Force the layout to refresh, otherwise it will sometimes stay stuck on the previous render
        LayoutRebuilder.MarkLayoutForRebuild(_dialogueLog as RectTransform);
    }

    /// <summary>
    /// Checks if we have a customer loader and fetches, if we don't
    /// </summary>
    private void VerifyCustomerLoader()
    {
        if (_customerLoader == null)
        {
            _customerLoader = FindObjectOfType<CustomerLoader>();
        }
    }

    /// <summary>
    /// Destroys all logged dialogue and resets the dialogue log
    /// </summary>
    private void CleanLog()
    {
        foreach (var entry in _dialogueLogEntries)
        {
            Addressables.Release(entry.gameObject);
        }
        _dialogueLogEntries.Clear();

        // Stopping the routine leaves unshown entries in the queue, so they are cleared with it.
        if (_queueClearingRoutine != null)
        {
            CoroutineAssistant.StopAssistedCoroutine(_queueClearingRoutine);
            _queueClearingRoutine = null;
            _queuedEntries.Clear();
        }
        // Stopped separately because a running creation can outlive its draining routine.
        if (_createCoroutine != null)
        {
            CoroutineAssistant.StopAssistedCoroutine(_createCoroutine);
            _createCoroutine = null;
            if (_pendingEntryHandle.IsValid())
            {
                _pendingEntryHandle.Completed += h => Addressables.Release(h);
                _pendingEntryHandle = default;
            }
            _dialogueLogScroll.movementType = ScrollRect.MovementType.Clamped;
        }
    }
}
