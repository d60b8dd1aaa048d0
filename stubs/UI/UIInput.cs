// The engine's pointer and navigation input for the UI (not part of Unity): what a player's click, submit or move sends.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Stubs.UI
{
    public static class UIInput
    {
        /// <summary>When set, EventSystem.RaycastAll returns these objects (topmost first) instead of asking the raycasters.</summary>
        public static List<GameObject> RaycastHits { get; set; }

        static UIInput()
        {
            Stubs.Engine.EngineLoop.OnReset += () => RaycastHits = null;
        }

        private static PointerEventData NewPointer(GameObject target, Vector2 position)
        {
            return new PointerEventData(EventSystem.current)
            {
                button = PointerEventData.InputButton.Left,
                position = position,
                pressPosition = position,
                clickCount = 1,
                clickTime = Time.unscaledTime,
                eligibleForClick = true,
                pointerId = PointerInputModule.kMouseLeftId,
            };
        }

        /// <summary>
        /// A left click on the object as the mouse module sends it: pointer enter, down (which selects a
        /// selectable), up, and click on the object or its nearest parent that handles clicks. True if a click
        /// handler got it (a non-interactable button gets it too, and does nothing).
        /// </summary>
        public static bool Click(GameObject target) { return Click(target, Vector2.zero); }

        public static bool Click(GameObject target, Vector2 position)
        {
            if (target == null || !target.activeInHierarchy) return false;
            PointerEventData data = NewPointer(target, position);
            ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerEnterHandler);
            data.pointerEnter = target;
            EventSystem es = EventSystem.current;
            if (es != null && ExecuteEvents.GetEventHandler<ISelectHandler>(target) != es.currentSelectedGameObject)
            {
                es.SetSelectedGameObject(null, data);
            }
            GameObject pressed = ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler);
            GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            if (pressed == null) pressed = clickHandler;
            data.pointerPress = pressed;
            data.rawPointerPress = target;
            ExecuteEvents.Execute(pressed, data, ExecuteEvents.pointerUpHandler);
            bool clicked = false;
            if (pressed != null && pressed == clickHandler && data.eligibleForClick)
            {
                data.pointerClick = clickHandler;
                clicked = ExecuteEvents.Execute(clickHandler, data, ExecuteEvents.pointerClickHandler);
            }
            data.eligibleForClick = false;
            data.pointerPress = null;
            data.rawPointerPress = null;
            return clicked;
        }

        /// <summary>The submit button on the selected object (or the given one).</summary>
        public static bool Submit(GameObject target = null)
        {
            EventSystem es = EventSystem.current;
            if (target == null && es != null) target = es.currentSelectedGameObject;
            return ExecuteEvents.Execute(target, new BaseEventData(es), ExecuteEvents.submitHandler);
        }

        /// <summary>The cancel button on the selected object (or the given one).</summary>
        public static bool Cancel(GameObject target = null)
        {
            EventSystem es = EventSystem.current;
            if (target == null && es != null) target = es.currentSelectedGameObject;
            return ExecuteEvents.Execute(target, new BaseEventData(es), ExecuteEvents.cancelHandler);
        }

        /// <summary>A navigation move (arrow key or stick) sent to the selected object.</summary>
        public static bool Move(MoveDirection direction)
        {
            EventSystem es = EventSystem.current;
            if (es == null || es.currentSelectedGameObject == null) return false;
            Vector2 v = direction == MoveDirection.Left ? Vector2.left : direction == MoveDirection.Right ? Vector2.right
                : direction == MoveDirection.Up ? Vector2.up : direction == MoveDirection.Down ? Vector2.down : Vector2.zero;
            var data = new AxisEventData(es) { moveDir = direction, moveVector = v };
            return ExecuteEvents.Execute(es.currentSelectedGameObject, data, ExecuteEvents.moveHandler);
        }
    }
}
