/*
 * When input switches to a gamepad and nothing is selected, focuses the event system's
 * first-selected object so gamepad navigation has a starting point.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SetFirstSelectedOnControllerInput : MonoBehaviour
{
    private void Start()
    {
        InputDeviceManager.Instance.OnInputDeviceChange += ChangeSelectedUI;
    }

    private void ChangeSelectedUI(EDeviceType previousDeviceType, EDeviceType newDeviceType)
    {
        if (newDeviceType == EDeviceType.Gamepad && EventSystem.current.currentSelectedGameObject == null)
        {
            EventSystem.current.SetSelectedGameObject(EventSystem.current.firstSelectedGameObject);
        }
    }
}
