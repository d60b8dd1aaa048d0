/*
 * Turns off player holding in the minigame generator while its tutorial section is active. It
 * calls EnablePlayerHold(false) on entry and EnablePlayerHold(true) on leaving.
 */
using UnityEngine;

public class PreventMinigameAction : MonoBehaviour
{
    [SerializeField] private MiniGameGenerator _miniGameGenerator;
    [HideInInspector, SerializeField] private TutorialSection _linkedSection;
    
    private void Awake()
    {
        _linkedSection.OnSectionEntered += PreventMinigameStart;
        _linkedSection.OnSectionLeft += ReturnToDefault;
    }

    private void PreventMinigameStart()
    {
        _miniGameGenerator.EnablePlayerHold(false);
    }

    private void ReturnToDefault()
    {
        // Re-enables holding unconditionally rather than restoring a stored setting.
        _miniGameGenerator.EnablePlayerHold(true);
    }
    
    private void OnDestroy()
    {
        _linkedSection.OnSectionEntered -= PreventMinigameStart;
        _linkedSection.OnSectionLeft -= ReturnToDefault;
    }
}
