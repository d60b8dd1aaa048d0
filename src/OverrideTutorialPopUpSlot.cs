/*
 * Moves its tutorial section's pop-up to a chosen slot while the section is active. On entry it
 * calls PlacePopUpOnSlot with the configured index, and on leaving PlacePopUpDefault puts it back.
 */
using UnityEngine;

[RequireComponent(typeof(TutorialSection))]
public class OverrideTutorialPopUpSlot : MonoBehaviour
{
    [SerializeField] private int _overrideSlot;
    [HideInInspector, SerializeField] private TutorialSection _linkedSection;
    
    private void Awake()
    {
        _linkedSection.OnSectionEntered += OverridePopUpSlot;
        _linkedSection.OnSectionLeft += ReturnToDefault;
    }

    private void ReturnToDefault()
    {
        _linkedSection.PlacePopUpDefault();
    }

    private void OverridePopUpSlot()
    {
        _linkedSection.PlacePopUpOnSlot(_overrideSlot);
    }
    
    private void OnDestroy()
    {
        _linkedSection.OnSectionEntered -= OverridePopUpSlot;
        _linkedSection.OnSectionLeft -= ReturnToDefault;
    }
}
