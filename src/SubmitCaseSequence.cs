using DG.Tweening;
using PixelCrushers;
using PixelCrushers.CustomEnum;
using PixelCrushers.DialogueSystem;
using System.Collections;
using UnityEngine;

/// <summary>
/// Script that handles the 'new case' sequence
/// </summary>
public class SubmitCaseSequence : MonoBehaviour
{
    /// <summary>
    /// Stays null until the detective is found among loaded customers or loaded here, and the null
    /// check below picks between the two start paths.
    /// </summary>
    private Customer _detective;
    private CustomerEventStarter _eventStarter;
    /// <summary>
    /// Not read anywhere in this class; the detective id always comes from the active
    /// questionnaire.
    /// </summary>
    const int HUGO_CUSTOMER_ID = 4;
    private DialogueStarter _dialogueStarter;

    void OnDestroy()
    {
        // Also unsubscribes here in case the object is destroyed before the conversation starts
        // and the handler removes itself.
        DialogueStarter.OnConversationStarted -= ConversationStarted;
    }

    /// <summary>
    /// Main sequence of events
    /// </summary>
    /// <returns></returns>
    private IEnumerator Start()
    {
        // go to dialogue scene if not there already
        if (SceneLoader.ActiveSceneType != EScenetype.Dialogue)
        {
            // Loading the dialogue scene goes through the save system, so the coroutine waits
            // until the scene type actually reports Dialogue.
            SaveSystem.LoadScene(SceneLoader.TypeToSceneName(EScenetype.Dialogue));
            yield return new WaitUntil(() => SceneLoader.ActiveSceneType == EScenetype.Dialogue);
        }
        else
        {
            UIWindowStack windowStack = UICanvas.GetCanvasWindowStack(ECanvasType.Main);
            // Waits for any running window transition to finish first, since calling Back during
            // one would leave the current window stuck.
            while (windowStack.HasOperation())
            {
                yield return null;
            }

            // ugly, but otherwise current window will be stuck
            UIWindow.Back();
        }

        _eventStarter = FindObjectOfType<CustomerEventStarter>();
        // Holds off other customer events so none can start while the detective is being brought
        // in; it is switched back on once the conversation starts.
        _eventStarter.StopEvents = true;

        // load loader, clue saver, questionnaire
        CustomerLoader loader = FindObjectOfType<CustomerLoader>();
        UnlockedClueSaver clueSaver = FindObjectOfType<UnlockedClueSaver>();
        Questionnaire questionnaire = FindObjectOfType<Questionnaire>();
        // All three must be initialized before the active questionnaire and the customer
        // dictionary can be read.
        yield return loader.InitializationWait;
        yield return clueSaver.InitializationWait;
        yield return questionnaire.InitializationWait;

        StartConversationTweenSequence starter = FindObjectOfType<StartConversationTweenSequence>();
        int customerID = questionnaire.Active.DetectiveID;
        if (loader.Customers.ContainsKey(customerID)) // if detective is alive already
        {
            _detective = loader.Customers[customerID];
        }

        // Waits for any pending cutscene to finish, then waits one extra frame so its done event
        // is broadcast before the conversation starts.
        yield return new WaitWhile(() => _eventStarter.WaitingForCutscene());
        yield return null; // needed for cutscene done event to properly be broadcasted
        if (_detective == null) // if not loaded yet, play short animation and start conversation
        {
            // load detective
            yield return loader.LoadCustomerWithID(customerID, false);
            yield return loader.LoadTalkingSprites(loader.Customers[customerID]);

            _detective = loader.Customers[customerID];
            // A detective that was not loaded before has no seat, so only the short sequence can
            // play.
            starter.StartShortSequence(_detective, StartHugoConversation, true);
            yield break;
        }

        // if alive already
        // load detective
        yield return loader.LoadTalkingSprites(loader.Customers[customerID]);
        CustomerSeater seater = FindObjectOfType<CustomerSeater>();
        if (seater != null && seater.IsCustomerSeated(_detective))
        {
            // CurrentSeat is cast to an index into CustomerSeats, so the seat enum order must
            // match the seat list order.
            Seat seat = seater.CustomerSeats[(int)_detective.CurrentSeat];
            starter.StartSequence(seat.GetComponent<SpriteRenderer>(), _detective, StartHugoConversation);
            yield break;
        }

        // if not seated
        starter.StartShortSequence(_detective, StartHugoConversation, true);
    }

    /// <summary>
    /// Starts the conversation, different spot in Hugo's conversation
    /// </summary>
    private void StartHugoConversation()
    {
        // Both start paths reach the conversation through this callback.
        DelayPresentCaseAfterStartConversation();
    }

    /// <summary>
    /// Starts the conversation with the detective
    /// </summary>
    private void DelayPresentCaseAfterStartConversation()
    {
        _dialogueStarter = FindObjectOfType<DialogueStarter>();
        // Subscribes before starting the conversation so the start event for this conversation is
        // not missed.
        DialogueStarter.OnConversationStarted += ConversationStarted;
        _dialogueStarter.StartConversation(_detective.CustomerID, _detective, false);
        _eventStarter.StopEvents = false;
        _eventStarter.RemoveEvent(_detective.CustomerID);
    }

    /// <summary>
    /// Listener call function of conversation having started to change
    /// the starting node on this conversation
    /// </summary>
    /// <param name="customer"></param>
    private void ConversationStarted(Customer customer, Conversation conversation, bool fromDrinkMixing)
    {
        // Unsubscribes straight away so the redirect runs only once, on the first conversation
        // started after this point.
        DialogueStarter.OnConversationStarted -= ConversationStarted;

        // move to the starting node
        _dialogueStarter.GoToNodeInternal(ENodeType.StartConversationOnRetry);

        // destroy self
        Destroy(gameObject);
    }
}
