// Stand-in only (no Input System counterpart): the device side - how tests and the start press keys, move sticks and plug devices in and out.
using System;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Gives input the way hardware would. Input reaches an action only while it is enabled. The
    /// control (or device) named as the source becomes the action's <c>activeControl</c> and the
    /// callback's <c>context.control</c>, so <c>control.device</c> tells keyboard, mouse or gamepad
    /// apart; without one, <see cref="Keyboard.current"/> is the source. A source device not yet
    /// added is added first (onDeviceChange Added), and the device used becomes its type's current.
    /// Input given between frames counts for the next frame's Update (WasPressedThisFrame etc.).
    /// </summary>
    public static class InputSimulator
    {
        /// <summary>A press and release (a key tap, a click): started, performed, then canceled; the value is 1.</summary>
        public static void Perform(InputAction action, InputControl source = null)
        {
            Perform(action, 1f, source);
        }

        /// <summary>
        /// A tap with a value (a stick flicked, a scroll step): started and performed with the value,
        /// then canceled with the value's default. For a PassThrough action: performed twice (value,
        /// then default).
        /// </summary>
        public static void Perform<TValue>(InputAction action, TValue value, InputControl source = null) where TValue : struct
        {
            Press(action, value, source);
            Release(action, source);
        }

        /// <summary>Presses and holds (value 1): started and performed now, canceled on <see cref="Release"/>.</summary>
        public static void Press(InputAction action, InputControl source = null)
        {
            Press(action, 1f, source);
        }

        /// <summary>
        /// Holds a value (a stick pushed, a trigger held): an idle action raises started and
        /// performed; a Value action already held performs again with the new value; a default
        /// (zero) value releases it. The action's ReadValue returns the value while it is held.
        /// </summary>
        public static void Press<TValue>(InputAction action, TValue value, InputControl source = null) where TValue : struct
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            action.GiveValue(value, ResolveSource(action, source));
        }

        /// <summary>Releases what is held: canceled with the default value (a PassThrough action performs with it).</summary>
        public static void Release(InputAction action, InputControl source = null)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            if (action.type == InputActionType.PassThrough || action.IsInProgress())
            {
                object released = ReleasedValue(action);
                action.GiveValue(released, ResolveSource(action, source));
            }
        }

        /// <summary>Creates and adds a device (onDeviceChange Added); the same as InputSystem.AddDevice.</summary>
        public static TDevice AddDevice<TDevice>(string name = null) where TDevice : InputDevice
        {
            return InputSystem.AddDevice<TDevice>(name);
        }

        /// <summary>Removes a device (onDeviceChange Removed); the same as InputSystem.RemoveDevice.</summary>
        public static void RemoveDevice(InputDevice device)
        {
            InputSystem.RemoveDevice(device);
        }

        /// <summary>Unplugs a device: actions it drives are canceled, then onDeviceChange Removed and Disconnected.</summary>
        public static void Disconnect(InputDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }
            InputRuntime.RemoveDevice(device, true);
        }

        /// <summary>Plugs a disconnected device back in: onDeviceChange Added, then Reconnected.</summary>
        public static void Reconnect(InputDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }
            InputRuntime.Reconnect(device);
        }

        /// <summary>Moves the mouse (Mouse.current unless given) to a screen position; the move is this frame's delta.</summary>
        public static void MoveMouse(Vector2 position, Mouse mouse = null)
        {
            mouse = mouse ?? Mouse.current;
            if (mouse == null)
            {
                throw new InvalidOperationException("No mouse is connected");
            }
            Vector2 old = mouse.position.ReadValue();
            mouse.position.WriteValue(position);
            mouse.delta.WriteValue(new Vector2(position.x - old.x, position.y - old.y));
            mouse.lastUpdateTime = Time.realtimeSinceStartup;
            mouse.MakeCurrent();
        }

        private static InputControl ResolveSource(InputAction action, InputControl source)
        {
            if (source != null)
            {
                return source;
            }
            if (action.IsInProgress() && action.activeControl != null)
            {
                return action.activeControl;
            }
            return (InputControl)Keyboard.current ?? InputSystem.AddDevice<Keyboard>();
        }

        private static object ReleasedValue(InputAction action)
        {
            object current = action.ReadValueAsObject();
            if (current == null)
            {
                return 0f;
            }
            return Activator.CreateInstance(current.GetType());
        }
    }
}
