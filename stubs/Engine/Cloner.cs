// The engine's Instantiate: clones a GameObject hierarchy (or a ScriptableObject) by copying serialized fields,
// with references into the original hierarchy re-pointed to the copy, as Unity's serializer does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Stubs.Engine
{
    public static class Cloner
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Clone(Object original, Transform parent, bool worldSpace, Action<Transform> place)
        {
            if (!Object.IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<Object, Object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<Object, Object>();
            GameObject cloneRoot = CreateTree(sourceGo, map);
            cloneRoot.name = sourceGo.name + "(Clone)";
            foreach (var pair in map)
            {
                if (pair.Key is Component src && !(pair.Key is Transform)) CopyFields(src, pair.Value, map);
            }
            var rootTransform = cloneRoot.transform;
            CopyTransform(sourceGo.transform, rootTransform);
            if (parent != null)
            {
                rootTransform.SetParent(parent, worldSpace);
                if (!worldSpace)
                {
                    rootTransform.localPosition = sourceGo.transform.localPosition;
                    rootTransform.localRotation = sourceGo.transform.localRotation;
                    rootTransform.localScale = sourceGo.transform.localScale;
                }
            }
            place?.Invoke(rootTransform);
            if (sourceGo.activeSelf) cloneRoot.SetActive(true);
            return original is GameObject ? cloneRoot : map[original];
        }

        private static GameObject CreateTree(GameObject source, Dictionary<Object, Object> map)
        {
            var types = new List<Type> { source.transform.GetType() };
            var clone = new GameObject(source.name, false);
            map[source] = clone;
            if (clone.transform.GetType() != source.transform.GetType()) clone.AddComponent(source.transform.GetType());
            map[source.transform] = clone.transform;
            foreach (Component c in source._components)
            {
                if (c is Transform || c._destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(clone);
                clone._components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform._children)
            {
                GameObject childClone = CreateTree(child.gameObject, map);
                CopyTransform(child, childClone.transform);
                childClone.transform.SetParent(clone.transform, false);
                CopyTransform(child, childClone.transform);
                if (child.gameObject.activeSelf) childClone.SetActive(true);
            }
            return clone;
        }

        private static void CopyTransform(Transform from, Transform to)
        {
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            TransformCopied?.Invoke(from, to);
        }

        /// <summary>Lets a Transform subtype (RectTransform) copy its own layout values.</summary>
        public static event Action<Transform, Transform> TransformCopied;

        /// <summary>True for a field Unity's serializer keeps: public or [SerializeField], not static, const or [NonSerialized].</summary>
        public static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
            if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true) || f.IsDefined(typeof(SerializeReference), true);
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
            {
                if (t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject)) continue;
                foreach (FieldInfo f in t.GetFields(Flags))
                {
                    if (!IsSerialized(f)) continue;
                    f.SetValue(to, CloneValue(f.GetValue(from), map));
                }
            }
            if (from is Behaviour fb && to is Behaviour tb) tb.enabled = fb.enabled;
            StubStateCopied?.Invoke(from, to);
        }

        /// <summary>
        /// Fills the serialized fields left null with new instances, as Unity's serializer does for a new
        /// component: [Serializable] classes, lists and arrays.
        /// </summary>
        public static void InitSerializedFields(object target, int depth = 0)
        {
            if (target == null || depth > 7) return;
            for (Type t = target.GetType(); t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
            {
                if (t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject)) continue;
                foreach (FieldInfo f in t.GetFields(Flags))
                {
                    if (!IsSerialized(f) || f.GetValue(target) != null) continue;
                    Type ft = f.FieldType;
                    object created = null;
                    if (ft.IsArray && ft.GetArrayRank() == 1) created = Array.CreateInstance(ft.GetElementType(), 0);
                    else if (ft == typeof(string)) created = "";
                    else if (ft.IsClass && !ft.IsAbstract && !typeof(Object).IsAssignableFrom(ft)
                             && (ft.IsDefined(typeof(SerializableAttribute), false) || (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)))
                             && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                    {
                        created = Activator.CreateInstance(ft, true);
                        InitSerializedFields(created, depth + 1);
                    }
                    if (created != null) f.SetValue(target, created);
                }
            }
        }

        /// <summary>Lets a stand-in copy the state it keeps in its own (non-serialized) fields.</summary>
        public static event Action<object, object> StubStateCopied;

        private static object CloneValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _:
                    return value;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum) return value;
            if (type.IsValueType)
            {
                if (type.Namespace == "UnityEngine" || type.Namespace == "System") return value;
                object boxed = value;
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (IsSerialized(f)) f.SetValue(boxed, CloneValue(f.GetValue(boxed), map));
                }
                return boxed;
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CloneValue(array.GetValue(i), map), i);
                return copy;
            }
            // A dictionary in a serialized field is copied entry by entry in this stub, unlike
            // Unity, which does not serialize dictionaries and so does not carry the original's
            // entries over to the clone.
            if (value is IDictionary dict)
            {
                var copy = (IDictionary)Activator.CreateInstance(type, true);
                foreach (DictionaryEntry e in dict) copy[CloneValue(e.Key, map)] = CloneValue(e.Value, map);
                return copy;
            }
            if (value is IList list && type.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(type, true);
                foreach (object item in list) copy.Add(CloneValue(item, map));
                return copy;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false))
            {
                // Unity's serializer also copies classes that have no parameterless constructor.
                object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
                CopyFields(value, copy, map);
                return copy;
            }
            // An instance of a class without [Serializable] is handed to the clone as the same
            // object the original holds in this stub, unlike Unity, which does not serialize such
            // a field and so never shares the original's instance with the clone.
            return value;
        }
    }
}
