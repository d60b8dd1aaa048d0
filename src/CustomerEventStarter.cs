using System.Collections;
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using UnityEngine;

/// <summary>
/// Runs the day's event customers. CalendarManager loads each event customer; once loaded, each talks
/// in turn, through the short conversation sequence and DialogueStarter as any customer does. The
/// bar's seated customers are shown before an event that asks for it, after one that asks for it,
/// and otherwise once the last event customer has left, which also raises OnFinalEventCustomerLeft.
/// Events wait while a case cutscene plays, while another conversation runs and while StopEvents is
/// set.
/// </summary>
public class CustomerEventStarter : MonoBehaviour
{
    public delegate void EventStarterEvent();
    public event EventStarterEvent OnFinalEventCustomerLeft;
    public event EventStarterEvent OnShowCustomers;

    [SerializeField] private DialogueStarter _dialogueStarter;
    [SerializeField] private StartConversationTweenSequence _startConversationSequence;
    [SerializeField] private CutsceneCasePlayer _cutscenePlayer;

    private CalendarManager _calendarManager;

    private readonly List<int> _eventCustomers = new List<int>();
    private readonly List<EventInfo> _eventInfos = new List<EventInfo>();
    private readonly List<Customer> _loadedEventCustomers = new List<Customer>();

    private bool _initialized;
    private bool _customersShown;
    private bool _cutscenePlaying;
    private bool _stopEvents;
    private Coroutine _playNext;
    private int _playingCustomerID = int.MinValue;

    public bool Initialized => _initialized;

    /// <summary>
    /// True from the day's setup until its last event customer has left.
    /// </summary>
    public bool PlayingEvents => HasAnyEventsLeft();

    /// <summary>
    /// Holds the next event back while set; clearing it lets the next loaded event play.
    /// </summary>
    public bool StopEvents
    {
        get => _stopEvents;
        set
        {
            _stopEvents = value;
            if (!value)
            {
                TryPlayNext();
            }
        }
    }

    private void Awake()
    {
        _calendarManager = GetComponent<CalendarManager>();
    }

    private void Start()
    {
        if (_calendarManager != null)
        {
            _calendarManager.OnEventCustomerLoaded += EventCustomerLoaded;
        }

        DialogueStarter.OnConversationEnded += ConversationEnded;

        if (_cutscenePlayer != null)
        {
            _cutscenePlayer.OnCutsceneStarted += CutsceneStarted;
            _cutscenePlayer.OnCutsceneStopped += CutsceneStopped;
        }
    }

    private void OnDestroy()
    {
        if (_calendarManager != null)
        {
            _calendarManager.OnEventCustomerLoaded -= EventCustomerLoaded;
        }

        DialogueStarter.OnConversationEnded -= ConversationEnded;

        if (_cutscenePlayer != null)
        {
            _cutscenePlayer.OnCutsceneStarted -= CutsceneStarted;
            _cutscenePlayer.OnCutsceneStopped -= CutsceneStopped;
        }
    }

    /// <summary>
    /// The two lists are parallel: infos[i] belongs to eventCustomerIds[i].
    /// </summary>
    public void SetupCustomersEvents(List<int> eventCustomerIds, List<EventInfo> infos)
    {
        _eventCustomers.Clear();
        _eventCustomers.AddRange(eventCustomerIds);
        _eventInfos.Clear();
        _eventInfos.AddRange(infos);
        _loadedEventCustomers.Clear();
        _customersShown = false;
        _initialized = true;
    }

    /// <summary>
    /// Called as the bar's customers are seated, so the last event does not ask for them again.
    /// </summary>
    public void SetupCustomerSeats(List<int> customers)
    {
        _customersShown = true;
    }

    public void RemoveEvent(int customerId)
    {
        int index = _eventCustomers.IndexOf(customerId);
        if (index < 0)
        {
            return;
        }

        _eventCustomers.RemoveAt(index);
        _eventInfos.RemoveAt(index);

        if (customerId != _playingCustomerID && !HasAnyEventsLeft())
        {
            FinishEvents();
        }
    }

    public bool HasAnyEventsLeft()
    {
        return _eventCustomers.Count > 0 || _playingCustomerID != int.MinValue;
    }

    public bool WaitingForCutscene()
    {
        return _cutscenePlayer != null && (_cutscenePlayer.IsStarting || _cutscenePlaying);
    }

    private void CutsceneStarted() => _cutscenePlaying = true;

    private void CutsceneStopped() => _cutscenePlaying = false;

    private void EventCustomerLoaded(Customer customer)
    {
        _loadedEventCustomers.Add(customer);
        TryPlayNext();
    }

    private void TryPlayNext()
    {
        if (_playNext != null || _playingCustomerID != int.MinValue || _stopEvents || !isActiveAndEnabled)
        {
            return;
        }

        _playNext = StartCoroutine(PlayNextEvent());
    }

    private IEnumerator PlayNextEvent()
    {
        yield return new WaitWhile(() => WaitingForCutscene() || DialogueManager.isConversationActive);

        _playNext = null;
        if (_stopEvents || _playingCustomerID != int.MinValue)
        {
            yield break;
        }

        // Events play in the day's order, each once its customer is loaded.
        Customer customer = _eventCustomers.Count > 0
            ? _loadedEventCustomers.Find(loaded => loaded.CustomerID == _eventCustomers[0])
            : null;
        if (customer == null)
        {
            yield break;
        }

        _loadedEventCustomers.Remove(customer);
        _playingCustomerID = customer.CustomerID;

        if (_eventInfos[0].ShowBefore())
        {
            ShowCustomers();
        }

        if (_startConversationSequence != null)
        {
            _startConversationSequence.StartShortSequence(customer, () => _dialogueStarter.StartConversation(customer.CustomerID, customer, true));
        }
        else
        {
            _dialogueStarter.StartConversation(customer.CustomerID, customer, true);
        }
    }

    private void ConversationEnded(Customer customer, Conversation conversation, bool fromDrinkMixing)
    {
        // Leaving for drink mixing is not the end of the event; it goes on after the drink.
        if (fromDrinkMixing || customer == null || customer.CustomerID != _playingCustomerID)
        {
            return;
        }

        _playingCustomerID = int.MinValue;

        int index = _eventCustomers.IndexOf(customer.CustomerID);
        if (index >= 0)
        {
            bool showAfter = _eventInfos[index].ShowSeatedCustomersAfter;
            _eventCustomers.RemoveAt(index);
            _eventInfos.RemoveAt(index);

            if (showAfter)
            {
                ShowCustomers();
            }
        }

        if (!HasAnyEventsLeft())
        {
            FinishEvents();
            return;
        }

        TryPlayNext();
    }

    private void FinishEvents()
    {
        if (!_customersShown)
        {
            ShowCustomers();
        }

        OnFinalEventCustomerLeft?.Invoke();
    }

    private void ShowCustomers()
    {
        _customersShown = true;
        OnShowCustomers?.Invoke();
    }
}
