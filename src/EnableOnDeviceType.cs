/*
 * Keeps the object active only while the current input device type is one of those listed, and
 * only when _show allows it. It subscribes to device changes either at Start or after the save
 * system applies its data.
 */
using System.Collections.Generic;
using UnityEngine;
using PixelCrushers;

public class EnableOnDeviceType : MonoBehaviour
{
    [SerializeField] private List<EDeviceType> _neededDevices = new List<EDeviceType>();
    [SerializeField] private bool _waitOnLoad;

    /// <summary>
    /// Extra gate set by ShouldShow; it can hide the object on a listed device but cannot show it
    /// on an unlisted one.
    /// </summary>
    private bool _show = true;

    private void Start()
    {
        if (_waitOnLoad)
        {
            // Subscribing is delayed until loaded data has been applied; if that never happens,
            // the object keeps its current state.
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
    /// Because this method can deactivate the object, the subscription is kept until OnDestroy so
    /// the object can come back on a later change.
    /// </summary>
    private void ShouldActivateObject(EDeviceType previous, EDeviceType current)
    {
        foreach (var deviceType in _neededDevices)
        {
            if (current == deviceType)
            {
                gameObject.SetActive(_show);
                return;
            }
        }
        // An empty list hides the object for every device.
        gameObject.SetActive(false);
    }

    public void ShouldShow(bool show)
    {
        _show = show;
        ShouldActivateObject(EDeviceType.Invalid, InputDeviceManager.ActiveDeviceType);
    }
}
