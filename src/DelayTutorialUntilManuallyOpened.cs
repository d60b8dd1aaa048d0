/*
 * On early entry, calls DelayStart on its tutorial section unless CanGoPast allows passing, then
 * removes itself; it never opens the sequence itself.
 */
using UnityEngine;

public class DelayTutorialUntilManuallyOpened : MonoBehaviour
{
    [HideInInspector, SerializeField] private TutorialSection _linkedSection;
    
    private void Awake()
    {
        _linkedSection.OnSectionEarlyEntered += StartDelay;
    }

    private void StartDelay()
    {
        // When the section can go past, nothing is delayed and the component stays for a later
        // entry.
        if (_linkedSection.CanGoPast())
        {
            return;
        }
            
        _linkedSection.DelayStart();
        Destroy(this);
    }

    private void OnDestroy()
    {
        _linkedSection.OnSectionEarlyEntered -= StartDelay;
    }
}
