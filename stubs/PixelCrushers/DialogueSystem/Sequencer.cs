// Stand-in for the Dialogue System's Sequencer and SequencerCommand: runs an entry's Sequence text, finding SequencerCommand<Name> classes by reflection.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Stubs.Engine;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    /// <summary>
    /// Plays sequences: "Name(param, ...)[@seconds|@Message(m)][->Message(m)]" commands separated by ';'.
    /// None() does nothing; every other name is a SequencerCommand&lt;Name&gt; component added to this GameObject.
    /// </summary>
    public class Sequencer : MonoBehaviour
    {
        private class QueuedCommand
        {
            public string name;
            public string[] parameters;
            public bool required;
            public float startTime;
            public string waitMessage;
            public string endMessage;
            public Transform speaker;
            public Transform listener;
        }

        private static readonly Dictionary<string, Type> s_commandTypes = new Dictionary<string, Type>();

        private readonly List<QueuedCommand> m_queued = new List<QueuedCommand>();
        private readonly List<KeyValuePair<SequencerCommand, QueuedCommand>> m_active = new List<KeyValuePair<SequencerCommand, QueuedCommand>>();
        private readonly HashSet<string> m_receivedMessages = new HashSet<string>();
        private bool m_isPlaying;

        public Transform speaker;
        public Transform listener;

        /// <summary>Raised when every command of the playing sequences has finished (not when stopped).</summary>
        public event Action FinishedSequenceHandler;

        /// <summary>
        /// The informParticipants and destroyWhenDone arguments are ignored in this stub; in the
        /// Dialogue System they make the sequencer send OnSequenceStart and OnSequenceEnd to the
        /// participants and destroy the sequencer when the sequence is done.
        /// </summary>
        public void PlaySequence(string sequence, Transform speaker, Transform listener, bool informParticipants = false, bool destroyWhenDone = false)
        {
            this.speaker = speaker;
            this.listener = listener;
            float now = DialogueTime.time;
            foreach (string text in SplitTopLevel(sequence ?? string.Empty, ';'))
            {
                QueuedCommand command = ParseCommand(text.Trim(), now);
                if (command == null) continue;
                command.speaker = speaker;
                command.listener = listener;
                m_queued.Add(command);
            }
            m_isPlaying = true;
        }

        /// <summary>Ends the sequence: running commands are destroyed, pending ones dropped unless marked "required" (those start now).</summary>
        public void Stop()
        {
            List<QueuedCommand> pending = m_queued.ToList();
            m_queued.Clear();
            List<KeyValuePair<SequencerCommand, QueuedCommand>> running = m_active.ToList();
            m_active.Clear();
            m_isPlaying = false;
            m_receivedMessages.Clear();
            foreach (var pair in running)
            {
                if (pair.Key != null) Destroy(pair.Key);
            }
            foreach (QueuedCommand command in pending)
            {
                if (command.required) Activate(command);
            }
        }

        /// <summary>A message for commands waiting with @Message(name).</summary>
        public void OnSequencerMessage(string message)
        {
            if (!string.IsNullOrEmpty(message)) m_receivedMessages.Add(message);
        }

        private void Update()
        {
            if (!m_isPlaying) return;
            float now = DialogueTime.time;
            foreach (QueuedCommand command in m_queued.ToList())
            {
                bool ready = command.waitMessage != null ? m_receivedMessages.Contains(command.waitMessage) : now + 1E-5f >= command.startTime;
                if (!ready || !m_queued.Remove(command)) continue;
                Activate(command);
                if (!m_isPlaying) return;
            }
            foreach (var pair in m_active.ToList())
            {
                if (pair.Key != null && pair.Key.isPlaying) continue;
                m_active.Remove(pair);
                if (pair.Value.endMessage != null) OnSequencerMessage(pair.Value.endMessage);
            }
            if (m_queued.Count == 0 && m_active.Count == 0)
            {
                m_isPlaying = false;
                m_receivedMessages.Clear();
                FinishedSequenceHandler?.Invoke();
            }
        }

        private void Activate(QueuedCommand command)
        {
            // Only None is handled here without a component; the Dialogue System's Sequencer also
            // runs a number of built-in commands internally, which this stub looks up by class
            // name and, failing that, reports as missing.
            if (string.Equals(command.name, "None", StringComparison.Ordinal) || command.name.Length == 0)
            {
                if (command.endMessage != null) OnSequencerMessage(command.endMessage);
                return;
            }
            Type type = FindCommandType(command.name);
            if (type == null)
            {
                Debug.LogWarning("Dialogue System: Can't find any built-in sequencer command named " + command.name + "() or a sequencer command component named SequencerCommand" + command.name + "()");
                if (command.endMessage != null) OnSequencerMessage(command.endMessage);
                return;
            }
            var component = (SequencerCommand)gameObject.AddComponent(type);
            component.Initialize(this, command.speaker, command.listener, command.parameters);
            m_active.Add(new KeyValuePair<SequencerCommand, QueuedCommand>(component, command));
        }

        /// <summary>The SequencerCommand subclass named SequencerCommand&lt;name&gt; in any loaded assembly.</summary>
        public static Type FindCommandType(string commandName)
        {
            lock (s_commandTypes)
            {
                Type found;
                if (s_commandTypes.TryGetValue(commandName, out found)) return found;
                string typeName = "SequencerCommand" + commandName;
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try
                    {
                        types = assembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        types = e.Types.Where(t => t != null).ToArray();
                    }
                    foreach (Type type in types)
                    {
                        if (type.Name != typeName || type.IsAbstract || !typeof(SequencerCommand).IsAssignableFrom(type)) continue;
                        if (found == null || type.Namespace == "PixelCrushers.DialogueSystem.SequencerCommands") found = type;
                    }
                }
                s_commandTypes[commandName] = found;
                return found;
            }
        }

        private static QueuedCommand ParseCommand(string text, float now)
        {
            if (string.IsNullOrEmpty(text) || text.StartsWith("--", StringComparison.Ordinal)) return null;
            var command = new QueuedCommand { startTime = now };
            if (text.StartsWith("required ", StringComparison.Ordinal))
            {
                command.required = true;
                text = text.Substring("required ".Length).Trim();
            }
            int open = text.IndexOf('(');
            string rest;
            if (open < 0)
            {
                command.name = text;
                command.parameters = new string[0];
                rest = string.Empty;
                int at = command.name.IndexOf('@');
                if (at >= 0)
                {
                    rest = command.name.Substring(at);
                    command.name = command.name.Substring(0, at).Trim();
                }
            }
            else
            {
                command.name = text.Substring(0, open).Trim();
                int close = FindClosing(text, open);
                string inner = close > open ? text.Substring(open + 1, close - open - 1) : text.Substring(open + 1);
                command.parameters = SplitTopLevel(inner, ',').Select(CleanParameter).ToArray();
                if (command.parameters.Length == 1 && command.parameters[0].Length == 0) command.parameters = new string[0];
                rest = close > open && close + 1 < text.Length ? text.Substring(close + 1).Trim() : string.Empty;
            }
            int arrow = rest.IndexOf("->", StringComparison.Ordinal);
            if (arrow >= 0)
            {
                command.endMessage = MessageName(rest.Substring(arrow + 2));
                rest = rest.Substring(0, arrow).Trim();
            }
            if (rest.StartsWith("@", StringComparison.Ordinal))
            {
                string when = rest.Substring(1).Trim();
                if (when.StartsWith("Message", StringComparison.Ordinal))
                {
                    command.waitMessage = MessageName(when);
                }
                else
                {
                    float seconds;
                    if (float.TryParse(when, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds)) command.startTime = now + seconds;
                }
            }
            return command;
        }

        private static string MessageName(string text)
        {
            int open = text.IndexOf('(');
            int close = text.LastIndexOf(')');
            return open >= 0 && close > open ? CleanParameter(text.Substring(open + 1, close - open - 1)) : text.Trim();
        }

        private static int FindClosing(string text, int open)
        {
            int depth = 0;
            bool quoted = false;
            for (int i = open; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '"') quoted = !quoted;
                if (quoted) continue;
                if (c == '(') depth++;
                else if (c == ')' && --depth == 0) return i;
            }
            return -1;
        }

        private static string CleanParameter(string parameter)
        {
            string p = parameter.Trim();
            if (p.Length >= 2 && p[0] == '"' && p[p.Length - 1] == '"') p = p.Substring(1, p.Length - 2);
            return p;
        }

        private static List<string> SplitTopLevel(string text, char separator)
        {
            var parts = new List<string>();
            var current = new StringBuilder();
            int depth = 0;
            bool quoted = false;
            foreach (char c in text)
            {
                if (c == '"') quoted = !quoted;
                if (!quoted)
                {
                    if (c == '(') depth++;
                    else if (c == ')') depth = Math.Max(0, depth - 1);
                    else if (c == separator && depth == 0)
                    {
                        parts.Add(current.ToString());
                        current.Clear();
                        continue;
                    }
                }
                current.Append(c);
            }
            parts.Add(current.ToString());
            return parts;
        }
    }

    /// <summary>Base of sequencer commands: a component the Sequencer adds, which calls Stop() when it is done.</summary>
    public abstract class SequencerCommand : MonoBehaviour
    {
        private string[] m_parameters = new string[0];
        private bool m_isPlaying = true;

        protected Sequencer sequencer { get; private set; }
        protected Transform speaker { get; private set; }
        protected Transform listener { get; private set; }
        public bool isPlaying { get { return m_isPlaying; } }

        public void Initialize(Sequencer sequencer, Transform speaker, Transform listener, params string[] parameters)
        {
            this.sequencer = sequencer;
            this.speaker = speaker;
            this.listener = listener;
            m_parameters = parameters ?? new string[0];
        }

        /// <summary>Ends the command: it stops playing and its component is destroyed.</summary>
        protected void Stop()
        {
            if (!m_isPlaying) return;
            m_isPlaying = false;
            Destroy(this);
        }

        protected string GetParameter(int i, string defaultValue = null)
        {
            return i >= 0 && i < m_parameters.Length ? m_parameters[i] : defaultValue;
        }

        protected float GetParameterAsFloat(int i, float defaultValue = 0)
        {
            float value;
            return float.TryParse(GetParameter(i), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        /// <summary>"speaker", "listener", or the name of a GameObject (active or not).</summary>
        protected Transform GetSubject(int i, Transform defaultSubject = null)
        {
            string name = GetParameter(i);
            if (string.IsNullOrEmpty(name)) return defaultSubject;
            if (string.Equals(name, "speaker", StringComparison.OrdinalIgnoreCase)) return speaker;
            if (string.Equals(name, "listener", StringComparison.OrdinalIgnoreCase)) return listener;
            GameObject go = EngineLoop.AllGameObjects.FirstOrDefault(g => g.name == name);
            return go != null ? go.transform : defaultSubject;
        }
    }
}

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    /// <summary>Delay(seconds): waits, in dialogue time.</summary>
    public class SequencerCommandDelay : SequencerCommand
    {
        private float m_stopTime;

        private void Start()
        {
            m_stopTime = DialogueTime.time + GetParameterAsFloat(0);
        }

        private void Update()
        {
            if (DialogueTime.time + 1E-5f >= m_stopTime) Stop();
        }
    }

    /// <summary>Continue(): continues the conversation, as the continue button does.</summary>
    public class SequencerCommandContinue : SequencerCommand
    {
        private void Start()
        {
            Stop();
            ConversationView view = DialogueManager.conversationView;
            if (view != null) view.HandleContinueButtonClick();
        }
    }

    /// <summary>SetActive(gameObjectName, true|false): activates or deactivates a GameObject found by name.</summary>
    public class SequencerCommandSetActive : SequencerCommand
    {
        private void Start()
        {
            Transform subject = GetSubject(0);
            string value = GetParameter(1, "true");
            if (subject != null)
            {
                bool active = string.Equals(value, "flip", StringComparison.OrdinalIgnoreCase) ? !subject.gameObject.activeSelf : !string.Equals(value, "false", StringComparison.OrdinalIgnoreCase);
                subject.gameObject.SetActive(active);
            }
            Stop();
        }
    }

    /// <summary>SendMessage(methodName, [arg], [subject]): sends a message to the subject (the speaker by default).</summary>
    public class SequencerCommandSendMessage : SequencerCommand
    {
        private void Start()
        {
            string method = GetParameter(0);
            string arg = GetParameter(1);
            // Only speaker, listener or a GameObject name is taken as the subject here, and a
            // fourth parameter is ignored; the Dialogue System's SendMessage command also accepts
            // everyone or tag=name as the target and a broadcast option.
            Transform subject = GetSubject(2, speaker);
            if (subject != null && !string.IsNullOrEmpty(method))
            {
                subject.gameObject.SendMessage(method, string.IsNullOrEmpty(arg) ? null : arg, SendMessageOptions.DontRequireReceiver);
            }
            Stop();
        }
    }
}
