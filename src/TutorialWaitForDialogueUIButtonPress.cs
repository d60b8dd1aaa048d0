using UnityEngine;
using PixelCrushers.DialogueSystem;

using Peldedex.Logs;

using UnityEngine.UI;

/// <summary>
/// Script to wait until a player presses the continue button on a dialogue UI.
/// </summary>
[RequireComponent(typeof(TutorialSection))]
public class TutorialWaitForDialogueUIButtonPress : MonoBehaviour
{
    #region -Serialized Fields-

    [SerializeField] private string _bridgedObjectName = string.Empty;
    [HideInInspector] [SerializeField] private TutorialSection _linkedSection = null;

    #endregion

    private GraphicRaycaster _addedRaycaster;

    #region -MonoBehaviour Methods-

    private void Awake()
    {
        // Add our events subscribed to the section toggle events
        _linkedSection.OnSectionEntered += EnableRaycastAndStartListening;
        _linkedSection.OnSectionLeft += RemoveRaycastAndStopListening;
    }

    private void OnDestroy()
    {
        // Remove our events subscribed to the section toggle events
        _linkedSection.OnSectionEntered -= EnableRaycastAndStartListening;
        _linkedSection.OnSectionLeft -= RemoveRaycastAndStopListening;
    }

    #endregion

    #region -Private Methods-

    /// <summary>
    /// Enable our raycast and start listening.
    /// </summary>
    private void EnableRaycastAndStartListening()
    {
        // Entering and leaving share one path, so both look up the same bridged object.
        SetRaycastAndListen(true);
    }

    /// <summary>
    /// Disable our raycast and stop listening.
    /// </summary>
    private void RemoveRaycastAndStopListening()
    {
        SetRaycastAndListen(false);
    }

    /// <summary>
    /// This function handles setting our subscription and raycast effects.
    /// </summary>
    /// <param name="active">Whether or not we should be listening or raycasting</param>
    private void SetRaycastAndListen(bool active)
    {
        // If we already did this section go along
        if (_linkedSection.CanGoPast())
        {
            // Leaving a finished section also returns here, so nothing is undone twice.
            return;
        }

        // Find our target object from our dialogue UI
        if (DialogueManager.standardDialogueUI == null || !DialogueManager.standardDialogueUI.TryGetComponent(out StringAccessibleObjectBridge bridge))
        {
            this.PostWarning("Could not find a standard dialogue UI with a StringAccessibleObjectBridge!");
            return;
        }

        GameObject targetObject = bridge.GetObjectByIdentifier(_bridgedObjectName);

        // Verify it isn't null
        if (targetObject == null)
        {
            this.PostWarning("No object with name {0} found in StringAccessibleObjectBridge!", _bridgedObjectName);
            return;
        }

        // Enable our raycaster on the object
        // Device if we are starting or ending this
        if (active)
        {
            // Enable the raycaster
            if (!targetObject.TryGetComponent<GraphicRaycaster>(out GraphicRaycaster graphicRaycaster))
            {
                // No Canvas is added here, so the button is not sent to the front.
                _addedRaycaster = targetObject.AddComponent<GraphicRaycaster>();
            }

            // Subscribe to the button
            if (!targetObject.TryGetComponent<Button>(out Button buttonObject))
            {
                this.PostWarning("No Button found on object provided for WaitForButtonPress!");
                // With no Button nothing listens, so the section waits until something else ends
                // it.
                return;
            }

            buttonObject.onClick.AddListener(ContinueOnPress);
        }
        else
        {
            // Only the raycaster added here is removed; one that was already there stays.
            if (_addedRaycaster != null)
            {
                Destroy(_addedRaycaster);
                _addedRaycaster = null;
            }

            // Unsubscribe to the button
            if (!targetObject.TryGetComponent<Button>(out Button buttonObject))
            {
                this.PostWarning("No Button found on object provided for WaitForButtonPress!");
                return;
            }

            buttonObject.onClick.RemoveListener(ContinueOnPress);
        }
    }

    /// <summary>
    /// Called when the button is pressed to wait.
    /// </summary>
    private void ContinueOnPress()
    {
        // Remove our raycast and continue
        SetRaycastAndListen(false);
        // The listener is removed before WantToLeave, so a second click cannot ask to leave again.
        _linkedSection.WantToLeave();
    }

    #endregion
}
