/*
 * Checks scene transitions against engine stubs. The constructor resets SceneLoader's static
 * active scene type through reflection, then builds a sound manager, the loading screen and the
 * save system. Each test registers fake scenes whose callbacks run when the scene loads, advances
 * frames with EngineLoop, and checks the loading screen state, SceneLoader.ActiveSceneType and
 * which entry sequences fired. Picker scenes report into _played, which xUnit creates fresh along
 * with each test instance.
 */
using System.Collections.Generic;
using System.Reflection;
using PixelCrushers;
using Stubs.Addressables;
using Stubs.Engine;
using Stubs.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class SceneTransitionTests : EngineTest
    {
        /// <summary>
        /// Each entry is "&lt;scene name&gt; &lt;picker field&gt;", added when that sequencer
        /// completes, so the order of entries is the order the sequences ran.
        /// </summary>
        private readonly List<string> _played = new List<string>();

        public SceneTransitionTests()
        {
            // A fresh play session starts with the game's statics at their initial values.
            typeof(SceneLoader).GetField("_activeSceneType", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, EScenetype.Invalid);
            new GameObject("SoundManager").AddComponent<SoundManager>();
            // The loading screen is built first because BuildSaveSystem takes its
            // LoadingScreenMethods.
            LoadingScreenMethods methods = BootScene.BuildLoadingScreen();
            methods.gameObject.SetActive(true);
            BootScene.BuildSaveSystem(methods).SetActive(true);
        }

        /// <summary>A scene whose picker records which entry sequence it started.</summary>
        private void RegisterPickerScene(string sceneName)
        {
            AssetRegistry.RegisterScene(sceneName, name =>
            {
                var go = new GameObject("SceneLoadSequencePicker");
                // The picker stays inactive until all five sequencer fields are set at the end, so
                // its lifecycle methods only ever see a complete picker.
                go.SetActive(false);
                SceneLoadSequencePicker picker = go.AddComponent<SceneLoadSequencePicker>();
                foreach (string field in new[] { "_fromMixing", "_fromHomeDemo", "_fromHome", "_fromDialogue", "_fromEndGame" })
                {
                    var sequencer = new GameObject(field).AddComponent<LoadSequencer>();
                    // With _fireOnStart off, a sequencer runs only when the picker starts it, so
                    // every recorded entry comes from the picker's choice.
                    Inspector.Set(sequencer, "_fireOnStart", false);
                    Inspector.Get<UnityEvent>(sequencer, "_onLoadCompleted").AddListener(() => _played.Add(name + " " + field));
                    Inspector.Set(picker, field, sequencer);
                }
                go.SetActive(true);
            });
        }

        /// <summary>Clicks a button wired to SceneLoadButton.OpenScene and runs until the move has ended.</summary>
        private void MoveTo(EScenetype sceneType)
        {
            var go = new GameObject("SceneLoadButton");
            Inspector.Set(go.AddComponent<SceneLoadButton>(), "_sceneType", sceneType);
            // A persistent listener matches a button wired in the inspector, so the click goes
            // through the same path as in the game.
            go.AddComponent<Button>().onClick.AddPersistentListener(go.GetComponent<SceneLoadButton>(), nameof(SceneLoadButton.OpenScene));
            Assert.True(UIInput.Click(go));
            // The button is gone only once the old scene has unloaded, and the move counts as
            // ended only when the save system has also finished loading.
            Assert.True(EngineLoop.RunUntil(() => go == null && !SaveSystem.isLoadingScene, 60 * 10));
        }

        [Fact]
        public void FinishingTheDayRunsTheSequenceThenLoadsHomeBehindTheLoadingScreen()
        {
            bool hiddenWhenHomeLoaded = false;
            // This records whether the loading screen was open and visible at the moment Home
            // loaded, meaning the switch happened behind it.
            AssetRegistry.RegisterScene(SceneLoader.HOMESCENE_NAME, _ => hiddenWhenHomeLoaded = LoadingScreen.IsOpen && LoadingScreen.IsVisible);
            var loadingScreen = Object.FindObjectOfType<LoadingScreen>();
            var night = new Sprite { name = "Night" };
            Inspector.Set(loadingScreen, "_nightVersion", night);

            GameObject bar = new GameObject("Bar");
            bar.SetActive(false);
            var pan = bar.AddComponent<SetAndMoveLoadSequence>();
            Inspector.Set(pan, "_target", new Vector3(5, 0, 0));
            var sequencer = bar.AddComponent<SceneLoadSequencer>();
            Inspector.Set(sequencer, "_fireOnStart", false);
            Inspector.Set(sequencer, "_sceneToLoad", EScenetype.Home);
            // Order matters: the pan runs before the wait, and the scene load starts only after
            // both have run.
            Inspector.Set(sequencer, "_loadSequences", new List<Object> { pan, bar.AddComponent<WaitLoadSequence>() });
            int completed = 0;
            Inspector.Get<UnityEvent>(sequencer, "_onSceneLoadCompleted").AddListener(() => completed++);
            var bell = new GameObject("FinishDayButton");
            bell.transform.SetParent(bar.transform);
            Inspector.Set(bell.AddComponent<StartLoadSequenceButton>(), "_loadSequenceToStart", sequencer);
            bar.SetActive(true);
            EngineLoop.RunFrame();

            Assert.True(UIInput.Click(bell));
            // The pan (2 s) and the wait (1 s) run first, with the bar still in view.
            EngineLoop.RunSeconds(2.9f);
            // At 2.9 s the 3 s of sequences have not finished, so the loading screen must still be
            // closed.
            Assert.False(LoadingScreen.IsOpen);
            Assert.True(EngineLoop.RunUntil(() => LoadingScreen.IsOpen, 60 * 2));
            Assert.Equal(new Vector3(5, 0, 0), pan.transform.position);

            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == SceneLoader.HOMESCENE_NAME, 60 * 5));
            Assert.True(hiddenWhenHomeLoaded);
            Assert.True(LoadingScreen.IsOpen);
            Assert.True(EngineLoop.RunUntil(() => !SaveSystem.isLoadingScene, 60 * 5));
            // Once loading has ended, the extra 1.1 s gives the loading screen time to close
            // before the checks below.
            EngineLoop.RunSeconds(1.1f);

            Assert.False(LoadingScreen.IsOpen);
            Assert.Equal(0f, Inspector.Get<CanvasGroup>(loadingScreen, "_canvasGroup").alpha);
            Assert.Equal(1f, Inspector.Get<Image>(loadingScreen, "_progressFillImage").fillAmount);
            Assert.Same(night, Inspector.Get<Image>(loadingScreen, "_barBackground").sprite);
            // The completion event fires exactly once for one click.
            Assert.Equal(1, completed);
            Assert.Equal(EScenetype.Home, SceneLoader.ActiveSceneType);
        }

        [Fact]
        public void EachSceneStartsTheEntrySequenceForWhereThePlayerCameFrom()
        {
            foreach (string scene in new[] { SceneLoader.DIALOGUESCENE_NAME, SceneLoader.HOMESCENE_NAME, SceneLoader.CASEENDSCENE_NAME, SceneLoader.MAINMENUSCENE_NAME })
            {
                RegisterPickerScene(scene);
            }

            // The first move starts from Invalid, and no entry is expected for it in the list
            // checked at the end.
            MoveTo(EScenetype.Dialogue);
            Assert.Equal(EScenetype.Dialogue, SceneLoader.ActiveSceneType);
            MoveTo(EScenetype.Home);
            Assert.Equal(EScenetype.Home, SceneLoader.ActiveSceneType);
            MoveTo(EScenetype.Dialogue);
            MoveTo(EScenetype.CaseEnd);
            Assert.Equal(EScenetype.CaseEnd, SceneLoader.ActiveSceneType);
            MoveTo(EScenetype.Dialogue);
            MoveTo(EScenetype.MainMenu);
            Assert.Equal(EScenetype.MainMenu, SceneLoader.ActiveSceneType);
            MoveTo(EScenetype.Dialogue);

            // Traced: Dialogue to Home gives "HomePhase _fromDialogue", Home to Dialogue gives
            // "BarPhase _fromHome", Dialogue to CaseEnd gives "CaseEndPhase _fromDialogue",
            // CaseEnd to Dialogue gives "BarPhase _fromEndGame", Dialogue to MainMenu gives
            // "MainMenu _fromDialogue", and the last move back to Dialogue adds nothing.
            Assert.Equal(new[] { "HomePhase _fromDialogue", "BarPhase _fromHome", "CaseEndPhase _fromDialogue", "BarPhase _fromEndGame", "MainMenu _fromDialogue" }, _played);
        }

        [Fact]
        public void ARestoredGamePlaysNoEntrySequence()
        {
            RegisterPickerScene(SceneLoader.DIALOGUESCENE_NAME);
            RegisterPickerScene(SceneLoader.HOMESCENE_NAME);
            MoveTo(EScenetype.Dialogue);
            // Slot 1 holds a game saved while Dialogue is active.
            CustomSaveSystem.Save(1);
            MoveTo(EScenetype.Home);
            // Clearing here leaves only entries made by the restore itself.
            _played.Clear();

            SaveSystem.LoadFromSlot(1);
            Assert.True(EngineLoop.RunUntil(() => !SaveSystem.FromLoadSlot, 60 * 10));

            Assert.Equal(SceneLoader.DIALOGUESCENE_NAME, SceneManager.GetActiveScene().name);
            Assert.Equal(EScenetype.Dialogue, SceneLoader.ActiveSceneType);
            // The restore comes from Home into Dialogue, yet no picker sequence may run.
            Assert.Empty(_played);
        }

        [Fact]
        public void TheLoadingScreenStaysUpWhileTheEnteredSceneStillHoldsIt()
        {
            LoadingScreenMethods holder = null;
            AssetRegistry.RegisterScene(SceneLoader.DIALOGUESCENE_NAME, _ =>
            {
                holder = new GameObject("CalendarManager").AddComponent<LoadingScreenMethods>();
                // The loaded scene opens the loading screen through its own holder while the load
                // is still in progress.
                holder.OpenLoadingScreen();
            });

            SaveSystem.LoadScene(SceneLoader.DIALOGUESCENE_NAME);
            Assert.True(EngineLoop.RunUntil(() => holder != null, 60 * 5));
            EngineLoop.RunSeconds(3f);
            // Three seconds on, the holder still keeps the screen up and the load counts as
            // unfinished.
            Assert.True(LoadingScreen.IsOpen && LoadingScreen.IsVisible);
            Assert.True(SaveSystem.isLoadingScene);

            // Releasing the last holder lets the load finish and the screen close.
            holder.CloseLoadingScreen();
            Assert.True(EngineLoop.RunUntil(() => !SaveSystem.isLoadingScene, 60 * 2));
            Assert.False(LoadingScreen.IsOpen);
        }
    }
}
