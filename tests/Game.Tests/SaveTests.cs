using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PixelCrushers;
using Stubs.Addressables;
using Stubs.Engine;
using Stubs.UI;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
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
        private const string BarScene = "BarPhase";
        private readonly CustomSaveSystem _saves;
        private readonly CustomDiskSavedGameDataStorer _storer;
        private ActiveCustomerSaver _activeCustomer;
        private CalendarSaver _calendar;

        public SaveTests()
        {
            foreach (string scene in new[] { "ConversationTest", "MainMenu", BarScene }) AssetRegistry.RegisterScene(scene);
            GameObject system = Inactive("Save System");
            system.AddComponent<SaveSystem>();
            _storer = system.AddComponent<CustomDiskSavedGameDataStorer>();
            _saves = system.AddComponent<CustomSaveSystem>();
            Inspector.Set(_storer, "_customSaveSystem", _saves);
            Inspector.Set(_saves, "_savedGameDataStorer", _storer);
            system.SetActive(true);
            GameObject events = Inactive("EventSystem");
            events.AddComponent<EventSystem>();
            Object.DontDestroyOnLoad(events);
            events.SetActive(true);
            Inactive("InputDeviceManager").AddComponent<InputDeviceManager>().gameObject.SetActive(true);
            EngineLoop.RunFrames(2);
        }

        /// <summary>The bar's savers the storer reads for saveinfo.dat, kept across scenes here.</summary>
        private void BarSavers()
        {
            GameObject state = Inactive("State");
            _activeCustomer = state.AddComponent<ActiveCustomerSaver>();
            _activeCustomer.key = "ActiveCustomer";
            _calendar = state.AddComponent<CalendarSaver>();
            _calendar.key = nameof(CalendarSaver);
            Object.DontDestroyOnLoad(state);
            state.SetActive(true);
            SetState(1, 4, "icon-a");
        }

        public override void Dispose()
        {
            SettingsManager.ShouldAutoSave = true;
            base.Dispose();
        }

        private void SetState(int caseIndex, int day, string icon)
        {
            _calendar.AllCalendarData = new AllCalendarData { CurrentCalenderIndex = caseIndex, CurrentDay = day };
            _activeCustomer.CurrentActiveCustomerData = new ActiveCustomerData { CustomerID = 7, ConversantIconGUID = icon };
        }

        private static string SaveFile(int slot) => Path.Combine(Application.persistentDataPath, "Saves/Full/save_" + slot + ".dat");

        private static string[] SaveInfoLines() => File.ReadAllLines(Path.Combine(Application.persistentDataPath, "Saves/Full/saveinfo.dat"));

        private void SaveNow(int slot)
        {
            int ended = 0;
            Action count = () => ended++;
            SaveSystem.saveEnded += count;
            CustomSaveSystem.Save(slot);
            Assert.True(EngineLoop.RunUntil(() => ended > 0, 10));
            SaveSystem.saveEnded -= count;
        }

        /// <summary>Changes scene through the Save System, as SceneLoadButton does, and waits until it is done.</summary>
        private static void GoTo(string scene)
        {
            SaveSystem.LoadScene(scene);
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == scene && !SaveSystem.isLoadingScene, 300));
        }

        /// <summary>The main menu's continue button, as the menu scene holds it.</summary>
        private ContinueGameButton ContinueButton()
        {
            var button = Button<ContinueGameButton>("Continue");
            Inspector.Set(button, "_customDiskSavedGameDataStorer", _storer);
            Activate(button);
            EngineLoop.RunFrames(2);
            return button;
        }

        private static GameObject Inactive(string name, params Type[] components)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            foreach (Type type in components) go.AddComponent(type);
            return go;
        }

        private static T Button<T>(string name) where T : Component
        {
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
            AssetRegistry.RegisterScene("ConversationTest", scene =>
            {
                barCalendar = Inactive("Calendar").AddComponent<CalendarSaver>();
                barCalendar.key = nameof(CalendarSaver);
                barCalendar.gameObject.SetActive(true);
            });
            int loads = 0;
            SaveSystem.sceneLoaded += (name, index) => loads++;
            NewGameButton newGame = Activate(Button<NewGameButton>("NewGame"));

            UIInput.Click(newGame.gameObject);
            UIInput.Click(newGame.gameObject);
            Assert.True(EngineLoop.RunUntil(() => loads > 0 && !SaveSystem.isLoadingScene, 120));
            EngineLoop.RunFrames(5);

            Assert.Equal("ConversationTest", SceneManager.GetActiveScene().name);
            Assert.Equal(1, loads);
            Assert.NotNull(barCalendar);
            Assert.Null(barCalendar.AllCalendarData);
        }
    
        [Fact]
        public void ContinueShowsOnlyWithASaveAndLoadsTheLastSavedGame()
        {
            Assert.False(ContinueButton().gameObject.activeSelf);

            GoTo(BarScene);
            BarSavers();
            SaveNow(3);
            SetState(2, 0, "icon-b");
            GoTo("MainMenu");
            ContinueGameButton button = ContinueButton();
            Assert.True(button.gameObject.activeSelf);

            UIInput.Click(button.gameObject);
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
            PlayerPrefs.DeleteAll();
            GoTo("MainMenu");
            ContinueGameButton button = ContinueButton();
            Assert.True(button.gameObject.activeSelf);

            UIInput.Click(button.gameObject);

            Assert.True(SaveSystem.FromLoadSlot);
            Assert.True(EngineLoop.RunUntil(() => !SaveSystem.FromLoadSlot, 300));
            Assert.Equal(BarScene, SceneManager.GetActiveScene().name);
        }
    }
}
