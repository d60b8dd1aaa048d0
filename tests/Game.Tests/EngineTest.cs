using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Stubs.Engine;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Base of every test: a fresh engine (no objects, time at zero), the game's static state as at
    /// the start of a play session, and a temporary persistentDataPath.
    /// </summary>
    public abstract class EngineTest : IDisposable
    {
        protected readonly string DataPath;

        protected EngineTest()
        {
            EngineLoop.Reset();
            GameStatics.Restore();
            EngineLoop.EchoLog = false;
            EngineLoop.ThrowOnException = true;
            DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataPath);
            Application.persistentDataPath = DataPath;
            Application.dataPath = DataPath;
        }

        public virtual void Dispose()
        {
            EngineLoop.Reset();
            try { Directory.Delete(DataPath, true); } catch (IOException) { }
        }

        /// <summary>
        /// Each test is a new play session: the game's static fields go back to the values they had
        /// before the first test ran, and static collections that started empty are emptied.
        /// </summary>
        private static class GameStatics
        {
            private static readonly List<(FieldInfo field, object value, int count)> Initial = Snapshot();

            private static List<(FieldInfo, object, int)> Snapshot()
            {
                return typeof(GameInit).Assembly.GetTypes()
                    .Where(t => !t.ContainsGenericParameters && !t.IsDefined(typeof(CompilerGeneratedAttribute), false) && !t.Name.Contains('<'))
                    .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    .Where(f => !f.IsLiteral && !f.Name.Contains('<'))
                    .Select(f =>
                    {
                        object value = f.GetValue(null);
                        return (f, value, value is ICollection collection ? collection.Count : -1);
                    })
                    .ToList();
            }

            public static void Restore()
            {
                foreach ((FieldInfo field, object value, int count) in Initial)
                {
                    object current = field.GetValue(null);
                    if (count == 0 && current is IList list) list.Clear();
                    else if (count == 0 && current is IDictionary dictionary) dictionary.Clear();
                    else if (count == 0 && current != null && current.GetType().GetMethod("Clear", Type.EmptyTypes) is MethodInfo clear) clear.Invoke(current, null);
                    else if (!field.IsInitOnly && count < 0) field.SetValue(null, value);
                }
            }
        }
    }
}
