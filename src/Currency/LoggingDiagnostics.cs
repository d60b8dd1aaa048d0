/*
 * Persists across scenes and listens to Unity's log. The first exception logged turns off
 * crash-report exception capture, and nothing shown here turns it back on.
 */
namespace Currency
{
    using UnityEngine;

    public class LoggingDiagnostics : MonoBehaviour
    {
        void Start()
        {
            DontDestroyOnLoad(this.gameObject);
            Application.logMessageReceived += HandleException;
        }

        void HandleException(string condition, string stackTrace, LogType type)
        {
            if (type == LogType.Exception)
                DisableDiagnosticExceptionLogging();
        }

        void DisableDiagnosticExceptionLogging()
        {
            UnityEngine.CrashReportHandler.CrashReportHandler.enableCaptureExceptions = false;
        }

        void OnApplicationQuit()
        {
            // logMessageReceived is a static event, so the handler is removed on quit rather than
            // left holding this component.
            Application.logMessageReceived -= HandleException;
        }
    }
}
