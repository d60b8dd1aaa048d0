/*
 * Postpones a tutorial section until the minigame generator has created a minigame. On early entry
 * it calls AbortStart and runs a coroutine through CoroutineAssistant that waits until Minigame is
 * non-null, then opens the linked sequence and destroys itself.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(TutorialSection))]
public class DelayTutorialUntilMinigameOpened : MonoBehaviour
{
    [HideInInspector, SerializeField] private TutorialSection _linkedSection;
    [SerializeField] private MiniGameGenerator _miniGameGenerator;
    
    private void Awake()
    {
        _linkedSection.OnSectionEarlyEntered += StartDelay;
    }

    private void StartDelay()
    {
        _linkedSection.AbortStart();
        CoroutineAssistant.AssistCoroutine(WaitUntilMinigameOpen());
    }

    private IEnumerator WaitUntilMinigameOpen()
    {
        // WaitUntil re-checks the predicate each frame and resumes as soon as a minigame exists.
        yield return new WaitUntil(() => _miniGameGenerator.Minigame != null);
        OpenAfterDelay();
    }

    private void OpenAfterDelay()
    {
        _linkedSection.LinkedSequence.Open();
        Destroy(this);
    }

    private void OnDestroy()
    {
        _linkedSection.OnSectionEarlyEntered -= StartDelay;
    }
}
