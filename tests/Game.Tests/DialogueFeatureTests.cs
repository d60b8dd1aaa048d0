/*
 * Runs the dialogue's own features on a live conversation: the log, auto-play, skip, text speed,
 * hiding the dialogue, and a tutorial started from a line's Lua. The constructor builds a database
 * with one conversation, where an empty start entry leads to Bob, the narrator and then Bob again.
 * It then wires a Dialogue System controller, the standard UI, an NPC subtitle panel with a
 * typewriter, a continue button, an auto-play toggle and a skipper, and activates them. Each test
 * starts the conversation through Start or a DialogueStarter and drives EngineLoop by frames or
 * seconds. Dispose restores the static text-speed setting and the settings callback, which tests
 * share.
 */
using System.Linq;
using I2.Loc;
using PixelCrushers.DialogueSystem;
using Stubs.Addressables;
using Stubs.Engine;
using Stubs.UI;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.TutorialScene;

namespace Game.Tests
{
    /// <summary>
    /// The dialogue's own features on a running conversation (jobs 49-52): the log, auto-play, skip and text
    /// speed, hiding the dialogue. The dialogue UI is built as the bar scene holds it: a main panel with the
    /// NPC subtitle panel (typewriter with TextSpeed, continue button), the auto-play toggle, the skipper.
    /// </summary>
    public class DialogueFeatureTests : EngineTest
    {
        /// <summary>
        /// At the rate the TextSpeed test measures (about 30 characters per half second), this line
        /// takes over a second and a half to type. That keeps it still typing through both of that
        /// test's half-second windows.
        /// </summary>
        private const string Line1 = "Hello there, stranger. The rain kept everyone home tonight, so you get the best seat at the bar.";
        private const string Line2 = "He smiles.";
        private const string Line3 = "Goodbye.";

        private readonly DialogueDatabase _db;
        private readonly StandardDialogueUI _ui;
        private readonly StandardUISubtitlePanel _panel;
        private readonly TextMeshProTypewriterEffect _typewriter;
        private readonly UIButton _continue;
        private readonly Toggle _autoPlay;
        private readonly InputAction _skip = new InputAction("DialogueSkip");

        public DialogueFeatureTests()
        {
            // TextSpeed is static and outlives a test, so it is set here before any typewriter
            // exists and set again in Dispose.
            SettingsManager.TextSpeed = ETextSpeed.Normal;
            _db = ScriptableObject.CreateInstance<DialogueDatabase>();
            _db.actors.Add(new Actor { id = 1, Name = "Player", IsPlayer = true });
            _db.actors.Add(new Actor { id = 2, Name = "Bob" });
            _db.actors.Add(new Actor { id = 3, Name = "Narrator" });
            // The player is the actor and Bob the conversant. The title "Bob" is what
            // DialogueManager.StartConversation("Bob") looks up in Start.
            var conv = new Conversation { id = 1, Title = "Bob", ActorID = 1, ConversantID = 2 };
            // The entries chain 0→1→2→3, with entry 0 empty. Entry 2 is spoken by the narrator
            // (actor 3), which the log test expects as a separate speaker. Entry 3 gets no link,
            // so continuing past it ends the conversation.
            conv.dialogueEntries.Add(Entry(0, 1, "", 1));
            conv.dialogueEntries.Add(Entry(1, 2, Line1, 2));
            conv.dialogueEntries.Add(Entry(2, 3, Line2, 3));
            conv.dialogueEntries.Add(Entry(3, 2, Line3, -1));
            _db.conversations.Add(conv);

            // The manager stays inactive until SetActive(true) at the end of the constructor, so
            // every field below is set before its components start up.
            GameObject dm = Inactive("Dialogue Manager");
            var dsc = dm.AddComponent<DialogueSystemController>();
            dsc.initialDatabase = _db;
            // With the continue button always required, a subtitle stays until something continues
            // it: OnContinue, the skipper, or auto-play. Every test's timing relies on this.
            dsc.displaySettings.subtitleSettings.continueButton = ContinueButtonMode.Always;
            GameObject ui = Child(dm, "Dialogue UI");
            _ui = ui.AddComponent<StandardDialogueUI>();
            GameObject main = Child(ui, "Main");
            _ui.conversationUIElements.mainPanel = main.AddComponent<PixelCrushers.UIPanel>();
            GameObject panel = Child(main, "NPC Subtitle");
            _panel = panel.AddComponent<StandardUISubtitlePanel>();
            GameObject text = Child(panel, "Text");
            _panel.subtitleText.textMeshProUGUI = text.AddComponent<TextMeshProUGUI>();
            _typewriter = text.AddComponent<TextMeshProTypewriterEffect>();
            text.AddComponent<TextSpeed>();
            _continue = Child(panel, "Continue", typeof(Button), typeof(UIElement), typeof(UIButton)).GetComponent<UIButton>();
            // Takes the UIButton's own Button if it has one and otherwise the Button component
            // added with it.
            _panel.continueButton = _continue.Button ?? _continue.GetComponent<Button>();
            _ui.conversationUIElements.defaultNPCSubtitlePanel = _panel;
            // The bridge exposes the continue button and the typewriter's object by name. The Lua
            // tutorial test points TutorialLuaMethods at the "Typewriter" name.
            var bridged = new StringToGameObjectDictionary { { "Continue", _continue.gameObject }, { "Typewriter", text } };
            Inspector.Set(ui.AddComponent<StringAccessibleObjectBridge>(), "_bridgedObjects", bridged);

            GameObject toggle = Child(main, "AutoPlay", typeof(Toggle), typeof(UIElement), typeof(UIToggle), typeof(Animator));
            _autoPlay = toggle.GetComponent<Toggle>();
            var autoPlay = toggle.AddComponent<DialogueAutoPlayToggle>();
            // The typewriter's begin and end events feed the auto-play toggle, so its wait is
            // counted from when typing finishes, not from when the line appears.
            _typewriter.onBegin.AddListener(autoPlay.StartedTypewriting);
            _typewriter.onEnd.AddListener(autoPlay.FinishedTypewriting);

            var skipper = dm.AddComponent<DialogueSkipper>();
            // The skipper reads _skip, a plain InputAction that the Skip test fires through
            // InputSimulator.
            Inspector.Set(skipper, "_inputAction", InputActionReference.Create(_skip));
            Inspector.Set(skipper, "_typewriterEffect", _typewriter);
            Inspector.Set(skipper, "_dialogueUI", _ui);
            dm.SetActive(true);
            Inactive("EventSystem", typeof(UnityEngine.EventSystems.EventSystem)).SetActive(true);
            // Two frames let the newly activated components finish starting before any test begins
            // a conversation.
            EngineLoop.RunFrames(2);
        }

        public override void Dispose()
        {
            SettingsManager.TextSpeed = ETextSpeed.Normal;
            // This static callback is invoked by the TextSpeed test after
            // SettingsManager.LinkSettings. It is cleared so it does not carry into later tests.
            UISettingDropdown.OnSettingsValueChanged = null;
            base.Dispose();
        }

        /// <summary>
        /// Every entry has the player as conversant and belongs to conversation 1. A next of -1 (or
        /// any negative) adds no outgoing link, which makes the entry the conversation's last.
        /// </summary>
        private static DialogueEntry Entry(int id, int actor, string text, int next)
        {
            var entry = new DialogueEntry { id = id, conversationID = 1, ActorID = actor, ConversantID = 1, DialogueText = text };
            if (next >= 0) entry.outgoingLinks.Add(new Link(1, id, 1, next));
            return entry;
        }

        /// <summary>The line the subtitle panel shows, once a conversation shows one.</summary>
        private string Shown => _panel.isOpen ? _panel.subtitleText.text : null;

        /// <summary>
        /// The count of characters the typewriter has revealed so far. The Skip test expects it to
        /// reach at least Line1.Length once typing is finished.
        /// </summary>
        private int Visible => _panel.subtitleText.textMeshProUGUI.maxVisibleCharacters;

        /// <summary>
        /// Starts Bob's conversation and waits until Line1 is on the panel and still typing. The 10
        /// is the limit passed to RunUntil, and the assert fails if the limit runs out.
        /// </summary>
        private void Start()
        {
            DialogueManager.StartConversation("Bob");
            Assert.True(EngineLoop.RunUntil(() => Shown == Line1 && _typewriter.isPlaying, 10));
        }

        /// <summary>
        /// Builds an inactive canvas, sets its canvas type, and only then activates it, so the
        /// UICanvas starts with the right type. It returns the window stack, whose TopWindow the
        /// tests poll.
        /// </summary>
        private static UIWindowStack Canvas(ECanvasType type)
        {
            GameObject canvas = Inactive(type + "Canvas", typeof(RectTransform), typeof(Canvas));
            Inspector.Set(canvas.AddComponent<UICanvas>(), "_canvasType", type);
            var stack = canvas.AddComponent<UIWindowStack>();
            canvas.SetActive(true);
            return stack;
        }

        /// <summary>
        /// Registers an active UIWindow object as an addressable reference that UIWindow.Open can
        /// load.
        /// </summary>
        private static AssetReference WindowPrefab()
        {
            GameObject window = Inactive("Window", typeof(RectTransform), typeof(UIWindow));
            window.SetActive(true);
            return AssetRegistry.NewReference<AssetReferenceGameObject>(window);
        }

        [Fact]
        public void DialogueLog_RecordsEachLineWithItsSpeakerInOrder_OpensOnItsButton_AndIsClearedByANewConversation()
        {
            // DialogueStarter.StartDialogue needs a customer loader, a dialogue loader, an
            // ActiveCustomerSaver and a MusicPlayer wired in. The log also reads from the same
            // loader.
            GameObject loaderGo = Inactive("CustomerLoader");
            var customers = loaderGo.AddComponent<CustomerLoader>();
            Inspector.Set(customers, "_customerDatabaseAssetRef", AssetRegistry.NewReference<AssetReferenceT<CustomerDatabase>>(ScriptableObject.CreateInstance<CustomerDatabase>()));
            loaderGo.SetActive(true);
            GameObject starterGo = Inactive("DialogueStarter");
            Inspector.Set(starterGo.AddComponent<DialogueLoader>(), "_customerLoader", customers);
            starterGo.AddComponent<DialogueEntryHelper>();
            var starter = starterGo.AddComponent<DialogueStarter>();
            var active = starterGo.AddComponent<ActiveCustomerSaver>();
            Inspector.Set(starter, "_activeCustomerSaver", active);
            Inspector.Set(starter, "_musicPlayer", starterGo.AddComponent<MusicPlayer>());
            Inspector.Set(starter, "_customerLoader", customers);
            starterGo.SetActive(true);
            var bob = ScriptableObject.CreateInstance<Customer>();
            Inspector.Set(bob, "_saveSprite", new AssetReferenceSprite(""));

            // Each log entry is an instance of this prefab. The speaker and message Localize
            // components hold the terms that Logged reads back.
            GameObject entryPrefab = Inactive("LogEntry", typeof(RectTransform));
            var entry = entryPrefab.AddComponent<DialogueLogEntry>();
            GameObject speaker = Child(entryPrefab, "Speaker", typeof(RectTransform), typeof(Localize));
            GameObject message = Child(entryPrefab, "Message", typeof(RectTransform), typeof(Localize));
            ((RectTransform)message.transform).sizeDelta = new Vector2(300, 40);
            Inspector.Set(entry, "_speaker", speaker.GetComponent<Localize>());
            Inspector.Set(entry, "_message", message.GetComponent<Localize>());
            Inspector.Set(entry, "_speakerText", speaker.AddComponent<TextMeshProUGUI>());
            Inspector.Set(entry, "_messageText", message.AddComponent<TextMeshProUGUI>());
            entryPrefab.SetActive(true);
            GameObject logPanel = Inactive("Log", typeof(RectTransform), typeof(ScrollRect));
            GameObject content = Child(logPanel, "Content", typeof(RectTransform));
            var log = logPanel.AddComponent<DialogueLog>();
            Inspector.Set(log, "_dialogueLogEntry", AssetRegistry.NewReference<AssetReferenceT<GameObject>>(entryPrefab));
            Inspector.Set(log, "_dialogueLog", content.transform);
            Inspector.Set(log, "_dialogueLogScroll", logPanel.GetComponent<ScrollRect>());
            Inspector.Set(log, "_scrollUpDuration", 0.1f);
            Inspector.Set(log, "_customerLoader", customers);
            logPanel.SetActive(true);
            // The log button tweens the panel's anchorMax from (1,0) to (1,1) over 0.2 s. Each
            // click is followed by RunSeconds(0.3f), which is longer than the tween. Opening swaps
            // the open icon for the close icon, and the second click swaps them back.
            GameObject button = Inactive("LogButton", typeof(Button), typeof(UIElement), typeof(UIButton));
            var anchor = button.AddComponent<TweenAnchor>();
            Inspector.Set(anchor, "_target", (RectTransform)logPanel.transform);
            Inspector.Set(anchor, "_startAnchorMax", new Vector2(1, 0));
            Inspector.Set(anchor, "_endAnchorMax", new Vector2(1, 1));
            Inspector.Set(anchor, "_duration", 0.2f);
            var openClose = button.AddComponent<OpenCloseLogButton>();
            GameObject openIcon = Child(button, "Open"), closeIcon = Child(button, "Close");
            Inspector.Set(openClose, "_openImage", openIcon);
            Inspector.Set(openClose, "_closeImage", closeIcon);
            button.SetActive(true);
            EngineLoop.RunFrames(2);

            (string, string)[] Logged() => content.GetComponentsInChildren<DialogueLogEntry>()
                .Select(e => (Inspector.Get<Localize>(e, "_speaker").mTerm, Inspector.Get<Localize>(e, "_message").mTerm)).ToArray();
            // For example, Term(2, "Narrator") gives "Dialogue
            // System/Conversation/1/Entry/2/Narrator/Dialogue Text". The log stores these terms
            // rather than the resolved text.
            string Term(int id, string actor) => "Dialogue System/Conversation/1/Entry/" + id + "/" + actor + "/Dialogue Text";

            starter.StartDialogue(bob, _db, new GameObject("Localization"), false);
            Assert.True(EngineLoop.RunUntil(() => Shown == Line1, 10));
            // Two continues move through Line1 and Line2 to Line3, so three lines are logged. The
            // 30 frames give the entry prefab time to load and instantiate.
            _ui.OnContinue();
            _ui.OnContinue();
            EngineLoop.RunFrames(30);
            Assert.Equal(new[] { ("Characters/CHARACTER_Bob", Term(1, "Bob")), ("Characters/CHARACTER_Narrator", Term(2, "Narrator")), ("Characters/CHARACTER_Bob", Term(3, "Bob")) }, Logged());

            Assert.True(UIInput.Click(button));
            EngineLoop.RunSeconds(0.3f);
            Assert.Equal((false, true, 1f), (openIcon.activeSelf, closeIcon.activeSelf, ((RectTransform)logPanel.transform).anchorMax.y));
            Assert.True(UIInput.Click(button));
            EngineLoop.RunSeconds(0.3f);
            Assert.Equal((true, false, 0f), (openIcon.activeSelf, closeIcon.activeSelf, ((RectTransform)logPanel.transform).anchorMax.y));

            // Entry 3 has no link, so this continue ends the conversation.
            _ui.OnContinue();
            Assert.False(DialogueManager.isConversationActive);
            // The active customer data is replaced before the second start. The log then holds
            // only Bob's first line, so the three earlier entries were cleared by starting a new
            // conversation.
            active.CurrentActiveCustomerData = new ActiveCustomerData();
            starter.StartDialogue(bob, _db, new GameObject("Localization"), false);
            EngineLoop.RunFrames(30);
            Assert.Equal(new[] { ("Characters/CHARACTER_Bob", Term(1, "Bob")) }, Logged());
        }

        [Fact]
        public void AutoPlay_ContinuesTwoSecondsAfterTheTyping_AndWaitsWhileATutorialIsOpen()
        {
            // Opening a window on this Tutorial canvas is what counts as a tutorial being open.
            UIWindowStack tutorial = Canvas(ECanvasType.Tutorial);
            AssetReference window = WindowPrefab();
            Start();
            Assert.True(UIInput.Click(_autoPlay.gameObject));
            Assert.True(_autoPlay.isOn);

            // Waits for the typing to finish, the point auto-play counts from. After 1.9 s Line1
            // is still shown, and 0.2 s later (2.1 s in all) Line2 is shown, which brackets the
            // two-second delay.
            Assert.True(EngineLoop.RunUntil(() => !_typewriter.isPlaying, 200));
            EngineLoop.RunSeconds(1.9f);
            Assert.Equal(Line1, Shown);
            EngineLoop.RunSeconds(0.2f);
            Assert.Equal(Line2, Shown);

            // With the tutorial window on top, five seconds pass without advancing. After
            // UIWindow.Back, auto-play resumes and reaches Line3.
            UIWindow.Open(window, null, ECanvasType.Tutorial, false);
            Assert.True(EngineLoop.RunUntil(() => tutorial.TopWindow != null, 10));
            EngineLoop.RunSeconds(5f);
            Assert.Equal(Line2, Shown);
            UIWindow.Back(ECanvasType.Tutorial);
            Assert.True(EngineLoop.RunUntil(() => Shown == Line3, 150));
        }

        [Fact]
        public void Skip_FirstPressFinishesTheTyping_SecondContinues()
        {
            Start();

            // The first press completes the typing but keeps Line1. The second press continues,
            // and Line2's typing starts at once.
            InputSimulator.Perform(_skip);
            Assert.Equal((Line1, false), (Shown, _typewriter.isPlaying));
            Assert.True(Visible >= Line1.Length);
            InputSimulator.Perform(_skip);
            Assert.Equal((Line2, true), (Shown, _typewriter.isPlaying));
        }

        [Fact]
        public void TextSpeed_TypesTheCharactersPerSecondOfTheSetting()
        {
            // LinkSettings connects the dropdown callback invoked below to the settings, which the
            // typewriter's TextSpeed follows.
            SettingsManager.LinkSettings();
            Start();
            // Two more frames make sure typing is under way before the first measurement.
            EngineLoop.RunFrames(2);

            int before = Visible;
            EngineLoop.RunSeconds(0.5f);
            // Normal speed is about 60 characters a second, so half a second reveals 29 to 31.
            // Slow halves that to 14 to 16, and Instant completes Line1 within one frame.
            Assert.InRange(Visible - before, 29, 31);
            UISettingDropdown.OnSettingsValueChanged(EDropdownOptions.TestSpeed, (int)ETextSpeed.Slow);
            before = Visible;
            EngineLoop.RunSeconds(0.5f);
            Assert.InRange(Visible - before, 14, 16);
            UISettingDropdown.OnSettingsValueChanged(EDropdownOptions.TestSpeed, (int)ETextSpeed.Instant);
            EngineLoop.RunFrame();
            Assert.Equal((false, Line1), (_typewriter.isPlaying, Shown));
        }

        [Fact]
        public void DialogueVisibility_HidesThePanelWhileAnyOwnerOrMainWindowHoldsIt()
        {
            // UIWindow.Open is later called without a canvas type, and the test expects the window
            // on this Main canvas's stack.
            Canvas(ECanvasType.Main);
            AssetReference window = WindowPrefab();
            UIButton notebook = Inactive("Notebook", typeof(Button), typeof(UIElement), typeof(UIButton)).GetComponent<UIButton>();
            notebook.gameObject.SetActive(true);
            GameObject visibilityGo = Inactive("DialogueVisibility");
            var visibility = visibilityGo.AddComponent<DialogueVisibility>();
            Inspector.Set(visibility, "_topBarNotebookButton", notebook);
            visibilityGo.SetActive(true);
            Start();
            Assert.True(EngineLoop.RunUntil(() => !_typewriter.isPlaying, 200));

            var mixing = new GameObject("DrinkMixingStarter");
            // Hiding with an owner object closes the subtitle and main panels and makes the
            // continue and notebook buttons non-interactable.
            visibility.HideDialogue(mixing);
            Assert.Equal((false, false, false, false), (_panel.isOpen, _ui.conversationUIElements.mainPanel.isOpen, _continue.Interactable, notebook.Interactable));
            UIWindow.Open(window);
            Assert.True(EngineLoop.RunUntil(() => UICanvas.GetCanvasWindowStack(ECanvasType.Main).TopWindow != null, 10));
            // Releasing the owner while a Main window is open keeps the dialogue hidden. Only
            // after that window is closed does the panel reopen, with Line1 and both buttons
            // interactable again.
            visibility.ReleaseHideDialogue(mixing);
            Assert.False(_panel.isOpen);

            UIWindow.Back();
            Assert.True(EngineLoop.RunUntil(() => _panel.isOpen, 10));
            Assert.Equal((Line1, true, true, true), (Shown, _ui.conversationUIElements.mainPanel.isOpen, _continue.Interactable, notebook.Interactable));
        }

        /// <summary>Job 48 from the dialogue: a line's Lua starts a tutorial at a section once that line is typed.</summary>
        [Fact]
        public void StartTutorialAtIndex_FromALinesLua_OpensThatSectionOnceTheLineIsTyped()
        {
            // Tutorials are enabled, and a tutorial scene is built with TutorialLuaMethods pointed
            // at its shared parameters and at the bridged typewriter's name. Line1's entry runs
            // StartTutorialAtIndex(3, 1).
            SettingsManager.DisableTutorials = false;
            var tutorial = new TutorialScene(0, withCalendarTrigger: false);
            var lua = tutorial.Shared.gameObject.AddComponent<TutorialLuaMethods>();
            Inspector.Set(lua, "_tutorialSharedParameters", tutorial.Shared);
            Inspector.Set(lua, "_bridgedTypewriterObjectName", "Typewriter");
            _db.conversations[0].dialogueEntries[1].userScript = "StartTutorialAtIndex(3, 1)";

            Start();
            // Ten frames in, Line1 is still typing, so no popup exists yet. The popup appears only
            // after typing has ended, and it shows the asserted page and body.
            EngineLoop.RunFrames(10);
            Assert.Null(tutorial.PopUp);
            Assert.True(EngineLoop.RunUntil(() => tutorial.PopUp != null && tutorial.PopUp.gameObject.activeSelf, 300));
            Assert.False(_typewriter.isPlaying);
            Assert.Equal(("2 / 2", "Tutorial/OpenNotebook"), (tutorial.Page, tutorial.Body));
        }
    }
}
