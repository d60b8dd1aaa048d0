// Stand-in for PixelCrushers.DiskSavedGameDataStorer: saved games as files on disk plus a file listing each slot's scene.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace PixelCrushers
{
    /// <summary>
    /// Writes each slot's SavedGameData (JSON, through SaveSystem.Serialize) to save_N.dat and a
    /// summary of the slots to saveinfo.dat, both under GetBasePath(). The encryption settings are
    /// held as set but not applied: files are written as plain text.
    /// </summary>
    public class DiskSavedGameDataStorer : SavedGameDataStorer
    {
        /// <summary>Where the files go (the project's names for the values).</summary>
        public enum BasePath
        {
            PersistentData,
            DataPath,
            CustomPath
        }

        [Serializable]
        protected class SavedGameInfo
        {
            public string sceneName;

            public SavedGameInfo() { }

            public SavedGameInfo(string sceneName)
            {
                this.sceneName = sceneName;
            }
        }

        [Serializable]
        private class SavedGameInfoFile
        {
            public List<SavedGameInfo> slots = new List<SavedGameInfo>();
        }

        [Tooltip("Where to store the saved game files.")]
        public BasePath storeSaveFilesIn = BasePath.PersistentData;

        [Tooltip("The folder used when storeSaveFilesIn is CustomPath.")]
        public string customPath;

        public bool debug;

        protected List<SavedGameInfo> m_savedGameInfo = new List<SavedGameInfo>();

        public virtual void Start()
        {
            LoadSavedGameInfoFromFile();
        }

        protected virtual string GetBasePath()
        {
            switch (storeSaveFilesIn)
            {
                case BasePath.DataPath:
                    return Application.dataPath;
                case BasePath.CustomPath:
                    return customPath;
                default:
                    return Application.persistentDataPath;
            }
        }

        public virtual string GetSaveGameFilename(int slotNumber)
        {
            return GetBasePath() + "/save_" + slotNumber + ".dat";
        }

        public virtual string GetSavedGameInfoFilename()
        {
            return GetBasePath() + "/saveinfo.dat";
        }

        /// <summary>True if the summary file exists; makes sure its folder exists.</summary>
        protected virtual bool VerifySavedGameInfoFile(string saveInfoFilename)
        {
            if (string.IsNullOrEmpty(saveInfoFilename)) return false;
            string folder = Path.GetDirectoryName(saveInfoFilename);
            if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
            return File.Exists(saveInfoFilename);
        }

        public virtual void LoadSavedGameInfoFromFile()
        {
            m_savedGameInfo.Clear();
            string filename = GetSavedGameInfoFilename();
            if (!VerifySavedGameInfoFile(filename)) return;
            try
            {
                var info = SaveSystem.Deserialize<SavedGameInfoFile>(File.ReadAllText(filename));
                if (info != null && info.slots != null) m_savedGameInfo.AddRange(info.slots);
            }
            catch (Exception e)
            {
                Debug.LogError("Save System: DiskSavedGameDataStorer - Error reading file: " + filename + " (" + e.Message + ")");
            }
        }

        protected virtual void WriteSavedGameInfoToDisk()
        {
            string filename = GetSavedGameInfoFilename();
            var info = new SavedGameInfoFile();
            info.slots.AddRange(m_savedGameInfo);
            WriteStringToFile(filename, SaveSystem.Serialize(info));
        }

        /// <summary>Records the slot's scene in the summary (null data clears the slot) and writes the summary.</summary>
        public virtual void UpdateSavedGameInfoToFile(int slotNumber, SavedGameData savedGameData)
        {
            for (int i = m_savedGameInfo.Count; i <= slotNumber; i++) m_savedGameInfo.Add(new SavedGameInfo(string.Empty));
            m_savedGameInfo[slotNumber].sceneName = savedGameData == null ? string.Empty : savedGameData.sceneName;
            WriteSavedGameInfoToDisk();
        }

        public override bool HasDataInSlot(int slotNumber)
        {
            return 0 <= slotNumber && slotNumber < m_savedGameInfo.Count
                && !string.IsNullOrEmpty(m_savedGameInfo[slotNumber].sceneName)
                && File.Exists(GetSaveGameFilename(slotNumber));
        }

        public override void StoreSavedGameData(int slotNumber, SavedGameData savedGameData)
        {
            string filename = GetSaveGameFilename(slotNumber);
            if (debug) Debug.Log("Save System: DiskSavedGameDataStorer - Saving " + filename);
            WriteStringToFile(filename, SaveSystem.Serialize(savedGameData));
            UpdateSavedGameInfoToFile(slotNumber, savedGameData);
        }

        public override SavedGameData RetrieveSavedGameData(int slotNumber)
        {
            string filename = GetSaveGameFilename(slotNumber);
            if (!File.Exists(filename)) return null;
            if (debug) Debug.Log("Save System: DiskSavedGameDataStorer - Loading " + filename);
            return SaveSystem.Deserialize<SavedGameData>(File.ReadAllText(filename));
        }

        public override void DeleteSavedGameData(int slotNumber)
        {
            string filename = GetSaveGameFilename(slotNumber);
            try
            {
                if (File.Exists(filename)) File.Delete(filename);
            }
            catch (Exception e)
            {
                Debug.LogError("Save System: DiskSavedGameDataStorer - Can't delete " + filename + " (" + e.Message + ")");
            }
            UpdateSavedGameInfoToFile(slotNumber, null);
        }

        protected static void WriteStringToFile(string filename, string data)
        {
            string folder = Path.GetDirectoryName(filename);
            if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
            File.WriteAllText(filename, data ?? string.Empty);
        }
    }
}
