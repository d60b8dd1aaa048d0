/*
 * Shows a gamepad button prompt only while a gamepad is the active input device and the external
 * Enable flag allows it, and swaps its sprite to match the gamepad family. Visibility is set
 * through the image color's alpha, 1 or 0, instead of deactivating the object. Device events from
 * InputDeviceManager are subscribed in Start and removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class UIControllerButton: MonoBehaviour
{
	#region Fields

	[SerializeField] private Sprite _playsationButton;
	[SerializeField] private Sprite _xboxButton;
	[SerializeField] private Sprite _steamDeckButton;

	private Color _startingAlpha = Color.white;
	private Color _startingAlphaless = Color.white;

	private Image _attachedImage;

	private bool _externalEnable = true;

	#endregion
	
	#region MonoBehaviours

	private void Awake()
	{
		_attachedImage = GetComponent<Image>();
		// Keeps the authored tint but forces alpha to 1 for shown and 0 for hidden, so an image
		// authored with any alpha still shows fully.
		_startingAlpha = _attachedImage.color;
		_startingAlpha.a = 1;
		_startingAlphaless = _startingAlpha;
		_startingAlphaless.a = 0;
	}
	
	private void Start()
	{
		InputDeviceManager.Instance.OnInputDeviceChange += OnDeviceChanged;
		InputDeviceManager.Instance.OnGamepadDeviceChange += OnGamepadChanged;
		// Applies the current device at once, since the events report only later changes.
		EnableObject(InputDeviceManager.ActiveDeviceType);
	}
	
	private void OnDestroy()
	{
		InputDeviceManager.Instance.OnInputDeviceChange -= OnDeviceChanged;
		InputDeviceManager.Instance.OnGamepadDeviceChange -= OnGamepadChanged;
	}
	
	#endregion
	
	#region Event Callbacks

	private void OnDeviceChanged(EDeviceType previous, EDeviceType current)
	{
		EnableObject(current);
	}
	
	private void OnGamepadChanged(EGamepadType previous, EGamepadType current)
	{
		ChangeSprite(current);
	}
	#endregion
	
	#region Utility Methods

	private void EnableObject(EDeviceType currentDevice)
	{
		// While hidden, a gamepad change still swaps the sprite through OnGamepadChanged, but the
		// color stays transparent.
		if (currentDevice == EDeviceType.Gamepad && _externalEnable)
		{
			_attachedImage.color = _startingAlpha;
			ChangeSprite(InputDeviceManager.ActiveGamepadType);
			return;
		}
		
		_attachedImage.color = _startingAlphaless;
	}

	public void Enable(bool enable)
	{
		_externalEnable = enable;
		
		if (!enable)
		{
			_attachedImage.color = _startingAlphaless;
			return;
		}
		
		EnableObject(InputDeviceManager.ActiveDeviceType);
	}
	
	private void ChangeSprite(EGamepadType gamepadType)
	{
		Color color = _attachedImage.color;
		switch(gamepadType)
		{
			case EGamepadType.Xbox:
				_attachedImage.sprite = _xboxButton;
				break;
			case EGamepadType.Playstation:
				_attachedImage.sprite = _playsationButton;
				break;
			case EGamepadType.SteamDeck:
				// Steam Deck falls back to the Xbox sprite when none is assigned; any other
				// gamepad type leaves the sprite unchanged.
				if (_steamDeckButton == null)
				{
					_attachedImage.sprite = _xboxButton;
				}
				else 
				{
					_attachedImage.sprite = _steamDeckButton;
				}
				break;
		}

		_attachedImage.color = color;
	}
	#endregion
}
