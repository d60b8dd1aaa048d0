// Stand-in for UnityEngine.Object: names, instance ids, Unity's destroyed-equals-null rule, Destroy, Instantiate, Find.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Stubs.Engine;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None }

    public class Object
    {
        private static int _nextId = 1;
        private readonly int _instanceId = _nextId++;
        private string _name = "";
        internal bool _destroyed;
        internal bool _destroyPending;

        public string name
        {
            get { return this is Component c && !ReferenceEquals(c.gameObject, null) ? c.gameObject.name : _name; }
            set
            {
                if (this is Component c && !ReferenceEquals(c.gameObject, null)) c.gameObject.name = value;
                else _name = value ?? "";
            }
        }

        public int GetInstanceID() { return _instanceId; }

        /// <summary>
        /// Reads the private _name field rather than name, so a component prints here with an empty
        /// name. Unity prints the name of the component's GameObject.
        /// </summary>
        public override string ToString() { return _name + " (" + GetType().FullName + ")"; }

        /// <summary>
        /// Unity's Equals treats two destroyed objects as equal, just as its == does. Here a
        /// destroyed object equals only itself or null.
        /// </summary>
        public override bool Equals(object other) { return ReferenceEquals(this, other) || (other == null && !IsAlive(this)); }
        public override int GetHashCode() { return _instanceId; }

        internal static bool IsAlive(Object o) { return !ReferenceEquals(o, null) && !o._destroyed; }

        public static bool operator ==(Object x, Object y)
        {
            bool xAlive = IsAlive(x), yAlive = IsAlive(y);
            if (!xAlive && !yAlive) return true;
            if (!xAlive || !yAlive) return false;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }

        public static implicit operator bool(Object exists) { return IsAlive(exists); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj) || obj._destroyPending) return;
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            obj._destroyPending = true;
            EngineLoop.QueueDestroy(obj, t);
        }

        /// <summary>Destroys at once, not at the end of the frame.</summary>
        public static void DestroyImmediate(Object obj)
        {
            if (IsAlive(obj) && !(obj is Transform)) EngineLoop.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            go.transform.root.gameObject.MarkDontDestroyOnLoad();
        }

        public static T FindObjectOfType<T>() where T : Object { return FindObjectOfType<T>(false); }

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object
        {
            return (T)EngineLoop.FindObjects(typeof(T), includeInactive).FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType<T>(false); }

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            return EngineLoop.FindObjects(typeof(T), includeInactive).Cast<T>().ToArray();
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object { return FindObjectsOfType<T>(false); }

        public static T Instantiate<T>(T original) where T : Object { return (T)Awoken(Cloner.Clone(original, null, false, null)); }

        /// <summary>A cloned ScriptableObject gets Awake and OnEnable, as a new instance does in Unity.</summary>
        private static Object Awoken(Object copy)
        {
            if (copy is ScriptableObject)
            {
                Messages.Send(copy, "Awake", null);
                Messages.Send(copy, "OnEnable", null);
            }
            return copy;
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object { return Instantiate(original, parent, false); }

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
        {
            return (T)Awoken(Cloner.Clone(original, parent, instantiateInWorldSpace, null));
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent, true, t => { t.position = position; t.rotation = rotation; });
        }
    }
}
