// Stands in for the Input System's InputAction (phases, started/performed/canceled callbacks, values).
using System;
using Stubs.Engine;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value,
        Button,
        PassThrough,
    }

    /// <summary>
    /// This enum has no Disabled member, which Unity's InputActionPhase lists first, so Waiting is
    /// the default here and no phase marks an action as disabled.
    /// </summary>
    public enum InputActionPhase
    {
        Waiting,
        Started,
        Performed,
        Canceled,
    }

    /// <summary>
    /// An action: while enabled, input given to it (see <see cref="InputSimulator"/>) raises started,
    /// performed and canceled with the value, first telling <see cref="InputSystem.onActionChange"/>.
    /// A disabled action ignores input.
    /// </summary>
    [Serializable]
    public sealed class InputAction : IDisposable
    {
        /// <summary>What a started/performed/canceled callback receives.</summary>
        public struct CallbackContext
        {
            private readonly InputAction _action;
            private readonly InputActionPhase _phase;
            private readonly InputControl _control;
            private readonly object _value;
            private readonly double _time;

            internal CallbackContext(InputAction action, InputActionPhase phase, InputControl control, object value, double time)
            {
                _action = action;
                _phase = phase;
                _control = control;
                _value = value;
                _time = time;
            }

            /// <summary>
            /// Only phase and ReadValue are exposed on this context, whereas Unity's
            /// CallbackContext also offers action, control, time and more.
            /// </summary>
            public InputActionPhase phase
            {
                get { return _phase; }
            }

            public TValue ReadValue<TValue>() where TValue : struct
            {
                return InputAction.ConvertValue<TValue>(_value, _action);
            }

            public override string ToString()
            {
                return "{ action=" + _action + " phase=" + _phase + " time=" + _time + " control=" + _control + " value=" + _value + " }";
            }
        }

        internal const float ButtonPressPoint = 0.5f;

        [SerializeField] private string m_Name;
        [SerializeField] private InputActionType m_Type;
        [SerializeField] private string m_ExpectedControlType;
        [SerializeField] private string m_Id;

        [NonSerialized] internal InputActionMap _actionMap;
        [NonSerialized] private bool _enabled;
        [NonSerialized] private InputActionPhase _phase = InputActionPhase.Waiting;
        [NonSerialized] private object _value;
        [NonSerialized] private InputControl _activeControl;

        private Action<CallbackContext> _started;
        private Action<CallbackContext> _performed;
        private Action<CallbackContext> _canceled;

        public InputAction() : this(null)
        {
        }

        /// <summary>
        /// binding, interactions and processors are ignored in this stub, so no binding is ever
        /// added, whereas Unity's constructor adds the given binding string to the action.
        /// </summary>
        public InputAction(string name = null, InputActionType type = default, string binding = null, string interactions = null, string processors = null, string expectedControlType = null)
        {
            m_Name = name ?? "";
            m_Type = type;
            m_ExpectedControlType = expectedControlType;
            m_Id = Guid.NewGuid().ToString();
            InputRuntime.RegisterAction(this);
        }

        public string name
        {
            get { return m_Name; }
        }

        public InputActionType type
        {
            get { return m_Type; }
        }

        public Guid id
        {
            get { return new Guid(m_Id); }
        }

        public InputActionMap actionMap
        {
            get { return _actionMap; }
        }

        public bool enabled
        {
            get { return _enabled; }
        }

        /// <summary>The control driving the action while it is in progress; null otherwise.</summary>
        public InputControl activeControl
        {
            get { return _activeControl; }
        }

        public event Action<CallbackContext> started
        {
            add { _started += value; }
            remove { _started -= value; }
        }

        public event Action<CallbackContext> performed
        {
            add { _performed += value; }
            remove { _performed -= value; }
        }

        public event Action<CallbackContext> canceled
        {
            add { _canceled += value; }
            remove { _canceled -= value; }
        }

        public void Enable()
        {
            if (_enabled)
            {
                return;
            }
            EnableInternal();
            InputSystem.NotifyActionChange(this, InputActionChange.ActionEnabled);
        }

        /// <summary>Stops listening; an action in progress is canceled first (canceled is raised).</summary>
        public void Disable()
        {
            if (!_enabled)
            {
                return;
            }
            DisableInternal();
            InputSystem.NotifyActionChange(this, InputActionChange.ActionDisabled);
        }

        internal void EnableInternal()
        {
            if (_enabled)
            {
                return;
            }
            _enabled = true;
            _phase = InputActionPhase.Waiting;
        }

        internal void DisableInternal()
        {
            if (!_enabled)
            {
                return;
            }
            if (IsInProgress())
            {
                Cancel(_activeControl, null);
            }
            _enabled = false;
            _phase = InputActionPhase.Waiting;
            _value = null;
            _activeControl = null;
        }

        /// <summary>The action's current value (default when it is not in progress).</summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            return ConvertValue<TValue>(_enabled ? _value : null, this);
        }

        public object ReadValueAsObject()
        {
            return _enabled ? _value : null;
        }

        public bool IsInProgress()
        {
            return _enabled && (_phase == InputActionPhase.Started || _phase == InputActionPhase.Performed);
        }

        public void Dispose()
        {
            DisableInternal();
            _started = null;
            _performed = null;
            _canceled = null;
        }

        public override string ToString()
        {
            if (_actionMap != null && !string.IsNullOrEmpty(_actionMap.name))
            {
                return _actionMap.name + "/" + m_Name;
            }
            return m_Name;
        }

        // ---- the device side (driven through InputSimulator) ----

        /// <summary>
        /// The control now gives this value: an unactuated action starts and performs, an actuated
        /// Value action performs again with the new value, a zero value cancels; a PassThrough
        /// action performs on every value. Nothing happens while the action is disabled.
        /// </summary>
        internal void GiveValue(object value, InputControl control)
        {
            if (!_enabled)
            {
                return;
            }
            TouchDevice(control);
            float threshold = m_Type == InputActionType.Button ? ButtonPressPoint : float.Epsilon;
            bool actuated = value != null && Magnitude(value) >= threshold;
            bool wasInProgress = IsInProgress();

            if (m_Type == InputActionType.PassThrough)
            {
                _value = value;
                _activeControl = control;
                Fire(InputActionPhase.Performed, InputActionPhase.Performed, control, value);
                return;
            }

            if (actuated)
            {
                _value = value;
                _activeControl = control;
                if (!wasInProgress)
                {
                    Fire(InputActionPhase.Started, InputActionPhase.Started, control, value);
                    if (!_enabled || !ReferenceEquals(_activeControl, control))
                    {
                        return;
                    }
                }
                else if (m_Type == InputActionType.Button)
                {
                    // A button already held does not perform again.
                    return;
                }
                InputActionPhase after = m_Type == InputActionType.Value ? InputActionPhase.Started : InputActionPhase.Performed;
                Fire(InputActionPhase.Performed, after, control, value);
                return;
            }

            if (wasInProgress)
            {
                Cancel(control, value);
            }
        }

        /// <summary>Cancels an action in progress that the removed device was driving.</summary>
        internal void CancelIfDrivenBy(InputDevice device)
        {
            if (IsInProgress() && _activeControl != null && ReferenceEquals(_activeControl.device, device))
            {
                Cancel(_activeControl, null);
            }
        }

        private void Cancel(InputControl control, object releasedValue)
        {
            _value = null;
            Fire(InputActionPhase.Canceled, InputActionPhase.Waiting, control, releasedValue);
            if (_phase == InputActionPhase.Waiting)
            {
                _activeControl = null;
            }
        }

        /// <summary>Clears everything (engine reset): disabled, no value, no listeners.</summary>
        internal void ResetState()
        {
            _enabled = false;
            _phase = InputActionPhase.Waiting;
            _value = null;
            _activeControl = null;
            _started = null;
            _performed = null;
            _canceled = null;
        }

        private static void TouchDevice(InputControl control)
        {
            InputDevice device = control?.device;
            if (device == null)
            {
                return;
            }
            if (!device.added)
            {
                InputSystem.AddDevice(device);
            }
            device.lastUpdateTime = Time.realtimeSinceStartup;
            device.MakeCurrent();
        }

        /// <summary>
        /// Sets the phase and raises the global change first, then the action's listeners, then the
        /// map's actionTriggered, as the Input System does. A listener's exception is logged.
        /// </summary>
        private void Fire(InputActionPhase phase, InputActionPhase phaseAfter, InputControl control, object value)
        {
            _phase = phase;
            var context = new CallbackContext(this, phase, control, value, Time.realtimeSinceStartup);
            InputActionChange change = phase == InputActionPhase.Started ? InputActionChange.ActionStarted
                : phase == InputActionPhase.Performed ? InputActionChange.ActionPerformed
                : InputActionChange.ActionCanceled;
            InputSystem.NotifyActionChange(this, change);

            Action<CallbackContext> listeners = phase == InputActionPhase.Started ? _started
                : phase == InputActionPhase.Performed ? _performed
                : _canceled;
            Invoke(listeners, context);
            if (_actionMap != null)
            {
                _actionMap.RaiseActionTriggered(context);
            }
            if (_phase == phase)
            {
                _phase = phaseAfter;
            }
        }

        internal static void Invoke(Action<CallbackContext> listeners, CallbackContext context)
        {
            if (listeners == null)
            {
                return;
            }
            foreach (Action<CallbackContext> listener in listeners.GetInvocationList())
            {
                try
                {
                    listener(context);
                }
                catch (Exception e)
                {
                    EngineLoop.ReportException(e);
                }
            }
        }

        internal static float Magnitude(object value)
        {
            switch (value)
            {
                case null:
                    return 0f;
                case float f:
                    return Math.Abs(f);
                case double d:
                    return (float)Math.Abs(d);
                case int i:
                    return Math.Abs(i);
                case bool b:
                    return b ? 1f : 0f;
                case Vector2 v2:
                    return (float)Math.Sqrt(v2.x * v2.x + v2.y * v2.y);
                case Vector3 v3:
                    return (float)Math.Sqrt(v3.x * v3.x + v3.y * v3.y + v3.z * v3.z);
                case string s:
                    return string.IsNullOrEmpty(s) ? 0f : 1f;
                case IConvertible c:
                    return (float)Math.Abs(c.ToDouble(null));
                default:
                    return value.Equals(Activator.CreateInstance(value.GetType())) ? 0f : 1f;
            }
        }

        internal static TValue ConvertValue<TValue>(object value, InputAction action) where TValue : struct
        {
            if (value == null)
            {
                return default;
            }
            if (value is TValue typed)
            {
                return typed;
            }
            if (value is IConvertible && (typeof(TValue).IsPrimitive))
            {
                return (TValue)Convert.ChangeType(value, typeof(TValue));
            }
            throw new InvalidOperationException("Cannot read value of type '" + typeof(TValue).Name + "' from action '" + action
                + "' (value has type '" + value.GetType().Name + "')");
        }
    }
}
