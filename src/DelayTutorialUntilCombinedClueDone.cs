/*
 * Holds back a tutorial section on early entry: it calls AbortStart on the section and waits for
 * the configured clue combination's OnUnlockComplete event. When that fires, it opens the
 * section's linked sequence and destroys this component, so the delay happens only once.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

[RequireComponent(typeof(TutorialSection))]
public class DelayTutorialUntilCombinedClueDone : MonoBehaviour
{
    [HideInInspector, SerializeField] private TutorialSection _linkedSection;
    [SerializeField] private ClueCombination _clueCombination;

    private void Awake()
    {
        _linkedSection.OnSectionEarlyEntered += StartDelay;
    }

    private void StartDelay()
    {
        _linkedSection.AbortStart();
        _clueCombination.OnUnlockComplete += OpenAfterDelay;
    }

    private void OpenAfterDelay()
    {
        _linkedSection.LinkedSequence.Open();
        Destroy(this);
    }

    private void OnDestroy()
    {
        _linkedSection.OnSectionEarlyEntered -= StartDelay;
        _clueCombination.OnUnlockComplete -= OpenAfterDelay;
    }
}
