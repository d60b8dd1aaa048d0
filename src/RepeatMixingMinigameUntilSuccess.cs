/*
 * On early entry of its tutorial section, switches the minigame generator to reset on failure and
 * then removes itself; nothing here turns the setting back off.
 */
using UnityEngine;

[RequireComponent(typeof(TutorialSection))]
public class RepeatMixingMinigameUntilSuccess : MonoBehaviour
{
    [HideInInspector, SerializeField] private TutorialSection _linkedSection;
    [SerializeField] private MiniGameGenerator _miniGameGenerator;

    private void Awake()
    {
        _linkedSection.OnSectionEarlyEntered += StartFailurePrevention;
    }

    private void StartFailurePrevention()
    {
        _miniGameGenerator.SetResetOnFailure(true);
        Destroy(this);
    }

    private void OnDestroy()
    {
        _linkedSection.OnSectionEarlyEntered -= StartFailurePrevention;
    }
}
