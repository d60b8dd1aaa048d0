/*
 * Clicks the attached UIButton whenever an input device disconnects, if the button is interactable
 * and active. Awake caches the button before Start subscribes to InputSystem.onDeviceChange, and
 * OnDestroy unsubscribes. Other device changes are ignored.
 */
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(UIButton))]
public class PauseOnDisconnect : MonoBehaviour
{
    private UIButton _button;
    
    private void Awake()
    {
        _button = GetComponent<UIButton>();
    }

    private void Start()
    {
        InputSystem.onDeviceChange += PauseGame;
    }

    private void OnDestroy()
    {
        InputSystem.onDeviceChange -= PauseGame;
    }

    private void PauseGame(InputDevice inputDevice, InputDeviceChange change)
    {
        if (_button.Interactable && _button.isActiveAndEnabled && change == InputDeviceChange.Disconnected)
        {
            _button.Button.onClick?.Invoke();
        }
    }
}
