using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using PixelCrushers.DialogueSystem;

using UnityEngine.UI;

using Peldedex.Logs;

/// <summary>
/// Script to wait until a player unlocks a clue, but will give an alternative clue ID if it is not there.
/// </summary>
[RequireComponent(typeof(TutorialSection))]
public class TutorialWaitForClueSelection : MonoBehaviour
{
    #region -Serialized Fields-

    // Which clue to wait for, the ClueSelection window itself
    [SerializeField] [Clue] private int _clueIDToUse = 0;
    /// <summary>
    /// Tried only when the main clue has no UI in the grid.
    /// </summary>
    [SerializeField] [Clue] private int _fallbackClueID = 0;

    [SerializeField] private UnityEngine.Events.UnityEvent _notebookOpenedEvent = null;

    // Other fields
    [SerializeField] private string _bridgedGridName = string.Empty;
    [HideInInspector] [SerializeField] private TutorialSection _linkedSection = null;

    #endregion

    #region -Private Fields-

    private ClueGridPopulator _cluePopulator = null;
    private ClueUISelection _clueUiSelection = null;
    private NotebookClues _notebookClues = null;

    // References to our clue buttons, for both regular and wiki clues
    private UIButton _linkedButton = null;
    private GiveClueButton _giveClueButton = null;

    // Confirm button for determining if to wait
    private UIButton _confirmButton = null;

    #endregion

    #region -MonoBehaviour Methods-

    private void Awake()
    {
        // Add our events subscribed to the section toggle events
        _linkedSection.OnSectionEntered += EnableRaycastAndStartListening;
        _linkedSection.OnSectionLeft += SendObjectsBackAndUnsubscribe;
    }

    private void OnDestroy()
    {
        // Remove our events subscribed to the section toggle events
        _linkedSection.OnSectionEntered -= EnableRaycastAndStartListening;
        _linkedSection.OnSectionLeft -= SendObjectsBackAndUnsubscribe;

        // LinkCreatePopUp subscribes this static event; it is also removed here in case the object
        // goes away before the step ends.
        UIPopUpWindow.OnPopUpButtonsCreated -= MakeConfirmButtonFront;

        if (_notebookClues != null)
        {
            _notebookClues.OnClueGiven -= GaveClue;
        }

        if (_linkedButton != null)
        {
            _linkedButton.OnPressed -= ShowClueInfo;
        }

        if (_clueUiSelection)
        {
            _clueUiSelection.OnInputOverridePressed -= ShowClueInfo;
        }
    }

    #endregion

    #region -Private Methods-

    /// <summary>
    /// Called when we have to use the actual clue.
    /// </summary>
    private void EnableRaycastAndStartListening()
    {
        // If we already did this section go along
        if (_linkedSection.CanGoPast())
        {
            return;
        }

        // Find the clue GridMenu if we haven't
        if (_cluePopulator == null)
        {
            // The populator is only reachable through the notebook window, so the lookup waits
            // until that window is on top.
            StartCoroutine(WaitForNotebookOpen());
            return;
        }

        // Check if our populator is populated yet
        if (!_cluePopulator.Populated)
        {
            StartCoroutine(WaitForCluesPopulated());
            return;
        }

        // Verify our stuff isn't null
        if (_clueUiSelection == null)
        {
            // Only warns; the step still goes on and works without the override input.
            this.PostWarning("Something went wrong, clue populator is filled, clue ui selection is not");
        }

        // Open notebook (Yucky)
        _notebookOpenedEvent?.Invoke();

        // Find the clue we need
        ClueUI clueUI = _cluePopulator.GetClueUIFromID(_clueIDToUse);

        // If we don't have a regular first, try getting a clue UI second (WikiClue)
        if (clueUI == null)
        {
            clueUI = _cluePopulator.GetClueUIFromID(_fallbackClueID);

            // If we don't have that either, wait for a random one to appear
            if (clueUI == null)
            {
                // Waits for either ID to show up, then runs this whole method again.
                StartCoroutine(WaitUntilAnyValidClue());
                return;
            }
        }

        // Clue giving is detected through NotebookClues; if the populator lacks it, GaveClue never
        // runs.
        if(_cluePopulator.TryGetComponent(out _notebookClues))
        {
            _notebookClues.OnClueGiven += GaveClue;
        }

        // Enable the raycaster on the clueUI so it can be clicked
        _linkedButton = clueUI.GetComponent<UIButton>();
        // A press moves the highlight from the clue to the give button in the tooltip.
        _linkedButton.OnPressed += ShowClueInfo;

        if (_clueUiSelection)
        {
            _clueUiSelection.OnInputOverridePressed += ShowClueInfo;
        }

        MakeGameObjectFront(_linkedButton.gameObject);
    }

    private void ShowClueInfo()
    {
        ShowClueInfo(null);
    }

    private void ShowClueInfo(UIButton button)
    {
        // Link our "give clue" button, and unlink our linked button
        if (_cluePopulator.TryGetComponent(out ClueUISelection clueUISelection))
        {
            _giveClueButton = clueUISelection.ClueToolTip.GiveClueButton;
            // Removed first, so repeated presses keep a single subscription.
            _giveClueButton.GetComponent<UIButton>().OnPressed -= LinkCreatePopUp;
            _giveClueButton.GetComponent<UIButton>().OnPressed += LinkCreatePopUp;
            MakeGameObjectFront(_giveClueButton.gameObject);

            if (_linkedButton)
            {
                CleanGameObjectFront(_linkedButton.gameObject);
            }
        }
    }

    private void MakeGameObjectFront(GameObject gameObject)
    {
        // Selects the clue with any graphic raycaster, this is how we check every button loaded in the grid
        EventSystem.current.SetSelectedGameObject(gameObject);

        // Enable our canvas, sending it to the top
        if (!gameObject.TryGetComponent<Canvas>(out Canvas clueCanvas))
        {
            clueCanvas = gameObject.AddComponent<Canvas>();
        }

        _linkedSection.SendCanvasToFront(clueCanvas);

        // Enable it's raycast
        if (!gameObject.TryGetComponent<GraphicRaycaster>(out GraphicRaycaster graphicRaycaster))
        {
            // The raycaster lets the control take clicks through its own Canvas, which now sorts
            // in front.
            gameObject.AddComponent<GraphicRaycaster>();
        }
    }

    private void CleanGameObjectFront(GameObject gameObject)
    {
        // Clean up the raycaster
        if (gameObject.TryGetComponent(out GraphicRaycaster graphicRaycaster))
        {
            Destroy(graphicRaycaster);
        }

        // Clean up the canvas
        if (gameObject.TryGetComponent(out Canvas clueCanvas))
        {
            Destroy(clueCanvas);
        }
    }

    private void GaveClue(Clue givenClue)
    {
        // Either the main clue or the fallback clue ends the step.
        if (givenClue.Id == _clueIDToUse || givenClue.Id == _fallbackClueID)
        {
            SendObjectsBackAndUnsubscribe();
            _linkedSection.WantToLeave();
        }
    }

    /// <summary>
    /// Called to wait until we unlock the notebook to find our clue menu.
    /// </summary>
    /// <returns></returns>
    private IEnumerator WaitForNotebookOpen()
    {
        UIWindowStack mainWindowStack = UICanvas.GetCanvasWindowStack(ECanvasType.Main);
        StringAccessibleObjectBridge objectBridge = null;

        yield return new WaitUntil(() =>
        {
            // Must not be null and have the object bridge
            return mainWindowStack.TopWindow != null && mainWindowStack.TopWindow.TryGetComponent(out objectBridge);
        });

        // The bridge maps the serialized name to the grid menu, which must carry
        // ClueGridPopulator.
        GameObject gridMenu = objectBridge.GetObjectByIdentifier(_bridgedGridName);

        _cluePopulator = gridMenu.GetComponent<ClueGridPopulator>();
        _clueUiSelection = gridMenu.GetComponent<ClueUISelection>();

        EnableRaycastAndStartListening();
    }

    /// <summary>
    /// Called to wait until our populator is full.
    /// </summary>
    /// <returns></returns>
    private IEnumerator WaitForCluesPopulated()
    {
        yield return new WaitUntil(() =>
        {
            return _cluePopulator.Populated;
        });

        EnableRaycastAndStartListening();
    }

    /// <summary>
    /// Called to wait until any of our clues are valid.
    /// </summary>
    /// <returns></returns>
    private IEnumerator WaitUntilAnyValidClue()
    {
        yield return new WaitUntil(() =>
        {
            return _cluePopulator.GetClueUIFromID(_clueIDToUse) != null || _cluePopulator.GetClueUIFromID(_fallbackClueID) != null;
        });

        EnableRaycastAndStartListening();
    }

    /// <summary>
    /// Remove raycasting and stop listening after this step is done, or if game was skipped.
    /// </summary>
    private void SendObjectsBackAndUnsubscribe()
    {
        // If we already did this section go along
        if (_linkedSection.CanGoPast())
        {
            return;
        }

        UIPopUpWindow.OnPopUpButtonsCreated -= MakeConfirmButtonFront;

        if (_clueUiSelection)
        {
            _clueUiSelection.OnInputOverridePressed -= ShowClueInfo;
        }

        // Unsubscribe and remove this canvas and raycast
        if (_linkedButton)
        {
            CleanGameObjectFront(_linkedButton.gameObject);
            _linkedButton.OnPressed -= ShowClueInfo;
            // Depends on _notebookClues having been found; when the populator has no NotebookClues
            // it is still null here.
            _notebookClues.OnClueGiven -= GaveClue;
        }

        if (_giveClueButton)
        {
            CleanGameObjectFront(_giveClueButton.gameObject);
            _giveClueButton.GetComponent<UIButton>().OnPressed -= LinkCreatePopUp;
        }

        if (_confirmButton)
        {
            CleanGameObjectFront(_confirmButton.gameObject);
        }
    }

    /// <summary>
    /// Once we get the callback that we clicked something, create a pop up needing the confirm button.
    /// </summary>
    /// <param name="button"></param>
    private void LinkCreatePopUp(UIButton button)
    {
        UIPopUpWindow.OnPopUpButtonsCreated -= MakeConfirmButtonFront;
        UIPopUpWindow.OnPopUpButtonsCreated += MakeConfirmButtonFront;
    }

    private void MakeConfirmButtonFront(System.Collections.Generic.List<UIPopUpButton> buttons)
    {
        // Takes the first popup button as the confirm button, so the popup must create it first.
        _confirmButton = buttons[0];
        MakeGameObjectFront(_confirmButton.gameObject);

        if (_giveClueButton)
        {
            // Only the confirm button stays clickable once the popup is shown.
            CleanGameObjectFront(_giveClueButton.gameObject);
        }
    }

    #endregion
}
