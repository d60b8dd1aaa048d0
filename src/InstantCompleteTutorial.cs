/*
 * Marks its tutorial section completed by calling SetCompleted every time the section is entered.
 */
using UnityEngine;

[RequireComponent(typeof(TutorialSection))]
public class InstantCompleteTutorial : MonoBehaviour
{
    [HideInInspector, SerializeField] private TutorialSection _linkedSection;
    
    private void Awake()
    {
        _linkedSection.OnSectionEntered += InstantComplete;
    }

    private void InstantComplete()
    {
        _linkedSection.SetCompleted();
    }
    
    private void OnDestroy()
    {
        _linkedSection.OnSectionEntered -= InstantComplete;
    }
}
