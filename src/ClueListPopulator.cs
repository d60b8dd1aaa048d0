/*
 * Keeps a scrollable list of unlocked clue UI objects and hands clues back and forth between that
 * list and a drag-and-drop clue board. When the saver reports loaded clues, every clue is spawned
 * through Addressables, and each spawn coroutine waits until the expected number of case clues
 * exists before pinning saved clues to their board positions. A suspect dropdown rebuilds the list
 * with only the matching clues that are not on the board. _spawnedClues and _amountOfHardClues are
 * shared by all spawn coroutines and decide when population counts as finished, when the mind
 * palace is hidden and when the first entry is selected.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ClueListPopulator : MonoBehaviour
{
    /// <summary>
    /// Signature for the highlight and selection events; a highlight passes null when nothing is
    /// highlighted.
    /// </summary>
    public delegate void ClueSelectionEvent(Clue selectedClue);

    public ClueSelectionEvent OnClueHighlighted;
    public ClueSelectionEvent OnClueSelected;

    [Header("Scene")] [SerializeField] private UIDragger _dragger;
    [SerializeField] private UnlockedClueSaver _saver;
    [SerializeField] private ClueDataCreator _clueData;
    [SerializeField] private OrderedListInput _orderedListInput;
    [SerializeField] private Questionnaire _questionnaire;
    [SerializeField] private SuspectDropdown _dropdown;
    [SerializeField] private GameObject _mindPalace;
    [SerializeField] private PinConnector _pinConnector;
    [SerializeField] private Toggle _clueBoardPrompt;
    [SerializeField] private Toggle _clueHighlighedPrompt;
    [SerializeField] private Toggle _clueCombinationPrompt;
    [SerializeField] private Toggle _clueHighlighedCombinationPrompt;

    private UnlockedClues _unlockedClues;

    [Header("List")] [SerializeField] private Transform _listParent;

    [SerializeField] private AssetReferenceT<GameObject> _clueUiObject;

    /// <summary>
    /// Counts clue UI objects instantiated since the last population or rebuild; it is compared
    /// with _amountOfHardClues.
    /// </summary>
    private int _spawnedClues = 0;

    /// <summary>
    /// Number of non-notebook clues the current population expects to spawn, because notebook clues
    /// never get a UI object.
    /// </summary>
    private int _amountOfHardClues;

    [Header("Events")] [SerializeField] private UnityEngine.Events.UnityEvent _onWaitStartedForCluePopulation;
    [SerializeField] private UnityEngine.Events.UnityEvent _onPopulateCluesEnded;

    #region Events

    private void Start()
    {
        // The unlocked clues object is fetched before subscribing, because the load callback and
        // the filter both iterate it.
        _unlockedClues = _saver.GetUnlockedCluesObject();

        _dropdown.OnSuspectSelected += UpdateClueListForCustomers;
        // The start event is paired with _onPopulateCluesEnded, which fires when the last clue is
        // set up, when there are no case clues, or in OnDestroy, so listeners always receive an
        // end.
        _onWaitStartedForCluePopulation?.Invoke();
        _saver.OnLoadedUnlockedClues += PopulateExistingClues;
    }

    private void OnDestroy()
    {
        _onPopulateCluesEnded?.Invoke();
        _dropdown.OnSuspectSelected -= UpdateClueListForCustomers;
        _saver.OnLoadedUnlockedClues -= PopulateExistingClues;
    }

    public void OnEnable()
    {
        // The selection is cleared first so SelectFirstClue selects the first list entry afresh
        // each time the list is enabled.
        EventSystem.current.SetSelectedGameObject(null);
        SelectFirstClue();
    }

    private void SelectFirstClue()
    {
        if (_listParent.childCount == 0)
        {
            return;
        }

        Transform firstChild = _listParent.GetChild(0);
        if (firstChild == null)
        {
            return;
        }

        if (firstChild.TryGetComponent(out ClueUI clueUI))
        {
            clueUI.SelectButton();
        }
    }

    /// <summary>
    /// Rebuilds the list from scratch for a suspect filter and skips clues that already have a
    /// board position. With customers [2] and considerPartOfCustomers true, only clues linked to
    /// customer 2 are listed. With false, every clue except those is listed. An empty list with
    /// true lists all clues.
    /// </summary>
    public void UpdateClueListForCustomers(List<int> customers, bool considerPartOfCustomers)
    {
        foreach (Transform child in _listParent)
        {
            Destroy(child.gameObject);
        }

        // Both counters are reset so the spawn coroutines and the last-clue check in
        // SetupAndAddClueObject count against this rebuild only.
        _spawnedClues = 0;
        _amountOfHardClues = 0;

        foreach (var clue in _unlockedClues.Value)
        {
            if (!_saver.TryGetGridPositionForClue(clue, out _))
            {
                if (considerPartOfCustomers && customers.Contains(clue.LinkedCustomerId) ||
                    !considerPartOfCustomers && !customers.Contains(clue.LinkedCustomerId) ||
                    (considerPartOfCustomers && customers.Count == 0))
                {
                    // Only clues that AddClueToList will actually spawn are counted, so the
                    // expected total can be reached.
                    if (clue.Type != EClueType.Notebook)
                    {
                        _amountOfHardClues++;
                    }

                    AddClueToList(clue);
                }
            }
        }
    }

    #endregion

    #region Clue Management

    /// <summary>
    /// Runs on the saver's load event and spawns every unlocked clue, including those with saved
    /// board positions, which their coroutines later move onto the board.
    /// </summary>
    private void PopulateExistingClues()
    {
        _amountOfHardClues = _unlockedClues.GetAmountOfCaseClues();

        foreach (Clue clue in _unlockedClues.Value)
        {
            AddClueToList(clue);
        }

        // Read later by SetupAndAddClueObject so the mind palace is hidden only for the population
        // that came from loading.
        _fromLoad = true;

        // With no case clues no spawn reaches the last-clue check, so the end event and the mind
        // palace hiding are done here instead.
        if (_amountOfHardClues == 0)
        {
            _onPopulateCluesEnded?.Invoke();

            if (_mindPalace != null && _fromLoad)
            {
                _fromLoad = false;
                _mindPalace.SetActive(false);
            }
        }
    }

    public void AddClueToList(Clue clue)
    {
        if (clue.Type == EClueType.Notebook)
        {
            return;
        }

        // The spawn runs on CoroutineAssistant rather than on this component.
        CoroutineAssistant.AssistCoroutine(CreateClueUiObject(clue));
    }

    /// <summary>
    /// Instantiates one clue UI under the list parent, wires it up, then waits for the whole batch
    /// before attaching a saved clue to its board position.
    /// </summary>
    private IEnumerator CreateClueUiObject(Clue clue)
    {
        var clueUiObjectOp = Addressables.InstantiateAsync(_clueUiObject.RuntimeKey, _listParent, false, true);
        yield return clueUiObjectOp;

        SetupAndAddClueObject(clue, clueUiObjectOp.Result);
        _spawnedClues++;

        // Every coroutine blocks here until the batch is complete. With 3 expected clues, the
        // first two wait until the third raises _spawnedClues to 3.
        yield return new WaitUntil(() => _spawnedClues >= _amountOfHardClues);

        if (_saver.TryGetGridPositionForClue(clue, out var position))
        {
            _dragger.AttachToPosition(clueUiObjectOp.Result.transform as RectTransform, position);
        }
    }

    /// <summary>
    /// Connects a spawned clue's button and drag callbacks to this list. The check at the end runs
    /// before the caller increments _spawnedClues, so with 3 expected clues it fires on the call
    /// where _spawnedClues is 2, which is the last clue.
    /// </summary>
    private void SetupAndAddClueObject(Clue clue, GameObject clueObject)
    {
        var clueUI = clueObject.GetComponent<ClueUI>();
        clueUI.Setup(_clueData.GetClue(clue));
        clueUI.SetHighlightCallback(ThrowHighlightEvent);
        clueUI.SetCallback(ThrowSelectedEvent);

        var draggable = clueObject.GetComponent<UIDraggable>();
        draggable.RegisterDragStart(AttachToDragger);
        draggable.RegisterDragEnd(ReleaseFromDragger);

        if (_spawnedClues == _amountOfHardClues - 1)
        {
            if (_mindPalace != null && _fromLoad)
            {
                _fromLoad = false;
                _mindPalace.SetActive(false);
            }

            // StartCoroutine needs an active component, so when the list is hidden this is skipped
            // and OnEnable selects the first clue later.
            if (isActiveAndEnabled)
            {
                StartCoroutine(SetupListAndSelectClue());
            }

            _onPopulateCluesEnded?.Invoke();
        }
    }

    /// <summary>
    /// Three frames pass before navigation is rebuilt from the new children and the first clue is
    /// selected.
    /// </summary>
    private IEnumerator SetupListAndSelectClue()
    {
        yield return null;
        yield return null;
        yield return null;

        _orderedListInput.UpdateNavigation();
        SelectFirstClue();
    }

    /// <summary>
    /// Raises the highlight event and, only while this list is inactive and a PinConnector exists,
    /// turns on one of four prompts. With a clue and an active connection it picks the highlighted
    /// combination prompt, with a clue alone the highlighted prompt, with no clue and a connection
    /// the combination prompt, and otherwise the board prompt.
    /// </summary>
    private void ThrowHighlightEvent(ClueUI clue)
    {
        if (clue != null)
        {
            if (!isActiveAndEnabled && _pinConnector != null && _pinConnector.Connecting)
            {
                _clueHighlighedCombinationPrompt.isOn = true;
            }
            else if (!isActiveAndEnabled && _pinConnector != null && !_pinConnector.Connecting)
            {
                _clueHighlighedPrompt.isOn = true;
            }

            OnClueHighlighted?.Invoke(clue.Clue);
            return;
        }

        if (!isActiveAndEnabled && _pinConnector != null && _pinConnector.Connecting)
        {
            _clueCombinationPrompt.isOn = true;
        }
        else if (!isActiveAndEnabled && _pinConnector != null && !_pinConnector.Connecting)
        {
            _clueBoardPrompt.isOn = true;
        }

        OnClueHighlighted?.Invoke(null);
    }

    /// <summary>
    /// While a pin connection is in progress, selecting a clue adds its pin to the connection, and
    /// the clue is neither marked as seen nor reported as selected.
    /// </summary>
    private void ThrowSelectedEvent(ClueUI clue)
    {
        if (_pinConnector != null && _pinConnector.Connecting)
        {
            _pinConnector.ConnectPins(clue.Pin);
            return;
        }

        _saver.SetClueNew(clue.Clue, false);
        OnClueSelected?.Invoke(clue.Clue);
    }

    #endregion

    #region Drag and Drop

    /// <summary>
    /// Looks first at direct children of the list, then at everything under the drag drop area, and
    /// returns null when neither holds a clue with that Id.
    /// </summary>
    public ClueUI GetClueUIFromID(int clueID)
    {
        foreach (Transform child in _listParent)
        {
            if (child.TryGetComponent<ClueUI>(out var ui) && ui.Clue.Id == clueID)
            {
                return ui;
            }
        }

        foreach (Transform child in _dragger.DropArea.transform)
        {
            var ui = child.GetComponentInChildren<ClueUI>();
            if (ui != null && ui.Clue.Id == clueID)
            {
                return ui;
            }
        }

        return null;
    }

    /// <summary>
    /// Saves the clue's world position on the board and links its button's selection to the pin's
    /// shortcut, so the shortcut is active only while the clue is selected.
    /// </summary>
    public void SetOnBoardPosition(RectTransform clueRectTransform)
    {
        ClueUI clueUI = clueRectTransform.GetComponent<ClueUI>();
        _saver.SetGridPositionForClue(clueUI.Clue, clueRectTransform.position);

        UIElement clueElement = clueUI.ButtonElement;
        Pin cluePin = clueUI.GetComponentInChildren<Pin>(true);
        if (clueElement != null && cluePin != null)
        {
            clueElement.OnSelected += cluePin.EnableShortcut;
            clueElement.OnDeselected += cluePin.DisableShortcut;
        }
    }

    /// <summary>
    /// Moves a clue from the board back into the list, restores unlock order, and undoes
    /// SetOnBoardPosition: the shortcut links are removed and the saved position is wiped. A clue
    /// whose linked customer is not selected in the dropdown is destroyed.
    /// </summary>
    public void ReattachClueObject(RectTransform clueTransform)
    {
        ClueUI clueUI = clueTransform.GetComponent<ClueUI>();

        if (!_dropdown.HasSelected(clueUI.Clue.LinkedCustomerId))
        {
            Destroy(clueTransform.gameObject);
        }

        clueTransform.SetParent(_listParent);
        _orderedListInput.OrderChildren(IsHigherIndex);
        _orderedListInput.UpdateNavigation();

        UIElement clueElement = clueUI.ButtonElement;
        Pin cluePin = clueUI.GetComponentInChildren<Pin>(true);
        if (clueElement != null && cluePin != null)
        {
            clueElement.OnSelected -= cluePin.EnableShortcut;
            clueElement.OnDeselected -= cluePin.DisableShortcut;
        }

        WipeOnBoardPosition(clueUI);
    }

    /// <summary>
    /// Comparer for OrderChildren that orders by position in the unlocked clues list. IndexOf
    /// returns -1 for a clue that is not there, so such a clue sorts before all others.
    /// </summary>
    private bool IsHigherIndex(Transform clueUiTransform, Transform previous)
    {
        var clueUi = clueUiTransform.GetComponent<ClueUI>();
        var previousUi = previous.GetComponent<ClueUI>();

        var unlockedID = _unlockedClues.Value.IndexOf(clueUi.Clue);
        var previousId = _unlockedClues.Value.IndexOf(previousUi.Clue);

        return unlockedID > previousId;
    }

    private void WipeOnBoardPosition(ClueUI clueUi)
    {
        _saver.WipeGridPositionForClue(clueUi.Clue);
    }

    private void AttachToDragger(RectTransform uiRectTransform)
    {
        _dragger.Attach(uiRectTransform);
        // Navigation is rebuilt because the dragged clue has left the list's ordering.
        _orderedListInput.UpdateNavigation();
    }

    private void ReleaseFromDragger(RectTransform uiRectTransform)
    {
        _dragger.Release();
    }

    #endregion

    /// <summary>
    /// Also true at 0 and 0 before anything has been populated.
    /// </summary>
    public bool Populated => _spawnedClues == _amountOfHardClues;

    private bool _fromLoad;
}
