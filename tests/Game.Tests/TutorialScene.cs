/*
 * Sets up the bar's tutorial for tests that start, step through and save it. Each object is built
 * inactive, its fields are filled through Inspector.Set, and only then is it activated, so
 * components wake with their references in place. The shared parameters hold the blackout, the
 * camera and the pop-up prefab, which is reached through an asset reference, and the sequence's
 * sections carry helper components linked back to them. The Continue and Back actions drive the
 * pop-up's arrow buttons. The read-only properties look into whichever pop-up tops the window
 * stack, so tests can check page, texts and buttons.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using PixelCrushers.CustomEnum;
using Stubs.Addressables;
using Stubs.Engine;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Game.Tests
{
    /// <summary>
    /// The bar's tutorial objects as the scene and the pop-up prefab hold them: the Tutorial canvas with its
    /// window stack and pop-up slots, the shared parameters with the saver, the camera, the blackout, a scene
    /// object and the top bar's notebook button, and one day-triggered sequence of two sections: "press the
    /// bar" (darkens everything, frees the cursor) and "open the notebook".
    /// </summary>
    internal sealed class TutorialScene
    {
        public readonly TutorialSequenceSharedParameters Shared;
        public readonly TutorialSaver Saver;
        public readonly TutorialSequence Sequence;
        public readonly CameraController Camera;
        /// <summary>
        /// Updated by the handler added to OnCameraMoveEnabled, and read by CameraFollows.
        /// </summary>
        private bool _cameraMoves;
        public readonly GameObject Blackout;
        public readonly GameObjectSelectable Bar;
        public readonly GameObject NotebookButton;
        /// <summary>
        /// Bound to the pop-up's Next and Previous arrows, so a test can press them through these
        /// actions.
        /// </summary>
        public readonly InputAction Continue = new InputAction("TutorialContinue");
        public readonly InputAction Back = new InputAction("TutorialBack");
        public readonly UIWindowStack Stack;

        public TutorialScene(int day, bool withCalendarTrigger = true)
        {
            GameObject canvas = Inactive("TutorialCanvas", typeof(RectTransform), typeof(Canvas));
            Inspector.Set(canvas.AddComponent<UICanvas>(), "_canvasType", ECanvasType.Tutorial);
            Stack = canvas.AddComponent<UIWindowStack>();
            // The single slot the pop-up is placed in, at a fixed position on the canvas.
            var slot = Child(canvas, "Slot", typeof(RectTransform)).GetComponent<RectTransform>();
            slot.localPosition = new Vector3(300, 200, 0);
            Inspector.Set(canvas.AddComponent<PopUpSlots>(), "_slots", new List<RectTransform> { slot });
            canvas.SetActive(true);

            GameObject cam = Inactive("Main Camera", typeof(Camera));
            Camera = cam.AddComponent<CameraController>();
            cam.SetActive(true);
            // Subscribed before ToggleCameraMove(true), so the handler also sees this first
            // report.
            Camera.OnCameraMoveEnabled += moves => _cameraMoves = moves;
            Camera.ToggleCameraMove(true);

            Blackout = new GameObject("Blackout");
            Blackout.SetActive(false);
            GameObject blackoutSprite = new GameObject("BlackoutSprite");
            // Both blackout objects start inactive; the darken helper is what shows them.
            blackoutSprite.SetActive(false);

            GameObject bar = Inactive("Bar");
            Bar = bar.AddComponent<GameObjectSelectable>();
            // Marked occupied for the wait-for-press helper of the first section.
            Inspector.Set(Bar, "_isOccupied", true);
            bar.SetActive(true);

            GameObject topBar = Inactive("TopBar");
            topBar.AddComponent<TopBar>();
            NotebookButton = Child(topBar, "Notebook", typeof(Button), typeof(UIElement), typeof(UIButton));
            // The name "Notebook" is how the second section finds this button.
            var bridged = new StringToGameObjectDictionary { { "Notebook", NotebookButton } };
            Inspector.Set(topBar.AddComponent<StringAccessibleObjectBridge>(), "_bridgedObjects", bridged);
            topBar.SetActive(true);

            GameObject tutorials = Inactive("Tutorials");
            Shared = tutorials.AddComponent<TutorialSequenceSharedParameters>();
            Saver = tutorials.AddComponent<TutorialSaver>();
            Inspector.Set(Shared, "_blackoutCanvas", Blackout);
            Inspector.Set(Shared, "_blackoutSprite", blackoutSprite);
            Inspector.Set(Shared, "_cameraController", Camera);
            // The pop-up comes through an asset reference, so opening a section loads a copy of
            // this prefab.
            Inspector.Set(Shared, "_tutorialPopUpAsset", AssetRegistry.NewReference<AssetReferenceGameObject>(PopUpPrefab()));

            GameObject seq = Child(tutorials, "Bar tutorial");
            Sequence = seq.AddComponent<TutorialSequence>();
            Inspector.Set(Sequence, "_representedSegment", (ETutorialSegment)3);
            Inspector.Set(Sequence, "_sequenceTitle", (LocalizedString)"Tutorial/Bar");
            Inspector.Set(Sequence, "_sharedParameters", Shared);
            if (withCalendarTrigger)
            {
                var trigger = seq.AddComponent<CalendarActivatedSequence>();
                // Starts on its day without waiting for event conversations to finish.
                Inspector.Set(trigger, "_waitUntilEventConversationsDone", false);
                // Without the trigger, nothing here starts the sequence by day.
                Inspector.Set(trigger, "_dayIndex", day);
            }
            TutorialSection press = Section(seq, "Tutorial/PressBar");
            // The first section darkens everything, frees the cursor and waits for the bar to be
            // pressed.
            Inspector.Set(Linked<TutorialDarken>(press), "_darkenMode", TutorialDarken.EDarkenMode.Complete);
            Linked<TutorialUnlockCursor>(press);
            Inspector.Set(Linked<TutorialWaitForSceneObjectPress>(press), "_selectableToAwait", Bar);
            TutorialSection notebook = Section(seq, "Tutorial/OpenNotebook");
            Inspector.Set(Linked<TutorialWaitForTopBarUIButtonPress>(notebook), "_bridgedObjectName", "Notebook");
            // Sections run in list order: press the bar, then open the notebook.
            Inspector.Set(Sequence, "_sections", new List<TutorialSection> { press, notebook });
            Inspector.Set(Shared, "_childSequences", new List<TutorialSequence> { Sequence });
            // Activated last, once the sequence, its sections and their helpers are all linked.
            tutorials.SetActive(true);
        }

        /// <summary>The pop-up on top of the Tutorial canvas, or null.</summary>
        public TutorialPopUp PopUp => Stack.TopWindow as TutorialPopUp;

        /// <summary>
        /// Each of these reads a field of the pop-up currently on top of the stack.
        /// </summary>
        public string Page => Inspector.Get<TMP_Text>(PopUp, "_pageNumber").text;
        public string Body => Inspector.Get<Localize>(PopUp, "_body").mTerm;
        public string Title => Inspector.Get<Localize>(PopUp, "_title").mTerm;
        public bool CanNext => Inspector.Get<UIButton>(PopUp, "_nextButton").Interactable;
        public bool CanBack => Inspector.Get<UIButton>(PopUp, "_previousButton").Interactable;

        /// <summary>True while the camera follows the pointer, as CameraController last reported it.</summary>
        public bool CameraFollows() => _cameraMoves;

        /// <summary>What the saver keeps of the sequence.</summary>
        public TutorialSaver.TutorialSequenceData Saved()
        {
            // The saver's record is deserialized; entry 0 is the only sequence it holds here.
            return PixelCrushers.SaveSystem.Deserialize<TutorialSaver.TutorialSequencesSave>(Saver.RecordData()).SequenceData[0];
        }

        private GameObject PopUpPrefab()
        {
            // Inactive as an asset: no copy but the opened one reacts to input.
            GameObject window = Inactive("TutorialPopUp", typeof(RectTransform));
            var popUp = window.AddComponent<TutorialPopUp>();
            Inspector.Set(popUp, "_title", Child(window, "Title").AddComponent<Localize>());
            Inspector.Set(popUp, "_body", Child(window, "Body").AddComponent<Localize>());
            Inspector.Set(popUp, "_pageNumber", Child(window, "Page").AddComponent<TextMeshProUGUI>());
            Inspector.Set(popUp, "_nextButton", Arrow(window, "Next", Continue));
            Inspector.Set(popUp, "_previousButton", Arrow(window, "Previous", Back));
            Inspector.Set(popUp, "_closeButton", Child(window, "Close", typeof(Button), typeof(UIElement)).AddComponent<UIButton>());
            return window;
        }

        private static UIButton Arrow(GameObject window, string name, InputAction input)
        {
            GameObject go = Child(window, name, typeof(Button), typeof(UIElement), typeof(UIButton));
            // Wraps the test's action in a reference, so performing the action presses this arrow.
            Inspector.Set(go.AddComponent<UIButtonInputTrigger>(), "_inputTrigger", InputActionReference.Create(input));
            return go.GetComponent<UIButton>();
        }

        private static TutorialSection Section(GameObject sequence, string text)
        {
            var section = Child(sequence, text).AddComponent<TutorialSection>();
            Inspector.Set(section, "_sectionText", (LocalizedString)text);
            // Every section points back to the sequence on its parent object.
            Inspector.Set(section, "_linkedSequence", sequence.GetComponent<TutorialSequence>());
            return section;
        }

        /// <summary>A section helper with its section linked, as the editor links it.</summary>
        private static T Linked<T>(TutorialSection section) where T : Component
        {
            // Set returns the component, so the caller can set more fields on it.
            return Inspector.Set(section.gameObject.AddComponent<T>(), "_linkedSection", section);
        }

        internal static GameObject Inactive(string name, params Type[] components)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            foreach (Type type in components) go.AddComponent(type);
            return go;
        }

        /// <summary>
        /// Unlike Inactive, the child is left active; it is inactive anyway while its parent is.
        /// </summary>
        internal static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            foreach (Type type in components) go.AddComponent(type);
            return go;
        }
    }
}
