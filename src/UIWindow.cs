/*
 * Represents one window on a UIWindowStack: with a UICanvasGroup it starts hidden and
 * non-interactive and fades in and out through coroutines the stack waits on. It records which
 * window hid it so only that window can reveal it again. Static Open and Back forward to the
 * UIWindowStack of a canvas type found through UICanvas.
 */
using System.Collections;
using Peldedex.Logs;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;

public class UIWindow: MonoBehaviour
{
	#region Fields

	/// <summary>
	/// Non-null while hidden; Unhide compares against it so only the window that covered this one
	/// restores it.
	/// </summary>
	private UIWindow _hiddenByWindow;
	private UICanvasGroup _alphaGroup;

	[SerializeField] private UnityEvent _onWindowOpened;
	[SerializeField] private UnityEvent _onWindowClosed;

	#endregion
	
	#region Properties

	public UICanvasGroup AlphaGroup => _alphaGroup;
	public bool IsHidden => _hiddenByWindow != null;
	
	#endregion
	
	#region MonoBehaviours

	private void Awake()
	{
		_alphaGroup = GetComponent<UICanvasGroup>();
		if (_alphaGroup != null)
		{
			_alphaGroup.SetInteractable(false);
			// A window without a UICanvasGroup skips both fades and opens and closes at once.
			_alphaGroup.HideCanvasImmediate();
		}
	}

	#endregion

	#region Methods
	public void OpenComplete()
	{
		_onWindowOpened?.Invoke();
	}
	
	public void CloseComplete()
	{
		_onWindowClosed?.Invoke();
	}
	
	public IEnumerator OpenAnimation()
	{
		if (_alphaGroup != null)
		{
			yield return _alphaGroup.ShowCanvasEnumerator();
			// Input is enabled only after the fade-in and disabled before the fade-out, so a
			// fading window takes no clicks.
			_alphaGroup.SetInteractable(true);
		}
	}

	public IEnumerator CloseAnimation()
	{
		if (_alphaGroup != null)
		{
			_alphaGroup.SetInteractable(false);
			yield return _alphaGroup.HideCanvasEnumerator();
		}
	}
	
	public void Hide(UIWindow hiddenBy)
	{
		if (hiddenBy == null)
		{
			this.PostWarning("Trying to hide a window without specifying what window hid it, aborting");
			return;
		}
        
        // Hiding deactivates the object outright rather than fading it.
        gameObject.SetActive(false);
		_hiddenByWindow = hiddenBy;
	}
	
	public void Unhide(UIWindow window)
	{
		if (_hiddenByWindow == window)
		{
			gameObject.SetActive(true);
			_hiddenByWindow = null;
		}
	}
	
	public static void Open(AssetReference windowRef, bool hideActiveWindows = true)
	{
		Open(windowRef, null, null, ECanvasType.Main, hideActiveWindows);
	}
	
	public static void Open(AssetReference windowRef, UIWindowStack.WindowStackEvent openedCallback, ECanvasType canvasType = ECanvasType.Main, bool hideActiveWindows = true)
	{
		UIWindowStack stack = UICanvas.GetCanvasWindowStack(canvasType);
		stack.OpenWindow(windowRef, openedCallback, null, canvasType, hideActiveWindows);
	}
	
	public static void Open(AssetReference windowRef, UIWindowStack.WindowStackEvent openedCallback, UIWindowStack.WindowStackEvent beforeOpenedCallback, ECanvasType canvasType = ECanvasType.Main, bool hideActiveWindows = true)
	{
		UIWindowStack stack = UICanvas.GetCanvasWindowStack(canvasType);
		stack.OpenWindow(windowRef, openedCallback, beforeOpenedCallback, canvasType, hideActiveWindows);
	}
	
	public static void Back()
	{
		Back(ECanvasType.Main);
	}
	
	public static void Back(ECanvasType canvasType)
	{
		UIWindowStack stack = UICanvas.GetCanvasWindowStack(canvasType);
		stack.CloseTopWindow();
	}
	
	#endregion
}
