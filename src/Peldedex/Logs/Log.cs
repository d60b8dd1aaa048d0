/*
 * Captures every message Unity logs while an instance is alive, stamping each with the game time
 * and keeping stack traces for errors and exceptions, and writes the whole buffer to Logs.txt
 * under Application.dataPath when the application quits. The static Post methods can prefix the
 * calling object's name and type, fill placeholders and hand the text to Unity's Debug calls,
 * which feed it back into that same buffer. HideInCallstack keeps these wrapper frames out of the
 * console's clickable stack trace.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;
using ThreadPriority = System.Threading.ThreadPriority;

namespace Peldedex.Logs
{
    public class Log : MonoBehaviour
    {
        public const string LOG_PATH = "Logs.txt";
    
        private List<string> _logs = new List<string>();

        private void HandleApplicationLog(string message, string stack, LogType logType)
        {
            // Example: a message at 12.5 seconds becomes "12.5000 :: message"; warnings and plain
            // logs keep no stack.
            string text = Time.time.ToString("F4") + " :: " + message;
            if (logType == LogType.Error || logType == LogType.Exception)
                text += "\n" + stack;
            _logs.Add(text);
        }

        private void OnApplicationQuit()
        {
            SaveLogs();
        }

        private void SaveLogs()
        {
            try {
                // Replaces the previous run's file; any write failure is swallowed.
                File.WriteAllLines(Application.dataPath + "/" + LOG_PATH, _logs.ToArray());
            }
            catch (Exception ) {
                // Dont care that this failed
            }
        }

        private void Awake()
        {
            // Subscribed in Awake and removed in OnDestroy, so a destroyed instance stops
            // receiving messages.
            Application.logMessageReceived += HandleApplicationLog;
        }

        private void OnDestroy()
        {
            Application.logMessageReceived -= HandleApplicationLog;
        }

        private void Start()
        {
            // Kept across scene loads, so the whole run's log is written on quit.
            DontDestroyOnLoad(this);
        }

        #region Post Logs
        [HideInCallstack]
        public static void PostLog(MonoBehaviour obj, string log, params object[] vars)
        {
            DebugLog(GatherObjectInfo(obj) + Format(log, vars));
        }

        [HideInCallstack]
        public static void PostLog(string log, params object[] vars)
        {
            DebugLog(Format(log, vars));
        }

        [HideInCallstack]
        public static void PostWarning(MonoBehaviour obj, string log, params object[] vars)
        {
            WarningLog(GatherObjectInfo(obj) + Format(log, vars));
        }

        [HideInCallstack]
        public static void PostWarning(string log, params object[] vars)
        {
            WarningLog(Format(log, vars));
        }

        [HideInCallstack]
        public static void PostError(MonoBehaviour obj, string log, params object[] vars)
        {
            ErrorLog(GatherObjectInfo(obj) + Format(log, vars));
        }

        [HideInCallstack]
        public static void PostError(string log, params object[] vars)
        {
            ErrorLog(Format(log, vars));
        }

        /// <summary>
        /// Without arguments the text skips string.Format, so braces in it are not read as
        /// placeholders.
        /// </summary>
        public static void PostLog(LogType type, MonoBehaviour obj, string log)
        {
            Post(type, GatherObjectInfo(obj) + log);
        }

        public static void PostLog(LogType type, string log, params object[] vars)
        {
            Post(type, Format(log, vars));
        }

        public static void PostLog(LogType type, MonoBehaviour obj, string log, params object[] vars)
        {
            Post(type, GatherObjectInfo(obj) + Format(log, vars));
        }

        private static void Post(LogType type, string log)
        {
            // Only Log, Warning and Error are routed; Assert and Exception types are dropped
            // without output.
            switch (type)
            {
                case LogType.Log:
                    // Re-posted with no arguments, so the already formatted text passes through
                    // Format unchanged.
                    PostLog(log);
                    break;
                case LogType.Warning:
                    PostWarning(log);
                    break;
                case LogType.Error:
                    PostError(log);
                    break;
            }
        }

        /// <summary>
        /// Builds a prefix from the object's name and component type, as "Door &gt; DoorController
        /// &gt; "; the component must not be null.
        /// </summary>
        private static string GatherObjectInfo(MonoBehaviour mono) =>
            $"{mono.gameObject.name} > {mono.GetType()} > ";

        /// <summary>
        /// Fills the message's placeholders; a message without arguments is posted as it is.
        /// </summary>
        private static string Format(string log, object[] vars) =>
            vars == null || vars.Length == 0 ? log : string.Format(log, vars);
        #endregion
    
        [HideInCallstack]
        private static void DebugLog(string log) => Debug.Log(log);
        [HideInCallstack]
        private static void WarningLog(string log) => Debug.LogWarning(log);
        [HideInCallstack]
        private static void ErrorLog(string log) => Debug.LogError(log);
    }
}
