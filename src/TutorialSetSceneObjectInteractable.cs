/*
 * When its section is entered and cannot yet be passed, one scene selectable is set to a
 * configured interactable state; nothing here changes it back when the section is left.
 */
using UnityEngine;

[RequireComponent(typeof(TutorialSection))]
public class TutorialSetSceneObjectInteractable : MonoBehaviour
{
    [SerializeField] private GameObjectSelectable _selectableToAwait = null;
    [SerializeField] private bool _interactable = true;

    [HideInInspector, SerializeField] private TutorialSection _linkedSection = null;

    private void Awake()
    {
        _linkedSection.OnSectionEntered += SetInteractive;
    }

    private void OnDestroy()
    {
        _linkedSection.OnSectionEntered -= SetInteractive;
    }

    private void SetInteractive()
    {
        if (_linkedSection.CanGoPast())
            return;

        _selectableToAwait.SetInteractable(_interactable);
    }
}
