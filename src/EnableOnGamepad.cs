/*
 * Activates the object only while the current device type equals the one configured, waiting for
 * the save system's data if asked.
 */
using UnityEngine;
using PixelCrushers;

public class EnableOnGamepad : MonoBehaviour
{
    [SerializeField] private EDeviceType _neededDevice = EDeviceType.Gamepad;
    [SerializeField] private bool _waitOnLoad;

    private void Start()
    {
        if (_waitOnLoad)
        {
            SaveSystem.saveDataApplied += OnFinishedLoading;
        }
        else
        {
            OnFinishedLoading();
        }
    }

    private void OnFinishedLoading()
    {
        InputDeviceManager.Instance.OnInputDeviceChange += ShouldActivateObject;
        ShouldActivateObject(EDeviceType.Invalid, InputDeviceManager.ActiveDeviceType);
    }

    private void OnDestroy()
    {
        SaveSystem.saveDataApplied -= OnFinishedLoading;
        InputDeviceManager.Instance.OnInputDeviceChange -= ShouldActivateObject;
    }

    /// <summary>
    /// Only the new device type matters; the previous one is ignored, and the subscription stays
    /// alive while the object is inactive.
    /// </summary>
    private void ShouldActivateObject(EDeviceType previous, EDeviceType current)
    {
        gameObject.SetActive(current == _neededDevice);
    }
}
