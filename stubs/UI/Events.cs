// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent with persistent (inspector) and runtime listeners.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Object = UnityEngine.Object;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    /// <summary>
    /// Unity also declares a four-argument UnityAction and UnityEvent types for three and four
    /// arguments; this stub declares none of those.
    /// </summary>
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    /// <summary>
    /// Unity's enum also has EditorAndRuntime, with value 1, which this stub leaves out.
    /// </summary>
    public enum UnityEventCallState { Off = 0, RuntimeOnly = 2 }

    /// <summary>
    /// Unity's enum has a Void mode between EventDefined and Object, for a listener called with no
    /// argument; this stub lacks it, so Object and every later member has a value one lower than in
    /// Unity.
    /// </summary>
    public enum PersistentListenerMode { EventDefined, Object, Int, Float, String, Bool }

    /// <summary>One listener set in the inspector: a target object, a method name and, for a fixed argument, its value.</summary>
    [Serializable]
    public class PersistentCall
    {
        [SerializeField] internal Object m_Target;
        [SerializeField] internal string m_MethodName;
        [SerializeField] internal PersistentListenerMode m_Mode = PersistentListenerMode.EventDefined;
        [SerializeField] internal UnityEventCallState m_CallState = UnityEventCallState.RuntimeOnly;
        [SerializeField] internal Object m_ObjectArgument;
        [SerializeField] internal int m_IntArgument;
        [SerializeField] internal float m_FloatArgument;
        [SerializeField] internal string m_StringArgument;
        [SerializeField] internal bool m_BoolArgument;

        internal void Invoke(object[] dynamicArgs)
        {
            if (m_CallState == UnityEventCallState.Off || !Object.IsAlive(m_Target) || string.IsNullOrEmpty(m_MethodName)) return;
            object fixedArg = null;
            switch (m_Mode)
            {
                case PersistentListenerMode.Object: fixedArg = m_ObjectArgument; break;
                case PersistentListenerMode.Int: fixedArg = m_IntArgument; break;
                case PersistentListenerMode.Float: fixedArg = m_FloatArgument; break;
                case PersistentListenerMode.String: fixedArg = m_StringArgument; break;
                case PersistentListenerMode.Bool: fixedArg = m_BoolArgument; break;
            }
            object[] args;
            if (m_Mode == PersistentListenerMode.EventDefined) args = dynamicArgs;
            else args = new[] { fixedArg };
            MethodInfo method = FindMethod(m_Target.GetType(), m_MethodName, args);
            if (method == null)
            {
                Debug.LogError("UnityEvent: no method " + m_MethodName + " on " + m_Target.GetType().Name + " for these arguments");
                return;
            }
            try
            {
                method.Invoke(m_Target, args);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                // As in Unity, an exception in a listener reaches the caller of Invoke.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        private static MethodInfo FindMethod(Type type, string name, object[] args)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type t = type; t != null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(flags | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length != args.Length) continue;
                    bool ok = true;
                    for (int i = 0; i < ps.Length && ok; i++)
                    {
                        ok = args[i] == null ? !ps[i].ParameterType.IsValueType : ps[i].ParameterType.IsInstanceOfType(args[i]);
                    }
                    if (ok) return m;
                }
            }
            return null;
        }
    }

    /// <summary>The inspector listeners of an event (serialized, so Instantiate copies them and re-points their targets).</summary>
    [Serializable]
    public class PersistentCallGroup
    {
        [SerializeField] internal List<PersistentCall> m_Calls = new List<PersistentCall>();
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] private PersistentCallGroup m_PersistentCalls = new PersistentCallGroup();
        [NonSerialized] private List<Delegate> m_RuntimeCalls = new List<Delegate>();

        private List<PersistentCall> Persistent
        {
            get
            {
                if (m_PersistentCalls == null) m_PersistentCalls = new PersistentCallGroup();
                if (m_PersistentCalls.m_Calls == null) m_PersistentCalls.m_Calls = new List<PersistentCall>();
                return m_PersistentCalls.m_Calls;
            }
        }

        private List<Delegate> Runtime
        {
            get
            {
                if (m_RuntimeCalls == null) m_RuntimeCalls = new List<Delegate>();
                return m_RuntimeCalls;
            }
        }

        protected void AddCall(Delegate call)
        {
            if (call != null) Runtime.Add(call);
        }

        protected void RemoveCall(Delegate call)
        {
            if (call == null) return;
            // Unity removes every runtime listener with the same target and method.
            Runtime.RemoveAll(d => Equals(d.Target, call.Target) && d.Method == call.Method);
        }

        /// <summary>Removes the listeners added from code; inspector listeners stay.</summary>
        public void RemoveAllListeners() { Runtime.Clear(); }

        public int GetPersistentEventCount() { return Persistent.Count; }

        /// <summary>
        /// Stand-in for the inspector (UnityEditor.Events.UnityEventTools.AddPersistentListener): a listener that is
        /// serialized with the event, so it survives Instantiate with its target re-pointed into the clone. The
        /// method gets the event's own arguments.
        /// </summary>
        public void AddPersistentListener(Object target, string methodName)
        {
            Persistent.Add(new PersistentCall { m_Target = target, m_MethodName = methodName, m_Mode = PersistentListenerMode.EventDefined });
        }

        /// <summary>An inspector listener with a fixed argument (bool, int, float, string or an Object).</summary>
        public void AddPersistentListener(Object target, string methodName, object argument)
        {
            var call = new PersistentCall { m_Target = target, m_MethodName = methodName };
            switch (argument)
            {
                case bool b: call.m_Mode = PersistentListenerMode.Bool; call.m_BoolArgument = b; break;
                case int i: call.m_Mode = PersistentListenerMode.Int; call.m_IntArgument = i; break;
                case float f: call.m_Mode = PersistentListenerMode.Float; call.m_FloatArgument = f; break;
                case string s: call.m_Mode = PersistentListenerMode.String; call.m_StringArgument = s; break;
                case Object o: call.m_Mode = PersistentListenerMode.Object; call.m_ObjectArgument = o; break;
                default: throw new ArgumentException("A persistent argument is a bool, int, float, string or Object.");
            }
            Persistent.Add(call);
        }

        /// <summary>Inspector listeners first, then the ones added from code, each in the order added.</summary>
        protected void InvokeAll(object[] args, Action<Delegate> callRuntime)
        {
            foreach (PersistentCall call in Persistent.ToArray()) call.Invoke(args);
            foreach (Delegate d in Runtime.ToArray()) callRuntime(d);
        }

        public override string ToString() { return base.ToString() + " " + GetType().FullName; }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public UnityEvent() { }

        public void AddListener(UnityAction call) { AddCall(call); }
        public void RemoveListener(UnityAction call) { RemoveCall(call); }

        public void Invoke()
        {
            InvokeAll(new object[0], d => ((UnityAction)d)());
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public UnityEvent() { }

        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }

        public void Invoke(T0 arg0)
        {
            InvokeAll(new object[] { arg0 }, d => ((UnityAction<T0>)d)(arg0));
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public UnityEvent() { }

        public void AddListener(UnityAction<T0, T1> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { RemoveCall(call); }

        public void Invoke(T0 arg0, T1 arg1)
        {
            InvokeAll(new object[] { arg0, arg1 }, d => ((UnityAction<T0, T1>)d)(arg0, arg1));
        }
    }
}
