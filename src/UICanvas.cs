/*
 * Keeps a static registry of one UICanvas per ECanvasType, filled in Awake and emptied in
 * OnDestroy, so other code can find a canvas or its UIWindowStack by type; a type with no
 * registered canvas logs a warning and returns null.
 */
using System.Collections.Generic;
using Peldedex.Logs;
using UnityEngine;

[RequireComponent(typeof(Canvas))]
public class UICanvas: MonoBehaviour
{
	#region Fields

	/// <summary>
	/// Static, so it is shared by every canvas; an entry is removed only when the canvas that owns
	/// it is destroyed.
	/// </summary>
	private static Dictionary<ECanvasType, UICanvas> _canvasPerType = new Dictionary<ECanvasType, UICanvas>();

	private Canvas _canvas;
    [SerializeField] private ECanvasType _canvasType;

    #endregion
    
    #region Properties

    public Canvas Canvas => _canvas;
    
    #endregion
    
    #region Methods

    public static UICanvas GetCanvas(ECanvasType type)
	{
		if (_canvasPerType.ContainsKey(type))
		{
			return _canvasPerType[type];
		}
		
		Log.PostWarning("The canvas of type {0}, could not be found in the dictionary", type);
		return null;
	}

	public static UIWindowStack GetCanvasWindowStack(ECanvasType type)
	{
		// If the canvas is missing, GetCanvas runs once, logs once and null is returned.
		return GetCanvas(type) == null ? null : GetCanvas(type).GetComponent<UIWindowStack>();
	}
	#endregion

	#region MonoBehaviours

	private void Awake()
	{
        if (_canvasType == ECanvasType.Invalid)
        {
	        this.PostWarning("Trying to add a UICanvas of type: invalid! destroying this UICanvas!");
			Destroy(this);
			return;
        }
        
		// The first canvas of a type wins; a later duplicate destroys only its UICanvas component,
		// not its GameObject.
		if (_canvasPerType.ContainsKey(_canvasType))
		{
			this.PostWarning("Trying to add a canvas of a type ({0}) that is already registered, destroying this UICanvas.", _canvasType);
			Destroy(this);
			return;
		}

		_canvasPerType.Add(_canvasType, this);

		_canvas = GetComponent<Canvas>();
	}

	private void OnDestroy()
	{
		// The identity check keeps a destroyed duplicate from removing the entry of the canvas
		// that registered first.
		if (_canvasPerType.ContainsKey(_canvasType) && _canvasPerType[_canvasType] == this)
		{
			_canvasPerType.Remove(_canvasType);
		}
	}

	#endregion
}
