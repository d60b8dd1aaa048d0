// Stands in for the Input System's static InputSystem class (devices, device and action change events) and its frame bookkeeping.
using System;
using System.Collections.Generic;
using Stubs.Engine;

namespace UnityEngine.InputSystem
{
    /// <summary>What happened to a device, as passed to <see cref="InputSystem.onDeviceChange"/>.</summary>
    public enum InputDeviceChange
    {
        Added,
        Removed,
        Disconnected,
        Reconnected,
    }

    /// <summary>What happened to an action or map, as passed to <see cref="InputSystem.onActionChange"/>.</summary>
    public enum InputActionChange
    {
        ActionEnabled,
        ActionDisabled,
        ActionStarted,
        ActionPerformed,
        ActionCanceled,
    }

    public static class InputSystem
    {
        static InputSystem()
        {
            InputRuntime.EnsureInitialized();
        }

        /// <summary>Raised when a device is added, removed, disconnected or reconnected.</summary>
        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;

        /// <summary>
        /// Raised with the InputAction (or InputActionMap) and the change: enable/disable, and
        /// started/performed/canceled before the action's own callbacks run.
        /// </summary>
        public static event Action<object, InputActionChange> onActionChange;

        /// <summary>Creates and adds a device of the given type (raises onDeviceChange Added).</summary>
        public static TDevice AddDevice<TDevice>(string name = null) where TDevice : InputDevice
        {
            var device = (TDevice)Activator.CreateInstance(typeof(TDevice), true);
            if (!string.IsNullOrEmpty(name))
            {
                device.SetName(name);
            }
            AddDevice(device);
            return device;
        }

        /// <summary>Adds a device (raises onDeviceChange Added).</summary>
        public static void AddDevice(InputDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }
            InputRuntime.AddDevice(device, InputDeviceChange.Added);
        }

        /// <summary>Removes a device (raises onDeviceChange Removed).</summary>
        public static void RemoveDevice(InputDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }
            InputRuntime.RemoveDevice(device, false);
        }

        internal static void NotifyDeviceChange(InputDevice device, InputDeviceChange change)
        {
            Action<InputDevice, InputDeviceChange> handlers = onDeviceChange;
            if (handlers == null)
            {
                return;
            }
            foreach (Action<InputDevice, InputDeviceChange> handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(device, change);
                }
                catch (Exception e)
                {
                    EngineLoop.ReportException(e);
                }
            }
        }

        internal static void NotifyActionChange(object actionOrMap, InputActionChange change)
        {
            Action<object, InputActionChange> handlers = onActionChange;
            if (handlers == null)
            {
                return;
            }
            foreach (Action<object, InputActionChange> handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(actionOrMap, change);
                }
                catch (Exception e)
                {
                    EngineLoop.ReportException(e);
                }
            }
        }

        internal static void ClearListeners()
        {
            onDeviceChange = null;
            onActionChange = null;
        }
    }

    /// <summary>
    /// The stand-in's own state: the device list, the registry of actions (to reset them) and the frame
    /// counter that WasPressedThisFrame and friends compare against.
    /// </summary>
    internal static class InputRuntime
    {
        internal static readonly List<InputDevice> Devices = new List<InputDevice>();
        private static readonly List<WeakReference<InputAction>> Actions = new List<WeakReference<InputAction>>();
        private static int _nextDeviceId = 1;
        private static int _updateIndex;
        private static bool _inUpdate;

        static InputRuntime()
        {
            EngineLoop.BeforeUpdate += OnBeforeUpdate;
            EngineLoop.AfterUpdate += OnAfterUpdate;
            EngineLoop.OnReset += Reset;
            AddDefaultDevices();
        }

        /// <summary>Touching this runs the static constructor (event hooks and the default mouse and keyboard).</summary>
        internal static void EnsureInitialized()
        {
        }

        /// <summary>
        /// The input update that input given now belongs to: the running frame while its Update runs,
        /// otherwise (between frames, in LateUpdate) the next frame, as input events are processed
        /// at the start of a frame.
        /// </summary>
        internal static int CurrentFrame
        {
            get { return _inUpdate ? _updateIndex : _updateIndex + 1; }
        }

        private static void OnBeforeUpdate()
        {
            _updateIndex++;
            _inUpdate = true;
        }

        private static void OnAfterUpdate()
        {
            _inUpdate = false;
        }

        internal static void RegisterAction(InputAction action)
        {
            Actions.Add(new WeakReference<InputAction>(action));
        }

        internal static void AddDevice(InputDevice device, InputDeviceChange change)
        {
            if (device.added)
            {
                return;
            }
            if (device.deviceId == 0)
            {
                device.deviceId = _nextDeviceId++;
            }
            Devices.Add(device);
            device.added = true;
            device.OnAddedInternal();
            device.MakeCurrent();
            InputSystem.NotifyDeviceChange(device, change);
        }

        internal static void RemoveDevice(InputDevice device, bool disconnected)
        {
            if (!device.added)
            {
                return;
            }
            Devices.Remove(device);
            device.added = false;
            device.OnRemovedInternal();
            foreach (InputAction action in LiveActions())
            {
                action.CancelIfDrivenBy(device);
            }
            InputSystem.NotifyDeviceChange(device, InputDeviceChange.Removed);
            if (disconnected)
            {
                InputSystem.NotifyDeviceChange(device, InputDeviceChange.Disconnected);
            }
        }

        internal static void Reconnect(InputDevice device)
        {
            if (device.added)
            {
                return;
            }
            AddDevice(device, InputDeviceChange.Added);
            InputSystem.NotifyDeviceChange(device, InputDeviceChange.Reconnected);
        }

        /// <summary>A desktop always has a mouse and a keyboard; they are there without any event.</summary>
        private static void AddDefaultDevices()
        {
            foreach (InputDevice device in new InputDevice[] { new Mouse(), new Keyboard() })
            {
                device.deviceId = _nextDeviceId++;
                Devices.Add(device);
                device.added = true;
                device.OnAddedInternal();
                device.MakeCurrent();
            }
        }

        private static List<InputAction> LiveActions()
        {
            var live = new List<InputAction>();
            Actions.RemoveAll(w => !w.TryGetTarget(out _));
            foreach (WeakReference<InputAction> weak in Actions)
            {
                if (weak.TryGetTarget(out InputAction action))
                {
                    live.Add(action);
                }
            }
            return live;
        }

        private static void Reset()
        {
            InputSystem.ClearListeners();
            foreach (InputAction action in LiveActions())
            {
                action.ResetState();
            }
            foreach (InputDevice device in Devices.ToArray())
            {
                device.added = false;
            }
            Devices.Clear();
            InputDevice.ResetCurrents();
            _inUpdate = false;
            AddDefaultDevices();
        }
    }
}
