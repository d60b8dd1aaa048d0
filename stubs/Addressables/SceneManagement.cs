// Stand-in for UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode) and Addressables' SceneInstance: scenes load on the frame loop.
using System;
using System.Collections.Generic;
using System.Linq;
using Stubs.Addressables;
using Stubs.Engine;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    /// <summary>A loaded (or loading) scene, by handle.</summary>
    public struct Scene : IEquatable<Scene>
    {
        private readonly int m_Handle;

        internal Scene(int handle) { m_Handle = handle; }

        internal SceneData Data { get { return SceneRuntime.Get(m_Handle); } }

        public string name { get { return Data?.Name; } }
        public int buildIndex { get { return Data?.BuildIndex ?? -1; } }

        public bool Equals(Scene other) { return m_Handle == other.m_Handle; }
        public override bool Equals(object other) { return other is Scene scene && Equals(scene); }
        public override int GetHashCode() { return m_Handle; }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static Scene GetActiveScene() { return new Scene(SceneRuntime.ActiveScene().Handle); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // A name with no AssetRegistry entry still gets an operation here, which a later frame
            // completes with a scene that has no build action and a name from
            // AssetRegistry.SceneNameFromKey, and sceneLoaded still fires; Unity instead logs an
            // error and returns null for a scene it cannot load.
            return SceneRuntime.RequestLoad(sceneName, mode, true).Operation;
        }

        internal static void RaiseLoaded(Scene scene, LoadSceneMode mode) { sceneLoaded?.Invoke(scene, mode); }
        internal static void RaiseActiveChanged(Scene previous, Scene next) { activeSceneChanged?.Invoke(previous, next); }

        internal static void ClearEvents()
        {
            sceneLoaded = null;
            activeSceneChanged = null;
        }
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    /// <summary>A scene loaded through Addressables; ActivateAsync activates it when it was loaded with activateOnLoad false.</summary>
    public struct SceneInstance : IEquatable<SceneInstance>
    {
        private readonly SceneRequest m_Request;

        internal SceneInstance(SceneRequest request) { m_Request = request; }

        public AsyncOperation ActivateAsync()
        {
            m_Request.Operation.allowSceneActivation = true;
            return m_Request.Operation;
        }

        public bool Equals(SceneInstance other) { return ReferenceEquals(m_Request, other.m_Request); }
        public override bool Equals(object obj) { return obj is SceneInstance other && Equals(other); }
        public override int GetHashCode() { return m_Request == null ? 0 : m_Request.GetHashCode(); }
    }
}

namespace Stubs.Addressables
{
    internal sealed class SceneData
    {
        internal int Handle;
        internal string Name;
        internal int BuildIndex = -1;
    }

    internal sealed class SceneRequest
    {
        internal SceneData Scene;
        internal Action<string> Build;
        internal LoadSceneMode Mode;
        internal AsyncOperation Operation;
        internal int CreatedFrame;
        internal bool ReadyToActivate;
    }

    /// <summary>The scenes that are loaded, and the loads waiting for the next frame.</summary>
    internal static class SceneRuntime
    {
        private static readonly Dictionary<int, SceneData> All = new Dictionary<int, SceneData>();
        private static readonly List<SceneData> Loaded = new List<SceneData>();
        private static readonly List<SceneRequest> Requests = new List<SceneRequest>();
        private static int _nextHandle = 1;

        static SceneRuntime()
        {
            ResourceManager.Ensure();
        }

        internal static SceneData Get(int handle)
        {
            return All.TryGetValue(handle, out SceneData data) ? data : null;
        }

        private static SceneData Create(string name, int buildIndex)
        {
            var data = new SceneData { Handle = _nextHandle++, Name = name, BuildIndex = buildIndex };
            All[data.Handle] = data;
            return data;
        }

        /// <summary>The active scene; the scene the host set EngineLoop.ActiveSceneName to is taken as loaded.</summary>
        internal static SceneData ActiveScene()
        {
            string name = EngineLoop.ActiveSceneName;
            SceneData active = Loaded.FirstOrDefault(s => s.Name == name);
            if (active == null)
            {
                active = Create(name, Loaded.Count == 0 && All.Count == 0 ? 0 : -1);
                Loaded.Add(active);
            }
            return active;
        }

        internal static SceneRequest RequestLoad(string keyOrName, LoadSceneMode mode, bool activateOnLoad)
        {
            ResourceManager.Ensure();
            ActiveScene();
            AssetRegistry.SceneEntry entry = AssetRegistry.FindScene(keyOrName);
            string name = entry?.Name ?? AssetRegistry.SceneNameFromKey(keyOrName ?? "");
            var request = new SceneRequest
            {
                Scene = Create(name, entry?.BuildIndex ?? -1),
                Build = entry?.Build,
                Mode = mode,
                Operation = new AsyncOperation { allowSceneActivation = activateOnLoad },
                CreatedFrame = Time.frameCount,
            };
            Requests.Add(request);
            return request;
        }

        /// <summary>Runs at the start of each frame: loads requested in an earlier frame happen now.</summary>
        internal static void Tick()
        {
            foreach (SceneRequest request in Requests.ToArray())
            {
                if (request.CreatedFrame >= Time.frameCount || !Requests.Contains(request)) continue;
                if (!request.Operation.allowSceneActivation)
                {
                    request.Operation.progress = 0.9f;
                    request.ReadyToActivate = true;
                    continue;
                }
                Requests.Remove(request);
                Activate(request);
                request.Operation.Complete();
            }
        }

        private static void Activate(SceneRequest request)
        {
            SceneData scene = request.Scene;
            if (request.Mode == LoadSceneMode.Single)
            {
                SceneData previous = ActiveScene();
                var names = Loaded.Select(s => s.Name)
                    .Concat(EngineLoop.AllGameObjects.Select(EngineLoop.SceneOf))
                    .Where(n => n != null && n != EngineLoop.DontDestroyOnLoadSceneName)
                    .Distinct()
                    .ToList();
                foreach (string name in names) EngineLoop.UnloadScene(name);
                Loaded.Clear();

                EngineLoop.ActiveSceneName = scene.Name;
                Time.timeSinceLevelLoad = 0f;
                Loaded.Add(scene);
                Build(request);
                SceneManager.RaiseActiveChanged(new Scene(previous.Handle), new Scene(scene.Handle));
            }
            else
            {
                ActiveScene();
                Loaded.Add(scene);
                string active = EngineLoop.ActiveSceneName;
                EngineLoop.ActiveSceneName = scene.Name;
                try
                {
                    Build(request);
                }
                finally
                {
                    EngineLoop.ActiveSceneName = active;
                }
            }
            SceneManager.RaiseLoaded(new Scene(scene.Handle), request.Mode);
        }

        private static void Build(SceneRequest request)
        {
            if (request.Build == null) return;
            try
            {
                request.Build(request.Scene.Name);
            }
            catch (Exception e)
            {
                EngineLoop.ReportException(e);
            }
        }

        internal static void Reset()
        {
            All.Clear();
            Loaded.Clear();
            Requests.Clear();
            SceneManager.ClearEvents();
        }
    }
}
