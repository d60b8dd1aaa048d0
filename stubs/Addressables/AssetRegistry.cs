// Stand-in for the Addressables catalog (the engine's asset database): the start and the tests register assets and scenes by key.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Object = UnityEngine.Object;

namespace Stubs.Addressables
{
    /// <summary>
    /// The assets and scenes Addressables can load, by key: an AssetReference's RuntimeKey (its GUID),
    /// an address string, or any other key object. Cleared by EngineLoop.Reset.
    /// </summary>
    public static class AssetRegistry
    {
        internal sealed class SceneEntry
        {
            internal string Name;
            internal Action<string> Build;
            internal int BuildIndex;
        }

        private static readonly Dictionary<object, List<Object>> Assets = new Dictionary<object, List<Object>>();
        private static readonly Dictionary<string, SceneEntry> Scenes = new Dictionary<string, SceneEntry>();

        static AssetRegistry()
        {
            ResourceManager.Ensure();
        }

        /// <summary>Registers an asset under a key (a GUID or address string, an AssetReference, or any key object).
        /// One key may hold assets of several types; a load picks the first of the requested type. A root
        /// GameObject (a prefab) is moved out of the scenes (DontDestroyOnLoad), as an asset is not in a scene.</summary>
        public static void Register(object key, Object asset)
        {
            object normalized = NormalizeKey(key);
            if (normalized == null) throw new ArgumentNullException(nameof(key));
            if (ReferenceEquals(asset, null)) throw new ArgumentNullException(nameof(asset));
            if (!Assets.TryGetValue(normalized, out List<Object> list))
            {
                list = new List<Object>();
                Assets[normalized] = list;
            }
            if (!list.Contains(asset)) list.Add(asset);
            if (asset is GameObject prefab && ReferenceEquals(prefab.transform.parent, null))
            {
                // An asset lives outside the scenes: a registered prefab survives scene loads.
                Object.DontDestroyOnLoad(prefab);
            }
        }

        /// <summary>Registers an asset under a new GUID and returns the GUID (for AssetReference fields).</summary>
        public static string RegisterWithNewGuid(Object asset)
        {
            string guid = NewGuid();
            Register(guid, asset);
            return guid;
        }

        /// <summary>Registers an asset under a new GUID and returns a reference to it, as the inspector would set it.</summary>
        public static TReference NewReference<TReference>(Object asset) where TReference : AssetReference
        {
            string guid = RegisterWithNewGuid(asset);
            return (TReference)Activator.CreateInstance(typeof(TReference), guid);
        }

        /// <summary>A new asset GUID (32 hex digits, as Unity writes them).</summary>
        public static string NewGuid() { return Guid.NewGuid().ToString("N"); }

        /// <summary>Registers a scene under a key (address or GUID). The builder is the stand-in for the scene's
        /// contents: it runs once the scene is the active one, so the GameObjects it creates belong to it. A scene
        /// without a builder loads empty. sceneName defaults to the key's file name without ".unity".</summary>
        public static void RegisterScene(string key, Action<string> build = null, string sceneName = null, int buildIndex = -1)
        {
            if (string.IsNullOrEmpty(key)) throw new ArgumentNullException(nameof(key));
            Scenes[key] = new SceneEntry { Name = sceneName ?? SceneNameFromKey(key), Build = build, BuildIndex = buildIndex };
        }

        public static bool IsRegistered(object key)
        {
            object normalized = NormalizeKey(key);
            return normalized != null && (Assets.ContainsKey(normalized) || (normalized is string s && Scenes.ContainsKey(s)));
        }

        /// <summary>Removes every registered asset and scene (loaded handles stay as they are).</summary>
        public static void Clear()
        {
            Assets.Clear();
            Scenes.Clear();
        }

        /// <summary>How many Addressables references (loads and tracked instances) currently hold the object.</summary>
        public static int ReferenceCount(object assetOrInstance) { return ResourceManager.ReferenceCount(assetOrInstance); }

        internal static void ClearAll() { Clear(); }

        internal static object NormalizeKey(object key)
        {
            if (key is IKeyEvaluator evaluator) return evaluator.RuntimeKey;
            if (key is string s && s.Length == 0) return null;
            return key;
        }

        internal static Object Find(object key, Type type)
        {
            if (!Assets.TryGetValue(key, out List<Object> list)) return null;
            return list.FirstOrDefault(a => type.IsInstanceOfType(a));
        }

        internal static SceneEntry FindScene(string keyOrName)
        {
            if (keyOrName == null) return null;
            if (Scenes.TryGetValue(keyOrName, out SceneEntry entry)) return entry;
            return Scenes.Values.FirstOrDefault(e => e.Name == keyOrName);
        }

        internal static string SceneNameFromKey(string key)
        {
            string name = key;
            int slash = Math.Max(name.LastIndexOf('/'), name.LastIndexOf('\\'));
            if (slash >= 0) name = name.Substring(slash + 1);
            if (name.EndsWith(".unity", StringComparison.OrdinalIgnoreCase)) name = name.Substring(0, name.Length - 6);
            return name;
        }
    }
}
