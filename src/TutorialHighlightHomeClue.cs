/*
 * Brings one clue in the home clue list above the tutorial blackout while its section is active.
 * If the list has not been populated yet, a coroutine waits for ClueListPopulator.Populated and
 * then retries. The Canvas found or added on the clue is kept in _linkedCanvas, so leaving the
 * section can remove it again.
 */
using Peldedex.Logs;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(TutorialSection))]
public class TutorialHighlightHomeClue : MonoBehaviour
{
    [SerializeField][Clue] private int _clueIDToHighlight;
    [SerializeField] private ClueListPopulator _cluePopulator = null;

    [HideInInspector][SerializeField] private TutorialSection _linkedSection = null;
    /// <summary>
    /// Holds the Canvas used for the highlight; null when nothing is highlighted.
    /// </summary>
    private Canvas _linkedCanvas = null;

    private void Awake()
    {
        _linkedSection.OnSectionEntered += HighlightClue;
        _linkedSection.OnSectionLeft += RemoveHighlight;
    }

    private void OnDestroy()
    {
        _linkedSection.OnSectionEntered -= HighlightClue;
        _linkedSection.OnSectionLeft -= RemoveHighlight;
    }

    private void HighlightClue()
    {
        //This stops an issue presented on the web, where the home ring can be highlighted when reentering it from the final clue
        if (_linkedSection.CanGoPast())
        {
            return;
        }

        if (!_cluePopulator.Populated)
        {
            StartCoroutine(WaitUntilGridPopulated());
            return;
        }

        // _clueIDToHighlight must match a clue the populator produced; otherwise only a warning is
        // posted.
        ClueUI clueUI = _cluePopulator.GetClueUIFromID(_clueIDToHighlight);
        if (clueUI == null)
        {
            this.PostWarning("Could not find clue for {0}, can't highlight it!", gameObject.name);
            return;
        }

        SendObjectToFront(clueUI.gameObject);
    }

    private void SendObjectToFront(GameObject targetObject)
    {
        if (!targetObject.TryGetComponent(out _linkedCanvas))
        {
            _linkedCanvas = targetObject.AddComponent<Canvas>();
        }
        _linkedSection.SendCanvasToFront(_linkedCanvas);
    }

    private void RemoveHighlight()
    {
        if (_linkedCanvas != null)
        {
            // GraphicRaycaster depends on a Canvas, so it is destroyed together with it.
            if (_linkedCanvas.TryGetComponent(out GraphicRaycaster blocker))
            {
                Destroy(blocker);
            }
            Destroy(_linkedCanvas);
            // Cleared so that a second RemoveHighlight call does nothing.
            _linkedCanvas = null;
        }
    }

    private IEnumerator WaitUntilGridPopulated()
    {
        yield return new WaitUntil(() => _cluePopulator.Populated);
        HighlightClue();
    }
}
