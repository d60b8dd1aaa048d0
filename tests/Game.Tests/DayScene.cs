/*
 * Builds in-memory versions of the bar scene and the case-end scene for tests, with every
 * component wired by hand through Inspector. Tests first register content (customers,
 * conversations, calendars, clues, endings) in the asset registry and in the shared databases,
 * then call Load. Load registers the scene builders so that the Save System's scene load runs
 * Build, and a later load of the case-end scene runs BuildCaseEnd. Both builders call BuildSavers,
 * which reassigns the public saver fields, so those fields always point at the most recently built
 * scene. Each root is created inactive and activated only after its wiring, so the components wake
 * with their references already set.
 */
using System.Collections.Generic;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using Stubs.Addressables;
using Stubs.Engine;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Game.Tests
{
    /// <summary>
    /// The bar scene ("BarPhase") as the calendar and case jobs need it: the calendar, the customer
    /// loader and savers, the seats, the dialogue starter and the Dialogue Manager, with the
    /// customers and calendars registered as the asset database would hold them. Boot runs the real
    /// boot scene first, so the Save System, the scene loader and the loading screen are the game's.
    /// Ending a case loads the case-end scene ("CaseEndPhase"), built here too with the same savers.
    /// </summary>
    public class DayScene
    {
        /// <summary>
        /// Keyed by customer id and filled by AddCustomer. AddConversation reads the customer's
        /// name id from here, so it needs AddCustomer first.
        /// </summary>
        public readonly Dictionary<int, Customer> Customers = new Dictionary<int, Customer>();
        /// <summary>
        /// The one seated sprite made for each customer id. AddCustomer hands it to all three
        /// seats, so a test can compare a seat's sprite against this entry.
        /// </summary>
        public readonly Dictionary<int, Sprite> SeatSprites = new Dictionary<int, Sprite>();
        /// <summary>
        /// The position in this list is the case index. AddCalendar names the matching
        /// questionnaire "Case" plus its position, and Build turns each calendar into an asset
        /// reference in the same order.
        /// </summary>
        public readonly List<DefaultCalendar> Calendars = new List<DefaultCalendar>();
        /// <summary>
        /// Becomes the Dialogue Manager's initial database in Build. It holds the Player actor (id
        /// 1) and the clue items that AddClue adds, so those calls must come before Load.
        /// </summary>
        public readonly DialogueDatabase Dialogue = ScriptableObject.CreateInstance<DialogueDatabase>();
        public readonly CustomerDatabase Database = ScriptableObject.CreateInstance<CustomerDatabase>();
        /// <summary>
        /// One QuestionnaireData reference per calendar, appended by AddCalendar in step with
        /// Calendars and CaseFiles.
        /// </summary>
        public readonly QuestionnaireDatabase Questionnaires = ScriptableObject.CreateInstance<QuestionnaireDatabase>();
        /// <summary>
        /// Set by BuildSavers on every scene build. After the case-end scene loads, it refers to
        /// that scene's component.
        /// </summary>
        public Questionnaire Questionnaire;
        /// <summary>Each case's QuestionnaireData (suspects, victim, headlines), one per calendar.</summary>
        public readonly List<QuestionnaireData> CaseFiles = new List<QuestionnaireData>();
        /// <summary>
        /// Written into each case's QuestionnaireData as its detective id.
        /// </summary>
        public const int DetectiveID = 9;

        /// <summary>The "submit the case anytime" button of the bar's menu, with its confirmation wired to it.</summary>
        public SubmitCaseAnytimeButton AddSubmitAnytimeButton(out UnityEngine.Events.UnityEvent confirm)
        {
            // The object starts inactive, so all three components exist and the confirm event is
            // wired before any of them wakes.
            GameObject go = Inactive("SubmitCaseAnytime");
            go.AddComponent<UIButton>();
            var popUp = go.AddComponent<OpenPopUpButton>();
            var button = go.AddComponent<SubmitCaseAnytimeButton>();
            // Reuses the pop-up's own confirm event if it already has one, or makes a new one.
            // Writing it back means the pop-up and the caller hold the same event, so invoking
            // confirm reaches SubmitCase.
            confirm = Inspector.Get<UnityEngine.Events.UnityEvent>(popUp, "_onConfirm") ?? new UnityEngine.Events.UnityEvent();
            Inspector.Set(popUp, "_onConfirm", confirm);
            confirm.AddPersistentListener(button, nameof(SubmitCaseAnytimeButton.SubmitCase));
            go.SetActive(true);
            return button;
        }

        /// <summary>
        /// This field and the ones below are null until Build runs. Build and BuildSavers reassign
        /// them on each scene build.
        /// </summary>
        public CalendarManager Manager;
        public CalendarSaver Saver;
        public CustomerLoader Loader;
        public CustomerSeater Seater;
        public CustomerEventStarter Events;
        public DialogueStarter Starter;
        public FinishUpDay Bell;
        public StartDayTweenSequence DayCard;
        public CalendarLuaMethods LuaMethods;
        /// <summary>
        /// Cleared and refilled on each Build with three seats, in ESeat order 0 to 2.
        /// </summary>
        public List<CustomerSeat> Seats = new List<CustomerSeat>();
        public CustomerSaver CustomerSaver;
        public UnlockedClues UnlockedClues;
        public UnlockedClueSaver ClueSaver;
        public StatisticsTracker Tracker;
        public readonly ClueDatabase Clues = ScriptableObject.CreateInstance<ClueDatabase>();

        /// <summary>
        /// Empty dictionaries are needed so that AddCustomer and AddClue can add entries by id. The
        /// Player actor's id 1 matches the ActorID that AddConversation gives to START.
        /// </summary>
        public DayScene()
        {
            Database.Objects = new IndexToCustomerAssetReferenceDictionary();
            Clues.Objects = new IndexToClueAssetReferenceDictionary();
            Dialogue.actors.Add(new Actor { id = 1, Name = "Player", IsPlayer = true });
        }

        /// <summary>The real boot, up to the main menu.</summary>
        public static void Boot()
        {
            GameInit gameInit = BootScene.Build();
            // Runs frames until the boot's GameInit reads as null, which a destroyed Unity object
            // also does.
            EngineLoop.RunUntil(() => gameInit == null, 60 * 60);
        }

        /// <summary>A customer asset in the database, with a seating sprite for its seat and a one-line conversation.</summary>
        public Customer AddCustomer(int id, string nameId, ESeat seat = ESeat.DefaultSeat)
        {
            // The asset's name is the name id, and the profile and seated sprite names are derived
            // from it, for example nameId + "Seated".
            var customer = ScriptableObject.CreateInstance<Customer>();
            customer.name = nameId;
            // These are private serialized fields, set by name as the Inspector would set them.
            Inspector.Set(customer, "_customerID", id);
            Inspector.Set(customer, "_customerNameID", nameId);
            Inspector.Set(customer, "_seat", seat);
            // These three sprite references are left empty. Only the profile sprite and the
            // seating sprites are registered assets.
            foreach (string field in new[] { "_suspectProfileSprite", "_indicatorSprite", "_saveSprite" })
            {
                Inspector.Set(customer, field, new AssetReferenceSprite());
            }
            Inspector.Set(customer, "_profileSprite", AssetRegistry.NewReference<AssetReferenceSprite>(new Sprite { name = nameId + "Profile" }));
            Inspector.Set(customer, "_trueName", new I2.Loc.LocalizedString { mTerm = nameId });
            var sprite = new Sprite { name = nameId + "Seated" };
            SeatSprites[id] = sprite;
            // Covers (ESeat)0, 1 and 2, the same three seat numbers that Build gives its
            // CustomerSeat components. So the customer looks the same whichever seat it takes.
            for (int i = 0; i < 3; i++)
            {
                customer.SeatingSprites[(ESeat)i] = AssetRegistry.NewReference<AssetReferenceSprite>(sprite);
            }
            // Day looks customers up here by id, so a customer must be added before any Day that
            // names it. Adding the same id again replaces both the database entry and the
            // Customers entry.
            Database.Objects[id] = AssetRegistry.NewReference<AssetReferenceT<Customer>>(customer);
            Customers[id] = customer;
            return customer;
        }

        /// <summary>
        /// The customer's conversation for case 0, where DialogueLoader looks for it: START, then the
        /// given lines in a chain (each line's node type as given), ending after the last one.
        /// </summary>
        public Conversation AddConversation(int id, params (string text, PixelCrushers.CustomEnum.ENodeType type)[] lines)
        {
            // Throws if AddCustomer has not run for this id.
            string nameId = Customers[id].CustomerNameID;
            // Each conversation gets its own database, with the Player as actor 1 and the customer
            // as actor 2, separate from the Dialogue Manager's initial database.
            var database = ScriptableObject.CreateInstance<DialogueDatabase>();
            database.actors.Add(new Actor { id = 1, Name = "Player", IsPlayer = true });
            database.actors.Add(new Actor { id = 2, Name = nameId });
            var conversation = new Conversation { id = id, Title = nameId, ActorID = 1, ConversantID = 2 };
            // Entry 0 is the START node, spoken by the Player, with a "None()" sequence.
            var start = new DialogueEntry { id = 0, conversationID = id, ActorID = 1, ConversantID = 2, Sequence = "None()" };
            conversation.dialogueEntries.Add(start);
            DialogueEntry previous = start;
            // Entry ids run from 1, each linked from the one before. Two lines give 0→1→2, and
            // entry 2 has no outgoing link, so the conversation ends after it.
            for (int i = 0; i < lines.Length; i++)
            {
                var entry = new DialogueEntry { id = i + 1, conversationID = id, ActorID = 2, ConversantID = 1, DialogueText = lines[i].text, nodeType = lines[i].type };
                // The link goes from the previous entry to the new one, within the same
                // conversation.
                previous.outgoingLinks.Add(new Link(id, previous.id, id, entry.id));
                conversation.dialogueEntries.Add(entry);
                previous = entry;
            }
            database.conversations.Add(conversation);
            // For a name id "Fox" this gives "Assets/Data/Data_Case0/Data_Case0Fox/Case0Fox." with
            // the extensions "asset" and "prefab" added below. The path always uses case 0.
            string path = $"Assets/Data/Data_Case0/Data_Case0{nameId}/Case0{nameId}.";
            AssetRegistry.Register(path + "asset", database);
            // The prefab is registered as an empty GameObject named after the customer.
            AssetRegistry.Register(path + "prefab", new GameObject(nameId + "Localization"));
            return conversation;
        }

        /// <summary>The player rings the bell (the selector's interaction with it).</summary>
        public void RingBell() => Bell.GetComponent<GameObjectSelectable>().Interact();

        /// <summary>The line the dialogue UI shows now, or null.</summary>
        public string ShownLine => Subtitles.isOpen ? Subtitles.subtitleText.text : null;

        /// <summary>
        /// Assigned in Build. It is the one subtitle panel for both speakers, so ShownLine sees the
        /// player's lines and the customer's lines.
        /// </summary>
        public StandardUISubtitlePanel Subtitles;

        /// <summary>A calendar whose days list, per day, the bar customers (id, day info) and the events (id, event info).</summary>
        public DefaultCalendar AddCalendar(params DefaultDay[] days)
        {
            // The days are copied into a new list, so the caller's array is not shared.
            var calendar = ScriptableObject.CreateInstance<DefaultCalendar>();
            calendar.Days = new List<DefaultDay>(days);
            var questionnaire = ScriptableObject.CreateInstance<QuestionnaireData>();
            // Each calendar gets a QuestionnaireData with the detective id and the name "Case"
            // plus the case index, so the first calendar's questionnaire is "Case0".
            Inspector.Set(questionnaire, "_detectiveID", DetectiveID);
            questionnaire.name = "Case" + Calendars.Count;
            CaseFiles.Add(questionnaire);
            // Appended at the same index as CaseFiles and Calendars, keeping case n's calendar and
            // questionnaire aligned.
            Questionnaires.QuestionnairePerCase.Add(AssetRegistry.NewReference<AssetReferenceT<QuestionnaireData>>(questionnaire));
            Calendars.Add(calendar);
            return calendar;
        }

        /// <summary>
        /// Takes (id, info) pairs. An EventInfo marks the customer's event for the day, and any
        /// other info is cast to DayInfo as a bar visit. Repeating an id on the same list
        /// overwrites the earlier entry.
        /// </summary>
        public DefaultDay Day(params (int id, object info)[] customers)
        {
            var day = new DefaultDay();
            foreach ((int id, object info) in customers)
            {
                if (info is EventInfo eventInfo)
                {
                    // The keys are the very references held in Database.Objects, so the calendar
                    // and the customer database point to the same asset reference.
                    day.CustomerEventAssetRefs[Database.Objects[id]] = eventInfo;
                }
                else
                {
                    day.CustomerAssetRefs[Database.Objects[id]] = (DayInfo)info;
                }
            }
            return day;
        }

        /// <summary>Registers the bar and home scenes and loads the bar through the Save System, as the game does.</summary>
        public void Load()
        {
            // Loading the bar scene runs Build, and loading the case-end scene runs BuildCaseEnd.
            // The home scene is registered with no builder, so it loads empty.
            AssetRegistry.RegisterScene(SceneLoader.DIALOGUESCENE_NAME, _ => Build());
            AssetRegistry.RegisterScene(SceneLoader.HOMESCENE_NAME);
            AssetRegistry.RegisterScene(SceneLoader.CASEENDSCENE_NAME, _ => BuildCaseEnd());
            // Goes through the Save System, so the scene change passes through the game's scene
            // loader and loading screen.
            SaveSystem.LoadScene(SceneLoader.DIALOGUESCENE_NAME);
            // Loading is done once the calendar manager exists, the calendar saver holds its data
            // and the loading screen has closed.
            EngineLoop.RunUntil(() => Manager != null && Saver.AllCalendarData != null && !LoadingScreen.IsOpen, 60 * 30);
        }

        private void Build()
        {
            // A rebuild would otherwise keep the previous scene's seats.
            Seats.Clear();
            var calendarRefs = new List<AssetReferenceT<DefaultCalendar>>();
            // Each build makes fresh references to the calendars, in Calendars order, for the
            // manager's calendar list.
            Calendars.ForEach(c => calendarRefs.Add(AssetRegistry.NewReference<AssetReferenceT<DefaultCalendar>>(c)));

            GameObject canvas = Inactive("Main Canvas");
            canvas.AddComponent<Canvas>();
            canvas.AddComponent<UIWindowStack>();
            Inspector.Set(canvas.AddComponent<UICanvas>(), "_canvasType", ECanvasType.Main);

            GameObject dialogueManager = Inactive("Dialogue Manager");
            var controller = dialogueManager.AddComponent<DialogueSystemController>();
            controller.initialDatabase = Dialogue;
            // With the continue button set to Always, each subtitle stays up until it is
            // continued, which is what lets ShownLine read it.
            controller.displaySettings.subtitleSettings.continueButton = ContinueButtonMode.Always;
            GameObject ui = Child(dialogueManager, "Dialogue UI");
            var dialogueUI = ui.AddComponent<StandardDialogueUI>();
            GameObject main = Child(ui, "Main");
            dialogueUI.conversationUIElements.mainPanel = main.AddComponent<UIPanel>();
            GameObject panel = Child(main, "Subtitle");
            Subtitles = panel.AddComponent<StandardUISubtitlePanel>();
            Subtitles.subtitleText = new UITextField(Child(panel, "Text").AddComponent<TMPro.TextMeshProUGUI>());
            // The same panel is used for NPC lines and player lines.
            dialogueUI.conversationUIElements.defaultNPCSubtitlePanel = Subtitles;
            dialogueUI.conversationUIElements.defaultPCSubtitlePanel = Subtitles;

            // Must run before the wiring below, because it sets Saver, CustomerSaver, Loader,
            // ClueSaver, UnlockedClues, Questionnaire and Tracker. Without it, those reads would
            // give null or the previous scene's objects.
            GameObject savers = BuildSavers();
            // Exists only in the bar scene and starts with empty active-customer data.
            var activeSaver = Child(savers, "ActiveCustomer").AddComponent<ActiveCustomerSaver>();
            activeSaver.CurrentActiveCustomerData = new ActiveCustomerData();

            GameObject fadeObject = Inactive("SeatingFade");
            var fade = fadeObject.AddComponent<CustomerSeatingFade>();
            Inspector.Set(fade, "_fadeIOImage", fadeObject.AddComponent<Image>());

            // The manager and the calendar saver reference each other: the manager gets the saver
            // here, and the saver gets the manager a few lines down.
            GameObject calendar = Inactive("Calendar");
            Events = calendar.AddComponent<CustomerEventStarter>();
            Manager = calendar.AddComponent<CalendarManager>();
            Inspector.Set(Manager, "_calendarSaver", Saver);
            Inspector.Set(Manager, "_customerLoader", Loader);
            Inspector.Set(Manager, "_customerSaver", CustomerSaver);
            Inspector.Set(Manager, "_customerSeatingFade", fade);
            Inspector.Set(Manager, "_activeCustomerSaver", activeSaver);
            // The manager's calendar list is the set of references built at the top of Build.
            Inspector.Set(Manager, "_calenders", calendarRefs);
            Inspector.Set(Saver, "_calendarManager", Manager);
            LuaMethods = calendar.AddComponent<CalendarLuaMethods>();
            Inspector.Set(LuaMethods, "_calendarSaver", Saver);
            Inspector.Set(LuaMethods, "_customerLoader", Loader);
            Inspector.Set(LuaMethods, "_customerEventStarter", Events);

            GameObject selectorObject = Inactive("Selector");
            var selector = selectorObject.AddComponent<GameObjectSelector>();
            // The interact action is a new button-type action named "Interact" and is not tied to
            // the bell. RingBell calls Interact directly.
            Inspector.Set(selector, "_interactInputAction", InputActionReference.Create(new InputAction("Interact", InputActionType.Button)));

            GameObject dialogue = Inactive("DialogueStarter");
            var dialogueLoader = dialogue.AddComponent<DialogueLoader>();
            dialogue.AddComponent<DialogueEntryHelper>();
            Starter = dialogue.AddComponent<DialogueStarter>();
            Inspector.Set(dialogueLoader, "_calendarSaver", Saver);
            Inspector.Set(dialogueLoader, "_customerLoader", Loader);
            Inspector.Set(Starter, "_customerSaver", CustomerSaver);
            Inspector.Set(Starter, "_activeCustomerSaver", activeSaver);
            Inspector.Set(Starter, "_gameobjectSelector", selector);
            Inspector.Set(Starter, "_calendarSaver", Saver);
            Inspector.Set(Starter, "_customerLoader", Loader);
            // The event starter learns of the dialogue starter here. Its conversation sequence is
            // set once the stage exists.
            Inspector.Set(Events, "_dialogueStarter", Starter);

            GameObject stage = Inactive("Talking");
            var camera = Child(stage, "Camera").AddComponent<Camera>();
            var cameraController = stage.AddComponent<CameraController>();
            Inspector.Set(cameraController, "_camera", camera);
            var music = stage.AddComponent<MusicPlayer>();
            var clues = stage.AddComponent<ClueLoader>();
            Inspector.Set(clues, "_dialogueStarter", Starter);
            Inspector.Set(clues, "_calendarSaver", Saver);
            GameObject talkingSeatObject = Child(stage, "TalkingSeat");
            talkingSeatObject.AddComponent<SpriteRenderer>();
            // The scene has a single talking seat. It and the talking seater both hang off the
            // stage object.
            Inspector.Set(talkingSeatObject.AddComponent<DialogueTalkingSeat>(), "_dialogueStarter", Starter);
            var talkingSeater = stage.AddComponent<DialogueTalkingSeater>();
            Inspector.Set(talkingSeater, "_talkingSeats", new List<DialogueTalkingSeat> { talkingSeatObject.GetComponent<DialogueTalkingSeat>() });
            Inspector.Set(talkingSeater, "_drinkVisual", Child(stage, "Drink").AddComponent<SpriteRenderer>());
            var endSequence = stage.AddComponent<EndConversationTweenSequence>();
            // Sound makes a new collection on every call, so the start and end sequences hold
            // separate "StoolScrape" assets.
            Inspector.Set(endSequence, "_stoolScrapeSfx", Sound("StoolScrape"));
            Inspector.Set(endSequence, "_talkingSeater", talkingSeater);
            var startSequence = stage.AddComponent<StartConversationTweenSequence>();
            Inspector.Set(startSequence, "_cameraController", cameraController);
            Inspector.Set(startSequence, "_walkSfx", Sound("Walk"));
            Inspector.Set(startSequence, "_stoolScrapeSfx", Sound("StoolScrape"));
            Inspector.Set(startSequence, "_talkingSeater", talkingSeater);
            Inspector.Set(startSequence, "_clueLoader", clues);
            Inspector.Set(startSequence, "_customerLoader", Loader);
            // The starter's remaining links are filled in only now, because the music player, clue
            // loader, talking seater and sequences are created on the stage above.
            Inspector.Set(Starter, "_musicPlayer", music);
            Inspector.Set(Starter, "_clueLoader", clues);
            Inspector.Set(Starter, "_dialogueTalkingSeater", talkingSeater);
            Inspector.Set(Starter, "_startConversationSequence", startSequence);
            Inspector.Set(Starter, "_endConversationSequence", endSequence);
            Inspector.Set(Events, "_startConversationSequence", startSequence);
            Inspector.Set(dialogue.GetComponent<DialogueEntryHelper>(), "_clueLoader", clues);
            Inspector.Set(dialogue.GetComponent<DialogueEntryHelper>(), "_dialogueStarter", Starter);

            GameObject seaterObject = Inactive("Seater");
            Seater = seaterObject.AddComponent<CustomerSeater>();
            var seats = new List<Seat>();
            // Three seats, numbered (ESeat)0 to 2, which match the three seating sprites
            // AddCustomer registers. Each seat can reach the manager, the event starter and the
            // dialogue starter.
            for (int i = 0; i < 3; i++)
            {
                GameObject seatObject = Child(seaterObject, "Seat" + i);
                seatObject.AddComponent<SpriteRenderer>();
                seatObject.AddComponent<GameObjectSelectable>();
                seatObject.AddComponent<SwapMaterialOnSelected>();
                var seat = seatObject.AddComponent<CustomerSeat>();
                Inspector.Set(seat, "_seatNumber", (ESeat)i);
                Inspector.Set(seat, "_calendarManager", Manager);
                Inspector.Set(seat, "_customerEventStarter", Events);
                Inspector.Set(seat, "_dialogueStarter", Starter);
                seats.Add(seat);
                Seats.Add(seat);
            }
            Inspector.Set(Seater, "_customerSeats", seats);
            Inspector.Set(Seater, "_dialogueStarter", Starter);
            Inspector.Set(Seater, "_calendarManager", Manager);
            Inspector.Set(Seater, "_activeCustomerSaver", activeSaver);
            Inspector.Set(startSequence, "_barSeater", Seater);
            // Each ambience field gets a looping collection named after the field itself.
            foreach (string field in new[] { "_barAmbience", "_highActivityBarAmbience", "_mediumActivityBarAmbience", "_lowActivityBarAmbience" })
            {
                Inspector.Set(Seater, field, Sound(field));
            }
            Inspector.Set(Starter, "_customerSeater", Seater);

            GameObject bell = Inactive("Bell");
            bell.AddComponent<SpriteRenderer>();
            bell.AddComponent<GameObjectSelectable>();
            bell.AddComponent<SwapMaterialOnSelected>();
            // This sequencer loads the home scene but does not fire on start. It has no load
            // sequences of its own.
            var toHome = bell.AddComponent<SceneLoadSequencer>();
            Inspector.Set(toHome, "_sceneToLoad", EScenetype.Home);
            Inspector.Set(toHome, "_fireOnStart", false);
            Inspector.Set(toHome, "_loadSequences", new List<Object>());
            Bell = bell.AddComponent<FinishUpDay>();
            Inspector.Set(Bell, "_loadHomePhaseScene", toHome);
            // The interact event is replaced with a new one that calls FinishDay. So RingBell →
            // Interact → FinishDay, which in turn uses the home loader set just above.
            bell.GetComponent<GameObjectSelectable>().OnInteract = new UnityEngine.Events.UnityEvent();
            bell.GetComponent<GameObjectSelectable>().OnInteract.AddPersistentListener(Bell, nameof(FinishUpDay.FinishDay));
            Inspector.Set(Bell, "_calendarSaver", Saver);
            Inspector.Set(Bell, "_customerSeater", Seater);
            Inspector.Set(Bell, "_customerEventStarter", Events);
            Inspector.Set(Bell, "_customerLoader", Loader);
            Inspector.Set(Bell, "_calendarManager", Manager);
            Inspector.Set(Bell, "_customerSeatingFade", fade);

            GameObject card = Inactive("DayCard");
            GameObject cardPanel = Child(card, "Panel");
            DayCard = card.AddComponent<StartDayTweenSequence>();
            Inspector.Set(DayCard, "_calendarSaver", Saver);
            Inspector.Set(DayCard, "_musicPlayer", music);
            Inspector.Set(DayCard, "_cameraController", cameraController);
            // The clue saver is built in BuildSavers but gets the dialogue starter here, because
            // that starter exists only in the bar scene.
            Inspector.Set(ClueSaver, "_dialogueStarter", Starter);
            var clueLua = stage.AddComponent<ClueSystemLuaMethods>();
            Inspector.Set(clueLua, "_clueLoader", clues);
            Inspector.Set(clueLua, "_unlockedClues", UnlockedClues);
            var titleCard = card.AddComponent<StartCaseTweenSequence>();
            // The title card takes the Questionnaire made by this build's BuildSavers call.
            Inspector.Set(titleCard, "_questionnaire", Questionnaire);
            Inspector.Set(titleCard, "_calendarSaver", Saver);
            Inspector.Set(titleCard, "_cameraController", cameraController);
            Inspector.Set(titleCard, "_caseNumber", Child(cardPanel, "CaseNumber").AddComponent<I2.Loc.Localize>());
            Inspector.Set(titleCard, "_caseTitle", Child(cardPanel, "CaseTitle").AddComponent<I2.Loc.Localize>());
            Inspector.Set(DayCard, "_startCaseSequence", titleCard);
            // Each layout target is wrapped in an ObjectDuration with only its Object set.
            Inspector.Set(DayCard, "_dayTransitionGroup", new ObjectDuration<CanvasGroup> { Object = cardPanel.AddComponent<CanvasGroup>() });
            Inspector.Set(DayCard, "_dayIndexLayout", new ObjectDuration<RectTransform> { Object = Child(cardPanel, "Index").AddComponent<RectTransform>() });
            Inspector.Set(DayCard, "_dayNameLayout", new ObjectDuration<RectTransform> { Object = Child(cardPanel, "Name").AddComponent<RectTransform>() });
            Inspector.Set(DayCard, "_currentDayIndexText", Child(cardPanel, "Today").AddComponent<TMPro.TextMeshProUGUI>());
            Inspector.Set(DayCard, "_previousDayIndexText", Child(cardPanel, "Yesterday").AddComponent<TMPro.TextMeshProUGUI>());
            Inspector.Set(DayCard, "_currentDayNameLoc", Child(cardPanel, "TodayName").AddComponent<I2.Loc.Localize>());
            Inspector.Set(DayCard, "_previousDayNameLoc", Child(cardPanel, "YesterdayName").AddComponent<I2.Loc.Localize>());

            // Coming in from the home phase starts the next day, as the bar's load sequence does.
            GameObject picker = Inactive("LoadSequencePicker");
            // Not fired on start. Its before-load event calls GoNextDay, so arriving by this route
            // moves the calendar on one day before the bar loads.
            var fromHome = picker.AddComponent<LoadSequencer>();
            Inspector.Set(fromHome, "_fireOnStart", false);
            Inspector.Set(fromHome, "_loadSequences", new List<Object>());
            Inspector.Get<UnityEngine.Events.UnityEvent>(fromHome, "_onBeforeLoad").AddPersistentListener(Manager, nameof(CalendarManager.GoNextDay));
            // Both the from-home and the from-end-game fields hold this one sequencer.
            Inspector.Set(picker.AddComponent<SceneLoadSequencePicker>(), "_fromHome", fromHome);
            Inspector.Set(picker.GetComponent<SceneLoadSequencePicker>(), "_fromEndGame", fromHome);

            // Roots are activated only after all wiring is done, one after another in this order.
            // Children made with Child are themselves active, so each wakes with its root.
            foreach (GameObject root in new[] { picker, card, bell,  canvas, dialogueManager, savers, fadeObject, calendar, selectorObject, dialogue, stage, seaterObject })
            {
                root.SetActive(true);
            }
        }

        /// <summary>
        /// What the bar and the case-end scene both hold: the savers (under the same keys, so their
        /// data crosses the scene change), the customer loader, the unlocked clues, the case's
        /// questionnaire and the statistics tracker.
        /// </summary>
        private GameObject BuildSavers()
        {
            // Every object made here is a child of "Savers", so activating that one root brings
            // all of them up.
            GameObject savers = Inactive("Savers");
            Saver = Child(savers, "Calendar").AddComponent<CalendarSaver>();
            CustomerSaver = Child(savers, "Customers").AddComponent<CustomerSaver>();
            Loader = Child(savers, "CustomerLoader").AddComponent<CustomerLoader>();
            // The loader reaches customers through the registered Database, which holds whatever
            // AddCustomer put there before the build.
            Inspector.Set(Loader, "_customerDatabaseAssetRef", AssetRegistry.NewReference<AssetReferenceT<CustomerDatabase>>(Database));
            Inspector.Set(CustomerSaver, "_customerLoader", Loader);
            GameObject clueObject = Child(savers, "UnlockedClues");
            UnlockedClues = clueObject.AddComponent<UnlockedClues>();
            // Unlocked clues start as an empty list, and statistics start as a fresh Statistics
            // below.
            UnlockedClues.Value = new List<Clue>();
            ClueSaver = clueObject.AddComponent<UnlockedClueSaver>();
            Inspector.Set(ClueSaver, "_unlockedClues", UnlockedClues);
            Inspector.Set(ClueSaver, "_clueDatabase", AssetRegistry.NewReference<AssetReferenceT<ClueDatabase>>(Clues));
            Questionnaire = Child(savers, "Questionnaire").AddComponent<Questionnaire>();
            Inspector.Set(Questionnaire, "_questionnaireDatabase", AssetRegistry.NewReference<AssetReferenceT<QuestionnaireDatabase>>(Questionnaires));
            Inspector.Set(Questionnaire, "_calendarSaver", Saver);
            GameObject statistics = Child(savers, "Statistics");
            Tracker = statistics.AddComponent<StatisticsTracker>();
            Tracker.TrackedStatistics = new Statistics();
            Inspector.Set(statistics.AddComponent<StatisticsSaver>(), "_tracker", Tracker);
            var recipes = ScriptableObject.CreateInstance<RecipeDatabase>();
            // Makes one empty recipe set per calendar, so with two calendars the recipe database
            // lists two cases, each with no recipes.
            recipes.RecipeCaseBasedDatabases = Calendars.ConvertAll(_ => new CaseRecipeDatabase { Recipes = new List<AssetReferenceT<DrinkRecipe>>() });
            // Sets the tracker's links in one pass. The ActiveCustomerEvents component is added to
            // the statistics object as part of that list.
            foreach ((string field, object value) in new (string, object)[] { ("_unlockedClues", UnlockedClues), ("_clueSaver", ClueSaver), ("_questionnaire", Questionnaire),
                ("_customerLoader", Loader), ("_customerSaver", CustomerSaver), ("_calendarSaver", Saver), ("_affectionEvents", statistics.AddComponent<ActiveCustomerEvents>()),
                ("_recipeDatabaseReference", AssetRegistry.NewReference<AssetReferenceT<RecipeDatabase>>(recipes)) })
            {
                Inspector.Set(Tracker, field, value);
            }
            return savers;
        }

        /// <summary>A case-0 clue: its asset, the dialogue item Lua UnlockClue names, its entry in the clue database.</summary>
        public void AddClue(int id, string itemName)
        {
            // Clue id, clue database key and dialogue item id are all the same number.
            var clue = ScriptableObject.CreateInstance<Clue>();
            // Id is set through the backing field of its auto-property.
            Inspector.Set(clue, "<Id>k__BackingField", id);
            Inspector.Set(clue, "_name", new I2.Loc.LocalizedString { mTerm = itemName });
            Clues.Objects[id] = AssetRegistry.NewReference<AssetReferenceT<Clue>>(clue);
            var item = new Item { id = id, Name = itemName };
            // The item's clue-reference field holds the AssetGUID of the clue's database
            // reference, which ties the dialogue item to its clue entry.
            item.fields.Add(new Field(ClueLoader.CLUE_REFERENCE_ITEM_FIELD_NAME, Clues.Objects[id].AssetGUID, FieldType.Text));
            Dialogue.items.Add(item);
        }

        /// <summary>The endings the case-end scene may play on the last case, each a clip of a second behind its gate.</summary>
        public readonly List<EndingCutsceneData> Endings = new List<EndingCutsceneData>();

        public void AddEnding(string clipName, EndingCutsceneData.LogicGate gate)
        {
            // Each ending plays its cutscene only when its gate allows. The clip is one second
            // long.
            var ending = ScriptableObject.CreateInstance<EndingCutsceneData>();
            ending.BaseLogicGate = gate;
            var clip = new UnityEngine.Video.VideoClip { name = clipName, length = 1 };
            // The clip is registered so that the ending's cutscene reference can be resolved.
            Inspector.Set(ending, "_cutscene", AssetRegistry.NewReference<AssetReferenceT<UnityEngine.Video.VideoClip>>(clip));
            Endings.Add(ending);
        }

        /// <summary>
        /// These three fields stay null until BuildCaseEnd runs.
        /// </summary>
        public GameObject CaseEndPage;
        public CaseEndInfo Headlines;
        public Camera CutsceneCamera;

        /// <summary>
        /// The case-end scene ("CaseEndPhase"): the savers, the statistics page with its newspaper
        /// headlines, the sequencer that plays the endings, and "CurrentCaseInfo/Continue" that turns
        /// to "NextCaseInfo" with the button on to the next case.
        /// </summary>
        private void BuildCaseEnd()
        {
            // Reassigns Saver, CustomerSaver, ClueSaver, Questionnaire, Tracker and the other
            // saver fields to this scene's components. The wiring below then uses the new ones.
            GameObject savers = BuildSavers();
            CaseEndPage = Inactive("Main Canvas");
            var statistics = CaseEndPage.AddComponent<StatisticsUI>();
            // Each statistics object is an empty child named after the field it fills.
            foreach (string field in new[] { "_guiltyObject", "_solvedObject", "_solvedTextObject", "_unsolvedObject", "_unsolvedTextObject" })
            {
                Inspector.Set(statistics, field, Child(CaseEndPage, field));
            }
            // Exactly two images for the other suspects' profiles.
            Inspector.Set(statistics, "_otherSuspectProfileImages", new[] { Child(CaseEndPage, "OtherSuspect0").AddComponent<Image>(), Child(CaseEndPage, "OtherSuspect1").AddComponent<Image>() });
            foreach (string field in new[] { "_suspectName", "_motiveClueName", "_evidenceClueName" })
            {
                Inspector.Set(statistics, field, Child(CaseEndPage, field).AddComponent<I2.Loc.Localize>());
            }
            foreach (string field in new[] { "_submissionDayText", "_totalCluesFoundText" })
            {
                Inspector.Set(statistics, field, Child(CaseEndPage, field).AddComponent<TMPro.TextMeshProUGUI>());
            }
            // "NotFound" is the localization term the page uses for missing data.
            Inspector.Set(statistics, "_missingData", new I2.Loc.LocalizedString { mTerm = "NotFound" });
            Inspector.Set(statistics, "_questionnaire", Questionnaire);
            Inspector.Set(statistics, "_tracker", Tracker);
            Headlines = CaseEndPage.AddComponent<CaseEndInfo>();
            Inspector.Set(Headlines, "_questionnaire", Questionnaire);
            Inspector.Set(Headlines, "_tracker", Tracker);
            foreach (string field in new[] { "_date", "_headline", "_subHeadline", "_caseNumber", "_title", "_suspectQuestion" })
            {
                Inspector.Set(Headlines, field, Child(CaseEndPage, field).AddComponent<I2.Loc.Localize>());
            }

            GameObject sequencerObject = Inactive("CaseEndSequencer");
            var sequencer = sequencerObject.AddComponent<CaseEndSequencer>();
            var endings = ScriptableObject.CreateInstance<EndingCutsceneDataCollection>();
            // The collection's possible cutscenes are the endings added with AddEnding.
            Inspector.Set(endings, "_possibleCutscenes", Endings);
            var fade = Child(sequencerObject, "Fade").AddComponent<CustomerSeatingFade>();
            // The fade image sits on the fade's own object.
            Inspector.Set(fade, "_fadeIOImage", fade.gameObject.AddComponent<Image>());
            CutsceneCamera = Child(sequencerObject, "Camera").AddComponent<Camera>();
            GameObject cutsceneCanvas = Child(sequencerObject, "Cutscene");
            cutsceneCanvas.AddComponent<CanvasGroup>();
            // The cutscene renders into a 1920×1080 render texture with no depth buffer. The
            // case-end page is passed in as the main canvas.
            foreach ((string field, object value) in new (string, object)[] { ("_mainCanvas", CaseEndPage), ("_calendarSaver", Saver), ("_endingCutsceneDataCollection", endings),
                ("_screenFading", fade), ("_mainCamera", CutsceneCamera), ("_targetTexture", new RenderTexture(1920, 1080, 0)), ("_canvasGroup", cutsceneCanvas.AddComponent<UICanvasGroup>()),
                ("_skipText", Child(cutsceneCanvas, "Skip").AddComponent<TMPro.TextMeshProUGUI>()), ("_skipProgressIndicator", Child(cutsceneCanvas, "SkipFill").AddComponent<Image>()) })
            {
                Inspector.Set(sequencer, field, value);
            }

            GameObject currentCaseInfo = Child(CaseEndPage, "CurrentCaseInfo"), nextCaseInfo = Child(CaseEndPage, "NextCaseInfo");
            // "NextCaseInfo" starts hidden. Pressing "Continue" calls EnableNextCaseInfo, and the
            // button holds both the current info object and the next one.
            nextCaseInfo.SetActive(false);
            GameObject toNextCaseInfo = Child(currentCaseInfo, "Continue");
            var nextCaseInfoButton = toNextCaseInfo.AddComponent<NextCaseInfoButton>();
            Inspector.Set(nextCaseInfoButton, "_currentCaseInfo", currentCaseInfo);
            Inspector.Set(nextCaseInfoButton, "_nextCaseInfo", nextCaseInfo);
            Inspector.Get<UnityEngine.Events.UnityEvent>(toNextCaseInfo.AddComponent<UIButton>(), "_onPressed").AddPersistentListener(nextCaseInfoButton, nameof(NextCaseInfoButton.EnableNextCaseInfo));
            GameObject nextCase = Child(nextCaseInfo, "NextCase");
            nextCase.AddComponent<UIButton>();
            // Gets the three savers and the names of the three flags it resets.
            var reset = nextCase.AddComponent<ResetOnCase>();
            foreach ((string field, object value) in new (string, object)[] { ("_calendarSaver", Saver), ("_customerSaver", CustomerSaver), ("_clueUnlockerSaver", ClueSaver),
                ("_caseSubmittedFlag", "CaseSubmitted"), ("_caseUnlockedFlag", "CaseUnlocked"), ("_calendarUnlockedFlag", "CalendarUnlocked") })
            {
                Inspector.Set(reset, field, value);
            }
            var toBar = nextCase.AddComponent<SceneLoadSequencer>();
            Inspector.Set(toBar, "_sceneToLoad", EScenetype.Dialogue);
            Inspector.Set(toBar, "_fireOnStart", false);
            Inspector.Set(toBar, "_loadSequences", new List<Object>());
            // ResetSavers runs before the bar loads, so the reset happens before the next case's
            // bar scene is built.
            Inspector.Get<UnityEngine.Events.UnityEvent>(toBar, "_onBeforeLoad").AddPersistentListener(reset, nameof(ResetOnCase.ResetSavers));
            // Pressing "NextCase" starts the load sequence to the bar.
            Inspector.Set(nextCase.AddComponent<StartLoadSequenceButton>(), "_loadSequenceToStart", toBar);

            // Only these three roots exist in the case-end scene, and each is activated after all
            // the wiring above.
            foreach (GameObject root in new[] { savers, CaseEndPage, sequencerObject })
            {
                root.SetActive(true);
            }
        }

        /// <summary>A looping one-clip collection, as the bar's ambience assets are.</summary>
        public static AudioClipCollection Sound(string name)
        {
            // The collection is named after the requested name and plays in a loop.
            var collection = ScriptableObject.CreateInstance<AudioClipCollection>();
            collection.name = name;
            // 44100 samples at 44100 Hz in two channels, not streamed, gives a one-second clip.
            AudioClip clip = AudioClip.Create(name, 44100, 2, 44100, false);
            Inspector.Set(collection, "_playType", EPlayType.Looping);
            Inspector.Set(collection, "_audioClips", new List<AssetReferenceT<AudioClip>> { AssetRegistry.NewReference<AssetReferenceT<AudioClip>>(clip) });
            return collection;
        }

        /// <summary>
        /// Components added to an inactive object stay dormant until SetActive(true), which lets
        /// the builders set every field first.
        /// </summary>
        public static GameObject Inactive(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            return go;
        }

        public static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            // Passing false keeps the new object's local transform unchanged. The child stays
            // active itself, so it follows its parent's activation.
            go.transform.SetParent(parent.transform, false);
            return go;
        }
    }
}
