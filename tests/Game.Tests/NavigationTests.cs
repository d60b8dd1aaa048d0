/*
 * Tests gamepad navigation components by building each scene inside the test and driving it with
 * InputSimulator, UIInput and EngineLoop. Use switches the current device by performing an "Any"
 * action on it. Selected reads what the EventSystem has selected. Action, Inactive and
 * DeviceManager come in through the static import of InputTests. Most tests build objects
 * inactive, set private fields through Inspector.Set, and then activate them so the components
 * wake with their references in place. Assertions check selection, visibility, scroll position,
 * toggle state and screen placement after frames or seconds have run.
 */
using System.Collections.Generic;
using I2.Loc;
using Stubs.Addressables;
using Stubs.Engine;
using Stubs.UI;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.XInput;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.InputTests;

namespace Game.Tests
{
    /// <summary>Job 55: gamepad navigation - what is selected when the pad takes over, grids, lists, scrolling, shortcuts, tooltip mode.</summary>
    public class NavigationTests : EngineTest
    {
        /// <summary>
        /// Performing an action from a device is how these tests switch devices: after Use(pad) the
        /// gamepad-only hint turns on, and after Use(Keyboard.current) it turns off.
        /// </summary>
        private static void Use(InputDevice device)
        {
            InputAction any = Action("Any").action;
            any.Enable();
            InputSimulator.Perform(any, device);
        }

        /// <summary>
        /// Selected is null when nothing is selected, as happens after the mouse takes over.
        /// </summary>
        private static GameObject Selected => EventSystem.current.currentSelectedGameObject;

        private static Button NewButton(string name, Transform parent = null)
        {
            var go = new GameObject(name, typeof(RectTransform));
            // A null parent leaves the button at the scene root.
            go.transform.SetParent(parent, false);
            return go.AddComponent<Button>();
        }

        private static RectTransform Rect(string name, Transform parent, Vector2 size)
        {
            // The GameObject is created with a RectTransform, which replaces its Transform, so the
            // cast holds.
            var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            rect.SetParent(parent, false);
            rect.sizeDelta = size;
            return rect;
        }

        /// <summary>
        /// Each test creates its own EventSystem, and EventSystem.current refers to it once it is
        /// enabled.
        /// </summary>
        private static EventSystem Events() => new GameObject("EventSystem").AddComponent<EventSystem>();

        private static void MainWindowStack()
        {
            GameObject mainCanvas = Inactive("MainCanvas");
            // The canvas type is set while the object is inactive, so the UICanvas wakes as the
            // Main canvas with its window stack.
            Inspector.Set(mainCanvas.AddComponent<UICanvas>(), "_canvasType", ECanvasType.Main);
            mainCanvas.AddComponent<UIWindowStack>();
            mainCanvas.SetActive(true);
        }

        [Fact]
        public void PadTakingOverSelectsTheFirstObjectShowsItsHintsAndAPopUpHandsTheSelectionBack()
        {
            DeviceManager();
            var events = Events();
            Button play = NewButton("Play"), quit = NewButton("Quit");
            events.firstSelectedGameObject = play.gameObject;
            // SetFirstSelectedOnControllerInput lives on the EventSystem and falls back to
            // firstSelectedGameObject, Play here.
            events.gameObject.AddComponent<SetFirstSelectedOnControllerInput>();
            GameObject padHint = new GameObject("PadHint"), hiddenHint = new GameObject("HiddenHint");
            Inspector.Set(padHint.AddComponent<EnableOnDeviceType>(), "_neededDevices", new List<EDeviceType> { EDeviceType.Gamepad });
            // hiddenHint needs either a gamepad or a keyboard, while padHint needs only a gamepad.
            Inspector.Set(hiddenHint.AddComponent<EnableOnDeviceType>(), "_neededDevices", new List<EDeviceType> { EDeviceType.Gamepad, EDeviceType.Keyboard });
            // A frame runs before the pad exists, so both hints have started while no gamepad is
            // present.
            EngineLoop.RunFrame();
            Gamepad pad = InputSimulator.AddDevice<XInputController>();

            // With the mouse current, nothing is selected and neither hint shows.
            Use(Mouse.current);
            Assert.Null(Selected);
            Assert.False(padHint.activeSelf || hiddenHint.activeSelf);
            hiddenHint.GetComponent<EnableOnDeviceType>().ShouldShow(false);
            Use(pad);
            Assert.Same(play.gameObject, Selected);
            Assert.True(padHint.activeSelf);
            Assert.False(hiddenHint.activeSelf);

            // What the player had selected is kept when the pad comes back.
            events.SetSelectedGameObject(quit.gameObject);
            // The keyboard takes over: padHint goes off, and the selection of Quit is left as it
            // was.
            Use(Keyboard.current);
            Assert.False(padHint.activeSelf);
            Use(pad);
            Assert.Same(quit.gameObject, Selected);

            // The pop-up is activated only after SelectOnStart is added. After one frame it holds
            // the selection; once it is destroyed, the selection returns to Quit.
            GameObject popUp = Inactive("PopUp");
            popUp.AddComponent<Button>();
            popUp.AddComponent<SelectOnStart>();
            popUp.SetActive(true);
            EngineLoop.RunFrame();
            Assert.Same(popUp, Selected);
            Object.Destroy(popUp);
            EngineLoop.RunFrame();
            Assert.Same(quit.gameObject, Selected);
        }

        [Fact]
        public void GamepadMovesThroughTheGridAcrossGapsAndLateEntriesRelinkIt()
        {
            DeviceManager();
            Events();
            Use(InputSimulator.AddDevice<XInputController>());
            GameObject gridObject = Inactive("Grid");
            // The layout holds 2 rows of 3 zero-size GridEntry cells. Buttons are attached into
            // these positions as (column, row).
            var layout = new GameObject("Rows", typeof(RectTransform)).AddComponent<VerticalLayoutGroup>();
            layout.transform.SetParent(gridObject.transform, false);
            for (int row = 0; row < 2; row++)
            {
                Transform rowObject = Rect("Row" + row, layout.transform, Vector2.zero);
                for (int column = 0; column < 3; column++) Rect("Cell", rowObject, Vector2.zero).gameObject.AddComponent<GridEntry>();
            }
            var grid = gridObject.AddComponent<UIGrid>();
            Inspector.Set(grid, "_rowCount", 2);
            Inspector.Set(grid, "_columnCount", 3);
            // Size and layout are set before activation, and UIGridNavigation is added while the
            // grid object is still inactive.
            Inspector.Set(grid, "_parentLayoutGroup", layout);
            gridObject.AddComponent<UIGridNavigation>();
            gridObject.SetActive(true);
            var cells = new Dictionary<string, GameObject>();
            // Attach records the button under its name and places it at (column, row) through
            // AttachToPosition.
            void Attach(string name, int column, int row) => grid.AttachToPosition((cells[name] = NewButton(name).gameObject).transform, new Vector2Int(column, row));

            // Top row A _ C, bottom row D E _.
            Attach("A", 0, 0);
            Attach("C", 2, 0);
            Assert.Same(cells["A"], Selected);
            // Moving right from A skips the empty (1,0) and lands on C.
            UIInput.Move(MoveDirection.Right);
            Assert.Same(cells["C"], Selected);
            Attach("D", 0, 1);
            Attach("E", 1, 1);
            // Moving down from C at (2,0) finds (2,1) empty and goes to E at (1,1).
            UIInput.Move(MoveDirection.Down);
            Assert.Same(cells["E"], Selected);
            // The first Left reaches D. The second finds nothing further left and does not wrap,
            // so D stays selected.
            UIInput.Move(MoveDirection.Left);
            UIInput.Move(MoveDirection.Left);
            Assert.Same(cells["D"], Selected);
            // Up from D reaches A, directly above it.
            UIInput.Move(MoveDirection.Up);
            Assert.Same(cells["A"], Selected);
            // E's arrival relinked A: right now reaches the nearer E.
            UIInput.Move(MoveDirection.Right);
            Assert.Same(cells["E"], Selected);

            // The notebook page opening again on the pad selects the first cell.
            gridObject.SetActive(false);
            gridObject.SetActive(true);
            Assert.Same(cells["A"], Selected);
        }

        [Fact]
        public void OrderedListsLinkTheShownRowsInSiblingOrderWithoutWrapping()
        {
            Events();
            Transform list = new GameObject("ClueList", typeof(RectTransform)).transform, bar = new GameObject("Tabs", typeof(RectTransform)).transform;
            var rows = new List<Button>();
            foreach (string name in new[] { "A", "C", "D", "B" }) rows.Add(NewButton(name, Rect("Row" + name, list, Vector2.zero)));
            var tabs = new List<Button> { NewButton("Tab0", bar), NewButton("Tab1", bar) };
            rows[1].transform.parent.gameObject.SetActive(false);
            // Rows are siblings in the order A, C, D, B, and row C's parent is hidden.
            var vertical = list.gameObject.AddComponent<OrderedListInput>();
            Inspector.Set(vertical, "_listParent", list);
            var horizontal = bar.gameObject.AddComponent<OrderedHorizontalListInput>();
            Inspector.Set(horizontal, "_listParent", bar);

            // A clue put back at the end of the sorted list is sorted in; the hidden row C is left out of the links.
            vertical.OrderChildren((row, previous) => string.CompareOrdinal(row.name, previous.name) > 0);
            // After ordering, the rows are sorted by ordinal name comparison, the hidden RowC
            // included.
            Assert.Equal(new[] { "RowA", "RowB", "RowC", "RowD" }, new[] { list.GetChild(0).name, list.GetChild(1).name, list.GetChild(2).name, list.GetChild(3).name });
            // Links are rebuilt after sorting, for both the vertical list and the horizontal tabs.
            vertical.UpdateNavigation();
            horizontal.UpdateNavigation();

            rows[0].Select();
            // Up from the first row does not wrap, so A stays selected.
            UIInput.Move(MoveDirection.Up);
            Assert.Same(rows[0].gameObject, Selected);
            var seen = new List<string>();
            for (int i = 0; i < 3; i++)
            {
                UIInput.Move(MoveDirection.Down);
                seen.Add(Selected.name);
            }
            // Down goes A to B, then skips hidden C to D, and stays on D at the end of the list.
            Assert.Equal(new[] { "B", "D", "D" }, seen);
            tabs[0].Select();
            // Left from the first tab stays put. Two Rights reach Tab1 and stop there without
            // wrapping.
            UIInput.Move(MoveDirection.Left);
            Assert.Same(tabs[0].gameObject, Selected);
            UIInput.Move(MoveDirection.Right);
            UIInput.Move(MoveDirection.Right);
            Assert.Same(tabs[1].gameObject, Selected);
        }

        [Fact]
        public void ScrollRectBringsThePadSelectionIntoViewButNotTheMouseSelection()
        {
            DeviceManager();
            Events();
            GameObject view = Inactive("Scroll View");
            ((RectTransform)view.AddComponent<RectTransform>()).sizeDelta = new Vector2(100f, 300f);
            var scroll = view.AddComponent<ScrollRect>();
            RectTransform content = Rect("Content", view.transform, new Vector2(100f, 1000f));
            content.anchorMin = content.anchorMax = content.pivot = new Vector2(0.5f, 1f);
            scroll.content = content;
            var rows = new List<Button>();
            for (int i = 0; i < 10; i++)
            {
                RectTransform row = Rect("Row" + i, content, new Vector2(100f, 100f));
                row.anchorMin = row.anchorMax = new Vector2(0.5f, 1f);
                // Each row is 100 high and centred at -50 - 100i. For example, row 5 is centred at
                // -550 and spans 500 to 600 below the top.
                row.anchoredPosition = new Vector2(0f, -50f - 100f * i);
                rows.Add(NewButton("Button", row));
            }
            view.AddComponent<GamepadScrollRectInput>();
            view.SetActive(true);
            Gamepad pad = InputSimulator.AddDevice<XInputController>();
            Use(pad);

            // Row 5 spans 500-600 below the top; the 300-high view must scroll past 300 to show it.
            rows[5].Select();
            // One second gives the scroll time to move. The content then sits between 300 and 500,
            // which puts row 5 inside the 300-high view.
            EngineLoop.RunSeconds(1f);
            Assert.InRange(content.anchoredPosition.y, 300f, 500f);
            rows[0].Select();
            // Selecting row 0 brings the view back to the top: a normalized position of 1.
            EngineLoop.RunSeconds(1f);
            Assert.Equal(1f, scroll.verticalNormalizedPosition, 2);

            // Once the mouse is current, selecting row 9 does not scroll; the view stays at the
            // top.
            Use(Mouse.current);
            rows[9].Select();
            EngineLoop.RunSeconds(1f);
            Assert.Equal(1f, scroll.verticalNormalizedPosition, 2);
            // When the pad takes over again, the view scrolls to row 9, which is still selected,
            // and reaches the bottom (0) within two seconds.
            Use(pad);
            EngineLoop.RunSeconds(2f);
            Assert.Equal(0f, scroll.verticalNormalizedPosition, 2);
        }

        /// <summary>
        /// Each toggle is built inactive. Its input takes the shortcut action and an optional
        /// toggle input to override, then the object is activated.
        /// </summary>
        private static Toggle ShortcutToggle(string name, InputAction shortcut, UIToggleInputToggle overridden = null)
        {
            GameObject go = Inactive(name);
            Toggle toggle = go.AddComponent<Toggle>();
            go.AddComponent<UIElement>();
            go.AddComponent<UIToggle>();
            var input = go.AddComponent<UIToggleInputToggle>();
            Inspector.Set(input, "_inputTrigger", InputActionReference.Create(shortcut));
            Inspector.Set(input, "_override", overridden);
            go.SetActive(true);
            return toggle;
        }

        [Fact]
        public void ShortcutFlipsTheTopToggleOnlyAndOpensTheDropdownWhileTheRestWaits()
        {
            DeviceManager();
            Events();
            MainWindowStack();
            InputAction flip = Action("Flip").action, open = Action("Open").action, move = Action("Move").action;

            // The pop-up's toggle takes the shortcut from the page's while it is shown, even when the page's wakes again.
            Toggle page = ShortcutToggle("PageToggle", flip);
            Toggle popUp = ShortcutToggle("PopUpToggle", flip, page.GetComponent<UIToggleInputToggle>());
            // The first flip changes only the pop-up's toggle; the page's stays off.
            InputSimulator.Perform(flip);
            Assert.Equal((false, true), (page.isOn, popUp.isOn));
            // Waking the page's toggle again does not take the shortcut back: the next flip turns
            // the pop-up's toggle off.
            page.gameObject.SetActive(false);
            page.gameObject.SetActive(true);
            InputSimulator.Perform(flip);
            Assert.Equal((false, false), (page.isOn, popUp.isOn));
            // Once the pop-up's object is inactive, the shortcut reaches the page's toggle.
            popUp.gameObject.SetActive(false);
            InputSimulator.Perform(flip);
            Assert.True(page.isOn);

            GameObject cursor = Inactive("VirtualMouse");
            var virtualMouse = cursor.AddComponent<VirtualMouseControl>();
            // The virtual mouse gets a 1920 by 1080 canvas rect, a visual and a stick action. Its
            // event system is tied to it and to a SelectableInputOverrider.
            Inspector.Set(virtualMouse, "_canvasRectTransform", Rect("Canvas", null, new Vector2(1920f, 1080f)));
            Inspector.Set(virtualMouse, "_mouseVisual", new GameObject("Visual").transform);
            Inspector.Set(virtualMouse, "_gamepadMovement", Action("Stick", InputActionType.Value));
            GameObject eventSystemObject = Inactive("VirtualMouseEventSystem");
            var virtualEvents = eventSystemObject.AddComponent<VirtualMouseEventSystem>();
            Inspector.Set(virtualEvents, "_virtualMouse", virtualMouse);
            Inspector.Set(virtualEvents, "_selectableInputOverrider", eventSystemObject.AddComponent<SelectableInputOverrider>());
            GameObject language = Inactive("Language");
            var list = language.AddComponent<TMP_DropdownExtended>();
            list.OnDropdownOpened = new UnityEvent();
            list.OnDropdownClosed = new UnityEvent();
            list.AddOptions(new List<string> { "English", "Deutsch" });
            language.AddComponent<UIElement>();
            language.AddComponent<UIDropdown>();
            var trigger = language.AddComponent<DropdownInputTrigger>();
            Inspector.Set(trigger, "_inputTrigger", InputActionReference.Create(open));
            // Opening the dropdown is to disable the Move action, listed in _actionsToDisable.
            Inspector.Set(trigger, "_actionsToDisable", new List<InputActionReference> { InputActionReference.Create(move) });
            Inspector.Set(trigger, "_vmEventSystem", virtualEvents);
            // All three objects are activated together after wiring, and Move is enabled so the
            // trigger has something to disable.
            foreach (GameObject go in new[] { cursor, eventSystemObject, language }) go.SetActive(true);
            move.Enable();
            EngineLoop.RunFrame();
            Use(InputSimulator.AddDevice<XInputController>());
            // With the pad current, the virtual cursor is shown and its event system is enabled.
            Assert.True(cursor.activeSelf && virtualEvents.enabled);

            // Opening the dropdown expands the list, disables Move, hides the cursor and disables
            // the virtual event system.
            InputSimulator.Perform(open);
            Assert.True(list.IsExpanded);
            Assert.False(move.enabled || cursor.activeSelf || virtualEvents.enabled);
            // A frame runs before the list entries are used. Child 1 of the list is then
            // submitted, which sets the value to 1 and gives every input back at once.
            EngineLoop.RunFrame();
            EventSystem.current.SetSelectedGameObject(language.transform.Find("Dropdown List").GetChild(1).gameObject);
            UIInput.Submit();
            Assert.Equal(1, list.value);
            Assert.True(move.enabled && cursor.activeSelf && virtualEvents.enabled);

            // Backing out without choosing gives the inputs back once the list has closed.
            EngineLoop.RunSeconds(1f);
            InputSimulator.Perform(open);
            // Cancelling keeps Move disabled until the close finishes, which the second below
            // allows for.
            UIInput.Cancel(language);
            Assert.False(move.enabled);
            EngineLoop.RunSeconds(1f);
            Assert.False(list.IsExpanded);
            Assert.True(move.enabled && cursor.activeSelf && virtualEvents.enabled);
        }

        [Fact]
        public void TooltipModeShowsEachTooltipInTurnAboveTheBlackoutAndPutsThemBack()
        {
            var tooltipObject = new GameObject("Tooltip", typeof(RectTransform));
            tooltipObject.SetActive(false);
            tooltipObject.AddComponent<CanvasGroup>().alpha = 0f;
            var tooltip = tooltipObject.AddComponent<BasicTooltip>();
            var title = new GameObject("Title").AddComponent<Localize>();
            Inspector.Set(tooltip, "_title", title);
            Inspector.Set(tooltip, "_message", new GameObject("Message").AddComponent<Localize>());
            Inspector.Set(tooltip, "_canvasScaler", new GameObject("Scaler").AddComponent<CanvasScaler>());
            Inspector.Set(tooltip, "_canvasGroup", tooltipObject.GetComponent<UICanvasGroup>());
            Inspector.Set(tooltip, "_rectTransform", tooltipObject.transform);
            GameObject blackout = Inactive("Blackout");
            InputAction start = Action("Start").action, exit = Action("Exit").action, previous = Action("Prev").action, next = Action("Next").action;
            GameObject modeObject = Inactive("TooltipMode");
            var mode = modeObject.AddComponent<TooltipMode>();
            Inspector.Set(mode, "_startTooltipModeInput", InputActionReference.Create(start));
            Inspector.Set(mode, "_exitTooltipModeInput", InputActionReference.Create(exit));
            Inspector.Set(mode, "_prevTooltipModeInput", InputActionReference.Create(previous));
            Inspector.Set(mode, "_nextTooltipModeInput", InputActionReference.Create(next));
            Inspector.Set(mode, "_blackoutCanvas", blackout);
            // The mode's four actions (start, exit, previous, next) are set before it wakes.
            modeObject.SetActive(true);

            // With no tooltip elements in the scene yet, starting the mode does not turn on the
            // blackout.
            InputSimulator.Perform(start);
            Assert.False(blackout.activeSelf);

            var elements = new List<Button>();
            foreach (string term in new[] { "Tips/Mix", "Tips/Serve", "Tips/Notebook" })
            {
                Button element = NewButton(term);
                element.gameObject.AddComponent<UIElement>();
                var show = element.gameObject.AddComponent<UIElementShowTooltip>();
                // Each element's title is the term itself, so the tooltip's title term names the
                // element being shown.
                Inspector.Set(show, "_title", (LocalizedString)term);
                Inspector.Set(show, "_tooltip", tooltip);
                elements.Add(element);
            }
            EngineLoop.RunFrame();
            // Shown joins the name of the element that has a Canvas with the tooltip's title term.
            // When no element has one, the name part is empty.
            string Shown() => elements.Find(e => e.GetComponent<Canvas>() != null)?.name + " " + title.mTerm;

            InputSimulator.Perform(start);
            EngineLoop.RunSeconds(3f);
            Assert.True(blackout.activeSelf);
            // Starting again, with elements present, shows the first element's tooltip and raises
            // the tooltip's alpha to 1.
            Assert.Equal("Tips/Mix Tips/Mix", Shown());
            Assert.Equal(1f, tooltipObject.GetComponent<CanvasGroup>().alpha);
            Canvas front = elements[0].GetComponent<Canvas>();
            // The shown element gets its own Canvas with override sorting, order 10, on the
            // MiniGameOverlay layer, which puts it above the blackout.
            Assert.Equal((true, 10, "MiniGameOverlay"), (front.overrideSorting, front.sortingOrder, front.sortingLayerName));

            // Previous from the first element wraps to the last, Notebook.
            InputSimulator.Perform(previous);
            EngineLoop.RunFrame();
            Assert.Equal("Tips/Notebook Tips/Notebook", Shown());
            // Next twice goes from Notebook to Mix and then to Serve.
            InputSimulator.Perform(next);
            InputSimulator.Perform(next);
            EngineLoop.RunFrame();
            Assert.Equal("Tips/Serve Tips/Serve", Shown());

            // Exiting turns the blackout off, removes the element's Canvas and fades the tooltip
            // to 0. The title keeps the last term.
            InputSimulator.Perform(exit);
            EngineLoop.RunSeconds(3f);
            Assert.False(blackout.activeSelf);
            Assert.Equal(" Tips/Serve", Shown());
            Assert.Equal(0f, tooltipObject.GetComponent<CanvasGroup>().alpha);
            // Next outside the mode does not start it; start does, and the blackout comes back.
            InputSimulator.Perform(next);
            InputSimulator.Perform(start);
            Assert.True(blackout.activeSelf);
        }

        [Fact]
        public void ShortcutUsesTheSelectableOnceUntilReleasedAndTheGridPlacesOnTheNextFreeSlot()
        {
            MainWindowStack();
            var overrider = new GameObject("Overrider").AddComponent<SelectableInputOverrider>();
            InputAction use = Action("Use").action;
            GameObject door = Inactive("Door");
            var doorSelectable = door.AddComponent<GameObjectSelectable>();
            // The door starts occupied, and each interaction adds one to used.
            Inspector.Set(doorSelectable, "_isOccupied", true);
            int used = 0;
            doorSelectable.OnInteract = new UnityEvent();
            doorSelectable.OnInteract.AddListener(() => used++);
            var trigger = door.AddComponent<SelectableInputTrigger>();
            Inspector.Set(trigger, "_inputTrigger", InputActionReference.Create(use));
            Inspector.Set(trigger, "_selectableInputOverrider", overrider);
            door.SetActive(true);
            EngineLoop.RunFrame();

            // Two performs count only once: the shortcut stays used until EnableInputIfNoStack is
            // called for the door.
            InputSimulator.Perform(use);
            InputSimulator.Perform(use);
            Assert.Equal(1, used);
            overrider.EnableInputIfNoStack(door);
            InputSimulator.Perform(use);
            Assert.Equal(2, used);
            overrider.EnableInputIfNoStack(door);
            // After EnableInputIfNoStack, a door that is not interactable is not used, and the
            // count stays at 2.
            doorSelectable.SetInteractable(false);
            InputSimulator.Perform(use);
            Assert.Equal(2, used);

            // A 3 x 2 board: (0,0) and (2,1) are taken, so asking for (2,1) wraps to (0,0) and lands on (1,0).
            var slots = new GameObjectSelectable[3, 2];
            // Slots are built from the top-right corner back, so each _right and _up neighbour
            // exists before it is linked.
            for (int y = 1; y >= 0; y--)
            {
                for (int x = 2; x >= 0; x--)
                {
                    GameObject go = Inactive("Slot" + x + y);
                    slots[x, y] = go.AddComponent<GameObjectSelectable>();
                    // Only (0,0) and (2,1) are occupied.
                    Inspector.Set(slots[x, y], "_isOccupied", (x, y) == (0, 0) || (x, y) == (2, 1));
                    Inspector.Set(slots[x, y], "_right", x < 2 ? slots[x + 1, y] : null);
                    Inspector.Set(slots[x, y], "_up", y < 1 ? slots[x, y + 1] : null);
                    go.SetActive(true);
                }
            }
            GameObject board = Inactive("Board");
            var grid = board.AddComponent<GameObjectSelectableGrid>();
            // The grid spans positions (0,0) to (2,1) and starts its search from slots[0,0].
            Inspector.Set(grid, "_maxGridPosition", new Vector2Int(2, 1));
            Inspector.Set(grid, "_bottomLeftEntry", slots[0, 0]);
            board.SetActive(true);
            EngineLoop.RunFrame();
            var position = new Vector2Int(2, 1);
            // The position is passed by ref and updated to the slot found, (1,0).
            Assert.Same(slots[1, 0], grid.GetSelectableForPosition(ref position));
            Assert.Equal(new Vector2Int(1, 0), position);
        }

        [Fact]
        public void OffScreenCustomersGetEdgeIndicatorsKeptApartAndPressingOneTurnsTheCamera()
        {
            BarScene bar = BarScene.Build(3);
            bar.Seater.gameObject.AddComponent<ParallaxLayer>();
            // Customers 0 and 1 sit to the right, close together at x = 20 and 21; customer 2 sits
            // to the left at x = -20.
            var seatPositions = new[] { new Vector3(20f, 0f, 0f), new Vector3(21f, 1f, 0f), new Vector3(-20f, 0f, 0f) };
            for (int i = 0; i < 3; i++)
            {
                bar.Seats[i].transform.position = seatPositions[i];
                bar.AddCustomer(i + 1, "Customer" + i, (ESeat)i, BarScene.NewDialogue("Customer" + i));
            }
            GameObject prefab = Inactive("Indicator");
            prefab.AddComponent<RectTransform>();
            var indicator = prefab.AddComponent<Indicator>();
            Inspector.Set(indicator, "_group", prefab.AddComponent<CanvasGroup>());
            Inspector.Set(indicator, "_customerProfileImage", new GameObject("Profile").AddComponent<Image>());
            var button = new GameObject("Button").AddComponent<UIButton>();
            button.transform.SetParent(prefab.transform);
            Inspector.Set(indicator, "_centerCameraButton", button);
            GameObject indicators = Inactive("Indicators");
            var positions = indicators.AddComponent<IndicatorPosition>();
            Inspector.Set(positions, "_seater", bar.Seater);
            Inspector.Set(positions, "_cameraController", bar.Camera);
            Inspector.Set(positions, "_indicatorPrefab", AssetRegistry.NewReference<AssetReferenceGameObject>(prefab));
            indicators.SetActive(true);
            bar.Start();
            // After the bar starts, three frames pass so the indicators can be created and placed.
            EngineLoop.RunFrames(3);

            // One indicator is created for each of the three customers.
            Assert.Equal(3, indicators.transform.childCount);
            var shown = new List<(float alpha, float anchor, float scale, float y)>();
            foreach (Transform child in indicators.transform)
            {
                var rect = (RectTransform)child;
                shown.Add((child.GetComponent<CanvasGroup>().alpha, rect.anchorMin.x, child.localScale.x, child.position.y));
            }
            // The first indicator is anchored to the right edge and flipped to scale -1; the third
            // is anchored left at scale 1. Both are fully visible.
            Assert.Equal((1f, 1f, -1f), (shown[0].alpha, shown[0].anchor, shown[0].scale));
            Assert.Equal((1f, 0f, 1f), (shown[2].alpha, shown[2].anchor, shown[2].scale));
            Camera camera = Camera.main;
            // The second indicator sits above the first by the screen height of 3.1 world units,
            // which keeps the two right-hand indicators apart.
            float apart = camera.WorldToScreenPoint(new Vector3(0f, 3.1f, 0f)).y - camera.WorldToScreenPoint(Vector3.zero).y;
            Assert.Equal(apart, shown[1].y - shown[0].y, 2);

            // Clicking the first indicator's button moves the camera target toward the right-hand
            // customer, to a positive x.
            UIInput.Click(indicators.transform.GetChild(0).Find("Button").gameObject);
            Assert.True(bar.Camera.CameraTarget.x > 0f);
        }
    }
}
