/*
 * Serializable save data recording which dialogue nodes have been visited, grouped per
 * conversation title into action nodes and modifier nodes, plus a saved action count.
 */
using System.Collections.Generic;

[System.Serializable]
public class ConversationNode
{
    public string ConversationTitle = string.Empty;
    public List<int> ModifierNodeIDs = new List<int>();
    public List<int> ActionNodeIDs = new List<int>();

    public ConversationNode(string conversationTitle, int nodeID, bool action)
    {
        ConversationTitle = conversationTitle;
        if (action)
        {
            ActionNodeIDs.Add(nodeID);
        }
        else
        {
            ModifierNodeIDs.Add(nodeID);
        }
    }

    /// <summary>
    /// Matches only when the title is equal and the id sits in the list for the requested kind;
    /// e.g. node 5 stored as an action is not found when asked for as a modifier.
    /// </summary>
    public bool HasVisited(string conversationTitle, int nodeID, bool action)
    {
        if (conversationTitle.Equals(ConversationTitle))
        {
            if (action && ActionNodeIDs.Contains(nodeID))
            {
                return true;
            }

            if (action == false && ModifierNodeIDs.Contains(nodeID))
            {
                return true;
            }
        }

        return false;
    }
}

[System.Serializable]
public class VisitedNodeData
{
    public List<ConversationNode> ConversationNodes = new List<ConversationNode>();
    public int ActionCount;
}
