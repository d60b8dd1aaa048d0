/*
 * Drives the notebook-related UI through the stubbed engine and checks what ends up visible:
 * recipe book paging, the home-phase cutscene player and calendar roll, the clue tab, and the
 * notebook window's tabs for profiles, clues, tips and the case file. Each test builds a scene
 * with helper builders, injects serialized fields by name, and only then activates the roots. It
 * then advances time with EngineLoop, feeds clicks and actions through UIInput and InputSimulator,
 * and reads the hierarchy back. CutsceneHome, OpenNotebook, ShownTabs, Part, Cards and Months are
 * shared setup and read-out helpers.
 */
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using PixelCrushers.CustomEnum;
using PixelCrushers.DialogueSystem;
using Stubs.Addressables;
using UnityEngine.InputSystem;
using Stubs.Engine;
using Stubs.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Video;
using Xunit;
using static Game.Tests.ClueScene;

namespace Game.Tests
{
    /// <summary>
    /// Clicks and performed actions take effect within the call, since several asserts follow a
    /// click with no frame in between. Waits for loading or playback go through
    /// EngineLoop.RunUntil, whose boolean result is asserted, so a condition that never comes true
    /// fails the test rather than being skipped.
    /// </summary>
    public class NotebookTests : EngineTest
    {
        [Fact]
        public void RecipeBookTurnsBetweenSpreadsAndStopsAtBothEnds()
        {
            UIBase();
            var home = Inactive("HomePhase", null, true);
            var calendar = Add<CalendarSaver>(home);
            // The book is handed this saver below, so the saver is given an empty calendar data
            // object before anything is activated.
            calendar.AllCalendarData = new AllCalendarData();
            var bookObject = Inactive("RecipeBook", home, true);
            Transform left = Inactive("Left", bookObject, true).transform, right = Inactive("Right", bookObject, true).transform;
            var pageCount = Add<TMPro.TextMeshProUGUI>(Inactive("PageCount", bookObject, true));
            // Recipes(9) supplies the nine-entry database and RecipePagePrefab(2) the page prefab
            // that both page parents are filled from.
            var book = Add<RecipeBook>(bookObject, "_page", RecipePagePrefab(2), "_leftPageParent", left, "_rightPageParent", right,
                "_amountOfRecipesPerPage", 2, "_calendarSaver", calendar, "_pageCount", pageCount, "_recipeDatabaseReference", Recipes(9));
            // The book is registered as a load sequence, and its page counter fills in only once
            // that sequence has run; that is why the counter is awaited rather than asserted
            // straight away.
            Add<LoadSequencer>(home, "_loadSequences", new System.Collections.Generic.List<Object> { book });
            var next = Button<NextPageButton>(home, "Next", "_book", book);
            var previous = Button<PreviousPageButton>(home, "Previous", "_book", book);
            // The parts are switched on while their root is still off, so they all enter the
            // hierarchy together when home is activated.
            foreach (Transform part in new[] { left, right, pageCount.transform })
            {
                part.gameObject.SetActive(true);
            }
            home.SetActive(true);
            // "1/3" is the first spread out of the three worked out from nine recipes.
            Assert.True(EngineLoop.RunUntil(() => pageCount.text == "1/3", 120));

            // Opening the book and letting a few frames pass keeps it on the first spread rather
            // than moving it.
            book.Open();
            EngineLoop.RunFrames(3);
            Assert.Equal("1/3", pageCount.text);
            Assert.Equal(new[] { "Drink0", "Drink1" }, RecipeTerms(left));
            Assert.Equal(new[] { "Drink2", "Drink3" }, RecipeTerms(right));

            // Two clicks from spread 1 reach spread 3, the last one, which holds the single
            // leftover recipe and leaves the right page empty.
            UIInput.Click(next.gameObject);
            UIInput.Click(next.gameObject);
            Assert.Equal("3/3", pageCount.text);
            Assert.Equal(new[] { "Drink8" }, RecipeTerms(left));
            Assert.Empty(RecipeTerms(right));
            // A further next click on the last spread leaves the counter at 3/3, so the upper end
            // clamps.
            UIInput.Click(next.gameObject);
            Assert.Equal("3/3", pageCount.text);

            // Back one spread shows Drink4 and Drink5, the first two recipes of spread 2, on the
            // left page.
            UIInput.Click(previous.gameObject);
            Assert.Equal("2/3", pageCount.text);
            Assert.Equal(new[] { "Drink4", "Drink5" }, RecipeTerms(left));
            // The first of these clicks reaches spread 1 and the second finds nothing before it,
            // so the counter stays at 1/3.
            UIInput.Click(previous.gameObject);
            UIInput.Click(previous.gameObject);
            Assert.Equal("1/3", pageCount.text);
            Assert.Equal(new[] { "Drink0", "Drink1" }, RecipeTerms(left));
        }

        /// <summary>
        /// The home phase's cutscene player with its replay button, the video camera, the selector it locks and the
        /// animated calendar (StartCaseDayTweenSequence over "Calendar" with "Previous"/"Current" month labels and a
        /// full-screen "Fade"); case 0 plays Case0Intro, case 1 Case1Intro after the calendar rolls from month 11 to 1.
        /// </summary>
        private static (PlayCutsceneButton replay, Camera videoCamera, GameObjectSelector selector, GameObject calendar) CutsceneHome()
        {
            UIBase();
            // The loading screen gets its canvas group and content parent and is switched on
            // before the home phase is built.
            var loading = Inactive("LoadingScreen");
            Add<LoadingScreen>(loading, "_canvasGroup", loading.AddComponent<CanvasGroup>(), "_parent", Inactive("Content", loading));
            loading.SetActive(true);
            var database = ScriptableObject.CreateInstance<CutsceneCaseDatabase>();
            // Both case entries use StartingMonth 11, EndingMonth 1 and a clip length of 4. The
            // calendar therefore rolls 11→12 and then 12→1, and waiting 5 seconds is enough to
            // pass the end of either clip.
            foreach (string clip in new[] { "Case0Intro", "Case1Intro" })
            {
                // The clip reaches the player only through an asset reference from AssetRegistry,
                // in the same way as the case database passed further down.
                database.CutscenesPerCase.Add(new CaseCutsceneData { VideoClipAssetRef = AssetRegistry.NewReference<AssetReferenceT<VideoClip>>(new VideoClip { name = clip, length = 4 }),
                    StartingMonth = 11, EndingMonth = 1 });
            }
            var home = Inactive("HomePhase", null, true);
            var calendarSaver = Add<CalendarSaver>(home);
            var calendar = Inactive("Calendar", home, true);
            var worldCamera = Inactive("WorldCamera", home);
            // The calendar's CanvasGroup, RectTransform and the "Fade" image are wrapped in
            // ObjectDuration values for the tween sequence. The "Previous" and "Current" texts are
            // the month labels that Months reads back.
            var calendarSequence = Add<StartCaseDayTweenSequence>(home, "_calendarSaver", calendarSaver,
                "_cameraController", Add<CameraController>(worldCamera, "_camera", Add<Camera>(worldCamera)),
                "_dayTransitionGroup", new ObjectDuration<CanvasGroup> { Object = calendar.AddComponent<CanvasGroup>() },
                "_dayIndexLayout", new ObjectDuration<RectTransform> { Object = (RectTransform)calendar.transform },
                "_fullFade", new ObjectDuration<UnityEngine.UI.Image> { Object = Add<UnityEngine.UI.Image>(Inactive("Fade", calendar, true)) },
                "_previousDayIndexText", Add<TMPro.TextMeshProUGUI>(Inactive("Previous", calendar, true)),
                "_currentDayIndexText", Add<TMPro.TextMeshProUGUI>(Inactive("Current", calendar, true)), "_timeSkippedText", Add<Localize>(Inactive("Skipped", calendar, true)));
            // The selector sits on an object that is never activated here. The tests only read its
            // private _locked flag, which is set while a clip plays and cleared after it.
            var selector = Inactive("Dormant").AddComponent<GameObjectSelector>();
            // A VideoPlayer is present on this camera only during playback, so the tests use its
            // presence and isPlaying to follow the clip.
            var videoCamera = Add<Camera>(Inactive("VideoCamera", home));
            var canvas = Inactive("CutsceneCanvas", home, true);
            // Arguments are evaluated left to right, so canvas.GetComponent<CanvasGroup>() runs
            // after UICanvasGroup has already been added to the same canvas object.
            Add<CutsceneCasePlayer>(home, "_mainCamera", Add<Camera>(Inactive("MainCamera", home)), "_targetTexture", new RenderTexture(16, 16, 0),
                "_canvasGroup", Add<UICanvasGroup>(canvas), "_skipText", Add<TMPro.TextMeshProUGUI>(Inactive("Skip", home, true)),
                "_skipProgressIndicator", Add<UnityEngine.UI.Image>(Inactive("SkipProgress", home, true)), "_videoplayerCamera", videoCamera,
                "_videoCanvasGroup", canvas.GetComponent<CanvasGroup>(), "_blackBarCanvasGroup", home.AddComponent<CanvasGroup>(),
                "_titleCardCanvasGroup", Inactive("TitleCard", home).AddComponent<CanvasGroup>(), "_gameObjectSelector", selector,
                "_startCaseDayTweenSequence", calendarSequence, "_cutsceneSceneDatabase", AssetRegistry.NewReference<AssetReferenceT<CutsceneCaseDatabase>>(database));
            // The replay button gets no injected fields; callers pick the case with SetCaseIndex
            // before clicking it.
            var replay = Button<PlayCutsceneButton>(home, "PlayCutscene");
            foreach (GameObject part in new[] { canvas, calendar, worldCamera })
            {
                part.SetActive(true);
            }
            home.SetActive(true);
            // Two frames let the freshly activated home phase run its start-up before the parts
            // are handed to the caller.
            EngineLoop.RunFrames(2);
            return (replay, videoCamera, selector, calendar);
        }

        [Fact]
        public void PlayCutsceneButtonReplaysTheChosenCasesClipAndGivesControlBackAfterIt()
        {
            var (replay, videoCamera, selector, _) = CutsceneHome();

            // Index 0 selects the first database entry, whose clip is named Case0Intro.
            replay.SetCaseIndex(0);
            UIInput.Click(replay.gameObject);
            // The null-conditional lookup is needed because the camera has no VideoPlayer until
            // playback starts.
            Assert.True(EngineLoop.RunUntil(() => videoCamera.GetComponent<VideoPlayer>()?.isPlaying == true, 60));
            Assert.Equal("Case0Intro", videoCamera.GetComponent<VideoPlayer>().clip.name);
            // The selector is locked while the clip plays, so player input stays away from the
            // scene behind the video.
            Assert.True(Inspector.Get<bool>(selector, "_locked"));

            // Five seconds run past the 4-second clip, after which the VideoPlayer is gone and the
            // lock is released.
            EngineLoop.RunSeconds(5f);
            Assert.Null(videoCamera.GetComponent<VideoPlayer>());
            Assert.False(Inspector.Get<bool>(selector, "_locked"));
        }

        [Fact]
        public void ALaterCaseStartsWithTheCalendarRollingToItsMonthAndItsReplayPlaysTheClipAgain()
        {
            var (replay, videoCamera, selector, calendar) = CutsceneHome();

            // The new instance is discarded; starting case 1 happens as a side effect of
            // constructing it, as the calendar activity asserted next shows.
            new AllCalendarData(null, 1);
            EngineLoop.RunFrames(3);
            Assert.Equal(1f, calendar.GetComponent<CanvasGroup>().alpha);
            // The roll begins at the starting month 11, with the following month, 12, on the
            // current label.
            Assert.Equal(new[] { "11", "12" }, Months(calendar));
            // The sequence steps on until the current label wraps from 12 to the ending month, 1.
            Assert.True(EngineLoop.RunUntil(() => Months(calendar)[1] == "1", 600));
            Assert.Equal(new[] { "12", "1" }, Months(calendar));
            // No clip plays while the calendar is still rolling; the video starts only after the
            // roll.
            Assert.Null(videoCamera.GetComponent<VideoPlayer>());
            Assert.True(EngineLoop.RunUntil(() => videoCamera.GetComponent<VideoPlayer>()?.isPlaying == true, 600));
            Assert.Equal("Case1Intro", videoCamera.GetComponent<VideoPlayer>().clip.name);
            // Unity's overloaded equality reports a destroyed object as null, so by the time the
            // clip plays the calendar object has been destroyed.
            Assert.True(calendar == null);
            EngineLoop.RunSeconds(5f);
            Assert.False(Inspector.Get<bool>(selector, "_locked"));

            // The replay button reuses the same database entry, so case 1 plays Case1Intro again
            // and releases the lock when the clip ends.
            replay.SetCaseIndex(1);
            UIInput.Click(replay.gameObject);
            Assert.True(EngineLoop.RunUntil(() => videoCamera.GetComponent<VideoPlayer>()?.isPlaying == true, 60));
            Assert.Equal("Case1Intro", videoCamera.GetComponent<VideoPlayer>().clip.name);
            EngineLoop.RunSeconds(5f);
            Assert.Null(videoCamera.GetComponent<VideoPlayer>());
            Assert.False(Inspector.Get<bool>(selector, "_locked"));
        }

        private static string[] Months(GameObject calendar)
        {
            // Returns the previous label first and the current label second, as the month
            // assertions expect.
            return new[] { "Previous", "Current" }.Select(label => calendar.transform.Find(label).GetComponent<TMPro.TextMeshProUGUI>().text).ToArray();
        }

        [Fact]
        public void CluesTabListsTheSavedCaseCluesAndAClickedClueShowsItsDetailsAndLosesItsNewMark()
        {
            // Diary is the only clue created with EClueType.Notebook, and it is the one missing
            // from the rows below even though it is saved.
            Clue knife = NewClue(1, "Knife"), diary = NewClue(5, "Diary", EClueType.Notebook), rope = NewClue(2, "Rope");
            Database(out AssetReferenceT<ClueDatabase> database, knife, diary, rope);
            ClueTab tab = BuildClueTab(database);
            EngineLoop.RunFrames(2);
            Assert.False(tab.Details.gameObject.activeSelf);

            // The callback marks the third saved entry, Rope, as already seen, so only Knife
            // should still carry a New mark.
            PixelCrushers.SaveSystem.ApplySavedGameData(SaveWith(data => data.UnlockedClues[2].IsNew = false, knife, diary, rope));
            EngineLoop.RunFrames(5);
            Assert.Equal(new[] { "Knife", "Rope" }, Titles(tab.Notebook.transform.Find("Rows")));
            GameObject knifeEntry = Entry(tab.Notebook.transform.Find("Rows"), "Knife");
            Assert.True(knifeEntry.transform.Find("New").gameObject.activeSelf);
            Assert.False(Entry(tab.Notebook.transform.Find("Rows"), "Rope").transform.Find("New").gameObject.activeSelf);

            // Clicking the entry's button selects it, and performing the ShowDetails action then
            // opens the details panel for that clue.
            UIInput.Click(knifeEntry.transform.Find("Button").gameObject);
            InputSimulator.Perform(tab.ShowDetails.action);
            EngineLoop.RunFrame();

            Assert.True(tab.Details.gameObject.activeSelf);
            Assert.Equal(new[] { "Knife", "KnifeDesc" }, new[] { "Title", "Description" }
                .Select(part => tab.Details.transform.Find(part).GetComponent<I2.Loc.Localize>().mTerm));
            // No conversation is running in this scene, so the give button stays hidden.
            Assert.False(tab.GiveButton.activeSelf);
            Assert.False(knifeEntry.transform.Find("New").gameObject.activeSelf);
            // Viewing the clue clears IsNew both on its row and in the saver's saved entry.
            Assert.False(tab.Saver.GetSavedClueEntryFromId(knife.Id).IsNew);

            // Switching to another tab hides the clue details again.
            tab.Notebook.OpenTab(ENotebookTab.Profiles);
            Assert.False(tab.Details.gameObject.activeSelf);
        }

        [Fact]
        public void AClosedNotebooksClueGridStopsListeningForLoadedClues()
        {
            Clue knife = NewClue(1, "Knife");
            Database(out AssetReferenceT<ClueDatabase> database, knife);
            ClueTab tab = BuildClueTab(database);
            EngineLoop.RunFrames(2);
            // The same saved data is applied twice: once while the notebook exists and once after
            // it has been destroyed.
            PixelCrushers.SavedGameData saved = SaveWith(null, knife);
            PixelCrushers.SaveSystem.ApplySavedGameData(saved);
            EngineLoop.RunFrames(5);

            // The first load's clue entries are children of the notebook and are destroyed with
            // it. Any "ClueUI(Clone)" seen afterwards could only come from a grid that is still
            // responding to loads.
            Object.Destroy(tab.Notebook.gameObject);
            EngineLoop.RunFrame();
            PixelCrushers.SaveSystem.ApplySavedGameData(saved);
            EngineLoop.RunFrames(5);

            // Unity appends "(Clone)" to the names of instantiated prefabs, which is how the clue
            // entries are matched here.
            Assert.DoesNotContain(EngineLoop.AllGameObjects, go => go.name == "ClueUI(Clone)");
        }

        /// <summary>Clicks a button that opens the notebook window and waits until the window stands on the stack.</summary>
        private static Notebook OpenNotebook(UIButton opener)
        {
            Assert.True(UIInput.Click(opener.gameObject));
            Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<Notebook>() != null, 60));
            // Two extra frames let the newly opened window finish laying out its tabs before
            // callers assert on them.
            EngineLoop.RunFrames(2);
            return Object.FindObjectOfType<Notebook>();
        }

        private static string[] ShownTabs(Notebook notebook)
        {
            // Inactive children are included and then filtered on activeSelf, so the result lists
            // tabs switched on themselves regardless of their parents' state.
            return notebook.GetComponentsInChildren<NotebookTab>(true).Where(tab => tab.gameObject.activeSelf).Select(tab => tab.name).ToArray();
        }

        private static GameObject Part(Component root, string path)
        {
            // A missing path makes Find return null and the .gameObject access throw, which fails
            // the test with an exception rather than an assertion.
            return root.transform.Find(path).gameObject;
        }

        [Fact]
        public void NotebookOpensOnItsTabSwitchesAndCyclesTabsAndClosesOrLocks()
        {
            BarScene bar = BarScene.Build();
            BarScene.NotebookButtons buttons = bar.AddNotebookWindow();
            bar.Start();

            Notebook notebook = OpenNotebook(buttons.OpenProfiles);
            // The opened notebook is the top window on the main canvas stack.
            Assert.Same(notebook.GetComponent<UIWindow>(), UICanvas.GetCanvasWindowStack(ECanvasType.Main).TopWindow);
            Assert.Equal(new[] { "Profiles" }, ShownTabs(notebook));

            // Tab buttons switch the shown tab and move each button's "Active" marker to match.
            UIInput.Click(Part(notebook, "CluesTabButton"));
            Assert.Equal(new[] { "Clues" }, ShownTabs(notebook));
            Assert.True(Part(notebook, "CluesTabButton/Active").activeSelf);
            Assert.False(Part(notebook, "ProfilesTabButton/Active").activeSelf);

            // The cycle action's value sets the direction: -1 moves one tab left, from Clues to
            // Profiles, and +1 moves one tab right.
            InputSimulator.Perform(buttons.Cycle, -1f);
            Assert.Equal(new[] { "Profiles" }, ShownTabs(notebook));
            Assert.True(Part(notebook, "ProfilesTabButton/Active").activeSelf);
            InputSimulator.Perform(buttons.Cycle, 1f);
            Assert.Equal(new[] { "Clues" }, ShownTabs(notebook));

            UIInput.Click(Part(notebook, "Close"));
            // The close button deactivates the notebook rather than destroying it, so the same
            // reference can be opened again below.
            Assert.False(notebook.gameObject.activeSelf);

            // Opened again onto a tab (as the tab buttons and the reward pop-up do), then cycled right of Clues.
            notebook.OpenTab(ENotebookTab.Clues);
            Assert.True(notebook.gameObject.activeSelf);
            // Cycling right from Clues closes the window instead of wrapping, and leaves no tab
            // shown.
            InputSimulator.Perform(buttons.Cycle, 1f);
            Assert.False(notebook.gameObject.activeSelf);
            Assert.Empty(ShownTabs(notebook));
        }

        /// <summary>The names on the profile cards shown on the grid's page, in order.</summary>
        private static string[] Cards(Notebook notebook)
        {
            // Grid slots with no card, or whose card is switched off on the current page, are
            // skipped.
            return notebook.GetComponentsInChildren<GridEntry>(true).Where(entry => entry.Attached && entry.Attachment.activeSelf)
                .Select(entry => entry.Attachment.transform.Find("Name").GetComponent<Localize>().mTerm).ToArray();
        }

        [Fact]
        public void ProfilesTabPagesThroughTheCustomersMetInTheSaveAndOpensOneWithItsFoundFavourite()
        {
            BarScene bar = BarScene.Build();
            foreach ((int id, string name) in new[] { (1, "Bob"), (2, "Ann"), (3, "Cid"), (4, "Dan") })
            {
                Customer customer = bar.AddProfile(id, name);
                // Each customer's favourite recipe is id - 1, so Cid (3) favours recipe 2 and Dan
                // (4) favours recipe 3.
                Inspector.Get<List<AffectionPerRecipe>>(customer, "_recipeAffection").Add(new AffectionPerRecipe { RecipeID = id - 1, Favourite = true });
            }
            BarScene.NotebookButtons buttons = bar.AddNotebookWindow();
            var met = new AllCustomersSaveData();
            // Only customers 1, 3 and 4 are met, so Ann (2) never gets a card. The grid holds two
            // per page: Bob and Cid on page 1, Dan on page 2.
            foreach (int id in new[] { 1, 3, 4 })
            {
                met.CustomerData.Add(new Customer.CustomerData(id));
            }
            // Index 1 is customer 3, Cid, whose found drink 2 matches his favourite. Dan's
            // favourite, recipe 3, is never found.
            met.CustomerData[1].FoundDrinkIds.Add(2);
            var saved = new PixelCrushers.SavedGameData();
            // Customer data is stored under the "CustomerSaver" key with no scene index and passed
            // to the scene at start.
            saved.SetData("CustomerSaver", PixelCrushers.SaveSystem.NoSceneIndex, PixelCrushers.SaveSystem.Serialize(met));
            bar.Start(saved);

            Notebook notebook = OpenNotebook(buttons.OpenProfiles);
            Assert.True(EngineLoop.RunUntil(() => notebook.GetComponentInChildren<ProfileGridPopulator>().DonePopulatingProfile, 120));
            Assert.Equal(new[] { "Bob", "Cid" }, Cards(notebook));
            // The previous-page button is hidden on the first page, and the next-page button is
            // hidden on the last.
            Assert.False(Part(notebook, "Profiles/PreviousPage").activeSelf);
            UIInput.Click(Part(notebook, "Profiles/NextPage"));
            Assert.Equal(new[] { "Dan" }, Cards(notebook));
            Assert.False(Part(notebook, "Profiles/NextPage").activeSelf);
            UIInput.Click(Part(notebook, "Profiles/PreviousPage"));
            // Adding an already-listed customer creates no second Bob card; the grid still shows
            // two cards.
            notebook.GetComponentInChildren<ProfileGridPopulator>().AddCustomerIdProfile(1); // lands on page 1
            Assert.Equal(new[] { "Bob", "Cid" }, Cards(notebook));
            UIInput.Click(Part(notebook, "Profiles/NextPage"));

            // Without the includeInactive argument only active cards are returned, so the first
            // one is Dan, the only card on page 2.
            UIInput.Click(notebook.GetComponentsInChildren<ProfileUI>().First().gameObject);
            Assert.True(EngineLoop.RunUntil(() => notebook.ActiveTab == ENotebookTab.SpecificProfile, 60));
            Assert.Equal(new[] { "SpecificProfile" }, ShownTabs(notebook));
            Transform profile = notebook.transform.Find("SpecificProfile/Profile");
            // Dan's favourite was never found, so it shows "Unfound"; he is the last met customer,
            // so no next-profile button is shown.
            Assert.Equal(new[] { "Dan", "Unfound" }, new[] { "Name", "Favourites/Favourite" }.Select(part => profile.Find(part).GetComponent<Localize>().mTerm));
            Assert.False(Part(notebook, "SpecificProfile/NextProfile").activeSelf);

            UIInput.Click(Part(notebook, "SpecificProfile/PreviousProfile"));
            // Stepping back to Cid shows his found favourite, "Drink2", and brings back the
            // next-profile button.
            Assert.Equal(new[] { "Cid", "Drink2" }, new[] { "Name", "Favourites/Favourite" }.Select(part => profile.Find(part).GetComponent<Localize>().mTerm));
            Assert.True(Part(notebook, "SpecificProfile/NextProfile").activeSelf);
        }

        [Fact]
        public void GiveClueButtonShowsOnlyWhileTheLineAllowsCluesAndAGivenClueIsMarked()
        {
            BarScene bar = BarScene.Build();
            DialogueDatabase db = BarScene.NewDialogue("Bob");
            // Only the greeting line allows clues. The reaction line, a PresentClue node for
            // Case0Knife, links back to it with id 1.
            BarScene.Line(db, 1, false, "Hello there.", 2).canGiveClues = true;
            BarScene.Line(db, 2, true, "Goodbye");
            DialogueEntry reaction = BarScene.Line(db, 7, false, "That's my knife!", 1);
            reaction.nodeType = ENodeType.PresentClue;
            reaction.clueName = "Case0Knife";
            bar.AddCustomer(1, "Bob", ESeat.SeatOne, db);
            Clue knife = bar.AddClue("Case0Knife", 40);
            BarScene.NotebookButtons buttons = bar.AddNotebookWindow();
            // Each term is registered as its own translation, so the confirmation prompt and names
            // resolve to known text.
            foreach (string term in new[] { "Show <clue> to <customer>?", "Bob", "Case0Knife" })
            {
                bar.Languages.mSource.AddTerm(term, term);
            }
            bar.Start();
            bar.UnlockedClues.UnlockAsync(bar.ClueLoader.GetLoadedClueKey("Case0Knife"));
            bar.Talk(bar.Seats[0]);
            Assert.True(EngineLoop.RunUntil(() => bar.SubtitleText == "Hello there.", 600));
            EngineLoop.RunSeconds(1f);

            // While a clue-accepting line is shown, the open-clues button is interactable and the
            // give button appears with the Given mark still hidden.
            Assert.True(buttons.OpenClues.Interactable);
            Notebook notebook = OpenNotebook(buttons.OpenClues);
            Assert.Equal(new[] { "Clues" }, ShownTabs(notebook));
            notebook.GetComponentInChildren<ClueUISelection>().ShowClueUI(knife);
            Assert.True(Part(notebook, "Clues/Details/GiveClueButton").activeInHierarchy);
            Assert.False(Part(notebook, "Clues/Details/Given").activeSelf);

            UIInput.Click(Part(notebook, "Clues/Details/GiveClueButton"));
            UIPopUpWindow popUp = null;
            Assert.True(EngineLoop.RunUntil(() => (popUp = Object.FindObjectOfType<UIPopUpWindow>()) != null && popUp.gameObject.activeSelf, 60));
            // The pop-up's first button confirms the choice. The conversation then jumps to the
            // reaction line and the notebook is destroyed, which Unity's null comparison detects.
            UIInput.Click(popUp.Buttons[0].gameObject);
            Assert.True(EngineLoop.RunUntil(() => bar.SubtitleText == "That's my knife!" && notebook == null, 120));
            // The reaction line does not allow clues, so the open-clues button is disabled.
            Assert.False(buttons.OpenClues.Interactable);

            notebook = OpenNotebook(buttons.OpenProfiles);
            UIInput.Click(Part(notebook, "CluesTabButton"));
            notebook.GetComponentInChildren<ClueUISelection>().ShowClueUI(knife);
            Assert.True(Part(notebook, "Clues/Details").activeSelf);
            // The notebook can still be opened through profiles, but the clue's details then show
            // no give button.
            Assert.False(Part(notebook, "Clues/Details/GiveClueButton").activeSelf);

            // Clicking the open button while the notebook is up closes it, and it is destroyed.
            UIInput.Click(buttons.OpenProfiles.gameObject);
            Assert.True(EngineLoop.RunUntil(() => notebook == null, 60));
            // Continuing follows the reaction's link back to the greeting, after which the give
            // button returns and the knife now carries its Given mark.
            bar.Continue();
            Assert.Equal("Hello there.", bar.SubtitleText);
            notebook = OpenNotebook(buttons.OpenClues);
            notebook.GetComponentInChildren<ClueUISelection>().ShowClueUI(knife);
            Assert.True(Part(notebook, "Clues/Details/GiveClueButton").activeInHierarchy);
            Assert.True(Part(notebook, "Clues/Details/Given").activeSelf);
        }

        [Fact]
        public void TipsTabShowsTheObjectiveTheDialogueHasReached()
        {
            BarScene bar = BarScene.Build();
            DialogueDatabase db = BarScene.NewDialogue("Bob");
            // NextObjective() runs as the greeting line's script, so passing that line advances
            // the tips by one objective.
            BarScene.Line(db, 1, false, "Hello there.", 2).userScript = "NextObjective()";
            BarScene.Line(db, 2, false, "Find the knife.");
            bar.AddCustomer(1, "Bob", ESeat.SeatOne, db);
            // The tips are given in order: TipTalkToBob is shown first and TipFindKnife after one
            // advance.
            bar.AddTips("TipTalkToBob", "TipFindKnife");
            BarScene.NotebookButtons buttons = bar.AddNotebookWindow();
            bar.Start();

            Notebook notebook = OpenNotebook(buttons.OpenProfiles);
            UIInput.Click(Part(notebook, "TipsTabButton"));
            EngineLoop.RunFrame();
            Assert.Equal(new[] { "Tips" }, ShownTabs(notebook));
            // Before any dialogue has run, the objective is the first tip.
            Assert.Equal("TipTalkToBob", Part(notebook, "Tips/Objective").GetComponent<Localize>().mTerm);
            UIInput.Click(buttons.OpenProfiles.gameObject);
            Assert.True(EngineLoop.RunUntil(() => notebook == null, 60));

            bar.Talk(bar.Seats[0]);
            Assert.True(EngineLoop.RunUntil(() => bar.SubtitleText == "Hello there.", 600));
            bar.Continue();
            Assert.Equal("Find the knife.", bar.SubtitleText);
            notebook = OpenNotebook(buttons.OpenProfiles);
            UIInput.Click(Part(notebook, "TipsTabButton"));
            EngineLoop.RunFrame();
            // After the scripted line has played, the tab shows the second tip.
            Assert.Equal("TipFindKnife", Part(notebook, "Tips/Objective").GetComponent<Localize>().mTerm);
        }
    
        [Fact]
        public void CaseTabShowsTheCaseFileTheNewspaperAndTheMetSuspectsWithTheirFoundClues()
        {
            BarScene bar = BarScene.Build();
            foreach ((int id, string name) in new[] { (1, "Bob"), (2, "Cid"), (3, "Dan") })
            {
                bar.AddProfile(id, name);
            }
            foreach ((string clue, int id) in new[] { ("Case0Knife", 40), ("Case0Rope", 41), ("Case0Alibi", 42), ("Case0Poison", 43) })
            {
                bar.AddClue(clue, id);
            }
            // AddTips returns the case file data, whose private fields are filled by name with
            // LocalizedString values built from plain terms.
            QuestionnaireData file = bar.AddTips();
            foreach ((string field, string term) in new[] { ("_caseDate", "CaseDate"), ("_caseVictimName", "Ann"), ("_caseCharge", "Murder"), ("_caseDistrict", "Docks"),
                ("_newspaperTitle", "PaperTitle"), ("_newspaperDate", "PaperDate"), ("_newspaperBodyText", "PaperBody") })
            {
                Inspector.Set(file, field, (LocalizedString)term);
            }
            Inspector.Set(file, "_notebookVisual", new Sprite { name = "Cover" });
            // Dan's answer uses clues 40, 43 and 42, Cid's uses 40, and Bob's uses 41. Only clues
            // 40–42 get unlocked below, so Dan's evidence clue, 43, stays hidden.
            file.Questions.Add(new KillerBasedQuestionnaireResponses { KillerCustomerId = 3, MotiveClueId = 40, EvidenceClueId = 43, DefenseClueId = 42 });
            file.Questions.Add(new KillerBasedQuestionnaireResponses { KillerCustomerId = 2, MotiveClueId = 40 });
            file.Questions.Add(new KillerBasedQuestionnaireResponses { KillerCustomerId = 1, MotiveClueId = 41 });
            BarScene.NotebookButtons buttons = bar.AddNotebookWindow();
            var met = new AllCustomersSaveData();
            // Only customers 1 and 3 are met, so Bob and Dan become suspects and Cid does not.
            met.CustomerData.Add(new Customer.CustomerData(1));
            met.CustomerData.Add(new Customer.CustomerData(3));
            var saved = new PixelCrushers.SavedGameData();
            saved.SetData("CustomerSaver", PixelCrushers.SaveSystem.NoSceneIndex, PixelCrushers.SaveSystem.Serialize(met));
            bar.Start(saved);
            foreach (string clue in new[] { "Case0Knife", "Case0Rope", "Case0Alibi" })
            {
                bar.UnlockedClues.UnlockAsync(bar.ClueLoader.GetLoadedClueKey(clue));
            }
            EngineLoop.RunFrames(3);

            Notebook notebook = OpenNotebook(buttons.OpenProfiles);
            UIInput.Click(Part(notebook, "CaseTabButton"));
            EngineLoop.RunFrames(3);
            Assert.Equal(new[] { "Case" }, ShownTabs(notebook));
            // Reads the localization term on the Localize component at a path under the given
            // root.
            string Term(Transform root, string path) => root.Find(path).GetComponent<Localize>().mTerm;
            Transform page = notebook.transform.Find("Case");
            Assert.Equal(new[] { "CaseDate", "Ann", "Murder", "Docks", "PaperTitle", "PaperDate", "PaperBody" },
                new[] { "Date", "Victim", "Charge", "District", "Newspaper/Title", "Newspaper/Date", "Newspaper/Body" }.Select(path => Term(page, path)));
            Assert.Equal("Cover", page.Find("Newspaper/Cover").GetComponent<UnityEngine.UI.Image>().sprite.name);
            Assert.False(Part(notebook, "Case/Newspaper/Replay").activeSelf);

            CaseSuspect[] suspects = page.Find("Suspects").GetComponentsInChildren<CaseSuspect>();
            // The suspects are sorted before comparing, so their order in the layout does not
            // matter.
            Assert.Equal(new[] { "Bob", "Dan" }, suspects.Select(s => Term(s.transform, "Name")).OrderBy(n => n));
            Transform dan = suspects.Single(s => Term(s.transform, "Name") == "Dan").transform, bob = suspects.Single(s => Term(s.transform, "Name") == "Bob").transform;
            // Dan's Motive and Defence show the unlocked Knife and Alibi clues, Evidence is hidden
            // because Poison is still locked, and his Stamp is on.
            Assert.Equal(new[] { true, false, true, true }, new[] { "Motive", "Evidence", "Defence", "Stamp" }.Select(part => dan.Find(part).gameObject.activeSelf));
            Assert.Equal(new[] { "Case0Knife", "Case0Alibi" }, new[] { "Motive/Title", "Defence/Title" }.Select(path => Term(dan, path)));
            // Bob's answer sets only a motive, so only Motive is shown, naming Rope, and his Stamp
            // is off.
            Assert.Equal(new[] { true, false, false, false }, new[] { "Motive", "Evidence", "Defence", "Stamp" }.Select(part => bob.Find(part).gameObject.activeSelf));
            Assert.Equal("Case0Rope", Term(bob, "Motive/Title"));
        }
}
}
