/*
 * A singleton front end over the PixelCrushers SaveSystem. It splits slot numbers into manual
 * slots 0 to AmountOfSaves-1 and a ring of AmountOfAutoSaves autosave slots after them. Each
 * autosave claims the next ring slot from a counter that wraps to zero; the disk storer seeds that
 * counter after reading the summary file. The static entry points do nothing when no instance
 * exists.
 */
using PixelCrushers;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class CustomSaveSystem : MonoBehaviour
{
    [SerializeField] int _amountOfSaves = 25;
    [SerializeField] int _amountOfAutoSaves = 5;
    [SerializeField] private CustomDiskSavedGameDataStorer _savedGameDataStorer;

    int _currentAmountOfAutoSaves;
    
    static CustomSaveSystem _instance;

    public List<SaveGameInfo> SaveGameInfo => _savedGameDataStorer.SaveGames;

    public int AmountOfSaves => _amountOfSaves;

    public int AmountOfAutoSaves => _amountOfAutoSaves;

    public static CustomSaveSystem Instance => _instance;

    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            // The first instance survives scene loads; a later one destroys only its own
            // component.
            DontDestroyOnLoad(this);
        }
        else
        {
            Destroy(this);
        }
    }

    public static void Save(int saveSlot)
    {
        if (_instance == null)
        {
            return;
        }
        _instance.InternalSave(saveSlot);
    }

    public static void AutoSave()
    {
        if (_instance == null || !SettingsManager.ShouldAutoSave)
        {
            return;
        }
        _instance.InternalAutoSave();
    }
    /// <summary>
    /// Unlike AutoSave, this path does not check SettingsManager.ShouldAutoSave.
    /// </summary>
    public static IEnumerator ForceAsyncAutoSave()
    {
        if (_instance == null)
        {
            yield break;
        }
        int slot = _instance.ClaimNextAutoSaveIndex();
        yield return SaveSystem.AsyncSaveToSlot(slot);
    }
    public static bool IsAutoSave(int slot)
    {
        if (_instance != null)
        {
            // For example, with 25 manual slots, slot 25 and above count as autosaves.
            return slot >= _instance.AmountOfSaves;
        }
        Peldedex.Logs.Log.PostError($"CustomSaveSystem.IsAutoSave :: Instance did not exist to verify auto save status!");
        return false;
    }

    public void InternalSave(int saveSlot)
    {
        InternalSave(false, saveSlot);
    }

    public bool AreSavesLoaded() => _savedGameDataStorer.IsSavedGameInfoLoaded;
    
    public void StartListeningToSaveInfoLoadedEvent(CustomDiskSavedGameDataStorer.SavedGameInfoLoadedEvent listener) 
    {
        _savedGameDataStorer.OnSavedGameInfoLoaded += listener;
    }
    
    public void StopListeningToSaveInfoLoadedEvent(CustomDiskSavedGameDataStorer.SavedGameInfoLoadedEvent listener) 
    {
        _savedGameDataStorer.OnSavedGameInfoLoaded -= listener;
    }

    public void InternalAutoSave()
    {
        InternalSave(true);
    }

    void InternalSave(bool isAutosave, int saveSlot = int.MinValue)
    {
        int currentslot = saveSlot;
        // A given slot is used as is; an autosave with no slot claims the next ring index.
        if (currentslot == int.MinValue && isAutosave)
        {
            currentslot = ClaimNextAutoSaveIndex();
        }
        SaveSystem.SaveToSlot(currentslot);
    }

    int ClaimNextAutoSaveIndex()
    {
        // Example with 25 saves and 5 autosaves: a counter of 4 returns 29 and wraps the counter
        // to 0, so the next claim returns 25.
        int nextAutoSaveIndex = _amountOfSaves + _currentAmountOfAutoSaves;
        _currentAmountOfAutoSaves++;
        if (_currentAmountOfAutoSaves >= _amountOfAutoSaves)
        {
            _currentAmountOfAutoSaves = 0;
        }
        return nextAutoSaveIndex;
    }

    public void SetCurrentAmountOfSaves(int amountOfAutoSaves)
    {
        _currentAmountOfAutoSaves = amountOfAutoSaves;
        // A seed at or past the ring size restarts the ring at its first slot.
        if (_currentAmountOfAutoSaves >= _amountOfAutoSaves)
        {
            _currentAmountOfAutoSaves = 0;
        }
    }

    public int GetLatestSaveFileID()
    {
        // Returns -1 for an empty list or when every time is DateTime.MinValue. Blank slots never
        // win, and autosave slots are included in the search.
        int highestIndex = -1;
        var dt = DateTime.MinValue;
        for (int i = 0, length = SaveGameInfo.Count; i < length; i++)
        {
            if (SaveGameInfo[i].SaveTime > dt)
            {
                highestIndex = i;
                dt = SaveGameInfo[i].SaveTime;
            }
        }
        return highestIndex;
    }

}
