/*
 * Keeps the dialogue panel of a running conversation visible only in the Dialogue gamemode. It
 * reacts to GamemodeChanger's change delegate and applies the current mode once at Start. When no
 * conversation is active, nothing changes.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

/// <summary>
/// Manages enabling the dialoguepanel in the dialoguemode; disabling when in other modes
/// </summary>
public class GamemodeDialogueEnabler : MonoBehaviour
{
	private void Awake()
	{
		// Needs GamemodeChanger's Awake to have run first, as Instance is read here.
		GamemodeChanger.Instance.OnChangedGamemode += EnableDialoguePanelOnGamemodeChange;
	}

	private void OnDestroy()
	{
		GamemodeChanger.Instance.OnChangedGamemode -= EnableDialoguePanelOnGamemodeChange;
	}

	private void Start()
	{
		EnableDialoguePanelOnGamemodeChange(EScenetype.MainMenu, GamemodeChanger.Instance.CurrentGamemode);
	}

	private void EnableDialoguePanelOnGamemodeChange(EScenetype oldGamemode, EScenetype newGamemode)
	{
		if (newGamemode == EScenetype.Dialogue && DialogueManager.isConversationActive)
		{
			DialogueManager.SetDialoguePanel(true, true);
		}
		else if (DialogueManager.isConversationActive)
		{
			DialogueManager.SetDialoguePanel(false, true);
		}
	}
}
