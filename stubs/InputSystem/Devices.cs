// Stands in for the Input System's controls and devices (InputControl, InputDevice, Pointer, Mouse, Keyboard, Gamepad, Touchscreen, DualShock, XInput).
using System;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>A control on a device (or the device itself); it knows its device.</summary>
    public abstract class InputControl
    {
        private string _name = "";
        private string _displayName;
        internal InputDevice _device;
        internal InputControl _parent;

        /// <summary>The name shown to the user; the name unless one was given.</summary>
        public string displayName
        {
            get { return string.IsNullOrEmpty(_displayName) ? _name : _displayName; }
            protected set { _displayName = value; }
        }

        public InputDevice device
        {
            get { return _device; }
        }

        public string path
        {
            get
            {
                if (_parent == null)
                {
                    return "/" + _name;
                }
                return _parent.path + "/" + _name;
            }
        }

        public abstract object ReadValueAsObject();

        internal void SetName(string newName)
        {
            _name = newName ?? "";
        }

        internal void Attach(InputDevice owner, string controlName)
        {
            _device = owner;
            _parent = owner;
            _name = controlName;
        }

        public override string ToString()
        {
            return GetType().Name + ":" + path;
        }
    }

    /// <summary>A control with a value of type TValue.</summary>
    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        internal TValue _value;

        public TValue value
        {
            get { return ReadValue(); }
        }

        public virtual TValue ReadValue()
        {
            return _value;
        }

        public override object ReadValueAsObject()
        {
            return ReadValue();
        }

        /// <summary>The device side: the control now reads this value.</summary>
        internal virtual void WriteValue(TValue newValue)
        {
            _value = newValue;
        }
    }

    /// <summary>A device: added to the system, made current when used.</summary>
    public class InputDevice : InputControl
    {
        public InputDevice()
        {
            _device = this;
            SetName(GetType().Name);
        }

        public int deviceId { get; internal set; }

        public bool added { get; internal set; }

        /// <summary>The time (Time.realtimeSinceStartup) of the last input this device gave.</summary>
        public double lastUpdateTime { get; internal set; }

        public override object ReadValueAsObject()
        {
            return null;
        }

        /// <summary>Makes this the device its type's <c>current</c> returns.</summary>
        public virtual void MakeCurrent()
        {
        }

        protected virtual void OnAdded()
        {
        }

        protected virtual void OnRemoved()
        {
        }

        internal void OnAddedInternal()
        {
            OnAdded();
        }

        internal void OnRemovedInternal()
        {
            OnRemoved();
        }

        internal static void ResetCurrents()
        {
            Pointer.current = null;
            Mouse.current = null;
            Keyboard.current = null;
            Gamepad.ResetStatics();
        }
    }

    /// <summary>A device with a screen position (mouse, pen, touch).</summary>
    public class Pointer : InputDevice
    {
        private static Pointer _current;

        public Pointer()
        {
            position = new Vector2Control();
            position.Attach(this, "position");
            delta = new DeltaControl();
            delta.Attach(this, "delta");
        }

        public static Pointer current
        {
            get
            {
                InputRuntime.EnsureInitialized();
                return _current;
            }
            internal set { _current = value; }
        }

        /// <summary>The pointer's screen position in pixels.</summary>
        public Vector2Control position { get; protected set; }

        /// <summary>The movement in pixels during this frame (zero in a frame without movement).</summary>
        public DeltaControl delta { get; protected set; }

        public override void MakeCurrent()
        {
            base.MakeCurrent();
            current = this;
        }

        protected override void OnRemoved()
        {
            base.OnRemoved();
            if (_current == this)
            {
                _current = null;
            }
        }
    }

    public class Mouse : Pointer
    {
        private static Mouse _current;

        public static new Mouse current
        {
            get
            {
                InputRuntime.EnsureInitialized();
                return _current;
            }
            internal set { _current = value; }
        }

        /// <summary>Moves the cursor to a screen position (no delta is produced).</summary>
        public void WarpCursorPosition(Vector2 position)
        {
            this.position.WriteValue(position);
        }

        public override void MakeCurrent()
        {
            base.MakeCurrent();
            current = this;
        }

        protected override void OnRemoved()
        {
            base.OnRemoved();
            if (_current == this)
            {
                _current = null;
            }
        }
    }

    /// <summary>Named by the game only in a type check; nothing makes one current.</summary>
    public class Touchscreen : Pointer
    {
    }

    public class Keyboard : InputDevice
    {
        private static Keyboard _current;

        public static Keyboard current
        {
            get
            {
                InputRuntime.EnsureInitialized();
                return _current;
            }
            internal set { _current = value; }
        }

        public override void MakeCurrent()
        {
            base.MakeCurrent();
            current = this;
        }

        protected override void OnRemoved()
        {
            base.OnRemoved();
            if (_current == this)
            {
                _current = null;
            }
        }
    }

    public class Gamepad : InputDevice
    {
        private static Gamepad _current;

        /// <summary>The gamepad last added or used; null when none is connected.</summary>
        public static Gamepad current
        {
            get
            {
                InputRuntime.EnsureInitialized();
                return _current;
            }
            private set { _current = value; }
        }

        public override void MakeCurrent()
        {
            base.MakeCurrent();
            current = this;
        }

        protected override void OnRemoved()
        {
            base.OnRemoved();
            if (_current == this)
            {
                _current = null;
            }
        }

        internal static void ResetStatics()
        {
            _current = null;
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    /// <summary>A two-axis control (pointer position, stick).</summary>
    public class Vector2Control : InputControl<Vector2>
    {
    }

    /// <summary>A movement control: reads the movement given during the current frame, zero after it.</summary>
    public class DeltaControl : Vector2Control
    {
        private int _frame = -1;

        public override Vector2 ReadValue()
        {
            return _frame == InputRuntime.CurrentFrame ? _value : Vector2.zero;
        }

        /// <summary>Movements given within one frame add up.</summary>
        internal override void WriteValue(Vector2 newValue)
        {
            int frame = InputRuntime.CurrentFrame;
            _value = _frame == frame ? new Vector2(_value.x + newValue.x, _value.y + newValue.y) : newValue;
            _frame = frame;
        }
    }
}

namespace UnityEngine.InputSystem.DualShock
{
    /// <summary>A PlayStation controller.</summary>
    public class DualShockGamepad : Gamepad
    {
    }
}

namespace UnityEngine.InputSystem.XInput
{
    /// <summary>An Xbox controller.</summary>
    public class XInputController : Gamepad
    {
    }
}
