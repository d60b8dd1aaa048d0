// Stand-in for PixelCrushers.Saver: a component whose data the Save System records and applies under its key.
using UnityEngine;

namespace PixelCrushers
{
    /// <summary>
    /// Registers with SaveSystem while enabled. SaveSystem calls RecordData when it saves (or changes
    /// scene) and ApplyData with the string saved under key when it loads.
    /// </summary>
    public abstract class Saver : MonoBehaviour
    {
        [Tooltip("Save data under this key. If blank, use the GameObject's name.")]
        [SerializeField] private string m_key;

        [Tooltip("Append the saver type's name to the key.")]
        [SerializeField] private bool m_appendSaverTypeToKey;

        [Tooltip("Keep this saver's data when changing scenes, to restore it on return.")]
        [SerializeField] private bool m_saveAcrossSceneChanges = true;

        [Tooltip("Apply the current saved data to this saver in Start.")]
        [SerializeField] private bool m_restoreStateOnStart;

        protected string _internalKeyValue;

        /// <summary>The key the data is saved under: the key set, else the GameObject's name without "(Clone)".</summary>
        public virtual string key
        {
            get
            {
                if (string.IsNullOrEmpty(_internalKeyValue))
                {
                    _internalKeyValue = !string.IsNullOrEmpty(m_key) ? m_key : OmitCloneFromName(gameObject != null ? gameObject.name : name);
                    if (m_appendSaverTypeToKey)
                    {
                        string typeName = GetType().Name;
                        if (typeName.EndsWith("Saver")) typeName = typeName.Substring(0, typeName.Length - "Saver".Length);
                        _internalKeyValue += typeName;
                    }
                }
                return _internalKeyValue;
            }
            set
            {
                m_key = value;
                _internalKeyValue = value;
            }
        }

        public bool saveAcrossSceneChanges
        {
            get { return m_saveAcrossSceneChanges; }
            set { m_saveAcrossSceneChanges = value; }
        }

        private static string OmitCloneFromName(string s)
        {
            return string.IsNullOrEmpty(s) ? s : s.Replace("(Clone)", string.Empty).Trim();
        }

        public virtual void Awake()
        {
        }

        public virtual void Start()
        {
            if (m_restoreStateOnStart) ApplyDataImmediate();
        }

        public virtual void OnEnable()
        {
            SaveSystem.RegisterSaver(this);
        }

        public virtual void OnDisable()
        {
            SaveSystem.UnregisterSaver(this);
        }

        public virtual void OnDestroy()
        {
        }

        /// <summary>Returns this saver's state as a string.</summary>
        public abstract string RecordData();

        /// <summary>Restores this saver's state from a string RecordData returned (null if nothing was saved).</summary>
        public abstract void ApplyData(string s);

        /// <summary>Applies the data the current saved game holds under this saver's key, if any.</summary>
        public virtual void ApplyDataImmediate()
        {
            string data = SaveSystem.currentSavedGameData.GetData(key);
            if (!string.IsNullOrEmpty(data)) ApplyData(data);
        }

        /// <summary>Called before SaveSystem changes scene.</summary>
        public virtual void OnBeforeSceneChange()
        {
        }
    }
}
