using System;
using UnityEngine;

namespace Peldedex.Logs
{
    /// <summary>
    /// Extension methods so a MonoBehaviour can log with itself as context.
    /// </summary>
    public static class MonoBehaviourExtension
    {
        /// <summary>
        /// <b> OBSOLETE: USE PostLog(string, params object[]) OR PostWarning OR PostError INSTEAD </b>
        /// </summary>
        [Obsolete("Use PostLog(string, params object[]) or PostWarning or PostError instead")]
        [HideInCallstack]
        public static void PostLog(this MonoBehaviour beh, LogType type, string log)
        {
            Log.PostLog(type, beh, log);
        }
    
        /// <summary>
        /// <b> OBSOLETE: USE PostLog(string, params object[]) OR PostWarning OR PostError INSTEAD </b>
        /// </summary>
        [Obsolete("Use PostLog(string, params object[]) or PostWarning or PostError instead")]
        [HideInCallstack]
        public static void PostLog(this MonoBehaviour beh, LogType type, string log, params object[] vars)
        {
            Log.PostLog(type, beh, log, vars);
        }

        [HideInCallstack]
        public static void PostLog(this MonoBehaviour beh, string log, params object[] vars) => Log.PostLog(beh, log, vars);
        [HideInCallstack]
        public static void PostWarning(this MonoBehaviour beh, string log, params object[] vars) => Log.PostWarning(beh, log, vars);
        [HideInCallstack]
        public static void PostError(this MonoBehaviour beh, string log, params object[] vars) => Log.PostError(beh, log, vars);
    }
}
