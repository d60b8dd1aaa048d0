/*
 * Assembles a bar scene in code for tests. BuildScene creates each top-level object through Root,
 * so it starts inactive and is recorded in _roots. It then wires the components to one another by
 * field name with Inspector.Set. The Add* methods register customers, dialogue databases, clues
 * and extra UI with AssetRegistry or in the scene; customer calls and calls that make roots belong
 * before Start. Start activates the roots, puts the single DayData into fresh calendar data,
 * applies save data and runs EngineLoop until clues and customers have loaded. Talk, Choose and
 * Continue then drive a conversation through the selector, the response buttons and the continue
 * button, and each runs frames after its input.
 */
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using PixelCrushers;
using PixelCrushers.CustomEnum;
using PixelCrushers.DialogueSystem;
using Stubs.Addressables;
using Stubs.Engine;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Audio;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Game.Tests
{
    /// <summary>
    /// The bar (dialogue) scene's objects for the conversation jobs: the Dialogue Manager and its UI,
    /// DialogueStarter with its loader, entry helper, actions and Lua functions, the savers, the
    /// customer loader with a CustomerDatabase, the calendar manager, seater and bar seats, the
    /// talking seat, the start and end sequences, the selector and the camera. Customers and their
    /// dialogue databases are registered where the game loads them from; Start() then applies empty
    /// save data, as a scene load does, which starts the day and seats the day's customers.
    /// </summary>
    public class BarScene
    {
        /// <summary>
        /// The one case index used throughout. It forms the Data_Case folder, file and database
        /// names in RegisterDialogue and NewDialogue, and it is the index Start passes to
        /// AllCalendarData, so all of these stay in step when it changes.
        /// </summary>
        public const int CalendarIndex = 0;

        public DialogueSystemController DialogueSystem;
        public StandardUISubtitlePanel Subtitle;
        public StandardUIMenuPanel Menu;
        public DialogueStarter Starter;
        public DialogueAction Action;
        public DialogueActionSaver ActionSaver;
        public ActiveCustomerSaver ActiveSaver;
        public CalendarSaver CalendarSaver;
        public CustomerLoader CustomerLoader;
        public CustomerSeater Seater;
        public CustomerEventStarter EventStarter;
        public CalendarManager CalendarManager;
        public ClueLoader ClueLoader;
        public DialogueTalkingSeat TalkingSeat;
        public CameraController Camera;
        public GameObjectSelector Selector;
        public InputAction Interact;
        public List<Seat> Seats = new List<Seat>();
        public AudioClipCollection Sfx;
        public LanguageSource Languages;
        public StatisticsTracker Statistics;
        public UnlockedClues UnlockedClues;
        public UnlockedClueSaver ClueSaver;
        /// <summary>
        /// Copied into the single CalendarData only when Start builds it, so a test must change it
        /// before calling Start for the new value to take effect.
        /// </summary>
        public int ComputerUnlockDay = 99;

        /// <summary>
        /// Becomes the Dialogue Manager's initial database in BuildDialogueManager. AddClue appends
        /// its clue items here, numbering them from 1.
        /// </summary>
        private readonly DialogueDatabase _defaultDatabase = ScriptableObject.CreateInstance<DialogueDatabase>();
        /// <summary>
        /// Its Objects dictionary is created in BuildScene, so AddCustomer and AddProfile work only
        /// on a scene made by Build. Keys are customer ids, and reusing an id replaces the earlier
        /// reference.
        /// </summary>
        private readonly CustomerDatabase _customerDatabase = ScriptableObject.CreateInstance<CustomerDatabase>();
        /// <summary>
        /// The only day in the calendar. AddCustomer appends to Customers and DayMoodSeat together,
        /// so index i of both lists describes the same customer. Start places this same object in
        /// the calendar and waits for every id in Customers to load.
        /// </summary>
        private readonly DayData _day = new DayData();
        /// <summary>
        /// Every object made through Root, all kept inactive until Start activates them. Roots made
        /// after Start are not in the list when it runs, so they stay inactive.
        /// </summary>
        private readonly List<GameObject> _roots = new List<GameObject>();

        /// <summary>
        /// Builds a new array from the menu's instantiated buttons each time it is read, so it must
        /// be read again after each step of a conversation.
        /// </summary>
        public StandardUIResponseButton[] Responses => Menu.instantiatedButtons.ToArray();
        public string SubtitleText => Subtitle.subtitleText.text;

        /// <summary>
        /// The scene is fully built before it is returned. seatCount bar seats are made, named
        /// Seat0 up to Seat(seatCount-1), with ESeat values 0 up to seatCount-1.
        /// </summary>
        public static BarScene Build(int seatCount = 2)
        {
            var bar = new BarScene();
            bar.BuildScene(seatCount);
            return bar;
        }

        /// <summary>
        /// A customer asset in the database, seated on the given seat today, with the dialogue
        /// database (and its localization prefab) at the path DialogueLoader loads.
        /// </summary>
        public Customer AddCustomer(int id, string nameId, ESeat seat, DialogueDatabase dialogue, bool canBeSpokenTo = true)
        {
            Customer customer = NewCustomer(id, nameId);
            // Keyed by id, so calling AddCustomer twice with one id replaces the database entry
            // but still appends a second entry for the day.
            _customerDatabase.Objects[id] = AssetRegistry.NewReference<AssetReferenceT<Customer>>(customer);
            RegisterDialogue(nameId, dialogue);
            // Customers and DayMoodSeat grow in step, so the seat and speak flag added next belong
            // to this id.
            _day.Customers.Add(id);
            _day.DayMoodSeat.Add(new DayInfo { Seat = seat, CanBeSpokenTo = canBeSpokenTo });
            return customer;
        }

        public static Customer NewCustomer(int id, string nameId)
        {
            // Private fields are written by name. The four sprite references get an empty address,
            // and only the Normal expression gets a registered sprite, named nameId plus "Normal"
            // (for "Bob", that is "BobNormal").
            var customer = ScriptableObject.CreateInstance<Customer>();
            customer.name = nameId;
            Inspector.Set(customer, "_customerID", id);
            Inspector.Set(customer, "_customerNameID", nameId);
            Inspector.Set(customer, "_trueName", new LocalizedString { mTerm = nameId });
            foreach (string field in new[] { "_profileSprite", "_suspectProfileSprite", "_indicatorSprite", "_saveSprite" })
            {
                Inspector.Set(customer, field, new AssetReferenceSprite(""));
            }
            Inspector.Get<ExpressionToSpriteDictionary>(customer, "_talkingSprites")[EExpression.Normal] = AssetRegistry.NewReference<AssetReferenceSprite>(new Sprite { name = nameId + "Normal" });
            return customer;
        }

        public static void RegisterDialogue(string nameId, DialogueDatabase dialogue)
        {
            // With CalendarIndex 0 and nameId "Bob", the prefix is
            // "Assets/Data/Data_Case0/Data_Case0Bob/Case0Bob.". The database is registered at that
            // prefix plus "asset", and a new object holding a LanguageSource at that prefix plus
            // "prefab".
            string path = $"Assets/Data/Data_Case{CalendarIndex}/Data_Case{CalendarIndex}{nameId}/Case{CalendarIndex}{nameId}.";
            // The localization object is not made through Root, so it is active from the start and
            // Start never touches it.
            var localization = new GameObject(nameId + "Localization");
            localization.AddComponent<LanguageSource>();
            AssetRegistry.Register(path + "asset", dialogue);
            AssetRegistry.Register(path + "prefab", localization);
        }

        /// <summary>A clue item in the default database, loaded by ClueLoader when the day starts.</summary>
        public Clue AddClue(string itemName, int id)
        {
            var clue = ScriptableObject.CreateInstance<Clue>();
            clue.name = itemName;
            // Id is written through its backing field rather than through the property.
            Inspector.Set(clue, "<Id>k__BackingField", id);
            Inspector.Set(clue, "_name", new LocalizedString { mTerm = itemName });
            // Item ids follow the item count, whatever Clue id was passed: the first clue added
            // gets item id 1, the second gets 2.
            var item = new Item { id = _defaultDatabase.items.Count + 1 };
            item.fields.Add(new Field("Name", itemName, FieldType.Text));
            // The reference field holds the string RegisterWithNewGuid returns for the clue. It is
            // stored under ClueLoader's own constant for the field name.
            item.fields.Add(new Field(ClueLoader.CLUE_REFERENCE_ITEM_FIELD_NAME, AssetRegistry.RegisterWithNewGuid(clue), FieldType.Text));
            _defaultDatabase.items.Add(item);
            return clue;
        }

        /// <summary>
        /// A dialogue database with the player (actor 1) and the customer (actor 2) and one
        /// conversation titled after the customer, whose START entry leads to entry 1.
        /// </summary>
        public static DialogueDatabase NewDialogue(string nameId)
        {
            var db = ScriptableObject.CreateInstance<DialogueDatabase>();
            // The name "Case" plus CalendarIndex plus nameId matches the file name that
            // RegisterDialogue registers it under.
            db.name = "Case" + CalendarIndex + nameId;
            db.actors.Add(new Actor { id = 1, Name = "Player", IsPlayer = true });
            db.actors.Add(new Actor { id = 2, Name = nameId });
            // ActorID 1 and ConversantID 2 match the two actors above and the ids that Line
            // assigns to its entries.
            var conversation = new Conversation { id = 1, Title = nameId, ActorID = 1, ConversantID = 2 };
            db.conversations.Add(conversation);
            // Entry 0 is a player entry with no text that links to entry 1, and its "None()"
            // sequence does nothing. Tests therefore add entry 1 themselves with Line.
            Line(db, 0, true, string.Empty, 1).Sequence = "None()";
            return db;
        }

        /// <summary>An entry spoken by the customer, or by the player (a response), linking to the given entries.</summary>
        public static DialogueEntry Line(DialogueDatabase db, int id, bool player, string text, params int[] links)
        {
            // Line always uses the first conversation and conversation id 1, so db should come
            // from NewDialogue. An empty conversation list throws at this line.
            Conversation conversation = db.conversations[0];
            // When player is true, actor 1 speaks to actor 2; when false, the reverse. Entry ids
            // are not checked, so a repeated id adds a second entry with the same id.
            var entry = new DialogueEntry { id = id, conversationID = 1, ActorID = player ? 1 : 2, ConversantID = player ? 2 : 1, DialogueText = text };
            foreach (int link in links)
            {
                // Each link runs from this entry to the given entry id in conversation 1, and
                // links are kept in the order passed.
                entry.outgoingLinks.Add(new Link(1, id, 1, link));
            }
            conversation.dialogueEntries.Add(entry);
            return entry;
        }

        /// <summary>Wakes the scene, then applies empty save data as a scene load does: the day starts and its customers sit down.</summary>
        public void Start(SavedGameData saved = null)
        {
            // Activating the roots wakes their components only now, after every field has been
            // set. Children follow their root unless they were made inactive themselves.
            foreach (GameObject root in _roots)
            {
                root.SetActive(true);
            }
            // Calendar data is rebuilt on every Start from CalendarIndex, holding one calendar
            // with ComputerUnlockDay and _day.
            CalendarSaver.AllCalendarData = new AllCalendarData(CalendarManager, CalendarIndex);
            CalendarSaver.AllCalendarData.Calendars.Add(new CalendarData { ComputerUnlockDay = ComputerUnlockDay, Days = new List<DayData> { _day } });
            // One frame runs before the save data is applied, so the components woken above have
            // started first.
            EngineLoop.RunFrame();
            // A null argument is replaced by an empty SavedGameData; data a test passes in is
            // applied as given.
            SaveSystem.ApplySavedGameData(saved ?? new SavedGameData());
            // Waits until ClueLoader reports it has finished and every id in _day.Customers is a
            // key in CustomerLoader.Customers, with 600 as RunUntil's limit. With no customers the
            // second condition holds at once, so only the clues are waited for.
            EngineLoop.RunUntil(() => ClueLoader.IsLoadFinished() && _day.Customers.TrueForAll(id => CustomerLoader.Customers.ContainsKey(id)), 600);
            // One more second of engine time passes after loading, before control returns to the
            // test.
            EngineLoop.RunSeconds(1f);
        }

        public UIButton AddServeButton()
        {
            GameObject serve = new GameObject("Serve");
            // The object is inactive while ServeButton is added, so the tooltip field is set
            // before ServeButton wakes on SetActive(true).
            serve.SetActive(false);
            serve.AddComponent<UIButton>();
            // The disabled tooltip is a Button on a child object named "Tooltip".
            Inspector.Set(serve.AddComponent<ServeButton>(), "_disabledTooltip", Child(serve, "Tooltip").AddComponent<Button>());
            serve.SetActive(true);
            return serve.GetComponent<UIButton>();
        }

        public UIButton AddLeaveButton()
        {
            GameObject leave = new GameObject("Leave");
            // Only LeaveButton is added here. The returned UIButton is whatever UIButton the
            // object holds after that; the object is active and is not a root.
            leave.AddComponent<LeaveButton>();
            return leave.GetComponent<UIButton>();
        }

        /// <summary>
        /// The bar computer: its own customer (not in the database) and dialogue, its start and
        /// end sequences with the computer background and the fade screen.
        /// </summary>
        public DialogueComputer AddComputer(Customer customer, DialogueDatabase dialogue, out GameObject background)
        {
            // The computer's dialogue uses the same path scheme as a customer's, under its
            // CustomerNameID, while the customer itself stays out of _customerDatabase.
            RegisterDialogue(customer.CustomerNameID, dialogue);
            GameObject root = Root("Computer");
            background = Child(root, "ComputerBackground");
            // The computer background starts hidden and is handed back to the test through the out
            // parameter.
            background.SetActive(false);
            GameObject fade = Child(root, "Fade");
            var fadeScreen = fade.AddComponent<CustomerSeatingFade>();
            Inspector.Set(fadeScreen, "_fadeIOImage", fade.AddComponent<Image>());
            var start = root.AddComponent<StartComputerConversationTweenSequence>();
            // Both sequences share the background, the fade screen and Sfx; only the start
            // sequence gets the camera controller.
            Set(start, ("_computerBackground", background), ("_fadeScreen", fadeScreen), ("_cameraController", Camera), ("_walkSfx", Sfx));
            var end = root.AddComponent<EndComputerConversationTweenSequence>();
            Set(end, ("_computerBackground", background), ("_fadeScreen", fadeScreen), ("_walkSfx", Sfx));
            var computer = root.AddComponent<DialogueComputer>();
            Set(computer, ("_dialogueStarter", Starter), ("_dialogueLoader", Starter.GetComponent<DialogueLoader>()), ("_startComputerConversationSequence", start),
                ("_endComputerConversationSequence", end), ("_gameobjectSelector", Selector), ("_customerRef", AssetRegistry.NewReference<AssetReferenceT<Customer>>(customer)));
            // GameObjectSelectable is not added explicitly. The code relies on it being present
            // after the components above and places it in the "Computer" group.
            Inspector.Set(root.GetComponent<GameObjectSelectable>(), "_groupId", "Computer");
            // The starter is pointed back at this computer, so the two reference each other.
            Inspector.Set(Starter, "_dialogueComputer", computer);
            return computer;
        }

        /// <summary>A group table's eavesdrop seat over the given bar seats; it goes next in the seat list, so build the seats before its number.</summary>
        public EavesdropSeat AddEavesdropSeat(ESeat seatNumber, params int[] linkedSeats)
        {
            // The seat object is created under the seater, then moved under a new ParallaxLayer
            // root at x = 6. That layer is a Root, so it is inactive until Start.
            GameObject seatObject = Child(Seater.gameObject, seatNumber.ToString());
            var seat = seatObject.AddComponent<EavesdropSeat>();
            var layer = Root("Layer").AddComponent<ParallaxLayer>();
            seatObject.transform.SetParent(layer.transform, false);
            seatObject.transform.position = new Vector3(6f, 0f, 0f);
            var start = seatObject.AddComponent<StartEavesdropTweenSequence>();
            Inspector.Set(start, "_cameraController", Camera);
            var end = seatObject.AddComponent<EndEavesdropTweenSequence>();
            Set(end, ("_cameraController", Camera), ("_barSeater", Seater));
            // linkedSeats are indexes into Seats, cast to CustomerSeat. The seats must already
            // exist, or the list index throws.
            Set(seat, ("_seatNumber", seatNumber), ("_calendarManager", CalendarManager), ("_customerEventStarter", EventStarter), ("_dialogueStarter", Starter),
                ("_linkedSeats", linkedSeats.Select(i => (CustomerSeat)Seats[i]).ToList()),
                ("_startEavesdropSequence", start), ("_endEavesdropSequence", end), ("_layer", layer), ("_statisticsTracker", Statistics), ("_yOffset", 0.5f));
            Set(seatObject.GetComponent<GameObjectSelectable>(), ("_groupId", "Eavesdrop"), ("_gameObjectSelector", Selector));
            // Appended after the bar seats, so with the default two seats the first eavesdrop seat
            // lands at index 2 of Seats.
            Seats.Add(seat);
            return seat;
        }

        /// <summary>The handout window the dialogue shows its handouts in.</summary>
        public HandoutLoader AddHandoutLoader(out Image image)
        {
            // The window starts hidden; the HandoutLoader on the root holds the window and the
            // image returned through the out parameter.
            GameObject root = Root("Handout");
            GameObject window = Child(root, "HandoutWindow");
            window.SetActive(false);
            image = Child(window, "Image").AddComponent<Image>();
            var loader = root.AddComponent<HandoutLoader>();
            Set(loader, ("_dialogueStarter", Starter), ("_handoutObject", window), ("_handoutImage", image));
            return loader;
        }

        /// <summary>The notebook's clue page, with its give-clue pop-up (a window prefab on the main canvas).</summary>
        public NotebookClues AddNotebook()
        {
            // The pop-up is neither a root nor hidden. Only a registered reference to it goes into
            // PopUpData.
            GameObject popup = new GameObject("GiveCluePopUp");
            popup.AddComponent<UIWindow>();
            var popUpData = new PopUpData();
            Set(popUpData, ("_windowAssetRef", AssetRegistry.NewReference<AssetReferenceT<GameObject>>(popup)),
                ("_title", new LocalizedString { mTerm = "Give clue" }), ("_message", new LocalizedString { mTerm = "Show <clue> to <customer>?" }));
            GameObject notebook = new GameObject("NotebookClues");
            // Made inactive and never activated here, so NotebookClues wakes only when the caller
            // activates it, after its pop-up field is set. It is also not a root.
            notebook.SetActive(false);
            var clues = notebook.AddComponent<NotebookClues>();
            Inspector.Set(clues, "_giveCluePopup", popUpData);
            return clues;
        }

        /// <summary>A customer asset in the database only: not seated today, known from a save.</summary>
        public Customer AddProfile(int id, string nameId)
        {
            // Unlike AddCustomer, nothing is added to _day and no dialogue database is registered.
            Customer customer = NewCustomer(id, nameId);
            _customerDatabase.Objects[id] = AssetRegistry.NewReference<AssetReferenceT<Customer>>(customer);
            return customer;
        }

        /// <summary>The case's questionnaire (loaded for the saved case) with the objective tips, and the Lua functions' link to it.</summary>
        public QuestionnaireData AddTips(params string[] tips)
        {
            var data = ScriptableObject.CreateInstance<QuestionnaireData>();
            // Each tip string is converted to a LocalizedString, keeping the order given.
            Inspector.Set(data, "_tipCurrentObjective", tips.Select(tip => (LocalizedString)tip).ToList());
            var database = ScriptableObject.CreateInstance<QuestionnaireDatabase>();
            // The questionnaire database holds this questionnaire as its only per-case entry.
            database.QuestionnairePerCase.Add(AssetRegistry.NewReference<AssetReferenceT<QuestionnaireData>>(data));
            var questionnaire = Root("Questionnaire").AddComponent<Questionnaire>();
            Set(questionnaire, ("_questionnaireDatabase", AssetRegistry.NewReference<AssetReferenceT<QuestionnaireDatabase>>(database)), ("_calendarSaver", CalendarSaver));
            // The Lua functions on the starter's object reach the questionnaire through this
            // field.
            Inspector.Set(Starter.GetComponent<DialogueLuaFunctions>(), "_questionnaire", questionnaire);
            return data;
        }

        /// <summary>The buttons on the main canvas that open the notebook onto a tab, and the tab-cycle input.</summary>
        public sealed class NotebookButtons
        {
            public UIButton OpenProfiles;
            public UIButton OpenClues;
            public InputAction Cycle;
        }

        /// <summary>
        /// The notebook window prefab (UIWindow, Notebook, tab cycling; tab buttons "ProfilesTabButton",
        /// "CluesTabButton", "TipsTabButton", a "Close" button) with its tabs: Profiles (a 1x2 paged grid of profile cards, the
        /// ProfileLoader), SpecificProfile (a profile card with one favourite slot, previous and next) and Clues
        /// (the clue details with the give button, its selection and NotebookClues with the give pop-up) and Tips
        /// (the current objective; needs AddTips) and Case (the case file "Date"/"Victim"/"Charge"/"District", the "Newspaper" with its
        /// replay button, and the met "Suspects", each a card with its "Motive"/"Evidence"/"Defence" clues and a "Stamp"; needs AddTips). Cycling runs Clues - Profiles - Clues; right of Clues is Locked.
        /// Also the scene's ClueDataCreator.
        /// </summary>
        public NotebookButtons AddNotebookWindow()
        {
            ClueScene.UIBase();
            // Everything under Prefabs stays inactive. The window, the cards, the pop-up button
            // and the pop-up are templates reached through registered references, not live
            // objects.
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            GameObject window = UiChild(prefabs, "Notebook");
            window.AddComponent<UIWindow>();
            var notebook = window.AddComponent<Notebook>();
            var cycle = new InputAction("NotebookCycle", InputActionType.Value);
            var cycler = window.AddComponent<InputSelectableGroupCycle>();
            Inspector.Set(cycler, "_cycleInput", InputActionReference.Create(cycle));
            // Each tab gets the notebook, its own tab value, the shared cycler, and the tabs
            // reached by cycling left and right from it.
            GameObject Tab(ENotebookTab tab, ENotebookTab left, ENotebookTab right)
            {
                GameObject tabObject = UiChild(window, tab.ToString());
                Set(tabObject.AddComponent<NotebookTab>(), ("_notebook", notebook), ("_tab", tab), ("_groupedInputCycle", cycler), ("_leftTab", left), ("_rightTab", right));
                return tabObject;
            }
            // A profile card holds a button, a name text, an "Unfound" label for a drink not yet
            // found, and exactly one favourite slot.
            GameObject Card(GameObject parent, string name)
            {
                GameObject card = UiChild(parent, name);
                Set(card.AddComponent<ProfileUI>(), ("_button", card.AddComponent<UIButton>()), ("_profileName", UiChild(card, "Name").AddComponent<Localize>()),
                    ("_unfoundFavouriteDrinkName", (LocalizedString)"Unfound"), ("_foundFavouriteDrinkNames", new[] { UiChild(UiChild(card, "Favourites"), "Favourite").AddComponent<Localize>() }));
                return card;
            }
            UIButton Button(GameObject parent, string name)
            {
                return UiChild(parent, name).AddComponent<UIButton>();
            }

            GameObject profiles = Tab(ENotebookTab.Profiles, ENotebookTab.Clues, ENotebookTab.Clues);
            // SpecificProfile leads left back to Profiles and right to Clues.
            GameObject specific = Tab(ENotebookTab.SpecificProfile, ENotebookTab.Profiles, ENotebookTab.Clues);
            GameObject clues = Tab(ENotebookTab.Clues, ENotebookTab.Profiles, ENotebookTab.Locked);
            GameObject rows = UiChild(profiles, "Rows");
            GameObject row = UiChild(rows, "Row0");
            UiChild(row, "Entry0").AddComponent<GridEntry>();
            UiChild(row, "Entry1").AddComponent<GridEntry>();
            GameObject grid = UiChild(profiles, "Grid");
            // One row of two columns matches Row0 with its Entry0 and Entry1. The Card template
            // fills empty cells.
            Set(grid.AddComponent<UIGrid>(), ("_rowCount", 1), ("_columnCount", 2), ("_parentLayoutGroup", rows.AddComponent<VerticalLayoutGroup>()), ("_emptyAttachment", Card(prefabs, "Card")));
            var populator = grid.AddComponent<ProfileGridPopulator>();
            Set(populator, ("_nextPageButton", Button(profiles, "NextPage")), ("_previousPageButton", Button(profiles, "PreviousPage")));
            // ProfileLoader pages the grid with the grid's NextPage and PreviousPage buttons, and
            // pages the single card in SpecificProfile with NextProfile and PreviousProfile.
            // ClueScene.Recipes(3) supplies its recipe database reference.
            Set(profiles.AddComponent<ProfileLoader>(), ("_profileGridPopulator", populator), ("_ui", Card(specific, "Profile").GetComponent<ProfileUI>()), ("_notebook", notebook),
                ("_recipeDatabaseReference", ClueScene.Recipes(3)), ("_nextPageButton", Button(specific, "NextProfile")), ("_previousPageButton", Button(specific, "PreviousProfile")));

            GameObject details = ClueScene.ClueObject();
            details.name = "Details";
            // The clue details come from ClueScene.ClueObject, renamed and moved under the Clues
            // tab. "Given" is their marker.
            details.transform.SetParent(clues.transform, false);
            GameObject give = UiChild(details, "GiveClueButton");
            var giveButton = give.AddComponent<GiveClueButton>();
            Set(details.GetComponent<ClueUI>(), ("_giveClueButton", giveButton), ("_givenIndicator", UiChild(details, "Given")), ("_disableOnStart", true));
            var selection = clues.AddComponent<ClueUISelection>();
            Set(selection, ("_clueUI", details.GetComponent<ClueUI>()), ("_notebook", notebook));
            GameObject popUpButton = UiChild(prefabs, "PopUpButton");
            Inspector.Set(popUpButton.AddComponent<UIPopUpButton>(), "_buttonText", popUpButton.AddComponent<Localize>());
            GameObject popUp = UiChild(prefabs, "GiveCluePopUp");
            popUp.SetActive(false);
            // The pop-up window builds its buttons from the PopUpButton template under its
            // "Buttons" child.
            Set(popUp.AddComponent<UIPopUpWindow>(), ("_buttonPrefab", AssetRegistry.NewReference<AssetReference>(popUpButton)), ("_buttonParent", UiChild(popUp, "Buttons").transform));
            var popUpData = new PopUpData();
            // Unlike the PopUpData in AddNotebook, this one lists "Give" and "Cancel" as button
            // labels.
            Set(popUpData, ("_windowAssetRef", AssetRegistry.NewReference<AssetReferenceT<GameObject>>(popUp)), ("_title", (LocalizedString)"Give clue"),
                ("_message", (LocalizedString)"Show <clue> to <customer>?"), ("_buttonsString", new List<LocalizedString> { "Give", "Cancel" }));
            var notebookClues = clues.AddComponent<NotebookClues>();
            Set(notebookClues, ("_selection", selection), ("_giveCluePopup", popUpData));
            Inspector.Set(giveButton, "_notebookClues", notebookClues);
            // Pressing the give object's UIButton calls OpenPresentPopup through a persistent
            // listener added to _onPressed.
            Inspector.Get<UnityEngine.Events.UnityEvent>(give.GetComponent<UIButton>(), "_onPressed").AddPersistentListener(giveButton, nameof(GiveClueButton.OpenPresentPopup));
            // Activated only after its fields are set. It sits under the inactive Prefabs object,
            // so it stays inactive in the hierarchy.
            details.SetActive(true);

            GameObject tips = Tab(ENotebookTab.Tips, ENotebookTab.Clues, ENotebookTab.Profiles);
            Inspector.Set(tips.AddComponent<TipsInfo>(), "_currentObjective", UiChild(tips, "Objective").AddComponent<Localize>());
            GameObject caseTab = Tab(ENotebookTab.Case, ENotebookTab.Profiles, ENotebookTab.Clues);
            Localize Text(GameObject parent, string name) => UiChild(parent, name).AddComponent<Localize>();
            Set(caseTab.AddComponent<CaseInfo>(), ("_date", Text(caseTab, "Date")), ("_victimName", Text(caseTab, "Victim")), ("_charge", Text(caseTab, "Charge")),
                ("_district", Text(caseTab, "District")));
            GameObject newspaper = UiChild(caseTab, "Newspaper");
            Set(newspaper.AddComponent<NewspaperInfo>(), ("_title", Text(newspaper, "Title")), ("_date", Text(newspaper, "Date")), ("_bodyText", Text(newspaper, "Body")),
                ("_bodyImage", UiChild(newspaper, "Cover").AddComponent<Image>()), ("_playCutsceneButton", Button(newspaper, "Replay").gameObject.AddComponent<PlayCutsceneButton>()));
            // The suspect template starts as a profile card, then gains three clue slots and a
            // stamp. It reaches CaseSuspectPopulator as a reference, with "Suspects" as the list
            // parent.
            GameObject suspect = Card(prefabs, "Suspect");
            ClueUI SuspectClue(string name)
            {
                GameObject clue = ClueScene.ClueObject();
                clue.name = name;
                clue.transform.SetParent(suspect.transform, false);
                clue.SetActive(true);
                return clue.GetComponent<ClueUI>();
            }
            Set(suspect.AddComponent<CaseSuspect>(), ("_profileUI", suspect.GetComponent<ProfileUI>()), ("_defenceStamp", UiChild(suspect, "Stamp")),
                ("_clues", new[] { SuspectClue("Motive"), SuspectClue("Evidence"), SuspectClue("Defence") }));
            Set(caseTab.AddComponent<CaseSuspectPopulator>(), ("_suspectListParent", UiChild(caseTab, "Suspects").transform),
                ("_suspectPrefab", AssetRegistry.NewReference<AssetReferenceT<GameObject>>(suspect)));
            // Four tab buttons, each with an "Active" child as its active visual. The Close button
            // is added separately.
            foreach ((ENotebookTab tab, string name) in new[] { (ENotebookTab.Profiles, "ProfilesTabButton"), (ENotebookTab.Clues, "CluesTabButton"), (ENotebookTab.Tips, "TipsTabButton"),
                (ENotebookTab.Case, "CaseTabButton") })
            {
                GameObject tabButton = Button(window, name).gameObject;
                Set(tabButton.AddComponent<OpenNotebookTabButton>(), ("_tabToOpen", tab), ("_notebook", notebook), ("_activeVisual", UiChild(tabButton, "Active")));
            }
            Inspector.Set(Button(window, "Close").gameObject.AddComponent<CloseNotebookButton>(), "_notebook", notebook);

            // ClueDataCreator is a Root, so it wakes at Start with the unlocked clues, their saver
            // and ClueScene's combinations.
            Set(Root("ClueDataCreator").AddComponent<ClueDataCreator>(), ("_unlockedClues", UnlockedClues), ("_unlockedClueSaver", ClueSaver),
                ("_clueCombinationAssetReference", ClueScene.Combinations()));
            var windowReference = AssetRegistry.NewReference<AssetReferenceT<GameObject>>(window);
            // Each opener is its own Root holding the window reference and the tab to open onto.
            // Only the Profiles and Clues openers are made.
            UIButton Opener(ENotebookTab tab)
            {
                var opener = Root("OpenNotebook" + tab).AddComponent<OpenNotebookButton>();
                Set(opener, ("_windowReference", windowReference), ("_tabToOpenOnto", tab));
                return opener.GetComponent<UIButton>();
            }
            // Cycle is the same action the cycler reads, so a test can drive tab cycling through
            // it.
            return new NotebookButtons { OpenProfiles = Opener(ENotebookTab.Profiles), OpenClues = Opener(ENotebookTab.Clues), Cycle = cycle };
        }

        /// <summary>Selects the seat and presses the interact action, as the player does with a gamepad.</summary>
        public void Talk(Seat seat)
        {
            // Selecting the seat first makes the interact press act on it.
            Selector.SetSelected(seat.GetComponent<GameObjectSelectable>());
            InputSimulator.Perform(Interact);
        }

        public void Choose(string responseText)
        {
            // Picks the first response whose text matches exactly. If none matches, Assert throws
            // an XunitException naming the text.
            StandardUIResponseButton button = System.Array.Find(Responses, b => b.text == responseText);
            Assert(button != null, "no response " + responseText);
            button.button.onClick.Invoke();
            // Three frames run after the click so its effects appear before the test reads the
            // scene again.
            EngineLoop.RunFrames(3);
        }

        public void Continue()
        {
            // Because the continue button is set to Always, each subtitle waits for this click.
            // Three frames follow, as in Choose.
            Subtitle.continueButton.onClick.Invoke();
            EngineLoop.RunFrames(3);
        }

        private static void Assert(bool condition, string message)
        {
            if (!condition) throw new Xunit.Sdk.XunitException(message);
        }

        private void BuildScene(int seatCount)
        {
            GameObject cameraObject = Root("Main Camera");
            // Tagged "MainCamera" so that Camera.main finds it.
            cameraObject.tag = "MainCamera";
            Camera = cameraObject.AddComponent<CameraController>();
            Inspector.Set(Camera, "_camera", cameraObject.AddComponent<UnityEngine.Camera>());

            Languages = Root("I2Languages").AddComponent<LanguageSource>();
            // English, coded "en", is the only language added to the source.
            Languages.mSource.AddLanguage("English", "en");
            BuildSound();
            BuildDialogueManager();

            GameObject canvas = Root("Main Canvas");
            canvas.AddComponent<Canvas>();
            // The main canvas carries a UICanvas of type Main and a UIWindowStack.
            Inspector.Set(canvas.AddComponent<UICanvas>(), "_canvasType", ECanvasType.Main);
            canvas.AddComponent<UIWindowStack>();

            CalendarSaver = Saver<CalendarSaver>("CalendarSaver");
            ActiveSaver = Saver<ActiveCustomerSaver>("ActiveCustomer");
            // The active-customer saver gets empty data before anything reads it.
            ActiveSaver.CurrentActiveCustomerData = new ActiveCustomerData();
            var customerSaver = Saver<CustomerSaver>("CustomerSaver");
            ActionSaver = Saver<DialogueActionSaver>("DialogueActionSaver");

            CustomerLoader = Root("CustomerLoader").AddComponent<CustomerLoader>();
            // Objects must exist before AddCustomer or AddProfile index into it.
            _customerDatabase.Objects = new IndexToCustomerAssetReferenceDictionary();
            Inspector.Set(CustomerLoader, "_customerDatabaseAssetRef", AssetRegistry.NewReference<AssetReferenceT<CustomerDatabase>>(_customerDatabase));
            Inspector.Set(customerSaver, "_customerLoader", CustomerLoader);

            GameObject calendar = Root("CalendarManager");
            var calendarManager = CalendarManager = calendar.AddComponent<CalendarManager>();
            // CustomerEventStarter is not added explicitly. The code relies on it being on the
            // calendar object once CalendarManager is there.
            EventStarter = calendar.GetComponent<CustomerEventStarter>();
            GameObject fade = Root("SeatingFade");
            var seatingFade = fade.AddComponent<CustomerSeatingFade>();
            Inspector.Set(seatingFade, "_fadeIOImage", fade.AddComponent<Image>());
            Inspector.Set(calendarManager, "_calendarSaver", CalendarSaver);
            Inspector.Set(calendarManager, "_customerLoader", CustomerLoader);
            Inspector.Set(calendarManager, "_customerSaver", customerSaver);
            Inspector.Set(calendarManager, "_customerSeatingFade", seatingFade);
            Inspector.Set(calendarManager, "_activeCustomerSaver", ActiveSaver);
            Inspector.Set(CalendarSaver, "_calendarManager", calendarManager);
            Inspector.Set(ActionSaver, "_calendarSaver", CalendarSaver);

            GameObject dialogue = Root("Dialogue");
            Starter = dialogue.AddComponent<DialogueStarter>();
            Action = dialogue.AddComponent<DialogueAction>();
            var luaFunctions = dialogue.AddComponent<DialogueLuaFunctions>();
            var customerLua = dialogue.AddComponent<CustomerLuaMethods>();
            var music = dialogue.AddComponent<MusicPlayer>();
            ClueLoader = dialogue.AddComponent<ClueLoader>();
            UnlockedClues = dialogue.AddComponent<UnlockedClues>();
            // Unlocked clues start as an empty list.
            UnlockedClues.Value = new List<Clue>();
            ClueSaver = Root("UnlockedClueSaver").AddComponent<UnlockedClueSaver>();
            Set(ClueSaver, ("_unlockedClues", UnlockedClues), ("_dialogueStarter", Starter));
            // The statistics tracker's own chain (affection events, questionnaire, recipes) is not
            // built: it stays asleep and only keeps what is added to its statistics.
            Statistics = Child(dialogue, "Statistics").AddComponent<StatisticsTracker>();
            Statistics.gameObject.SetActive(false);
            // The sleeping tracker still gets a fresh Statistics object, so values added to it are
            // kept.
            Statistics.TrackedStatistics = new Statistics();
            Inspector.Set(Starter, "_statisticsTracker", Statistics);

            Selector = Root("Selector").AddComponent<GameObjectSelector>();
            Interact = new InputAction("Interact", InputActionType.Button);
            Inspector.Set(Selector, "_interactInputAction", InputActionReference.Create(Interact));
            // The selector starts with no input overrides and no toggle groups.
            Inspector.Set(Selector, "_overrideInputActions", new SelectorGroupIdToInputOverrideDictionary());
            Inspector.Set(Selector, "_toggleGroupInputActions", new List<ToggleGroupInputActions>());

            GameObject talking = Root("TalkingSeats");
            var talkingSeater = talking.AddComponent<DialogueTalkingSeater>();
            TalkingSeat = Child(talking, "MainSeat").AddComponent<DialogueTalkingSeat>();
            // The seater has exactly one talking seat, plus a sprite for the drink.
            Inspector.Set(talkingSeater, "_talkingSeats", new List<DialogueTalkingSeat> { TalkingSeat });
            Inspector.Set(talkingSeater, "_drinkVisual", Child(talking, "Drink").AddComponent<SpriteRenderer>());

            Seater = Root("Seater").AddComponent<CustomerSeater>();
            var startSequence = dialogue.AddComponent<StartConversationTweenSequence>();
            var endSequence = dialogue.AddComponent<EndConversationTweenSequence>();
            // The single Sfx collection fills every sound slot here and in the seater below.
            Set(startSequence, ("_cameraController", Camera), ("_walkSfx", Sfx), ("_stoolScrapeSfx", Sfx), ("_talkingSeater", talkingSeater),
                ("_barSeater", Seater), ("_clueLoader", ClueLoader), ("_customerLoader", CustomerLoader));
            Set(endSequence, ("_stoolScrapeSfx", Sfx), ("_talkingSeater", talkingSeater));

            // Seat i gets ESeat value i. Only Seat0 is marked first selected, both within its
            // group and as the first group.
            for (int i = 0; i < seatCount; i++)
            {
                GameObject seatObject = Child(Seater.gameObject, "Seat" + i);
                var seat = seatObject.AddComponent<CustomerSeat>();
                Set(seat, ("_seatNumber", (ESeat)i), ("_calendarManager", calendarManager), ("_customerEventStarter", EventStarter),
                    ("_dialogueStarter", Starter), ("_startConversationSequence", startSequence));
                Set(seatObject.GetComponent<GameObjectSelectable>(), ("_groupId", "Seats"), ("_gameObjectSelector", Selector), ("_firstSelectedInGroup", i == 0), ("_firstSelectedGroup", i == 0));
                Seats.Add(seat);
            }
            // The seater gets the Seats list itself along with the starter, calendar manager and
            // active saver.
            Set(Seater, ("_customerSeats", Seats), ("_dialogueStarter", Starter), ("_calendarManager", calendarManager), ("_activeCustomerSaver", ActiveSaver),
                ("_barAmbience", Sfx), ("_highActivityBarAmbience", Sfx), ("_mediumActivityBarAmbience", Sfx), ("_lowActivityBarAmbience", Sfx));

            // Cross-wiring comes last because these fields refer to objects from every part built
            // above.
            Set(Starter, ("_customerSaver", customerSaver), ("_activeCustomerSaver", ActiveSaver), ("_gameobjectSelector", Selector),
                ("_calendarSaver", CalendarSaver), ("_dialogueAction", Action), ("_customerSeater", Seater), ("_dialogueTalkingSeater", talkingSeater),
                ("_musicPlayer", music), ("_startConversationSequence", startSequence), ("_endConversationSequence", endSequence),
                ("_customerLoader", CustomerLoader), ("_dialogueActionSaver", ActionSaver), ("_clueLoader", ClueLoader));
            // DialogueLoader and DialogueEntryHelper are not added explicitly. The code relies on
            // both being on the dialogue object after the components above.
            Set(dialogue.GetComponent<DialogueLoader>(), ("_calendarSaver", CalendarSaver), ("_customerLoader", CustomerLoader));
            Set(dialogue.GetComponent<DialogueEntryHelper>(), ("_clueLoader", ClueLoader), ("_dialogueStarter", Starter));
            Set(Action, ("_dialogueStarter", Starter), ("_dialogueActionSaver", ActionSaver));
            Set(luaFunctions, ("_dialogueAction", Action), ("_musicPlayer", music));
            Set(customerLua, ("_dialogueStarter", Starter), ("_dialogueTalkingSeater", talkingSeater), ("_dialogueActionSaver", ActionSaver),
                ("_customerLoader", CustomerLoader), ("_customerSeater", Seater));
            Set(ClueLoader, ("_dialogueStarter", Starter), ("_calendarSaver", CalendarSaver));
        }

        private void BuildSound()
        {
            var mixer = new AudioMixer { name = "MainMixer" };
            var groups = new EnumToAudioMixerGroupDictionary();
            foreach (EAudioMixerGroup group in System.Enum.GetValues(typeof(EAudioMixerGroup)))
            {
                // One mixer group per enum value, all on the same mixer. The Music group also
                // serves as the music group.
                groups[group] = new AudioMixerGroup { name = group.ToString(), audioMixer = mixer };
            }
            var sound = Root("SoundManager").AddComponent<SoundManager>();
            Set(sound, ("_audioMixer", mixer), ("_audioMixerGroups", groups), ("_audioMixerMusic", groups[EAudioMixerGroup.Music]));

            Sfx = ScriptableObject.CreateInstance<AudioClipCollection>();
            Sfx.name = "Sfx";
            // Sfx holds one clip, "Stool", played with the Simple play type.
            Set(Sfx, ("_playType", EPlayType.Simple), ("_audioClips", new List<AssetReferenceT<AudioClip>> { AssetRegistry.NewReference<AssetReferenceT<AudioClip>>(new AudioClip { name = "Stool" }) }));
        }

        private void BuildDialogueManager()
        {
            GameObject manager = Root("Dialogue Manager");
            DialogueSystem = manager.AddComponent<DialogueSystemController>();
            // The default database holds the clue items that AddClue adds.
            DialogueSystem.initialDatabase = _defaultDatabase;
            DialogueSystem.displaySettings.subtitleSettings.continueButton = ContinueButtonMode.Always;
            // Player lines get the "None()" sequence by default, matching the START entry from
            // NewDialogue.
            DialogueSystem.displaySettings.cameraSettings.defaultPlayerSequence = "None()";

            GameObject ui = Child(manager, "Dialogue UI");
            var dialogueUI = ui.AddComponent<StandardDialogueUI>();
            GameObject main = Child(ui, "Main");
            dialogueUI.conversationUIElements.mainPanel = main.AddComponent<UIPanel>();

            GameObject subtitle = Child(main, "NPC Subtitle");
            Subtitle = subtitle.AddComponent<StandardUISubtitlePanel>();
            Subtitle.subtitleText.textMeshProUGUI = Child(subtitle, "Text").AddComponent<TextMeshProUGUI>();
            Subtitle.continueButton = Child(subtitle, "Continue").AddComponent<Button>();
            dialogueUI.conversationUIElements.defaultNPCSubtitlePanel = Subtitle;

            GameObject menu = Child(main, "Response Menu");
            Menu = menu.AddComponent<StandardUIMenuPanel>();
            GameObject template = Child(menu, "Response Button");
            template.AddComponent<Button>();
            var response = template.AddComponent<ModifierUIResponseButton>();
            GameObject icons = Child(template, "Icons");
            GameObject iconTemplate = Child(icons, "Icon");
            // The icon template starts hidden; the modifier icons are made from its Image.
            iconTemplate.SetActive(false);
            // The customer details panel is not built here: it stays asleep, so the icons show
            // without locks.
            GameObject details = Child(manager, "Customer Details");
            details.SetActive(false);
            var modifiers = ScriptableObject.CreateInstance<BranchModifierToSpriteDictionaryWrapper>();
            Set(response, ("_imageTemplate", iconTemplate.AddComponent<Image>()), ("_newIndicator", Child(template, "New")), ("_modifiersToSprites", modifiers),
                ("_customerDetails", details.AddComponent<DialogueCustomerDetails>()));
            // Response buttons are made from this template with its ModifierUIResponseButton.
            Menu.buttonTemplate = response;
            dialogueUI.conversationUIElements.defaultMenuPanel = Menu;
            DialogueSystem.displaySettings.dialogueUI = ui;
        }

        private T Saver<T>(string key) where T : Component
        {
            // The key only names the root object, which is inactive like every other root.
            return Root(key).AddComponent<T>();
        }

        private GameObject Root(string name)
        {
            var go = new GameObject(name);
            // Starting inactive keeps Awake from running until Start, after the fields are set.
            go.SetActive(false);
            _roots.Add(go);
            return go;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            // Child objects are active themselves and follow their parent's state. Passing false
            // keeps the local transform unchanged.
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        private static GameObject UiChild(GameObject parent, string name)
        {
            // UI children get a RectTransform from creation.
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        private static void Set(object target, params (string Field, object Value)[] fields)
        {
            // Fields are written in the order given, so a repeated field name ends with the last
            // value.
            foreach ((string field, object value) in fields)
            {
                Inspector.Set(target, field, value);
            }
        }
    }
}
