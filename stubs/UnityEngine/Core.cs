// Stand-in for UnityEngine core services: Time, Debug, Application, ScriptableObject, UnityException, the yield instructions and AsyncOperation.
using System;
using System.IO;
using Stubs.Engine;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static float timeSinceLevelLoad { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }

        internal static void Reset()
        {
            time = unscaledTime = realtimeSinceStartup = timeSinceLevelLoad = 0f;
            deltaTime = unscaledDeltaTime = 0f;
            timeScale = 1f;
            frameCount = 0;
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) { Post(LogType.Log, message, null); }
        public static void LogWarning(object message) { Post(LogType.Warning, message, null); }
        public static void LogError(object message) { Post(LogType.Error, message, null); }
        public static void LogException(Exception exception) { Post(LogType.Exception, exception.GetType().Name + ": " + exception.Message, null, exception.StackTrace); }

        /// <summary>
        /// Log, warning and error messages reach logMessageReceived with an empty stack trace here;
        /// Unity passes the calling stack.
        /// </summary>
        private static void Post(LogType type, object message, Object context, string stackTrace = "")
        {
            string text = message == null ? "Null" : message.ToString();
            EngineLoop.WriteLog(type, text);
            Application.RaiseLog(text, stackTrace ?? "", type);
        }
    }

    public enum SystemLanguage { English = 10 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public const string PersistentDataPathVariable = "UNITY_PERSISTENT_DATA_PATH";

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;

        private static string _persistentDataPath;

        public static string persistentDataPath
        {
            get
            {
                if (_persistentDataPath == null)
                {
                    string fromSetting = Environment.GetEnvironmentVariable(PersistentDataPathVariable);
                    // This Linux-style folder is used on every system here; Unity picks a
                    // different location per platform, such as the AppData LocalLow folder on
                    // Windows.
                    _persistentDataPath = !string.IsNullOrEmpty(fromSetting) ? fromSetting
                        : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", companyName, productName);
                }
                Directory.CreateDirectory(_persistentDataPath);
                return _persistentDataPath;
            }
            set { _persistentDataPath = value; }
        }

        private static string _dataPath = Path.Combine(AppContext.BaseDirectory, "Data");

        /// <summary>The game's data folder, next to the program; it always exists, as in a built game.</summary>
        public static string dataPath
        {
            get
            {
                // A built Unity game on Windows or Linux names this folder after the executable
                // with a _Data suffix; here the folder is always named Data.
                Directory.CreateDirectory(_dataPath);
                return _dataPath;
            }
            set { _dataPath = value; }
        }
        public static string companyName { get; set; } = "DefaultCompany";
        public static string productName { get; set; } = "Game";
        public static string version { get; set; } = "1.0";
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

        /// <summary>The last address handed to OpenURL, kept so the host can tell.</summary>
        public static string LastOpenedUrl { get; private set; }

        public static bool IsQuitting { get; private set; }

        public static void OpenURL(string url)
        {
            // Nothing is opened here: the address is only stored and logged, whereas Unity hands
            // it to the system's browser or handler.
            LastOpenedUrl = url;
            Debug.Log("Application.OpenURL: " + url);
        }

        public static void Quit() { Quit(0); }

        /// <summary>
        /// The exit code is ignored here; Unity's player exits with it.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (IsQuitting) return;
            IsQuitting = true;
            quitting?.Invoke();
            EngineLoop.Quit();
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
        }

        internal static void Reset()
        {
            logMessageReceived = null;
            logMessageReceivedThreaded = null;
            quitting = null;
            _persistentDataPath = null;
            LastOpenedUrl = null;
            IsQuitting = false;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Cloner.InitSerializedFields(so);
            so.name = "";
            Messages.Send(so, "Awake", null);
            Messages.Send(so, "OnEnable", null);
            return so;
        }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    public class YieldInstruction { }

    public abstract class CustomYieldInstruction : System.Collections.IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float _waitUntil = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                if (_waitUntil < 0f) _waitUntil = Time.realtimeSinceStartup + waitTime;
                bool waiting = Time.realtimeSinceStartup < _waitUntil - 1E-5f;
                if (!waiting) _waitUntil = -1f;
                return waiting;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting { get { return !_predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;
        public WaitWhile(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting { get { return _predicate(); } }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour Owner;
        internal System.Collections.Generic.List<System.Collections.IEnumerator> Stack = new System.Collections.Generic.List<System.Collections.IEnumerator>();
        internal object Waiting;
        internal float WaitUntilTime;
        internal bool Finished;
        internal int LastFrame;
        internal System.Collections.IEnumerator Root;
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            progress = 1f;
            isDone = true;
            completed?.Invoke(this);
        }
    }
}
