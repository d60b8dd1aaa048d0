/*
 * Highlights one top bar element while its section is active: the element pulses and is raised
 * through a canvas sent to the front, and an optional second element's button is disabled.
 * Entering and leaving the section call the same routine with true and false, and that routine
 * looks the objects up again each time.
 */
using Peldedex.Logs;
using UnityEngine;

[RequireComponent(typeof(TutorialSection))]
public class TutorialTopBarUIHighlight : MonoBehaviour
{
    [SerializeField] private string _bridgedObjectName = string.Empty;

    [SerializeField] private string _disabledObjectName = string.Empty;
    private bool _wasInteractable;

    [HideInInspector, SerializeField] private TutorialSection _linkedSection = null;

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
        // The top bar and its bridge are found again on every call; if either is missing, nothing
        // changes.
        TopBar topBar = FindObjectOfType<TopBar>();

        StringAccessibleObjectBridge bridge;
        if (topBar == null || !topBar.TryGetComponent(out bridge))
        {
            this.PostWarning("Could not find a top bar with a StringAccessibleObjectBridge!");
            return;
        }

        GameObject linkedObject = bridge.GetObjectByIdentifier(_bridgedObjectName);
        UIPulseColour pulseColour;
        // The highlighted object must exist and carry UIPulseColour; otherwise the routine stops
        // before touching the disabled object.
        if (linkedObject == null || !linkedObject.TryGetComponent(out pulseColour))
        {
            this.PostWarning("No appropriate object with name {0} found in StringAccessibleObjectBridge!", _bridgedObjectName);
            return;
        }

        GameObject disabledObject = bridge.GetObjectByIdentifier(_disabledObjectName);

        if (active)
        {
            if (disabledObject != null)
            {
                UIButton button = disabledObject.GetComponent<UIButton>();
                // The button's previous state is saved here and written back when the highlight
                // ends.
                _wasInteractable = button.Interactable;
                button.Interactable = false;
            }
            
            pulseColour.StartPulsing();

            Canvas canvas;
            if (!linkedObject.TryGetComponent(out canvas))
            {
                // A canvas is added when missing so the element can be given its own sorting.
                canvas = linkedObject.AddComponent<Canvas>();
            }

            _linkedSection.SendCanvasToFront(canvas);
        }
        else
        {
            if (disabledObject != null)
            {
                disabledObject.GetComponent<UIButton>().Interactable = _wasInteractable;
            }
            
            pulseColour.StopPulsing();
            Canvas canvas;

            if (linkedObject.TryGetComponent(out canvas))
            {
                // Any canvas on the object is removed when the highlight ends.
                Destroy(canvas);
            }
        }
    }

    private void DisableHighlight()
    {
        SetHighlightActive(false);
    }
}
