/*
 * Sets its section's return-prevention flag while the section is active, turning it on at entry
 * and off on leave. TutorialSection.PreventReturning reports the flag to other code.
 */
using UnityEngine;

[RequireComponent(typeof(TutorialSection))]
public class TutorialPreventReturning : MonoBehaviour
{
    [HideInInspector][SerializeField] private TutorialSection _linkedSection = null;

    private void Awake()
    {
        _linkedSection.OnSectionEntered += StartPreventReturn;
        _linkedSection.OnSectionLeft += StopPreventReturn;
    }

    private void OnDestroy()
    {
        _linkedSection.OnSectionEntered -= StartPreventReturn;
        _linkedSection.OnSectionLeft -= StopPreventReturn;
    }

    private void StopPreventReturn()
    {
        _linkedSection.SetReturnPrevention(false);
    }

    private void StartPreventReturn()
    {
        _linkedSection.SetReturnPrevention(true);
    }
}
