// Stand-in for PixelCrushers.SaveSystem: records the savers' data into slots through the storer, loads scenes and applies the data.
using System;
using System.Collections;
using System.Collections.Generic;
using Stubs.Engine;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PixelCrushers
{
    public delegate void SceneLoadedDelegate(string sceneName, int sceneIndex);

    /// <summary>
    /// The Save System. Savers register while enabled. SaveToSlot records every saver's data into
    /// currentSavedGameData and hands it to storer; LoadFromSlot reads a slot back and loads its scene;
    /// LoadScene keeps the current data across a scene change. A scene change runs the scene's
    /// SceneTransitionManager (LeaveScene, OnLoading, EnterScene) around SceneManager.LoadSceneAsync.
    /// The component keeps itself across scene loads and runs the coroutines; if the scene has none,
    /// the first call that needs it creates one.
    ///
    /// Events, in order: saveStarted, saveEnded for a save; loadStarted (slot loads only), then
    /// sceneLoaded (raised by every scene load, after the new scene's Awake/OnEnable), then, a frame
    /// later, saveDataApplied, then EnterScene, then loadEnded (slot loads only).
    /// </summary>
    public class SaveSystem : MonoBehaviour
    {
        public const int NoSceneIndex = -1;

        /// <summary>The PlayerPrefs key SaveToSlot writes the slot number to.</summary>
        public const string LastSavedGameSlotPlayerPrefsKey = "savedgame_lastSlotNum";

        [Tooltip("Saved games record the current scene; loading one loads that scene.")]
        [SerializeField] private bool m_saveCurrentScene = true;

        [Tooltip("Frames to wait after a scene has loaded before applying the saved data (lets Start run).")]
        [SerializeField] private int m_framesToWaitBeforeApplyData = 1;

        [SerializeField] private bool m_debug;

        private static SaveSystem m_instance;
        private static bool m_isQuitting;
        private static SavedGameDataStorer m_storer;
        private static SceneTransitionManager m_sceneTransitionManager;
        private static SavedGameData m_savedGameData = new SavedGameData();
        private static readonly List<Saver> m_savers = new List<Saver>();
        private static int m_version;
        private static bool m_isLoading;

        public static event SceneLoadedDelegate sceneLoaded;
        public static event Action saveStarted;
        public static event Action saveEnded;
        public static event Action loadStarted;
        public static event Action loadEnded;
        public static event Action saveDataApplied;

        static SaveSystem()
        {
            EngineLoop.OnReset += ResetStatics;
        }

        private static void ResetStatics()
        {
            SceneManager.sceneLoaded -= OnUnitySceneLoaded;
            m_instance = null;
            m_isQuitting = false;
            m_storer = null;
            m_sceneTransitionManager = null;
            m_savedGameData = new SavedGameData();
            m_savers.Clear();
            m_version = 0;
            m_isLoading = false;
            FromLoadSlot = false;
            sceneLoaded = null;
            saveStarted = null;
            saveEnded = null;
            loadStarted = null;
            loadEnded = null;
            saveDataApplied = null;
        }

        /// <summary>The Save System component: the one in the scene, or a new one on a GameObject of its own.</summary>
        public static SaveSystem instance
        {
            get
            {
                if (m_instance == null && !m_isQuitting)
                {
                    m_instance = FindObjectOfType<SaveSystem>();
                    if (m_instance == null)
                    {
                        var go = new GameObject("Save System");
                        m_instance = go.AddComponent<SaveSystem>();
                    }
                }
                return m_instance;
            }
        }

        /// <summary>The storer on the Save System's GameObject, else the first in the scene, else a new DiskSavedGameDataStorer.</summary>
        public static SavedGameDataStorer storer
        {
            get
            {
                if (m_storer == null && !m_isQuitting)
                {
                    SaveSystem system = instance;
                    m_storer = system == null ? null : system.GetComponent<SavedGameDataStorer>();
                    if (m_storer == null) m_storer = FindObjectOfType<SavedGameDataStorer>();
                    if (m_storer == null && system != null)
                    {
                        m_storer = system.gameObject.AddComponent<DiskSavedGameDataStorer>();
                    }
                }
                return m_storer;
            }
            set { m_storer = value; }
        }

        /// <summary>The transition manager on the Save System's GameObject, else the first in the scene; null if none.</summary>
        public static SceneTransitionManager sceneTransitionManager
        {
            get
            {
                if (m_sceneTransitionManager == null)
                {
                    SaveSystem system = m_instance;
                    m_sceneTransitionManager = system == null ? null : system.GetComponentInChildren<SceneTransitionManager>();
                    if (m_sceneTransitionManager == null) m_sceneTransitionManager = FindObjectOfType<SceneTransitionManager>();
                }
                return m_sceneTransitionManager;
            }
            set { m_sceneTransitionManager = value; }
        }

        /// <summary>The data recorded or loaded last; savers' data is kept here across scene changes.</summary>
        public static SavedGameData currentSavedGameData
        {
            get
            {
                if (m_savedGameData == null) m_savedGameData = new SavedGameData();
                return m_savedGameData;
            }
            set { m_savedGameData = value; }
        }

        /// <summary>True from LoadFromSlot until that load has finished (the project's addition).</summary>
        public static bool FromLoadSlot { get; set; }

        /// <summary>True while a scene load started by the Save System runs.</summary>
        public static bool isLoadingScene { get { return m_isLoading; } }

        public static string currentSceneName { get { return SceneManager.GetActiveScene().name; } }

        public static int currentSceneIndex { get { return SceneManager.GetActiveScene().buildIndex; } }

        public static bool saveCurrentScene
        {
            get { return instance == null || instance.m_saveCurrentScene; }
            set { if (instance != null) instance.m_saveCurrentScene = value; }
        }

        public static int framesToWaitBeforeApplyData
        {
            get { return instance == null ? 1 : instance.m_framesToWaitBeforeApplyData; }
            set { if (instance != null) instance.m_framesToWaitBeforeApplyData = value; }
        }

        public static bool debug
        {
            get { return m_instance != null && m_instance.m_debug; }
            set { if (instance != null) instance.m_debug = value; }
        }

        // ---- component messages ----

        private void Awake()
        {
            if (m_instance == null || m_instance == this)
            {
                m_instance = this;
                if (transform.parent != null) transform.SetParent(null);
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                // Only one Save System: a second component removes itself, not its GameObject.
                Destroy(this);
            }
        }

        private void OnEnable()
        {
            SceneManager.sceneLoaded -= OnUnitySceneLoaded;
            SceneManager.sceneLoaded += OnUnitySceneLoaded;
        }

        private void OnDisable()
        {
            if (m_instance == this) SceneManager.sceneLoaded -= OnUnitySceneLoaded;
        }

        private void OnDestroy()
        {
            if (m_instance == this) m_instance = null;
        }

        private void OnApplicationQuit()
        {
            m_isQuitting = true;
        }

        private static void OnUnitySceneLoaded(Scene scene, LoadSceneMode mode)
        {
            sceneLoaded?.Invoke(scene.name, scene.buildIndex);
        }

        // ---- savers ----

        public static void RegisterSaver(Saver saver)
        {
            if (ReferenceEquals(saver, null) || m_savers.Contains(saver)) return;
            m_savers.Add(saver);
        }

        public static void UnregisterSaver(Saver saver)
        {
            m_savers.Remove(saver);
        }

        private static int GetSaverSceneIndex(Saver saver)
        {
            if (saver.saveAcrossSceneChanges) return NoSceneIndex;
            return currentSceneIndex;
        }

        /// <summary>Starts a new, empty saved game (savers keep their state until new data is applied).</summary>
        public static void ClearSavedGameData()
        {
            m_savedGameData = new SavedGameData();
        }

        /// <summary>Records every registered saver's data (and the current scene) into currentSavedGameData.</summary>
        public static SavedGameData RecordSavedGameData()
        {
            SavedGameData data = currentSavedGameData;
            data.version = m_version;
            data.sceneName = currentSceneName;
            foreach (Saver saver in m_savers.ToArray())
            {
                if (saver == null) continue;
                try
                {
                    data.SetData(saver.key, GetSaverSceneIndex(saver), saver.RecordData());
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return data;
        }

        /// <summary>Makes the data current and applies it to every registered saver, then raises saveDataApplied.</summary>
        public static void ApplySavedGameData(SavedGameData savedGameData)
        {
            if (savedGameData == null) return;
            m_savedGameData = savedGameData;
            Saver[] snapshot = m_savers.ToArray();
            for (int i = snapshot.Length - 1; i >= 0; i--)
            {
                Saver saver = snapshot[i];
                if (saver == null || !m_savers.Contains(saver)) continue;
                try
                {
                    saver.ApplyData(savedGameData.GetData(saver.key));
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            saveDataApplied?.Invoke();
        }

        /// <summary>Tells every saver that the scene is about to change.</summary>
        public static void BeforeSceneChange()
        {
            foreach (Saver saver in m_savers.ToArray())
            {
                if (saver == null) continue;
                try
                {
                    saver.OnBeforeSceneChange();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        // ---- slots ----

        public static bool HasSavedGameInSlot(int slotNumber)
        {
            SavedGameDataStorer s = storer;
            return s != null && s.HasDataInSlot(slotNumber);
        }

        public static void DeleteSavedGameInSlot(int slotNumber)
        {
            SavedGameDataStorer s = storer;
            if (s != null) s.DeleteSavedGameData(slotNumber);
        }

        /// <summary>Saves the current game to the slot; the data is recorded and stored on the next frame.</summary>
        public static void SaveToSlot(int slotNumber)
        {
            SaveSystem system = instance;
            if (system == null) return;
            system.StartCoroutine(SaveToSlotCoroutine(slotNumber));
        }

        /// <summary>The same save as SaveToSlot, to be yielded by the caller's coroutine (the project's addition).</summary>
        public static IEnumerator AsyncSaveToSlot(int slotNumber)
        {
            return SaveToSlotCoroutine(slotNumber);
        }

        private static IEnumerator SaveToSlotCoroutine(int slotNumber)
        {
            saveStarted?.Invoke();
            yield return null;
            PlayerPrefs.SetInt(LastSavedGameSlotPlayerPrefsKey, slotNumber);
            SavedGameDataStorer s = storer;
            if (s != null) yield return s.StoreSavedGameDataAsync(slotNumber, RecordSavedGameData());
            saveEnded?.Invoke();
        }

        /// <summary>Saves the current game to the slot at once.</summary>
        public static void SaveToSlotImmediate(int slotNumber)
        {
            saveStarted?.Invoke();
            PlayerPrefs.SetInt(LastSavedGameSlotPlayerPrefsKey, slotNumber);
            SavedGameDataStorer s = storer;
            if (s != null) s.StoreSavedGameData(slotNumber, RecordSavedGameData());
            saveEnded?.Invoke();
        }

        /// <summary>Loads the game saved in the slot: its scene, then its data. FromLoadSlot is true until it is done.</summary>
        public static void LoadFromSlot(int slotNumber)
        {
            if (!HasSavedGameInSlot(slotNumber))
            {
                Debug.LogWarning("Save System: LoadFromSlot(" + slotNumber + ") but there is no saved game in this slot.");
                return;
            }
            SaveSystem system = instance;
            if (system == null) return;
            FromLoadSlot = true;
            system.StartCoroutine(LoadFromSlotCoroutine(slotNumber));
        }

        private static IEnumerator LoadFromSlotCoroutine(int slotNumber)
        {
            loadStarted?.Invoke();
            SavedGameDataStorer s = storer;
            yield return s.RetrieveSavedGameDataAsync(slotNumber);
            SavedGameData savedGameData = s.retrievedSavedGameData;
            if (savedGameData == null)
            {
                Debug.LogWarning("Save System: LoadFromSlot(" + slotNumber + ") could not read the saved game.");
            }
            else
            {
                yield return LoadGameCoroutine(savedGameData);
            }
            FromLoadSlot = false;
            loadEnded?.Invoke();
        }

        private static IEnumerator LoadGameCoroutine(SavedGameData savedGameData)
        {
            if (savedGameData.version != m_version)
            {
                Debug.LogWarning("Save System: The saved game's version (" + savedGameData.version + ") differs from the current version (" + m_version + ").");
            }
            if (saveCurrentScene && !string.IsNullOrEmpty(savedGameData.sceneName))
            {
                yield return LoadSceneCoroutine(savedGameData, savedGameData.sceneName);
            }
            else
            {
                ApplySavedGameData(savedGameData);
            }
        }

        /// <summary>Changes to a scene ("scene" or "scene@spawnpoint"), keeping the savers' current data across the change.</summary>
        public static void LoadScene(string sceneNameAndSpawnpoint)
        {
            if (string.IsNullOrEmpty(sceneNameAndSpawnpoint)) return;
            string sceneName = sceneNameAndSpawnpoint;
            int at = sceneNameAndSpawnpoint.IndexOf('@');
            if (at >= 0) sceneName = sceneNameAndSpawnpoint.Substring(0, at);
            SaveSystem system = instance;
            if (system == null) return;
            SavedGameData data = RecordSavedGameData();
            foreach (Saver saver in m_savers.ToArray())
            {
                if (saver != null && !saver.saveAcrossSceneChanges) data.DeleteData(saver.key);
            }
            data.sceneName = sceneName;
            system.StartCoroutine(LoadSceneCoroutine(data, sceneName));
        }

        private static IEnumerator LoadSceneCoroutine(SavedGameData savedGameData, string sceneName)
        {
            m_isLoading = true;
            if (debug) Debug.Log("Save System: Loading scene " + sceneName);
            m_savedGameData = savedGameData;
            BeforeSceneChange();

            SceneTransitionManager leaving = sceneTransitionManager;
            if (leaving != null) yield return leaving.LeaveScene(sceneName);

            AsyncOperation load = SceneManager.LoadSceneAsync(sceneName);
            if (load != null)
            {
                while (!load.isDone)
                {
                    if (leaving != null) leaving.OnLoading(load.progress);
                    yield return null;
                }
            }
            if (leaving != null) leaving.OnLoading(1f);

            int frames = framesToWaitBeforeApplyData;
            for (int i = 0; i < frames; i++) yield return null;

            ApplySavedGameData(savedGameData);

            SceneTransitionManager entering = sceneTransitionManager;
            if (entering != null) yield return entering.EnterScene();
            m_isLoading = false;
        }

        // ---- serialization ----

        /// <summary>The data as JSON, by JsonUtility's rules.</summary>
        public static string Serialize(object data)
        {
            if (data == null) return string.Empty;
            return JsonUtility.ToJson(data);
        }

        /// <summary>An object read from JSON by JsonUtility's rules; with data given, that object is filled and returned.</summary>
        public static T Deserialize<T>(string s, T data = default(T))
        {
            if (data == null || typeof(T).IsValueType) return string.IsNullOrEmpty(s) ? default(T) : JsonUtility.FromJson<T>(s);
            if (!string.IsNullOrEmpty(s)) JsonUtility.FromJsonOverwrite(s, data);
            return data;
        }
    }
}
