/*
 * Turns a selectable bell into the end-of-day trigger and keeps it unusable during conversations.
 * When rung, it gathers the end-of-day events whose dialogue flags hold. If there are none, the
 * home scene loads at once. Otherwise it fades out the regular customers, clears them from today's
 * data and starts the events, loading the home scene when the last event customer leaves.
 */
using System.Collections;
using System.Collections.Generic;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using UnityEngine;

[RequireComponent(typeof(GameObjectSelectable), typeof(SwapMaterialOnSelected))]
public class FinishUpDay : MonoBehaviour
{
    [SerializeField] private LoadSequencer _loadHomePhaseScene;
    [SerializeField] private PinConnector _pinConnector;
    [SerializeField] private CalendarSaver _calendarSaver;
    [SerializeField] private CustomerSeater _customerSeater;
    [SerializeField] private CustomerEventStarter _customerEventStarter;
    [SerializeField] private CustomerLoader _customerLoader;
    [SerializeField] private CalendarManager _calendarManager;
    [SerializeField] private CustomerSeatingFade _customerSeatingFade;

    private GameObjectSelectable _gameObjectSelectable;
    private SwapMaterialOnSelected _swapMaterialOnSelected;

    private Coroutine _delayedEnabled;
    /// <summary>
    /// Set once the bell is rung; DelayedOccupy then leaves the bell off.
    /// </summary>
    private bool _dayEnding;

    /// <summary>
    /// Read live on each use, so it follows the current case and day.
    /// </summary>
    private DayData _currentCalendarDayData => _calendarSaver.AllCalendarData.CurrentDayData;

    private void Awake()
    {
        _gameObjectSelectable = GetComponent<GameObjectSelectable>();
        _swapMaterialOnSelected = GetComponent<SwapMaterialOnSelected>();
    }

    private void OnEnable()
    {
        // Occupy(true) is the same call DelayedOccupy uses to make the bell usable again.
        _gameObjectSelectable.Occupy(true);
        _swapMaterialOnSelected.LinkEvents(null, _gameObjectSelectable);

        DialogueStarter.OnConversationStarted += DisableBell;
        DialogueStarter.OnConversationEnded += EnableBell;
    }

    private void OnDisable()
    {
        CleanUp();
    }

    private void OnDestroy()
    {
        CleanUp();
    }

    public void OverrideLoadSequencer(LoadSequencer sequencer)
    {
        _loadHomePhaseScene = sequencer;
    }

    public void FinishDay()
    {
        // Ignores rings with no scene loader or while the bell is not interactable.
        if (_loadHomePhaseScene == null || !_gameObjectSelectable.IsInteractable)
        {
            return;
        }

        // Once rung, the bell stays off for the rest of the day, also after each event conversation.
        _dayEnding = true;
        List<int> eventCustomerToLoad = new List<int>();
        List<EventInfo> eventCustomerInfo = new List<EventInfo>();

        for (int customerIndex = 0, customerCount = _currentCalendarDayData.EventCustomers.Count;
             customerIndex < customerCount;
             customerIndex++)
        {
            // Only end-of-day events whose flags hold are played now.
            if (!AreFlagsEnabled(_currentCalendarDayData.EventDayInfo[customerIndex].EnabledDialogueFlags) ||
                !_currentCalendarDayData.EventDayInfo[customerIndex].IsEndOfDayEvent)
            {
                continue;
            }

            eventCustomerToLoad.Add(_currentCalendarDayData.EventCustomers[customerIndex]);
            eventCustomerInfo.Add(_currentCalendarDayData.EventDayInfo[customerIndex]);
        }

        if (eventCustomerToLoad.Count > 0)
        {
            _gameObjectSelectable.Occupy(false);
            StartCoroutine(FadeAndStartEvents(eventCustomerToLoad, eventCustomerInfo));
        }
        else
        {
            EndDay();
        }
    }

    private IEnumerator FadeAndStartEvents(List<int> eventCustomerToLoad, List<EventInfo> eventCustomerInfo)
    {
        _customerSeatingFade.DoFadeIn();

        // Regular customers are removed from the scene and from today's data only after the
        // fade-in has fully finished.
        yield return new WaitForSeconds(_customerSeatingFade.FadeInDuration);
        _customerSeater.RemoveAllCustomers();
        _currentCalendarDayData.RemoveAllCustomers();
        _customerEventStarter.SetupCustomersEvents(eventCustomerToLoad, eventCustomerInfo);

        // The home scene loads when the last event customer leaves, rather than now.
        _customerEventStarter.OnFinalEventCustomerLeft += EndDay;

        _customerSeatingFade.DoFadeOut();

        yield return new WaitForSeconds(_customerSeatingFade.FadeOutDuration);
        // The list is non-empty, so SetCustomersInBar closes the loading screen instead of seating
        // regular customers.
        _calendarManager.StartSetCustomersInBar(eventCustomerToLoad, _currentCalendarDayData);
    }

    public void EndDay()
    {
        _gameObjectSelectable.Occupy(false);
        _loadHomePhaseScene.Load();
    }

    private void TryFinishDay(UnityEngine.InputSystem.InputAction.CallbackContext context)
    {
        // A ring goes through when there is no pin connector or when it isn't mid-connection.
        if (_pinConnector != null && !_pinConnector.Connecting || _pinConnector == null)
        {
            FinishDay();
        }
    }

    private void DisableBell(Customer customer, Conversation conversation, bool fromDrinkMixing)
    {
        // Cancels any pending re-enable from an earlier conversation, so the bell can't turn back
        // on mid-conversation.
        if (_delayedEnabled != null)
        {
            StopCoroutine(_delayedEnabled);
        }

        _gameObjectSelectable.Occupy(false);
    }

    private void EnableBell(Customer customer, Conversation conversation, bool fromDrinkMixing)
    {
        _delayedEnabled = StartCoroutine(DelayedOccupy());
    }

    private IEnumerator DelayedOccupy()
    {
        // The bell becomes usable again one second after a conversation ends.
        yield return new WaitForSeconds(1f);

        if (!_dayEnding)
            _gameObjectSelectable.Occupy(true);
    }

    /// <summary>
    /// Runs from both OnDisable and OnDestroy; removing a handler that isn't attached has no
    /// effect.
    /// </summary>
    private void CleanUp()
    {
        DialogueStarter.OnConversationStarted -= DisableBell;
        DialogueStarter.OnConversationEnded -= EnableBell;

        if (_customerEventStarter != null)
        {
            _customerEventStarter.OnFinalEventCustomerLeft -= EndDay;
        }
    }

    private bool AreFlagsEnabled(List<DialogueFlags> dialogueFlags)
    {
        bool allFlagsCorrect = true;
        foreach (DialogueFlags flag in dialogueFlags)
        {
            bool variable = DialogueLua.GetVariable(flag.DialogueFlag, false);
            allFlagsCorrect &= variable == flag.ShouldBeTrue;
        }

        return allFlagsCorrect;
    }
}
