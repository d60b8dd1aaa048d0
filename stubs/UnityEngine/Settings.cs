// Stand-in for UnityEngine's settings services: PlayerPrefs (kept in a file), Random, Screen, QualitySettings, Cursor.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Stubs.Engine;

namespace UnityEngine
{
    /// <summary>
    /// Values kept in "PlayerPrefs.json" under Application.persistentDataPath: loaded on first use,
    /// written on Save() and on every change, so settings survive a restart of the program.
    /// </summary>
    public class PlayerPrefs
    {
        /// <summary>
        /// Most of these services keep static values that subscribe to EngineLoop.OnReset on first
        /// use and return to their defaults there. PlayerPrefs alone persists, as typed string
        /// entries serialized to JSON.
        /// </summary>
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

        public static bool HasKey(string key) { return key != null && Values.ContainsKey(key); }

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

    /// <summary>Unity's random numbers: deterministic, reseeded with 0 on EngineLoop.Reset.</summary>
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
                // The generator is seeded with 0, so every run gives the same sequence. Unity
                // seeds its generator differently on each launch.
                return _rng ??= new System.Random(0);
            }
        }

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
        public static int sleepTimeout { get; set; }

        public static FullScreenMode fullScreenMode
        {
            get { Hook(); return _mode; }
            set { Hook(); _mode = value; }
        }

        public static Resolution currentResolution
        {
            // This reports the held window size at a fixed 60 Hz. Unity's currentResolution is the
            // display's own mode, which in a window can differ from Screen.width and height.
            get { Hook(); return new Resolution { width = _width, height = _height, refreshRate = 60 }; }
        }

        public static Resolution[] resolutions { get { Hook(); return (Resolution[])AvailableResolutions.Clone(); } }

        /// <summary>
        /// The change takes effect at once here. Unity applies a resolution change only after the
        /// current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Hook();
            _width = width;
            _height = height;
            _mode = fullscreenMode;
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

        public static int vSyncCount { get { Hook(); return _vSyncCount; } set { Hook(); _vSyncCount = Mathf.Clamp(value, 0, 4); } }
    }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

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
    }
}

namespace UnityEngine.CrashReportHandler
{
    /// <summary>Crash reporting is absent; the settings are held.</summary>
    public static class CrashReportHandler
    {
        public static bool enableCaptureExceptions { get; set; } = true;
    }
}

namespace UnityEngine.Scripting
{
    /// <summary>Keeps code from being stripped by the linker; only marks code here.</summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Delegate, Inherited = false)]
    public class PreserveAttribute : Attribute { }
}
