/*
 * These xUnit tests drive a TutorialScene frame by frame through EngineLoop and simulated input,
 * then read the scene's pop-up, blackout, camera and saver. The constructor switches tutorials on
 * and sets the calendar to the test day, and Dispose resets those static settings. One test walks
 * a fresh sequence section by section. A theory checks that no pop-up opens when tutorials are off
 * or the save already marks the sequence completed. The last test applies serialized save data
 * during a loading screen and checks that the sequence resumes once, at its saved section.
 */
using Stubs.Engine;
using UnityEngine;
using Object = UnityEngine.Object;
using Stubs.UI;
using UnityEngine.InputSystem;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Tutorials (job 48): a sequence opened on its day, its sections completed by the player's actions,
    /// paged with the tutorial input, kept by TutorialSaver; the guards that keep it shut.
    /// </summary>
    public class TutorialTests : EngineTest
    {
        /// <summary>
        /// Used both for the calendar's current day and for each scene's day, so the two always
        /// match.
        /// </summary>
        private const int Day = 2;

        /// <summary>
        /// These settings are static, so each test sets them afresh rather than inheriting another
        /// test's values.
        /// </summary>
        public TutorialTests()
        {
            SettingsManager.DisableTutorials = false;
            CalendarSaver.CurrentCalendar = 0;
            CalendarSaver.CurrentDay = Day;
        }

        /// <summary>
        /// Restores the tutorials flag and clears the calendar to -1 so later tests don't start on
        /// the test day.
        /// </summary>
        public override void Dispose()
        {
            SettingsManager.DisableTutorials = false;
            CalendarSaver.CurrentCalendar = -1;
            CalendarSaver.CurrentDay = -1;
            base.Dispose();
        }

        private static bool Shown(TutorialScene scene, string page)
        {
            // Waits at most 120 loop runs and returns RunUntil's result, so asserting it fails if
            // that page never shows.
            return EngineLoop.RunUntil(() => scene.PopUp != null && scene.PopUp.gameObject.activeSelf && scene.Page == page, 120);
        }

        [Fact]
        public void Tutorial_OpensOnItsDay_SectionsCompletedByThePlayer_ThenClosesAndIsSaved()
        {
            var scene = new TutorialScene(Day);

            Assert.True(Shown(scene, "1 / 2"));
            Assert.Equal(("Tutorial/Bar", "Tutorial/PressBar"), (scene.Title, scene.Body));
            Assert.Equal((300f, 200f), (scene.PopUp.transform.localPosition.x, scene.PopUp.transform.localPosition.y));
            // The first section offers no paging, so Continue below leaves the page at "1 / 2";
            // only using the bar advances it.
            Assert.False(scene.CanNext || scene.CanBack);
            Assert.True(scene.Blackout.activeSelf);
            Assert.False(scene.CameraFollows());
            InputSimulator.Perform(scene.Continue);
            Assert.Equal("1 / 2", scene.Page);

            // Completing section 0 moves to section 1, which the saver reports as in progress with
            // SectionIndex 1.
            scene.Bar.Interact();
            Assert.Equal(("2 / 2", "Tutorial/OpenNotebook"), (scene.Page, scene.Body));
            Assert.False(scene.Blackout.activeSelf);
            Assert.True(scene.CameraFollows());
            Assert.True(scene.CanBack);
            Assert.False(scene.CanNext);
            Assert.Equal((true, false, 1), (scene.Saved().InProgress, scene.Saved().Completed, scene.Saved().SectionIndex));

            // Paging back to the first section turns the blackout on again, and Continue returns
            // to section 2 because it was already reached.
            InputSimulator.Perform(scene.Back);
            Assert.Equal(("1 / 2", true), (scene.Page, scene.Blackout.activeSelf));
            InputSimulator.Perform(scene.Continue);
            Assert.Equal(("2 / 2", false), (scene.Page, scene.Blackout.activeSelf));

            // Opening the notebook completes the last section, after which the pop-up window
            // leaves the stack and the save reads completed.
            Assert.True(UIInput.Click(scene.NotebookButton));
            Assert.True(EngineLoop.RunUntil(() => scene.Stack.TopWindow == null, 120));
            Assert.True(scene.Sequence.Completed);
            Assert.True(scene.CameraFollows());
            Assert.Equal((false, true), (scene.Saved().InProgress, scene.Saved().Completed));
        }

        /// <summary>
        /// Builds a save holding a single sequence entry and serializes it into the string form
        /// that ApplyData takes.
        /// </summary>
        private static string Save(bool completed, bool inProgress, int section)
        {
            var save = new TutorialSaver.TutorialSequencesSave();
            save.SequenceData.Add(new TutorialSaver.TutorialSequenceData { Completed = completed, InProgress = inProgress, SectionIndex = section });
            return PixelCrushers.SaveSystem.Serialize(save);
        }

        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void Tutorial_WithTutorialsOffOrAlreadyCompleted_ShowsNothingAndIsKeptCompleted(bool tutorialsOff, bool completedInSave)
        {
            SettingsManager.DisableTutorials = tutorialsOff;
            var scene = new TutorialScene(Day);
            // The completed save, at section 2, is applied after the scene is built.
            if (completedInSave) scene.Saver.ApplyData(Save(true, false, 2));

            // Sixty frames give the tutorial time to open; none should.
            EngineLoop.RunFrames(60);

            Assert.Null(scene.Stack.TopWindow);
            Assert.False(scene.Blackout.activeSelf);
            Assert.True(scene.CameraFollows());
            Assert.Equal((false, true), (scene.Saved().InProgress, scene.Saved().Completed));
        }

        /// <summary>
        /// A load as the Save System runs it: the loading screen is up while the bar scene starts and its data
        /// is applied, then closes.
        /// </summary>
        [Fact]
        public void Tutorial_ResumedFromSave_OpensOnceAtItsSavedSectionAfterTheLoadingScreen()
        {
            // The loading screen is built inactive so its private fields can be filled before it
            // becomes active.
            GameObject loading = TutorialScene.Inactive("LoadingScreen", typeof(CanvasGroup));
            Inspector.Set(loading.AddComponent<LoadingScreen>(), "_parent", TutorialScene.Child(loading, "Parent"));
            Inspector.Set(loading.GetComponent<LoadingScreen>(), "_canvasGroup", loading.GetComponent<CanvasGroup>());
            loading.SetActive(true);
            LoadingScreen.Open(loading);
            try
            {
                var scene = new TutorialScene(Day);
                // Lets the scene start before its data is applied, the order a real load follows.
                EngineLoop.RunFrames(2);
                scene.Saver.ApplyData(Save(false, true, 1));
                EngineLoop.RunFrames(30);
                // No pop-up may open while the loading screen is still up.
                Assert.Null(scene.Stack.TopWindow);
                LoadingScreen.Close(loading);

                Assert.True(Shown(scene, "2 / 2"));
                // Extra frames let a second pop-up appear if both the start and the loaded data
                // opened one.
                EngineLoop.RunFrames(30);
                Assert.Single(Object.FindObjectsOfType<TutorialPopUp>());
                Assert.Equal("Tutorial/OpenNotebook", scene.Body);
                Assert.False(scene.Blackout.activeSelf);

                Assert.True(UIInput.Click(scene.NotebookButton));
                Assert.True(EngineLoop.RunUntil(() => scene.Stack.TopWindow == null, 120));
                Assert.True(scene.Saved().Completed);
            }
            finally
            {
                // Closing again in finally keeps a failed assertion from leaving the loading
                // screen open.
                LoadingScreen.Close(loading);
            }
        }
    }
}
