/*
 * Keeps a summary list for each save slot (scene, case, day, save time, conversant icon GUID, name
 * override) next to the full save files. It mirrors that list to a text file with one
 * semicolon-separated line per slot. Loading reads the file into the list, works out which
 * autosave slot comes next and tells CustomSaveSystem, then raises the loaded event. Updating a
 * slot pulls calendar and customer data out of the saved data and rewrites the whole file. Slots
 * from CustomSaveSystem.AmountOfSaves upward are treated as autosaves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PixelCrushers;
using Peldedex.Logs;
using UnityEngine;

/// <summary>
/// A disk data storer that stores save game info in a semicolon-separated text file.
/// </summary>
public class CustomDiskSavedGameDataStorer : DiskSavedGameDataStorer
{
    public delegate void SavedGameInfoLoadedEvent();
    public SavedGameInfoLoadedEvent OnSavedGameInfoLoaded;
    public SavedGameInfoLoadedEvent OnDeletedSaveFile;
    /// <summary>
    /// Lines with fewer fields are skipped without adding an entry, so the entries after them move
    /// to lower list positions.
    /// </summary>
    static readonly int AMOUNT_OF_SPLITS = 6;
    /// <summary>
    /// Keys used to look up saver data inside SavedGameData when a slot summary is updated.
    /// </summary>
    const string CALENDAR_SAVER_KEY = nameof(CalendarSaver);
    const string CUSTOMER_SAVER_KEY = "ActiveCustomer";

    List<SaveGameInfo> _saveGames = new List<SaveGameInfo>();
    [SerializeField] CustomSaveSystem _customSaveSystem;

    public List<SaveGameInfo> SaveGames => _saveGames;
    public bool IsSavedGameInfoLoaded { get; private set; }

    public override void LoadSavedGameInfoFromFile()
    {
        _saveGames.Clear();
        var filename = GetSavedGameInfoFilename();
        // When the file is missing, the helper creates it with blank slots, or creates only its
        // directory. Listeners are still notified, but the autosave counter is not recalculated.
        if (!VerifySavedGameInfoFile(filename))
        {
            PostSavedGameInfoLoaded();
            return;
        }
        try
        {
            using (StreamReader sr = new StreamReader(filename))
            {
                // Counts every line read, skipped or not, and caps the loop at 999 lines.
                int safety = 0;
                while (!sr.EndOfStream && safety < 999)
                {
                    string[] line = sr.ReadLine().Split(';');
                    if (line.Length < AMOUNT_OF_SPLITS)
                    {
                        safety++;
                        continue;
                    }
                    string sceneName = line[0];
                    try
                    {
                        // The local names are crossed with the constructor's parameter order, so
                        // line[1] ends up in CurrentCase and line[2] in CurrentDayOfMonth, which
                        // matches the order the writer uses.
                        int dayDI = int.Parse(line[1]);
                        int caseDI = int.Parse(line[2]);
                        // A date written under another regional format reads as DateTime.MinValue, so the slot keeps its summary.
                        DateTime.TryParse(line[3], out DateTime saveTime);
                        string conversantIconGUID = line[4];
                        string nameOverride = line[5];

                        _saveGames.Add(new SaveGameInfo(sceneName, caseDI, dayDI, saveTime, conversantIconGUID, nameOverride));
                    }
                    catch (Exception)
                    {
                        // An unreadable line keeps its slot position as an empty entry.
                        this.PostError($"Save System: {nameof(CustomDiskSavedGameDataStorer)} - Error reading line {safety} of file: {filename}");
                        _saveGames.Add(new SaveGameInfo());
                    }

                    safety++;
                }
            }
        }
        catch (Exception)
        {
            // If opening or reading fails partway, the entries already parsed stay in the list.
            this.PostError($"Save System: {nameof(CustomDiskSavedGameDataStorer)} - Error reading file: {filename}");
        }

        // Must run after the list is filled, because it scans the autosave entries.
        GetFilledInSaves();
        PostSavedGameInfoLoaded();
    }

    void PostSavedGameInfoLoaded()
    {
        // Set even when the file was missing or unreadable, so the flag means loading finished,
        // not that it succeeded.
        IsSavedGameInfoLoaded = true;
        OnSavedGameInfoLoaded?.Invoke();
    }

    public void ForceWriteSavedGameInfoToDisk()
    {
        WriteSavedGameInfoToDisk();
    }

    protected override void WriteSavedGameInfoToDisk()
    {
        var filename = GetSavedGameInfoFilename();
        try
        {
            using (StreamWriter sw = new StreamWriter(filename))
            {
                for (int i = 0; i < _saveGames.Count; i++)
                {
                    // SaveTime is written with the default DateTime string format, and
                    // DateTime.TryParse reads it back on load.
                    sw.WriteLine($"{_saveGames[i].Scenename};{_saveGames[i].CurrentCase};{_saveGames[i].CurrentDayOfMonth};{_saveGames[i].SaveTime};{_saveGames[i].ConversantIconGUID};{_saveGames[i].NameOverride}");
                }
            }
        }
        catch (Exception e)
        {
            this.PostError($"Save System: {nameof(CustomDiskSavedGameDataStorer)} - Can't create file: {filename}");
            // Rethrows after logging so the caller still sees the failure.
            throw e;
        }
    }


    public override void UpdateSavedGameInfoToFile(int slotNumber, SavedGameData savedGameData)
    {
        // Pads the list with blank entries up to slotNumber; for example, slot 27 with 25 entries
        // adds entries 25, 26 and 27.
        for (int i = _saveGames.Count; i <= slotNumber; i++)
        {
            _saveGames.Add(new SaveGameInfo());
        }
        if (savedGameData != null)
        {
            _saveGames[slotNumber].Scenename = savedGameData.sceneName;
            // Case and day change only when calendar data deserializes; otherwise the previous
            // values stay.
            if (SaveSystem.Deserialize(savedGameData.GetData(CALENDAR_SAVER_KEY), (AllCalendarData)null) is AllCalendarData dayData)
            {
                _saveGames[slotNumber].CurrentCase = dayData.CurrentCalenderIndex;
                _saveGames[slotNumber].CurrentDayOfMonth = dayData.CurrentDay;
            }

            if (SaveSystem.Deserialize(savedGameData.GetData(CUSTOMER_SAVER_KEY), (ActiveCustomerData)null) is ActiveCustomerData customerData)
            {
                _saveGames[slotNumber].ConversantIconGUID = customerData.ConversantIconGUID;
            }
            // Local time of this update; GetFilledInSaves, GetLastSaveFile and
            // CustomSaveSystem.GetLatestSaveFileID rank slots by it.
            _saveGames[slotNumber].SaveTime = DateTime.Now;
        }
        else
        {
            // Null data resets the slot to a blank entry.
            _saveGames[slotNumber] = new SaveGameInfo();
        } 
        // Rewrites every slot's line, not just this one.
        WriteSavedGameInfoToDisk();
    }

    // Ensure the savegame info file exists
    protected override bool VerifySavedGameInfoFile(string saveInfoFilename)
    {
        if (!string.IsNullOrEmpty(saveInfoFilename) && File.Exists(saveInfoFilename))
        {
            return true;
        }

        // With no directory, only the directory is created and no file is written, so the list
        // stays empty until a later update writes it.
        string path = Path.GetDirectoryName(saveInfoFilename);
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
            return false;
        }

        _saveGames.Clear();
        // A new file starts with one blank line per manual slot; autosave entries are appended
        // later by UpdateSavedGameInfoToFile.
        for (int i = 0; i < _customSaveSystem.AmountOfSaves; i++)
        {
            _saveGames.Add(new SaveGameInfo());
        }
        WriteSavedGameInfoToDisk();
        return false;
    }


   public override bool HasDataInSlot(int slotNumber)
    {
        // A slot counts as filled only if its summary has a scene name and its full save file
        // exists on disk.
        return (0 <= slotNumber) && (slotNumber < _saveGames.Count) && !string.IsNullOrEmpty(_saveGames[slotNumber].Scenename) && File.Exists(GetSaveGameFilename(slotNumber));
    }

    protected override string GetBasePath()
    {
        switch (storeSaveFilesIn)
        {
            case BasePath.PersistentData: return Application.persistentDataPath + "/Saves/Full";
            case BasePath.DataPath: return Application.dataPath + "/Saves/Full";
            case BasePath.CustomPath: return customPath;
            default:
                this.PostError($"Save System: {nameof(CustomDiskSavedGameDataStorer)} - Undefined save file storing location: {storeSaveFilesIn}, falling back on data path!");
                // Unlike the other cases, this fallback has no Saves/Full subfolder.
                return Application.dataPath;
        }
    }

    void GetFilledInSaves()
    {
        // Walks the filled autosave entries in order and counts each time a later save time than
        // any before appears. For example, times 10:00, 11:00 and 09:00 give 2, so the next
        // claimed autosave is the third ring slot, the one holding 09:00.
        int highestAutoSaveNumber = 0;
        DateTime highestDateTime = DateTime.MinValue;
        for (int i = _customSaveSystem.AmountOfSaves, length = _saveGames.Count; i < length; i++)
        {
            if (string.IsNullOrEmpty(_saveGames[i].Scenename))
            {
                continue;
            }
            
            if (highestDateTime < _saveGames[i].SaveTime)
            {
                highestDateTime = _saveGames[i].SaveTime;
                highestAutoSaveNumber++;
            }
        }
        _customSaveSystem.SetCurrentAmountOfSaves(highestAutoSaveNumber);
    }

    int GetLastSaveFile()
    {
        DateTime highestDateTime = DateTime.MinValue;
        // Stays int.MinValue when no slot has a scene name.
        int highestIndex = int.MinValue;
        for (int i = 0, length = _saveGames.Count; i < length; i++)
        {
            if (string.IsNullOrEmpty(_saveGames[i].Scenename))
            {
                continue;
            }

            // The strict comparison means a tie keeps the earlier index.
            if (highestDateTime < _saveGames[i].SaveTime)
            {
                highestDateTime = _saveGames[i].SaveTime;
                highestIndex = i;
            }
        }
        return highestIndex;
    }

    public override void DeleteSavedGameData(int slotNumber)
    {
        base.DeleteSavedGameData(slotNumber);
        // Records the most recent remaining slot for quick loading, or int.MinValue if no slot is
        // left.
        PlayerPrefs.SetInt("savedgame_lastSlotNum", GetLastSaveFile());
        OnDeletedSaveFile?.Invoke();
    }
}
