/*
 * While its sequence is open, a scene selectable is deselected and forced to a configured
 * interactable and occupied state, and afterwards both values are put back. Opening saves the
 * previous values into the two fields and closing restores them. OnSequenceClosed is raised by
 * Close, AbortiveHide and AbortiveClose alike.
 */
using UnityEngine;

[RequireComponent(typeof(TutorialSequence))]
public class TutorialSequenceSetSceneObjectInteractable : MonoBehaviour
{
    [SerializeField] private GameObjectSelectable _selectableToAwait = null;

    [SerializeField] private bool _interactable = false;

    private bool _wasInteractable = false;
    private bool _wasOccupied = false;

    private void Awake()
    {
        TutorialSequence linkedSequence = this.GetComponent<TutorialSequence>();
        linkedSequence.OnSequenceOpened += SetInteractive;
        linkedSequence.OnSequenceClosed += RevertInteractive;
    }

    private void OnDestroy()
    {
        TutorialSequence linkedSequence = this.GetComponent<TutorialSequence>();
        // Skips unsubscribing when the sequence component is already gone during teardown.
        if (linkedSequence == null)
            return;

        linkedSequence.OnSequenceOpened -= SetInteractive;
        linkedSequence.OnSequenceClosed -= RevertInteractive;
    }

    private void SetInteractive()
    {
        _wasInteractable = _selectableToAwait.IsInteractable;
        _wasOccupied = _selectableToAwait.IsOccupied;
        _selectableToAwait.Deselect(true);
        _selectableToAwait.SetInteractable(_interactable);
        _selectableToAwait.Occupy(_interactable);
    }

    private void RevertInteractive()
    {
        _selectableToAwait.SetInteractable(_wasInteractable);
        _selectableToAwait.Occupy(_wasOccupied);
    }
}
