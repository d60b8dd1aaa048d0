// The engine's frame loop (not part of UnityEngine): pending Starts, Update, coroutines, LateUpdate, destroys;
// a fixed time step so every run is repeatable; Reset clears every object and the stand-ins' static state.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Stubs.Engine
{
    public static class EngineLoop
    {
        public const string DontDestroyOnLoadSceneName = "DontDestroyOnLoad";

        private static readonly List<GameObject> Objects = new List<GameObject>();
        private static readonly List<Component> PendingStart = new List<Component>();
        private static readonly List<(Object obj, float at)> PendingDestroy = new List<(Object, float)>();

        /// <summary>Seconds of game time each frame advances.</summary>
        public static float FrameStep { get; set; } = 1f / 60f;

        /// <summary>The name of the scene new GameObjects belong to.</summary>
        public static string ActiveSceneName { get; set; } = "Boot";

        /// <summary>True once Application.Quit was called.</summary>
        public static bool QuitRequested { get; private set; }

        /// <summary>Prints every log line to the console when true.</summary>
        public static bool EchoLog { get; set; } = true;

        /// <summary>Every log line of the run, as "Type: message".</summary>
        public static readonly List<string> LogLines = new List<string>();

        /// <summary>Raised by Reset, so that each stand-in clears its static state.</summary>
        public static event Action OnReset;

        /// <summary>Raised at the start of every frame, before Start and Update (input and tweens hook in here).</summary>
        public static event Action BeforeUpdate;

        /// <summary>Raised after Update and the coroutines, before LateUpdate.</summary>
        public static event Action AfterUpdate;

        public static IEnumerable<GameObject> AllGameObjects { get { return Objects.Where(g => !g._destroyed).ToList(); } }

        internal static void Register(GameObject go) { Objects.Add(go); }

        internal static int RootIndex(GameObject go)
        {
            return Objects.Where(g => !g._destroyed && ReferenceEquals(g.transform.parent, null) && g._sceneName == go._sceneName).ToList().IndexOf(go);
        }

        public static string SceneOf(GameObject go) { return go._sceneName; }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            if (typeof(GameObject).IsAssignableFrom(type))
            {
                return Objects.Where(g => !g._destroyed && (includeInactive || g.activeInHierarchy)).Cast<Object>().ToList();
            }
            var found = new List<Object>();
            foreach (GameObject go in Objects.ToArray())
            {
                if (go._destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                foreach (Component c in go._components)
                {
                    if (!c._destroyed && type.IsInstanceOfType(c)) found.Add(c);
                }
            }
            return found;
        }

        internal static void ComponentAdded(Component component)
        {
            if (!component.gameObject.activeInHierarchy) return;
            Awake(component);
            if (component is Behaviour b && b.enabled) Enable(component);
        }

        private static void Awake(Component c)
        {
            if (c._awoken) return;
            c._awoken = true;
            if (c is MonoBehaviour) Messages.Send(c, "Awake", null);
        }

        private static void Enable(Component c)
        {
            if (c._enableCalled || c._destroyed) return;
            c._enableCalled = true;
            if (c is MonoBehaviour)
            {
                Messages.Send(c, "OnEnable", null);
                if (!c._started && !PendingStart.Contains(c)) PendingStart.Add(c);
            }
        }

        private static void Disable(Component c)
        {
            if (!c._enableCalled) return;
            c._enableCalled = false;
            if (c is MonoBehaviour) Messages.Send(c, "OnDisable", null);
        }

        internal static void EnabledChanged(Behaviour b, bool enabled)
        {
            if (enabled)
            {
                Awake(b);
                Enable(b);
            }
            else
            {
                Disable(b);
            }
        }

        internal static void PropagateActivation(GameObject go, bool active)
        {
            if (active)
            {
                foreach (Component c in go._components.ToArray())
                {
                    if (c._destroyed || !go.activeInHierarchy) continue;
                    Awake(c);
                    // As in Unity, an object that deactivates itself in Awake gets no OnEnable, nor do its children.
                    if ((!(c is Behaviour b) || b.enabled) && go.activeInHierarchy)
                    {
                        if (c is Behaviour) Enable(c);
                    }
                }
            }
            else
            {
                foreach (Component c in go._components.ToArray())
                {
                    if (!c._destroyed) Disable(c);
                }
                Coroutines.StopAllOn(go);
            }
            foreach (Transform child in go.transform._children.ToArray())
            {
                if (active && !go.activeInHierarchy) break;
                if (child.gameObject.activeSelf && !child.gameObject._destroyed) PropagateActivation(child.gameObject, active);
            }
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            PendingDestroy.Add((obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj._destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) PropagateActivation(go, false);
                DestroyTree(go);
                if (!ReferenceEquals(go.transform.parent, null)) go.transform.parent._children.Remove(go.transform);
            }
            else if (obj is Component c)
            {
                // Destroying a Transform does nothing and logs nothing in this stub, unlike Unity,
                // which refuses and writes an error to the log.
                if (c is Transform) return;
                Disable(c);
                if (c is MonoBehaviour mb)
                {
                    Coroutines.StopAll(mb);
                    if (c._awoken) Messages.Send(c, "OnDestroy", null);
                }
                c._destroyed = true;
                c.gameObject._components.Remove(c);
                PendingStart.Remove(c);
            }
            else
            {
                Messages.Send(obj, "OnDisable", null);
                Messages.Send(obj, "OnDestroy", null);
                obj._destroyed = true;
            }
        }

        /// <summary>As in Unity, a parent's OnDestroy runs before its children's, while they still exist, and
        /// each component's OnDestroy still finds its siblings: they are marked destroyed after all have run.</summary>
        private static void DestroyTree(GameObject go)
        {
            Component[] components = go._components.ToArray();
            foreach (Component c in components)
            {
                if (c is MonoBehaviour mb)
                {
                    Coroutines.StopAll(mb);
                    if (c._awoken) Messages.Send(c, "OnDestroy", null);
                }
            }
            foreach (Component c in components)
            {
                c._destroyed = true;
                PendingStart.Remove(c);
            }
            foreach (Transform child in go.transform._children.ToArray()) DestroyTree(child.gameObject);
            go._destroyed = true;
            Objects.Remove(go);
        }

        internal static void WriteLog(LogType type, string text)
        {
            string line = (type == LogType.Log ? "" : type + ": ") + text;
            LogLines.Add(line);
            if (EchoLog) Console.WriteLine(line);
        }

        internal static void ReportException(Exception e)
        {
            Debug.LogException(e);
            if (ThrowOnException) throw new Exception("Exception in a message or coroutine", e);
        }

        /// <summary>Rethrows an exception raised inside a message or coroutine, so that a test fails on it.</summary>
        public static bool ThrowOnException { get; set; }

        internal static void Quit()
        {
            foreach (GameObject go in Objects.ToArray())
            {
                if (go._destroyed) continue;
                foreach (Component c in go._components.ToArray())
                {
                    if (c is MonoBehaviour && !c._destroyed) Messages.Send(c, "OnApplicationQuit", null);
                }
            }
            // Quit only sends OnApplicationQuit and sets the flag that stops RunFrames and
            // RunUntil, and no object is disabled or destroyed, unlike Unity, which goes on to
            // call OnDisable and OnDestroy as the player closes.
            QuitRequested = true;
        }

        /// <summary>Runs one frame: pending Starts, Update, coroutines, LateUpdate, end of frame, destroys.</summary>
        public static void RunFrame()
        {
            Time.frameCount++;
            // Unscaled time and realtimeSinceStartup advance by FrameStep every frame in this
            // stub, unlike Unity, where they follow the real clock.
            Time.unscaledDeltaTime = FrameStep;
            Time.deltaTime = FrameStep * Time.timeScale;
            Time.unscaledTime += FrameStep;
            Time.realtimeSinceStartup += FrameStep;
            Time.time += Time.deltaTime;
            Time.timeSinceLevelLoad += Time.deltaTime;

            BeforeUpdate?.Invoke();
            RunPendingStarts();
            // FixedUpdate runs exactly once per frame in this stub, unlike Unity, which runs it
            // zero or more times per frame at its own fixed time step.
            ForEachActive("FixedUpdate");
            ForEachActive("Update");
            RunPendingStarts();
            Coroutines.Tick(false);
            AfterUpdate?.Invoke();
            ForEachActive("LateUpdate");
            Coroutines.Tick(true);
            // Pending destroys run after the end-of-frame coroutines in this stub, so those
            // coroutines still see an object destroyed this frame, unlike Unity, which finishes
            // destruction before rendering and so before WaitForEndOfFrame resumes.
            RunDestroys();
        }

        private static void RunPendingStarts()
        {
            int guard = 0;
            while (PendingStart.Count > 0 && guard++ < 100)
            {
                foreach (Component c in PendingStart.ToArray())
                {
                    PendingStart.Remove(c);
                    if (c._started || c._destroyed || !(c is Behaviour b) || !b.isActiveAndEnabled) continue;
                    c._started = true;
                    Messages.Send(c, "Start", null);
                }
            }
        }

        private static void ForEachActive(string message)
        {
            foreach (GameObject go in Objects.ToArray())
            {
                if (go._destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go._components.ToArray())
                {
                    if (c is MonoBehaviour mb && c._started && !c._destroyed && mb.enabled && go.activeInHierarchy)
                    {
                        Messages.Send(c, message, null);
                    }
                }
            }
        }

        private static void RunDestroys()
        {
            foreach (var entry in PendingDestroy.Where(d => d.at <= Time.time + 1E-5f).ToList())
            {
                PendingDestroy.Remove(entry);
                DestroyNow(entry.obj);
            }
        }

        /// <summary>Runs n frames.</summary>
        public static void RunFrames(int n)
        {
            for (int i = 0; i < n && !QuitRequested; i++) RunFrame();
        }

        /// <summary>Runs frames until the condition holds; false if it did not within maxFrames.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 10000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                if (QuitRequested) return condition();
                RunFrame();
            }
            return condition();
        }

        /// <summary>Runs frames for the given seconds of game time.</summary>
        public static void RunSeconds(float seconds)
        {
            int frames = Mathf.CeilToInt(seconds / FrameStep);
            RunFrames(frames);
        }

        /// <summary>Destroys every object and clears the stand-ins' static state.</summary>
        public static void Reset()
        {
            ThrowOnException = false;
            bool echo = EchoLog;
            EchoLog = false;
            foreach (GameObject go in Objects.ToArray())
            {
                if (!go._destroyed && ReferenceEquals(go.transform.parent, null)) DestroyNow(go);
            }
            EchoLog = echo;
            foreach (GameObject go in Objects.ToArray())
            {
                go._destroyed = true;
                foreach (Component c in go._components) c._destroyed = true;
            }
            Objects.Clear();
            PendingStart.Clear();
            PendingDestroy.Clear();
            Coroutines.Clear();
            LogLines.Clear();
            Time.Reset();
            Application.Reset();
            QuitRequested = false;
            ThrowOnException = false;
            ActiveSceneName = "Boot";
            OnReset?.Invoke();
        }

        /// <summary>Destroys every object of a scene (the part a Single-mode scene load does).</summary>
        public static void UnloadScene(string sceneName)
        {
            foreach (GameObject go in Objects.ToArray())
            {
                if (!go._destroyed && go._sceneName == sceneName && ReferenceEquals(go.transform.parent, null)) DestroyNow(go);
            }
        }
    }
}
