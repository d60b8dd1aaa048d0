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
    /// </summary>
    public class DayScene
    {
        public readonly Dictionary<int, Customer> Customers = new Dictionary<int, Customer>();
        public readonly Dictionary<int, Sprite> SeatSprites = new Dictionary<int, Sprite>();
        public readonly List<DefaultCalendar> Calendars = new List<DefaultCalendar>();
        public readonly DialogueDatabase Dialogue = ScriptableObject.CreateInstance<DialogueDatabase>();
        public readonly CustomerDatabase Database = ScriptableObject.CreateInstance<CustomerDatabase>();
        public readonly QuestionnaireDatabase Questionnaires = ScriptableObject.CreateInstance<QuestionnaireDatabase>();
        public Questionnaire Questionnaire;
        public const int DetectiveID = 9;

        /// <summary>The "submit the case anytime" button of the bar's menu, with its confirmation wired to it.</summary>
        public SubmitCaseAnytimeButton AddSubmitAnytimeButton(out UnityEngine.Events.UnityEvent confirm)
        {
            GameObject go = Inactive("SubmitCaseAnytime");
            go.AddComponent<UIButton>();
            var popUp = go.AddComponent<OpenPopUpButton>();
            var button = go.AddComponent<SubmitCaseAnytimeButton>();
            confirm = Inspector.Get<UnityEngine.Events.UnityEvent>(popUp, "_onConfirm") ?? new UnityEngine.Events.UnityEvent();
            Inspector.Set(popUp, "_onConfirm", confirm);
            confirm.AddPersistentListener(button, nameof(SubmitCaseAnytimeButton.SubmitCase));
            go.SetActive(true);
            return button;
        }

        public CalendarManager Manager;
        public CalendarSaver Saver;
        public CustomerLoader Loader;
        public CustomerSeater Seater;
        public CustomerEventStarter Events;
        public DialogueStarter Starter;
        public FinishUpDay Bell;
        public StartDayTweenSequence DayCard;
        public CalendarLuaMethods LuaMethods;
        public List<CustomerSeat> Seats = new List<CustomerSeat>();

        public DayScene()
        {
            Database.Objects = new IndexToCustomerAssetReferenceDictionary();
            Dialogue.actors.Add(new Actor { id = 1, Name = "Player", IsPlayer = true });
        }

        /// <summary>The real boot, up to the main menu.</summary>
        public static void Boot()
        {
            GameInit gameInit = BootScene.Build();
            EngineLoop.RunUntil(() => gameInit == null, 60 * 60);
        }

        /// <summary>A customer asset in the database, with a seating sprite for its seat and a one-line conversation.</summary>
        public Customer AddCustomer(int id, string nameId, ESeat seat = ESeat.DefaultSeat)
        {
            var customer = ScriptableObject.CreateInstance<Customer>();
            customer.name = nameId;
            Inspector.Set(customer, "_customerID", id);
            Inspector.Set(customer, "_customerNameID", nameId);
            Inspector.Set(customer, "_seat", seat);
            foreach (string field in new[] { "_profileSprite", "_suspectProfileSprite", "_indicatorSprite", "_saveSprite" })
            {
                Inspector.Set(customer, field, new AssetReferenceSprite());
            }
            var sprite = new Sprite { name = nameId + "Seated" };
            SeatSprites[id] = sprite;
            for (int i = 0; i < 3; i++)
            {
                customer.SeatingSprites[(ESeat)i] = AssetRegistry.NewReference<AssetReferenceSprite>(sprite);
            }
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
            string nameId = Customers[id].CustomerNameID;
            var database = ScriptableObject.CreateInstance<DialogueDatabase>();
            database.actors.Add(new Actor { id = 1, Name = "Player", IsPlayer = true });
            database.actors.Add(new Actor { id = 2, Name = nameId });
            var conversation = new Conversation { id = id, Title = nameId, ActorID = 1, ConversantID = 2 };
            var start = new DialogueEntry { id = 0, conversationID = id, ActorID = 1, ConversantID = 2, Sequence = "None()" };
            conversation.dialogueEntries.Add(start);
            DialogueEntry previous = start;
            for (int i = 0; i < lines.Length; i++)
            {
                var entry = new DialogueEntry { id = i + 1, conversationID = id, ActorID = 2, ConversantID = 1, DialogueText = lines[i].text, nodeType = lines[i].type };
                previous.outgoingLinks.Add(new Link(id, previous.id, id, entry.id));
                conversation.dialogueEntries.Add(entry);
                previous = entry;
            }
            database.conversations.Add(conversation);
            string path = $"Assets/Data/Data_Case0/Data_Case0{nameId}/Case0{nameId}.";
            AssetRegistry.Register(path + "asset", database);
            AssetRegistry.Register(path + "prefab", new GameObject(nameId + "Localization"));
            return conversation;
        }

        /// <summary>The player rings the bell (the selector's interaction with it).</summary>
        public void RingBell() => Bell.GetComponent<GameObjectSelectable>().Interact();

        /// <summary>The line the dialogue UI shows now, or null.</summary>
        public string ShownLine => Subtitles.isOpen ? Subtitles.subtitleText.text : null;

        public StandardUISubtitlePanel Subtitles;

        /// <summary>A calendar whose days list, per day, the bar customers (id, day info) and the events (id, event info).</summary>
        public DefaultCalendar AddCalendar(params DefaultDay[] days)
        {
            var calendar = ScriptableObject.CreateInstance<DefaultCalendar>();
            calendar.Days = new List<DefaultDay>(days);
            var questionnaire = ScriptableObject.CreateInstance<QuestionnaireData>();
            Inspector.Set(questionnaire, "_detectiveID", DetectiveID);
            questionnaire.name = "Case" + Calendars.Count;
            Questionnaires.QuestionnairePerCase.Add(AssetRegistry.NewReference<AssetReferenceT<QuestionnaireData>>(questionnaire));
            Calendars.Add(calendar);
            return calendar;
        }

        public DefaultDay Day(params (int id, object info)[] customers)
        {
            var day = new DefaultDay();
            foreach ((int id, object info) in customers)
            {
                if (info is EventInfo eventInfo)
                {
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
            AssetRegistry.RegisterScene(SceneLoader.DIALOGUESCENE_NAME, _ => Build());
            AssetRegistry.RegisterScene(SceneLoader.HOMESCENE_NAME);
            AssetRegistry.RegisterScene(SceneLoader.CASEENDSCENE_NAME);
            SaveSystem.LoadScene(SceneLoader.DIALOGUESCENE_NAME);
            EngineLoop.RunUntil(() => Manager != null && Saver.AllCalendarData != null && !LoadingScreen.IsOpen, 60 * 30);
        }

        private void Build()
        {
            Seats.Clear();
            var calendarRefs = new List<AssetReferenceT<DefaultCalendar>>();
            Calendars.ForEach(c => calendarRefs.Add(AssetRegistry.NewReference<AssetReferenceT<DefaultCalendar>>(c)));

            GameObject canvas = Inactive("Main Canvas");
            canvas.AddComponent<Canvas>();
            canvas.AddComponent<UIWindowStack>();
            Inspector.Set(canvas.AddComponent<UICanvas>(), "_canvasType", ECanvasType.Main);

            GameObject dialogueManager = Inactive("Dialogue Manager");
            var controller = dialogueManager.AddComponent<DialogueSystemController>();
            controller.initialDatabase = Dialogue;
            controller.displaySettings.subtitleSettings.continueButton = ContinueButtonMode.Always;
            GameObject ui = Child(dialogueManager, "Dialogue UI");
            var dialogueUI = ui.AddComponent<StandardDialogueUI>();
            GameObject main = Child(ui, "Main");
            dialogueUI.conversationUIElements.mainPanel = main.AddComponent<UIPanel>();
            GameObject panel = Child(main, "Subtitle");
            Subtitles = panel.AddComponent<StandardUISubtitlePanel>();
            Subtitles.subtitleText = new UITextField(Child(panel, "Text").AddComponent<TMPro.TextMeshProUGUI>());
            dialogueUI.conversationUIElements.defaultNPCSubtitlePanel = Subtitles;
            dialogueUI.conversationUIElements.defaultPCSubtitlePanel = Subtitles;

            GameObject savers = Inactive("Savers");
            Saver = Child(savers, "Calendar").AddComponent<CalendarSaver>();
            var customerSaver = Child(savers, "Customers").AddComponent<CustomerSaver>();
            var activeSaver = Child(savers, "ActiveCustomer").AddComponent<ActiveCustomerSaver>();
            activeSaver.CurrentActiveCustomerData = new ActiveCustomerData();

            GameObject loaderObject = Inactive("CustomerLoader");
            Loader = loaderObject.AddComponent<CustomerLoader>();
            Inspector.Set(Loader, "_customerDatabaseAssetRef", AssetRegistry.NewReference<AssetReferenceT<CustomerDatabase>>(Database));
            Inspector.Set(customerSaver, "_customerLoader", Loader);

            GameObject fadeObject = Inactive("SeatingFade");
            var fade = fadeObject.AddComponent<CustomerSeatingFade>();
            Inspector.Set(fade, "_fadeIOImage", fadeObject.AddComponent<Image>());

            GameObject calendar = Inactive("Calendar");
            Events = calendar.AddComponent<CustomerEventStarter>();
            Manager = calendar.AddComponent<CalendarManager>();
            Inspector.Set(Manager, "_calendarSaver", Saver);
            Inspector.Set(Manager, "_customerLoader", Loader);
            Inspector.Set(Manager, "_customerSaver", customerSaver);
            Inspector.Set(Manager, "_customerSeatingFade", fade);
            Inspector.Set(Manager, "_activeCustomerSaver", activeSaver);
            Inspector.Set(Manager, "_calenders", calendarRefs);
            Inspector.Set(Saver, "_calendarManager", Manager);

            GameObject selectorObject = Inactive("Selector");
            var selector = selectorObject.AddComponent<GameObjectSelector>();
            Inspector.Set(selector, "_interactInputAction", InputActionReference.Create(new InputAction("Interact", InputActionType.Button)));

            GameObject dialogue = Inactive("DialogueStarter");
            var dialogueLoader = dialogue.AddComponent<DialogueLoader>();
            dialogue.AddComponent<DialogueEntryHelper>();
            Starter = dialogue.AddComponent<DialogueStarter>();
            Inspector.Set(dialogueLoader, "_calendarSaver", Saver);
            Inspector.Set(dialogueLoader, "_customerLoader", Loader);
            Inspector.Set(Starter, "_customerSaver", customerSaver);
            Inspector.Set(Starter, "_activeCustomerSaver", activeSaver);
            Inspector.Set(Starter, "_gameobjectSelector", selector);
            Inspector.Set(Starter, "_calendarSaver", Saver);
            Inspector.Set(Starter, "_customerLoader", Loader);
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
            Inspector.Set(talkingSeatObject.AddComponent<DialogueTalkingSeat>(), "_dialogueStarter", Starter);
            var talkingSeater = stage.AddComponent<DialogueTalkingSeater>();
            Inspector.Set(talkingSeater, "_talkingSeats", new List<DialogueTalkingSeat> { talkingSeatObject.GetComponent<DialogueTalkingSeat>() });
            Inspector.Set(talkingSeater, "_drinkVisual", Child(stage, "Drink").AddComponent<SpriteRenderer>());
            var endSequence = stage.AddComponent<EndConversationTweenSequence>();
            Inspector.Set(endSequence, "_stoolScrapeSfx", Sound("StoolScrape"));
            Inspector.Set(endSequence, "_talkingSeater", talkingSeater);
            var startSequence = stage.AddComponent<StartConversationTweenSequence>();
            Inspector.Set(startSequence, "_cameraController", cameraController);
            Inspector.Set(startSequence, "_walkSfx", Sound("Walk"));
            Inspector.Set(startSequence, "_stoolScrapeSfx", Sound("StoolScrape"));
            Inspector.Set(startSequence, "_talkingSeater", talkingSeater);
            Inspector.Set(startSequence, "_clueLoader", clues);
            Inspector.Set(startSequence, "_customerLoader", Loader);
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
            foreach (string field in new[] { "_barAmbience", "_highActivityBarAmbience", "_mediumActivityBarAmbience", "_lowActivityBarAmbience" })
            {
                Inspector.Set(Seater, field, Sound(field));
            }
            Inspector.Set(Starter, "_customerSeater", Seater);

            GameObject bell = Inactive("Bell");
            bell.AddComponent<SpriteRenderer>();
            bell.AddComponent<GameObjectSelectable>();
            bell.AddComponent<SwapMaterialOnSelected>();
            var toHome = bell.AddComponent<SceneLoadSequencer>();
            Inspector.Set(toHome, "_sceneToLoad", EScenetype.Home);
            Inspector.Set(toHome, "_fireOnStart", false);
            Inspector.Set(toHome, "_loadSequences", new List<Object>());
            Bell = bell.AddComponent<FinishUpDay>();
            Inspector.Set(Bell, "_loadHomePhaseScene", toHome);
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
            GameObject clueSaverObject = Child(savers, "UnlockedClues");
            var unlockedClues = clueSaverObject.AddComponent<UnlockedClues>();
            unlockedClues.Value = new List<Clue>();
            var clueSaver = clueSaverObject.AddComponent<UnlockedClueSaver>();
            Inspector.Set(clueSaver, "_unlockedClues", unlockedClues);
            Inspector.Set(clueSaver, "_dialogueStarter", Starter);
            Questionnaire = stage.AddComponent<Questionnaire>();
            Inspector.Set(Questionnaire, "_questionnaireDatabase", AssetRegistry.NewReference<AssetReferenceT<QuestionnaireDatabase>>(Questionnaires));
            Inspector.Set(Questionnaire, "_calendarSaver", Saver);
            var titleCard = card.AddComponent<StartCaseTweenSequence>();
            Inspector.Set(titleCard, "_questionnaire", Questionnaire);
            Inspector.Set(titleCard, "_calendarSaver", Saver);
            Inspector.Set(titleCard, "_cameraController", cameraController);
            Inspector.Set(titleCard, "_caseNumber", Child(cardPanel, "CaseNumber").AddComponent<I2.Loc.Localize>());
            Inspector.Set(titleCard, "_caseTitle", Child(cardPanel, "CaseTitle").AddComponent<I2.Loc.Localize>());
            Inspector.Set(DayCard, "_startCaseSequence", titleCard);
            Inspector.Set(DayCard, "_dayTransitionGroup", new ObjectDuration<CanvasGroup> { Object = cardPanel.AddComponent<CanvasGroup>() });
            Inspector.Set(DayCard, "_dayIndexLayout", new ObjectDuration<RectTransform> { Object = Child(cardPanel, "Index").AddComponent<RectTransform>() });
            Inspector.Set(DayCard, "_dayNameLayout", new ObjectDuration<RectTransform> { Object = Child(cardPanel, "Name").AddComponent<RectTransform>() });
            Inspector.Set(DayCard, "_currentDayIndexText", Child(cardPanel, "Today").AddComponent<TMPro.TextMeshProUGUI>());
            Inspector.Set(DayCard, "_previousDayIndexText", Child(cardPanel, "Yesterday").AddComponent<TMPro.TextMeshProUGUI>());
            Inspector.Set(DayCard, "_currentDayNameLoc", Child(cardPanel, "TodayName").AddComponent<I2.Loc.Localize>());
            Inspector.Set(DayCard, "_previousDayNameLoc", Child(cardPanel, "YesterdayName").AddComponent<I2.Loc.Localize>());

            // Coming in from the home phase starts the next day, as the bar's load sequence does.
            GameObject picker = Inactive("LoadSequencePicker");
            var fromHome = picker.AddComponent<LoadSequencer>();
            Inspector.Set(fromHome, "_fireOnStart", false);
            Inspector.Set(fromHome, "_loadSequences", new List<Object>());
            Inspector.Get<UnityEngine.Events.UnityEvent>(fromHome, "_onBeforeLoad").AddPersistentListener(Manager, nameof(CalendarManager.GoNextDay));
            Inspector.Set(picker.AddComponent<SceneLoadSequencePicker>(), "_fromHome", fromHome);

            foreach (GameObject root in new[] { picker, card, bell,  canvas, dialogueManager, savers, loaderObject, fadeObject, calendar, selectorObject, dialogue, stage, seaterObject })
            {
                root.SetActive(true);
            }
        }

        /// <summary>A looping one-clip collection, as the bar's ambience assets are.</summary>
        public static AudioClipCollection Sound(string name)
        {
            var collection = ScriptableObject.CreateInstance<AudioClipCollection>();
            collection.name = name;
            AudioClip clip = AudioClip.Create(name, 44100, 2, 44100, false);
            Inspector.Set(collection, "_playType", EPlayType.Looping);
            Inspector.Set(collection, "_audioClips", new List<AssetReferenceT<AudioClip>> { AssetRegistry.NewReference<AssetReferenceT<AudioClip>>(clip) });
            return collection;
        }

        public static GameObject Inactive(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            return go;
        }

        public static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }
    }
}
