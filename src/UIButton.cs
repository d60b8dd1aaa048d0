/*
 * Forwards the Unity Button's click to a serialized UnityEvent and to a code-side OnPressed
 * delegate that receives this UIButton.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(Button), typeof(UIElement))]
public class UIButton: MonoBehaviour
{
	#region Fields
	
	[SerializeField] private UnityEvent _onPressed;
	
	private Button _button;

	#endregion

	#region Properties

	public delegate void ButtonEvent(UIButton button);

	public Button Button => _button;

	public bool Interactable
	{
		// Fetches the Button lazily so the property works even if it is used before Awake has
		// cached it.
		get
		{
			if (_button == null)
			{
				_button = GetComponent<Button>();
			}

			return _button.interactable;
		}

		set
		{
			if (_button == null)
			{
				_button = GetComponent<Button>();
			}

			_button.interactable = value;
		}
	}

	public ButtonEvent OnPressed;

	#endregion

	#region MonoBehaviours

	private void Awake()
	{
		_button = GetComponent<Button>();
		_button.onClick.AddListener(ButtonPressed);
	}

	private void OnDestroy()
	{
		_button.onClick.RemoveListener(ButtonPressed);
	}

	#endregion

	#region Event Callbacks

	private void ButtonPressed()
	{
		// Inspector listeners run before code subscribers.
		_onPressed?.Invoke();
		
		OnPressed?.Invoke(this);
	}
	#endregion
}
