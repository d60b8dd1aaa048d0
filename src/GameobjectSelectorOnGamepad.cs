/*
 * Gives UI focus to a chosen object whenever the active device type is, or becomes, a gamepad.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class GameobjectSelectorOnGamepad : MonoBehaviour
{
    [SerializeField] private GameObject _gameObjectToSelect;

    private void Start()
    {
        InputDeviceManager.Instance.OnInputDeviceChange += SelectOnGamepad;

        SelectOnGamepad(EDeviceType.Invalid, InputDeviceManager.ActiveDeviceType);
    }

    private void OnDestroy()
    {
        InputDeviceManager.Instance.OnInputDeviceChange -= SelectOnGamepad;
    }

    private void SelectOnGamepad(EDeviceType previous, EDeviceType current)
    {
        // Switching to other devices leaves the current selection as it is.
        if (current == EDeviceType.Gamepad)
        {
            EventSystem.current.SetSelectedGameObject(_gameObjectToSelect);
        }
    }
}
