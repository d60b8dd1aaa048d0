// Stand-in for the Dialogue System's manager: DialogueManager (static facade), DialogueSystemController, DatabaseManager and the display settings.
using System;
using System.Collections.Generic;
using Stubs.Engine;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PixelCrushers.DialogueSystem
{
    public delegate void TransformDelegate(Transform t);

    public enum ContinueButtonMode
    {
        Never,
        Always,
        Optional,
        OptionalBeforeResponseMenu,
        NotBeforeResponseMenu,
        OptionalForPC,
        NotForPC
    }

    [Serializable]
    public class SubtitleSettings
    {
        public bool showNPCSubtitlesDuringLine = true;
        public bool showPCSubtitlesDuringLine = false;
        public bool skipPCSubtitleAfterResponseMenu = false;
        public float subtitleCharsPerSecond = 30f;
        public float minSubtitleSeconds = 2f;
        public ContinueButtonMode continueButton = ContinueButtonMode.Never;
    }

    [Serializable]
    public class CameraSettings
    {
        /// <summary>The sequence of an entry whose Sequence is blank ({{end}} is the subtitle's reading time).</summary>
        public string defaultSequence = "Delay({{end}})";
        /// <summary>The player's entries use this one instead when it is not blank.</summary>
        public string defaultPlayerSequence = string.Empty;
    }

    [Serializable]
    public class InputSettings
    {
        /// <summary>Show the menu even for a single player response (false: a single response is chosen by itself).</summary>
        public bool alwaysForceResponseMenu = true;
        /// <summary>List responses whose conditions are false, as disabled buttons.</summary>
        public bool includeInvalidEntries = false;
        public float responseTimeout = 0f;
    }

    [Serializable]
    public class DisplaySettings
    {
        /// <summary>The GameObject holding the dialogue UI (an AbstractDialogueUI / IDialogueUI).</summary>
        public GameObject dialogueUI;
        public SubtitleSettings subtitleSettings = new SubtitleSettings();
        public CameraSettings cameraSettings = new CameraSettings();
        public InputSettings inputSettings = new InputSettings();
    }

    /// <summary>The Dialogue System's clock: realtime by default, so time scale does not stop conversations.</summary>
    public static class DialogueTime
    {
        /// <summary>
        /// This stub's TimeMode has only Realtime, unlike the library, which also has Gameplay and
        /// Custom. So time and deltaTime here always use unscaled realtime, and their Time.time and
        /// Time.deltaTime branches are never taken.
        /// </summary>
        public enum TimeMode { Realtime }

        public static TimeMode mode = TimeMode.Realtime;

        public static float time { get { return mode == TimeMode.Realtime ? Time.realtimeSinceStartup : Time.time; } }

        public static float deltaTime { get { return mode == TimeMode.Realtime ? Time.unscaledDeltaTime : Time.deltaTime; } }

        static DialogueTime()
        {
            EngineLoop.OnReset += () => { mode = TimeMode.Realtime; };
        }
    }

    /// <summary>The loaded databases, merged into the master database, and their Lua tables.</summary>
    public class DatabaseManager
    {
        private readonly List<DialogueDatabase> m_loadedDatabases = new List<DialogueDatabase>();

        public DatabaseManager(DialogueDatabase defaultDatabase = null)
        {
            masterDatabase = ScriptableObject.CreateInstance<DialogueDatabase>();
            masterDatabase.name = "Master Database";
            this.defaultDatabase = defaultDatabase;
        }

        public DialogueDatabase masterDatabase { get; private set; }

        /// <summary>The database the Dialogue Manager starts with (its initial database).</summary>
        public DialogueDatabase defaultDatabase { get; set; }

        public List<DialogueDatabase> loadedDatabases { get { return m_loadedDatabases; } }

        /// <summary>Loads a database: its conversations join the master database and its variables and assets the Lua tables.</summary>
        public void Add(DialogueDatabase database)
        {
            if (database == null || m_loadedDatabases.Contains(database)) return;
            m_loadedDatabases.Add(database);
            masterDatabase.Add(database);
            if (database == defaultDatabase || m_loadedDatabases.Count == 1) masterDatabase.emphasisSettings = database.emphasisSettings;
            DialogueLua.AddChatMapperVariables(database);
        }

        /// <summary>Unloads a database: its assets leave the master database. Lua values already set are kept.</summary>
        public void Remove(DialogueDatabase database)
        {
            if (database == null || !m_loadedDatabases.Remove(database)) return;
            masterDatabase.Clear();
            foreach (DialogueDatabase loaded in m_loadedDatabases) masterDatabase.Add(loaded);
        }

        /// <summary>RevertToDefault unloads all but the default database; both options reset the Lua tables to the initial values.</summary>
        public void Reset(DatabaseResetOptions databaseResetOptions = DatabaseResetOptions.RevertToDefault)
        {
            if (databaseResetOptions == DatabaseResetOptions.RevertToDefault)
            {
                m_loadedDatabases.Clear();
                if (defaultDatabase != null) m_loadedDatabases.Add(defaultDatabase);
            }
            masterDatabase.Clear();
            foreach (DialogueDatabase loaded in m_loadedDatabases) masterDatabase.Add(loaded);
            DialogueLua.ResetTables(m_loadedDatabases);
        }
    }

    /// <summary>
    /// The Dialogue Manager component: holds the databases, the dialogue UI and the active conversation.
    /// A host adds it to a GameObject, sets initialDatabase and displaySettings.dialogueUI (or puts the UI in its children).
    /// </summary>
    public class DialogueSystemController : MonoBehaviour
    {
        public DialogueDatabase initialDatabase;
        public DisplaySettings displaySettings = new DisplaySettings();
        public bool allowSimultaneousConversations = false;
        public bool interruptActiveConversations = false;
        public bool dontDestroyOnLoad = true;
        public bool allowOnlyOneInstance = true;

        public event TransformDelegate conversationStarted;
        public event TransformDelegate conversationEnded;
        public event Action stoppingAllConversations;

        private DatabaseManager m_databaseManager;
        private IDialogueUI m_dialogueUI;
        private ConversationController m_conversationController;
        private bool m_duplicate;

        private void Awake()
        {
            if (allowOnlyOneInstance && DialogueManager.instanceIfAny != null && DialogueManager.instanceIfAny != this)
            {
                m_duplicate = true;
                Destroy(gameObject);
                return;
            }
            DialogueManager.SetInstance(this);
            if (dontDestroyOnLoad && transform.parent == null) DontDestroyOnLoad(gameObject);
            EnsureDatabases();
        }

        private void OnDestroy()
        {
            if (m_duplicate) return;
            if (m_conversationController != null && m_conversationController.isActive) m_conversationController.Close();
            DialogueManager.ClearInstance(this);
        }

        private void EnsureDatabases()
        {
            if (m_databaseManager == null) m_databaseManager = new DatabaseManager(initialDatabase);
            if (initialDatabase != null && m_databaseManager.defaultDatabase != initialDatabase && !m_databaseManager.loadedDatabases.Contains(initialDatabase))
            {
                m_databaseManager.defaultDatabase = initialDatabase;
            }
            if (initialDatabase != null && !m_databaseManager.loadedDatabases.Contains(initialDatabase))
            {
                m_databaseManager.Add(initialDatabase);
            }
        }

        public DatabaseManager databaseManager
        {
            get
            {
                EnsureDatabases();
                return m_databaseManager;
            }
        }

        public DialogueDatabase masterDatabase { get { return databaseManager.masterDatabase; } }

        /// <summary>The dialogue UI: the one set here, else displaySettings.dialogueUI's, else one in the children, else one in the scene.</summary>
        public IDialogueUI dialogueUI
        {
            get
            {
                if (m_dialogueUI is Object uiObject && uiObject == null) m_dialogueUI = null;
                if (m_dialogueUI == null)
                {
                    AbstractDialogueUI found = null;
                    if (displaySettings != null && displaySettings.dialogueUI != null)
                    {
                        found = displaySettings.dialogueUI.GetComponent<AbstractDialogueUI>() ?? displaySettings.dialogueUI.GetComponentInChildren<AbstractDialogueUI>(true);
                    }
                    if (found == null) found = GetComponentInChildren<AbstractDialogueUI>(true);
                    if (found == null) found = FindObjectOfType<AbstractDialogueUI>();
                    m_dialogueUI = found;
                }
                return m_dialogueUI;
            }
            set { m_dialogueUI = value; }
        }

        public StandardDialogueUI standardDialogueUI
        {
            get { return dialogueUI as StandardDialogueUI; }
            set { m_dialogueUI = value; }
        }

        public bool isConversationActive { get { return m_conversationController != null && m_conversationController.isActive; } }
        public bool IsConversationActive { get { return isConversationActive; } }

        public ConversationController conversationController { get { return isConversationActive ? m_conversationController : null; } }
        public ConversationModel conversationModel { get { return conversationController != null ? conversationController.conversationModel : null; } }
        public ConversationView conversationView { get { return conversationController != null ? conversationController.conversationView : null; } }
        public ConversationState currentConversationState { get { return conversationController != null ? conversationController.currentState : null; } }

        public Transform currentActor { get; private set; }
        public Transform currentConversant { get; private set; }
        public string lastConversationStarted { get; private set; }

        public void StartConversation(string title) { StartConversation(title, null, null, -1); }

        /// <summary>Starts the conversation with this title at its START entry, or at initialDialogueEntryID when that is not -1.</summary>
        public void StartConversation(string title, Transform actor, Transform conversant, int initialDialogueEntryID)
        {
            if (isConversationActive && !allowSimultaneousConversations)
            {
                if (!interruptActiveConversations)
                {
                    Debug.LogWarning("Dialogue System: Another conversation is already active. Not starting '" + title + "'.");
                    return;
                }
                StopConversation();
            }
            var model = new ConversationModel(masterDatabase, title, actor, conversant, initialDialogueEntryID);
            if (!model.hasValidEntry)
            {
                Debug.LogWarning("Dialogue System: Conversation '" + title + "' has no valid entry to start at.");
                return;
            }
            IDialogueUI ui = dialogueUI;
            if (ui == null)
            {
                Debug.LogError("Dialogue System: No dialogue UI is assigned. Can't start conversation '" + title + "'.");
                return;
            }
            Sequencer sequencer = gameObject.AddComponent<Sequencer>();
            ConversationView view = gameObject.AddComponent<ConversationView>();
            view.Initialize(ui, sequencer, displaySettings);
            currentActor = actor;
            currentConversant = conversant;
            lastConversationStarted = title;
            DialogueLua.SetVariable("Actor", model.actorInfo != null ? model.actorInfo.nameInDatabase : string.Empty);
            DialogueLua.SetVariable("Conversant", model.conversantInfo != null ? model.conversantInfo.nameInDatabase : string.Empty);
            m_conversationController = new ConversationController();
            m_conversationController.Initialize(model, view, displaySettings.inputSettings.alwaysForceResponseMenu, OnEndConversation);
            InformParticipants("OnConversationStart", actor, conversant);
            conversationStarted?.Invoke(actor);
            m_conversationController.Begin();
        }

        private void OnEndConversation(ConversationController controller)
        {
            if (controller != m_conversationController) return;
            Transform actor = currentActor;
            Transform conversant = currentConversant;
            m_conversationController = null;
            InformParticipants("OnConversationEnd", actor, conversant);
            conversationEnded?.Invoke(actor);
        }

        private void InformParticipants(string message, Transform actor, Transform conversant)
        {
            var informed = new List<GameObject>();
            foreach (GameObject go in new[] { gameObject, actor != null ? actor.gameObject : null, conversant != null ? conversant.gameObject : null })
            {
                if (go == null || informed.Contains(go)) continue;
                informed.Add(go);
                go.SendMessage(message, actor, SendMessageOptions.DontRequireReceiver);
            }
        }

        public void StopConversation()
        {
            if (m_conversationController != null) m_conversationController.Close();
        }

        /// <summary>Raises stoppingAllConversations, then stops the active conversation.</summary>
        public void StopAllConversations()
        {
            stoppingAllConversations?.Invoke();
            StopConversation();
        }

        /// <summary>Shows or hides the dialogue panels of the active conversation (the panels that were open come back).</summary>
        public void SetDialoguePanel(bool show, bool immediate = false)
        {
            if (dialogueUI is StandardDialogueUI standard) standard.SetDialoguePanelVisible(show, immediate);
        }
    }

    /// <summary>Static access to the Dialogue Manager in the scene.</summary>
    public static class DialogueManager
    {
        private static DialogueSystemController m_instance;

        static DialogueManager()
        {
            EngineLoop.OnReset += () => { m_instance = null; };
        }

        internal static DialogueSystemController instanceIfAny { get { return m_instance != null ? m_instance : null; } }

        internal static void SetInstance(DialogueSystemController controller) { m_instance = controller; }

        internal static void ClearInstance(DialogueSystemController controller)
        {
            if (ReferenceEquals(m_instance, controller)) m_instance = null;
        }

        public static DialogueSystemController instance
        {
            get
            {
                if (m_instance == null) m_instance = Object.FindObjectOfType<DialogueSystemController>();
                return m_instance;
            }
        }

        public static DialogueSystemController Instance { get { return instance; } }

        public static bool hasInstance { get { return instance != null; } }

        public static DialogueDatabase masterDatabase { get { return hasInstance ? instance.masterDatabase : null; } }

        public static DatabaseManager databaseManager { get { return hasInstance ? instance.databaseManager : null; } }
        public static DatabaseManager DatabaseManager { get { return databaseManager; } }

        public static bool isConversationActive { get { return hasInstance && instance.isConversationActive; } }
        public static bool IsConversationActive { get { return isConversationActive; } }

        public static ConversationState currentConversationState { get { return hasInstance ? instance.currentConversationState : null; } }
        public static ConversationController conversationController { get { return hasInstance ? instance.conversationController : null; } }
        public static ConversationModel conversationModel { get { return hasInstance ? instance.conversationModel : null; } }
        public static ConversationModel ConversationModel { get { return conversationModel; } }
        public static ConversationView conversationView { get { return hasInstance ? instance.conversationView : null; } }

        public static StandardDialogueUI standardDialogueUI
        {
            get { return hasInstance ? instance.standardDialogueUI : null; }
            set { if (hasInstance) instance.standardDialogueUI = value; }
        }

        public static void StartConversation(string title) { if (hasInstance) instance.StartConversation(title); }

        public static void StartConversation(string title, Transform actor, Transform conversant, int initialDialogueEntryID)
        {
            if (hasInstance) instance.StartConversation(title, actor, conversant, initialDialogueEntryID);
        }

        public static void StopAllConversations() { if (hasInstance) instance.StopAllConversations(); }

        public static void SetDialoguePanel(bool show, bool immediate = false) { if (hasInstance) instance.SetDialoguePanel(show, immediate); }
    }
}
