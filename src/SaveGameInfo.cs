/*
 * A summary of one save slot, matching one line of the summary file. A default instance is a blank
 * slot: null scene name, int.MinValue day and case, and DateTime.MinValue save time. The save code
 * treats that as empty and never ranks it as latest.
 */
using UnityEngine;
using System;
using Peldedex.Logs;
using PixelCrushers;
using PixelCrushers.DialogueSystem;

public class SaveGameInfo
{
    public string Scenename;
    public int CurrentDayOfMonth = int.MinValue;
    public int CurrentCase = int.MinValue;
    public DateTime SaveTime = DateTime.MinValue;
    public string ConversantIconGUID = string.Empty;
    public string NameOverride = string.Empty;

    public SaveGameInfo()
    {
    }

    /// <summary>
    /// Takes day before case, the reverse of the summary file's case-then-day field order.
    /// </summary>
    public SaveGameInfo(string name, int currentDay, int currentCase, DateTime saveTime, string conversantIconGUID = "", string nameOverride = "")
    {
        Scenename = name;
        CurrentDayOfMonth = currentDay;
        CurrentCase = currentCase;
        SaveTime = saveTime;
        ConversantIconGUID = conversantIconGUID;
        NameOverride = nameOverride;
    }
}
