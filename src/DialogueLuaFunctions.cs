/*
 * Exposes ten methods to Dialogue System Lua scripts under fixed names, registering them when the
 * component is enabled and unregistering them when it is disabled, so scripts can call them only
 * while it is enabled. Lua numbers arrive as doubles, so each numeric method converts before
 * forwarding to the dialogue action counter, the music player, the questionnaire objective
 * variable or the achievement event.
 */
using System;
using System.Collections;
using PixelCrushers.CustomEnum;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class DialogueLuaFunctions : MonoBehaviour
{
    /// <summary>
    /// Lua variable holding the index of the current objective tip.
    /// </summary>
    public const string OBJECTIVE_NUMBER_NAME = "ObjectiveNumber";

    [SerializeField]
    private DialogueAction _dialogueAction;
    [SerializeField]
    private MusicPlayer _musicPlayer;
    [SerializeField]
    private Questionnaire _questionnaire;

    #region Startup
    private void OnEnable()
    {
        // Each lambda only names the method to bind; Lua supplies the real arguments at call time.
        Lua.RegisterFunction("CostAction", this, SymbolExtensions.GetMethodInfo(() => CostAction()));
        Lua.RegisterFunction("CostActionRepeatable", this, SymbolExtensions.GetMethodInfo(() => CostActionRepeatable()));
        Lua.RegisterFunction("HasNoActionLeft", this, SymbolExtensions.GetMethodInfo(() => HasNoActionLeft()));
        Lua.RegisterFunction("ChangeMusic", this, SymbolExtensions.GetMethodInfo(() => ChangeMusic(0)));
        Lua.RegisterFunction("StopMusic", this, SymbolExtensions.GetMethodInfo(() => StopMusic()));
        Lua.RegisterFunction("StopMusicAfterDuration", this, SymbolExtensions.GetMethodInfo(() => StopMusicAfterDuration(0)));
        Lua.RegisterFunction("PlaySoundEffect", this, SymbolExtensions.GetMethodInfo(() => PlaySoundEffect(0)));
        Lua.RegisterFunction("MarkNodeAsVisited", this, SymbolExtensions.GetMethodInfo(() => MarkNodeAsVisited(0)));
        Lua.RegisterFunction("NextObjective", this, SymbolExtensions.GetMethodInfo(() => NextObjective()));
        Lua.RegisterFunction("UnlockAchievement", this, SymbolExtensions.GetMethodInfo(() => UnlockAchievement(0)));
    }
    private void OnDisable()
    {
        // Names must match those registered in OnEnable exactly.
        Lua.UnregisterFunction("CostAction");
        Lua.UnregisterFunction("CostActionRepeatable");
        Lua.UnregisterFunction("HasNoActionLeft");
        Lua.UnregisterFunction("ChangeMusic");
        Lua.UnregisterFunction("StopMusic");
        Lua.UnregisterFunction("StopMusicAfterDuration");
        Lua.UnregisterFunction("PlaySoundEffect");
        Lua.UnregisterFunction("MarkNodeAsVisited");
        Lua.UnregisterFunction("NextObjective");
        Lua.UnregisterFunction("UnlockAchievement");
    }
    #endregion

    #region Dialogue Functions
    /// <summary>
    /// Marks the node as visited; use current conversation data and direct node ID to find the node ID
    /// </summary>
    public void MarkNodeAsVisited(double nodeID)
    {
        var conversationState = DialogueManager.currentConversationState;
        // Acts only while a conversation shows a subtitle with an entry; otherwise the call does
        // nothing.
        if (conversationState != null &&
            conversationState.subtitle != null &&
            conversationState.subtitle.dialogueEntry != null)
        {
            var saver = _dialogueAction.GetDialogueActionSaver();
            var conversationName = DialogueManager.conversationModel.conversationTitle;
            // Convert.ToInt32 rounds to nearest, halves to even: 2.5 gives 2, 3.5 gives 4.
            var doubleID = Convert.ToInt32(nodeID);

            // The conversation title plus node ID is the key; a node is added only when not
            // already recorded.
            if (!saver.HasVisitedNode(conversationName, doubleID, false))
            {
                saver.AddVisitedNode(conversationName, doubleID, false);
            }
        }
    }

    /// <summary>
    /// Reduces dialogue actions, repeatedly
    /// </summary>
    public void CostActionRepeatable()
    {
        _dialogueAction.CostActionRepeatable();
    }

    /// <summary>
    /// Reduces dialogue actions, only once
    /// </summary>
    public void CostAction()
    {
        _dialogueAction.CostAction();
    }

    /// <summary>
    /// Gets the current action state
    /// </summary>
    public bool HasNoActionLeft()
    {
        // Zero or negative counts both mean no actions are left.
        return _dialogueAction.CurrentActions <= 0;
    }

    /// <summary>
    /// Changes the current track
    /// </summary>
    public void ChangeMusic(double track)
    {
        // The double is truncated before the enum cast: 2.9 selects track 2, unlike
        // PlaySoundEffect, where 2.9 rounds to 3.
        _musicPlayer.SetMusic((ETrack)(int)track);
    }

    /// <summary>
    /// Stops the current track
    /// </summary>
    public void StopMusic()
    {
        _musicPlayer.StopMusic();
    }

    /// <summary>
    /// Stops the current track after a duration
    /// </summary>
    public void StopMusicAfterDuration(double duration)
    {
        _musicPlayer.StopMusicEased((float)duration);
    }

    /// <summary>
    /// Plays a sound effect
    /// </summary>
    public void PlaySoundEffect(double soundEffect)
    {
        _musicPlayer.PlaySoundEffect(Convert.ToInt32(soundEffect));
    }

    /// <summary>
    /// Changes the Tip to the next objective
    /// </summary>
    public void NextObjective()
    {
        // Runs as a coroutine so the Lua call returns at once; the increment happens after the
        // questionnaire finishes initializing.
        StartCoroutine(InternalNextObjective());
    }

    /// <summary>
    /// Changes the Tip to the next objective
    /// </summary>
    private IEnumerator InternalNextObjective()
    {
        yield return _questionnaire.InitializationWait;

        int objectiveNum = DialogueLua.GetVariable(OBJECTIVE_NUMBER_NAME, 0);
        // With four objectives, 2 becomes 3 and 3 stays 3; an unset variable reads 0, so the first
        // call gives 1. An empty list makes the upper bound -1, below the lower bound, and
        // Math.Clamp throws.
        objectiveNum = Math.Clamp(objectiveNum + 1, 0, _questionnaire.Active.TipCurrentObjective.Count - 1);
        DialogueLua.SetVariable(OBJECTIVE_NUMBER_NAME, objectiveNum);
    }

    /// <summary>
    /// Gives an achievement to the player
    /// </summary>
    public void UnlockAchievement(double achievement)
    {
        // Truncated like ChangeMusic before the enum cast.
        SingleAchievementEvent.Trigger((ESingleAchievement)(int)achievement);
    }

    #endregion
}
