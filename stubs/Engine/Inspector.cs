// Stand-in for the inspector: sets a serialized field by name, as a scene or prefab would.
using System;
using System.Reflection;

namespace Stubs.Engine
{
    public static class Inspector
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>Sets the named field (declared on the type or a base type) and returns the target.</summary>
        public static T Set<T>(T target, string field, object value)
        {
            FieldInfo info = Find(target.GetType(), field) ?? throw new MissingFieldException(target.GetType().Name, field);
            info.SetValue(target, value);
            return target;
        }

        /// <summary>Reads the named field, for a host that checks what the game keeps.</summary>
        public static TValue Get<TValue>(object target, string field)
        {
            FieldInfo info = Find(target.GetType(), field) ?? throw new MissingFieldException(target.GetType().Name, field);
            return (TValue)info.GetValue(target);
        }

        private static FieldInfo Find(Type type, string field)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo info = t.GetField(field, Flags);
                if (info != null) return info;
            }
            return null;
        }
    }
}
