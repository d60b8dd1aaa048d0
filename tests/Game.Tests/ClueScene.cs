/*
 * Creates clue, dialogue, input and recipe assets and registers them with the stub AssetRegistry.
 * It then assembles the home-phase clue board and the notebook clue tab from components whose
 * private serialized fields are filled through Inspector. Most objects are created inactive with
 * Inactive, given components and fields with Add, and switched on only at the end, so each
 * component's Awake and OnEnable see complete fields. Board and ClueTab return the pieces a test
 * drives. The other helpers build saved games under the keys the savers use ("UnlockedClues",
 * "Customers"), simulate drags and pin clicks, and read back the shown titles or recipe terms.
 */
using System.Collections.Generic;
using I2.Loc;
using PixelCrushers.DialogueSystem;
using Stubs.Addressables;
using Stubs.Engine;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Game.Tests
{
    /// <summary>
    /// Builds the clue assets and the objects of the home phase and the bar that hold the clues, as
    /// their scenes and the asset database would.
    /// </summary>
    internal static class ClueScene
    {
        /// <summary>A clue asset as the editor writes it (its id is a hidden serialized auto-property).</summary>
        internal static Clue NewClue(int id, string term, EClueType type = EClueType.Case, int customer = -1)
        {
            // The asset's name is set to the term because Entry finds clues by that name; e.g.
            // NewClue(10, "Case0Knife") is named Case0Knife.
            var clue = ScriptableObject.CreateInstance<Clue>();
            clue.name = term;
            Inspector.Set(clue, "<Id>k__BackingField", id);
            Inspector.Set(clue, "_name", (LocalizedString)term);
            // The description term is the name term plus "Desc", so "Case0Knife" gives
            // "Case0KnifeDesc".
            Inspector.Set(clue, "_description", (LocalizedString)(term + "Desc"));
            Inspector.Set(clue, "_type", type);
            Inspector.Set(clue, "_linkedCustomer", customer);
            return clue;
        }

        /// <summary>Registers the clues and a database of them; returns the database and its reference.</summary>
        internal static ClueDatabase Database(out AssetReferenceT<ClueDatabase> reference, params Clue[] clues)
        {
            var database = ScriptableObject.CreateInstance<ClueDatabase>();
            // A new dictionary is assigned first, so the database holds only the clues passed in.
            database.Objects = new IndexToClueAssetReferenceDictionary();
            foreach (Clue clue in clues)
            {
                // Each clue is keyed by its own Id and wrapped in a reference registered with
                // AssetRegistry, so it resolves like an addressable asset.
                database.Objects[clue.Id] = AssetRegistry.NewReference<AssetReferenceT<Clue>>(clue);
            }
            reference = AssetRegistry.NewReference<AssetReferenceT<ClueDatabase>>(database);
            return database;
        }

        /// <summary>
        /// Registers a combination container in which each tuple is a result clue id plus the ids
        /// that combine into it. For example, (20, new[] {10, 11}) makes clue 20 from 10 and 11,
        /// and passing no tuples gives an empty container.
        /// </summary>
        internal static AssetReferenceT<ClueCombinationContainer> Combinations(params (int result, int[] ids)[] combinations)
        {
            var container = ScriptableObject.CreateInstance<ClueCombinationContainer>();
            foreach (var (result, ids) in combinations)
            {
                // new List<int>(ids) copies the array, so the caller can change that array later
                // without touching the combination.
                container.ClueCombinations.Add(new ClueCombinationData { ClueIds = new List<int>(ids), ResultingClue = result });
            }
            return AssetRegistry.NewReference<AssetReferenceT<ClueCombinationContainer>>(container);
        }

        /// <summary>A dialogue database whose items name the case clues (field "ClueReference" = the clue's key).</summary>
        internal static DialogueDatabase Dialogue(params (string itemName, string clueKey)[] items)
        {
            var database = ScriptableObject.CreateInstance<DialogueDatabase>();
            foreach (var (itemName, clueKey) in items)
            {
                // Ids come from the count before each add, so items are numbered 1, 2, 3 in
                // argument order.
                var item = new Item { id = database.items.Count + 1 };
                item.Name = itemName;
                Field.SetValue(item.fields, ClueLoader.CLUE_REFERENCE_ITEM_FIELD_NAME, clueKey);
                database.items.Add(item);
            }
            return database;
        }

        /// <summary>
        /// Creates a GameObject that is already inactive, optionally with a RectTransform and under
        /// a parent. Components added to it therefore run no Awake or OnEnable until it and its
        /// parents are switched on.
        /// </summary>
        internal static GameObject Inactive(string name, GameObject parent = null, bool rect = false)
        {
            var go = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            go.SetActive(false);
            if (parent != null)
            {
                // Passing worldPositionStays false keeps the new object's local position, rotation
                // and scale instead of recomputing them against the parent.
                go.transform.SetParent(parent.transform, false);
            }
            return go;
        }

        /// <summary>Adds a component and sets its serialized fields (name, value pairs), as the inspector would.</summary>
        internal static T Add<T>(GameObject go, params object[] fields) where T : Component
        {
            T component = go.AddComponent<T>();
            // fields holds name, value pairs, so its length must be even. For example, {"_a", 1,
            // "_b", x} sets _a to 1 and then _b to x, while an odd length reads past the end.
            for (int i = 0; i < fields.Length; i += 2)
            {
                Inspector.Set(component, (string)fields[i], fields[i + 1]);
            }
            return component;
        }

        /// <summary>UnlockedClues and its saver (saved under "UnlockedClues") on one object.</summary>
        internal static UnlockedClueSaver Clues(GameObject go, AssetReferenceT<ClueDatabase> database)
        {
            var unlocked = Add<UnlockedClues>(go);
            var saver = Add<UnlockedClueSaver>(go, "_unlockedClues", unlocked, "_clueDatabase", database);
            // The key must match the one SaveWith writes, so a saved game built there is read by
            // this saver.
            saver.key = "UnlockedClues";
            return saver;
        }

        /// <summary>Raises the calendar's "current day initialized", as CalendarManager does once the day is set up.</summary>
        internal static void InitializeDay(AllCalendarData calendar)
        {
            // The event is read from its field by name, and ?. makes this a no-op when that field
            // is null.
            Inspector.Get<AllCalendarData.InitializeNewDayEvent>(calendar, "OnCurrentDayInitialized")?.Invoke(calendar.CurrentDay);
        }

        /// <summary>
        /// Wraps a new InputAction with no bindings in an InputActionReference asset. Button is the
        /// default type; Value is passed for the pointer and the gamepad move.
        /// </summary>
        internal static InputActionReference ActionRef(string name, InputActionType type = InputActionType.Button)
        {
            var reference = ScriptableObject.CreateInstance<InputActionReference>();
            reference.Set(new InputAction(name, type));
            return reference;
        }

        /// <summary>The event system and the input device manager every UI scene holds.</summary>
        internal static void UIBase()
        {
            // Drag and ClickPin build their event data from EventSystem.current, which needs this
            // EventSystem to exist.
            var events = new GameObject("EventSystem");
            events.AddComponent<EventSystem>();
            new GameObject("InputDeviceManager").AddComponent<InputDeviceManager>();
        }

        /// <summary>
        /// The clue UI prefab of the board's list: a button, image, titles, a background and a
        /// hidden pin; draggable (the gamepad's drag input is linked while its button is selected), with a
        /// hover tooltip showing the same clue. Registered with the asset database, returns its reference.
        /// </summary>
        internal static AssetReferenceT<GameObject> CluePrefab(InputActionReference drag, InputActionReference move)
        {
            // ClueObject returns the root still inactive, so none of its components has woken when
            // it is registered below.
            GameObject root = ClueObject();
            var draggable = Add<UIDraggable>(root, "_pin", root.GetComponent<ClueUI>().Pin, "_gamepadInput", drag, "_gamepadMove", move);
            var element = root.transform.Find("Button").GetComponent<UIElement>();
            Inspector.Get<UnityEvent>(element, "_onSelected").AddPersistentListener(draggable, nameof(UIDraggable.LinkInput));
            Inspector.Get<UnityEvent>(element, "_onDeselected").AddPersistentListener(draggable, nameof(UIDraggable.UnlinkInput));
            // The tooltip is a second full ClueObject nested in the root. _disableOnStart hides it
            // once it starts, and ClueTooltip pairs it with the root's ClueUI.
            GameObject tooltip = ClueObject();
            tooltip.transform.SetParent(root.transform, false);
            Inspector.Set(tooltip.GetComponent<ClueUI>(), "_disableOnStart", true);
            Add<ClueTooltip>(root, "_tooltipUi", tooltip.GetComponent<ClueUI>(), "_parentClueUi", root.GetComponent<ClueUI>());
            return AssetRegistry.NewReference<AssetReferenceT<GameObject>>(root);
        }

        /// <summary>The combine pop-up prefab: a clue UI that fades in, moves to its target and waits for a click.</summary>
        internal static AssetReferenceGameObject CombinePopupPrefab(InputActionReference click)
        {
            GameObject root = ClueObject();
            var group = root.AddComponent<CanvasGroup>();
            // One CanvasGroup serves as both the fading group and the description group. _target
            // is the root's own transform, so moving to the target leaves the pop-up where it is.
            Add<CombineCluesSequence>(root, "_combinationCanvasGroup", new ObjectDuration<CanvasGroup> { Object = group },
                "_moveToTarget", new ObjectDuration<Transform> { Object = root.transform }, "_target", root.transform,
                "_descriptionGroup", new ObjectDuration<CanvasGroup> { Object = group }, "_clickAction", click);
            return AssetRegistry.NewReference<AssetReferenceGameObject>(root);
        }

        /// <summary>
        /// Builds the inactive root of a clue entry with Button, Image, Background, New, Title,
        /// Description and Pin children, plus a ClueUI whose private fields point at them. The
        /// prefab helpers add whatever differs.
        /// </summary>
        internal static GameObject ClueObject()
        {
            GameObject root = Inactive("ClueUI", null, true);
            var button = Inactive("Button", root, true);
            Add<UIButton>(button);
            var image = Inactive("Image", root, true).AddComponent<Image>();
            var background = Inactive("Background", root, true).AddComponent<Image>();
            var isNew = Inactive("New", root, true);
            var title = Inactive("Title", root, true).AddComponent<Localize>();
            var description = Inactive("Description", root, true).AddComponent<Localize>();
            var pinObject = Inactive("Pin", root, true);
            var clueUI = root.AddComponent<ClueUI>();
            // Pin and ClueUI point at each other: the pin's _attachedClueUI is this ClueUI, and
            // the ClueUI's _pin is this pin.
            var pin = Add<Pin>(pinObject, "_attachedClueUI", clueUI);
            Inspector.Set(clueUI, "_button", button.GetComponent<UIButton>());
            Inspector.Set(clueUI, "_bigImage", image);
            Inspector.Set(clueUI, "_background", background);
            Inspector.Set(clueUI, "_newIndicator", isNew);
            Inspector.Set(clueUI, "_titleLoc", title);
            Inspector.Set(clueUI, "_descriptionLoc", description);
            Inspector.Set(clueUI, "_pin", pin);
            // _disableOnStart is false for a list entry; the tooltip and the notebook's detail
            // panel set it to true.
            Inspector.Set(clueUI, "_disableOnStart", false);
            // All children except Pin are switched on; Pin and the root stay inactive until a
            // caller activates them.
            foreach (GameObject child in new[] { button, image.gameObject, background.gameObject, isNew, title.gameObject, description.gameObject })
            {
                child.SetActive(true);
            }
            return root;
        }

        /// <summary>The home phase's clue board: the list, the drag canvas with its drop area, the pin connector and the open and close sequences.</summary>
        internal sealed class Board
        {
            /// <summary>
            /// Saver and Unlocked are the clue state shared by the creator, the pin connector, the
            /// list populator and the combination component.
            /// </summary>
            internal UnlockedClueSaver Saver;
            internal UnlockedClues Unlocked;
            internal GameObject MindPalace;
            internal Transform List;
            internal UIDropArea DropArea;
            internal UIDragger Dragger;
            /// <summary>
            /// Pointer is the Value action that Drag performs to move the mouse to a screen point.
            /// </summary>
            internal InputActionReference Pointer;
            internal ClueListPopulator Populator;
            internal PinConnector Connector;
            internal StartClueBoardTweenSequence Open;
            internal EndClueBoardTweenSequence Close;
            internal GameObjectSelector Selector;
            /// <summary>
            /// Fail and Success are the pin connector's fail and success sequencers, both built
            /// with _fireOnStart false.
            /// </summary>
            internal LoadSequencer Fail;
            internal LoadSequencer Success;
            internal Transform Popups;
            internal InputActionReference PopupClick;
            internal TMPro.TMP_Dropdown Suspects;
            internal Toggle Category;
            internal GameObject GridButton;
            internal GameObject ResetButton;
            /// <summary>
            /// Drag and Move are the gamepad actions that every clue entry built from CluePrefab is
            /// wired with.
            /// </summary>
            internal InputActionReference Drag;
            internal InputActionReference Move;
        }

        /// <summary>The board; the case's questionnaire names these suspects (customers "Suspect{id}", loaded once met).</summary>
        internal static Board BuildBoard(AssetReferenceT<ClueDatabase> database, AssetReferenceT<ClueCombinationContainer> combinations, params int[] suspects)
        {
            // UIBase runs first so that the EventSystem and the input device manager exist before
            // any board component wakes.
            UIBase();
            var board = new Board();
            // Everything hangs under HomePhase, which is activated last, so every component wakes
            // only after all its fields are set.
            var home = Inactive("HomePhase");
            board.Saver = Clues(home, database);
            board.Unlocked = board.Saver.GetUnlockedCluesObject();
            var creator = Add<ClueDataCreator>(home, "_unlockedClues", board.Unlocked, "_unlockedClueSaver", board.Saver, "_clueCombinationAssetReference", combinations);
            var databaseLoader = Add<DatabaseClueLoader>(home, "_clueDatabaseRef", database);
            var camera = Add<Camera>(Inactive("Camera", home));
            camera.orthographic = true;
            // An orthographic size of half the pixel height makes one world unit equal one pixel:
            // 600 px tall gives size 300, a view 600 units high.
            camera.orthographicSize = camera.pixelHeight / 2f;

            // Parts that stay off in this scene: the world selector and the prompts the sequences only switch.
            var dormant = Inactive("Dormant");
            board.Selector = dormant.AddComponent<GameObjectSelector>();
            var overrider = dormant.AddComponent<SelectableInputOverrider>();
            var caseFile = ScriptableObject.CreateInstance<QuestionnaireData>();
            var customers = ScriptableObject.CreateInstance<CustomerDatabase>();
            // Each suspect id gets a question with the name term Suspect{id} and a customer asset
            // of that name; e.g. ids 2 and 3 give Suspect2 and Suspect3.
            foreach (int id in suspects)
            {
                caseFile.Questions.Add(new KillerBasedQuestionnaireResponses { KillerCustomerId = id, KillerNameTerm = "Suspect" + id });
                customers.Objects[id] = AssetRegistry.NewReference<AssetReferenceT<Customer>>(BarScene.NewCustomer(id, "Suspect" + id));
            }
            var caseFiles = ScriptableObject.CreateInstance<QuestionnaireDatabase>();
            caseFiles.QuestionnairePerCase.Add(AssetRegistry.NewReference<AssetReferenceT<QuestionnaireData>>(caseFile));
            var calendar = Add<CalendarSaver>(home);
            calendar.AllCalendarData = new AllCalendarData();
            var customerLoader = Add<CustomerLoader>(home, "_customerDatabaseAssetRef", AssetRegistry.NewReference<AssetReferenceT<CustomerDatabase>>(customers));
            var customerSaver = Add<CustomerSaver>(home, "_customerLoader", customerLoader);
            // This key matches the one Met writes the met customers under.
            customerSaver.key = "Customers";
            var dropdownObject = Inactive("SuspectDropdown", home, true);
            board.Suspects = dropdownObject.AddComponent<TMPro.TMP_Dropdown>();
            // The suspect dropdown reads a Questionnaire built in place from the single-case
            // database and the calendar saver. It labels its options with the All and Others
            // terms.
            var suspectFilter = Add<SuspectDropdown>(dropdownObject, "_questionnaire", Add<Questionnaire>(home, "_questionnaireDatabase",
                    AssetRegistry.NewReference<AssetReferenceT<QuestionnaireDatabase>>(caseFiles), "_calendarSaver", calendar),
                "_customerLoader", customerLoader, "_customerSaver", customerSaver, "_allText", (LocalizedString)"All", "_othersText", (LocalizedString)"Others");

            var canvasObject = Inactive("DragCanvas", home, true);
            Add<Canvas>(canvasObject).worldCamera = camera;
            var dragParent = Inactive("DragParent", canvasObject, true);
            var dropObject = Inactive("DropArea", canvasObject, true);
            ((RectTransform)dropObject.transform).sizeDelta = new Vector2(1000f, 800f);
            board.DropArea = dropObject.AddComponent<UIDropArea>();
            board.Pointer = ActionRef("Point", InputActionType.Value);
            board.Drag = ActionRef("HomePhaseDrag");
            board.Move = ActionRef("HomePhaseMove", InputActionType.Value);
            var cursorObject = Inactive("VirtualMouse", canvasObject, true);
            // The virtual mouse gets the canvas rect to work in, reads the gamepad move action and
            // uses its own transform as the visual.
            var cursor = Add<VirtualMouseControl>(cursorObject, "_canvasRectTransform", canvasObject.transform, "_mouseVisual", cursorObject.transform, "_gamepadMovement", board.Move);
            board.Dragger = Add<UIDragger>(canvasObject, "_dragCanvas", canvasObject.GetComponent<Canvas>(), "_dragParent", dragParent.transform,
                "_dropArea", board.DropArea, "_pointer", board.Pointer, "_virtualMouse", cursor);

            board.MindPalace = Inactive("MindPalace", home, true);
            var listObject = Inactive("List", board.MindPalace, true);
            board.List = Inactive("Content", listObject, true).transform;
            var ordered = Add<OrderedListInput>(listObject, "_listParent", board.List);
            board.Fail = Add<LoadSequencer>(Inactive("FailSequence", home), "_fireOnStart", false);
            var success = board.Success = Add<LoadSequencer>(Inactive("SuccessSequence", home), "_fireOnStart", false);
            // Correct, Partial and Wrong are shaderless materials told apart only by name (see
            // Named). The drop area object is passed as the clue board.
            board.Connector = Add<PinConnector>(Inactive("PinConnector", home), "_releaseDrag", ActionRef("ReleaseDrag"),
                "_mouseReleaseInputAction", ActionRef("MouseRelease"), "_clueLoader", databaseLoader,
                "_clueCombinationAssetReference", combinations, "_failSequence", board.Fail, "_successSequence", success,
                "_clueBoard", dropObject, "_unlockedClues", board.Unlocked, "_unlockedClueSaver", board.Saver, "_camera", camera,
                "_selectableInputOverrider", overrider, "_virtualMouse", cursor, "_correct", Named("Correct"), "_partial", Named("Partial"), "_wrong", Named("Wrong"));
            // The populator's entry prefab is CluePrefab built with the board's Drag and Move. The
            // populator is also linked to the dragger, saver, creator, suspect dropdown and pin
            // connector.
            board.Populator = Add<ClueListPopulator>(listObject, "_dragger", board.Dragger, "_saver", board.Saver, "_clueData", creator,
                "_orderedListInput", ordered, "_dropdown", suspectFilter, "_mindPalace", board.MindPalace, "_pinConnector", board.Connector,
                "_listParent", board.List, "_clueUiObject", CluePrefab(board.Drag, board.Move));
            board.Category = Add<Toggle>(Inactive("CaseCluesToggle", board.MindPalace, true));
            // The category toggle starts on, and ToggleableCategory ties it to the list object.
            board.Category.isOn = true;
            Add<ToggleableCategory>(board.Category.gameObject, "_objectToToggle", listObject, "_toggle", board.Category);
            // Pressed wires each button's _onPressed to a component on HomePhase: GridButton to
            // ForceClueInGrid, and ResetButton to ResetClues with the populator, connector and
            // drop area.
            board.GridButton = Pressed(board.MindPalace, "GridButton", Add<GridClueButton>(home, "_dropArea", dropObject), nameof(GridClueButton.ForceClueInGrid));
            board.ResetButton = Pressed(board.MindPalace, "ResetButton", Add<ResetClueButton>(home, "_clueListPopulator", board.Populator,
                "_pinConnector", board.Connector, "_dropArea", dropObject), nameof(ResetClueButton.ResetClues));

            // The persistent listeners the scene wires: a released clue is dropped on the board or goes back to the list.
            Inspector.Get<UnityEvent<RectTransform>>(board.Dragger, "_onRelease").AddListener(board.DropArea.AttachIfInArea);
            Inspector.Get<UnityEvent<RectTransform>>(board.DropArea, "_onAttached").AddListener(board.Populator.SetOnBoardPosition);
            // A clue attached to the drop area is reported both to the populator, through
            // SetOnBoardPosition, and to the connector, through EnablePin.
            Inspector.Get<UnityEvent<RectTransform>>(board.DropArea, "_onAttached").AddListener(board.Connector.EnablePin);
            Inspector.Get<UnityEvent<RectTransform>>(board.DropArea, "_onNotAttached").AddListener(board.Populator.ReattachClueObject);

            board.Popups = Inactive("Popups", home, true).transform;
            board.PopupClick = ActionRef("Click");
            Add<ClueCombination>(home, "_unlockedClues", board.Unlocked, "_dataCreator", creator, "_popupParent", board.Popups,
                "_clueCombinationPopup", CombinePopupPrefab(board.PopupClick), "_selectableInputOverrider", overrider);

            var fade = Inactive("Fade", home, true);
            // The fade object is built inactive and is not in the switch-on list below, so it
            // stays off; the sequences only receive its CustomerSeatingFade.
            var fadeScreen = Add<CustomerSeatingFade>(fade, "_fadeIOImage", fade.AddComponent<Image>());
            // One field list feeds both sequences, so opening and closing act on the same mind
            // palace, background, back button, prompts, fade and selector.
            object[] sequenceFields =
            {
                "_mindPalace", board.MindPalace, "_clueboardBackground", Inactive("ClueboardBackground", home),
                "_backButton", Inactive("BackButton", home), "_gamepadPrompts", Inactive("GamepadPrompts", home),
                "_fadeScreen", fadeScreen, "_gameobjectSelector", board.Selector
            };
            board.Open = Add<StartClueBoardTweenSequence>(home, sequenceFields);
            board.Close = Add<EndClueBoardTweenSequence>(home, sequenceFields);

            // These parts are switched on before HomePhase. ClueboardBackground, BackButton,
            // GamepadPrompts, Fade and everything on Dormant stay off.
            foreach (GameObject part in new[] { dropdownObject, canvasObject, cursorObject, board.Category.gameObject, dragParent, dropObject, board.MindPalace, listObject, board.List.gameObject,
                         board.Fail.gameObject, success.gameObject, board.Popups.gameObject, board.Connector.gameObject, camera.gameObject })
            {
                part.SetActive(true);
            }
            home.SetActive(true);
            return board;
        }

        /// <summary>A UI button (UIButton) whose press calls a method, wired as the inspector would.</summary>
        internal static GameObject Pressed(GameObject parent, string name, Component target, string method)
        {
            var go = Inactive(name, parent, true);
            Inspector.Get<UnityEvent>(Add<UIButton>(go), "_onPressed").AddPersistentListener(target, method);
            // The button is switched on only after its listener is added, so UIButton starts with
            // the wiring in place.
            go.SetActive(true);
            return go;
        }

        /// <summary>Adds to a saved game the customers met so far (the customer saver loads them).</summary>
        internal static PixelCrushers.SavedGameData Met(PixelCrushers.SavedGameData saved, params int[] customers)
        {
            var data = new AllCustomersSaveData();
            foreach (int id in customers)
            {
                // Each met customer is saved as a fresh CustomerData for its id.
                data.CustomerData.Add(new Customer.CustomerData(id));
            }
            // Stored under "Customers" with NoSceneIndex, the same key BuildBoard gives the
            // customer saver.
            saved.SetData("Customers", PixelCrushers.SaveSystem.NoSceneIndex, PixelCrushers.SaveSystem.Serialize(data));
            return saved;
        }

        /// <summary>A saved game holding these clues as unlocked (the entry can be edited before it is saved).</summary>
        internal static PixelCrushers.SavedGameData SaveWith(System.Action<UnlockedClueData> edit, params Clue[] clues)
        {
            var data = new UnlockedClueData();
            foreach (Clue clue in clues)
            {
                data.AddEntryForClue(clue);
            }
            // edit runs after the entries are added and before serialization; a null edit is
            // skipped.
            edit?.Invoke(data);
            var saved = new PixelCrushers.SavedGameData();
            // The "UnlockedClues" key is the one Clues gives the saver.
            saved.SetData("UnlockedClues", PixelCrushers.SaveSystem.NoSceneIndex, PixelCrushers.SaveSystem.Serialize(data));
            return saved;
        }

        /// <summary>The title terms of the clue entries under a parent, in order.</summary>
        internal static string[] Titles(Transform parent)
        {
            var titles = new List<string>();
            // GetComponentsInChildren without includeInactive returns active entries in hierarchy
            // order, including the parent first if it has a ClueUI. Entries on inactive objects
            // are left out.
            foreach (ClueUI clueUI in parent.GetComponentsInChildren<ClueUI>())
            {
                titles.Add(clueUI.transform.Find("Title").GetComponent<Localize>().mTerm);
            }
            return titles.ToArray();
        }

        /// <summary>Drags a clue entry with the mouse and lets go at a screen point.</summary>
        internal static void Drag(Board board, GameObject clue, Vector2 screenPoint)
        {
            // Each event gets a fresh PointerEventData. The frame between the pointer move and the
            // end of the drag lets the dragger see the new position.
            ExecuteEvents.Execute(clue, new PointerEventData(EventSystem.current), ExecuteEvents.beginDragHandler);
            InputSimulator.Perform(board.Pointer.action, screenPoint);
            EngineLoop.RunFrame();
            ExecuteEvents.Execute(clue, new PointerEventData(EventSystem.current), ExecuteEvents.endDragHandler);
        }

        internal static GameObject Entry(Transform parent, string title)
        {
            foreach (ClueUI clueUI in parent.GetComponentsInChildren<ClueUI>())
            {
                // NewClue names each asset after its term, so the title matched here is that term.
                // The first active match wins, and null means none was found.
                if (clueUI.Clue.name == title)
                {
                    return clueUI.gameObject;
                }
            }
            return null;
        }

        /// <summary>Clicks a clue's pin with the mouse (selecting it joins it to the line).</summary>
        internal static void ClickPin(Board board, string title)
        {
            // The clue must already be on the board, or Entry returns null and this line throws.
            var pin = Entry(board.DropArea.transform, title).GetComponent<ClueUI>().Pin;
            ExecuteEvents.Execute(pin.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.selectHandler);
            // Two frames pass so the pin connector can act on the selection before the caller
            // checks.
            EngineLoop.RunFrames(2);
        }

        private static Material Named(string name)
        {
            // Creates a material with no shader, known only by its name.
            return new Material((Shader)null) { name = name };
        }

        /// <summary>The recipe book's page prefab: a RecipeBookEntry with its recipe slots.</summary>
        internal static AssetReferenceT<GameObject> RecipePagePrefab(int slots)
        {
            GameObject page = Inactive("RecipePage", null, true);
            var entries = new List<RecipePageEntry>();
            // Each slot is its own child with a localized name, smoothness, alcohol and
            // ingredients texts, a visual, a preference icon and a one-element icon array holding
            // a null sprite.
            for (int i = 0; i < slots; i++)
            {
                var slot = Inactive("Recipe" + i, page, true);
                entries.Add(Add<RecipePageEntry>(slot, "_recipeName", slot.AddComponent<Localize>(),
                    "_smoothnessText", Add<TMPro.TextMeshProUGUI>(Inactive("Smoothness", slot, true)),
                    "_alcoholText", Add<TMPro.TextMeshProUGUI>(Inactive("Alcohol", slot, true)),
                    "_ingredientsText", Add<TMPro.TextMeshProUGUI>(Inactive("Ingredients", slot, true)),
                    "_recipeVisual", Add<Image>(Inactive("Visual", slot, true)),
                    "_customerPreferenceIcon", Add<Image>(Inactive("Preference", slot, true)), "_preferenceIcons", new Sprite[1]));
                slot.SetActive(true);
            }
            // RecipeBookEntry gets the slots in creation order, the same order in which
            // RecipeTerms later reads them.
            Add<RecipeBookEntry>(page, "_recipes", entries);
            page.SetActive(true);
            return AssetRegistry.NewReference<AssetReferenceT<GameObject>>(page);
        }

        /// <summary>A recipe database for case 0 holding drinks named "Drink0".. (one shared visual).</summary>
        internal static AssetReferenceT<RecipeDatabase> Recipes(int count)
        {
            var visual = AssetRegistry.NewReference<AssetReferenceSprite>(new Sprite());
            var references = new List<AssetReferenceT<DrinkRecipe>>();
            for (int i = 0; i < count; i++)
            {
                var recipe = ScriptableObject.CreateInstance<DrinkRecipe>();
                // IDs run from 0 to count - 1 alongside the names Drink0, Drink1, …, so count 3
                // gives IDs 0 to 2 and Drink0 to Drink2.
                Inspector.Set(recipe, "<ID>k__BackingField", i);
                Inspector.Set(recipe, "_name", (LocalizedString)("Drink" + i));
                Inspector.Set(recipe, "_visual", visual);
                references.Add(AssetRegistry.NewReference<AssetReferenceT<DrinkRecipe>>(recipe));
            }
            var database = ScriptableObject.CreateInstance<RecipeDatabase>();
            // Only one CaseRecipeDatabase is made, so every recipe sits under case index 0.
            database.RecipeCaseBasedDatabases = new List<CaseRecipeDatabase> { new CaseRecipeDatabase { Recipes = references } };
            return AssetRegistry.NewReference<AssetReferenceT<RecipeDatabase>>(database);
        }

        /// <summary>The recipe terms a page shows, in slot order.</summary>
        internal static string[] RecipeTerms(Transform pageParent)
        {
            var terms = new List<string>();
            foreach (RecipePageEntry entry in pageParent.GetComponentsInChildren<RecipePageEntry>())
            {
                // Entries on inactive slots are skipped; each term comes from the entry's
                // GetLocalizationTerm.
                terms.Add(entry.GetLocalizationTerm());
            }
            return terms.ToArray();
        }

        /// <summary>A UI button (Button, UIButton) with a component that reacts to it.</summary>
        internal static T Button<T>(GameObject parent, string name, params object[] fields) where T : Component
        {
            var go = Inactive(name, parent, true);
            T component = Add<T>(go, fields);
            // The object is switched on after T and its fields are in place, so T wakes with them
            // set.
            go.SetActive(true);
            return component;
        }

        /// <summary>The notebook's clue tab: a 2x3 grid of the case clues and the detail panel with its give button.</summary>
        internal sealed class ClueTab
        {
            internal UnlockedClueSaver Saver;
            /// <summary>
            /// Grid fills the 2 by 3 cells, and Details is the separate clue panel with GiveButton
            /// under it.
            /// </summary>
            internal ClueGridPopulator Grid;
            internal ClueUI Details;
            internal GameObject GiveButton;
            /// <summary>
            /// ShowDetails is the NotebookShowClue action that ClueUISelection takes as its input
            /// override.
            /// </summary>
            internal InputActionReference ShowDetails;
            internal Notebook Notebook;
        }

        internal static ClueTab BuildClueTab(AssetReferenceT<ClueDatabase> database)
        {
            UIBase();
            var tab = new ClueTab();
            var home = Inactive("HomePhase", null, true);
            tab.Saver = Clues(home, database);
            var creator = Add<ClueDataCreator>(home, "_unlockedClues", tab.Saver.GetUnlockedCluesObject(), "_unlockedClueSaver", tab.Saver,
                "_clueCombinationAssetReference", Combinations());
            tab.Notebook = Add<Notebook>(Inactive("Notebook", home, true));
            var rows = Inactive("Rows", tab.Notebook.gameObject, true);
            // Two rows of three GridEntry objects give the six cells that UIGrid's _rowCount of 2
            // and _columnCount of 3 describe.
            for (int row = 0; row < 2; row++)
            {
                var rowObject = Inactive("Row" + row, rows, true);
                for (int column = 0; column < 3; column++)
                {
                    Add<GridEntry>(Inactive("Entry" + column, rowObject, true)).gameObject.SetActive(true);
                }
                rowObject.SetActive(true);
            }
            var gridObject = Inactive("ClueGrid", tab.Notebook.gameObject, true);
            Add<UIGrid>(gridObject, "_rowCount", 2, "_columnCount", 3, "_parentLayoutGroup", rows.AddComponent<VerticalLayoutGroup>());
            var grid = ClueObject();
            // _basicCluePrefab is a plain ClueObject without the list entry's drag or tooltip
            // parts, and both populate flags are set to true.
            tab.Grid = Add<ClueGridPopulator>(gridObject, "_saver", tab.Saver, "_clueDataCreator", creator, "_populateOnEnable", true,
                "_listenToSaveDataApplied", true, "_basicCluePrefab", AssetRegistry.NewReference<AssetReferenceT<GameObject>>(grid));

            GameObject details = ClueObject();
            details.transform.SetParent(tab.Notebook.transform, false);
            tab.Details = details.GetComponent<ClueUI>();
            tab.GiveButton = Inactive("GiveClueButton", details, true);
            // The button's NotebookClues lives on a new Dormant object that is never switched on.
            Add<GiveClueButton>(tab.GiveButton, "_notebookClues", Inactive("Dormant").AddComponent<NotebookClues>());
            tab.GiveButton.SetActive(true);
            Inspector.Set(tab.Details, "_giveClueButton", tab.GiveButton.GetComponent<GiveClueButton>());
            // The detail panel starts with _disableOnStart set and reads the same UnlockedClues
            // and saver as the grid.
            Inspector.Set(tab.Details, "_disableOnStart", true);
            Inspector.Set(tab.Details, "_unlockedClues", tab.Saver.GetUnlockedCluesObject());
            Inspector.Set(tab.Details, "_unlockedClueSaver", tab.Saver);
            tab.ShowDetails = ActionRef("NotebookShowClue");
            Add<ClueUISelection>(home, "_clueGrid", tab.Grid, "_clueUI", tab.Details, "_notebook", tab.Notebook,
                "_clueDataCreator", creator, "_inputOverride", tab.ShowDetails);

            // Rows, grid, details and notebook are switched on before HomePhase, which was created
            // inactive, so they all wake together once home is active.
            foreach (GameObject part in new[] { rows, gridObject, details, tab.Notebook.gameObject })
            {
                part.SetActive(true);
            }
            home.SetActive(true);
            return tab;
        }
    }
}
