/*
 * Keeps a per-save record of the dialogue nodes the player has visited and an action count, and
 * hands it to the Pixel Crushers save system as a serialized string. Each conversation title has
 * one entry, which holds separate lists of action node IDs and modifier node IDs. RecordData
 * serializes the current record. ApplyData replaces the record with the deserialized one, or keeps
 * the current record if the string is empty or cannot be converted. The record is swapped for an
 * empty one whenever a new calendar starts.
 */
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using Peldedex.Logs;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DialogueActionSaver : Saver
{
    public int SaveActionCount { get { return _visitedNodeData.ActionCount; } }

    [SerializeField]
    private CalendarSaver _calendarSaver;

    private VisitedNodeData _visitedNodeData = new VisitedNodeData();

    public override void Start()
    {
        base.Start();
        // Subscribed here and removed in OnDestroy, so the reset only runs while this saver
        // exists.
        AllCalendarData.OnNewCalendar += ResetVisitedNodeData;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        AllCalendarData.OnNewCalendar -= ResetVisitedNodeData;
    }

    public override void ApplyData(string visitedNodeData)
    {
        if (visitedNodeData is null ||
            string.IsNullOrEmpty(visitedNodeData))
        {
            this.PostWarning("Save data did not include the visited node data, this is fine if there wasn't any yet");
            return;
        }

        VisitedNodeData networkData = SaveSystem.Deserialize<VisitedNodeData>(visitedNodeData);
        if (networkData == null)
        {

            this.PostWarning("Unable to convert saved string to visited node data");
        }
        else
        {
            // The whole record is replaced, not merged, so nodes added before loading are
            // discarded.
            _visitedNodeData = networkData;
        }
    }

    public override string RecordData()
    {
        return SaveSystem.Serialize(_visitedNodeData);
    }

    /// <summary>
    /// Returns true as soon as any conversation entry's HasVisited matches, and false for an empty
    /// record.
    /// </summary>
    public bool HasVisitedNode(string conversationTitle, int nodeID, bool action = false)
    {
        foreach (ConversationNode conversationNode in _visitedNodeData.ConversationNodes)
        {
            if (conversationNode.HasVisited(conversationTitle, nodeID, action))
            {
                return true;
            }
        }

        return false;
    }

    public void AddVisitedNode(string conversationTitle, int nodeID, bool action = false)
    {
        foreach (ConversationNode conversationNode in _visitedNodeData.ConversationNodes)
        {
            // Only the first entry with a matching title is updated, and the action flag picks
            // which of its lists gets the ID.
            if (conversationNode.ConversationTitle.Equals(conversationTitle))
            {
                if (action)
                {
                    conversationNode.ActionNodeIDs.Add(nodeID);
                }
                else
                {
                    conversationNode.ModifierNodeIDs.Add(nodeID);
                }

                return;
            }
        }

        // Reached only when no entry has this title, so each title gets a single entry.
        ConversationNode newNode = new(conversationTitle, nodeID, action);
        _visitedNodeData.ConversationNodes.Add(newNode);
    }

    private void ResetVisitedNodeData(int caseIndex)
    {
        // A fresh record clears every visited node and resets the action count to its default.
        _visitedNodeData = new VisitedNodeData();
        RecordData();

    }

    public void UpdateSavedActionCount(int actionCount)
    {
        _visitedNodeData.ActionCount = actionCount;
    }
}
