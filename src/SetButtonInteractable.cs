/*
 * Sets a dialogue UI button's interactable state while its tutorial section is entered, and can
 * restore the earlier state when the section is left. The button is found by name through the
 * StringAccessibleObjectBridge on the standard dialogue UI. Each handler repeats the lookup
 * instead of caching the button. The state seen on entry is stored so the revert can write it
 * back.
 */
using PixelCrushers.DialogueSystem;
using Peldedex.Logs;
using UnityEngine;

[RequireComponent(typeof(TutorialSection))]
public class SetButtonInteractable : MonoBehaviour
{
    [SerializeField] private string _bridgedButtonName = string.Empty;
    [SerializeField] private bool _setInteractable;
    [SerializeField] private bool _revert;
    [SerializeField] private TutorialSection _linkedSection;

    private bool _wasInteractable;
    
    private void Awake()
    {
        _linkedSection.OnSectionEntered += SetInteractable;

        // The leave handler is attached only when revert is enabled; removing it in OnDestroy does
        // nothing if it was never added.
        if (_revert)
        {
            _linkedSection.OnSectionLeft += RevertInteractable;
        }
    }

    private void OnDestroy()
    {
        _linkedSection.OnSectionEntered -= SetInteractable;
        _linkedSection.OnSectionLeft -= RevertInteractable;
    }

    private void SetInteractable()
    {
        if (!GetBridgedButton(out UIButton button))
        {
            return;
        }
        // Captured just before the overwrite, so a later entry records whatever value is current
        // at that time.
        _wasInteractable = button.Interactable;
        SetInteractable(_setInteractable, button);
    }

    /// <summary>
    /// Returns false with button set to null, and logs a warning, when the dialogue UI, its bridge,
    /// the named object or its UIButton is missing.
    /// </summary>
    private bool GetBridgedButton(out UIButton button)
    {
        if (DialogueManager.standardDialogueUI == null || !DialogueManager.standardDialogueUI.TryGetComponent(out StringAccessibleObjectBridge bridge))
        {
            this.PostWarning("Could not find a standard dialogue UI with a StringAccessibleObjectBridge!");
            button = null;
            return false;
        }
            
        GameObject obj = bridge.GetObjectByIdentifier(_bridgedButtonName);
        if (obj == null || !obj.TryGetComponent(out button))
        {
            this.PostWarning("No appropriate object with name {0} found in StringAccessibleObjectBridge!", _bridgedButtonName);
            button = null;
            return false;
        }

        return true;
    }

    private void SetInteractable(bool value, UIButton button)
    {
        button.Interactable = value;
    }

    private void RevertInteractable()
    {
        if (!GetBridgedButton(out UIButton button))
        {
            return;
        }
        SetInteractable(_wasInteractable, button);
    }
}
