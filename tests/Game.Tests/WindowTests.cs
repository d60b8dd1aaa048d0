/*
 * Tests windows, pop-ups, the feedback form, links and reward pop-ups by building each scene
 * object in code and clicking it through UIInput. Objects are created inactive, their private
 * inspector fields are set through Inspector, and then they are activated, so Awake sees the
 * fields filled in. Prefabs are registered with AssetRegistry and reached through asset
 * references. Each test steps the engine loop until loads, window-stack operations, tweens and
 * fades finish, then checks the visible result: the stack's top window, active flags, logged
 * warnings, saved files and reference counts.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using Stubs.Addressables;
using Stubs.Engine;
using Stubs.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Xunit;

namespace Game.Tests
{
    /// <summary>Jobs 4 (windows, pop-ups, back), 56 (feedback form) and 57 (web page, Steam overlay).</summary>
    public class WindowTests : EngineTest
    {
        private static GameObject Inactive(string name)
        {
            // Objects start inactive so that components added afterwards can have their fields set
            // before Awake runs on SetActive(true).
            var go = new GameObject(name);
            go.SetActive(false);
            return go;
        }

        /// <summary>The main canvas with its window stack, as every UI scene holds it.</summary>
        private static UIWindowStack MainCanvas()
        {
            GameObject canvas = Inactive("Main Canvas");
            // The canvas type is set before activation. An EventSystem is created as well, because
            // UIInput.Click and selection read EventSystem.current.
            Inspector.Set(canvas.AddComponent<UICanvas>(), "_canvasType", ECanvasType.Main);
            UIWindowStack stack = canvas.AddComponent<UIWindowStack>();
            canvas.SetActive(true);
            new GameObject("EventSystem").AddComponent<EventSystem>();
            return stack;
        }

        private static AssetReferenceT<GameObject> Prefab(GameObject prefab)
        {
            return AssetRegistry.NewReference<AssetReferenceT<GameObject>>(prefab);
        }

        /// <summary>A button object holding T (which requires UIButton), its fields set before Awake.</summary>
        private static T Button<T>(string name, params (string field, object value)[] fields) where T : Component
        {
            GameObject go = Inactive(name);
            T component = go.AddComponent<T>();
            foreach (var (field, value) in fields) Inspector.Set(component, field, value);
            go.SetActive(true);
            return component;
        }

        private static void Click(Component button)
        {
            // UIInput.Click returns true only when a click handler received the click, so this
            // also fails if the button never got it.
            Assert.True(UIInput.Click(button.gameObject));
        }

        [Fact]
        public void OpenedWindowsStackAndBackReturnsToTheOneBelow()
        {
            UIWindowStack stack = MainCanvas();
            // The menu carries a TopWindowEvent. Its listener is added only after the menu opens,
            // so the final count of 1 covers only the menu's return to the top after Back.
            var menuRef = Prefab(new GameObject("Menu", typeof(UIWindow), typeof(TopWindowEvent)));
            var settingsRef = Prefab(new GameObject("Settings", typeof(UIWindow)));
            var openMenu = Button<UIWindowOpenButton>("OpenMenu", ("_windowReference", menuRef));
            // With _hideOtherWindows set, opening the settings hides the menu beneath it, which is
            // checked through activeSelf.
            var openSettings = Button<UIWindowOpenCloseButton>("OpenSettings", ("_windowReference", settingsRef), ("_hideOtherWindows", true));
            var back = Button<UIWindowBackButton>("Back");

            Click(openMenu);
            // Waiting for HasOperation to clear keeps the next click from landing on a busy stack,
            // which would drop it.
            Assert.True(EngineLoop.RunUntil(() => stack.TopWindow != null && !stack.HasOperation(), 60));
            UIWindow menu = stack.TopWindow;
            Assert.Equal("Menu(Clone)", menu.gameObject.name);
            int menuOnTop = 0;
            Inspector.Get<UnityEvent>(menu.GetComponent<TopWindowEvent>(), "_onTopWindow").AddListener(() => menuOnTop++);

            Click(openSettings);
            Assert.True(EngineLoop.RunUntil(() => stack.TopWindow != menu && !stack.HasOperation(), 60));
            UIWindow settings = stack.TopWindow;
            Assert.Equal("Settings(Clone)", settings.gameObject.name);
            Assert.False(menu.gameObject.activeSelf);

            Click(back);
            // settings compares equal to null once Back destroys the window, following Unity's
            // equality for destroyed objects.
            Assert.True(EngineLoop.RunUntil(() => settings == null, 60));
            Assert.Same(menu, stack.TopWindow);
            Assert.True(menu.gameObject.activeSelf);
            Assert.Equal(1, menuOnTop);
        }

        [Fact]
        public void AWindowThatFailsToInstantiateDoesNotBlockTheNextOpen()
        {
            UIWindowStack stack = MainCanvas();
            // A new GUID with nothing registered under it fails to load. After ten frames the
            // stack must still accept the next Open.
            UIWindow.Open(new AssetReferenceT<GameObject>(AssetRegistry.NewGuid()));
            EngineLoop.RunFrames(10);
            UIWindow.Open(Prefab(new GameObject("Menu", typeof(UIWindow))));
            Assert.True(EngineLoop.RunUntil(() => stack.TopWindow != null && !stack.HasOperation(), 60));
        }

        [Fact]
        public void OpenCloseButtonClosesItsWindowOnlyWhenOnTopAndABusyStackDropsRequests()
        {
            UIWindowStack stack = MainCanvas();
            var otherRef = Prefab(new GameObject("Notebook", typeof(UIWindow)));
            var settingsPrefab = new GameObject("Settings", typeof(UIWindow));
            var toggle = Button<UIWindowOpenCloseButton>("Toggle", ("_windowReference", Prefab(settingsPrefab)));

            Click(toggle);
            Assert.True(EngineLoop.RunUntil(() => stack.TopWindow != null && !stack.HasOperation(), 60));
            UIWindow own = stack.TopWindow;
            // The second Open arrives while the first is still in progress, so it is dropped with
            // the warning and only one Notebook opens.
            UIWindow.Open(otherRef);
            UIWindow.Open(otherRef);
            Assert.Contains("Warning: Attempting to open a window while the window stack is being modified, aborting", EngineLoop.LogLines);
            Assert.True(EngineLoop.RunUntil(() => stack.TopWindow != own && !stack.HasOperation(), 60));
            UIWindow other = stack.TopWindow;

            // The toggle's own window is not on top, so clicking it leaves the stack unchanged.
            Click(toggle);
            EngineLoop.RunFrames(10);
            Assert.Same(other, stack.TopWindow);

            UIWindow.Back();
            Assert.True(EngineLoop.RunUntil(() => other == null, 60));
            Assert.Same(own, stack.TopWindow);
            // Once its window is back on top, the same toggle closes it, which empties the stack.
            Click(toggle);
            Assert.True(EngineLoop.RunUntil(() => own == null, 60));
            Assert.Null(stack.TopWindow);

            // Destroying the button releases the prefab it preloaded.
            UnityEngine.Object.Destroy(toggle.gameObject);
            EngineLoop.RunFrame();
            Assert.Equal(0, AssetRegistry.ReferenceCount(settingsPrefab));
        }

        [Fact]
        public void PopUpButtonClosesThePopUpAndCallsOnlyItsOwnAction()
        {
            UIWindowStack stack = MainCanvas();
            GameObject buttonPrefab = new GameObject("PopUpButton");
            // The pop-up prefab is built inactive with a Buttons row under it. The pop-up window
            // spawns its button prefab under that row, one button for each string.
            Inspector.Set(buttonPrefab.AddComponent<UIPopUpButton>(), "_buttonText", buttonPrefab.AddComponent<Localize>());
            GameObject popUpPrefab = new GameObject("PopUp", typeof(RectTransform));
            popUpPrefab.SetActive(false);
            var buttonRow = new GameObject("Buttons", typeof(RectTransform));
            buttonRow.transform.SetParent(popUpPrefab.transform);
            Inspector.Set(popUpPrefab.AddComponent<UIPopUpWindow>(), "_buttonPrefab", Prefab(buttonPrefab));
            Inspector.Set(popUpPrefab.GetComponent<UIPopUpWindow>(), "_buttonParent", buttonRow.GetComponent<RectTransform>());

            var opener = Inactive("DeleteButton").AddComponent<OpenPopUpButton>();
            PopUpData data = Inspector.Get<PopUpData>(opener, "_popUpData");
            Inspector.Set(data, "_windowAssetRef", Prefab(popUpPrefab));
            // The list order makes Confirm button 0 and Decline button 1.
            Inspector.Set(data, "_buttonsString", new List<LocalizedString> { "Confirm", "Decline" });
            var calls = new List<string>();
            Inspector.Get<UnityEvent>(opener, "_onConfirm").AddListener(() => calls.Add("confirm"));
            Inspector.Get<UnityEvent>(opener, "_onDecline").AddListener(() => calls.Add("decline"));
            UIButton uiButton = opener.gameObject.AddComponent<UIButton>();
            // The opener is reached only through a persistent _onPressed listener on a UIButton,
            // the way the inspector would wire it.
            Inspector.Get<UnityEvent>(uiButton, "_onPressed").AddPersistentListener(opener, nameof(OpenPopUpButton.OpenPopUp));
            opener.gameObject.SetActive(true);

            Click(uiButton);
            Assert.True(EngineLoop.RunUntil(() => data.CurrentPopUpWindow != null && data.CurrentPopUpWindow.gameObject.activeSelf, 60));
            UIPopUpWindow popUp = data.CurrentPopUpWindow;
            Assert.Same(popUp, stack.TopWindow);
            Assert.Equal(new[] { "Confirm", "Decline" }, popUp.Buttons.ConvertAll(b => Inspector.Get<Localize>(b, "_buttonText").Term));
            // Opening the pop-up selects its first button.
            Assert.Same(popUp.Buttons[0].gameObject, EventSystem.current.currentSelectedGameObject);

            // Clicking Decline closes the pop-up and runs only the decline listener.
            Click(popUp.Buttons[1]);
            Assert.True(EngineLoop.RunUntil(() => popUp == null, 60));
            Assert.Null(stack.TopWindow);
            Assert.Equal(new[] { "decline" }, calls);
        }
            /// <summary>The save system object of every scene: PC SaveSystem, the project's storer and CustomSaveSystem.</summary>
        internal static CustomDiskSavedGameDataStorer SaveSystemObject()
        {
            // The storer and CustomSaveSystem each hold the other, so both fields are set before
            // activation. The loop then runs until the saved-game info has loaded, so callers can
            // save right away.
            GameObject go = Inactive("Save System");
            go.AddComponent<PixelCrushers.SaveSystem>();
            var storer = go.AddComponent<CustomDiskSavedGameDataStorer>();
            var customSaveSystem = go.AddComponent<CustomSaveSystem>();
            Inspector.Set(storer, "_customSaveSystem", customSaveSystem);
            Inspector.Set(customSaveSystem, "_savedGameDataStorer", storer);
            go.SetActive(true);
            EngineLoop.RunUntil(() => storer.IsSavedGameInfoLoaded, 60);
            return storer;
        }

        [Fact]
        public void FeedbackButtonAutosavesAndTogglesTheFormWithThatSavesFile()
        {
            SettingsManager.ShouldAutoSave = true;
            CustomDiskSavedGameDataStorer storer = SaveSystemObject();
            PixelCrushers.SaveSystem.SaveToSlotImmediate(3);
            var form = new GameObject("FeedbackForm").AddComponent<AeLa.EasyFeedback.FeedbackForm>();
            GameObject button = Inactive("FeedbackButton");
            Inspector.Set(button.AddComponent<OpenFeedbackWindowButton>(), "_linkedButton", button.GetComponent<UnityEngine.UI.Button>());
            button.SetActive(true);

            // The first click opens the form at once. Two frames later the autosave file for slot
            // 25 exists and is the form's last save path.
            Assert.True(UIInput.Click(button));
            Assert.True(form.IsOpen);
            EngineLoop.RunFrames(2);
            Assert.True(System.IO.File.Exists(storer.GetSaveGameFilename(25)));
            Assert.Equal(storer.GetSaveGameFilename(25), form.LastSaveFilePath);

            // A second click on the same button closes the form.
            Assert.True(UIInput.Click(button));
            Assert.False(form.IsOpen);
        }

        [Fact]
        public void FeedbackButtonWithoutAFormWarnsAndDoesNotSave()
        {
            CustomDiskSavedGameDataStorer storer = SaveSystemObject();
            GameObject button = Inactive("FeedbackButton");
            Inspector.Set(button.AddComponent<OpenFeedbackWindowButton>(), "_linkedButton", button.GetComponent<UnityEngine.UI.Button>());
            button.SetActive(true);

            // Without a FeedbackForm the click still reaches the button, but only a warning is
            // logged and no slot 25 file is written.
            Assert.True(UIInput.Click(button));
            EngineLoop.RunFrames(2);

            Assert.Contains("Warning: FeedbackButton > OpenFeedbackWindowButton > No feedback form found by the button that opens the feedback form!", EngineLoop.LogLines);
            Assert.False(System.IO.File.Exists(storer.GetSaveGameFilename(25)));
        }

        [Fact]
        public void LinkOpensInTheBrowserAndTheSteamOverlayNeverEnablesWithoutSteam()
        {
            GameObject links = Inactive("Links");
            links.AddComponent<SteamManager>();
            OpenUrl openUrl = links.AddComponent<OpenUrl>();
            SteamOverlay overlay = links.AddComponent<SteamOverlay>();
            bool overlayEvent = false;
            // The overlay's enable event is watched so the end of the test can prove it never
            // fired.
            Inspector.Get<UnityEvent>(overlay, "_enabledOverlay").AddListener(() => overlayEvent = true);
            UIButton link = Inactive("DiscordButton").AddComponent<UIButton>();
            // The persistent listener passes the URL string to OpenUrl.CallUrl when the button is
            // pressed.
            Inspector.Get<UnityEvent>(link, "_onPressed").AddPersistentListener(openUrl, nameof(OpenUrl.CallUrl), "https://example.org/discord");
            links.SetActive(true);
            link.gameObject.SetActive(true);

            Click(link);
            EngineLoop.RunSeconds(1f);

            // After a second, the URL is the last one opened. The overlay has no activation
            // recorded and its enable event never fired.
            Assert.Equal("https://example.org/discord", Application.LastOpenedUrl);
            Assert.Null(Inspector.Get<object>(overlay, "_overlayActivated"));
            Assert.False(overlayEvent);
        }
            [Fact]
        public void RewardPopUpsStackInTheirSlotPushingOlderOnesAndAreReleasedAfterFading()
        {
            // The reward prefab has a panel that TweenMove slides locally toward the Target child
            // at (0, 50), Localize title and description components, an icon and a clickable
            // button. It also has a UIPushable that moves the root RectTransform and a fade group
            // that starts fading after a 3 second delay.
            GameObject prefab = new GameObject("Reward", typeof(RectTransform), typeof(CanvasGroup));
            GameObject panel = new GameObject("Panel", typeof(RectTransform));
            panel.transform.SetParent(prefab.transform);
            GameObject target = new GameObject("Target", typeof(RectTransform));
            target.transform.SetParent(prefab.transform);
            target.transform.localPosition = new Vector3(0, 50, 0);
            TweenMove move = prefab.AddComponent<TweenMove>();
            Inspector.Set(move, "_moveTransform", panel.transform);
            Inspector.Set(move, "_targetPosition", target.transform);
            Inspector.Set(move, "_local", true);
            UIRewardPopUp popUp = prefab.AddComponent<UIRewardPopUp>();
            Inspector.Set(popUp, "_title", new GameObject("Title").AddComponent<Localize>());
            Inspector.Get<Localize>(popUp, "_title").transform.SetParent(prefab.transform);
            Inspector.Set(popUp, "_description", Inspector.Get<Localize>(popUp, "_title").gameObject.AddComponent<Localize>());
            Inspector.Set(popUp, "_icon", prefab.AddComponent<UnityEngine.UI.Image>());
            Inspector.Set(popUp, "_moveTween", move);
            Inspector.Set(popUp, "_clickableButton", prefab.AddComponent<UnityEngine.UI.Button>());
            Inspector.Set(prefab.AddComponent<UIPushable>(), "_targetTransform", prefab.GetComponent<RectTransform>());
            Inspector.Set(prefab.AddComponent<UIFadeOutAfterDelay>(), "_fadeGroup", prefab.GetComponent<CanvasGroup>());
            Inspector.Set(prefab.GetComponent<UIFadeOutAfterDelay>(), "_delayBeforeFade", 3f);

            // The spawner watches UnlockedClues, spawns into the Rewards slot and shifts
            // overlapping spawns by (0, -100).
            GameObject rewards = Inactive("Rewards");
            var clues = rewards.AddComponent<UnlockedClues>();
            var spawner = rewards.AddComponent<UIRewardSpawner>();
            Inspector.Set(spawner, "_unlockedClues", clues);
            Inspector.Set(spawner, "_titleDescriptionIconClickableReward", AssetRegistry.NewReference<AssetReferenceGameObject>(prefab));
            Inspector.Set(spawner, "_defaultRewardSpawnSlot", rewards.transform);
            Inspector.Set(spawner, "_clueObtainedTitle", (LocalizedString)"ClueObtained");
            Inspector.Set(spawner, "_offsetPerOverlappingSpawn", new Vector2(0, -100));
            rewards.SetActive(true);
            var clue = ScriptableObject.CreateInstance<Clue>();
            Inspector.Set(clue, "_name", (LocalizedString)"Knife");
            AssetRegistry.Register("Knife", clue);
            int clicked = 0;

            // Unlocking the knife and spawning a basic Saved reward puts two pop-ups in the slot,
            // with the saved one first in child order.
            clues.UnlockAsync("Knife");
            spawner.SpawnBasicReward(null, "Saved", "AutoSave", () => clicked++);
            Assert.True(EngineLoop.RunUntil(() => rewards.transform.childCount == 2, 60));
            UIRewardPopUp saved = rewards.transform.GetChild(0).GetComponent<UIRewardPopUp>();
            UIRewardPopUp clueReward = rewards.transform.GetChild(1).GetComponent<UIRewardPopUp>();
            // The clue's pop-up waits for the first to finish moving in, then pushes it aside.
            EngineLoop.RunSeconds(2.2f);
            Assert.Equal("ClueObtained", Inspector.Get<Localize>(clueReward, "_title").Term);
            Assert.Equal("Knife", Inspector.Get<Localize>(clueReward, "_description").Term);
            // After the wait, the older saved pop-up has been pushed to (0, -100) and the clue
            // pop-up sits at zero.
            Assert.Equal(new Vector2(0, -100), saved.GetComponent<RectTransform>().anchoredPosition);
            Assert.Equal(Vector2.zero, clueReward.GetComponent<RectTransform>().anchoredPosition);

            // Two clicks on the saved pop-up call its callback only once.
            Click(saved);
            Click(saved);
            Assert.Equal(1, clicked);
            // Five seconds cover the 3 second delay and the fade, after which both pop-ups are
            // gone from the slot.
            EngineLoop.RunSeconds(5f);
            Assert.Equal(0, rewards.transform.childCount);
        }
    }
}
