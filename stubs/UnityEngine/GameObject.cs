// Stand-in for UnityEngine.GameObject: components, activation and the messages that follow from it.
using System;
using System.Collections.Generic;
using System.Linq;
using Stubs.Engine;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        private bool _activeSelf = true;
        private Transform _transform;
        internal string _sceneName;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            _sceneName = EngineLoop.ActiveSceneName;
            EngineLoop.Register(this);
            Type transformType = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            _transform = (Transform)Activator.CreateInstance(transformType, true);
            _transform.Attach(this);
            _components.Add(_transform);
            foreach (Type t in components)
            {
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
            }
        }

        internal GameObject(string name, bool active) : this(name) { _activeSelf = active; }

        public Transform transform { get { return _transform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any string is accepted as a tag here; Unity throws a UnityException when a tag is not
        /// defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any integer is accepted here; Unity allows only layers 0 to 31 and logs an error for
        /// other values.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf { get { return _activeSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (!_activeSelf || _destroyed) return false;
                Transform parent = _transform.parent;
                return ReferenceEquals(parent, null) || parent.gameObject.activeInHierarchy;
            }
        }

        public bool CompareTag(string tag) { return this.tag == tag; }

        internal void MarkDontDestroyOnLoad() { _sceneName = EngineLoop.DontDestroyOnLoadSceneName; }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool before = activeInHierarchy;
            _activeSelf = value;
            bool after = activeInHierarchy;
            if (before != after) EngineLoop.PropagateActivation(this, after);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (t != null && GetComponent(t) == null && !t.IsAbstract) AddComponent(t);
                }
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType.IsInstanceOfType(_transform)) return _transform;
                Transform replacement = (Transform)Activator.CreateInstance(componentType, true);
                replacement.Attach(this);
                replacement.TakeHierarchyFrom(_transform);
                _components[_components.IndexOf(_transform)] = replacement;
                _transform._destroyed = true;
                _transform = replacement;
                return replacement;
            }
            Component component = (Component)Activator.CreateInstance(componentType, true);
            Cloner.InitSerializedFields(component);
            component.Attach(this);
            _components.Add(component);
            EngineLoop.ComponentAdded(component);
            return component;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in _components)
            {
                if (!c._destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() { return _components.Where(c => !c._destroyed).OfType<T>().ToArray(); }

        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var results = new List<T>();
            CollectInChildren(this, includeInactive, results);
            return results.ToArray();
        }

        private static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> results)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            results.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform.Children) CollectInChildren(child.gameObject, includeInactive, results);
        }

        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            return GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var results = new List<T>();
            for (Transform t = _transform; !ReferenceEquals(t, null); t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy) results.AddRange(t.gameObject.GetComponents<T>());
            }
            return results.ToArray();
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (Component c in _components.ToArray())
            {
                if (c is MonoBehaviour mb && !c._destroyed) received |= Messages.Send(mb, methodName, value);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Contains("/"))
            {
                string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (GameObject root in EngineLoop.AllGameObjects.Where(g => g.activeInHierarchy && ReferenceEquals(g.transform.parent, null) && g.name == parts[0]))
                {
                    Transform found = root.transform.Find(parts[1]);
                    if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
                }
                return null;
            }
            return EngineLoop.AllGameObjects.FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
