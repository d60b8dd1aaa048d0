/*
 * Tracks how many dialogue actions the current customer has left. Each conversation start records
 * the customer and restores the count: a normal start uses the customer's stored count or the
 * default, while one coming from drink mixing takes the count saved in DialogueActionSaver. Every
 * change through CurrentActions saves the value, writes it to the customer and raises
 * OnActionUpdated.
 */
using PixelCrushers.DialogueSystem;
using Peldedex.Logs;
using UnityEngine;

public class DialogueAction : MonoBehaviour
{
    public delegate void ActionUpdatedEvent( int newActions );
    public static event ActionUpdatedEvent OnActionUpdated;

    [SerializeField]
    private DialogueStarter _dialogueStarter;
    [SerializeField]
    private DialogueActionSaver _dialogueActionSaver = default;
    [SerializeField]
    private int _amountOfActions = 3;
    [SerializeField]
    private int _ruinedDrinkActions = 1;
    
    private int _currentActions;
    private Customer _currentCustomer;

    public int CurrentActions
    {
        get => _currentActions;
        // Requires _currentCustomer, which is only assigned in ResetActions when a conversation
        // starts.
        private set
        {
            _currentActions = value;

            _dialogueActionSaver.UpdateSavedActionCount(_currentActions);

            _currentCustomer.ActionCount = _currentActions;
            OnActionUpdated?.Invoke(_currentActions);
        }
    }

    private void Awake()
    {
        DialogueStarter.OnConversationStarted += ResetActions;
    }

    private void OnDestroy()
    {
        DialogueStarter.OnConversationStarted -= ResetActions;
    }

    private void SetDefaultActions()
    {
        // int.MinValue on the customer means no stored count, so the default applies; otherwise
        // both branches give the customer's value, e.g. stored 2 gives 2 and stored 3 with a
        // default of 3 gives 3.
        if (_currentCustomer.ActionCount == int.MinValue)
        {
            CurrentActions = _amountOfActions;
            return;
        }

        if (_currentCustomer.ActionCount != _amountOfActions)
        {
            CurrentActions = _currentCustomer.ActionCount;
        }
        else
        {
            CurrentActions = _amountOfActions;
        }
    }

    public DialogueActionSaver GetDialogueActionSaver()
    {
        return _dialogueActionSaver;
    }

    public void AddActions(int extraActions)
    {
        CurrentActions += extraActions;
    }

    public void SetActionRuinedDrink()
    {
        CurrentActions = _ruinedDrinkActions;
    }

    public void CostAction()
    {
        // The active entry's id and the conversation title together form the key for the
        // visited-node check.
        var dialogueEntry = DialogueManager.conversationController.currentState.subtitle.dialogueEntry;
        var conversationTitle = DialogueManager.conversationModel.conversationTitle;
        var nodeID = dialogueEntry.id;

        //If the save contains the current id then it's repeatable!
        if (!_dialogueActionSaver.HasVisitedNode(conversationTitle, nodeID, true))
        {
            // The node is recorded before charging, so a later visit to the same node in the same
            // conversation costs nothing.
            _dialogueActionSaver.AddVisitedNode(conversationTitle, nodeID, true);
            CurrentActions--;
        }
    }

    public void CostActionRepeatable()
    {
        // Charges on every call with no visited check; nothing here clamps the value at zero.
        CurrentActions--;
    }

    private void ResetActions(Customer customer, Conversation conversation, bool fromDrinkMixing)
    {
        _currentCustomer = customer;

        if (fromDrinkMixing == false)
        {
            SetDefaultActions();
        }
        else
        {
            // Writes the field directly instead of the setter, so nothing is saved, pushed to the
            // customer or broadcast.
            _currentActions = _dialogueActionSaver.SaveActionCount;
        }
    }
}
