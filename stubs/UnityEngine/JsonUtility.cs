// Stand-in for UnityEngine.JsonUtility: Unity's serializer rules (public and [SerializeField] fields of [Serializable] types, lists and arrays; no dictionaries, no properties) on Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Stubs.Engine;

namespace UnityEngine
{
    /// <summary>Lets a type prepare its fields before Unity's serializer writes them and fix them up after it read them.</summary>
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            MaxDepth = 64,
        };

        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            Type type = obj.GetType();
            if (type.IsPrimitive || type.IsEnum || obj is string || obj is IEnumerable) return "{}";
            return JsonConvert.SerializeObject(obj, type, prettyPrint ? Formatting.Indented : Formatting.None, Settings);
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        public static object FromJson(string json, Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (typeof(MonoBehaviour).IsAssignableFrom(type) || typeof(ScriptableObject).IsAssignableFrom(type))
            {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            }
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            object target = UnityContractResolver.NewInstance(type);
            Populate(json, target);
            return target;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (string.IsNullOrEmpty(json)) return;
            Populate(json, objectToOverwrite);
        }

        private static void Populate(string json, object target)
        {
            try
            {
                JsonConvert.PopulateObject(json, target, Settings);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }
    }

    /// <summary>Picks the fields Unity's serializer would write, in declaration order (base class first).</summary>
    internal sealed class UnityContractResolver : DefaultContractResolver
    {
        private static readonly HashSet<Type> EngineBases = new HashSet<Type>
        {
            typeof(object), typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(ValueType),
        };

        public UnityContractResolver()
        {
            IgnoreSerializableInterface = true;
            IgnoreSerializableAttribute = true;
        }

        internal static object NewInstance(Type type)
        {
            if (type.IsValueType) return Activator.CreateInstance(type);
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
        }

        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            JsonObjectContract contract = base.CreateObjectContract(objectType);
            if (contract.DefaultCreator == null && !objectType.IsAbstract && !objectType.IsInterface)
            {
                contract.DefaultCreator = () => NewInstance(objectType);
                contract.DefaultCreatorNonPublic = false;
            }
            if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
            {
                contract.OnSerializingCallbacks.Add((o, context) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                contract.OnDeserializedCallbacks.Add((o, context) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
            }
            return contract;
        }

        protected override JsonContract CreateContract(Type objectType)
        {
            // A serializable class that also happens to be enumerable is still written field by field.
            if (!objectType.IsArray && !IsList(objectType) && typeof(IEnumerable).IsAssignableFrom(objectType) && objectType != typeof(string)
                && objectType.IsDefined(typeof(SerializableAttribute), false) && !typeof(IDictionary).IsAssignableFrom(objectType)
                && !IsSystemType(objectType))
            {
                return CreateObjectContract(objectType);
            }
            return base.CreateContract(objectType);
        }

        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            var chain = new List<Type>();
            for (Type t = type; t != null && !EngineBases.Contains(t); t = t.BaseType) chain.Insert(0, t);
            var result = new List<JsonProperty>();
            var names = new HashSet<string>();
            foreach (Type t in chain)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // When a derived class declares a field with a base field's name, the derived
                    // one is dropped silently here; Unity reports that the name is serialized more
                    // than once.
                    if (!Cloner.IsSerialized(f) || !IsSupported(f.FieldType, true) || !names.Add(f.Name)) continue;
                    JsonProperty p = CreateProperty(f, memberSerialization);
                    p.PropertyName = f.Name;
                    p.Readable = true;
                    p.Writable = true;
                    p.Ignored = false;
                    p.ShouldSerialize = null;
                    p.ValueProvider = new DefaultingValueProvider(f);
                    if (typeof(Object).IsAssignableFrom(f.FieldType)) p.Converter = ObjectReferenceConverter.Instance;
                    else if (typeof(Object).IsAssignableFrom(ElementType(f.FieldType) ?? typeof(void))) p.ItemConverter = ObjectReferenceConverter.Instance;
                    result.Add(p);
                }
            }
            return result;
        }

        private static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        private static bool IsSystemType(Type t) { return t.Namespace != null && t.Namespace.StartsWith("System", StringComparison.Ordinal); }

        internal static Type ElementType(Type t)
        {
            if (t.IsArray && t.GetArrayRank() == 1) return t.GetElementType();
            if (IsList(t)) return t.GetGenericArguments()[0];
            return null;
        }

        /// <summary>The field types Unity serializes: primitives, strings, enums, object references, serializable structs and classes, one level of array or List.</summary>
        internal static bool IsSupported(Type t, bool allowCollection)
        {
            if (t.IsPrimitive && t != typeof(IntPtr) && t != typeof(UIntPtr)) return true;
            if (t == typeof(string) || t.IsEnum) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            Type element = ElementType(t);
            if (element != null) return allowCollection && IsSupported(element, false);
            if (t.IsArray || t.IsAbstract || t.IsInterface || t.IsGenericTypeDefinition || t.IsPointer) return false;
            if (typeof(Delegate).IsAssignableFrom(t) || typeof(IDictionary).IsAssignableFrom(t)) return false;
            if (IsSystemType(t)) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        /// <summary>Writes Unity's defaults where a field is null (empty string, empty list, an object with default values).</summary>
        private sealed class DefaultingValueProvider : IValueProvider
        {
            private readonly FieldInfo _field;

            public DefaultingValueProvider(FieldInfo field) { _field = field; }

            public void SetValue(object target, object value) { _field.SetValue(target, value); }

            public object GetValue(object target)
            {
                object value = _field.GetValue(target);
                if (value != null) return value;
                Type t = _field.FieldType;
                if (t == typeof(string)) return "";
                if (typeof(Object).IsAssignableFrom(t)) return null;
                if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
                if (IsList(t)) return Activator.CreateInstance(t);
                if (t != _field.DeclaringType && !t.IsAbstract) return NewInstance(t);
                return null;
            }
        }
    }

    /// <summary>Object references are written as {"instanceID": n}, as Unity does, and resolved among live objects when read.</summary>
    internal sealed class ObjectReferenceConverter : JsonConverter
    {
        public static readonly ObjectReferenceConverter Instance = new ObjectReferenceConverter();

        public override bool CanConvert(Type objectType) { return typeof(Object).IsAssignableFrom(objectType); }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var o = value as Object;
            writer.WriteStartObject();
            writer.WritePropertyName("instanceID");
            writer.WriteValue(Object.IsAlive(o) ? o.GetInstanceID() : 0);
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            var token = Newtonsoft.Json.Linq.JToken.Load(reader);
            int id = token.Type == Newtonsoft.Json.Linq.JTokenType.Object ? (int?)token["instanceID"] ?? 0 : 0;
            if (id == 0) return null;
            if (existingValue is Object existing && existing.GetInstanceID() == id) return existing;
            // Only live GameObjects and their components are searched, so the id of a
            // ScriptableObject or another asset reads back as null; Unity can resolve any loaded
            // object by its id.
            foreach (GameObject go in EngineLoop.AllGameObjects)
            {
                if (go.GetInstanceID() == id) return objectType.IsInstanceOfType(go) ? go : null;
                foreach (Component c in go.GetComponents<Component>())
                {
                    if (c.GetInstanceID() == id) return objectType.IsInstanceOfType(c) ? c : null;
                }
            }
            return null;
        }
    }
}
