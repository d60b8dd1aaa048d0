using System.Collections.Generic;
using Stubs.Engine;
using Stubs.UI;
using TMPro;
using UnityEngine;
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
        private static void Use(InputDevice device)
        {
            InputAction any = Action("Any").action;
            any.Enable();
            InputSimulator.Perform(any, device);
        }

        private static GameObject Selected => EventSystem.current.currentSelectedGameObject;

        private static Button UIButton(string name, Transform parent = null)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go.AddComponent<Button>();
        }

        private static RectTransform Rect(string name, Transform parent, Vector2 size)
        {
            var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            rect.SetParent(parent, false);
            rect.sizeDelta = size;
            return rect;
        }

        [Fact]
        public void PadTakingOverSelectsTheFirstObjectShowsItsHintsAndAPopUpHandsTheSelectionBack()
        {
            DeviceManager();
            var events = new GameObject("EventSystem").AddComponent<EventSystem>();
            Button play = UIButton("Play"), quit = UIButton("Quit");
            events.firstSelectedGameObject = play.gameObject;
            events.gameObject.AddComponent<SetFirstSelectedOnControllerInput>();
            GameObject padHint = new GameObject("PadHint"), hiddenHint = new GameObject("HiddenHint");
            Inspector.Set(padHint.AddComponent<EnableOnDeviceType>(), "_neededDevices", new List<EDeviceType> { EDeviceType.Gamepad });
            Inspector.Set(hiddenHint.AddComponent<EnableOnDeviceType>(), "_neededDevices", new List<EDeviceType> { EDeviceType.Gamepad, EDeviceType.Keyboard });
            EngineLoop.RunFrame();
            Gamepad pad = InputSimulator.AddDevice<XInputController>();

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
            Use(Keyboard.current);
            Assert.False(padHint.activeSelf);
            Use(pad);
            Assert.Same(quit.gameObject, Selected);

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
            new GameObject("EventSystem").AddComponent<EventSystem>();
            Use(InputSimulator.AddDevice<XInputController>());
            GameObject gridObject = Inactive("Grid");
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
            Inspector.Set(grid, "_parentLayoutGroup", layout);
            gridObject.AddComponent<UIGridNavigation>();
            gridObject.SetActive(true);
            var cells = new Dictionary<string, GameObject>();
            void Attach(string name, int column, int row) => grid.AttachToPosition((cells[name] = UIButton(name).gameObject).transform, new Vector2Int(column, row));

            // Top row A _ C, bottom row D E _.
            Attach("A", 0, 0);
            Attach("C", 2, 0);
            Assert.Same(cells["A"], Selected);
            UIInput.Move(MoveDirection.Right);
            Assert.Same(cells["C"], Selected);
            Attach("D", 0, 1);
            Attach("E", 1, 1);
            UIInput.Move(MoveDirection.Down);
            Assert.Same(cells["E"], Selected);
            UIInput.Move(MoveDirection.Left);
            UIInput.Move(MoveDirection.Left);
            Assert.Same(cells["D"], Selected);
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
            new GameObject("EventSystem").AddComponent<EventSystem>();
            Transform list = new GameObject("ClueList", typeof(RectTransform)).transform, bar = new GameObject("Tabs", typeof(RectTransform)).transform;
            var rows = new List<Button>();
            foreach (string name in new[] { "A", "C", "D", "B" }) rows.Add(UIButton(name, Rect("Row" + name, list, Vector2.zero)));
            var tabs = new List<Button> { UIButton("Tab0", bar), UIButton("Tab1", bar) };
            rows[1].transform.parent.gameObject.SetActive(false);
            var vertical = list.gameObject.AddComponent<OrderedListInput>();
            Inspector.Set(vertical, "_listParent", list);
            var horizontal = bar.gameObject.AddComponent<OrderedHorizontalListInput>();
            Inspector.Set(horizontal, "_listParent", bar);

            // A clue put back at the end of the sorted list is sorted in; the hidden row C is left out of the links.
            vertical.OrderChildren((row, previous) => string.CompareOrdinal(row.name, previous.name) > 0);
            Assert.Equal(new[] { "RowA", "RowB", "RowC", "RowD" }, new[] { list.GetChild(0).name, list.GetChild(1).name, list.GetChild(2).name, list.GetChild(3).name });
            vertical.UpdateNavigation();
            horizontal.UpdateNavigation();

            rows[0].Select();
            UIInput.Move(MoveDirection.Up);
            Assert.Same(rows[0].gameObject, Selected);
            var seen = new List<string>();
            for (int i = 0; i < 3; i++)
            {
                UIInput.Move(MoveDirection.Down);
                seen.Add(Selected.name);
            }
            Assert.Equal(new[] { "B", "D", "D" }, seen);
            tabs[0].Select();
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
            new GameObject("EventSystem").AddComponent<EventSystem>();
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
                row.anchoredPosition = new Vector2(0f, -50f - 100f * i);
                rows.Add(UIButton("Button", row));
            }
            view.AddComponent<GamepadScrollRectInput>();
            view.SetActive(true);
            Gamepad pad = InputSimulator.AddDevice<XInputController>();
            Use(pad);

            // Row 5 spans 500-600 below the top; the 300-high view must scroll past 300 to show it.
            rows[5].Select();
            EngineLoop.RunSeconds(1f);
            Assert.InRange(content.anchoredPosition.y, 300f, 500f);
            rows[0].Select();
            EngineLoop.RunSeconds(1f);
            Assert.Equal(1f, scroll.verticalNormalizedPosition, 2);

            Use(Mouse.current);
            rows[9].Select();
            EngineLoop.RunSeconds(1f);
            Assert.Equal(1f, scroll.verticalNormalizedPosition, 2);
            Use(pad);
            EngineLoop.RunSeconds(2f);
            Assert.Equal(0f, scroll.verticalNormalizedPosition, 2);
        }
    }
}
