// Stand-in for UnityEngine's settings services: PlayerPrefs (kept in a file), Random (seedable), Screen, QualitySettings, Cursor, Resources.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Stubs.Engine;

namespace UnityEngine
{
    public class PlayerPrefsException : Exception
    {
        public PlayerPrefsException(string error) : base(error) { }
    }

    /// <summary>
    /// Values kept in "PlayerPrefs.json" under Application.persistentDataPath: loaded on first use,
    /// written on Save() and on every change, so settings survive a restart of the program.
    /// </summary>
    public class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.json";

        private sealed class Entry
        {
            public string Type;
            public string Value;
        }

        private static Dictionary<string, Entry> _values;
        private static bool _hooked;

        /// <summary>The file the values are kept in.</summary>
        public static string FilePath { get { return Path.Combine(Application.persistentDataPath, FileName); } }

        private static Dictionary<string, Entry> Values
        {
            get
            {
                if (!_hooked)
                {
                    _hooked = true;
                    EngineLoop.OnReset += () => _values = null;
                }
                if (_values == null) _values = Load();
                return _values;
            }
        }

        private static Dictionary<string, Entry> Load()
        {
            string path = FilePath;
            if (!File.Exists(path)) return new Dictionary<string, Entry>();
            try
            {
                return JsonConvert.DeserializeObject<Dictionary<string, Entry>>(File.ReadAllText(path)) ?? new Dictionary<string, Entry>();
            }
            catch (Exception e)
            {
                Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + e.Message);
                return new Dictionary<string, Entry>();
            }
        }

        private static void Set(string key, string type, string value)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            Values[key] = new Entry { Type = type, Value = value };
            Save();
        }

        private static string Get(string key, string type)
        {
            return key != null && Values.TryGetValue(key, out Entry e) && e.Type == type ? e.Value : null;
        }

        public static void SetInt(string key, int value) { Set(key, "int", value.ToString(CultureInfo.InvariantCulture)); }
        public static void SetFloat(string key, float value) { Set(key, "float", value.ToString("R", CultureInfo.InvariantCulture)); }
        public static void SetString(string key, string value) { Set(key, "string", value ?? ""); }

        public static int GetInt(string key) { return GetInt(key, 0); }

        public static int GetInt(string key, int defaultValue)
        {
            string v = Get(key, "int");
            return v != null ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static float GetFloat(string key) { return GetFloat(key, 0f); }

        public static float GetFloat(string key, float defaultValue)
        {
            string v = Get(key, "float");
            return v != null ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, "string") ?? defaultValue; }

        public static bool HasKey(string key) { return key != null && Values.ContainsKey(key); }

        public static void DeleteKey(string key)
        {
            if (key != null && Values.Remove(key)) Save();
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        public static void Save()
        {
            string path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(Values, Formatting.Indented));
        }
    }

    /// <summary>Unity's random numbers: deterministic, reseeded with 0 on EngineLoop.Reset; InitState sets the seed.</summary>
    public static class Random
    {
        private static System.Random _rng;
        private static bool _hooked;

        private static System.Random Rng
        {
            get
            {
                if (!_hooked)
                {
                    _hooked = true;
                    EngineLoop.OnReset += () => _rng = null;
                }
                return _rng ??= new System.Random(0);
            }
        }

        public static void InitState(int seed) { _ = Rng; _rng = new System.Random(seed); }

        /// <summary>A float in [0, 1], both ends included.</summary>
        public static float value { get { return (float)(Rng.Next() / (double)(int.MaxValue - 1)); } }

        public static float Range(float minInclusive, float maxInclusive) { return minInclusive + (maxInclusive - minInclusive) * value; }

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (minInclusive < maxExclusive) return minInclusive + (int)(Rng.NextDouble() * ((long)maxExclusive - minInclusive));
            return minInclusive - (int)(Rng.NextDouble() * ((long)minInclusive - maxExclusive));
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = Rng.NextDouble() * Math.PI * 2.0;
                double r = Math.Sqrt(Rng.NextDouble());
                return new Vector2((float)(r * Math.Cos(angle)), (float)(r * Math.Sin(angle)));
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                double z = Rng.NextDouble() * 2.0 - 1.0;
                double angle = Rng.NextDouble() * Math.PI * 2.0;
                double r = Math.Sqrt(1.0 - z * z);
                return new Vector3((float)(r * Math.Cos(angle)), (float)(r * Math.Sin(angle)), (float)z);
            }
        }

        public static Vector3 insideUnitSphere { get { return onUnitSphere * (float)Math.Pow(Rng.NextDouble(), 1.0 / 3.0); } }
    }

    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public struct Resolution : IEquatable<Resolution>
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public bool Equals(Resolution other) { return width == other.width && height == other.height && refreshRate == other.refreshRate; }
        public override bool Equals(object obj) { return obj is Resolution r && Equals(r); }
        public override int GetHashCode() { return (width * 397) ^ (height * 17) ^ refreshRate; }
        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    /// <summary>The screen's values are held: 1920x1080 full-screen window by default; SetResolution changes them.</summary>
    public sealed class Screen
    {
        private static bool _hooked;
        private static int _width = 1920;
        private static int _height = 1080;
        private static FullScreenMode _mode = FullScreenMode.FullScreenWindow;

        /// <summary>The display modes the stand-in display offers (a host may replace them).</summary>
        public static Resolution[] AvailableResolutions = DefaultResolutions();

        private static Resolution[] DefaultResolutions()
        {
            return new[]
            {
                new Resolution { width = 1280, height = 720, refreshRate = 60 },
                new Resolution { width = 1600, height = 900, refreshRate = 60 },
                new Resolution { width = 1920, height = 1080, refreshRate = 60 },
                new Resolution { width = 2560, height = 1440, refreshRate = 60 },
            };
        }

        private static void Hook()
        {
            if (_hooked) return;
            _hooked = true;
            EngineLoop.OnReset += () =>
            {
                _width = 1920;
                _height = 1080;
                _mode = FullScreenMode.FullScreenWindow;
                AvailableResolutions = DefaultResolutions();
                sleepTimeout = 0;
            };
        }

        public static int width { get { Hook(); return _width; } }
        public static int height { get { Hook(); return _height; } }
        public static float dpi { get { return 96f; } }
        public static int sleepTimeout { get; set; }

        public static FullScreenMode fullScreenMode
        {
            get { Hook(); return _mode; }
            set { Hook(); _mode = value; }
        }

        public static bool fullScreen
        {
            get { return fullScreenMode != FullScreenMode.Windowed; }
            set { fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
        }

        public static Resolution currentResolution
        {
            get { Hook(); return new Resolution { width = _width, height = _height, refreshRate = 60 }; }
        }

        public static Resolution[] resolutions { get { Hook(); return (Resolution[])AvailableResolutions.Clone(); } }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Hook();
            _width = width;
            _height = height;
            _mode = fullscreenMode;
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        }
    }

    /// <summary>Quality settings are held as set.</summary>
    public sealed class QualitySettings
    {
        private static bool _hooked;
        private static int _vSyncCount = 1;
        private static int _level;

        private static void Hook()
        {
            if (_hooked) return;
            _hooked = true;
            EngineLoop.OnReset += () => { _vSyncCount = 1; _level = 0; };
        }

        public static string[] names { get { return new[] { "Low", "Medium", "High" }; } }
        public static int vSyncCount { get { Hook(); return _vSyncCount; } set { Hook(); _vSyncCount = Mathf.Clamp(value, 0, 4); } }
        public static int GetQualityLevel() { Hook(); return _level; }
        public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { Hook(); _level = Mathf.Clamp(index, 0, names.Length - 1); }
    }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }
    public enum CursorMode { Auto = 0, ForceSoftware = 1 }

    /// <summary>The cursor's visibility and lock mode are held as set.</summary>
    public class Cursor
    {
        private static bool _hooked;
        private static bool _visible = true;
        private static CursorLockMode _lockState;

        private static void Hook()
        {
            if (_hooked) return;
            _hooked = true;
            EngineLoop.OnReset += () => { _visible = true; _lockState = CursorLockMode.None; };
        }

        public static bool visible { get { Hook(); return _visible; } set { Hook(); _visible = value; } }
        public static CursorLockMode lockState { get { Hook(); return _lockState; } set { Hook(); _lockState = value; } }
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    /// <summary>
    /// Assets under a "Resources" folder, by path. There is no asset database here: the host
    /// registers what a Resources folder would hold with Register.
    /// </summary>
    public static class Resources
    {
        private static readonly Dictionary<string, List<Object>> Assets = new Dictionary<string, List<Object>>(StringComparer.Ordinal);
        private static bool _hooked;

        private static Dictionary<string, List<Object>> Registry
        {
            get
            {
                if (!_hooked)
                {
                    _hooked = true;
                    EngineLoop.OnReset += () => Assets.Clear();
                }
                return Assets;
            }
        }

        /// <summary>Stand-in only: makes an asset loadable at the given path (without extension).</summary>
        public static void Register(string path, Object asset)
        {
            if (!Registry.TryGetValue(path, out List<Object> list)) Registry[path] = list = new List<Object>();
            list.Add(asset);
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            return Registry.TryGetValue(path ?? "", out List<Object> list) ? list.FirstOrDefault(o => o != null && systemTypeInstance.IsInstanceOfType(o)) : null;
        }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string prefix = string.IsNullOrEmpty(path) ? "" : path.TrimEnd('/') + "/";
            return Registry.Where(p => p.Key == path || prefix == "" || p.Key.StartsWith(prefix, StringComparison.Ordinal))
                .SelectMany(p => p.Value).OfType<T>().Where(o => o != null).ToArray();
        }

        public static Object[] LoadAll(string path) { return LoadAll<Object>(path); }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var request = new ResourceRequest { asset = Load(path, type) };
            request.Complete();
            return request;
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return EngineLoop.FindObjects(typeof(T), true).Cast<T>().Concat(Registry.Values.SelectMany(l => l).OfType<T>()).Distinct().ToArray();
        }

        public static void UnloadAsset(Object assetToUnload) { }

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }
}

namespace UnityEngine.CrashReportHandler
{
    /// <summary>Crash reporting is absent; the settings are held.</summary>
    public static class CrashReportHandler
    {
        private static readonly Dictionary<string, string> Metadata = new Dictionary<string, string>();

        public static bool enableCaptureExceptions { get; set; } = true;
        public static uint logBufferSize { get; set; } = 10;
        public static void SetUserMetadata(string key, string value) { Metadata[key] = value; }
        public static string GetUserMetadata(string key) { return Metadata.TryGetValue(key, out string v) ? v : null; }
    }
}

namespace UnityEngine.Scripting
{
    /// <summary>Keeps code from being stripped by the linker; only marks code here.</summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Delegate, Inherited = false)]
    public class PreserveAttribute : Attribute { }
}
