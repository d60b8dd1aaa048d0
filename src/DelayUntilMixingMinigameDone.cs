/*
 * Postpones a tutorial section until the mixing minigame ends. On early entry it calls AbortStart
 * and adds a listener to the generator's OnMiniGameEnd, which opens the linked sequence and
 * destroys the component.
 */
using UnityEngine;

[RequireComponent(typeof(TutorialSection))]
public class DelayUntilMixingMinigameDone : MonoBehaviour
{
    [HideInInspector, SerializeField] private TutorialSection _linkedSection;
    [SerializeField] private MiniGameGenerator _miniGameGenerator;

    private void Awake()
    {
        _linkedSection.OnSectionEarlyEntered += DelayUntilDone;
    }

    private void DelayUntilDone()
    {
        _linkedSection.AbortStart();
        _miniGameGenerator.OnMiniGameEnd.AddListener(DelayComplete);
    }

    private void DelayComplete()
    {
        _linkedSection.LinkedSequence.Open();
        Destroy(this);
    }

    private void OnDestroy()
    {
        // RemoveListener on a listener that was never added does nothing, so teardown works
        // whether or not the delay started.
        _miniGameGenerator.OnMiniGameEnd.RemoveListener(DelayComplete);
        _linkedSection.OnSectionEarlyEntered -= DelayUntilDone;
    }
}
