/*
 * Starts, resumes and ends customer conversations in the Dialogue System. StartConversation gets
 * the customer's database and localization from the DialogueLoader, or waits for OnDatabasesLoaded
 * if they are not ready. StartDialogue then registers the database, fills the saved
 * active-customer record and starts conversations[0], at a saved node if one is stored. After a
 * save is applied, the resume path loads the customer and its sprites, then plays a short start
 * sequence. When the conversation ends, EndConversation updates calendar data and clears the
 * record; unless autosave was disabled, it saves and runs the end sequence, which calls
 * CleanupAfterConversation to reset everything.
 */
using PixelCrushers;
using PixelCrushers.CustomEnum;
using PixelCrushers.DialogueSystem;
using Peldedex.Logs;
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Start fetches both required components with GetComponent and keeps them for node lookups and
/// database loading.
/// </summary>
[RequireComponent(typeof(DialogueLoader), typeof(DialogueEntryHelper))]
public class DialogueStarter : MonoBehaviour
{
    /// <summary>
    /// This Dialogue System Lua variable receives the drink quality string (Ruined, Creative or
    /// Perfect), so the conversation can branch on it.
    /// </summary>
    private const string QUALITY_VAR = "Quality";

    /// <summary>
    /// The bool carries HasRecipe when the event is raised at start, and _toDrinkMixing when it is
    /// raised at the end.
    /// </summary>
    public delegate void ConversationEvent(Customer customer, Conversation conversation, bool fromDrinkMixing);
    public delegate void DialogueDatabaseEvent(DialogueDatabase loadedDatabase);
    public delegate void DialogueClueEvent(Customer customer, Clue clue);

    public static event ConversationEvent OnConversationStarted;
    public static event ConversationEvent OnConversationEnded;
    public event DialogueDatabaseEvent OnDialogueDatabaseAdded;
    public event DialogueDatabaseEvent OnDialogueDatabaseRemoved;
    public event DialogueClueEvent OnCluePresentedToCustomer;

    [SerializeField] private CustomerSaver _customerSaver = default;
    [SerializeField] private ActiveCustomerSaver _activeCustomerSaver = default;
    /// <summary>
    /// This proxies the saver's current record, so assigning a new ActiveCustomerData here also
    /// replaces the record the saver holds.
    /// </summary>
    private ActiveCustomerData _activeCustomerData { get { return _activeCustomerSaver.CurrentActiveCustomerData; } set { _activeCustomerSaver.CurrentActiveCustomerData = value; } }
    [SerializeField] private GameObjectSelector _gameobjectSelector = default;
    [SerializeField] private CalendarSaver _calendarSaver = default;
    [SerializeField] private DialogueComputer _dialogueComputer = default;
    [SerializeField] private DialogueAction _dialogueAction = default;
    [SerializeField] private CustomerSeater _customerSeater = default;
    [SerializeField] private DialogueTalkingSeater _dialogueTalkingSeater = default;
    [SerializeField] private MusicPlayer _musicPlayer = default;
    [SerializeField] private StartConversationTweenSequence _startConversationSequence = default;
    [SerializeField] private EndConversationTweenSequence _endConversationSequence = default;
    [SerializeField] private CustomerLoader _customerLoader = default;
    [SerializeField] private StatisticsTracker _statisticsTracker = default;
    [SerializeField] private DialogueActionSaver _dialogueActionSaver = default;
    [SerializeField] private DrinkSlot _drinkSlot = default;
    [SerializeField] private ClueLoader _clueLoader = default;

    /// <summary>
    /// Only the first DialogueStarter to wake is stored here. The static GoToNode and HasGivenDrink
    /// calls go through it and return false when it is null.
    /// </summary>
    private static DialogueStarter _instance;

    private bool _isEvent;
    /// <summary>
    /// Only conversations[0] of this database is ever started or searched for node IDs.
    /// </summary>
    private DialogueDatabase _currentDialogue;
    /// <summary>
    /// This first holds the object returned by the loader. StartDialogue replaces it with an
    /// instantiated copy, which CleanupAfterConversation destroys.
    /// </summary>
    private GameObject _currentLocalization;
    private Customer _currentCustomer;
    private DialogueEntryHelper _currentEntryHelper;
    private DialogueLoader _currentDialogueLoader;
    public bool HasRecipe;
    private bool _toDrinkMixing;
    /// <summary>
    /// StartDialogue sets this back to true for each conversation. ShouldNotAutosave clears it,
    /// which makes EndConversation skip both the save and the end sequence.
    /// </summary>
    private bool _shouldAutoSave = true;

    //When you go back to other conversation after drink mixing
    private int _cancelServeID = int.MinValue;

    /// <summary>
    /// Returns null before a conversation is set up and after cleanup, when _currentLocalization
    /// has been cleared.
    /// </summary>
    public LanguageSource CurrentLocalization
    {
        get
        {
            if (_currentLocalization == null)
            {
                return null;
            }
            return _currentLocalization.GetComponent<LanguageSource>();
        }
    }
    public Customer CurrentCustomer { get { return _currentCustomer; } }

    private void Awake()
    {
        // This handler is removed again in OnDestroy.
        SaveSystem.saveDataApplied += FinishedLoading;

        if (_instance == null)
        {
            _instance = this;
        }
    }

    private void Start()
    {
        _currentEntryHelper = GetComponent<DialogueEntryHelper>();
        _currentDialogueLoader = GetComponent<DialogueLoader>();

        // When the Dialogue Manager stops all conversations, autosave is disabled for the one that
        // is ending. When drink mixing starts, the saved node is cleared.
        DialogueManager.instance.stoppingAllConversations += ShouldNotAutosave;
        ConversationController.OnStartDrinkMixing += DrinkMixingStarted;
    }

    private void OnDestroy()
    {
        _instance = null;

        SaveSystem.saveDataApplied -= FinishedLoading;
        ConversationController.OnStartDrinkMixing -= DrinkMixingStarted;

        if (DialogueManager.instance != null)
        {
            DialogueManager.instance.conversationEnded -= EndConversation;
            DialogueManager.instance.stoppingAllConversations -= ShouldNotAutosave;
        }

        _customerLoader.OnCustomerLoaded -= CustomerLoaded;
        if (_currentDialogueLoader != null)
        {
            _currentDialogueLoader.OnDatabasesLoaded -= FinishedLoadingDatabases;
        }
    }

    private void FinishedLoading()
    {
        // A CustomerID of int.MinValue marks an empty record, so there is nothing to resume.
        if (_activeCustomerData.CustomerID != int.MinValue)
        {
            StartCoroutine(DelayedFinishedLoading());
        }
    }

    /// <summary>
    /// Waits for the three loaders, then takes one of three paths. If the saved customer is the one
    /// _dialogueComputer references, it hands off to that computer. If the customer is already
    /// loaded, it loads the sprites at once. Otherwise it subscribes to OnCustomerLoaded and
    /// requests the load; CustomerLoaded continues once the matching ID arrives.
    /// </summary>
    private IEnumerator DelayedFinishedLoading()
    {
        yield return _customerSaver.InitializationWait;
        yield return _customerLoader.InitializationWait;
        yield return _clueLoader.InitializationWait;

        var castCustomerId = _customerLoader.GetCustomerIdFromGUID(_dialogueComputer.CustomerRef.AssetGUID);
        if (_activeCustomerData.CustomerID == castCustomerId)
        {
            _dialogueComputer.StartingConversation();
            yield break;
        }

        if (_customerLoader.Customers.ContainsKey(_activeCustomerData.CustomerID))
        {
            StartCoroutine(LoadActiveCustomerTalkingSprites(_customerLoader.Customers[_activeCustomerData.CustomerID]));

            yield break;
        }

        _customerLoader.OnCustomerLoaded += CustomerLoaded;
        StartCoroutine(_customerLoader.LoadCustomerWithID(_activeCustomerData.CustomerID));
    }

    /// <summary>
    /// This parameterless overload is the callback given to the start sequence. It resumes from the
    /// saved record, and the customer must already be in Customers.
    /// </summary>
    private void StartConversation()
    {
        StartConversation(_activeCustomerData.CustomerID, _customerLoader.Customers[_activeCustomerData.CustomerID], _activeCustomerData.IsEvent);
    }

    /// <summary>
    /// Locks object selection until CleanupAfterConversation unlocks it. If GetCustomerDatabases
    /// reports the databases are not ready, it returns early, and FinishedLoadingDatabases
    /// continues later.
    /// </summary>
    public void StartConversation(int customerID, Customer customer, bool isEvent = false)
    {
        _currentCustomer = customer;

        _isEvent = isEvent;
        _gameobjectSelector.Lock(true);

        if (customer.ShouldSaveCustomer)
        {
            _customerLoader.MeetCustomer(customer, true);
        }

        if (!_currentDialogueLoader.GetCustomerDatabases(customer, out _currentDialogue, out _currentLocalization))
        {
            _currentDialogueLoader.OnDatabasesLoaded += FinishedLoadingDatabases;
            return;
        }

        StartDialogue(_currentCustomer, _currentDialogue, _currentLocalization);
    }

    /// <summary>
    /// These static wrappers let other code jump to a node without holding a reference. They return
    /// false when no instance exists.
    /// </summary>
    public static bool GoToNode(ENodeType type)
    {
        return _instance != null ? _instance.GoToNodeInternal(type) : false;
    }

    public static bool GoToNode(Clue clue)
    {
        return _instance != null ? _instance.GoToNodeInternal(clue) : false;
    }

    ///<returns>
    ///true if we found the node
    ///</returns>
    public bool GoToNodeInternal(ENodeType type)
    {
        // Finds the entry of the given type through the helper. On a miss it logs a warning and
        // returns false, leaving the dialogue where it is.
        var entry = _currentEntryHelper.GetDialogueEntryFromType(type);

        if (entry == null)
        {
            this.PostWarning($"We didn't find a node for type {type.ToString()} in this conversation {_currentDialogue.conversations[0].Title}");
            return false;
        }

        StartDialogueAtEntry(entry);

        return true;
    }

    public bool GoToNodeInternal(Clue clue)
    {
        // OnCluePresentedToCustomer is raised only when a matching node exists, and before the
        // jump.
        var entry = _currentEntryHelper.GetClueDialogueEntry(clue);

        if (entry == null)
        {
            this.PostWarning($"We didn't find a node for clue {clue.Name} in this conversation {_currentDialogue.conversations[0].Title}");
            return false;
        }

        OnCluePresentedToCustomer?.Invoke(_currentCustomer, clue);

        StartDialogueAtEntry(entry);

        return true;
    }

    public void ReturnToBeforeDrinkMixing()
    {
        DialogueEntry entry;
        // An ID set by SetServeCancelID takes priority and is looked up in conversations[0].
        // Otherwise the typed ReturnToAfterDrinkMixing node is used.
        if (_cancelServeID != int.MinValue)
        {
            entry = _currentDialogue.conversations[0].GetDialogueEntry(_cancelServeID);
        }
        else
        {
            entry = _currentEntryHelper.GetDialogueEntryFromType(ENodeType.ReturnToAfterDrinkMixing);
        }

        StartDialogueAtEntry(entry);
    }

    private void StartDialogueAtEntry(DialogueEntry entry)
    {
        // If any standard UI panel is still closed, sending OnClick is delayed until none are,
        // through WaitForDialogueToOpen.
        if (DialogueManager.instance.standardDialogueUI.AreAnyPanels(null, PixelCrushers.UIPanel.PanelState.Closed))
        {
            StartCoroutine(WaitForDialogueToOpen(entry, SendOnClickToDialogueUI));
        }
        else
        {
            SendOnClickToDialogueUI(entry);
        }
    }

    private void SendOnClickToDialogueUI(DialogueEntry entry)
    {
        // Wraps the entry in a Response and sends OnClick to the dialogue UI, as if that response
        // had been chosen, which moves the conversation to the entry. With RequireReceiver, Unity
        // logs an error if nothing handles the message.
        Response response = new Response(FormattedText.Parse(entry.subtitleText, DialogueManager.masterDatabase.emphasisSettings), entry, true);
        DialogueManager.instance.standardDialogueUI.transform.SendMessage("OnClick", response, SendMessageOptions.RequireReceiver);
    }

    private IEnumerator WaitForDialogueToOpen(DialogueEntry entry, Action<DialogueEntry> callback)
    {
        yield return new WaitUntil(() =>
        {
            return !DialogueManager.instance.standardDialogueUI.AreAnyPanels(null, PixelCrushers.UIPanel.PanelState.Closed);
        });

        callback?.Invoke(entry);
    }

    private void FinishedLoadingDatabases(Customer customer, DialogueDatabase dialogueDatabase, GameObject gameObject)
    {
        // Database loads for other customers are ignored, and the handler stays subscribed until
        // the current customer's databases arrive.
        if (_currentCustomer != customer)
        {
            return;
        }

        _currentDialogueLoader.OnDatabasesLoaded -= FinishedLoadingDatabases;

        _currentDialogue = dialogueDatabase;
        _currentLocalization = gameObject;

        StartDialogue(_currentCustomer, _currentDialogue, _currentLocalization);
    }

    /// <summary>
    /// When shouldListenEndConvo is false, EndConversation is not hooked, and nothing in this
    /// method ends or cleans up the conversation. SetupActiveCustomer runs before the start so that
    /// a resumed record's CurrentNodeID is in place.
    /// </summary>
    public void StartDialogue(Customer customer, DialogueDatabase dialogueDatabase, GameObject localizationGameObject, bool shouldListenEndConvo = true)
    {
        if (shouldListenEndConvo)
        {
            DialogueManager.instance.conversationEnded += EndConversation;
        }

        // Instantiates the given localization object and keeps the copy, which cleanup destroys.
        _currentLocalization = Instantiate(localizationGameObject);
        _currentCustomer = customer;
        _currentDialogue = dialogueDatabase;
        _shouldAutoSave = true;

        SetupActiveCustomer(_currentCustomer, _isEvent);

        DialogueManager.databaseManager.Add(_currentDialogue);

        OnConversationStarted?.Invoke(_currentCustomer, _currentDialogue.conversations[0], HasRecipe);
        OnDialogueDatabaseAdded?.Invoke(_currentDialogue);

        // An int.MinValue node ID starts from the conversation's start. Any other value starts at
        // that entry ID.
        if (_activeCustomerData.CurrentNodeID == int.MinValue)
        {
            DialogueManager.StartConversation(_currentDialogue.conversations[0].Title);
            return;
        }

        DialogueManager.StartConversation(_currentDialogue.conversations[0].Title, null, null, _activeCustomerData.CurrentNodeID);
    }

    private void EndConversation(Transform actor)
    {
        // Unsubscribes first, so this runs once for each StartDialogue that subscribed.
        DialogueManager.instance.conversationEnded -= EndConversation;

        _calendarSaver.AllCalendarData.UpdateCustomerActionsServed(_currentCustomer.CustomerID, _currentCustomer.ActionCount, _currentCustomer.Served, _currentCustomer.CurrentAlcoholLevel, _currentCustomer.DrinkID, _currentCustomer.Ruined);

        // For an event, the event is removed from today. The customer is also removed when it can
        // no longer be spoken to or has no actions left. For a non-event, only the interaction is
        // removed when the customer is speakable with ActionCount 0 or IsEavesConvo; an
        // unspeakable customer is removed outright. A speakable non-eaves customer with
        // ActionCount 2 keeps both entries.
        if (_activeCustomerData.IsEvent)
        {
            _calendarSaver.AllCalendarData.RemoveCustomerEventFromCurrentDay(_currentCustomer.CustomerID);

            if (!_currentCustomer.CanBeSpokenTo || _currentCustomer.ActionCount == 0)
            {
                _calendarSaver.AllCalendarData.RemoveCustomerFromCurrentDay(_currentCustomer.CustomerID);
            }
        }
        else
        {
            if (_currentCustomer.CanBeSpokenTo && (_currentCustomer.ActionCount == 0 || _currentCustomer.IsEavesConvo))
            {
                _calendarSaver.AllCalendarData.RemoveCustomerInteractionFromCurrentDay(_currentCustomer.CustomerID);
            }
            else if (!_currentCustomer.CanBeSpokenTo)
            {
                _calendarSaver.AllCalendarData.RemoveCustomerFromCurrentDay(_currentCustomer.CustomerID);
            }
        }

        // CleanUpActiveCustomer does not reset IsEvent, so the check below still reads this
        // conversation's value.
        CleanUpActiveCustomer();

        if (_currentCustomer.CanBeSpokenTo && !_customerSeater.IsCustomerSeated(_currentCustomer) && _activeCustomerData.IsEvent)
        {
            _calendarSaver.AllCalendarData.AddCustomerToCurrentDayAsSeated(_currentCustomer);
        }

        // Talking sprites are unloaded when the customer is no longer in today's list or can no
        // longer be spoken to.
        if (!_calendarSaver.AllCalendarData.CurrentDayData.Customers.Contains(_currentCustomer.CustomerID) || !_currentCustomer.CanBeSpokenTo)
        {
            _customerLoader.UnloadTalkingSprites(_currentCustomer);
        }

        if (_shouldAutoSave)
        {
            CustomSaveSystem.AutoSave();

            // CleanupAfterConversation runs only as this sequence's callback, so when autosave is
            // disabled none of the cleanup happens here.
            _endConversationSequence.StartSequence(_currentCustomer, CleanupAfterConversation);
        }
    }

    /// <summary>
    /// OnConversationEnded is raised before _currentCustomer and _currentDialogue are nulled,
    /// because the handlers receive both.
    /// </summary>
    public void CleanupAfterConversation()
    {
        DialogueManager.DatabaseManager.Remove(_currentDialogue);
        OnDialogueDatabaseRemoved?.Invoke(_currentDialogue);

        _gameobjectSelector.Lock(false);

        if (_currentCustomer != null && _currentCustomer.IsMultiConvo)
        {
            CleanUpMultiConversation(_currentCustomer);
        }
        else
        {
            _dialogueTalkingSeater.CleanUpCustomerOnSeat();
        }

        _musicPlayer.SetMusic(ETrack.Cafe);

        Destroy(_currentLocalization);
        _currentLocalization = null;

        OnConversationEnded?.Invoke(_currentCustomer, _currentDialogue.conversations[0], _toDrinkMixing);

        // A customer who is still speakable but not seated is reseated. With ActionCount 0, it is
        // first marked unspeakable and its drink fields are reset to int.MinValue and false.
        if (_currentCustomer.CanBeSpokenTo && !_customerSeater.IsCustomerSeated(_currentCustomer))
        {
            if (_currentCustomer.ActionCount == 0)
            {
                _currentCustomer.CanBeSpokenTo = false;
                _currentCustomer.ActionCount = int.MinValue;
                _currentCustomer.Served = false;
                _currentCustomer.DrinkID = int.MinValue;
                _currentCustomer.Ruined = false;
            }
            _customerSeater.CustomerReseat(_currentCustomer);
        }

        _currentDialogue = null;
        _currentCustomer = null;

        HasRecipe = false;
        _toDrinkMixing = false;
        _cancelServeID = int.MinValue;
    }

    private void CustomerLoaded(Customer customer)
    {
        // Load events for other customers are ignored, and the handler unsubscribes once the
        // active customer arrives.
        if (customer.CustomerID == _activeCustomerData.CustomerID)
        {
            _customerLoader.OnCustomerLoaded -= CustomerLoaded;
            StartCoroutine(LoadActiveCustomerTalkingSprites(customer));
        }
    }

    private IEnumerator LoadActiveCustomerTalkingSprites(Customer customer)
    {
        // For a multi-customer conversation, it waits until each partner appears in Customers,
        // then loads that partner's talking and seating sprites in turn, before loading the main
        // customer's.
        if(customer.IsMultiConvo)
        {
            foreach(var multiConvoCustomers in customer.MultiConvoCustomers)
            {
                yield return new WaitUntil(() =>
                {
                    return _customerLoader.Customers.ContainsKey(multiConvoCustomers.Value.CustomerID);
                });

                yield return _customerLoader.LoadTalkingSprites(_customerLoader.Customers[multiConvoCustomers.Value.CustomerID]);
                yield return _customerLoader.LoadSeatingSprites(_customerLoader.Customers[multiConvoCustomers.Value.CustomerID]);
            }
        }

        yield return _customerLoader.LoadTalkingSprites(customer);
        yield return _customerLoader.LoadSeatingSprites(customer);

        // If the save was taken inside the drink mixing menu, false is passed to the short
        // sequence, and OnStartDrinkMixing is raised to reopen the menu.
        if (!_activeCustomerData.InDrinkMixingMenu)
        {
            _startConversationSequence.StartShortSequence(customer, StartConversation);
        }
        else
        {
            _startConversationSequence.StartShortSequence(customer, StartConversation, false);
            ConversationController.OnStartDrinkMixing?.Invoke();
        }
    }

    private void DrinkMixingStarted()
    {
        // Clearing the saved node means a resume now starts at the conversation start, unless
        // GiveCreatedRecipe stores a new node.
        _activeCustomerData.CurrentNodeID = int.MinValue;
    }

    private void GiveRecipeResultBased(DrinkRecipe createdDrink, bool result)
    {
        _statisticsTracker.AddServedCocktail(createdDrink);
        _activeCustomerData.DrinkID = createdDrink.ID;
        _currentCustomer.DrinkID = createdDrink.ID;

        // A failed mix takes the ruined path: the quality is set to Ruined and the recipe values
        // are applied with the ruined flag set to true.
        if (!result)
        {
            _activeCustomerData.RuinedDrink = true;
            _currentCustomer.Ruined = true;
            _dialogueAction.SetActionRuinedDrink();
            DialogueLua.SetVariable(QUALITY_VAR, ERecipeQuality.Ruined.ToString());
            _currentCustomer.ApplyRecipeValues(createdDrink, !result);
            return;
        }

        // Finds the customer's affection entry for this recipe ID. The quality defaults to
        // Creative and becomes Perfect for a favourite.
        AffectionPerRecipe affection = null;
        foreach (var affect in _currentCustomer.RecipeAffection)
        {
            if (affect.RecipeID == createdDrink.ID)
            {
                affection = affect;
                break;
            }
        }

        var setQualityVariable = ERecipeQuality.Creative.ToString();

        if (affection.Favourite)
        {
            _statisticsTracker.AddSavedCustomersFavouriteDrinkFound(_currentCustomer.CustomerID);
            setQualityVariable = ERecipeQuality.Perfect.ToString();
        }

        if (!_currentCustomer.SaveData.FoundDrinkIds.Contains(affection.RecipeID))
        {
            _currentCustomer.SaveData.FoundDrinkIds.Add(affection.RecipeID);
        }
        // Adds Smoothness, cast to int, as dialogue actions.
        _dialogueAction.AddActions((int)createdDrink.Smoothness);
        DialogueLua.SetVariable(QUALITY_VAR, setQualityVariable);
        _currentCustomer.ApplyRecipeValues(createdDrink, !result);
    }

    public void GiveCreatedRecipe(DrinkRecipe createdDrink, bool result)
    {
        // A null drink sends the conversation back to the ReturnToAfterDrinkMixing node. Storing
        // that node's ID first lets a reload resume there.
        if (createdDrink == null)
        {
            _activeCustomerData.CurrentNodeID = _currentEntryHelper.GetDialogueEntryFromType(ENodeType.ReturnToAfterDrinkMixing).id;
            GoToNode(ENodeType.ReturnToAfterDrinkMixing);

            return;
        }

        HasRecipe = true;
        _currentCustomer.Served = true;

        GiveRecipeResultBased(createdDrink, result);

        // IsWasted is checked after the recipe values are applied, so this drink can be the one
        // that tips the customer into the Wasted node.
        if (_currentCustomer.IsWasted)
        {
            _activeCustomerData.CurrentNodeID = _currentEntryHelper.GetDialogueEntryFromType(ENodeType.Wasted).id;
            GoToNode(ENodeType.Wasted);
        }
        else
        {
            _activeCustomerData.CurrentNodeID = _currentEntryHelper.GetDialogueEntryFromType(ENodeType.Served).id;
            GoToNode(ENodeType.Served);
        }

        Destroy(createdDrink);
    }

    private void SetupActiveCustomer(Customer customer, bool isEvent)
    {
        // An empty record means a fresh conversation: a new record is built from the customer, and
        // an already-served customer's drink is copied in and loaded into the slot. Otherwise this
        // is a resume: HasRecipe is set if a drink was saved, and the customer is restored from
        // the record.
        if (_activeCustomerData.CustomerID == int.MinValue)
        {
            _activeCustomerData = new ActiveCustomerData();
            _activeCustomerData.CustomerID = _currentCustomer.CustomerID;
            _activeCustomerData.ConversantIconGUID = _currentCustomer.SaveSprite.AssetGUID;
            _activeCustomerData.SeatNumber = _currentCustomer.CurrentSeat;

            if (_currentCustomer.Served)
            {
                _activeCustomerData.CurrentAlcoholLevel = _currentCustomer.CurrentAlcoholLevel;
                _activeCustomerData.DrinkID = _currentCustomer.DrinkID;
                _activeCustomerData.RuinedDrink = _currentCustomer.Ruined;

                StartCoroutine(_drinkSlot.LoadActiveDrink());
            }
        }
        else
        {
            if (_activeCustomerData.DrinkID != int.MinValue)
            {
                HasRecipe = true;
            }

            customer.SetupActiveCustomer(_activeCustomerData);
        }

        _activeCustomerData.IsEvent = isEvent;

        _musicPlayer.SetMusic(customer.DefaultMusicTrack);

        _activeCustomerData.LinkEvents(customer);
    }

    public static bool HasGivenDrink()
    {
        // True when a recipe was given in this conversation, or when the current customer is
        // already marked Served.
        return _instance != null ? (_instance.HasRecipe || (_instance._currentCustomer != null && _instance._currentCustomer.Served)) : false;
    }

    private void CleanUpMultiConversation(Customer customer)
    {
        // Each key of MultiConvoCustomers is used as a seat position to clear.
        foreach(var seatPositions in customer.MultiConvoCustomers)
        {
            _dialogueTalkingSeater.CleanUpCustomerOnSeat(seatPositions.Key);
        }
    }

    /// <summary>
    /// Setting CustomerID to int.MinValue marks the record empty. FinishedLoading then skips
    /// resuming, and the next SetupActiveCustomer builds a fresh record; IsEvent and CurrentNodeID
    /// are left as they are.
    /// </summary>
    public void CleanUpActiveCustomer()
    {
        _activeCustomerData.UnlinkEvents(_currentCustomer);
        _activeCustomerData.ConversantIconGUID = string.Empty;
        _activeCustomerData.CustomerID = int.MinValue;
        _activeCustomerData.DrinkID = int.MinValue;
    }

    private void ShouldNotAutosave()
    {
        _shouldAutoSave = false;
    }

    public void ChangeInDrinkMixingMenu(bool change)
    {
        // This is saved in the record and read on resume to decide whether to reopen drink mixing.
        _activeCustomerData.InDrinkMixingMenu = change;
    }

    public void SetServeCancelID(int nodeID)
    {
        // ReturnToBeforeDrinkMixing reads this ID, and cleanup resets it to int.MinValue, meaning
        // none.
        _cancelServeID = nodeID;
    }
}
