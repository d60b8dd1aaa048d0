using Peldedex.Logs;
using UnityEngine;

/// <summary>
/// This class hooks onto an object selectable object in the scene and waits until the user
/// clicks on it before progressing to the next section.
/// </summary>
[RequireComponent(typeof(TutorialSection))]
public class TutorialWaitForSceneObjectPress : MonoBehaviour
{
    [SerializeField]
    private GameObjectSelectable _selectableToAwait = null;
    [HideInInspector]
    [SerializeField]
    private TutorialSection _linkedSection;
    [SerializeField]
    private bool _forceListenWhenCompleted = false;

    private void Awake()
    {
        _linkedSection.OnSectionEntered += StartListening;
        _linkedSection.OnSectionLeft += StopListening;
    }

    private void OnDestroy()
    {
        _linkedSection.OnSectionEntered -= StartListening;
        _linkedSection.OnSectionLeft -= StopListening;
    }

    /// <summary>
    /// Sections already past (CanGoPast) attach no listener unless forced, so a replayed or
    /// completed section doesn't wait for a press again.
    /// </summary>
    private void StartListening()
    {
        if (_linkedSection.CanGoPast() && !_forceListenWhenCompleted)
        {
            return;
        }

        if (_selectableToAwait == null)
        {
            this.PostWarning("Attempted to start listening for scene object press on tutorial {0}, but no selectable was linked!", gameObject.name);
            return;
        }

        _selectableToAwait.OnInteract.AddListener(OnObjectPressed);
    }

    private void OnObjectPressed()
    {
        // Unhook first so a second press on the same selectable can't call WantToLeave twice.
        StopListening();
        _linkedSection.WantToLeave();
    }

    private void StopListening()
    {
        // With no selectable linked there is nothing to remove.
        if (_selectableToAwait == null)
        {
            return;
        }

        _selectableToAwait.OnInteract.RemoveListener(OnObjectPressed);
    }
}
