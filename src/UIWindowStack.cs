/*
 * Runs a stack of windows on one canvas: an open instantiates a window prefab through Addressables
 * under the canvas, pushes it while hiding those below, then fades it in; a close pops, unhides
 * the covered windows, fades out and releases the instance. A _modifyingStack flag makes an
 * overlapping open or close give up with a warning. While the stack is non-empty, SaveSystem
 * scene-load and load-start events clear it.
 */
using System.Collections;
using System.Collections.Generic;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using Peldedex.Logs;
using UnityEngine;
using UnityEngine.AddressableAssets;

public class UIWindowStack: MonoBehaviour
{
	public delegate void WindowStackEvent(UIWindow window);

	#region Fields

	private Stack<UIWindow> _windowStack = new Stack<UIWindow>();
	
	public WindowStackEvent OnWindowOpenRequest;
	public WindowStackEvent OnWindowOpened;
	
	public WindowStackEvent OnWindowCloseRequest;
	public WindowStackEvent OnWindowClosed;
	public WindowStackEvent OnLastWindowClosed;

	private bool _modifyingStack;

	#endregion
	
	#region Properties

	public UIWindow TopWindow
	{
		get
		{
			UIWindow window;
			return _windowStack.TryPeek(out window) ? window : null;
		}
	}
	
	#endregion
	
	#region Methods

	public void OpenWindow(AssetReference windowRef, WindowStackEvent openedCallback, WindowStackEvent beforeOpenedCallback, ECanvasType canvasType = ECanvasType.Main, bool hideActiveWindows = true)
	{
		// Coroutines cannot start on an inactive object, so requests are dropped then.
		if(!gameObject.activeSelf)
			return;

		StartCoroutine(OpenWindowAsync(windowRef, openedCallback, beforeOpenedCallback, canvasType, hideActiveWindows));
	}
	
	private IEnumerator OpenWindowAsync(AssetReference windowRef, WindowStackEvent openedCallback, WindowStackEvent beforeOpenedCallback, ECanvasType canvasType, bool hideActiveWindows)
	{
		if (_modifyingStack)
		{
			Log.PostWarning("Attempting to open a window while the window stack is being modified, aborting");
			yield break;
		}
		
		_modifyingStack = true;
		
		UICanvas canvas = UICanvas.GetCanvas(canvasType);
		var windowOp = Addressables.InstantiateAsync(windowRef.RuntimeKey, canvas.Canvas.transform);
		
		yield return windowOp;
		
		var window = windowOp.Result;
		if (window == null)
		{
			Log.PostWarning("The window could not be instantiated, aborting");
			_modifyingStack = false;
			yield break;
		}
		UIWindow windowComp = window.GetComponent<UIWindow>();
		if (windowComp != null)
		{
			AddToStack(windowComp, hideActiveWindows);
		}
		else
		{
			Log.PostWarning("The game object spawned does not have a UIWindow component, destroying it");
			Addressables.ReleaseInstance(window);
			_modifyingStack = false;
			yield break;
		}

		// The flag clears before the fade-in, so another window can be opened or closed while this
		// one is still animating.
		_modifyingStack = false;
		
		beforeOpenedCallback?.Invoke(windowComp);
		
		OnWindowOpenRequest?.Invoke(windowComp);
		
		// Waits for any Dialogue System panels still closing before the fade-in starts.
		if (DialogueManager.standardDialogueUI != null)
		{
			yield return new WaitUntil(() =>
			{
				return !DialogueManager.standardDialogueUI.AreAnyPanelsClosing();
			});
		}
        
		yield return windowComp.OpenAnimation();
		
		windowComp.OpenComplete();
		
		openedCallback?.Invoke(windowComp);
		
		OnWindowOpened?.Invoke(windowComp);
	}
	
	public void AddToStack(UIWindow addedWindow, bool hideActiveWindows = true)
	{
		if (hideActiveWindows)
		{
			// Each visible window records the new one as its hider; windows already hidden keep
			// their first hider, so only that window reveals them.
			foreach (var window in _windowStack)
			{
				if(window == null)
					continue;
				
				if (!window.IsHidden)
				{
					window.Hide(addedWindow);
				}
			}
		}
		
		// Subscribes only when the stack goes from empty to non-empty, matching the unsubscribe
		// when the last window closes, so handlers are not added twice.
		if (_windowStack.Count == 0)
		{
			SaveSystem.sceneLoaded += ClearStack;
			SaveSystem.loadStarted += ClearStack;
		}

		_windowStack.Push(addedWindow);
	}

	public bool TryBackIfTopWindow(UIWindow topWindow)
	{
		if (TopWindow == topWindow)
		{
			CloseTopWindow();
			return true;
		}
		return false;
	}
	
	public void CloseTopWindow()
	{
		if(!gameObject.activeSelf)
			return;
		
		StartCoroutine(CloseTopWindowAsync());
	}

	private IEnumerator CloseTopWindowAsync()
	{
		if (_modifyingStack)
		{
			Log.PostWarning("Attempting to close a window while the window stack is being modified, aborting");
			yield break;
		}
		
		_modifyingStack = true;

		UIWindow topWindow = null;
		if (_windowStack.Count > 0)
		{
			topWindow = _windowStack.Pop();
			// Unhiding before the fade-out makes the window below active while the top one fades.
			UnhideStackedWindows(topWindow);

			yield return topWindow.CloseAnimation();
			
			if (_windowStack.Count == 0)
			{
				SaveSystem.sceneLoaded -= ClearStack;
				SaveSystem.loadStarted -= ClearStack;
				
				OnLastWindowClosed?.Invoke(topWindow);
			}
			
			topWindow.CloseComplete();
			
			// Released through Addressables because InstantiateAsync created it.
			Addressables.ReleaseInstance(topWindow.gameObject);
		}
		
		_modifyingStack = false;
		
		// Also fires when the stack was empty, with a null window.
		OnWindowClosed?.Invoke(topWindow);
	}

	private void ClearStack(string sceneName, int sceneId)
	{
		ClearStack();
	}
	
	private void ClearStack()
	{
		// Drops references only; the windows are not closed or released here.
		_windowStack.Clear();
	}

	private void UnhideStackedWindows(UIWindow topWindow)
	{
		foreach (var window in _windowStack)
		{
			window.Unhide(topWindow);
		}
	}

	public bool HasOperation()
	{
		return _modifyingStack;
	}
	#endregion
}
