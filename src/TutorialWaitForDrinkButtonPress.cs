using System.Collections;
using UnityEngine;
using I2.Loc;
using UnityEngine.UI;

using Peldedex.Logs;

/// <summary>
/// Sections script for waiting for the button on the recipe entry to be pressed.
/// </summary>
[RequireComponent(typeof(TutorialSection))]
public class TutorialWaitForDrinkButtonPress : MonoBehaviour
{
    #region -Serialized Fields-

    /// <summary>
    /// Recipe entries are matched by localization term, not by the shown text.
    /// </summary>
    [SerializeField] private LocalizedString _recipeToTarget = string.Empty;
    [SerializeField] private string _bridgedObjectName = string.Empty;
    [HideInInspector] [SerializeField] private TutorialSection _linkedSection = null;

    #endregion

    #region -Private Fields-

    // The recipe to listen to opening
    private RecipePageEntry _recipePageEntry = null;

    #endregion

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
            return;
        }

        // Check for if we dont have a recipe page yet
        if (_recipePageEntry == null)
        {
            // The active flag is passed on, so a leave that comes before the page appears still
            // runs as a removal.
            StartCoroutine(WaitForRecipeToSpawn(active));
            return;
        }

        // Fund our ongoing event response object
        GameObject targetObject = _recipePageEntry.GetComponent<StringAccessibleObjectBridge>().GetObjectByIdentifier(_bridgedObjectName);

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
            // Assign it to our event system as the selected item
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(targetObject);

            // Enable the raycaster
            if (!targetObject.TryGetComponent<GraphicRaycaster>(out GraphicRaycaster graphicRaycaster))
            {
                targetObject.AddComponent<GraphicRaycaster>();
            }

            // Subscribe to the button
            if (!targetObject.TryGetComponent<Button>(out Button buttonObject))
            {
                this.PostWarning("No Button found on object provided for TutorialWaitForDrinkButtonPress!");
                // Unlike the dialogue step, a missing Button completes the section instead of
                // stalling it.
                ContinueOnPress();
                return;
            }

            buttonObject.onClick.AddListener(ContinueOnPress);
        }
        else
        {
            // Disable the raycaster
            if (targetObject.TryGetComponent(out GraphicRaycaster graphicRaycaster))
            {
                Destroy(graphicRaycaster);
            }

            // Unsubscribe to the button
            if (!targetObject.TryGetComponent<Button>(out Button buttonObject))
            {
                this.PostWarning("No Button found on object provided for TutorialWaitForDrinkButtonPress!");
                return;
            }

            buttonObject.onClick.RemoveListener(ContinueOnPress);
        }
    }

    /// <summary>
    /// CAlled to wait until our recipe page exists.
    /// </summary>
    /// <returns></returns>
    private IEnumerator WaitForRecipeToSpawn(bool activeAfterDone)
    {
        // Get our recipe menu
        UIWindowStack mainWindowStack = UICanvas.GetCanvasWindowStack(ECanvasType.Main);
        RecipeMenu recipeMenu = null;

        yield return new WaitUntil(() =>
        {
            // Only a RecipeMenu on top of the main window stack counts; another window on top
            // keeps waiting.
            return mainWindowStack.TopWindow != null && mainWindowStack.TopWindow.TryGetComponent<RecipeMenu>(out recipeMenu);
        });

        // Wait until we get our page
        yield return new WaitUntil(() =>
        {
            // The assignment inside the condition keeps the found entry once it is not null.
            return recipeMenu.FinishedLoading && (_recipePageEntry = recipeMenu.GetEntryByLocalizeTerm(_recipeToTarget.mTerm)) != null;
        });

        SetRaycastAndListen(activeAfterDone);
    }

    /// <summary>
    /// Called when the button is pressed to wait.
    /// </summary>
    private void ContinueOnPress()
    {
        // Remove our raycast and continue
        SetRaycastAndListen(false);
        _linkedSection.WantToLeave();
    }

    #endregion
}
