/*
 * Wraps a TMP_Dropdown and re-raises its value changes, and for a TMP_DropdownExtended also its
 * opening and closing, as C# delegates; subclasses can intercept each by overriding the protected
 * virtual callbacks.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(TMP_Dropdown), typeof(UIElement))]
public class UIDropdown: MonoBehaviour
{
	#region Fields
	
	public delegate void SelectableEvent();
	public delegate void ValueChangeEvent(int value);

	protected TMP_Dropdown _dropdown;
	
	public ValueChangeEvent OnValueChange;
	public SelectableEvent OnOpened;
	public SelectableEvent OnClosed;
	#endregion
	
	#region Properties

	public TMP_Dropdown DropDown => _dropdown;

	public int Value => _dropdown.value;
	#endregion
	
	#region Unity's Event
	/// <summary>
	/// An override that skips the base call leaves _dropdown unset and no listeners attached.
	/// </summary>
	public virtual void Awake()
	{
		_dropdown = GetComponent<TMP_Dropdown>();
		_dropdown.onValueChanged.AddListener(DropdownValueChanged);
		
		// Open and close events come only from the extended dropdown type; with a plain
		// TMP_Dropdown, OnOpened and OnClosed never fire.
		if (_dropdown is TMP_DropdownExtended extended)
		{
			extended.OnDropdownClosed.AddListener(DropdownClosed);
			extended.OnDropdownOpened.AddListener(DropdownOpened);
		}
	}
	#endregion
	
	#region Event Callbacks
	protected virtual void DropdownValueChanged(int newValue)
	{
		OnValueChange?.Invoke(newValue);
	}
	
	protected virtual void DropdownOpened()
	{
		OnOpened?.Invoke();
	}
	
	protected virtual void DropdownClosed()
	{
		OnClosed?.Invoke();
	}
	#endregion
	
	#region Methods
	public void Show()
	{
		_dropdown.Show();
	}
	#endregion
}
