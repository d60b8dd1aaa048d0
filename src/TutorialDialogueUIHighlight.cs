/*
 * Highlights a named dialogue UI element while its tutorial section is active. On entry it finds
 * the element through the StringAccessibleObjectBridge on the standard dialogue UI and starts its
 * UIPulseColour. It gives the element a Canvas, adding one if needed, and has the section send
 * that canvas to front; it can also make a second named button non-interactable. On leaving it
 * stops the pulse, destroys the element's Canvas and any GraphicRaycaster, and restores the second
 * button's earlier interactable state.
 */
using Peldedex.Logs;
using UnityEngine;

[RequireComponent(typeof(TutorialSection))]
public class TutorialDialogueUIHighlight : MonoBehaviour
{
    [SerializeField] private string _bridgedObjectName = string.Empty;
    [SerializeField] private string _disabledObjectName = string.Empty;

    /// <summary>
    /// Interactable state of the second button before entry, written back on leaving.
    /// </summary>
    private bool _wasInteractable;
    
    [HideInInspector, SerializeField] private TutorialSection _linkedSection;
    
    private void Awake()
    {
        _linkedSection.OnSectionEntered += ActivateHighlight;
        _linkedSection.OnSectionLeft += DisableHighlight;
    }

    private void OnDestroy()
    {
        _linkedSection.OnSectionEntered -= ActivateHighlight;
        _linkedSection.OnSectionLeft -= DisableHighlight;
    }

    private void ActivateHighlight()
    {
        SetHighlightActive(true);
    }

    private void SetHighlightActive(bool active)
    {
        // Both entry and leave repeat these lookups; nothing found here is cached between calls.
        if (PixelCrushers.DialogueSystem.DialogueManager.standardDialogueUI == null || !PixelCrushers.DialogueSystem.DialogueManager.standardDialogueUI.TryGetComponent(out StringAccessibleObjectBridge bridge))
        {
            this.PostWarning("Could not find a standard dialogue UI with a StringAccessibleObjectBridge!");
            return;
        }
            
        GameObject obj = bridge.GetObjectByIdentifier(_bridgedObjectName);
        if (obj == null || !obj.TryGetComponent(out UIPulseColour pulseColour))
        {
            this.PostWarning("No appropriate object with name {0} found in StringAccessibleObjectBridge!", _bridgedObjectName);
            return;
        }

        // Optional lookup: a missing second object only produces the bridge's warning, and the
        // highlight still goes ahead.
        GameObject otherObj = bridge.GetObjectByIdentifier(_disabledObjectName);
        
        if (active)
        {
            if (otherObj != null)
            {
                UIButton button = otherObj.GetComponent<UIButton>();
                _wasInteractable = button.Interactable;
                button.Interactable = false;
            }
            
            pulseColour.StartPulsing();
            
            if (!obj.TryGetComponent(out Canvas canvas))
            {
                canvas = obj.AddComponent<Canvas>();
            }
            _linkedSection.SendCanvasToFront(canvas);
        }
        else
        {
            if (otherObj != null)
            {
                UIButton button = otherObj.GetComponent<UIButton>();
                button.Interactable = _wasInteractable;
            }
            
            pulseColour.StopPulsing();
            
            // GraphicRaycaster depends on a Canvas on the same object, so it is removed together
            // with the Canvas. This happens even when the Canvas existed before entry.
            if (obj.TryGetComponent(out Canvas canvas))
            {
                if (obj.TryGetComponent(out UnityEngine.UI.GraphicRaycaster graphicRaycaster))
                {
                    Destroy(graphicRaycaster);
                }
                
                Destroy(canvas);
            }
        }
    }

    private void DisableHighlight()
    {
        SetHighlightActive(false);
    }
}
