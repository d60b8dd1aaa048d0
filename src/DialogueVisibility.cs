/*
 * Hides the dialogue panel and disables its buttons while at least one owner holds it hidden, then
 * shows it and restores the buttons when the last owner releases. Windows opening on the main
 * window stack become owners, and closed windows release themselves, while other code can hold the
 * panel hidden by calling HideDialogue and ReleaseHideDialogue with the same object.
 */
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using UnityEngine;

/// <summary>
/// Hides the dialogue panel while windows are open above it
/// and restores it once they are all closed
/// </summary>
public class DialogueVisibility : MonoBehaviour
{
	/// <summary>
	/// A list rather than a set, so an owner added twice must be released twice before the panel
	/// shows again.
	/// </summary>
	private List<Object> _owners = new List<Object>();

	[SerializeField]
	private UIButton _topBarNotebookButton;
	private UIWindowStack _mainWindowStack;
	private void Start()
	{
		_mainWindowStack = UICanvas.GetCanvasWindowStack(ECanvasType.Main);
		_mainWindowStack.OnWindowOpenRequest += HideDialogue;
		_mainWindowStack.OnWindowClosed += ShowDialogueIfStackEmpty;
	}
	private void OnDestroy()
	{
		if (_mainWindowStack != null)
		{
			_mainWindowStack.OnWindowOpenRequest -= HideDialogue;
			_mainWindowStack.OnWindowClosed -= ShowDialogueIfStackEmpty;
		}
	}

	public void HideDialogue(Object owner)
	{
		// Only the first owner hides the panel; later owners just join the list.
		if (_owners.Count == 0)
		{
			HideDialogue();
		}
		_owners.Add(owner);
	}
	private void HideDialogue(UIWindow openedWindow)
	{
		HideDialogue((Object)openedWindow);
	}

	private void HideDialogue()
	{
		DisableButtons();
		DialogueManager.Instance.SetDialoguePanel(false, true);
	}

	public void ReleaseHideDialogue(Object owner)
	{
		_owners.Remove(owner);
		// Removing an owner not in the list changes nothing, but this check still runs, so
		// releasing while the list is empty shows the panel again.
		if (_owners.Count <= 0)
			ShowDialogue();
	}
	private void ShowDialogueIfStackEmpty(UIWindow closedWindow)
	{
		ReleaseHideDialogue(closedWindow);
	}

	private void ShowDialogue()
	{
		ResetButtons();
		DialogueManager.Instance.SetDialoguePanel(true, true);
	}

	/// <summary>
	/// Each bridged button's interactable state from before hiding, keyed by its bridge key, so
	/// ResetButtons can restore it.
	/// </summary>
	Dictionary<string, bool> _buttonInteractables = new Dictionary<string, bool>();
	private void DisableButtons()
	{
		if (DialogueManager.standardDialogueUI != null && DialogueManager.standardDialogueUI.TryGetComponent<StringAccessibleObjectBridge>(out var bridge))
		{
			foreach (var node in bridge.BridgedObjects)
			{
				if (node.Value.TryGetComponent<UIButton>(out var uiButton))
				{
					_buttonInteractables.Add(node.Key, uiButton.Interactable);
					uiButton.Interactable = false;
				}
			}
		}
		if (_topBarNotebookButton != null)
			_topBarNotebookButton.Interactable = false;
	}
	private void ResetButtons()
	{
		if (DialogueManager.standardDialogueUI != null && DialogueManager.standardDialogueUI.TryGetComponent<StringAccessibleObjectBridge>(out var bridge))
		{
			foreach (var node in bridge.BridgedObjects)
			{
				// Buttons with no saved state keep their current interactable value.
				if (_buttonInteractables.ContainsKey(node.Key) && node.Value.TryGetComponent<UIButton>(out var uiButton))
				{
					uiButton.Interactable = _buttonInteractables[node.Key];
				}
			}
		}
		if (_topBarNotebookButton != null)
			_topBarNotebookButton.Interactable = true;
		_buttonInteractables.Clear();
	}
}
