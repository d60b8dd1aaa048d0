// The engine's message dispatch: finds Awake, Start, Update, ... by name at any access level, as Unity does.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;
using UnityEngine;

namespace Stubs.Engine
{
    public static class Messages
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly ConcurrentDictionary<(Type, string), MethodInfo> Cache = new ConcurrentDictionary<(Type, string), MethodInfo>();

        public static MethodInfo Find(Type type, string name)
        {
            return Cache.GetOrAdd((type, name), key =>
            {
                for (Type t = key.Item1; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(Flags))
                    {
                        if (m.Name == key.Item2 && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1) return m;
                    }
                }
                return null;
            });
        }

        /// <summary>Calls the message if the target has it. A coroutine message is started on a MonoBehaviour.</summary>
        public static bool Send(object target, string name, object argument)
        {
            MethodInfo method = Find(target.GetType(), name);
            if (method == null) return false;
            object[] args = method.GetParameters().Length == 1 ? new[] { argument } : null;
            if (args != null && argument == null && method.GetParameters()[0].ParameterType.IsValueType)
            {
                args[0] = Activator.CreateInstance(method.GetParameters()[0].ParameterType);
            }
            object result;
            try
            {
                result = method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                EngineLoop.ReportException(e.InnerException ?? e);
                return true;
            }
            if (result is IEnumerator routine && target is MonoBehaviour mb && mb.gameObject.activeInHierarchy)
            {
                Coroutines.Start(mb, routine);
            }
            return true;
        }
    }
}
