// Stand-in for PixelCrushers.SavedGameData: the saved game's version, scene name and one data string per saver key.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PixelCrushers
{
    /// <summary>
    /// Holds the data of a saved game. The records are kept in a serialized list (field names as the
    /// library writes them: m_version, m_sceneName, m_list), so JsonUtility round-trips it as it is.
    /// </summary>
    [Serializable]
    public class SavedGameData : ISerializationCallbackReceiver
    {
        [Serializable]
        public class SaveRecord
        {
            public string key;
            public int sceneIndex;
            public string data;

            public SaveRecord() { }

            public SaveRecord(string key, int sceneIndex, string data)
            {
                this.key = key;
                this.sceneIndex = sceneIndex;
                this.data = data;
            }
        }

        [SerializeField] private int m_version = 0;
        [SerializeField] private string m_sceneName = string.Empty;
        [SerializeField] private List<SaveRecord> m_list = new List<SaveRecord>();

        public int version
        {
            get { return m_version; }
            set { m_version = value; }
        }

        public string sceneName
        {
            get { return m_sceneName; }
            set { m_sceneName = value; }
        }

        private List<SaveRecord> Records
        {
            get
            {
                if (m_list == null) m_list = new List<SaveRecord>();
                return m_list;
            }
        }

        private SaveRecord Find(string key)
        {
            foreach (SaveRecord record in Records)
            {
                if (record != null && record.key == key) return record;
            }
            return null;
        }

        /// <summary>The data saved under the key, or null if there is none.</summary>
        public string GetData(string key)
        {
            SaveRecord record = Find(key);
            return record == null ? null : record.data;
        }

        public void SetData(string key, int sceneIndex, string data)
        {
            SaveRecord record = Find(key);
            if (record == null)
            {
                Records.Add(new SaveRecord(key, sceneIndex, data));
            }
            else
            {
                record.sceneIndex = sceneIndex;
                record.data = data;
            }
        }

        public void SetData(string key, string data) { SetData(key, SaveSystem.NoSceneIndex, data); }

        public void DeleteData(string key) { Records.RemoveAll(r => r != null && r.key == key); }

        public void OnBeforeSerialize()
        {
            Records.RemoveAll(r => r == null);
        }

        public void OnAfterDeserialize()
        {
            Records.RemoveAll(r => r == null || r.key == null);
        }
    }
}
