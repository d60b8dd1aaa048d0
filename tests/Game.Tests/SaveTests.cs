/*
 * Drives the main menu, the save and load slot windows, quick save and quick load, and the debug
 * save editor through the game's own components built in code, then checks the save files and
 * saveinfo.dat they write under Application.persistentDataPath. The constructor adds a Save System
 * object whose storer and CustomSaveSystem point at each other, plus an EventSystem and
 * InputDeviceManager, then runs two frames. Builder helpers create objects inactive, set private
 * fields through Inspector, and only then activate them, so components wake with their references
 * in place. Many tests first move to the bar scene with GoTo and call BarSavers, so the calendar
 * and active customer savers exist before SaveNow writes a slot. Asynchronous work is awaited with
 * bounded EngineLoop.RunUntil calls whose result is asserted, so a wait that never ends fails the
 * test instead of hanging.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using Stubs.Addressables;
using Stubs.Engine;
using Stubs.UI;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>
    /// Main menu, save and load (jobs 5-16): the Save System object as the boot scene holds it, the
    /// game's buttons and windows built as their scenes and prefabs would, the real save files.
    /// </summary>
    public class SaveTests : EngineTest
    {
        /// <summary>
        /// Name of the bar scene: the constructor registers it, GoTo loads it, and the saveinfo.dat
        /// assertions expect a bar save record to begin with it, as in "BarPhase;0;7;".
        /// </summary>
        private const string BarScene = "BarPhase";
        /// <summary>
        /// The storer on the Save System object; ContinueButton hands it to the continue button,
        /// and tests call LoadSavedGameInfoFromFile and HasDataInSlot on it directly.
        /// </summary>
        private readonly CustomDiskSavedGameDataStorer _storer;
        /// <summary>
        /// Set only by BarSavers; SetState writes through it and the load assertions read back
        /// through it.
        /// </summary>
        private ActiveCustomerSaver _activeCustomer;
        private CalendarSaver _calendar;

        public SaveTests()
        {
            // Registers each scene name the tests load, so SaveSystem.LoadScene can find it; a
            // test may register a name again with a callback that builds that scene's objects.
            foreach (string scene in new[] { "ConversationTest", "MainMenu", BarScene }) AssetRegistry.RegisterScene(scene);
            // Kept inactive while its components are added and cross-wired, so they wake only once
            // both private references are set.
            GameObject system = Inactive("Save System");
            system.AddComponent<SaveSystem>();
            _storer = system.AddComponent<CustomDiskSavedGameDataStorer>();
            var saves = system.AddComponent<CustomSaveSystem>();
            // The storer and CustomSaveSystem each hold the other, and both links are set before
            // the object is activated.
            Inspector.Set(_storer, "_customSaveSystem", saves);
            Inspector.Set(saves, "_savedGameDataStorer", _storer);
            system.SetActive(true);
            GameObject events = Inactive("EventSystem");
            events.AddComponent<EventSystem>();
            // Survives the scene changes made by GoTo, so EventSystem.current stays available to
            // Select and to the shortcut and pop-up tests.
            Object.DontDestroyOnLoad(events);
            events.SetActive(true);
            Inactive("InputDeviceManager").AddComponent<InputDeviceManager>().gameObject.SetActive(true);
            // Two frames let the new components finish their start-up before a test body runs.
            EngineLoop.RunFrames(2);
        }

        /// <summary>The bar's savers the storer reads for saveinfo.dat, kept across scenes here.</summary>
        private void BarSavers()
        {
            // Registers two sprites under the icon keys SetState uses, so an active customer's
            // ConversantIconGUID refers to a known asset.
            foreach (string icon in new[] { "icon-a", "icon-b" }) AssetRegistry.Register(icon, Sprite.Create(null, default, default));
            GameObject state = Inactive("State");
            _activeCustomer = state.AddComponent<ActiveCustomerSaver>();
            _activeCustomer.key = "ActiveCustomer";
            _calendar = state.AddComponent<CalendarSaver>();
            _calendar.key = nameof(CalendarSaver);
            Object.DontDestroyOnLoad(state);
            state.SetActive(true);
            // Starting state written by the first SaveNow: case index 1, day 4, icon-a. Later
            // assertions come from these values, such as slot 2 showing case "1" and day "5", or
            // its record holding "1;4;".
            SetState(1, 4, "icon-a");
        }

        public override void Dispose()
        {
            // ShouldAutoSave is static and the autosave test switches it off; restoring it here
            // keeps later tests from starting with autosave disabled.
            SettingsManager.ShouldAutoSave = true;
            base.Dispose();
        }

        private void SetState(int caseIndex, int day, string icon)
        {
            // Replaces the whole calendar object. Case and day are the values saveinfo.dat records
            // right after the scene name, so SetState(0, 7, ...) gives a record starting
            // "BarPhase;0;7;".
            _calendar.AllCalendarData = new AllCalendarData { CurrentCalenderIndex = caseIndex, CurrentDay = day };
            // Customer ID stays 7 and only the icon changes, which lets a test tell which save was
            // loaded by reading ConversantIconGUID.
            _activeCustomer.CurrentActiveCustomerData = new ActiveCustomerData { CustomerID = 7, ConversantIconGUID = icon };
        }

        /// <summary>
        /// Full save file of one slot: slot 4 gives Saves/Full/save_4.dat under persistentDataPath.
        /// </summary>
        private static string SaveFile(int slot) => Path.Combine(Application.persistentDataPath, "Saves/Full/save_" + slot + ".dat");

        /// <summary>
        /// Lines of the shared slot index file. The tests read line n as slot n's record, whose
        /// fields are separated by ';' and begin with scene, case and day.
        /// </summary>
        private static string[] SaveInfoLines() => File.ReadAllLines(Path.Combine(Application.persistentDataPath, "Saves/Full/saveinfo.dat"));

        private void SaveNow(int slot)
        {
            // Counts saveEnded raises; the handler is removed afterwards so later saves in the
            // same test leave this local alone.
            int ended = 0;
            Action count = () => ended++;
            SaveSystem.saveEnded += count;
            // The save ends asynchronously; the helper waits, with a bound of 10, for saveEnded
            // before returning, and fails the test if it never comes.
            CustomSaveSystem.Save(slot);
            Assert.True(EngineLoop.RunUntil(() => ended > 0, 10));
            SaveSystem.saveEnded -= count;
        }

        /// <summary>Changes scene through the Save System, as SceneLoadButton does, and waits until it is done.</summary>
        private static void GoTo(string scene)
        {
            // Goes through SaveSystem rather than SceneManager, so the change passes through the
            // Save System's own scene loading.
            SaveSystem.LoadScene(scene);
            // Waits on both the active scene name and isLoadingScene, so the test resumes only
            // once the load is reported finished, within a bound of 300.
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == scene && !SaveSystem.isLoadingScene, 300));
        }

        /// <summary>The main menu's continue button, as the menu scene holds it.</summary>
        private ContinueGameButton ContinueButton()
        {
            // Built inactive so the storer reference is set before the button wakes; after two
            // frames the caller reads whether the button has switched itself off.
            var button = Button<ContinueGameButton>("Continue");
            Inspector.Set(button, "_customDiskSavedGameDataStorer", _storer);
            Activate(button);
            EngineLoop.RunFrames(2);
            return button;
        }

        /// <summary>
        /// Creates a named, active child under parent with the given components; it still wakes
        /// only when its parent chain is active.
        /// </summary>
        private static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            foreach (Type type in components) go.AddComponent(type);
            return go;
        }

        /// <summary>
        /// A TextMeshProUGUI child; SlotPrefab names each one after the private field it fills.
        /// </summary>
        private static TextMeshProUGUI Text(GameObject parent, string name) => Child(parent, name).AddComponent<TextMeshProUGUI>();

        /// <summary>The main canvas with its window stack, as the scene holds it.</summary>
        private static void MainCanvas()
        {
            // A canvas of type Main carrying a UIWindowStack; SlotWindow builds a new one before
            // every slot list it opens.
            GameObject canvas = Inactive("Canvas", typeof(RectTransform), typeof(Canvas));
            Inspector.Set(canvas.AddComponent<UICanvas>(), "_canvasType", ECanvasType.Main);
            canvas.AddComponent<UIWindowStack>();
            canvas.SetActive(true);
        }

        /// <summary>A confirmation pop-up (prefab and button prefab registered) whose first button confirms.</summary>
        private static PopUpData Confirmation()
        {
            // The pop-up's button prefab: a UIPopUpButton whose label is a Localize on its Text
            // child, registered below as the window's _buttonPrefab reference.
            GameObject button = Inactive("PopUpButton", typeof(Button), typeof(UIElement));
            Inspector.Set(button.AddComponent<UIPopUpButton>(), "_buttonText", Child(button, "Text").AddComponent<I2.Loc.Localize>());
            button.SetActive(true);
            GameObject window = Inactive("PopUp", typeof(RectTransform));
            var popUp = window.AddComponent<UIPopUpWindow>();
            Inspector.Set(popUp, "_title", Child(window, "Title").AddComponent<I2.Loc.Localize>());
            GameObject message = Child(window, "Message");
            // Only the message carries a TextMeshProUGUI next to its Localize; the title and the
            // button label carry a Localize alone.
            message.AddComponent<TextMeshProUGUI>();
            Inspector.Set(popUp, "_message", message.AddComponent<I2.Loc.Localize>());
            Inspector.Set(popUp, "_buttonPrefab", AssetRegistry.NewReference<AssetReference>(button));
            Inspector.Set(popUp, "_buttonParent", Child(window, "Buttons", typeof(RectTransform)).GetComponent<RectTransform>());
            var data = new PopUpData();
            // PopUpData refers to the window as an asset reference, so each Confirmation call
            // registers its own window asset.
            Inspector.Set(data, "_windowAssetRef", AssetRegistry.NewReference<AssetReferenceT<GameObject>>(window));
            Inspector.Set(data, "_title", (I2.Loc.LocalizedString)"Sure?");
            Inspector.Set(data, "_message", (I2.Loc.LocalizedString)"Really?");
            // The tests treat index 0 ("Yes") as confirming and index 1 ("No") as declining.
            Inspector.Set(data, "_buttonsString", new List<I2.Loc.LocalizedString> { "Yes", "No" });
            return data;
        }

        /// <summary>The open pop-up's buttons, once it shows them.</summary>
        private static List<UIPopUpButton> PopUpButtons()
        {
            // Assigned inside the wait condition, so the window found there can be returned once
            // the wait ends.
            UIPopUpWindow window = null;
            // Waits until a window exists and is itself active; the tests then pick its buttons by
            // index, [0] for Yes and [1] for No.
            Assert.True(EngineLoop.RunUntil(() => (window = Object.FindObjectOfType<UIPopUpWindow>()) != null && window.gameObject.activeSelf, 120));
            return window.Buttons;
        }

        /// <summary>Clicks a pop-up button and waits until the window has closed.</summary>
        private static void Choose(UIPopUpButton button)
        {
            UIInput.Click(button.gameObject);
            // The window counts as closed only once no UIPopUpWindow object remains anywhere, not
            // merely when it is hidden.
            Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<UIPopUpWindow>() == null, 120));
        }

        /// <summary>The save slot prefab: the slot button (texts, name field, indicators) and its delete button.</summary>
        private static GameObject SlotPrefab()
        {
            // The root carries SaveSlotUI, which links the slot button and the delete button;
            // these two are siblings under it, and tests reach the delete button through
            // GetComponentInParent<SaveSlotUI>.
            GameObject root = Inactive("SaveSlot", typeof(RectTransform));
            SaveSlotUI ui = root.AddComponent<SaveSlotUI>();
            GameObject buttonObject = Child(root, "SlotButton", typeof(Button), typeof(UIElement), typeof(UIButton));
            SaveSlotButton button = buttonObject.AddComponent<SaveSlotButton>();
            // Each text child is named after its field, so Shown(slot, "_fileName") reads whatever
            // the slot wrote into that child.
            foreach (string text in new[] { "_caseNummer", "_dayNummer", "_dateNummer", "_fileName" }) Inspector.Set(button, text, Text(buttonObject, text));
            // Indicator and background parts are plain objects; Part reads their activeSelf to see
            // which ones the slot turned on.
            foreach (string part in new[] { "_autoSaveIndicator", "_manualSaveIndicator", "_saveInfo", "_saveText", "_textInputParent", "_barBackground", "_firstHomeBackground", "_secondHomeBackground" })
            {
                Inspector.Set(button, part, Child(buttonObject, part));
            }
            var nameField = Child(buttonObject, "Name").AddComponent<TMP_InputField>();
            // Ending an edit calls OverrideSaveName on the slot; this is how the rename test gets
            // the typed name into saveinfo.dat.
            nameField.onEndEdit.AddPersistentListener(button, nameof(SaveSlotButton.OverrideSaveName));
            Inspector.Set(button, "_overrideFileName", nameField);
            Inspector.Set(button, "_editButton", Child(buttonObject, "Edit").AddComponent<EnableOnDeviceType>());
            Inspector.Set(button, "_customerSpriteSlot", Child(buttonObject, "Customer").AddComponent<Image>());
            // The overwrite prompt and the delete prompt below are built by separate Confirmation
            // calls, so each has its own window asset.
            Inspector.Set(button, "_overrideSaveGame", Confirmation());
            GameObject deleteObject = Child(root, "Delete", typeof(Button), typeof(UIElement), typeof(UIButton));
            DeleteSaveSlotButton delete = deleteObject.AddComponent<DeleteSaveSlotButton>();
            Inspector.Set(delete, "_confirmPopUp", Confirmation());
            Inspector.Set(ui, "_saveSlotButton", button);
            Inspector.Set(ui, "_deleteSaveSlotButton", delete);
            return root;
        }

        /// <summary>The save (or load) window's slot list, opened; returns the slots once spawned, in list order.</summary>
        private static List<SaveSlotButton> SlotWindow(bool load)
        {
            MainCanvas();
            GameObject window = Inactive("SaveWindow");
            GameObject content = Child(window, "Content", typeof(RectTransform));
            SaveSlotPopulator populator = window.AddComponent<SaveSlotPopulator>();
            // Slots are spawned from the registered prefab reference into Content; _isLoad picks
            // the load list instead of the save list.
            Inspector.Set(populator, "_saveSlotPrefab", AssetRegistry.NewReference<AssetReferenceT<GameObject>>(SlotPrefab()));
            Inspector.Set(populator, "_saveSlotContent", content.transform);
            Inspector.Set(populator, "_isLoad", load);
            bool populated = false;
            // A new UnityEvent is set before activation, so the listener below is already attached
            // when the populator raises it.
            Inspector.Set(populator, "_onSlotsPopulated", new UnityEngine.Events.UnityEvent());
            Inspector.Get<UnityEngine.Events.UnityEvent>(populator, "_onSlotsPopulated").AddListener(() => populated = true);
            window.SetActive(true);
            Assert.True(EngineLoop.RunUntil(() => populated, 120));
            // Each child of Content is one slot. Passing true also finds buttons under inactive
            // slots, which the load test filters out by the slot's activeSelf.
            return Enumerable.Range(0, content.transform.childCount).Select(i => content.transform.GetChild(i).GetComponentInChildren<SaveSlotButton>(true)).ToList();
        }

        /// <summary>The save window's shortcuts (MenuDeleteSave, MenuEditSaveName) on the open window.</summary>
        private static (InputAction delete, InputAction rename) WindowInput()
        {
            // Added to an inactive object, so its actions and lists are set before Activate wakes
            // it.
            var input = Inactive("SaveWindowInput").AddComponent<SaveWindowInput>();
            // Free-standing actions that the tests trigger with InputSimulator.Perform; they need
            // no key bindings.
            var delete = new InputAction("MenuDeleteSave", InputActionType.Button);
            var rename = new InputAction("MenuEditSaveName", InputActionType.Button);
            Inspector.Set(input, "_deleteSaveInput", InputActionReference.Create(delete));
            Inspector.Set(input, "_renameSaveInput", InputActionReference.Create(rename));
            // Empty lists: no toggles to cycle, no extra keys for leaving a rename, no triggers to
            // disable while renaming.
            Inspector.Set(input, "_togglesToCycle", new List<Toggle>());
            Inspector.Set(input, "_leaveRenameAlternateInputs", new List<InputActionReference>());
            Inspector.Set(input, "_triggersToDisableDuringRename", new List<UIButtonInputTrigger>());
            Activate(input);
            return (delete, rename);
        }

        /// <summary>The top bar's quick save button with its reward spawner ("saving", "saved"), as the bar scene holds them.</summary>
        private static (UIButton button, Transform rewards) QuickSaveButton()
        {
            // Reward prefab built here and registered as an asset; the test expects the spawned
            // rewards as children of RewardSlot and reads each one's Title term.
            GameObject reward = Inactive("Reward", typeof(RectTransform));
            var popUp = reward.AddComponent<UIRewardPopUp>();
            Inspector.Set(popUp, "_title", Child(reward, "Title").AddComponent<I2.Loc.Localize>());
            Inspector.Set(popUp, "_description", Child(reward, "Description").AddComponent<I2.Loc.Localize>());
            Inspector.Set(popUp, "_icon", Child(reward, "Icon").AddComponent<Image>());
            var move = reward.AddComponent<TweenMove>();
            Inspector.Set(move, "_targetPosition", Child(reward, "Target").transform);
            Inspector.Set(popUp, "_moveTween", move);
            Inspector.Set(reward.AddComponent<UIPushable>(), "_targetTransform", reward.GetComponent<RectTransform>());
            reward.SetActive(true);

            GameObject topBar = Inactive("TopBar");
            Transform slot = Child(topBar, "RewardSlot", typeof(RectTransform)).transform;
            var spawner = topBar.AddComponent<UIRewardSpawner>();
            // The spawner is given an UnlockedClues component on the same top bar object.
            Inspector.Set(spawner, "_unlockedClues", topBar.AddComponent<UnlockedClues>());
            Inspector.Set(spawner, "_titleDescriptionIconClickableReward", AssetRegistry.NewReference<AssetReferenceGameObject>(reward));
            Inspector.Set(spawner, "_defaultRewardSpawnSlot", slot);
            GameObject buttonObject = Child(topBar, "QuickSave", typeof(Button), typeof(UIElement), typeof(UIButton));
            var quickSave = buttonObject.AddComponent<AutoSaveButton>();
            Inspector.Set(quickSave, "_referenceImage", buttonObject.AddComponent<Image>());
            Inspector.Set(quickSave, "_rewardSpawner", spawner);
            Inspector.Set(quickSave, "_saveStartedTitle", (I2.Loc.LocalizedString)"Saving");
            Inspector.Set(quickSave, "_saveCompletedTitle", (I2.Loc.LocalizedString)"Saved");
            // A click on the button runs AutoSave through the button's _onPressed event.
            OnPressed(buttonObject, (quickSave, nameof(AutoSaveButton.AutoSave)));
            topBar.SetActive(true);
            // Returns the UIButton for clicks and for its Interactable flag, and RewardSlot, whose
            // children are the rewards shown.
            return (buttonObject.GetComponent<UIButton>(), slot);
        }

        /// <summary>What the bar scene holds of the game state: every saver and the objects they keep state in.</summary>
        private sealed class Bar
        {
            /// <summary>
            /// Filled by the scene builder on every load of the bar scene, so a quick load produces
            /// a new Bar holding the restored values.
            /// </summary>
            public CalendarSaver Calendar;
            public ActiveCustomerSaver ActiveCustomer;
            public DialogueActionSaver DialogueActions;
            public UnlockedClueSaver ClueSaver;
            public UnlockedClues Clues;
            public StatisticsTracker Statistics;
            public TutorialSequence Tutorial;
            public CustomerLoader Customers;
        }

        /// <summary>Registers the bar scene with its savers (keys as the inspector sets them), a clue and a customer in their databases.</summary>
        private static Func<Bar> BarScene_WithSavers(out string clueKey)
        {
            // Clue id 3 is written to its auto-property backing field; the test expects the loaded
            // clue's Id to be 3 again.
            var clue = ScriptableObject.CreateInstance<Clue>();
            Inspector.Set(clue, "<Id>k__BackingField", 3);
            var clueRef = AssetRegistry.NewReference<AssetReferenceT<Clue>>(clue);
            // The runtime key of the clue's reference is what UnlockAsync takes in the test to
            // unlock this clue.
            clueKey = clueRef.RuntimeKey.ToString();
            var clueDatabase = ScriptableObject.CreateInstance<ClueDatabase>();
            // The clue database maps index 3, the clue's id, to that same reference.
            clueDatabase.Objects = new IndexToClueAssetReferenceDictionary { [3] = clueRef };
            var customer = ScriptableObject.CreateInstance<Customer>();
            // Customer 4 is matched by database key 4 and by LoadCustomerWithID(4) in the test.
            Inspector.Set(customer, "_customerID", 4);
            var customerDatabase = ScriptableObject.CreateInstance<CustomerDatabase>();
            customerDatabase.Objects = new IndexToCustomerAssetReferenceDictionary { [4] = AssetRegistry.NewReference<AssetReferenceT<Customer>>(customer) };
            var clueDatabaseRef = AssetRegistry.NewReference<AssetReferenceT<ClueDatabase>>(clueDatabase);
            var customerDatabaseRef = AssetRegistry.NewReference<AssetReferenceT<CustomerDatabase>>(customerDatabase);

            // Captured by the builder: each load of the bar scene replaces it, and the returned
            // function reads whichever Bar is current.
            Bar bar = null;
            // Registers BarScene with a builder that runs when the scene loads, so the savers are
            // created afresh on each load, unlike BarSavers whose objects persist.
            AssetRegistry.RegisterScene(BarScene, scene =>
            {
                bar = new Bar();
                GameObject root = Inactive("Bar");
                bar.Customers = root.AddComponent<CustomerLoader>();
                Inspector.Set(bar.Customers, "_customerDatabaseAssetRef", customerDatabaseRef);
                bar.Clues = root.AddComponent<UnlockedClues>();
                bar.Clues.Value = new List<Clue>();
                // Each saver sits on its own child named after its key, the name its data is
                // stored under in the saved game.
                T Saver<T>(string key) where T : Saver
                {
                    T saver = Child(root, key).AddComponent<T>();
                    saver.key = key;
                    return saver;
                }
                bar.Calendar = Saver<CalendarSaver>(nameof(CalendarSaver));
                bar.ActiveCustomer = Saver<ActiveCustomerSaver>("ActiveCustomer");
                bar.DialogueActions = Saver<DialogueActionSaver>("DialogueActions");
                bar.ClueSaver = Saver<UnlockedClueSaver>("UnlockedClues");
                Inspector.Set(bar.ClueSaver, "_unlockedClues", bar.Clues);
                Inspector.Set(bar.ClueSaver, "_clueDatabase", clueDatabaseRef);
                // The customer saver is not kept in Bar; it reaches customer state through the
                // CustomerLoader it is given.
                Inspector.Set(Saver<CustomerSaver>("Customers"), "_customerLoader", bar.Customers);
                bar.Statistics = root.AddComponent<StatisticsTracker>();
                bar.Statistics.TrackedStatistics = new Statistics();
                Inspector.Set(bar.Statistics, "_unlockedClues", bar.Clues);
                Inspector.Set(bar.Statistics, "_clueSaver", bar.ClueSaver);
                // The tracker's affection events come from an ActiveCustomerEvents component on
                // the same root.
                Inspector.Set(bar.Statistics, "_affectionEvents", root.AddComponent<ActiveCustomerEvents>());
                // The statistics saver, like the customer saver, is reached only through the
                // tracker it is given.
                Inspector.Set(Saver<StatisticsSaver>("Statistics"), "_tracker", bar.Statistics);
                TutorialSaver tutorial = Saver<TutorialSaver>("Tutorial");
                // The tutorial sequence is a child of the tutorial saver's object, with two null
                // sections.
                bar.Tutorial = Child(tutorial.gameObject, "FirstSequence").AddComponent<TutorialSequence>();
                Inspector.Set(bar.Tutorial, "_sections", new List<TutorialSection> { null, null });
                // Lists the sequence in the TutorialSequenceSharedParameters read from the saver's
                // own object, so that component has to be there once the saver is added.
                Inspector.Set(tutorial.GetComponent<TutorialSequenceSharedParameters>(), "_childSequences", new List<TutorialSequence> { bar.Tutorial });
                // Activated last, so every saver wakes with its references already set.
                root.SetActive(true);
            });
            // Returns a reader rather than the Bar, because the Bar stays null until the scene
            // first loads.
            return () => bar;
        }

        /// <summary>
        /// Whole-number slider ending at max; the save editor uses it for day, affection and slot.
        /// </summary>
        private static Slider NewSlider(GameObject parent, string name, float max)
        {
            var slider = Child(parent, name).AddComponent<Slider>();
            slider.wholeNumbers = true;
            slider.maxValue = max;
            return slider;
        }

        /// <summary>
        /// The debug save editor scene: calendar (one case, customer 4, Anna, visits on its first day), found
        /// customers, the Lua flags and the clues of the Dialogue Manager prefab it instantiates (flags
        /// Flag_AnnaMet, Flag_Storm and a plain Mood; items Knife (clue 5) and Note (no clue)), the slot
        /// slider with the generate and import buttons.
        /// </summary>
        private static (GenerativeCalendarSaver calendar, Slider day, Slider slot, Button generate, Button import, Transform customers, Transform flags, Transform clues) SaveEditor()
        {
            var customer = ScriptableObject.CreateInstance<Customer>();
            Inspector.Set(customer, "_customerID", 4);
            // Customer 4 is marked to be saved, and its true name term resolves through the
            // LanguageSource on the editor below.
            Inspector.Set(customer, "_shouldSaveCustomer", true);
            Inspector.Set(customer, "_trueName", (I2.Loc.LocalizedString)"Customers/Anna");
            var database = ScriptableObject.CreateInstance<DialogueDatabase>();
            // Three boolean variables; the test expects flag rows only for the two whose names
            // start with Flag_, labelled without that prefix.
            foreach (string name in new[] { "Flag_AnnaMet", "Flag_Storm", "Mood" })
            {
                database.variables.Add(new Variable { Name = name, Type = FieldType.Boolean, InitialValue = "False" });
            }
            var knife = ScriptableObject.CreateInstance<Clue>();
            Inspector.Set(knife, "<Id>k__BackingField", 5);
            database.items.Add(new Item { id = 1, Name = "Knife" });
            // Only Knife carries the clue reference field, pointing at clue 5, so the clue list
            // gets one row and Note none.
            database.items[0].fields.Add(new Field(ClueLoader.CLUE_REFERENCE_ITEM_FIELD_NAME, AssetRegistry.RegisterWithNewGuid(knife), FieldType.Text));
            database.items.Add(new Item { id = 2, Name = "Note" });
            // The prefab (an asset) sits in an inactive holder, so only its instance wakes.
            GameObject dialogueManager = Child(Inactive("Prefabs"), "Dialogue Manager");
            dialogueManager.AddComponent<DialogueSystemController>().initialDatabase = database;
            var customerRef = AssetRegistry.NewReference<AssetReferenceT<Customer>>(customer);
            var customerDatabase = ScriptableObject.CreateInstance<CustomerDatabase>();
            customerDatabase.Objects = new IndexToCustomerAssetReferenceDictionary { [4] = customerRef };
            // Three case days, with Anna's event only on the first; the found toggle in the tests
            // follows the day slider relative to that visit.
            var firstDay = new DefaultDay();
            firstDay.CustomerEventAssetRefs[customerRef] = new EventInfo();
            var caseCalendar = ScriptableObject.CreateInstance<DefaultCalendar>();
            caseCalendar.name = "Case1";
            caseCalendar.Days = new List<DefaultDay> { firstDay, new DefaultDay(), new DefaultDay() };

            GameObject editor = Inactive("SaveEditor");
            var names = editor.AddComponent<I2.Loc.LanguageSource>();
            names.mSource.AddLanguage("English", "en");
            names.mSource.AddTerm("Customers/Anna", "Anna Maria Smith");
            var loader = editor.AddComponent<CustomerLoader>();
            Inspector.Set(loader, "_customerDatabaseAssetRef", AssetRegistry.NewReference<AssetReferenceT<CustomerDatabase>>(customerDatabase));
            var chapter = Child(editor, "Chapter").AddComponent<TMP_Dropdown>();
            var location = Child(editor, "Location").AddComponent<TMP_Dropdown>();
            // The first location option is the bar scene name, which the generated saveinfo record
            // starts with.
            location.options = new List<TMP_Dropdown.OptionData> { new TMP_Dropdown.OptionData(BarScene), new TMP_Dropdown.OptionData("HomePhaseDemo") };
            location.captionText = Text(editor, "LocationCaption");
            // The day slider starts with a max of 1; the tests wait until it becomes 3, the case's
            // day count.
            Slider day = NewSlider(editor, "Day", 1);
            GameObject savers = Child(editor, "Savers");
            var calendar = savers.AddComponent<GenerativeCalendarSaver>();
            // Keys match those of the bar's savers (CalendarSaver, Customers, UnlockedClues), so a
            // generated save stores its data under the same names.
            calendar.key = nameof(CalendarSaver);
            Inspector.Set(calendar, "_availableCalendars", new List<AssetReferenceT<DefaultCalendar>> { AssetRegistry.NewReference<AssetReferenceT<DefaultCalendar>>(caseCalendar) });
            Inspector.Set(calendar, "_chapterDropdown", chapter);
            Inspector.Set(calendar, "_locationDropdown", location);
            Inspector.Set(calendar, "_daySlider", day);
            Inspector.Set(calendar, "_customerLoader", loader);
            GameObject customers = Child(editor, "Customers");
            GameObject template = Child(customers, "Template");
            var row = template.AddComponent<GenerativeCustomerData>();
            Inspector.Set(row, "_affectionSlider", NewSlider(template, "Affection", 100));
            Inspector.Set(row, "_badMoodToggle", Child(template, "BadMood").AddComponent<Toggle>());
            Inspector.Set(row, "_foundToggle", Child(template, "Found").AddComponent<Toggle>());
            Inspector.Set(row, "_characterName", Text(template, "Name"));
            // The template row is disabled; the customer list then holds it plus one row per
            // customer, two children for Anna alone.
            template.SetActive(false);
            var found = Child(savers, "Found").AddComponent<GenerativeCustomerSaver>();
            found.key = "Customers";
            Inspector.Set(found, "_calendarSaver", calendar);
            Inspector.Set(found, "_affectionSliderTemplate", row);
            Inspector.Set(found, "_customerLoader", loader);
            // Builds a disabled template row with a label and a toggle under a new child named
            // list; the flag and clue child counts in the tests include this template.
            T Row<T>(string list) where T : Component
            {
                GameObject row = Child(Child(editor, list), "Template");
                Inspector.Set(row.AddComponent<T>(), "_label", Text(row, "Label"));
                Inspector.Set(row.GetComponent<T>(), "_toggle", Child(row, "Toggle").AddComponent<Toggle>());
                row.SetActive(false);
                return row.GetComponent<T>();
            }
            var flags = Child(savers, "Flags").AddComponent<GenerativeDialogueSystemSaver>();
            flags.key = "DialogueSystem";
            Inspector.Set(flags, "_dialogueManagerPrefab", AssetRegistry.NewReference<AssetReferenceGameObject>(dialogueManager));
            Inspector.Set(flags, "_customerSaver", found);
            Inspector.Set(flags, "_flagSetterTemplate", Row<GenerativeFlagSetting>("Flags"));
            Inspector.Set(flags, "_customerLoader", loader);
            var clues = Child(savers, "Clues").AddComponent<GenerativeUnlockedClueSaver>();
            clues.key = "UnlockedClues";
            Inspector.Set(clues, "_clueTemplate", Row<GenerativeClueSetting>("Clues"));
            Inspector.Set(clues, "_calendarSaver", calendar);
            // Generate saves to the slot chosen here and import reads from it; slot 7, holding no
            // save, leaves import not interactable.
            Slider slot = NewSlider(editor, "Slot", 29);
            Button generate = Child(editor, "Generate", typeof(Button)).GetComponent<Button>();
            generate.onClick.AddPersistentListener(generate.gameObject.AddComponent<GenerateSaveButton>(), nameof(GenerateSaveButton.GenerateSave));
            Inspector.Set(generate.GetComponent<GenerateSaveButton>(), "_slotSlider", slot);
            GameObject importObject = Child(editor, "Import", typeof(Button));
            Inspector.Set(importObject.AddComponent<ImportSaveButton>(), "_slotSlider", slot);
            editor.SetActive(true);
            // Flags and Clues are found by name under the editor, where Row created them.
            return (calendar, day, slot, generate, importObject.GetComponent<Button>(), customers.transform, editor.transform.Find("Flags"), editor.transform.Find("Clues"));
        }

        /// <summary>Sets a button's inspector event to call the methods, as the menu and top bar buttons are wired.</summary>
        private static GameObject OnPressed(GameObject button, params (Component target, string method)[] calls)
        {
            // Replaces the UIButton's _onPressed with an event holding the calls as persistent
            // listeners, in the order given.
            var pressed = new UnityEngine.Events.UnityEvent();
            foreach ((Component target, string method) in calls) pressed.AddPersistentListener(target, method);
            Inspector.Set(button.GetComponent<UIButton>(), "_onPressed", pressed);
            return button;
        }

        private static void Select(Component slot) => EventSystem.current.SetSelectedGameObject(slot.gameObject);

        /// <summary>
        /// Text shown in one of a slot's TMP fields, for example "_dayNummer".
        /// </summary>
        private static string Shown(SaveSlotButton slot, string field) => Inspector.Get<TMP_Text>(slot, field).text;

        /// <summary>
        /// Whether a slot part is switched on by itself, ignoring its parents.
        /// </summary>
        private static bool Part(SaveSlotButton slot, string field) => Inspector.Get<GameObject>(slot, field).activeSelf;

        private static GameObject Inactive(string name, params Type[] components)
        {
            var go = new GameObject(name);
            // Deactivating before adding components holds their Awake back until the caller
            // activates the object, after the private fields are set.
            go.SetActive(false);
            foreach (Type type in components) go.AddComponent(type);
            return go;
        }

        private static T Button<T>(string name) where T : Component
        {
            // A menu button carries Button, UIElement and UIButton, with T added on top.
            GameObject go = Inactive(name, typeof(Button), typeof(UIElement), typeof(UIButton));
            return go.AddComponent<T>();
        }

        private static T Activate<T>(T component) where T : Component
        {
            component.gameObject.SetActive(true);
            return component;
        }

        // ---- jobs ----

        [Fact]
        public void NewGameWipesTheSavedDataAndLoadsTheDialogueSceneOnce()
        {
            // The game played before returning to the menu is still the current data.
            SaveSystem.currentSavedGameData.SetData(nameof(CalendarSaver), SaveSystem.Serialize(new AllCalendarData { CurrentDay = 9 }));
            CalendarSaver barCalendar = null;
            // Re-registers the dialogue scene with a builder that adds a CalendarSaver keyed as in
            // the bar, to see what data a new game hands it.
            AssetRegistry.RegisterScene("ConversationTest", scene =>
            {
                barCalendar = Inactive("Calendar").AddComponent<CalendarSaver>();
                barCalendar.key = nameof(CalendarSaver);
                barCalendar.gameObject.SetActive(true);
            });
            int loads = 0;
            // Counts scene loads; the two clicks below must still give one load.
            SaveSystem.sceneLoaded += (name, index) => loads++;
            NewGameButton newGame = Activate(Button<NewGameButton>("NewGame"));

            // Two clicks in a row; the second must not start another load.
            UIInput.Click(newGame.gameObject);
            UIInput.Click(newGame.gameObject);
            Assert.True(EngineLoop.RunUntil(() => loads > 0 && !SaveSystem.isLoadingScene, 120));
            EngineLoop.RunFrames(5);

            Assert.Equal("ConversationTest", SceneManager.GetActiveScene().name);
            Assert.Equal(1, loads);
            Assert.NotNull(barCalendar);
            // Null calendar data shows the day 9 data set above was not applied to the new scene.
            Assert.Null(barCalendar.AllCalendarData);
        }
    
        [Fact]
        public void ContinueShowsOnlyWithASaveAndLoadsTheLastSavedGame()
        {
            // With no save yet, the continue button hides itself.
            Assert.False(ContinueButton().gameObject.activeSelf);

            GoTo(BarScene);
            BarSavers();
            SaveNow(3);
            // State changes after saving, so finding day 4 and icon-a after Continue shows that
            // slot 3 was loaded.
            SetState(2, 0, "icon-b");
            GoTo("MainMenu");
            ContinueGameButton button = ContinueButton();
            Assert.True(button.gameObject.activeSelf);

            UIInput.Click(button.gameObject);
            // FromLoadSlot is set as soon as the click lands and cleared when the load is done,
            // which is what the wait relies on.
            Assert.True(SaveSystem.FromLoadSlot);
            Assert.True(EngineLoop.RunUntil(() => !SaveSystem.FromLoadSlot, 300));

            Assert.Equal(BarScene, SceneManager.GetActiveScene().name);
            Assert.Equal(4, _calendar.AllCalendarData.CurrentDay);
            Assert.Equal("icon-a", _activeCustomer.CurrentActiveCustomerData.ConversantIconGUID);
        }

        [Fact]
        public void ContinueFallsBackToTheNewestSaveWhenTheLastSlotIsEmpty()
        {
            GoTo(BarScene);
            BarSavers();
            SaveNow(3);
            // Removing all PlayerPrefs drops the last-saved slot key, so Continue has only the
            // save files to go by; slot 3 is the newest and only one.
            PlayerPrefs.DeleteAll();
            GoTo("MainMenu");
            ContinueGameButton button = ContinueButton();
            Assert.True(button.gameObject.activeSelf);

            UIInput.Click(button.gameObject);

            Assert.True(SaveSystem.FromLoadSlot);
            Assert.True(EngineLoop.RunUntil(() => !SaveSystem.FromLoadSlot, 300));
            Assert.Equal(BarScene, SceneManager.GetActiveScene().name);
        }
    
        [Fact]
        public void SlotWindowListsTheManualSlotsToSaveAndEverySaveNewestFirstToLoad()
        {
            GoTo(BarScene);
            BarSavers();
            SaveNow(2);
            // Read back as the next start reads saveinfo.dat (case and day are crossed twice: broken join 21).
            _storer.LoadSavedGameInfoFromFile();
            SetState(0, 1, "icon-b");
            // Autosave with case 0 and day 1 goes to slot 25, the first autosave slot, as the load
            // list later shows.
            CustomSaveSystem.AutoSave();
            EngineLoop.RunFrames(3);

            List<SaveSlotButton> saveSlots = SlotWindow(load: false);
            // The save list is expected to hold 25 slots whether or not they hold data.
            Assert.Equal(25, saveSlots.Count);
            SaveSlotButton two = saveSlots.Single(s => Shown(s, "_fileName") == "Save 2");
            // Slot 2 was saved with case index 1 and day 4; it shows case "1" and day "5".
            Assert.Equal("1", Shown(two, "_caseNummer"));
            Assert.Equal("5", Shown(two, "_dayNummer"));
            Assert.True(Part(two, "_saveInfo") && Part(two, "_manualSaveIndicator"));
            // An empty slot shows its _saveText part.
            Assert.True(Part(saveSlots.Single(s => Shown(s, "_fileName") == "Save 3"), "_saveText"));

            // Destroys the save list's window first, so FindObjectOfType and the slots below
            // belong only to the load list.
            Object.Destroy(Object.FindObjectOfType<SaveSlotPopulator>().gameObject);
            EngineLoop.RunFrames(1);
            // Empty slots stay in the load list but inactive, so only active slots are kept.
            List<SaveSlotButton> loadSlots = SlotWindow(load: true).Where(s => s.transform.parent.gameObject.activeSelf).ToList();
            // Newest first: the autosave in slot 25 came after the save in slot 2.
            Assert.Equal(new[] { "Save 25", "Save 2" }, loadSlots.Select(s => Shown(s, "_fileName")));
            Assert.True(Part(loadSlots[0], "_autoSaveIndicator"));
            // The autosave's case index 0 shows as "0".
            Assert.Equal("0", Shown(loadSlots[0], "_caseNummer"));
        }

        [Fact]
        public void AnUnreadableSaveDateKeepsThatSlotAndTheNextOnes()
        {
            GoTo(BarScene);
            BarSavers();
            SaveNow(2);
            SaveNow(3);
            string[] lines = SaveInfoLines();
            // Field 3 of slot 2's record, the save date, is replaced with text that cannot be read
            // as a date before the file is written and reloaded.
            lines[2] = lines[2].Replace(lines[2].Split(';')[3], "31/31/2026 99:99:99");
            File.WriteAllLines(Path.Combine(Application.persistentDataPath, "Saves/Full/saveinfo.dat"), lines);
            _storer.LoadSavedGameInfoFromFile();

            // Slot 2 and the slot after it must both still report data.
            Assert.True(_storer.HasDataInSlot(2) && _storer.HasDataInSlot(3));
        }
    
        [Fact]
        public void SavingToATakenSlotAsksFirstAndANoKeepsTheOldSave()
        {
            GoTo(BarScene);
            BarSavers();
            SaveNow(2);
            // New state with day 7, to tell an overwrite apart from the kept save.
            SetState(0, 7, "icon-b");
            List<SaveSlotButton> slots = SlotWindow(load: false);
            SaveSlotButton two = slots.Single(s => Shown(s, "_fileName") == "Save 2");
            SaveSlotButton four = slots.Single(s => Shown(s, "_fileName") == "Save 4");

            // Slot 4 is empty, so the click saves at once with no pop-up, and day 7 shows as "8".
            UIInput.Click(four.gameObject);
            Assert.True(EngineLoop.RunUntil(() => Shown(four, "_dayNummer") == "8", 30));
            Assert.True(File.Exists(SaveFile(4)));
            Assert.Null(Object.FindObjectOfType<UIPopUpWindow>());

            UIInput.Click(two.gameObject);
            // On taken slot 2, No (index 1) keeps the old save: the day still shows "5" and the
            // record still holds case 1, day 4.
            Choose(PopUpButtons()[1]);
            EngineLoop.RunFrames(5);
            Assert.Equal("5", Shown(two, "_dayNummer"));
            Assert.Contains("1;4;", SaveInfoLines()[2]);

            UIInput.Click(two.gameObject);
            // Yes (index 0) overwrites: the record now starts with the bar scene, case 0, day 7,
            // and slot 2 becomes the last saved slot.
            Choose(PopUpButtons()[0]);
            Assert.True(EngineLoop.RunUntil(() => Shown(two, "_dayNummer") == "8", 30));
            Assert.StartsWith(BarScene + ";0;7;", SaveInfoLines()[2]);
            Assert.Equal(2, PlayerPrefs.GetInt(SaveSystem.LastSavedGameSlotPlayerPrefsKey));
        }
    
        [Fact]
        public void RenameShortcutEditsTheSaveNameIntoSaveInfoButDeleteOnAnEmptySlotDoesNothing()
        {
            GoTo(BarScene);
            BarSavers();
            SaveNow(2);
            List<SaveSlotButton> slots = SlotWindow(load: false);
            SaveSlotButton two = slots.Single(s => Shown(s, "_fileName") == "Save 2");
            (InputAction delete, InputAction rename) = WindowInput();

            // The shortcuts act on the selected slot, so the slot is selected first.
            Select(two);
            // The first rename press moves the selection into the slot's name field.
            InputSimulator.Perform(rename);
            Assert.Same(two.OverrideNameField.gameObject, EventSystem.current.currentSelectedGameObject);
            two.OverrideNameField.ProcessTyping("Before the storm");
            // The second press leaves the field and returns the selection to the slot; the typed
            // name ends up as the last field of slot 2's record, after its icon.
            InputSimulator.Perform(rename);

            Assert.Same(two.gameObject, EventSystem.current.currentSelectedGameObject);
            Assert.EndsWith(";icon-a;Before the storm", SaveInfoLines()[2]);

            // Save 3 is empty, so the delete shortcut there must open no confirmation.
            Select(slots.Single(s => Shown(s, "_fileName") == "Save 3"));
            InputSimulator.Perform(delete);
            EngineLoop.RunFrames(10);
            Assert.Null(Object.FindObjectOfType<UIPopUpWindow>());
        }

        [Fact]
        public void DeleteAsksFirstThenRemovesTheSaveAndTheContinueButtonFollows()
        {
            GoTo(BarScene);
            BarSavers();
            SaveNow(2);
            SaveNow(4);
            GoTo("MainMenu");
            // Built on the main menu next to the load list, so the test can see the button follow
            // the deletions.
            ContinueGameButton continueButton = ContinueButton();
            List<SaveSlotButton> slots = SlotWindow(load: true);
            (InputAction delete, InputAction _) = WindowInput();
            SaveSlotUI four = slots.Single(s => Shown(s, "_fileName") == "Save 4").GetComponentInParent<SaveSlotUI>();

            // Delete, then No (index 1): the file stays and the selection returns to the slot.
            UIInput.Click(four.DeleteSaveSlotButton.gameObject);
            Choose(PopUpButtons()[1]);
            Assert.True(File.Exists(SaveFile(4)));
            Assert.Same(four.SaveSlotButton, EventSystem.current.currentSelectedGameObject);

            UIInput.Click(four.DeleteSaveSlotButton.gameObject);
            // Delete, then Yes: the file is gone, the slot is hidden, the last saved slot falls
            // back to slot 2, and Continue stays shown.
            Choose(PopUpButtons()[0]);
            Assert.False(File.Exists(SaveFile(4)));
            Assert.False(four.gameObject.activeSelf);
            Assert.Equal(2, PlayerPrefs.GetInt(SaveSystem.LastSavedGameSlotPlayerPrefsKey));
            Assert.True(continueButton.gameObject.activeSelf);

            Select(slots.Single(s => Shown(s, "_fileName") == "Save 2"));
            // Deleting the last remaining save through the shortcut hides the continue button.
            InputSimulator.Perform(delete);
            Choose(PopUpButtons()[0]);
            Assert.False(File.Exists(SaveFile(2)));
            Assert.False(continueButton.gameObject.activeSelf);
        }
    
        [Fact]
        public void AutosaveFollowsTheSettingQuickSaveDoesNotAndBothRotateThroughTheAutosaveSlots()
        {
            GoTo(BarScene);
            BarSavers();
            // With autosave off, AutoSave writes nothing to slot 25.
            SettingsManager.ShouldAutoSave = false;
            CustomSaveSystem.AutoSave();
            EngineLoop.RunFrames(3);
            Assert.False(File.Exists(SaveFile(25)));

            SettingsManager.ShouldAutoSave = true;
            CustomSaveSystem.AutoSave();
            EngineLoop.RunFrames(3);
            Assert.True(File.Exists(SaveFile(25)));

            SettingsManager.ShouldAutoSave = false;
            (UIButton quickSave, Transform rewards) = QuickSaveButton();
            // Quick save ignores the setting, which is off here. Two quick clicks give one save:
            // the rewards read Saving then Saved, slot 26 is written, and 27 is still absent 30
            // frames later.
            UIInput.Click(quickSave.gameObject);
            UIInput.Click(quickSave.gameObject);
            Func<string[]> shown = () => Enumerable.Range(0, rewards.childCount).Select(i => rewards.GetChild(i).Find("Title").GetComponent<I2.Loc.Localize>().Term).ToArray();
            Assert.True(EngineLoop.RunUntil(() => shown().SequenceEqual(new[] { "Saving", "Saved" }), 120));
            Assert.True(File.Exists(SaveFile(26)));
            EngineLoop.RunFrames(30);
            Assert.False(File.Exists(SaveFile(27)));

            var slots = new List<int>();
            // Records the last saved slot at the end of each later save.
            SaveSystem.saveEnded += () => slots.Add(PlayerPrefs.GetInt(SaveSystem.LastSavedGameSlotPlayerPrefsKey));
            EngineLoop.RunSeconds(3f);
            // Four quick saves spaced 3.5 seconds apart land in slots 27, 28 and 29, then wrap
            // back to 25.
            for (int i = 0; i < 4; i++)
            {
                UIInput.Click(quickSave.gameObject);
                EngineLoop.RunSeconds(3.5f);
            }
            Assert.Equal(new[] { 27, 28, 29, 25 }, slots);
        }
    
        [Fact]
        public void EverySaverRecordsItsStateAndGetsItBackWhenTheSaveIsQuickLoaded()
        {
            // Registers the bar builder before the first load, so GoTo creates the savers.
            Func<Bar> bar = BarScene_WithSavers(out string clueKey);
            GoTo(BarScene);
            Bar played = bar();
            played.Calendar.AllCalendarData = new AllCalendarData { CurrentCalenderIndex = 1, CurrentDay = 4 };
            played.ActiveCustomer.CurrentActiveCustomerData = new ActiveCustomerData { CustomerID = 4, CurrentNodeID = 12, InDrinkMixingMenu = true };
            played.DialogueActions.AddVisitedNode("Case1Anna", 12, true);
            played.DialogueActions.UpdateSavedActionCount(3);
            // The unlock completes asynchronously, hence the wait for one unlocked clue.
            played.Clues.UnlockAsync(clueKey);
            Assert.True(EngineLoop.RunUntil(() => played.Clues.Value.Count == 1, 30));
            played.ClueSaver.SetGridPositionForClue(played.Clues.Value[0], new Vector2(2, 1));
            played.Statistics.TrackedStatistics.ServedAlcohol = 2.5f;
            played.Tutorial.Completed = true;
            // Customer 4 is loaded through its database reference, then met, and its affection set
            // to 12 before saving to slot 5.
            played.Customers.StartCoroutine(played.Customers.LoadCustomerWithID(4, true));
            Assert.True(EngineLoop.RunUntil(() => played.Customers.Customers.ContainsKey(4), 30));
            played.Customers.MeetCustomer(played.Customers.Customers[4], false);
            played.Customers.Customers[4].SaveData.CustomerAffection = 12;
            SaveNow(5);

            // Changed after saving, so the load assertions show that slot 5's day 4 and 2.5 came
            // back, not these values.
            played.Calendar.AllCalendarData = new AllCalendarData { CurrentDay = 6 };
            played.Statistics.TrackedStatistics.ServedAlcohol = 9f;
            int applied = 0;
            SaveSystem.saveDataApplied += () => applied++;
            // QuickLoad is called directly on an inactive object; the restored values show that
            // slot 5, the last one saved, was read.
            Inactive("QuickLoad").AddComponent<QuickLoadButton>().QuickLoad();
            Assert.True(EngineLoop.RunUntil(() => !SaveSystem.FromLoadSlot, 300));
            Bar loaded = bar();
            // The load rebuilt the bar scene, giving a new Bar.
            Assert.NotSame(played, loaded);
            // Clue and customer data come in behind initialization waits, so the test waits for
            // both before asserting.
            Assert.True(EngineLoop.RunUntil(() => !loaded.ClueSaver.InitializationWait.keepWaiting && loaded.Customers.AllMetCustomers.Count == 1, 60));

            // saveDataApplied is raised once for the load.
            Assert.Equal(1, applied);
            Assert.False(loaded.Statistics.InitializationWait.keepWaiting);
            // CalendarSaver gives the restored case and day as static values.
            Assert.Equal((1, 4), (CalendarSaver.CurrentCalendar, CalendarSaver.CurrentDay));
            Assert.Equal((4, 12, true), (loaded.ActiveCustomer.CurrentActiveCustomerData.CustomerID, loaded.ActiveCustomer.CurrentActiveCustomerData.CurrentNodeID, loaded.ActiveCustomer.CurrentActiveCustomerData.InDrinkMixingMenu));
            Assert.True(loaded.DialogueActions.HasVisitedNode("Case1Anna", 12, true));
            Assert.Equal(3, loaded.DialogueActions.SaveActionCount);
            Assert.Equal(3, Assert.Single(loaded.Clues.Value).Id);
            Assert.True(loaded.ClueSaver.TryGetGridPositionForClue(loaded.Clues.Value[0], out Vector2 position));
            Assert.Equal(new Vector2(2, 1), position);
            Assert.Equal(2.5f, loaded.Statistics.TrackedStatistics.ServedAlcohol);
            Assert.True(loaded.Tutorial.Completed);
            Assert.Equal(12, loaded.Customers.AllMetCustomers[0].SaveData.CustomerAffection);
        }
    
        [Fact]
        public void SaveEditorGeneratesASaveFromItsSettingsAndImportsItBack()
        {
            var editor = SaveEditor();
            // Two customer children (template and Anna) and a day max of 3 show that the editor
            // has loaded its customers and calendar.
            Assert.True(EngineLoop.RunUntil(() => editor.customers.childCount == 2 && editor.day.maxValue == 3, 30));
            GenerativeCustomerData row = editor.customers.GetChild(1).GetComponent<GenerativeCustomerData>();
            Toggle found = Inspector.Get<Toggle>(row, "_foundToggle");
            Slider affection = Inspector.Get<Slider>(row, "_affectionSlider");

            // Day slider value 2 marks Anna found; the generated record stores day 1, so the
            // slider reads one above the saved day.
            editor.day.value = 2;
            Assert.True(found.isOn);
            affection.value = 7;
            editor.slot.value = 6;
            int ended = 0;
            SaveSystem.saveEnded += () => ended++;
            UIInput.Click(editor.generate.gameObject);
            Assert.True(EngineLoop.RunUntil(() => ended == 1, 10));

            Assert.StartsWith(BarScene + ";0;1;", SaveInfoLines()[6]);
            // Affection 7 from the slider is stored in the Customers data of slot 6.
            Assert.Contains("\"CustomerAffection\":7", SaveSystem.Deserialize<SavedGameData>(File.ReadAllText(SaveFile(6))).GetData("Customers"));

            // Back on day 1, the found toggle turns off.
            editor.day.value = 1;
            Assert.False(found.isOn);
            editor.slot.value = 7;
            // Slot 7 holds no save, so import is disabled.
            Assert.False(editor.import.interactable);
            editor.slot.value = 6;
            UIInput.Click(editor.import.gameObject);

            // Import restores slider value 2 and calendar day 1, with found and affection back as
            // saved.
            Assert.Equal(2, editor.day.value);
            Assert.Equal(1, editor.calendar.GetCurrentDay());
            Assert.True(found.isOn);
            Assert.Equal(7, affection.value);
        }
    
        [Fact]
        public void SaveEditorKeepsTheDialogueFlagsAndUnlockedCluesOfTheSaveItGenerates()
        {
            var editor = SaveEditor();
            // Flags: template plus the two Flag_ rows; clues: template plus Knife; customers:
            // template plus Anna.
            Assert.True(EngineLoop.RunUntil(() => editor.flags.childCount == 3 && editor.clues.childCount == 2 && editor.customers.childCount == 2 && editor.day.maxValue == 3, 30));
            // Finds a flag row by its label, the variable name without Flag_.
            Toggle Flag(string label) => editor.flags.GetComponentsInChildren<GenerativeFlagSetting>().Single(f => Inspector.Get<TMP_Text>(f, "_label").text == label).GetComponentInChildren<Toggle>();
            Toggle met = Flag("AnnaMet"), storm = Flag("Storm");
            Toggle knife = editor.clues.GetChild(1).GetComponentInChildren<Toggle>();

            editor.day.value = 2;
            // On day 2 AnnaMet is already on; Storm and the Knife clue are switched on by the
            // clicks below.
            Assert.True(met.isOn);
            UIInput.Click(storm.gameObject);
            UIInput.Click(knife.gameObject);
            editor.slot.value = 6;
            int ended = 0;
            SaveSystem.saveEnded += () => ended++;
            UIInput.Click(editor.generate.gameObject);
            Assert.True(EngineLoop.RunUntil(() => ended == 1, 10));
            SavedGameData saved = SaveSystem.Deserialize<SavedGameData>(File.ReadAllText(SaveFile(6)));
            // The DialogueSystem data holds the flags as Lua assignments, and the clue data holds
            // clue id 5.
            Assert.Contains("Variable[\"Flag_Storm\"]=true", saved.GetData("DialogueSystem"));
            Assert.Contains("\"ClueId\":5", saved.GetData("UnlockedClues"));

            // Clicking both off and going to day 0 clears every toggle and the Lua variable.
            UIInput.Click(storm.gameObject);
            UIInput.Click(knife.gameObject);
            editor.day.value = 0;
            Assert.False(storm.isOn || knife.isOn || met.isOn || DialogueLua.GetVariable("Flag_Storm", false));
            // Moving the slot slider away and back reports a change to 6 again; setting the same
            // value would not raise one.
            editor.slot.value = 7;
            editor.slot.value = 6;
            UIInput.Click(editor.import.gameObject);

            // Import restores the toggles and writes the flags back into Lua.
            Assert.True(storm.isOn && knife.isOn && met.isOn);
            Assert.True(DialogueLua.GetVariable("Flag_Storm", false));
            Assert.True(DialogueLua.GetVariable("Flag_AnnaMet", false));
        }

        /// <summary>The main menu button of the bar's menu: MainMenuButton, then SceneLoadButton to the main menu.</summary>
        private static GameObject MainMenuButton()
        {
            GameObject button = Inactive("MainMenuButton", typeof(Button), typeof(UIElement), typeof(UIButton));
            var menu = button.AddComponent<MainMenuButton>();
            var sceneLoad = button.AddComponent<SceneLoadButton>();
            Inspector.Set(sceneLoad, "_sceneType", EScenetype.MainMenu);
            // GoToMainMenu runs first, then OpenScene loads the main menu.
            OnPressed(button, (menu, nameof(global::MainMenuButton.GoToMainMenu)), (sceneLoad, nameof(SceneLoadButton.OpenScene))).SetActive(true);
            return button;
        }

        [Fact]
        public void MainMenuButtonChangesSceneWithoutSaving()
        {
            GoTo(BarScene);
            BarSavers();
            GameObject button = MainMenuButton();

            UIInput.Click(button);
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu" && !SaveSystem.isLoadingScene, 300));

            // The button belonged to the unloaded bar scene, so the destroyed object compares
            // equal to null.
            Assert.True(button == null);
            // No save file exists in any folder under persistentDataPath.
            Assert.Empty(Directory.GetFiles(Application.persistentDataPath, "save_*.dat", SearchOption.AllDirectories));
        }

        [Fact]
        public void MainMenuButtonDuringAConversationStopsTheEventsAndConversationsAndSavesNothing()
        {
            GoTo(BarScene);
            // Qualified because inside this class the simple name BarScene means the string
            // constant.
            Game.Tests.BarScene bar = Game.Tests.BarScene.Build();
            DialogueDatabase bob = Game.Tests.BarScene.NewDialogue("Bob");
            Game.Tests.BarScene.Line(bob, 1, false, "Evening.");
            bar.AddCustomer(1, "Bob", ESeat.SeatOne, bob);
            bar.Start();
            // Talks to the customer in the first seat and waits for its line to show, so a
            // conversation is running when the button is pressed.
            bar.Talk(bar.Seats[0]);
            Assert.True(EngineLoop.RunUntil(() => bar.SubtitleText == "Evening.", 600));

            UIInput.Click(MainMenuButton());

            // Right after the click, events are stopped and the conversation has ended, before the
            // scene change completes.
            Assert.True(bar.EventStarter.StopEvents);
            Assert.False(DialogueManager.isConversationActive);
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu" && !SaveSystem.isLoadingScene, 300));
            EngineLoop.RunFrames(10);
            Assert.Empty(Directory.GetFiles(Application.persistentDataPath, "save_*.dat", SearchOption.AllDirectories));
        }

        [Fact]
        public void QuitButtonQuitsTheApplication()
        {
            // An active ApplicationState is present so its IsInShutdown can be read after
            // quitting.
            Activate(Inactive("ApplicationState").AddComponent<ApplicationState>());
            GameObject button = Inactive("Quit", typeof(Button), typeof(UIElement), typeof(UIButton));
            OnPressed(button, (button.AddComponent<QuitGameButton>(), nameof(QuitGameButton.QuitGame))).SetActive(true);
            EngineLoop.RunFrames(1);

            UIInput.Click(button);

            // Quitting both asks the engine loop to quit and puts ApplicationState into shutdown.
            Assert.True(EngineLoop.QuitRequested);
            Assert.True(ApplicationState.IsInShutdown);
        }

        [Fact]
        public void ASecondSlotClickWhileALoadRunsIsIgnored()
        {
            GoTo(BarScene);
            BarSavers();
            SaveNow(2);
            SetState(0, 7, "icon-b");
            SaveNow(4);
            GoTo("MainMenu");
            List<SaveSlotButton> slots = SlotWindow(load: true);

            // A click on slot 4 while slot 2 loads; the end state shows day 4, the slot 2 state,
            // so the second click had no effect.
            UIInput.Click(slots.Single(s => Shown(s, "_fileName") == "Save 2").gameObject);
            UIInput.Click(slots.Single(s => Shown(s, "_fileName") == "Save 4").gameObject);
            Assert.True(EngineLoop.RunUntil(() => !SaveSystem.FromLoadSlot, 300));
            EngineLoop.RunFrames(5);

            Assert.Equal(BarScene, SceneManager.GetActiveScene().name);
            Assert.Equal(4, _calendar.AllCalendarData.CurrentDay);
        }

        [Fact]
        public void QuickSaveAndQuickLoadDoNothingWhileTheLoadingScreenIsOpenOrTheSlotIsEmpty()
        {
            GoTo(BarScene);
            BarSavers();
            // A LoadingScreen with its canvas group and content, opened and closed below around
            // the quick save and quick load attempts.
            GameObject screen = Inactive("LoadingScreen");
            var loading = screen.AddComponent<LoadingScreen>();
            Inspector.Set(loading, "_canvasGroup", screen.AddComponent<CanvasGroup>());
            Inspector.Set(loading, "_parent", Child(screen, "Content"));
            screen.SetActive(true);
            (UIButton quickSave, Transform rewards) = QuickSaveButton();
            var quickLoad = Inactive("QuickLoad").AddComponent<QuickLoadButton>();
            Inspector.Set(quickLoad, "_saveButton", quickSave);

            // With no save yet, quick load starts nothing and sets the quick save button to not
            // interactable.
            quickLoad.QuickLoad();
            Assert.False(SaveSystem.FromLoadSlot);
            Assert.False(quickSave.Interactable);

            // Re-enabled, so what blocks the click below is the open loading screen and not the
            // button's interactability.
            quickSave.Interactable = true;
            LoadingScreen.Open(screen);
            UIInput.Click(quickSave.gameObject);
            // SaveNow goes through CustomSaveSystem and still writes slot 2, so a last saved slot
            // exists for the quick load.
            SaveNow(2);
            quickLoad.QuickLoad();
            EngineLoop.RunFrames(10);
            LoadingScreen.Close(screen);

            // With the screen open, no load and no quick save happened: no reward was shown and
            // the first autosave slot, 25, has no file.
            Assert.False(SaveSystem.FromLoadSlot);
            Assert.Equal(0, rewards.childCount);
            Assert.False(File.Exists(SaveFile(25)));
        }
    }
}
