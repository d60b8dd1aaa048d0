/*
 * Exercises the input layer with simulated devices. It covers tracking of the last device type
 * used, with glyphs, pad hints and cursor lock following it; enabling action maps and single
 * actions; pointer panning and tweening of the camera; world-seat selection by stick and pointer,
 * blocked by covering UI; the virtual cursor; hold-to-press buttons; and pause on pad disconnect.
 * Most tests create objects inactive, fill private fields by name through Inspector.Set, then
 * activate them, so each component has its references when its enable-time code runs. The internal
 * helpers Inactive, Action and DeviceManager hold that shared setup.
 */
using System.Collections.Generic;
using Stubs.Engine;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.DualShock;
using UnityEngine.InputSystem.XInput;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>Jobs 53-55: which device is in use, action maps, world selection, the camera, gamepad shortcuts.</summary>
    public class InputTests : EngineTest
    {
        /// <summary>
        /// The caller must call SetActive(true) after wiring; components added meanwhile do not get
        /// Unity's activation callbacks until then.
        /// </summary>
        internal static GameObject Inactive(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            return go;
        }

        /// <summary>
        /// The action is standalone, belongs to no map and starts disabled, so callers that perform
        /// it directly enable it themselves.
        /// </summary>
        internal static InputActionReference Action(string name, InputActionType type = InputActionType.Button)
        {
            return InputActionReference.Create(new InputAction(name, type));
        }

        /// <summary>
        /// One frame is run so the manager's start-up code has run before the test performs any
        /// input.
        /// </summary>
        internal static InputDeviceManager DeviceManager()
        {
            var manager = new GameObject("InputDeviceManager").AddComponent<InputDeviceManager>();
            EngineLoop.RunFrame();
            return manager;
        }

        // ---- job 53: switching between mouse/keyboard and gamepad ----

        [Fact]
        public void DeviceTypeFollowsTheLastDeviceUsedAndTheGlyphFollowsThePad()
        {
            // Only the static ActiveDeviceType and ActiveGamepadType are read, so the returned
            // instance is not kept.
            DeviceManager();
            GameObject glyphObject = Inactive("SubmitGlyph");
            Image glyph = glyphObject.AddComponent<Image>();
            var button = glyphObject.AddComponent<UIControllerButton>();
            Sprite cross = new Sprite { name = "Cross" }, a = new Sprite { name = "A" };
            // The sprites are set through the exact field names _playsationButton and _xboxButton
            // before the object is activated.
            Inspector.Set(button, "_playsationButton", cross);
            Inspector.Set(button, "_xboxButton", a);
            glyphObject.SetActive(true);
            GameObject padHint = new GameObject("PadHint");
            padHint.AddComponent<EnableOnGamepad>();
            EngineLoop.RunFrame();
            InputAction any = Action("Any").action;
            any.Enable();

            // With the keyboard active, the glyph is expected to be fully transparent (alpha 0)
            // and the pad hint inactive.
            InputSimulator.Perform(any, Keyboard.current);
            Assert.Equal(EDeviceType.Keyboard, InputDeviceManager.ActiveDeviceType);
            Assert.Equal(0f, glyph.color.a);
            Assert.False(padHint.activeSelf);

            // A DualShock pad gives type Gamepad and subtype Playstation, shows the cross sprite
            // at alpha 1, activates the hint and locks the cursor.
            InputSimulator.Perform(any, InputSimulator.AddDevice<DualShockGamepad>());
            Assert.Equal(EDeviceType.Gamepad, InputDeviceManager.ActiveDeviceType);
            Assert.Equal(EGamepadType.Playstation, InputDeviceManager.ActiveGamepadType);
            Assert.Equal((1f, cross), (glyph.color.a, glyph.sprite));
            Assert.True(padHint.activeSelf);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

            // An XInput pad only changes the sprite, to the A glyph.
            InputSimulator.Perform(any, InputSimulator.AddDevice<XInputController>());
            Assert.Equal(a, glyph.sprite);

            // Going back to the mouse hides the glyph and the hint again.
            InputSimulator.Perform(any, Mouse.current);
            Assert.Equal(EDeviceType.Mouse, InputDeviceManager.ActiveDeviceType);
            Assert.Equal(0f, glyph.color.a);
            Assert.False(padHint.activeSelf);
        }

        [Fact]
        public void InputThatDoesNotClaimTheDeviceLeavesTheTypeAlone()
        {
            DeviceManager();
            InputAction press = Action("Any").action;
            InputAction stick = Action("Move", InputActionType.PassThrough).action;
            InputAction point = Action("Point", InputActionType.Value).action;
            press.Enable();
            stick.Enable();
            point.Enable();
            Mouse mouse = Mouse.current;
            Gamepad pad = InputSimulator.AddDevice<XInputController>();
            // Input from the pad first, so the type starts as Gamepad and any wrong change below
            // would show.
            InputSimulator.Perform(press, pad);

            // The virtual mouse is moved by the gamepad, and moving a pointer is not a click.
            InputSimulator.Perform(press, InputSimulator.AddDevice<Mouse>("VirtualMouse"));
            // Neither the press from the device named VirtualMouse nor the Value action on the
            // real mouse may move the type away from Gamepad.
            InputSimulator.Perform(point, new Vector2(5f, 5f), mouse);
            Assert.Equal(EDeviceType.Gamepad, InputDeviceManager.ActiveDeviceType);

            // A stick at rest still performs a pass-through action, with zero.
            InputSimulator.Perform(press, Keyboard.current);
            // The keyboard is made active first, so a zero stick value from the pad must leave the
            // type at Keyboard.
            InputSimulator.Press(stick, Vector2.zero, pad);
            Assert.Equal(EDeviceType.Keyboard, InputDeviceManager.ActiveDeviceType);
        }

        [Fact]
        public void EnabledMapAnswersAndTheOtherMapDoesNot()
        {
            // Two maps with one action each: Dialogue holds ToggleLog, Menu holds Cancel.
            var maps = new InputActionMapToInputActionDictionary
            {
                [EInputActionMap.Dialogue] = new InputActionsToInputDictionary { [EInputAction.DialogueToggleLog] = Action("ToggleLog") },
                [EInputActionMap.Menu] = new InputActionsToInputDictionary { [EInputAction.MenuCancel] = Action("Cancel") },
            };
            // All four components go on one inactive object and are wired before activation.
            GameObject managerObject = Inactive("InputManager");
            Inspector.Set(managerObject.AddComponent<InputManager>(), "_actionMaps", maps);
            Inspector.Set(managerObject.AddComponent<EnableInputMap>(), "_actionMaps", new List<EInputActionMap> { EInputActionMap.Dialogue });
            var cancel = new CustomInputAction { ActionMap = EInputActionMap.Menu, InputActionEnum = EInputAction.MenuCancel };
            Inspector.Set(managerObject.AddComponent<EnableSpecificInput>(), "_specificInputAction", new List<CustomInputAction> { cancel });
            managerObject.AddComponent<EnableAllInputs>();
            managerObject.SetActive(true);
            var heard = new List<string>();
            var mapEvents = new List<(EInputActionMap, bool)>();
            // Collects every map enable event; only (Dialogue, true) is expected, so enabling one
            // map raises no event for the Menu map.
            InputManager.SubscribeToEnableActionMap((map, on) => mapEvents.Add((map, on)));
            InputAction toggleLog = InputManager.GetActionReference(EInputActionMap.Dialogue, EInputAction.DialogueToggleLog).action;
            InputAction cancelAction = cancel.GetActionReference().action;
            toggleLog.performed += c => heard.Add("log");
            cancelAction.performed += c => heard.Add("cancel");

            // Enabling the Dialogue map lets ToggleLog fire while Cancel, which is in the Menu
            // map, stays silent.
            managerObject.GetComponent<EnableInputMap>().EnableActionMaps(true);
            InputSimulator.Perform(toggleLog);
            InputSimulator.Perform(cancelAction);
            Assert.Equal(new[] { "log" }, heard);
            Assert.Equal(new[] { (EInputActionMap.Dialogue, true) }, mapEvents);

            // EnableAll(false) runs after the single-action enable, so it overrides it and both
            // actions stay silent.
            managerObject.GetComponent<EnableSpecificInput>().EnableInputActions(true);
            managerObject.GetComponent<EnableAllInputs>().EnableAll(false);
            InputSimulator.Perform(toggleLog);
            InputSimulator.Perform(cancelAction);
            Assert.Equal(new[] { "log" }, heard);

            // Enabling the single Cancel action again makes it fire on its own; ToggleLog stays
            // off because only Cancel was re-enabled.
            managerObject.GetComponent<EnableSpecificInput>().EnableInputActions(true);
            InputSimulator.Perform(cancelAction);
            Assert.Equal(new[] { "log", "cancel" }, heard);
        }

        // ---- job 54: the virtual mouse, edge panning and world selection ----

        [Fact]
        public void PointerPansTheCameraWithinItsLimitsAndHoldingStillFreezesIt()
        {
            DeviceManager();
            Mouse mouse = Mouse.current;
            InputAction click = Action("Click").action;
            click.Enable();
            // A mouse click first makes Mouse the active device, before any camera object exists.
            InputSimulator.Perform(click, mouse);
            // The hold action is left disabled here; it is pressed later to freeze panning.
            InputAction hold = Action("DisableCameraMovement").action;

            GameObject cameraObject = Inactive("Main Camera");
            // The camera starts at x = 0, y = 0, so the expected x and y below are offsets from
            // the start.
            cameraObject.transform.position = new Vector3(0f, 0f, -10f);
            Camera camera = cameraObject.AddComponent<Camera>();
            CameraController cameraController = cameraObject.AddComponent<CameraController>();
            var pointer = cameraObject.AddComponent<PointerCameraController>();
            GameObject cursorObject = Inactive("VirtualMouse");
            var virtualMouse = cursorObject.AddComponent<VirtualMouseControl>();
            Inspector.Set(virtualMouse, "_canvasRectTransform", new GameObject("Canvas", typeof(RectTransform)).GetComponent<RectTransform>());
            Inspector.Set(virtualMouse, "_mouseVisual", new GameObject("Visual").transform);
            Inspector.Set(virtualMouse, "_cameraController", cameraController);
            Inspector.Set(virtualMouse, "_gamepadMovement", Action("Stick", InputActionType.Value));
            Inspector.Set(pointer, "_virtualMouse", virtualMouse);
            Inspector.Set(pointer, "_camera", camera);
            Inspector.Set(pointer, "_disableMovementInput", InputActionReference.Create(hold));
            Inspector.Set(pointer, "_controllerMovementInput", Action("Stick", InputActionType.Value));
            cameraObject.SetActive(true);
            cursorObject.SetActive(true);
            EngineLoop.RunFrame();

            // The start-of-day sequence takes the camera away, then hands it back.
            cameraController.DisableCameraMove();
            // DisableCameraMove is expected to show the cursor and disable the pointer controller;
            // ToggleCameraMove(true) hides the cursor again.
            Assert.True(Cursor.visible);
            Assert.False(pointer.enabled);
            cameraController.ToggleCameraMove(true);
            Assert.False(Cursor.visible);

            // 120 frames, each moving the mouse by (20, 10) toward the upper right; the camera is
            // expected to stop at (4, 1), its limits in this setup, rather than keep moving.
            for (int i = 0; i < 120; i++)
            {
                InputSimulator.MoveMouse(mouse.position.ReadValue() + new Vector2(20f, 10f));
                EngineLoop.RunFrame();
            }
            Assert.Equal(4f, camera.transform.position.x, 2);
            Assert.Equal(1f, camera.transform.position.y, 2);

            // While hold is pressed the cursor shows, and 30 frames of moving left by 100 each
            // leave x at 4.
            InputSimulator.Press(hold, mouse);
            Assert.True(Cursor.visible);
            for (int i = 0; i < 30; i++)
            {
                InputSimulator.MoveMouse(mouse.position.ReadValue() - new Vector2(100f, 0f));
                EngineLoop.RunFrame();
            }
            Assert.Equal(4f, camera.transform.position.x, 2);

            // Two frames after the release let panning resume, then 240 frames toward the lower
            // left end at (-4, -1), the opposite limits.
            InputSimulator.Release(hold, mouse);
            EngineLoop.RunFrames(2);
            for (int i = 0; i < 240; i++)
            {
                InputSimulator.MoveMouse(mouse.position.ReadValue() - new Vector2(20f, 10f));
                EngineLoop.RunFrame();
            }
            Assert.Equal(-4f, camera.transform.position.x, 2);
            Assert.Equal(-1f, camera.transform.position.y, 2);
        }

        [Fact]
        public void EavesdropSequenceTakesTheCameraToThePointWithinItsLimits()
        {
            GameObject cameraObject = Inactive("Main Camera");
            Camera camera = cameraObject.AddComponent<Camera>();
            CameraController cameraController = cameraObject.AddComponent<CameraController>();
            Inspector.Set(cameraObject.AddComponent<StartEavesdropTweenSequence>(), "_cameraController", cameraController);
            cameraObject.SetActive(true);
            bool started = false;

            // The target (2, 9) is expected to end at (2, 1) after 3 seconds, with both
            // coordinates rounded to two decimals and the callback run: x reaches the target, y
            // stops at 1, the same upper y as in the panning test.
            cameraObject.GetComponent<StartEavesdropTweenSequence>().StartSequence(new Vector2(2f, 9f), () => started = true);
            EngineLoop.RunSeconds(3f);

            Assert.True(started);
            Assert.Equal((2f, 1f), ((float)System.Math.Round(camera.transform.position.x, 2), (float)System.Math.Round(camera.transform.position.y, 2)));
        }

        /// <summary>
        /// Builds three occupied seats in group Seats, 3 units apart on x, each linked to its
        /// neighbours through _left and _right (null at the ends). Seat 0 is flagged first in its
        /// group and first group. Selection logs "+Name" or "-Name" and interaction logs "use Name"
        /// into seen.
        /// </summary>
        private static GameObjectSelectable[] SeatRow(GameObjectSelector selector, List<string> seen)
        {
            var seats = new GameObjectSelectable[3];
            for (int i = 0; i < seats.Length; i++)
            {
                GameObject seat = Inactive("Seat" + i);
                seat.transform.position = new Vector3(i * 3f, 0f, 0f);
                seat.AddComponent<SpriteRenderer>();
                seat.AddComponent<BoxCollider2D>();
                seats[i] = seat.AddComponent<GameObjectSelectable>();
                Inspector.Set(seats[i], "_groupId", "Seats");
                Inspector.Set(seats[i], "_gameObjectSelector", selector);
                Inspector.Set(seats[i], "_isOccupied", true);
                // Each iteration declares its own name variable, so every listener logs its own
                // seat's name.
                string name = seat.name;
                // The events are created here before listeners are added to them.
                seats[i].OnSelectionChanged = new UnityEngine.Events.UnityEvent<bool>();
                seats[i].OnSelectionChanged.AddListener(on => seen.Add((on ? "+" : "-") + name));
                seats[i].OnInteract = new UnityEngine.Events.UnityEvent();
                seats[i].OnInteract.AddListener(() => seen.Add("use " + name));
            }
            Inspector.Set(seats[0], "_firstSelectedInGroup", true);
            Inspector.Set(seats[0], "_firstSelectedGroup", true);
            for (int i = 0; i < seats.Length; i++)
            {
                Inspector.Set(seats[i], "_left", i > 0 ? seats[i - 1] : null);
                Inspector.Set(seats[i], "_right", i < seats.Length - 1 ? seats[i + 1] : null);
                // Seats are activated only after all neighbour links are set, so each already has
                // both links when it is enabled.
                seats[i].gameObject.SetActive(true);
            }
            return seats;
        }

        [Fact]
        public void GamepadMovesTheSelectionAndThePointerPicksTheSeatUnderItUnlessUICoversIt()
        {
            DeviceManager();
            GameObject mainCanvas = Inactive("MainCanvas");
            Inspector.Set(mainCanvas.AddComponent<UICanvas>(), "_canvasType", ECanvasType.Main);
            mainCanvas.AddComponent<UIWindowStack>();
            mainCanvas.SetActive(true);
            // Tagged MainCamera at z = -10; its WorldToScreenPoint gives the screen position of
            // each seat for the pointer.
            GameObject cameraObject = new GameObject("Main Camera") { tag = "MainCamera" };
            cameraObject.transform.position = new Vector3(0f, 0f, -10f);
            Camera camera = cameraObject.AddComponent<Camera>();
            InputAction interact = Action("Interact").action, move = Action("Move", InputActionType.Value).action;
            GameObject selectorObject = Inactive("Selector");
            var selector = selectorObject.AddComponent<GameObjectSelector>();
            Inspector.Set(selector, "_interactInputAction", InputActionReference.Create(interact));
            Inspector.Set(selector, "_moveInputAction", InputActionReference.Create(move));
            // Empty override and toggle-group collections are set explicitly.
            Inspector.Set(selector, "_overrideInputActions", new SelectorGroupIdToInputOverrideDictionary());
            Inspector.Set(selector, "_toggleGroupInputActions", new List<ToggleGroupInputActions>());
            GameObject overlay = Inactive("Overlay");
            overlay.AddComponent<Canvas>();
            var obstruction = overlay.AddComponent<UIObstruction>();
            var mouseSelector = selectorObject.AddComponent<MouseGameObjectSelector>();
            Inspector.Set(mouseSelector, "_gameObjectSelector", selector);
            Inspector.Set(mouseSelector, "_uiObstructor", obstruction);
            var seen = new List<string>();
            GameObjectSelectable[] seats = SeatRow(selector, seen);
            overlay.SetActive(true);
            selectorObject.SetActive(true);
            EngineLoop.RunFrame();
            // After one frame seat 0 is expected to be selected, because it carries the
            // first-selected flags.
            Assert.Equal(seats[0], selector.ActiveSelection);

            Gamepad pad = InputSimulator.AddDevice<XInputController>();
            // Stick right, then interact on the pad, moves the selection to seat 1 and uses it;
            // only the last two log entries are checked.
            InputSimulator.Perform(move, Vector2.right, pad);
            InputSimulator.Perform(interact, pad);
            Assert.Equal(seats[1], selector.ActiveSelection);
            Assert.Equal(new[] { "+Seat1", "use Seat1" }, seen.GetRange(seen.Count - 2, 2));

            // A mouse interact makes Mouse the active device, so from here the pointer decides the
            // selection.
            InputSimulator.Perform(interact, Mouse.current);
            InputSimulator.MoveMouse(camera.WorldToScreenPoint(seats[2].transform.position));
            EngineLoop.RunFrame();
            Assert.Equal(seats[2], selector.ActiveSelection);

            // Pointing at (10, 10), away from the seats, clears the selection and logs "-Seat2".
            InputSimulator.MoveMouse(new Vector2(10f, 10f));
            EngineLoop.RunFrame();
            Assert.Null(selector.ActiveSelection);
            Assert.Equal("-Seat2", seen[seen.Count - 1]);

            Vector3 seat2 = camera.WorldToScreenPoint(seats[2].transform.position);
            // A 200 × 200 image on the overlay canvas is placed over seat 2; with the pointer on
            // it, the UIObstruction is expected to block the selection.
            var panel = new GameObject("Panel", typeof(RectTransform)).AddComponent<Image>();
            panel.transform.SetParent(overlay.transform, false);
            panel.rectTransform.sizeDelta = new Vector2(200f, 200f);
            panel.rectTransform.position = seat2;
            InputSimulator.MoveMouse(seat2);
            EngineLoop.RunFrames(2);
            Assert.Null(selector.ActiveSelection);

            // Hiding the panel lets seat 2 be selected again without moving the pointer.
            panel.gameObject.SetActive(false);
            EngineLoop.RunFrames(2);
            Assert.Equal(seats[2], selector.ActiveSelection);
        }

        [Fact]
        public void VirtualCursorShowsOnGamepadFollowsTheStickAndStaysOnScreen()
        {
            DeviceManager();
            InputActionReference stick = Action("Stick", InputActionType.Value);
            GameObject cursorObject = Inactive("VirtualMouse");
            var virtualMouse = cursorObject.AddComponent<VirtualMouseControl>();
            Transform visual = new GameObject("Visual").transform;
            Inspector.Set(virtualMouse, "_canvasRectTransform", new GameObject("Canvas", typeof(RectTransform)).GetComponent<RectTransform>());
            Inspector.Set(virtualMouse, "_mouseVisual", visual);
            Inspector.Set(virtualMouse, "_gamepadMovement", stick);
            cursorObject.SetActive(true);
            EngineLoop.RunFrame();
            // With no gamepad in use, the cursor object deactivates itself on its first frame.
            Assert.False(cursorObject.activeSelf);

            // Holding the stick right on a new XInput pad activates the cursor. After 0.5 s its x
            // is expected between 1400 and 1500, and after 1.5 s in total it is held at (1920,
            // 540).
            InputSimulator.Press(stick.action, new Vector2(1f, 0f), InputSimulator.AddDevice<XInputController>());
            EngineLoop.RunSeconds(0.5f);
            Assert.True(cursorObject.activeSelf);
            Assert.InRange(visual.localPosition.x, 1400f, 1500f);
            EngineLoop.RunSeconds(1f);
            Assert.Equal(new Vector3(1920f, 540f, 0f), visual.localPosition);

            InputAction click = Action("Click").action;
            click.Enable();
            // A mouse click switches back to the mouse and hides the cursor object again.
            InputSimulator.Perform(click, Mouse.current);
            Assert.False(cursorObject.activeSelf);
        }

        // ---- job 55: gamepad menu helpers ----

        private static UIButton Button(string name, List<string> presses)
        {
            // OnPressed adds the button object's name, so presses records which buttons fired and
            // in what order.
            GameObject go = Inactive(name);
            var button = go.AddComponent<UIButton>();
            button.OnPressed += pressed => presses.Add(pressed.name);
            return button;
        }

        [Fact]
        public void ButtonIsPressedByItsActionAndTheHoldButtonOnlyByAFullHold()
        {
            var presses = new List<string>();
            InputAction submit = Action("Submit").action, skip = Action("Skip").action;
            UIButton log = Button("Log", presses);
            Inspector.Set(log.gameObject.AddComponent<UIButtonInputTrigger>(), "_inputTrigger", InputActionReference.Create(submit));
            UIButton skipButton = Button("Skip", presses);
            var holdTrigger = skipButton.gameObject.AddComponent<UIHoldButtonInputTrigger>();
            Image fill = new GameObject("Fill").AddComponent<Image>();
            Inspector.Set(holdTrigger, "_inputTrigger", InputActionReference.Create(skip));
            Inspector.Set(holdTrigger, "_skipProgressIndicator", fill);
            log.gameObject.SetActive(true);
            skipButton.gameObject.SetActive(true);
            EngineLoop.RunFrame();
            Gamepad pad = InputSimulator.AddDevice<XInputController>();

            // A single Submit press on the pad fires the log button.
            InputSimulator.Perform(submit, pad);
            Assert.Equal(new[] { "Log" }, presses);

            // After a 1.5 s hold the fill is expected to be part way (0.1 to 0.9); releasing and
            // waiting 3 s presses nothing.
            InputSimulator.Press(skip, pad);
            EngineLoop.RunSeconds(1.5f);
            Assert.InRange(fill.fillAmount, 0.1f, 0.9f);
            InputSimulator.Release(skip, pad);
            EngineLoop.RunSeconds(3f);
            Assert.Equal(new[] { "Log" }, presses);

            // After an unbroken 3.1 s hold the button fires once and the fill reads 1, so a full
            // hold takes between 1.5 and 3.1 s.
            InputSimulator.Press(skip, pad);
            EngineLoop.RunSeconds(3.1f);
            Assert.Equal(new[] { "Log", "Skip" }, presses);
            Assert.Equal(1f, fill.fillAmount);

            // A button that is not interactable ignores its action.
            log.Interactable = false;
            InputSimulator.Perform(submit, pad);
            Assert.Equal(new[] { "Log", "Skip" }, presses);
        }

        [Fact]
        public void LosingTheGamepadPressesPauseUnlessPauseCannotBePressed()
        {
            var presses = new List<string>();
            UIButton pause = Button("Pause", presses);
            pause.gameObject.AddComponent<PauseOnDisconnect>();
            pause.gameObject.SetActive(true);
            EngineLoop.RunFrame();
            Gamepad pad = InputSimulator.AddDevice<DualShockGamepad>();

            // Removing the device presses nothing; after it is added back, a Disconnect presses
            // Pause once.
            InputSimulator.RemoveDevice(pad);
            Assert.Empty(presses);
            InputSystem.AddDevice(pad);
            InputSimulator.Disconnect(pad);
            Assert.Equal(new[] { "Pause" }, presses);

            // After a reconnect the button is made non-interactable, and a second disconnect adds
            // no press.
            InputSimulator.Reconnect(pad);
            pause.Interactable = false;
            InputSimulator.Disconnect(pad);
            Assert.Equal(new[] { "Pause" }, presses);
        }
    }
}
