/*
 * Keeps a shared flag that gates shortcut-driven interactions, counted by owners. Each
 * DisableInput call adds an owner, and the first owner clears CanUseSelectableInput. Each
 * EnableInputIfNoStack removes one and sets the flag back once the list is empty. Window-open
 * requests and window closes on the main canvas feed the same pair.
 */
using System.Collections.Generic;
using UnityEngine;

public class SelectableInputOverrider : MonoBehaviour
{
	/// <summary>
	/// Duplicates are kept, so an owner added twice must be removed twice; removing an unknown
	/// owner from an empty list still re-enables input.
	/// </summary>
	private List<Object> _owners = new();
	private UIWindowStack _mainWindowStack;

	public bool CanUseSelectableInput { get; set; } = true;


	// ------------
	// Monos
	// ------------
	private void Start()
	{
		_mainWindowStack = UICanvas.GetCanvasWindowStack(ECanvasType.Main);

		_mainWindowStack.OnWindowOpenRequest += DisableInput;
		_mainWindowStack.OnWindowClosed += EnableInputIfNoStack;
	}

	private void OnDestroy()
	{
		if (_mainWindowStack != null)
		{
			_mainWindowStack.OnWindowOpenRequest -= DisableInput;
			_mainWindowStack.OnWindowClosed -= EnableInputIfNoStack;
		}
	}

	public void DisableInput(Object owner)
	{
		if (_owners.Count == 0)
			DisableInput();

		_owners.Add(owner);
	}

	// ------------
	// Helpers
	// ------------
	private void DisableInput(UIWindow openedWindow)
	{
		DisableInput((Object)openedWindow);
	}

	private void DisableInput()
	{
		CanUseSelectableInput = false;
	}

	public void EnableInputIfNoStack(Object owner)
	{
		_owners.Remove(owner);

		if (_owners.Count > 0)
			return;

		EnableInputIfNoStack();
	}

	private void EnableInputIfNoStack(UIWindow closedWindow)
	{
		EnableInputIfNoStack((Object)closedWindow);
	}

	private void EnableInputIfNoStack()
	{
		CanUseSelectableInput = true;
	}
}
