/*
 * Builds a drink-mixing bar scene in memory for tests and offers the steps a test drives through
 * it. The constructor creates each object inactive and sets private serialized fields through
 * Inspector.Set. It builds the recipe window, recipe entry and minigame prefabs under an inactive
 * holder and registers them with AssetRegistry as addressable references. Only then does it
 * activate Bar and run two frames. A test calls TalkUntilMixing, then ChooseRecipe, then Drag,
 * ClickSkip or BuildTutorialSection, and reads the outcome through ActiveData, Menu, MiniGame,
 * CurrentNode and DialogueShown. A wait that runs out fails as an xUnit assertion carrying a
 * message.
 */
using System.Collections.Generic;
using I2.Loc;
using PixelCrushers.CustomEnum;
using PixelCrushers.DialogueSystem;
using Stubs.Addressables;
using Stubs.Engine;
using Stubs.UI;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Game.Tests
{
    /// <summary>
    /// The bar scene's part in drink mixing, as its scene and prefabs hold it: the Dialogue Manager and
    /// DialogueStarter with a customer's conversation (a MixDrink entry, then Served, Wasted and
    /// ReturnToAfterDrinkMixing entries), the savers, the main canvas and its window stack, DrinkMixingStarter,
    /// MiniGameGenerator and DrinkSlot; the recipe window, recipe entry and minigame prefabs, one recipe with a
    /// straight shake path (0,0) - (4,0) - (8,0), registered as addressables.
    /// </summary>
    internal sealed class MixingScene
    {
        /// <summary>
        /// The node constants are the DialogueEntry ids given in BuildCustomerConversation.
        /// RecipeId is both the recipe's ID and the RecipeID in the customer's affection list,
        /// which marks that recipe as the customer's favourite.
        /// </summary>
        public const int MixNode = 1, ServedNode = 2, WastedNode = 3, ReturnNode = 4, RecipeId = 5;

        /// <summary>
        /// Customer is created here, but its fields are only filled in by BuildCustomerConversation
        /// near the end of the constructor.
        /// </summary>
        public readonly Customer Customer = ScriptableObject.CreateInstance<Customer>();
        /// <summary>
        /// These two sprites become the recipe's _visual and _ruinedVisual in BuildRecipe. Holding
        /// the same instances lets a caller compare sprites by reference.
        /// </summary>
        public readonly Sprite Glass = new Sprite { name = "Glass" }, RuinedGlass = new Sprite { name = "RuinedGlass" };
        /// <summary>
        /// These icons are handed to the recipe entry as _preferenceIcons, in the order Unknown,
        /// Favourite, Liked, Disliked.
        /// </summary>
        public readonly Sprite[] PreferenceIcons = { new Sprite { name = "Unknown" }, new Sprite { name = "Favourite" }, new Sprite { name = "Liked" }, new Sprite { name = "Disliked" } };
        /// <summary>
        /// Hold is bound to the left mouse button and wrapped as the PlayerHold's _holdInput in
        /// BuildMiniGame. Drag presses it through InputSimulator.
        /// </summary>
        public readonly InputAction Hold = new InputAction("Hold", InputActionType.Button, "<Mouse>/leftButton");
        /// <summary>
        /// _uiClick uses the same binding as Hold but is its own action. It is enabled in the
        /// constructor so that performing it in ChooseRecipe registers.
        /// </summary>
        private readonly InputAction _uiClick = new InputAction("UI/Click", InputActionType.Button, "<Mouse>/leftButton");
        public DialogueStarter Starter;
        public MiniGameGenerator Generator;
        public DrinkSlot Slot;
        public ActiveCustomerSaver ActiveSaver;
        public StatisticsTracker Stats;
        /// <summary>
        /// Bar starts inactive, so no component under it wakes until every field is set. The
        /// constructor activates it only after BuildCustomerConversation.
        /// </summary>
        public readonly GameObject Bar = Inactive("Bar", null);
        /// <summary>
        /// The holder stays inactive. Prefab roots made with activeSelf true under it are not
        /// active in the hierarchy, so their components do not run where they stand.
        /// </summary>
        private readonly GameObject _prefabs = Inactive("Prefabs", null);
        /// <summary>
        /// _db and _localization are filled by BuildCustomerConversation and passed to
        /// StartDialogue in TalkUntilMixing.
        /// </summary>
        private DialogueDatabase _db;
        private GameObject _localization;

        public MixingScene()
        {
            // A mouse device is added before anything reads Mouse.current, which PointAt, Drag and
            // ChooseRecipe do.
            InputSimulator.AddDevice<Mouse>();
            _uiClick.Enable();
            var camera = Inactive("Main Camera", null);
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            // The camera sits at x = 4, the middle of the shake path from x = 0 to x = 8, so
            // PointAt's WorldToScreenPoint maps the path onto the screen.
            camera.transform.position = new Vector3(4, 0, -10);
            camera.SetActive(true);
            // Each of these objects is activated only after its component is added, so the
            // component's Awake runs on a complete object.
            Inactive("InputDeviceManager", null).AddComponent<InputDeviceManager>().gameObject.SetActive(true);
            Inactive("EventSystem", null).AddComponent<EventSystem>().gameObject.SetActive(true);
            // The Dialogue Manager is built before Bar wakes, so the dialogue components under Bar
            // can find it when they start.
            BuildDialogueManager();

            // Both savers get fresh data objects here, so the components that read AllCalendarData
            // or CurrentActiveCustomerData find them set when Bar activates.
            var calendar = Child<CalendarSaver>(Bar, "CalendarSaver");
            calendar.AllCalendarData = new AllCalendarData();
            ActiveSaver = Child<ActiveCustomerSaver>(Bar, "ActiveCustomer");
            ActiveSaver.CurrentActiveCustomerData = new ActiveCustomerData();
            // Inspector.Set returns its target, so actionSaver is the DialogueActionSaver itself;
            // it is later set as the DialogueAction's _dialogueActionSaver.
            var actionSaver = Inspector.Set(Child<DialogueActionSaver>(Bar, "DialogueActionSaver"), "_calendarSaver", calendar);
            var canvas = Child<Canvas>(Bar, "MainCanvas").gameObject;
            // The canvas is given the Main type before it wakes and carries the UIWindowStack. The
            // recipe window prefab has a UIWindow whose _onWindowOpened is wired in
            // BuildRecipeWindow.
            Inspector.Set(canvas.AddComponent<UICanvas>(), "_canvasType", ECanvasType.Main);
            canvas.AddComponent<UIWindowStack>();

            // The customer database is an empty instance; registering it gives CustomerLoader a
            // reference that AssetRegistry can resolve.
            var customerDb = AssetRegistry.NewReference<AssetReferenceT<CustomerDatabase>>(ScriptableObject.CreateInstance<CustomerDatabase>());
            var customerLoader = Inspector.Set(Child<CustomerLoader>(Bar, "CustomerLoader"), "_customerDatabaseAssetRef", customerDb);
            Starter = Child<DialogueStarter>(Bar, "DialogueStarter");
            // The DialogueLoader is read with GetComponent, not added, so it has to be on the
            // DialogueStarter's object already when this line runs.
            Inspector.Set(Starter.GetComponent<DialogueLoader>(), "_customerLoader", customerLoader);
            var visibility = Starter.gameObject.AddComponent<DialogueVisibility>();
            var action = Starter.gameObject.AddComponent<DialogueAction>();
            Inspector.Set(action, "_dialogueStarter", Starter);
            Inspector.Set(action, "_dialogueActionSaver", actionSaver);
            // The tracker's own Start needs the clue and questionnaire objects of the full bar; serving only
            // counts the favourite in its statistics.
            Stats = Child<StatisticsTracker>(Inactive("Statistics", Bar), "StatisticsTracker");
            Stats.TrackedStatistics = new Statistics();
            var endSequence = Child<EndConversationTweenSequence>(Bar, "EndConversationSequence");
            // Starter is wired after the action, loader, tracker, calendar and end sequence exist.
            // Its _drinkSlot is added separately below, once the slot has been built.
            Set(Starter, ("_activeCustomerSaver", ActiveSaver), ("_dialogueAction", action), ("_customerLoader", customerLoader),
                ("_musicPlayer", Child<MusicPlayer>(Bar, "MusicPlayer")), ("_statisticsTracker", Stats), ("_calendarSaver", calendar),
                ("_endConversationSequence", endSequence));

            // The recipe database holds one case database with one reference, to the recipe from
            // BuildRecipe. The slot, the mixing starter and the recipe menu all share the same
            // recipeDbRef.
            DrinkRecipe recipe = BuildRecipe();
            var recipeDb = ScriptableObject.CreateInstance<RecipeDatabase>();
            recipeDb.RecipeCaseBasedDatabases = new List<CaseRecipeDatabase>
            {
                new CaseRecipeDatabase { Recipes = new List<AssetReferenceT<DrinkRecipe>> { AssetRegistry.NewReference<AssetReferenceT<DrinkRecipe>>(recipe) } },
            };
            var recipeDbRef = AssetRegistry.NewReference<AssetReferenceT<RecipeDatabase>>(recipeDb);

            Slot = Child<DrinkSlot>(Bar, "DrinkSlot");
            var mixingSpot = Child<Transform>(Bar, "MixingSpot");
            // The mixing spot sits straight below the camera's x of 4. It is given to the slot as
            // _mixingTransform, next to the character spot.
            mixingSpot.position = new Vector3(4, -7.5f, 0);
            Set(Slot, ("_calendarSaver", calendar), ("_activeCustomerSaver", ActiveSaver), ("_sprite", Child<SpriteRenderer>(Slot.gameObject, "Glass")),
                ("_recipeDatabaseReference", recipeDbRef), ("_mixingTransform", mixingSpot), ("_characterTransform", Child<Transform>(Bar, "CharacterSpot")),
                ("_endConversationTweenSequence", endSequence));
            Set(Starter, ("_drinkSlot", Slot));

            var mixing = Child<DrinkMixingStarter>(Bar, "DrinkMixing");
            // The generator lives on the same object as DrinkMixingStarter. Each gets a reference
            // to the other: _drinkMixingStarter here and _miniGameGenerator below.
            Generator = mixing.gameObject.AddComponent<MiniGameGenerator>();
            Set(Generator, ("_drinkMixingStarter", mixing), ("_miniGameControllerPrefab", AssetRegistry.NewReference<AssetReferenceT<GameObject>>(BuildMiniGame())),
                ("_miniGameParent", Child<Transform>(mixing.gameObject, "MiniGameParent")), ("_topBar", Child<TopBar>(Bar, "TopBar").gameObject));
            Set(mixing, ("_calendarSaver", calendar), ("_dialogueStarter", Starter), ("_dialogueVisibility", visibility),
                ("_recipeWindow", AssetRegistry.NewReference<AssetReferenceT<GameObject>>(BuildRecipeWindow(recipeDbRef))),
                ("_recipeDatabaseReference", recipeDbRef), ("_miniGameGenerator", Generator));

            // The conversation and customer are built last but before Bar activates. Nothing reads
            // them until TalkUntilMixing.
            BuildCustomerConversation();
            Bar.SetActive(true);
            // Two frames let every component under Bar run its Awake and Start before a test acts.
            EngineLoop.RunFrames(2);
        }

        public ActiveCustomerData ActiveData => ActiveSaver.CurrentActiveCustomerData;
        /// <summary>
        /// Menu searches the scene each time it is read and is null until a RecipeMenu exists,
        /// which TalkUntilMixing waits for.
        /// </summary>
        public RecipeMenu Menu => Object.FindObjectOfType<RecipeMenu>();
        public GameObject MiniGame => Generator.Minigame;
        /// <summary>
        /// CurrentNode reads the running conversation's current entry, so it only has a value while
        /// a conversation is active.
        /// </summary>
        public int CurrentNode => DialogueManager.currentConversationState.subtitle.dialogueEntry.id;
        /// <summary>
        /// DialogueShown reports whether the Main panel built in BuildDialogueManager is open.
        /// </summary>
        public bool DialogueShown => DialogueManager.standardDialogueUI.conversationUIElements.mainPanel.isOpen;

        /// <summary>The customer sits down and talks until the MixDrink entry, which opens the recipe window.</summary>
        public void TalkUntilMixing()
        {
            Starter.StartDialogue(Customer, _db, _localization);
            // RunUntil returns false if the window has not both appeared and finished loading
            // within its limit of 600, and Assert turns that into a failure with the message.
            Assert(EngineLoop.RunUntil(() => Menu != null && Menu.FinishedLoading, 600), "the recipe window did not open");
        }

        /// <summary>Clicks the menu's first recipe with the mouse and waits until the minigame is set up (its stars placed).</summary>
        public void ChooseRecipe()
        {
            // The click action is performed on the mouse first. Then UIInput.Click targets the
            // first RecipePageEntry in the menu, and Assert fails if the click does not go
            // through.
            InputSimulator.Perform(_uiClick, Mouse.current);
            Assert(UIInput.Click(Menu.GetComponentInChildren<RecipePageEntry>().gameObject), "no recipe entry to click");
            // Three stars match the three points of the recipe's shake path. The wait ends once
            // the minigame object exists and its UI reports all three.
            Assert(EngineLoop.RunUntil(() => MiniGame != null && MiniGame.GetComponent<MiniGameUI>().GetAllStars().Count == 3, 600), "the minigame did not set up");
            // After setup, another 1.5 seconds pass before the caller starts dragging.
            EngineLoop.RunSeconds(1.5f);
        }

        /// <summary>Points at the player's shaker, holds the button, and drags along the line to x over the frames.</summary>
        public void Drag(float toX, int frames)
        {
            // The drag begins wherever the minigame's Player shaker currently is, not at the
            // path's first point.
            Vector3 start = MiniGame.transform.Find("Player").position;
            PointAt(start);
            // One frame passes with the pointer over the shaker before the button goes down.
            EngineLoop.RunFrame();
            // Hold is pressed once and is never released here, so it is still held after the last
            // frame.
            InputSimulator.Press(Hold, Mouse.current);
            for (int i = 1; i <= frames; i++)
            {
                // The pointer steps linearly toward toX over the frames, keeping start.y. For
                // example, with start.x = 0, toX = 8 and frames = 4, it visits 2, 4, 6 and 8, one
                // frame each. The product is a float, so the division by frames is not integer
                // division.
                PointAt(new Vector3(start.x + (toX - start.x) * i / frames, start.y, 0));
                EngineLoop.RunFrame();
            }
        }

        /// <summary>The tutorial section shown over the minigame, with its cancel lock and repeat-until-success.</summary>
        public TutorialSection BuildTutorialSection()
        {
            GameObject go = Inactive("MinigameTutorialSection", Bar, true);
            // The section's object is turned off before its three components are added, so none of
            // them wakes before its fields are set. It is reactivated at the end.
            go.SetActive(false);
            var section = go.AddComponent<TutorialSection>();
            Set(go.AddComponent<RepeatMixingMinigameUntilSuccess>(), ("_linkedSection", section), ("_miniGameGenerator", Generator));
            // The cancel lock names the Skip button through the bridge key "Skip", which
            // BuildMiniGame registers in the minigame's StringAccessibleObjectBridge.
            Set(go.AddComponent<TutorialPreventDrinkMixingCancel>(), ("_linkedSection", section), ("_minigameGenerator", Generator), ("_bridgedObjectName", "Skip"));
            go.SetActive(true);
            return section;
        }

        public void ClickSkip()
        {
            // The Skip button is looked up by name directly under the minigame root, where
            // BuildMiniGame creates it.
            UIInput.Click(MiniGame.transform.Find("Skip").gameObject);
        }

        private static void PointAt(Vector3 world)
        {
            // The world point is turned into a screen point through Camera.main, the camera built
            // in the constructor, and the simulated mouse moves there.
            InputSimulator.MoveMouse(Camera.main.WorldToScreenPoint(world));
        }

        private void BuildDialogueManager()
        {
            var dm = Inactive("Dialogue Manager", null);
            var dsc = dm.AddComponent<DialogueSystemController>();
            // The manager's initial database is empty. The customer's conversation lives in _db,
            // which StartDialogue receives separately.
            dsc.initialDatabase = ScriptableObject.CreateInstance<DialogueDatabase>();
            // With the continue button set to Always, each subtitle waits to be continued rather
            // than moving on by itself.
            dsc.displaySettings.subtitleSettings.continueButton = ContinueButtonMode.Always;
            var ui = dm.AddComponent<StandardDialogueUI>();
            var main = Child<PixelCrushers.UIPanel>(dm, "Main");
            var subtitles = Child<StandardUISubtitlePanel>(main.gameObject, "Subtitle");
            // The subtitle panel writes through a TextMeshProUGUI child; the panels are then set
            // as the UI's main panel and default NPC subtitle panel.
            subtitles.subtitleText.textMeshProUGUI = Child<TextMeshProUGUI>(subtitles.gameObject, "Text");
            ui.conversationUIElements.mainPanel = main;
            ui.conversationUIElements.defaultNPCSubtitlePanel = subtitles;
            dm.SetActive(true);
        }

        private void BuildCustomerConversation()
        {
            // The customer is given ID 7, name ID "Bob", a save sprite, and one affection entry:
            // RecipeId as favourite with an affection gain of 3.
            Set(Customer, ("_customerID", 7), ("_customerNameID", "Bob"), ("_saveSprite", AssetRegistry.NewReference<AssetReferenceSprite>(new Sprite())),
                ("_recipeAffection", new List<AffectionPerRecipe> { new AffectionPerRecipe { RecipeID = RecipeId, AffectionGain = 3, Favourite = true } }));
            _localization = Inactive("Localization", _prefabs);
            _db = ScriptableObject.CreateInstance<DialogueDatabase>();
            // Actor 1 is the player and actor 2 is the customer. The conversation and every NPC
            // line use these ids.
            _db.actors.Add(new Actor { id = 1, Name = "Player", IsPlayer = true });
            _db.actors.Add(new Actor { id = 2, Name = "Bob" });
            var conv = new Conversation { id = 1, Title = "Bob", ActorID = 1, ConversantID = 2 };
            var start = new DialogueEntry { id = 0, conversationID = 1, ActorID = 1 };
            // The start entry, id 0, links only to MixNode. The Link arguments are origin
            // conversation 1, origin entry 0, destination conversation 1, destination entry
            // MixNode.
            start.outgoingLinks.Add(new Link(1, 0, 1, MixNode));
            conv.dialogueEntries.Add(start);
            // The Served, Wasted and ReturnToAfterDrinkMixing entries have no incoming links here.
            // They are told apart only by their node types.
            var lines = new[] { (MixNode, ENodeType.MixDrink, "What'll it be?"), (ServedNode, ENodeType.Served, "Thanks."),
                (WastedNode, ENodeType.Wasted, "*hic*"), (ReturnNode, ENodeType.ReturnToAfterDrinkMixing, "Changed your mind?") };
            foreach (var (id, type, text) in lines)
            {
                conv.dialogueEntries.Add(new DialogueEntry { id = id, conversationID = 1, ActorID = 2, ConversantID = 1, DialogueText = text, nodeType = type });
            }
            _db.conversations.Add(conv);
        }

        private DrinkRecipe BuildRecipe()
        {
            var path = Inactive("ShakePath", _prefabs).AddComponent<LineRenderer>();
            path.positionCount = 3;
            path.SetPositions(new[] { new Vector3(0, 0, 0), new Vector3(4, 0, 0), new Vector3(8, 0, 0) });
            var ingredient = ScriptableObject.CreateInstance<Ingredient>();
            Set(ingredient, ("_name", new LocalizedString { mTerm = "Ingredients/Lime" }), ("_icon", AssetRegistry.NewReference<AssetReferenceSprite>(new Sprite { name = "Lime" })));
            var recipe = ScriptableObject.CreateInstance<DrinkRecipe>();
            // ID is set through its backing field by name. Its value, RecipeId, is the value the
            // customer's affection entry points at.
            Set(recipe, ("<ID>k__BackingField", RecipeId), ("_name", new LocalizedString { mTerm = "Drinks/Sunrise" }),
                ("_visual", AssetRegistry.NewReference<AssetReferenceSprite>(Glass)), ("_ruinedVisual", AssetRegistry.NewReference<AssetReferenceSprite>(RuinedGlass)),
                ("_mixingBackground", AssetRegistry.NewReference<AssetReferenceSprite>(new Sprite { name = "Background" })),
                ("_recipe", new Recipe { Ingredients = new List<RecipeIngredient> { new RecipeIngredient { Ingredient = ingredient } } }),
                ("_recipeSmoothness", 2f), ("_recipeAlcohol", 2f));
            recipe.ShakePoints = new List<PointCollection> { new PointCollection(path) };
            return recipe;
        }

        private GameObject BuildRecipeWindow(AssetReferenceT<RecipeDatabase> recipeDbRef)
        {
            // The entry prefab root is active itself inside the inactive holder. Its Button is
            // what UIInput.Click in ChooseRecipe presses.
            GameObject entry = Inactive("RecipeEntry", _prefabs, true);
            entry.AddComponent<Button>();
            var page = entry.AddComponent<RecipePageEntry>();
            Set(page, ("_recipeName", Child<Localize>(entry, "Name")), ("_smoothnessText", Child<TextMeshProUGUI>(entry, "Smoothness")),
                ("_alcoholText", Child<TextMeshProUGUI>(entry, "Alcohol")), ("_ingredientsText", Child<TextMeshProUGUI>(entry, "Ingredients")),
                ("_recipeVisual", Child<Image>(entry, "Visual")), ("_customerPreferenceIcon", Child<Image>(entry, "Preference")), ("_preferenceIcons", PreferenceIcons));

            GameObject window = Inactive("RecipeWindow", _prefabs, true);
            var menu = window.AddComponent<RecipeMenu>();
            // Opening the window calls RecipeMenu.SetWindowOpened through a persistent listener on
            // UIWindow's _onWindowOpened.
            Inspector.Get<UnityEvent>(window.AddComponent<UIWindow>(), "_onWindowOpened").AddPersistentListener(menu, nameof(RecipeMenu.SetWindowOpened));
            // The Back button closes the menu through a persistent listener on
            // RecipeMenu.CloseWindow.
            Child<Button>(window, "Back").onClick.AddPersistentListener(menu, nameof(RecipeMenu.CloseWindow));
            var slider = Child<Slider>(window, "Intoxication").gameObject;
            var intoxication = slider.AddComponent<IntoxicationSlider>();
            // The intoxication slider drives a UISlider and three RectTransform markers for tipsy,
            // drunk and wasted.
            Set(intoxication, ("_intoxicationSlider", slider.AddComponent<UISlider>()), ("_tipsyLine", Child<RectTransform>(slider, "Tipsy")),
                ("_drunkLine", Child<RectTransform>(slider, "Drunk")), ("_wastedLine", Child<RectTransform>(slider, "Wasted")));
            // The menu loads entries from the registered entry prefab under a single Page parent
            // and reads recipes from the shared recipe database reference.
            Set(menu, ("_recipeDatabaseReference", recipeDbRef), ("_recipeEntryReference", AssetRegistry.NewReference<AssetReferenceT<GameObject>>(entry)),
                ("_entryParents", new[] { Child<Transform>(window, "Page") }), ("_intoxicationSlider", intoxication));
            return window;
        }

        /// <summary>The minigame controller prefab: path, player and chaser shakers, stars, UI, sequencing and shaker.</summary>
        private GameObject BuildMiniGame()
        {
            GameObject root = Inactive("MiniGame", _prefabs, true);
            var setup = root.AddComponent<MiniGameSetup>();
            var ui = root.AddComponent<MiniGameUI>();
            var sequencing = root.AddComponent<MiniGameSequencing>();
            var hold = root.AddComponent<PlayerHold>();
            // PlayerHold reads the scene's Hold action, the same one Drag presses.
            Inspector.Set(hold, "_holdInput", InputActionReference.Create(Hold));
            var line = Child<LineRenderer>(root, "Line");
            // The two shakers follow the same Line. Only the player's gets the PlayerHold; the
            // chaser's hold is null.
            CursorDraggableAlongLine player = Shaker(root, "Player", line, hold), chaser = Shaker(root, "Chaser", line, null);
            Set(setup, ("_lineRenderer", line), ("_cursorDraggable", player), ("_computerControlled", chaser), ("_ui", ui), ("_playerHold", hold),
                ("_computerFollowingLine", Child<FollowingLineRenderer>(root, "ChaserLine")), ("_opponentInitialWaitTime", 0.5f), ("_opponentVelocity", 4f));
            UnityEvent setupComplete = Inspector.Get<UnityEvent>(setup, "_onSetupComplete");
            // When setup completes, both shakers reset onto the line and the sequence starts, in
            // the order the listeners were added.
            setupComplete.AddPersistentListener(player, nameof(CursorDraggableAlongLine.ResetOnLine));
            setupComplete.AddPersistentListener(chaser, nameof(CursorDraggableAlongLine.ResetOnLine));
            setupComplete.AddPersistentListener(sequencing, nameof(MiniGameSequencing.StartMiniGameSequence));
            var events = root.AddComponent<MiniGameEvents>();
            Inspector.Set(events, "_miniGame", setup);
            // The minigame's OnComplete hands over to MiniGameSequencing.FinishMiniGameSequence.
            events.OnComplete.AddPersistentListener(sequencing, nameof(MiniGameSequencing.FinishMiniGameSequence));

            // The star object starts inactive under the root and is passed to the UI as
            // _starObject.
            var star = Inactive("Star", root).AddComponent<Star>();
            Set(star, ("_gradient", Child<SpriteRenderer>(star.gameObject, "Gradient")), ("_circle", Child<SpriteRenderer>(star.gameObject, "Circle")),
                ("_ingredient", Child<SpriteRenderer>(star.gameObject, "Ingredient")));
            Set(ui, ("_lineRenderer", line), ("_backgroundCanvas", Child<Canvas>(root, "BackgroundCanvas")), ("_starObject", star.gameObject),
                ("_drinkNameFields", new[] { Child<Localize>(root, "DrinkName") }), ("_drinkBackground", Child<Image>(root, "DrinkBackground")),
                ("_fluidSimSprite", Child<SpriteRenderer>(root, "Fluid")));

            var shaker = Child<MiniGameShaker>(root, "Shaker");
            Inspector.Set(shaker, "_shakerElements", new[] { Child<SpriteRenderer>(shaker.gameObject, "Top"), Child<SpriteRenderer>(shaker.gameObject, "Body") });
            var skip = Child<Button>(root, "Skip").gameObject;
            skip.AddComponent<UIButton>();
            var bridge = root.AddComponent<StringAccessibleObjectBridge>();
            // The bridge maps "Skip" to the skip button. TutorialPreventDrinkMixingCancel looks it
            // up under that name.
            Inspector.Set(bridge, "_bridgedObjects", new StringToGameObjectDictionary { { "Skip", skip } });
            Set(sequencing, ("_miniGame", setup), ("_ui", ui), ("_skipButton", skip.GetComponent<Button>()), ("_lineRenderers", new[] { line }),
                ("_playerSprite", player.GetComponent<SpriteRenderer>()), ("_chaserSprite", chaser.GetComponent<SpriteRenderer>()), ("_shaker", shaker),
                ("_pourParticles", Child<ParticleSystem>(root, "Pour")), ("_completeAndDrinkBackgroundCanvas", Child<CanvasGroup>(root, "DrinkBackgroundGroup")),
                ("_drinkNameTop", Child<CanvasGroup>(root, "DrinkNameTop")), ("_emptyNameReplacement", Child<Image>(root, "EmptyName")),
                ("_drinkCompletionCanvas", Child<CanvasGroup>(root, "DrinkComplete")), ("_drinkFailedCanvas", Child<CanvasGroup>(root, "DrinkFailed")));
            // These ObjectDuration fields are read and their Object filled in place, so the rest
            // of each existing instance is kept.
            Inspector.Get<ObjectDuration<CanvasGroup>>(sequencing, "_entireMiniGameCanvasFadeOut").Object = root.AddComponent<CanvasGroup>();
            Inspector.Get<ObjectDuration<CanvasGroup>>(sequencing, "_backgroundCanvas").Object = Child<CanvasGroup>(root, "Background");
            Inspector.Get<ObjectDuration<CanvasGroup>>(sequencing, "_completeCanvas").Object = Child<CanvasGroup>(root, "Complete");
            return root;
        }

        private static CursorDraggableAlongLine Shaker(GameObject root, string name, LineRenderer line, PlayerHold hold)
        {
            // Child adds the shaker component on a new active-self child. A SpriteRenderer and a
            // CircleCollider2D are added next to it; the sequencing reads the SpriteRenderers as
            // _playerSprite and _chaserSprite.
            var draggable = Child<CursorDraggableAlongLine>(root, name);
            draggable.gameObject.AddComponent<SpriteRenderer>();
            draggable.gameObject.AddComponent<CircleCollider2D>();
            // _restartWhenFinished is off for both shakers. hold is null for the chaser.
            return Set(draggable, ("_lineToFollow", line), ("_restartWhenFinished", false), ("_playerHold", hold));
        }

        /// <summary>
        /// Fields are applied in the order given, and the target is returned so calls can chain or
        /// be assigned.
        /// </summary>
        private static T Set<T>(T target, params (string field, object value)[] fields)
        {
            foreach (var (field, value) in fields)
            {
                Inspector.Set(target, field, value);
            }
            return target;
        }

        /// <summary>A new object under the parent; a prefab root (asset) is active itself but sits in the inactive holder.</summary>
        private static GameObject Inactive(string name, GameObject parent, bool activeSelf = false)
        {
            var go = new GameObject(name);
            go.SetActive(activeSelf);
            if (parent != null)
            {
                // Passing false to SetParent keeps the local transform as it is rather than the
                // world position.
                go.transform.SetParent(parent.transform, false);
            }
            return go;
        }

        private static T Child<T>(GameObject parent, string name) where T : Component
        {
            // The new child is active itself. It is only active in the hierarchy if its parent is.
            GameObject go = Inactive(name, parent, true);
            // A component already on a fresh GameObject, such as Transform, is returned instead of
            // added. Child<Transform> relies on this.
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        private static void Assert(bool condition, string message)
        {
            // Failures go through xUnit, so the message appears in the test report.
            Xunit.Assert.True(condition, message);
        }
    }
}
