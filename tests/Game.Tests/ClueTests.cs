/*
 * These tests check the clue feature by running the engine frame by frame through EngineLoop.
 * Scenes are built from inactive GameObjects, and private fields are set by name before
 * activation, so the fields are in place when the components start. Lua unlocks are checked before
 * and after the day's case clues load. Board tests apply a saved game through
 * PixelCrushers.SaveSystem, wait until the populator reports it is populated, then open the board
 * with a sequence and give it three seconds. After that they assert on pin links and combinations,
 * the suspect filter and tooltip, grid layout and reset, and gamepad dragging.
 */
using PixelCrushers.DialogueSystem;
using Stubs.Engine;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.XInput;
using Xunit;
using static Game.Tests.ClueScene;

namespace Game.Tests
{
    /// <summary>
    /// Every wait is a bounded RunUntil whose bool result is asserted, so a condition that never
    /// comes true fails the test instead of blocking it.
    /// </summary>
    public class ClueTests : EngineTest
    {
        [Fact]
        public void LuaUnlockClueIsQueuedUntilTheCaseCluesLoadAndWorksDirectlyAfterwards()
        {
            Clue knife = NewClue(3, "Knife"), rope = NewClue(4, "Rope");
            // The database's Objects are indexed by clue id, so the dialogue items below map
            // Case0Knife to clue 3's asset GUID and Case0Rope to clue 4's.
            ClueDatabase database = Database(out AssetReferenceT<ClueDatabase> databaseRef, knife, rope);
            // The object starts inactive so the fields passed to Add are set before the component
            // runs once the object is switched on further down.
            var dialogue = Inactive("Dialogue Manager");
            Add<DialogueSystemController>(dialogue, "initialDatabase",
                Dialogue(("Case0Knife", database.Objects[3].AssetGUID), ("Case0Rope", database.Objects[4].AssetGUID)));
            var bar = Inactive("Bar");
            var calendar = Add<CalendarSaver>(bar);
            // A fresh calendar record is given here so that InitializeDay can act on it later,
            // which is what starts the clue load in this test.
            calendar.AllCalendarData = new AllCalendarData();
            var loader = Add<ClueLoader>(bar, "_calendarSaver", calendar);
            UnlockedClueSaver saver = Clues(bar, databaseRef);
            UnlockedClues unlocked = saver.GetUnlockedCluesObject();
            Add<ClueSystemLuaMethods>(bar, "_clueLoader", loader, "_unlockedClues", unlocked);
            dialogue.SetActive(true);
            bar.SetActive(true);
            EngineLoop.RunFrames(3);

            // This unlock is issued before any case clue is loaded. The following frames and
            // asserts show it has no visible effect yet: Lua still reports the clue locked and the
            // unlocked set stays empty.
            Lua.Run("UnlockClue('Case0Knife')");
            EngineLoop.RunFrames(3);
            Assert.False(Lua.Run("return IsClueUnlocked('Case0Knife')").asBool);
            Assert.Empty(unlocked.Value);

            // Starting the day triggers the load. The queued knife unlock is then applied, while
            // the rope, which nobody asked for, must stay locked.
            InitializeDay(calendar.AllCalendarData);
            Assert.True(EngineLoop.RunUntil(() => unlocked.Has(knife), 60));
            Assert.True(Lua.Run("return IsClueUnlocked('Case0Knife')").asBool);
            Assert.False(Lua.Run("return IsClueUnlocked('Case0Rope')").asBool);

            // Once the clues are loaded, an unlock reaches the unlocked set without a new day
            // having to start.
            Lua.Run("UnlockClue('Case0Rope')");
            Assert.True(EngineLoop.RunUntil(() => unlocked.Has(rope), 60));
            // The record is a JSON string, and only the presence of both ids is checked, not their
            // order.
            string saved = saver.RecordData();
            Assert.Contains("\"ClueId\":3", saved);
            Assert.Contains("\"ClueId\":4", saved);
        }

        [Fact]
        public void TwoCaseItemsSharingANameStillFinishTheLoad()
        {
            Clue knife = NewClue(3, "Knife"), rope = NewClue(4, "Rope");
            ClueDatabase database = Database(out _, knife, rope);
            var dialogue = Inactive("Dialogue Manager");
            // Both dialogue items carry the same name but point at clue 3 and clue 4, which is the
            // duplicate case under test.
            Add<DialogueSystemController>(dialogue, "initialDatabase",
                Dialogue(("Case0Knife", database.Objects[3].AssetGUID), ("Case0Knife", database.Objects[4].AssetGUID)));
            var bar = Inactive("Bar");
            var calendar = Add<CalendarSaver>(bar);
            calendar.AllCalendarData = new AllCalendarData();
            var loader = Add<ClueLoader>(bar, "_calendarSaver", calendar);
            dialogue.SetActive(true);
            bar.SetActive(true);
            EngineLoop.RunFrames(3);

            InitializeDay(calendar.AllCalendarData);
            // The load still has to report itself finished despite the clash. The lookup by the
            // shared name is expected to yield the first entry's clue, the knife with id 3.
            Assert.True(EngineLoop.RunUntil(() => loader.IsLoadFinished(), 60));
            Assert.Same(knife, loader.GetLoadedClue("Case0Knife"));
        }

        [Fact]
        public void OpeningTheClueBoardShowsTheUnlockedCaseCluesInTheListAndClosingHidesIt()
        {
            // The diary is a Notebook clue; the list assertion after opening expects only Knife
            // and Rope, so notebook clues stay out of this list.
            Clue knife = NewClue(1, "Knife"), rope = NewClue(2, "Rope"), diary = NewClue(5, "Diary", EClueType.Notebook);
            Database(out AssetReferenceT<ClueDatabase> database, knife, rope, diary);
            Board board = BuildBoard(database, Combinations());
            EngineLoop.RunFrames(2);

            PixelCrushers.SaveSystem.ApplySavedGameData(SaveWith(null, knife, rope, diary));
            // Besides population, the mind palace must be inactive before the board is opened, so
            // the open sequence starts from a closed state.
            Assert.True(EngineLoop.RunUntil(() => board.Populator.Populated && !board.MindPalace.activeSelf, 120));

            board.Open.BeginSequence();
            EngineLoop.RunSeconds(3f);
            Assert.True(board.MindPalace.activeInHierarchy);
            Assert.Equal(new[] { "Knife", "Rope" }, Titles(board.List));
            // The selector's private _locked flag is read directly: it is set while the board is
            // open and cleared again after closing.
            Assert.True(Inspector.Get<bool>(board.Selector, "_locked"));

            board.Close.BeginSequence();
            EngineLoop.RunSeconds(3f);
            Assert.False(board.MindPalace.activeSelf);
            Assert.False(Inspector.Get<bool>(board.Selector, "_locked"));
        }

        [Fact]
        public void AClueDraggedOntoTheBoardIsBackAtItsPlaceAfterAReload()
        {
            Clue knife = NewClue(1, "Knife"), rope = NewClue(2, "Rope");
            Database(out AssetReferenceT<ClueDatabase> database, knife, rope);
            var combinations = Combinations();
            Board board = BuildBoard(database, combinations);
            EngineLoop.RunFrames(2);
            PixelCrushers.SaveSystem.ApplySavedGameData(SaveWith(null, knife, rope));
            Assert.True(EngineLoop.RunUntil(() => board.Populator.Populated, 120));
            board.Open.BeginSequence();
            EngineLoop.RunSeconds(3f);

            // The drop point is 200 by 100 pixels from the screen centre. After the reload the
            // entry's world position is asserted as exactly (200, 100).
            Drag(board, Entry(board.List, "Knife"), new Vector2(Screen.width / 2f + 200f, Screen.height / 2f + 100f));
            EngineLoop.RunFrame();
            Assert.Equal(new[] { "Knife" }, Titles(board.DropArea.transform));
            // The save is taken after the drop and before the scene is unloaded, so it is the only
            // thing carrying the placement into the rebuilt board.
            PixelCrushers.SavedGameData saved = PixelCrushers.SaveSystem.RecordSavedGameData();

            EngineLoop.UnloadScene(EngineLoop.ActiveSceneName);
            EngineLoop.RunFrame();
            // The board is rebuilt with the same database and combinations, so any difference
            // after the reload can come only from the applied save.
            board = BuildBoard(database, combinations);
            EngineLoop.RunFrames(2);
            PixelCrushers.SaveSystem.ApplySavedGameData(saved);
            Assert.True(EngineLoop.RunUntil(() => board.Populator.Populated, 120));
            board.Open.BeginSequence();
            EngineLoop.RunSeconds(3f);

            // Knife is absent from the list because the save put it back on the board, where it
            // must also show its pin.
            Assert.Equal(new[] { "Rope" }, Titles(board.List));
            GameObject placed = Entry(board.DropArea.transform, "Knife");
            Assert.Equal(new Vector2(200f, 100f), (Vector2)placed.transform.position);
            Assert.True(placed.GetComponent<ClueUI>().Pin.gameObject.activeSelf);
        }

        [Fact]
        public void LinkingPinsKeepsAPartialLineOpenRemembersAWrongLinkAndUnlocksTheCombinedClueOnce()
        {
            Clue knife = NewClue(1, "Knife"), rope = NewClue(2, "Rope"), glove = NewClue(3, "Glove"), letter = NewClue(4, "Letter"), motive = NewClue(7, "Motive");
            Database(out AssetReferenceT<ClueDatabase> database, knife, rope, glove, letter, motive);
            // Only clue 7 has a recipe, made from ids 1, 2 and 3. Letter (id 4) belongs to no
            // combination, and Motive is left out of the save, so it starts locked.
            Board board = BuildBoard(database, Combinations((7, new[] { 1, 2, 3 })));
            EngineLoop.RunFrames(2);
            // Every saved clue is put on the board at x = id × 100, for example Knife at (100, 0)
            // and Letter at (400, 0), so each pin has its own spot.
            PixelCrushers.SaveSystem.ApplySavedGameData(SaveWith(data => data.UnlockedClues.ForEach(entry =>
            {
                entry.IsOnBoard = true;
                entry.Position = new Vector2(entry.ClueId * 100f, 0f);
            }), knife, rope, glove, letter));
            Assert.True(EngineLoop.RunUntil(() => board.Populator.Populated, 120));
            board.Open.BeginSequence();
            EngineLoop.RunSeconds(3f);
            int unlocks = 0;
            // Counting OnClueUnlocked events shows whether the combined clue is unlocked once or
            // repeatedly.
            board.Unlocked.OnClueUnlocked += clue => unlocks++;
            var line = board.Connector.GetComponent<LineRenderer>();

            ClickPin(board, "Knife");
            // Knife and Letter share no recipe, so the line turns Wrong and the failed link is
            // stored on both entries, 1 → 4 and 4 → 1.
            ClickPin(board, "Letter");
            Assert.Equal("Wrong", line.material.name);
            Assert.Equal(new[] { 4 }, board.Saver.GetSavedClueEntryFromId(1).FailedConnectedClueIds);
            Assert.Equal(new[] { 1 }, board.Saver.GetSavedClueEntryFromId(4).FailedConnectedClueIds);
            board.Connector.DisconnectPins();

            ClickPin(board, "Rope");
            ClickPin(board, "Glove"); // not the combination's first ids
            // Rope and Glove are a subset of recipe 7, so the line shows Partial and the connector
            // keeps connecting, waiting for more pins.
            Assert.Equal("Partial", line.material.name);
            Assert.True(board.Connector.Connecting);
            // Adding Knife completes {1, 2, 3} in the order 2, 3, 1, so the ids need not be linked
            // in recipe order for the unlock to fire.
            ClickPin(board, "Knife");
            Assert.True(EngineLoop.RunUntil(() => unlocks == 1, 60));
            Assert.Equal("Correct", line.material.name);
            // The five seconds give the unlock popup time to appear with Motive's title.
            EngineLoop.RunSeconds(5f);
            Assert.Equal(new[] { "Motive" }, Titles(board.Popups));

            // Linking the same three pins again must neither raise another event nor add Motive a
            // second time. The created id 7 is recorded on Knife's entry, and a saved entry for 7
            // now exists.
            board.Connector.DisconnectPins();
            foreach (string title in new[] { "Knife", "Rope", "Glove" })
            {
                ClickPin(board, title);
            }
            EngineLoop.RunFrames(5);
            Assert.Equal(1, unlocks);
            Assert.Single(board.Unlocked.Value, clue => clue == motive);
            Assert.Equal(new[] { 7 }, board.Saver.GetSavedClueEntryFromId(1).CreatedClueIds);
            Assert.NotNull(board.Saver.GetSavedClueEntryFromId(7));
        }

        [Fact]
        public void AFullCombinationIsFoundEvenWhenAnEarlierOneOnlyPartlyMatches()
        {
            Clue knife = NewClue(1, "Knife"), rope = NewClue(2, "Rope"), glove = NewClue(3, "Glove"), motive = NewClue(7, "Motive"), weapon = NewClue(8, "Weapon");
            Database(out AssetReferenceT<ClueDatabase> database, knife, rope, glove, motive, weapon);
            // Recipe 7 (1, 2, 3) comes before recipe 8 (1, 2). Knife and Rope only partly match 7
            // but fully match 8, and the test expects Correct and the Weapon unlock.
            Board board = BuildBoard(database, Combinations((7, new[] { 1, 2, 3 }), (8, new[] { 1, 2 })));
            EngineLoop.RunFrames(2);
            PixelCrushers.SaveSystem.ApplySavedGameData(SaveWith(data => data.UnlockedClues.ForEach(entry =>
            {
                entry.IsOnBoard = true;
                entry.Position = new Vector2(entry.ClueId * 100f, 0f);
            }), knife, rope, glove));
            Assert.True(EngineLoop.RunUntil(() => board.Populator.Populated, 120));
            board.Open.BeginSequence();
            EngineLoop.RunSeconds(3f);

            ClickPin(board, "Knife");
            ClickPin(board, "Rope");
            Assert.Equal("Correct", board.Connector.GetComponent<LineRenderer>().material.name);
            Assert.True(EngineLoop.RunUntil(() => board.Unlocked.Value.Contains(weapon), 60));
        }
    
        /// <summary>Builds the board for the suspects, applies a save with the clues and the met customers, and opens it.</summary>
        private static Board OpenBoard(int[] suspects, int[] met, System.Action<UnlockedClueData> edit, params Clue[] clues)
        {
            Database(out AssetReferenceT<ClueDatabase> database, clues);
            Board board = BuildBoard(database, Combinations(), suspects);
            EngineLoop.RunFrames(2);
            PixelCrushers.SaveSystem.ApplySavedGameData(Met(SaveWith(edit, clues), met));
            // The board is also waited on until the suspect dropdown has options, because the
            // filter tests pick options by index.
            Assert.True(EngineLoop.RunUntil(() => board.Populator.Populated && board.Suspects.options.Count > 0, 120));
            board.Open.BeginSequence();
            EngineLoop.RunSeconds(3f);
            return board;
        }

        private static void Filter(Board board, int option)
        {
            // Setting the dropdown value selects the filter. The three frames let the list rebuild
            // before the caller asserts on it.
            board.Suspects.value = option;
            EngineLoop.RunFrames(3);
        }

        [Fact]
        public void TheSuspectFilterListsThatSuspectsCluesTheCategoryFoldsAndHoverShowsTheTooltip()
        {
            // Knife belongs to customer 1, Rope to customer 2, and Coin to no customer.
            Clue knife = NewClue(1, "Knife", customer: 1), rope = NewClue(2, "Rope", customer: 2), coin = NewClue(3, "Coin");
            Board board = OpenBoard(new[] { 1, 2, 3 }, new[] { 1, 2 }, null, knife, rope, coin);
            // Suspect 3 was never met, so it gets no option. The dropdown reads All, Suspect1,
            // Suspect2, Others, at indexes 0 to 3.
            Assert.Equal(new[] { "All", "Suspect1", "Suspect2", "Others" }, board.Suspects.GetComponent<I2.Loc.LocalizeDropdown>()._Terms);

            // Index 2 is Suspect2, which leaves only Rope; index 3, Others, leaves only the
            // customer-less Coin; index 0 restores all three in their order.
            Filter(board, 2);
            Assert.Equal(new[] { "Rope" }, Titles(board.List));
            Assert.True(EngineLoop.RunUntil(() => board.Populator.Populated, 60));
            EngineLoop.RunFrames(5);
            // After the filter change and repopulation, the UI selection moves into the Rope
            // entry, checked through the selected object's parent ClueUI.
            Assert.Same(Entry(board.List, "Rope"), EventSystem.current.currentSelectedGameObject.GetComponentInParent<ClueUI>().gameObject);
            Filter(board, 3);
            Assert.Equal(new[] { "Coin" }, Titles(board.List));
            Filter(board, 0);
            Assert.Equal(new[] { "Knife", "Rope", "Coin" }, Titles(board.List));

            GameObject entry = Entry(board.List, "Rope");
            // The tooltip ClueUI is read from the private _tooltipUi field and is hidden until a
            // pointer enters the entry.
            ClueUI tooltip = Inspector.Get<ClueUI>(entry.GetComponent<ClueTooltip>(), "_tooltipUi");
            Assert.False(tooltip.gameObject.activeSelf);
            ExecuteEvents.Execute(entry, new PointerEventData(EventSystem.current), ExecuteEvents.pointerEnterHandler);
            Assert.True(tooltip.gameObject.activeSelf);
            // The description's localization term is the clue title followed by "Desc".
            Assert.Equal("RopeDesc", tooltip.transform.Find("Description").GetComponent<I2.Loc.Localize>().mTerm);
            ExecuteEvents.Execute(entry, new PointerEventData(EventSystem.current), ExecuteEvents.pointerExitHandler);
            Assert.False(tooltip.gameObject.activeSelf);

            // Each click on the category header toggles the list's visibility.
            Assert.True(Stubs.UI.UIInput.Click(board.Category.gameObject));
            Assert.False(board.List.gameObject.activeInHierarchy);
            Assert.True(Stubs.UI.UIInput.Click(board.Category.gameObject));
            Assert.True(board.List.gameObject.activeInHierarchy);
        }

        [Fact]
        public void TheGridButtonLinesUpTheBoardsCluesWhereTheyAreSavedAndResetPutsThemBackInTheList()
        {
            Clue knife = NewClue(1, "Knife"), rope = NewClue(2, "Rope");
            // With no suspects and no met customers, the saved clues start on the board at (100,
            // 30) and (200, 30).
            Board board = OpenBoard(new int[0], new int[0], data => data.UnlockedClues.ForEach(entry =>
            {
                entry.IsOnBoard = true;
                entry.Position = new Vector2(entry.ClueId * 100f, 30f);
            }), knife, rope);
            Transform first = board.DropArea.transform.GetChild(0), second = board.DropArea.transform.GetChild(1);

            Assert.True(Stubs.UI.UIInput.Click(board.GridButton));
            // The grid places the clues 150 units apart on a row at local (-425, 225) and (-275,
            // 225), and the stored grid position equals the clue's world position.
            Assert.Equal(new Vector3(-425f, 225f, 0f), first.localPosition);
            Assert.Equal(new Vector3(-275f, 225f, 0f), second.localPosition);
            Assert.True(board.Saver.TryGetGridPositionForClue(second.GetComponent<ClueUI>().Clue, out Vector2 saved));
            Assert.Equal((Vector2)second.position, saved);

            // Reset returns every board clue to the list, clears their stored grid positions and
            // hides their pins.
            Assert.True(Stubs.UI.UIInput.Click(board.ResetButton));
            EngineLoop.RunFrame();
            Assert.Equal(new[] { "Knife", "Rope" }, Titles(board.List));
            Assert.Empty(Titles(board.DropArea.transform));
            Assert.False(board.Saver.TryGetGridPositionForClue(knife, out _));
            Assert.False(first.GetComponent<ClueUI>().Pin.gameObject.activeSelf);
        }

        [Fact]
        public void UnderASuspectFilterAClueTakenOffTheBoardReturnsToTheListOnlyIfItIsThatSuspects()
        {
            Clue knife = NewClue(1, "Knife", customer: 1), rope = NewClue(2, "Rope", customer: 2), coin = NewClue(3, "Coin");
            // Only customer 2 was met, so the options are All, Suspect2 and Others, and index 1
            // means Suspect2.
            Board board = OpenBoard(new[] { 1, 2 }, new[] { 2 }, data => data.UnlockedClues.ForEach(entry =>
            {
                entry.IsOnBoard = true;
                entry.Position = new Vector2(entry.ClueId * 100f, 0f);
            }), knife, rope, coin);
            Assert.Equal(new[] { "All", "Suspect2", "Others" }, board.Suspects.GetComponent<I2.Loc.LocalizeDropdown>()._Terms);

            Filter(board, 1);
            // Reset takes all three clues off the board, but under this filter only Rope, which
            // belongs to customer 2, is shown in the list.
            Assert.True(Stubs.UI.UIInput.Click(board.ResetButton));
            EngineLoop.RunFrame();
            Assert.Equal(new[] { "Rope" }, Titles(board.List));
        }

        [Fact]
        public void OnTheGamepadTheSelectedClueIsDraggedByTheStickWhileTheDragButtonIsHeldAndDroppedOnTheBoard()
        {
            Clue knife = NewClue(1, "Knife"), rope = NewClue(2, "Rope");
            Board board = OpenBoard(new int[0], new int[0], null, knife, rope);
            Gamepad pad = InputSimulator.AddDevice<XInputController>();
            // The first selected object is the one named Button, which the stick navigates from.
            Assert.Equal("Button", EventSystem.current.currentSelectedGameObject.name);

            // Without the drag button held, the stick only moves the selection; nothing leaves the
            // list.
            InputSimulator.Press(board.Move.action, new Vector2(1f, 0f), pad);
            EngineLoop.RunSeconds(0.25f);
            InputSimulator.Release(board.Move.action, pad);
            Assert.Equal(new[] { "Knife", "Rope" }, Titles(board.List));

            // While the drag button is held, the stick carries the selected clue. The drop area
            // stays empty until the button is released, and only then does Knife land on the
            // board.
            InputSimulator.Press(board.Drag.action, pad);
            InputSimulator.Press(board.Move.action, new Vector2(1f, 0f), pad);
            EngineLoop.RunSeconds(0.25f);
            InputSimulator.Release(board.Move.action, pad);
            EngineLoop.RunFrame();
            Assert.Empty(Titles(board.DropArea.transform));
            InputSimulator.Release(board.Drag.action, pad);

            Assert.Equal(new[] { "Rope" }, Titles(board.List));
            Assert.Equal(new[] { "Knife" }, Titles(board.DropArea.transform));
            Assert.True(board.Saver.TryGetGridPositionForClue(knife, out Vector2 saved));
            // Where the clue lands depends on how far the stick moved it in 0.25 seconds, so only
            // a range is asserted for x, while y stays 0.
            Assert.InRange(saved.x, 200f, 300f);
            Assert.Equal(0f, saved.y);
        }

        [Fact]
        public void OnASlotGridTheGamepadCarriesTheDraggedObjectToEachSelectedSlotUntilItIsLetGo()
        {
            UIBase();
            var mainCanvas = Inactive("MainCanvas");
            Add<UICanvas>(mainCanvas, "_canvasType", ECanvasType.Main);
            mainCanvas.AddComponent<UIWindowStack>();
            mainCanvas.SetActive(true);
            InputActionReference move = ActionRef("Move", InputActionType.Value), letGo = ActionRef("Release");
            var grid = Inactive("Grid");
            var selector = Add<GameObjectSelector>(grid, "_interactInputAction", ActionRef("Interact"), "_moveInputAction", move,
                "_overrideInputActions", new SelectorGroupIdToInputOverrideDictionary(), "_toggleGroupInputActions", new System.Collections.Generic.List<ToggleGroupInputActions>());
            var slots = new GameObjectSelectable[2];
            for (int i = 0; i < slots.Length; i++)
            {
                // Two occupied slots form one group. Slot0 is the first selection, and the slots
                // sit at x = 0 and x = 3 with y = 1.
                slots[i] = Add<GameObjectSelectable>(Inactive("Slot" + i, grid), "_groupId", "Grid", "_gameObjectSelector", selector, "_isOccupied", true,
                    "_firstSelectedInGroup", i == 0, "_firstSelectedGroup", i == 0);
                slots[i].transform.position = new Vector3(i * 3f, 1f, 0f);
            }
            // The slots are linked right and left by hand so that horizontal moves switch between
            // them.
            Inspector.Set(slots[0], "_right", slots[1]);
            Inspector.Set(slots[1], "_left", slots[0]);
            var dragger = Add<GridBasedCursorDragger>(grid, "_selector", selector, "_camera", Add<Camera>(new GameObject("Camera")), "_showVirtualCursorOnGamepad", false);
            // The carried object starts dragging on its own, and it has a separate release action
            // for letting go.
            var carried = Add<CursorDraggable>(Inactive("Carried", grid), "CursorDragger", dragger, "_dragOnStart", true, "_mouseReleaseInputAction", letGo);
            foreach (Component part in new Component[] { slots[0], slots[1], carried })
            {
                part.gameObject.SetActive(true);
            }
            grid.SetActive(true);
            EngineLoop.RunFrame();
            Gamepad pad = InputSimulator.AddDevice<XInputController>();

            // Moving right selects Slot1, and the carried object follows to its position (3, 1,
            // 0).
            InputSimulator.Perform(move.action, Vector2.right, pad);
            EngineLoop.RunFrame();
            Assert.Equal(new Vector3(3f, 1f, 0f), carried.transform.position);

            // After letting go, moving left still changes the selection to Slot0, but the object
            // stays where it was dropped.
            InputSimulator.Perform(letGo.action, pad);
            InputSimulator.Perform(move.action, Vector2.left, pad);
            EngineLoop.RunFrame();
            Assert.Equal(slots[0], selector.ActiveSelection);
            Assert.Equal(new Vector3(3f, 1f, 0f), carried.transform.position);
        }
}
}
