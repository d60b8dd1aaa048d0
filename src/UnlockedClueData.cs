/*
 * Keeps the save record of unlocked clues, one SavedClueEntry per clue ID, holding board
 * placement, the new flag, customers shown to and connection results. AddEntryForClue adds entries
 * without repeating an ID, and RemoveOldUnlockedClues drops entries whose ID is absent from a
 * given unlock list, so calling both brings the record in line with that list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SavedClueEntry
{
    public bool IsOnBoard;
    public EClueType ClueType;
    public int ClueId = -1;
    /// <summary>
    /// The defaults -1 and (-1, -1) mark an ID and a position that were never set.
    /// </summary>
    public Vector2 Position = -Vector2.one;
    public bool IsNew = true;
    public List<int> CustomersShownTo = new List<int>();
    public List<int> FailedConnectedClueIds = new List<int>();
    public List<int> SuccessConnectedClueIds = new List<int>();
    public List<int> CreatedClueIds = new List<int>();
}

[Serializable]
public class UnlockedClueData
{
    public List<SavedClueEntry> UnlockedClues = new List<SavedClueEntry>();

    /// <summary>
    /// A matching ID returns the existing entry instead of adding a second one, so repeated calls
    /// for the same clue return the same entry.
    /// </summary>
    public SavedClueEntry AddEntryForClue(Clue clue)
    {
        foreach (var entry in UnlockedClues)
        {
            //Skip if already has clue
            if (entry.ClueId == clue.Id)
            {
                return entry;
            }
        }

        var clueEntry = new SavedClueEntry()
        {
            ClueId = clue.Id,
            ClueType = clue.Type
        };
        
        UnlockedClues.Add(clueEntry);

        return clueEntry;
    }    
    
    public void RemoveOldUnlockedClues(List<Clue> currentUnlocks)
    {
        // Removals are collected first because removing from UnlockedClues while enumerating it
        // would throw.
        List<SavedClueEntry> listToRemove = new List<SavedClueEntry>();

        //Circle every saved clue
        foreach (var entry in UnlockedClues)
        {
            //NOT currently unlocked, add to remove
            bool isCurrentlyUnlocked = false;
            foreach (var currentUnlock in currentUnlocks)
            {
                if (entry.ClueId == currentUnlock.Id)
                {
                    isCurrentlyUnlocked = true;
                    break;
                }
            }
            
            if (!isCurrentlyUnlocked)
            {
                listToRemove.Add(entry);
            }
        }

        //Remove all old entries
        foreach (var oldEntry in listToRemove)
        {
            UnlockedClues.Remove(oldEntry);
        }
    }
}
