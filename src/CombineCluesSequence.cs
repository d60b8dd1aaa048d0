/*
 * Plays a clue combination reveal as one tween sequence, then waits for a click to dismiss it.
 * StartSequence queues the group fade-in, a pause, a move toward the target, another pause and the
 * description fade. The last step hooks CompleteCombination to the click action. That handler
 * fades the group out, raises OnSequenceComplete and destroys this object.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

public class CombineCluesSequence : TransitionSequence
{
    [SerializeField]
    private float _waitBetweenShowAndMove = 2f;
    [SerializeField]
    private float _waitBetweenMoveAndDescription = 1f;

    [SerializeField]
    private ObjectDuration<CanvasGroup> _combinationCanvasGroup;
    [SerializeField]
    private ObjectDuration<Transform> _moveToTarget;
    [SerializeField]
    private Transform _target;
    [SerializeField]
    private ObjectDuration<CanvasGroup> _descriptionGroup;

    [SerializeField]
    private InputActionReference _clickAction;
    public UnityEvent OnSequenceComplete;

    public override bool StartSequence()
    {
        // When the base StartSequence returns false, nothing is appended or played and false is
        // passed back.
        if (!base.StartSequence())
        {
            return false;
        }

        AppendCanvasGroupFade(_sequence, _combinationCanvasGroup.Object, 1, _combinationCanvasGroup.Duration);
        AppendDelay(_sequence, _waitBetweenShowAndMove);
        AppendMove(_sequence, _moveToTarget, _target);
        AppendDelay(_sequence, _waitBetweenMoveAndDescription);
        AppendCanvasGroupFade(_sequence, _descriptionGroup.Object, 1, _descriptionGroup.Duration);
        // Subscribing only as the final step means clicks made while the earlier tweens run do not
        // end the combination.
        AppendCallback(_sequence, delegate { _clickAction.action.performed += CompleteCombination; _clickAction.action.Enable();});

        _sequence.Play();

        return true;
    }

    private void CompleteCombination(InputAction.CallbackContext context)
    {
        _combinationCanvasGroup.Object.DOFade(0, _combinationCanvasGroup.Duration).OnComplete(delegate {
            OnSequenceComplete?.Invoke();
            Destroy(gameObject);
        });
        // Unsubscribing right away, before the fade-out finishes, keeps a second click from
        // starting another fade and another completion.
        _clickAction.action.performed -= CompleteCombination;
    }
}
