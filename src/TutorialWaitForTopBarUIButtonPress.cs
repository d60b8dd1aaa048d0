/*
 * Holds a tutorial section until a named top bar button is clicked. Entering the section finds the
 * top bar, looks up the button through its string bridge, makes sure the button can receive clicks
 * and listens for it. Leaving or clicking undoes this, and a click also asks the section to leave.
 * Each failed lookup posts a warning and stops there.
 */
using Peldedex.Logs;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class will await a button press from the scene bridged UI and continue on to the next step
/// on click.
/// </summary>
[RequireComponent(typeof(TutorialSection))]
public class TutorialWaitForTopBarUIButtonPress : MonoBehaviour
{
    /// <summary>
    /// Identifier passed to the bridge's GetObjectByIdentifier. It must match an entry there, or no
    /// listener is added.
    /// </summary>
    [SerializeField]
    private string _bridgedObjectName = string.Empty;
    [HideInInspector]
    [SerializeField]
    private TutorialSection _linkedSection;

    /// <summary>
    /// Null unless this component created the raycaster; reset after it is destroyed.
    /// </summary>
    private GraphicRaycaster _addedRaycaster;

    private void Awake()
    {
        _linkedSection.OnSectionEntered += EnableRaycastAndStartListening;
        _linkedSection.OnSectionLeft += RemoveRaycastAndStopListening;
    }

    private void OnDestroy()
    {
        _linkedSection.OnSectionEntered -= EnableRaycastAndStartListening;
        _linkedSection.OnSectionLeft -= RemoveRaycastAndStopListening;
    }

    private void EnableRaycastAndStartListening()
    {
        SetRaycastAndListen(true);
    }

    private void RemoveRaycastAndStopListening()
    {
        SetRaycastAndListen(false);
    }

    private void SetRaycastAndListen(bool active)
    {
        // When the section can already be passed, both setup and teardown are skipped, so a
        // completed step adds no listener.
        if (_linkedSection.CanGoPast())
        {
            return;
        }

        // The top bar is searched for on every call rather than cached, so entering and leaving
        // each find it again.
        TopBar topBar = FindObjectOfType<TopBar>();

        if (topBar == null || !topBar.TryGetComponent<StringAccessibleObjectBridge>(out StringAccessibleObjectBridge objectBridge))
        {
            this.PostWarning("Could not find a top bar with a StringAccessibleObjectBridge!");
            return;
        }

        GameObject objectToEnable = objectBridge.GetObjectByIdentifier(_bridgedObjectName);

        if (objectToEnable == null)
        {
            this.PostWarning("No object with name {0} found in StringAccessibleObjectBridge!", _bridgedObjectName);
            return;
        }

        if (active)
        {
            // A raycaster is added only if missing, so the button can receive clicks during this
            // step; leaving destroys only the raycaster added here, keeping one that was already
            // there.
            if (!objectToEnable.TryGetComponent<GraphicRaycaster>(out GraphicRaycaster raycaster))
            {
                _addedRaycaster = objectToEnable.AddComponent<GraphicRaycaster>();
            }

            // If the button is missing, a raycaster added just above stays until the section is
            // left.
            if (!objectToEnable.TryGetComponent(out Button button))
            {
                this.PostWarning("No Button found on object provided for WaitForButtonPress!");
                return;
            }

            button.onClick.AddListener(ContinueOnPress);

            return;
        }

        if (_addedRaycaster != null)
        {
            Destroy(_addedRaycaster);
            _addedRaycaster = null;
        }

        if (!objectToEnable.TryGetComponent(out Button otherButton))
        {
            this.PostWarning("No Button found on object provided for WaitForButtonPress!");
            return;
        }

        otherButton.onClick.RemoveListener(ContinueOnPress);
    }

    private void ContinueOnPress()
    {
        // Teardown runs before WantToLeave, so the listener is already removed when the leave
        // request is made and one click gives one request.
        SetRaycastAndListen(false);
        _linkedSection.WantToLeave();
    }
}
