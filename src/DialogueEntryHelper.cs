using PixelCrushers.CustomEnum;
using PixelCrushers.DialogueSystem;
using Peldedex.Logs;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Grabs dialogue entries from the customer's dialogue database as the conversation begins, so that the conversation doesn't have to constantly look them up.
/// </summary>
public class DialogueEntryHelper : MonoBehaviour
{
    [SerializeField]
    private ClueLoader _clueLoader;
    [SerializeField]
    private DialogueStarter _dialogueStarter;

    private DialogueEntry _drunkEntry;
    private DialogueEntry _timeEntry;
    private DialogueEntry _serveEntry;
    private DialogueEntry _leaveEntry;
    private DialogueEntry _wrongClue;
    private DialogueEntry _drinkEntry;
    private DialogueEntry _presentCaseEntry;
    private DialogueEntry _reviewEntry;
    private DialogueEntry _hubEntry;
    private DialogueEntry _introMixingEntry;

    private List<DialogueEntry> _clueEntries = new List<DialogueEntry>();
    // The other node types the game jumps to (ReturnToAfterDrinkMixing, Wasted, Served,
    // StartConversationOnRetry).
    private Dictionary<ENodeType, DialogueEntry> _otherEntries = new Dictionary<ENodeType, DialogueEntry>();

    public delegate void EnteredEntryEvent(int nodeID);
    public static event EnteredEntryEvent OnEntryEntered;

    public delegate void HasOptionEvent(bool hasOption);
    public static event HasOptionEvent OnHasServeOption;
    public static event HasOptionEvent OnHasSubmitCaseOption;
    public static event HasOptionEvent OnHasLeaveOption;
    public static event HasOptionEvent OnHasGiveClueOption;
    public static event HasOptionEvent OnShowActions;
    public static event HasOptionEvent OnReadyEnd;

    private void Start()
    {
        DialogueStarter.OnConversationStarted += ConversationStarted;
        DialogueStarter.OnConversationEnded += ConversationEnded;
        ConversationController.OnNewConversationState += GetNewConversationState;
    }

    private void OnDestroy()
    {
        DialogueStarter.OnConversationStarted -= ConversationStarted;
        DialogueStarter.OnConversationEnded -= ConversationEnded;
        ConversationController.OnNewConversationState -= GetNewConversationState;
    }

    /// <summary>
    /// Entries are cached per conversation so lookups avoid scanning all nodes. Resetting first
    /// keeps types the new conversation lacks from pointing to old entries.
    /// </summary>
    private void ConversationStarted(Customer customer, Conversation conversation, bool fromDrinkMixing)
    {
        //  Make sure old info isn't carried over.
        ResetDialogueEntries();
        GetDialogueEntries(conversation);
    }

    private void ResetDialogueEntries()
    {
        _clueEntries.Clear();
        _otherEntries.Clear();

        _drunkEntry = null;
        _timeEntry = null;
        _serveEntry = null;
        _leaveEntry = null;
        _wrongClue = null;
        _drinkEntry = null;
        _presentCaseEntry = null;
        _reviewEntry = null;
        _hubEntry = null;
        _introMixingEntry = null;
    }

    /// <summary>
    /// If a node type appears more than once, the last entry found wins. PresentClue nodes with a
    /// clue name form the clue list; one without a name serves as the fallback for wrong clues.
    /// </summary>
    private void GetDialogueEntries(Conversation conversation)
    {
        foreach (DialogueEntry dialogueEntry in conversation.dialogueEntries)
        {
            switch (dialogueEntry.nodeType)
            {
                case ENodeType.DrunkCustomer:
                    _drunkEntry = dialogueEntry;
                    break;
                case ENodeType.CheckTime:
                    _timeEntry = dialogueEntry;
                    break;
                case ENodeType.ServeDrink:
                    _serveEntry = dialogueEntry;
                    break;
                case ENodeType.LeaveEarly:
                    _leaveEntry = dialogueEntry;
                    break;
                case ENodeType.PresentClue:
                    if (!string.IsNullOrEmpty(dialogueEntry.clueName))
                    {
                        _clueEntries.Add(dialogueEntry);
                    }
                    else
                    {
                        _wrongClue = dialogueEntry;
                    }
                    break;
                case ENodeType.MixDrink:
                    _drinkEntry = dialogueEntry;
                    break;
                case ENodeType.SubmitCase:
                    _presentCaseEntry = dialogueEntry;
                    break;
                case ENodeType.ReviewClues:
                    _reviewEntry = dialogueEntry;
                    break;
                case ENodeType.CalendarHub:
                    _hubEntry = dialogueEntry;
                    break;
                case ENodeType.IntroMixing:
                    _introMixingEntry = dialogueEntry;
                    break;
                default:
                    _otherEntries[dialogueEntry.nodeType] = dialogueEntry;
                    break;
            }
        }
    }

    /// <summary>
    /// Only the drunk and time entries are cleared when a conversation ends; the others stay until
    /// the next conversation starts.
    /// </summary>
    private void ConversationEnded(Customer customer, Conversation conversation, bool fromDrinkMixing)
    {
        _drunkEntry = null;
        _timeEntry = null;
    }

    /// <summary>
    /// Raised for each new conversation state. Serve and submit options need both the node flag and
    /// their Lua condition to be true; leave and give clue rely only on the flag.
    /// </summary>
    private void GetNewConversationState(ConversationState conversationState)
    {
        DialogueEntry entry = conversationState.subtitle.dialogueEntry;

        OnEntryEntered?.Invoke(entry.id);

        OnHasServeOption?.Invoke(entry.canServe && Lua.IsTrue(entry.ServeCondition));
        OnHasSubmitCaseOption?.Invoke(entry.canSubmitCase && Lua.IsTrue(entry.SubmitCaseCondition));
        OnHasLeaveOption?.Invoke(entry.canLeave);
        OnHasGiveClueOption?.Invoke(entry.canGiveClues);
    }

    /// <summary>
    /// Returns null for PresentClue and for types the current conversation lacks.
    /// </summary>
    public DialogueEntry GetDialogueEntryFromType(ENodeType nodeType)
    {
        switch (nodeType)
        {
            case ENodeType.DrunkCustomer:
                return _drunkEntry;
            case ENodeType.CheckTime:
                return _timeEntry;
            case ENodeType.ServeDrink:
                return _serveEntry;
            case ENodeType.LeaveEarly:
                return _leaveEntry;
            case ENodeType.PresentClue:
                this.PostWarning("Please use GetClueDialogueEntry for clues");
                break;
            case ENodeType.MixDrink:
                return _drinkEntry;
            case ENodeType.SubmitCase:
                return _presentCaseEntry;
            case ENodeType.ReviewClues:
                return _reviewEntry;
            case ENodeType.CalendarHub:
                return _hubEntry;
            case ENodeType.IntroMixing:
                return _introMixingEntry;
        }

        return _otherEntries.TryGetValue(nodeType, out DialogueEntry entry) ? entry : null;
    }

    /// <summary>
    /// Falls back to the wrong-clue entry when no clue entry matches, and returns null if the clue
    /// has no name.
    /// </summary>
    public DialogueEntry GetClueDialogueEntry(Clue clue)
    {
        string clueName = _clueLoader.GetClueName(clue);
        if (string.IsNullOrEmpty(clueName))
        {
            return null;
        }

        foreach (DialogueEntry dialogueEntry in _clueEntries)
        {
            if (dialogueEntry.clueName == clueName)
            {
                return dialogueEntry;
            }
        }

        return _wrongClue;
    }
}
