/*
 * Makes a section wait until the player connects two chosen clues with pins. On entry it raises
 * both clue elements by giving each a front-sorted canvas and a raycaster, then listens for the
 * pin connector's connection event. A connection, or leaving the section, removes those components
 * and unsubscribes. If the clue grid is not filled yet, a coroutine waits and retries, and a
 * missing clue completes the section at once.
 */
using System.Collections;
using I2.Loc;
using PixelCrushers.CustomEnum;
using Peldedex.Logs;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(TutorialSection))]
public class TutorialWaitForClueConnection : MonoBehaviour
{
    [SerializeField, Clue] private int _clueIDFirst;
    [SerializeField, Clue] private int _clueIDSecond;
    [SerializeField] private ClueListPopulator _cluePopulator = null;
    [SerializeField] private PinConnector _pinConnector = null;

    [HideInInspector, SerializeField] private TutorialSection _linkedSection = null;

    private Canvas _firstCanvas;
    private Canvas _secondCanvas;
    private GraphicRaycaster _firstRaycaster;
    private GraphicRaycaster _secondRaycaster;

    private void Awake()
    {
        _linkedSection.OnSectionEntered += EnableRaycastAndStartListening;
        _linkedSection.OnSectionLeft += SendObjectsBackAndUnsubscribe;
    }

    private void OnDestroy()
    {
        _linkedSection.OnSectionEntered -= EnableRaycastAndStartListening;
        _linkedSection.OnSectionLeft -= SendObjectsBackAndUnsubscribe;
    }

    private void EnableRaycastAndStartListening()
    {
        // A section that can already be passed needs none of this setup.
        if (_linkedSection.CanGoPast())
            return;

        if (!_cluePopulator.Populated)
        {
            StartCoroutine(WaitUntilGridPopulated());
        }
        else
        {
            ClueUI first = _cluePopulator.GetClueUIFromID(_clueIDFirst);
            if (first == null)
            {
                this.PostWarning("Could not find appropriate first clue for {0}, auto completing!", gameObject.name);
                // A missing clue is logged and the section completes, so the tutorial does not
                // wait for a connection that cannot happen.
                _linkedSection.SetCompleted();
                return;
            }

            ClueUI second = _cluePopulator.GetClueUIFromID(_clueIDSecond);
            if (second == null)
            {
                this.PostWarning("Could not find appropriate second clue for {0}, auto completing!", gameObject.name);
                _linkedSection.SetCompleted();
                return;
            }

            GameObject firstObject = first.gameObject;
            if (!firstObject.TryGetComponent(out _firstCanvas))
            {
                _firstCanvas = firstObject.AddComponent<Canvas>();
            }
            _linkedSection.SendCanvasToFront(_firstCanvas);

            // A canvas with its own sorting needs its own GraphicRaycaster for its elements to
            // receive pointer events.
            if (!firstObject.TryGetComponent(out _firstRaycaster))
            {
                _firstRaycaster = firstObject.AddComponent<GraphicRaycaster>();
            }

            GameObject secondObject = second.gameObject;
            if (!secondObject.TryGetComponent(out _secondCanvas))
            {
                _secondCanvas = secondObject.AddComponent<Canvas>();
            }
            _linkedSection.SendCanvasToFront(_secondCanvas);

            if (!secondObject.TryGetComponent(out _secondRaycaster))
            {
                _secondRaycaster = secondObject.AddComponent<GraphicRaycaster>();
            }

            // The handler is subscribed only after both clues are set up, and the cleanup removes
            // it.
            _pinConnector.OnPinsConnected += CompletedStep;
        }
    }

    private void CompletedStep()
    {
        // Cleanup runs first, while the section is still blocked, because it does nothing once
        // CanGoPast is true.
        SendObjectsBackAndUnsubscribe();
        _linkedSection.WantToLeave();
    }

    private void SendObjectsBackAndUnsubscribe()
    {
        // Leaving an already passable section skips cleanup, since setup was skipped for it as
        // well.
        if (_linkedSection.CanGoPast())
            return;

        if (_firstRaycaster != null)
        {
            Destroy(_firstRaycaster);
            // Each field is cleared after Destroy, so a second cleanup call skips it.
            _firstRaycaster = null;
        }

        if (_secondRaycaster != null)
        {
            Destroy(_secondRaycaster);
            _secondRaycaster = null;
        }

        if (_firstCanvas != null)
        {
            Destroy(_firstCanvas);
            _firstCanvas = null;
        }

        if (_secondCanvas != null)
        {
            Destroy(_secondCanvas);
            _secondCanvas = null;
        }

        // Removing a handler that was never added has no effect, so this line does no harm on the
        // early-return paths.
        _pinConnector.OnPinsConnected -= CompletedStep;
    }

    private IEnumerator WaitUntilGridPopulated()
    {
        yield return new WaitUntil(() => { return _cluePopulator.Populated; });
        // Once the grid is filled, the whole entry routine runs again, including the CanGoPast
        // check.
        EnableRaycastAndStartListening();
    }
}
