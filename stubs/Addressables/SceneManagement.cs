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

        public int handle { get { return m_Handle; } }
        public string name { get { return Data?.Name; } }
        public string path { get { return Data?.Path ?? ""; } }
        public int buildIndex { get { return Data?.BuildIndex ?? -1; } }
        public bool isLoaded { get { return Data != null && Data.IsLoaded; } }
        public bool isDirty { get { return false; } }
        public int rootCount { get { return GetRootGameObjects().Length; } }

        public bool IsValid() { return Data != null; }

        public GameObject[] GetRootGameObjects()
        {
            var roots = new List<GameObject>();
            GetRootGameObjects(roots);
            return roots.ToArray();
        }

        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            SceneData data = Data;
            if (data == null || !data.IsLoaded) return;
            rootGameObjects.AddRange(EngineLoop.AllGameObjects.Where(g => EngineLoop.SceneOf(g) == data.Name && ReferenceEquals(g.transform.parent, null)));
        }

        public static bool operator ==(Scene lhs, Scene rhs) { return lhs.m_Handle == rhs.m_Handle; }
        public static bool operator !=(Scene lhs, Scene rhs) { return lhs.m_Handle != rhs.m_Handle; }
        public bool Equals(Scene other) { return m_Handle == other.m_Handle; }
        public override bool Equals(object other) { return other is Scene scene && Equals(scene); }
        public override int GetHashCode() { return m_Handle; }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static int sceneCount { get { return SceneRuntime.LoadedScenes().Count; } }

        public static Scene GetActiveScene() { return new Scene(SceneRuntime.ActiveScene().Handle); }

        public static Scene GetSceneAt(int index)
        {
            List<SceneData> loaded = SceneRuntime.LoadedScenes();
            if (index < 0 || index >= loaded.Count) throw new ArgumentException("Invalid scene index");
            return new Scene(loaded[index].Handle);
        }

        public static Scene GetSceneByName(string name)
        {
            SceneData data = SceneRuntime.LoadedScenes().FirstOrDefault(s => s.Name == name || s.Path == name);
            return new Scene(data?.Handle ?? 0);
        }

        public static bool SetActiveScene(Scene scene)
        {
            SceneData data = scene.Data;
            if (data == null || !data.IsLoaded) return false;
            SceneRuntime.SetActive(data);
            return true;
        }

        /// <summary>Loads the scene during the next frame (as Unity does).</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            SceneRuntime.RequestLoad(sceneName, mode, true);
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            LoadSceneAsync(sceneBuildIndex, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            return SceneRuntime.RequestLoad(sceneName, mode, true).Operation;
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            AssetRegistry.SceneEntry entry = AssetRegistry.FindScene(sceneBuildIndex);
            if (entry == null)
            {
                Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            return SceneRuntime.RequestLoad(entry.Name, mode, true).Operation;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            return SceneRuntime.RequestUnload(SceneRuntime.LoadedScenes().FirstOrDefault(s => s.Name == sceneName || s.Path == sceneName));
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            return SceneRuntime.RequestUnload(scene.Data);
        }

        internal static void RaiseLoaded(Scene scene, LoadSceneMode mode) { sceneLoaded?.Invoke(scene, mode); }
        internal static void RaiseUnloaded(Scene scene) { sceneUnloaded?.Invoke(scene); }
        internal static void RaiseActiveChanged(Scene previous, Scene next) { activeSceneChanged?.Invoke(previous, next); }

        internal static void ClearEvents()
        {
            sceneLoaded = null;
            sceneUnloaded = null;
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

        public Scene Scene { get { return m_Request == null ? default : new Scene(m_Request.Scene.Handle); } }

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
        internal string Path;
        internal int BuildIndex = -1;
        internal bool IsLoaded;
    }

    internal sealed class SceneRequest
    {
        internal SceneData Scene;
        internal Action<string> Build;
        internal LoadSceneMode Mode;
        internal AsyncOperation Operation;
        internal int CreatedFrame;
        internal bool ReadyToActivate;
        internal bool IsUnload;
    }

    /// <summary>The scenes that are loaded, and the loads and unloads waiting for the next frame.</summary>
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

        private static SceneData Create(string name, string path, int buildIndex)
        {
            var data = new SceneData { Handle = _nextHandle++, Name = name, Path = path, BuildIndex = buildIndex };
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
                active = Create(name, "Assets/Scenes/" + name + ".unity", Loaded.Count == 0 && All.Count == 0 ? 0 : -1);
                active.IsLoaded = true;
                Loaded.Add(active);
            }
            return active;
        }

        internal static List<SceneData> LoadedScenes()
        {
            ActiveScene();
            return Loaded.ToList();
        }

        internal static void SetActive(SceneData data)
        {
            SceneData previous = ActiveScene();
            if (ReferenceEquals(previous, data)) return;
            EngineLoop.ActiveSceneName = data.Name;
            SceneManager.RaiseActiveChanged(new Scene(previous.Handle), new Scene(data.Handle));
        }

        internal static SceneRequest RequestLoad(string keyOrName, LoadSceneMode mode, bool activateOnLoad)
        {
            ResourceManager.Ensure();
            ActiveScene();
            AssetRegistry.SceneEntry entry = AssetRegistry.FindScene(keyOrName);
            string name = entry?.Name ?? AssetRegistry.SceneNameFromKey(keyOrName ?? "");
            string path = keyOrName != null && keyOrName.EndsWith(".unity", StringComparison.OrdinalIgnoreCase) ? keyOrName : "Assets/Scenes/" + name + ".unity";
            var request = new SceneRequest
            {
                Scene = Create(name, path, entry?.BuildIndex ?? -1),
                Build = entry?.Build,
                Mode = mode,
                Operation = new AsyncOperation { allowSceneActivation = activateOnLoad },
                CreatedFrame = Time.frameCount,
            };
            Requests.Add(request);
            return request;
        }

        internal static AsyncOperation RequestUnload(SceneData data)
        {
            ResourceManager.Ensure();
            if (data == null || !data.IsLoaded)
            {
                Debug.LogError("Scene to unload is invalid");
                return null;
            }
            if (LoadedScenes().Count <= 1)
            {
                Debug.LogError("Unloading the last loaded scene " + data.Name + ", is not supported. Please use SceneManager.LoadScene()/EditorSceneManager.OpenScene() to switch to another scene.");
                return null;
            }
            var request = new SceneRequest { Scene = data, Operation = new AsyncOperation(), CreatedFrame = Time.frameCount, IsUnload = true };
            Requests.Add(request);
            return request.Operation;
        }

        /// <summary>Runs at the start of each frame: loads and unloads requested in an earlier frame happen now.</summary>
        internal static void Tick()
        {
            foreach (SceneRequest request in Requests.ToArray())
            {
                if (request.CreatedFrame >= Time.frameCount || !Requests.Contains(request)) continue;
                if (request.IsUnload)
                {
                    Requests.Remove(request);
                    Unload(request.Scene);
                    request.Operation.Complete();
                    continue;
                }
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
                List<SceneData> unloaded = Loaded.ToList();
                Loaded.Clear();
                foreach (SceneData old in unloaded) old.IsLoaded = false;
                foreach (SceneData old in unloaded) SceneManager.RaiseUnloaded(new Scene(old.Handle));

                EngineLoop.ActiveSceneName = scene.Name;
                Time.timeSinceLevelLoad = 0f;
                scene.IsLoaded = true;
                Loaded.Add(scene);
                Build(request);
                SceneManager.RaiseActiveChanged(new Scene(previous.Handle), new Scene(scene.Handle));
            }
            else
            {
                ActiveScene();
                scene.IsLoaded = true;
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

        private static void Unload(SceneData scene)
        {
            if (!scene.IsLoaded) return;
            bool wasActive = ReferenceEquals(ActiveScene(), scene);
            EngineLoop.UnloadScene(scene.Name);
            scene.IsLoaded = false;
            Loaded.Remove(scene);
            if (wasActive && Loaded.Count > 0)
            {
                EngineLoop.ActiveSceneName = Loaded[0].Name;
                SceneManager.RaiseActiveChanged(new Scene(scene.Handle), new Scene(Loaded[0].Handle));
            }
            SceneManager.RaiseUnloaded(new Scene(scene.Handle));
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
