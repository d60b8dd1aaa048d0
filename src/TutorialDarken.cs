/*
 * Darkens part of the view while its tutorial section is active. Entering turns the darkening on
 * and leaving turns it off, and the configured mode chooses which blackout the section toggles.
 */
using UnityEngine;

[RequireComponent(typeof(TutorialSection))]
public class TutorialDarken : MonoBehaviour
{
    public enum EDarkenMode
    {
        Invalid = 0,
        None = 1,
        SceneOnly = 2,
        Complete = 3
    }
    
    [SerializeField] private EDarkenMode _darkenMode;
    [HideInInspector, SerializeField] private TutorialSection _linkedSection;
    
    
    private void Awake()
    {
        _linkedSection.OnSectionEntered += ActivateDarken;
        _linkedSection.OnSectionLeft += DisableDarken;
    }

    private void OnDestroy()
    {
        _linkedSection.OnSectionEntered -= ActivateDarken;
        _linkedSection.OnSectionLeft -= DisableDarken;
    }

    private void DisableDarken()
    {
        SetDarkenActive(false);
    }

    private void ActivateDarken()
    {
        SetDarkenActive(true);    
    }

    /// <summary>
    /// SceneOnly toggles the section's blackout sprite and Complete toggles its blackout canvas.
    /// None, Invalid and any other value do nothing, so a field left at its default Invalid changes
    /// nothing.
    /// </summary>
    private void SetDarkenActive(bool active)
    {
        switch (_darkenMode)
        {
            case EDarkenMode.SceneOnly:
                _linkedSection.SetBlackoutSpriteActive(active);
                break;
            case EDarkenMode.Complete:
                _linkedSection.SetBlackoutCanvasActive(active);
                break;
            case EDarkenMode.None:
            case EDarkenMode.Invalid:
            default:
                break;
        }
    }
}
