/*
 * When its tutorial section is entered while a gamepad is the active input device, shows or hides
 * the virtual cursor according to _shouldShow; with any other device it does nothing.
 */
using UnityEngine;

[RequireComponent(typeof(TutorialSection))]
public class TutorialDisableVirtualMouse : MonoBehaviour
{
    [HideInInspector][SerializeField] private TutorialSection _linkedSection = null;
    [SerializeField] private VirtualMouseEventSystem _vmEventSystem = null;
    [SerializeField] private bool _shouldShow = false;

    private void Awake()
    {
        // _linkedSection must be assigned before Awake; this subscription is undone in OnDestroy.
        _linkedSection.OnSectionEntered += DisableVM;
    }

    private void OnDestroy()
    {
        _linkedSection.OnSectionEntered -= DisableVM;
    }

    private void DisableVM()
    {
        if (InputDeviceManager.ActiveDeviceType != EDeviceType.Gamepad)
        {
            return;
        }

        if (_shouldShow)
        {
            _vmEventSystem.ShowVirtualCursor();
        }
        else
        {
            _vmEventSystem.HideVirtualCursor();
        }
    }
}
