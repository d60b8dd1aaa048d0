using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Peldedex.Logs;

/// <summary>
/// Script to wait until a player places clues onto a grid before continuing.
/// Expects all clues to be given already.
/// </summary>
[RequireComponent(typeof(TutorialSection))]
public class TutorialWaitForCluePlacementOnGrid : MonoBehaviour
{
    #region -Serialized Fields-

    // Which clues to wait for, the ClueSelection window itself
    [SerializeField] [Clue] private List<int> _cluesToPlace = null;
    [SerializeField] private ClueListPopulator _cluePopulator = null;
    [SerializeField] private UIDropArea _clueSibling = null;

    // Other fields
    [HideInInspector] [SerializeField] private TutorialSection _linkedSection = null;

    #endregion

    #region -Private Static Fields-

    /// <summary>
    /// Not read anywhere in this class; completion is decided by the clue count in
    /// VerifyEnoughAdded.
    /// </summary>
    private static int AMOUNT_OF_SIBLINGS = 2;

    #endregion

    #region -Private Fields-

    private List<Canvas> _clueCanvases = null;
    private List<GraphicRaycaster> _clueRaycasters = null;

    #endregion

    #region -MonoBehaviour Methods-

    private void Awake()
    {
        _clueCanvases = new List<Canvas>();
        _clueRaycasters = new List<GraphicRaycaster>();

        // Add our events subscribed to the section toggle events
        _linkedSection.OnSectionEntered += EnableRaycastAndStartListening;
        _linkedSection.OnSectionLeft += SendObjectsBackAndUnsubscribe;
    }

    private void OnDestroy()
    {
        // Remove our events subscribed to the section toggle events
        _linkedSection.OnSectionEntered -= EnableRaycastAndStartListening;
        _linkedSection.OnSectionLeft -= SendObjectsBackAndUnsubscribe;
    }

    #endregion

    #region -Private Methods-

    /// <summary>
    /// Enable our raycast and start listening.
    /// </summary>
    private void EnableRaycastAndStartListening()
    {
        // If we already did this section go along
        if (_linkedSection.CanGoPast())
        {
            return;
        }

        // Check if our populator is populated yet
        if (!_cluePopulator.Populated)
        {
            // The coroutine calls this method again once Populated is true, so every check above
            // is repeated then.
            StartCoroutine(WaitUntilGridPopulated());
            return;
        }

        // Find the clues we need
        List<GameObject> targetObjects = new List<GameObject>();

        // If any one listed clue is missing, the whole section completes at once and no clue is
        // raised.
        foreach (int clueID in _cluesToPlace)
        {
            ClueUI clueUI = _cluePopulator.GetClueUIFromID(clueID);

            if (clueUI == null)
            {
                this.PostWarning("Could not find appropriate clue with index {0} for {1}, auto completing!", clueID, gameObject.name);
                _linkedSection.SetCompleted();
                return;
            }

            targetObjects.Add(clueUI.gameObject);
        }


        // Enable the raycaster on the clueUI's so they can be dragged
        foreach (GameObject clueToPlace in targetObjects)
        {
            // Add the canvas
            if (!clueToPlace.TryGetComponent<Canvas>(out Canvas clueCanvas))
            {
                // Only a Canvas added here is destroyed again on leave.
                clueCanvas = clueToPlace.AddComponent<Canvas>();
                _clueCanvases.Add(clueCanvas);
            }

            // Add the raycaster
            if (!clueToPlace.TryGetComponent<GraphicRaycaster>(out GraphicRaycaster graphicRaycaster))
            {
                graphicRaycaster = clueToPlace.AddComponent<GraphicRaycaster>();
                _clueRaycasters.Add(graphicRaycaster);
            }

            _linkedSection.SendCanvasToFront(clueCanvas);
        }

        // Listen to the clue sibling place event
        _clueSibling.OnAttached.AddListener(VerifyEnoughAdded);
    }

    private void VerifyEnoughAdded(RectTransform rectTransform)
    {
        // Counts every child of the drop area, not only listed clues, so with three listed clues
        // the step ends on the third child of any kind.
        if (_clueSibling.transform.childCount == _cluesToPlace.Count)
        {
            CompletedStep();
        }
    }

    /// <summary>
    /// Called when we are completely done, we wait for them to leave etc.
    /// </summary>
    private void CompletedStep()
    {
        // Send stuff back
        SendObjectsBackAndUnsubscribe();

        // Go next
        _linkedSection.WantToLeave();
    }

    /// <summary>
    /// Remove canvasses and such.
    /// </summary>
    private void SendObjectsBackAndUnsubscribe()
    {
        // If we already did this section go along
        if (_linkedSection.CanGoPast())
        {
            return;
        }

        // Remove the stuff we added
        // Remove the raycasters
        foreach (GraphicRaycaster graphicRaycaster in _clueRaycasters)
        {
            // Entries can already be destroyed by Unity while the section waits, so null entries
            // are skipped.
            if (graphicRaycaster != null)
            {
                Destroy(graphicRaycaster);
            }
        }

        _clueRaycasters.Clear();

        // Remove the canvases
        foreach (Canvas clueCanvas in _clueCanvases)
        {
            if (clueCanvas != null)
            {
                Destroy(clueCanvas);
            }
        }

        _clueCanvases.Clear();

        // Removing the listener here makes a second call harmless, since CompletedStep and
        // OnSectionLeft can both run this.
        _clueSibling.OnAttached.RemoveListener(VerifyEnoughAdded);
    }

    /// <summary>
    /// Wait until out grid populator has any clues.
    /// </summary>
    /// <returns></returns>
    private IEnumerator WaitUntilGridPopulated()
    {
        // Polls once per frame; the coroutine stops if this object is disabled or destroyed.
        yield return new WaitUntil(() =>
        {
            return _cluePopulator.Populated;
        });

        EnableRaycastAndStartListening();
    }

    #endregion
}
