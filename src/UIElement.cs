/*
 * Turns select, deselect and pointer enter and exit events on a Selectable into serialized
 * UnityEvents and C# delegates, skipping selection and hover while the Selectable is not
 * interactable. With _selectOnMouseHover, hovering makes this element the EventSystem selection
 * and leaving clears it, so mouse hover drives the same selection path as navigation.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(Selectable))]
public class UIElement: MonoBehaviour, ISelectHandler, IDeselectHandler, 
							IPointerEnterHandler, IPointerExitHandler
{
    #region Fields
    
    public delegate void SelectionEvent(UIElement element);
    
	[SerializeField] private bool _selectOnMouseHover;

	[SerializeField] private UnityEvent _onSelected;
	[SerializeField] private UnityEvent _onDeselected;
	
	[SerializeField] private UnityEvent _onHover;
	[SerializeField] private UnityEvent _onUnhover;
	
	public SelectionEvent OnSelected;
	public SelectionEvent OnDeselected;
	private Selectable _selectable;
	
	#endregion
	
	#region Properties

	public UnityEvent OnHover => _onHover;

	public UnityEvent OnUnhover => _onUnhover;
	#endregion
	
	#region MonoBehaviours

	private void Awake()
	{
		_selectable = GetComponent<Selectable>();
	}
	#endregion
	#region Events

	public void OnSelect(BaseEventData eventData)
	{
		// Fetched lazily in case OnSelect runs before Awake cached the Selectable.
		if (_selectable == null)
		{
			_selectable = GetComponent<Selectable>();
		}
		
		if(!_selectable.interactable)
			return;
		
		_onSelected?.Invoke();
		OnSelected?.Invoke(this);
	}
	
	/// <summary>
	/// Not gated on interactable, so an element made non-interactive while selected still reports
	/// deselection.
	/// </summary>
	public void OnDeselect(BaseEventData eventData)
	{
		_onDeselected?.Invoke();
		OnDeselected?.Invoke(this);
	}
	
	public void OnPointerEnter(PointerEventData eventData)
	{
		if(!_selectable.interactable)
			return;
		
		if (_selectOnMouseHover)
		{
			// Selecting through the EventSystem sends OnSelect, so a hover raises both the
			// selection and hover events.
			EventSystem.current.SetSelectedGameObject(gameObject);
		}
		
		_onHover?.Invoke();
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		if (_selectOnMouseHover && EventSystem.current != null)
		{
			EventSystem.current.SetSelectedGameObject(null);
		}
		
		_onUnhover?.Invoke();
	}
	#endregion
}
