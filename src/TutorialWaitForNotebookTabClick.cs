using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Script to wait until a player clicks the notebook tab.
/// </summary>
[RequireComponent(typeof(TutorialSection))]
public class TutorialWaitForNotebookTabClick : MonoBehaviour
{
    #region -Serialized Fields-

    // The bridged name of the tab button to wait for
    [SerializeField] private string _bridgedButtonName = string.Empty;

    // Other fields
    [HideInInspector] [SerializeField] private TutorialSection _linkedSection = null;

    #endregion

    #region -Private Fields-

    // Our tab button
    private UIButton _linkedButton = null;
    private Canvas _addedCanvas = null;
    private GraphicRaycaster _addedRaycaster = null;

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
            // The tab button is only known after the notebook opens and its profile grid has
            // finished filling.
            StartCoroutine(WaitForNotebookOpen());
            return;
        }

        // Listen to the tab button so we know when it is clicked
        _linkedButton.OnPressed += ClickedButton;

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

    private void ClickedButton(UIButton button)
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

            // Includes inactive children, so the populator is found even while its tab is hidden.
            profileGridPopulator = mainWindowStack.TopWindow.GetComponentInChildren<ProfileGridPopulator>(true);

            if (profileGridPopulator == null)
            {
                return false;
            }

            // The bridge must sit on the top window itself, not on a child.
            return profileGridPopulator.DonePopulatingProfile && mainWindowStack.TopWindow.TryGetComponent(out objectBridge);
        });

        GameObject gridMenu = objectBridge.GetObjectByIdentifier(_bridgedButtonName);

        // Assumes the bridged object has a UIButton; later null checks then skip the listener.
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

            // Removing the listener is needed because each entry adds ClickedButton again.
            _linkedButton.OnPressed -= ClickedButton;
        }
    }

    #endregion
}
