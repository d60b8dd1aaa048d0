using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Script to wait until a player selects the case tab of the notebook.
/// </summary>
[RequireComponent(typeof(TutorialSection))]
public class TutorialWaitForNotebookTabSelection : MonoBehaviour
{
    #region -Serialized Fields-

    // The bridged name of the tab button to highlight
    [SerializeField] private string _bridgedButtonName = string.Empty;

    // Other fields
    [HideInInspector] [SerializeField] private TutorialSection _linkedSection = null;

    #endregion

    #region -Private Fields-

    // Our tab button
    private UIButton _linkedButton = null;
    private Canvas _addedCanvas = null;
    private GraphicRaycaster _addedRaycaster = null;

    // Don't know why this is limited to only be on the notebook, but it is a component on it
    private Notebook _notebook = null;

    #endregion

    #region -MonoBehaviour Methods-

    private void Awake()
    {
        // Add our events subscribed to the section toggle events
        _linkedSection.OnSectionEntered += EnableRaycastAndStartListening;
        _linkedSection.OnSectionLeft += SendButtonBackAndUnsubscribe;
    }

    private void OnDestroy()
    {
        // Remove our events subscribed to the section toggle events
        _linkedSection.OnSectionEntered -= EnableRaycastAndStartListening;
        _linkedSection.OnSectionLeft -= SendButtonBackAndUnsubscribe;
    }

    #endregion

    #region -Private Methods-

    /// <summary>
    /// Called when the section is entered.
    /// </summary>
    private void EnableRaycastAndStartListening()
    {
        // If we already did this section go along
        if (_linkedSection.CanGoPast())
        {
            return;
        }

        // Find the tab button if we haven't
        if (_linkedButton == null)
        {
            // Like the click step, but completion comes from the notebook tab change event, not
            // the button press.
            StartCoroutine(WaitForNotebookOpen());
            return;
        }

        // Listen for tab changes, once only, each time the section is entered
        if (_notebook != null)
        {
            _notebook.OnActiveTabChange -= ChangedTab;
            _notebook.OnActiveTabChange += ChangedTab;
        }

        // Enable the raycaster on the tab button so it can be clicked
        GameObject tabButton = _linkedButton.gameObject;

        // Selects the clue with any graphic raycaster, this is how we check every button loaded in the grid
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(tabButton);

        // Enable our canvas, sending it to the top
        if (!tabButton.TryGetComponent<Canvas>(out Canvas clueCanvas))
        {
            clueCanvas = tabButton.AddComponent<Canvas>();
            _addedCanvas = clueCanvas;
        }

        _linkedSection.SendCanvasToFront(clueCanvas);

        // Enable it's raycast
        if (!tabButton.TryGetComponent<GraphicRaycaster>(out GraphicRaycaster graphicRaycaster))
        {
            _addedRaycaster = tabButton.AddComponent<GraphicRaycaster>();
        }
    }

    /// <summary>
    /// Cleans up and moves on.
    /// </summary>
    private void ClickedButton()
    {
        SendButtonBackAndUnsubscribe();
        _linkedSection.WantToLeave();
    }

    /// <summary>
    /// Called to wait until we unlock the notebook to find our tab button.
    /// </summary>
    /// <returns></returns>
    private IEnumerator WaitForNotebookOpen()
    {
        // Get our notebook
        UIWindowStack mainWindowStack = UICanvas.GetCanvasWindowStack(ECanvasType.Main);
        StringAccessibleObjectBridge objectBridge = null;
        ProfileGridPopulator profileGridPopulator = null;


        yield return new WaitUntil(() =>
        {
            // Must not be null and have the object bridge
            if (mainWindowStack.TopWindow == null)
            {
                return false;
            }

            profileGridPopulator = mainWindowStack.TopWindow.GetComponentInChildren<ProfileGridPopulator>(true);

            if (profileGridPopulator == null)
            {
                return false;
            }

            return profileGridPopulator.DonePopulatingProfile && mainWindowStack.TopWindow.TryGetComponent(out objectBridge);
        });

        // Subscribe to the tab changes
        _notebook = mainWindowStack.TopWindow.GetComponent<Notebook>();

        if (_notebook != null)
        {
            // Any way of switching to the Case tab counts, not only pressing the highlighted
            // button.
            _notebook.OnActiveTabChange += ChangedTab;
        }

        GameObject gridMenu = objectBridge.GetObjectByIdentifier(_bridgedButtonName);

        _linkedButton = gridMenu.GetComponent<UIButton>();

        EnableRaycastAndStartListening();
    }

    /// <summary>
    /// Remove raycasting and stop listening after this step is done, or if game was skipped.
    /// </summary>
    private void SendButtonBackAndUnsubscribe()
    {
        // If we already did this section go along
        if (_linkedSection.CanGoPast())
        {
            return;
        }

        if (_linkedButton)
        {
            GameObject tabButton = _linkedButton.gameObject;

            // Only the raycaster and canvas added here are removed; ones already there stay.
            if (_addedRaycaster != null)
            {
                Destroy(_addedRaycaster);
                _addedRaycaster = null;
            }

            if (_addedCanvas != null)
            {
                Destroy(_addedCanvas);
                _addedCanvas = null;
            }
        }

        // Done outside the button check so the tab listener is always dropped on leave.
        if (_notebook!=null)
        {
            _notebook.OnActiveTabChange -= ChangedTab;
        }
    }

    /// <summary>
    /// Called when any tab changes in the notebook.
    /// </summary>
    private void ChangedTab(ENotebookTab oldTan, ENotebookTab newTab)
    {
        // Only a change to the Case tab ends the step; other tab changes keep the highlight.
        if (newTab==ENotebookTab.Case)
        {
            ClickedButton();
        }
    }

    #endregion
}
