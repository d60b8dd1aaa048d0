/*
 * Shows recent log messages on screen through the immediate-mode GUI. Every message Unity logs
 * after Start is recorded with a colour for its type; errors are also kept in a separate list that
 * is never trimmed, while Update cuts the general list to the newest ten. OnGUI draws a show/hide
 * button and, when shown, a box with the errors, whose stack traces open on click, beside the
 * recent messages.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Peldedex.Logs
{
    public class OnScreenLogGUI : MonoBehaviour
    {
        private const int AMOUNT_OF_LOGS = 10;
        
        private List<LogGUI> _visibleLogs = new List<LogGUI>();
        private List<LogGUI> _visibleErrors = new List<LogGUI>();

        private readonly Color LOG_COLOUR = Color.white;
        private readonly Color WARNING_COLOUR = Color.yellow;
        private readonly Color ERROR_COLOUR = Color.red;

        private GUIStyle _logStyle;

        public bool HideLogs = true;

        private void Start()
        {
            Application.logMessageReceived += AddLog;
        }

        private void AddLog(string log, string stackTrace, LogType type)
        {
            // Only LogType.Error counts as an error here; exceptions and asserts go to the general
            // list in white, with no stack trace view.
            var newLog = new LogGUI(DetermineColour(type), log, stackTrace, type == LogType.Error);
            if (type is LogType.Error)
                _visibleErrors.Add(newLog);
            
            _visibleLogs.Add(newLog);
        }

        private Color DetermineColour(LogType type) => type switch
        {
            LogType.Log => LOG_COLOUR,
            LogType.Warning => WARNING_COLOUR,
            LogType.Error => ERROR_COLOUR,
            _ => Color.white
        };

        private void Update()
        {
            // Example: with 13 entries, RemoveRange(0, 3) drops the three oldest and keeps ten.
            if (_visibleLogs.Count > AMOUNT_OF_LOGS)
                _visibleLogs.RemoveRange(0, _visibleLogs.Count-AMOUNT_OF_LOGS);
        }

        private void OnGUI()
        {
            // GUI.skin is only usable inside OnGUI, so the style is built lazily on the first
            // call.
            _logStyle ??= new GUIStyle(GUI.skin.label) {fontSize = 12};
            
            if (HideLogs)
            {
                if (GUILayout.Button("Show On Screen Logs"))
                    HideLogs = false;
            }
            else
            {
                if (GUILayout.Button("Hide On Screen Logs"))
                    HideLogs = true;
            }

            // Checked after the buttons, so a click takes effect in the same frame.
            if (HideLogs)
                return;
            
            if (_visibleErrors.Count > 0 || _visibleLogs.Count > 0)
            {
                GUILayout.BeginHorizontal(GUI.skin.box);
                
                // Draws all errors, and their stack trace (which is optionally toggled by pressing the error message itself)
                if (_visibleErrors.Count > 0)
                {
                    GUILayout.BeginVertical(GUI.skin.box);
                    foreach (var error in _visibleErrors)
                    {
                        // One style is shared by every entry, so its colour must be set before
                        // each one is drawn.
                        _logStyle.normal.textColor = error.CurrentColour;
                        // Clicking an error's text flips whether its stack trace is shown beneath
                        // it.
                        if (GUILayout.Button(error.Text, _logStyle))
                            error.ShowStackTrace = !error.ShowStackTrace;

                        if (error.ShowStackTrace)
                            GUILayout.Label(error.StackTrace, _logStyle);
                    }
                    GUILayout.EndVertical();
                }
            
                // Draws all logs, warnings and exceptions without stack traces
                if (_visibleLogs.Count > 0)
                {
                    GUILayout.BeginVertical(GUI.skin.box);
                    foreach (var log in _visibleLogs)
                    {
                        _logStyle.normal.textColor = log.CurrentColour;
                        GUILayout.Label(log.Text, _logStyle);
                    }
                    GUILayout.EndVertical();
                }
                
                GUILayout.EndHorizontal();
            }
        }
    }

    /// <summary>
    /// Mutable per-message record; ShowStackTrace starts false and is flipped by clicks in OnGUI.
    /// </summary>
    public class LogGUI
    {
        public string Text;
        public string StackTrace;
        public bool ShowStackTrace;
        public bool ErrorType;
        public Color CurrentColour;

        public LogGUI(Color startColour, string log, string stackTrace, bool errorType = false)
        {
            Text = log;
            StackTrace = stackTrace;
            CurrentColour = startColour;
            ErrorType = errorType;
        }
    }
}
