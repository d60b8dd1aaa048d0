/*
 * Fills a UIGrid with objects for the unlocked clues of type Case, pages through them, and raises
 * selection and highlight events. On first enable it subscribes to clue unlocks and fills page 0,
 * either at once or when the saver reports that it has loaded the clues. The page buttons trigger
 * the same fill after changing the page id. Each fill releases the previous instances and then
 * walks the unlocked list, counting skipped entries per page so that later pages start after them.
 * Each instance loads through Addressables in a coroutine and gets its cell, ClueUI setup and
 * callbacks only when loading finishes.
 */
using System.Collections;
using System.Collections.Generic;
using Peldedex.Logs;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.ResourceManagement.AsyncOperations;

[RequireComponent(typeof(UIGrid))]
public class ClueGridPopulator : MonoBehaviour
{
	public delegate void ClueSelectionEvent(Clue selectedClue);
	public ClueSelectionEvent OnClueSelected;
	public ClueSelectionEvent OnClueHighlighted;

	[SerializeField] private UnlockedClueSaver _saver;
	[SerializeField] private ClueDataCreator _clueDataCreator;
	[SerializeField] private bool _populateOnEnable;
	[SerializeField] private bool _listenToSaveDataApplied;
	[SerializeField] private bool _populateRandom;
	[SerializeField] private bool _saveClueLocation;
	
	private bool _populated;
	
	[SerializeField] private UIButton _previousPageButton;
	[SerializeField] private UIButton _nextPageButton;
	
	private int _currentPageId = 0;
	private List<int> _currentSkippedClues = new List<int>();
	
	[Header("Prefabs")]
	[SerializeField] private AssetReferenceT<GameObject> _basicCluePrefab;
	[SerializeField] private AssetReferenceT<GameObject> _smallScreenCluePrefab;
	private List<GameObject> _createdClueObjects = new List<GameObject>();
	
	private UIGrid _grid;
	private UnlockedClues _unlockedClues;
	private ClueUI _lastSelectedClue;

	public bool Populated => _populated;
	
	
	/// <summary>
	/// Uses the small-screen prefab only when SteamUtils.IsSteamRunningOnSteamDeck is true and that
	/// reference has a valid runtime key; otherwise it uses the basic prefab.
	/// </summary>
	private AssetReferenceT<GameObject> _cluePrefab =>
		Steamworks.SteamUtils.IsSteamRunningOnSteamDeck() && _smallScreenCluePrefab.RuntimeKeyIsValid()
			? _smallScreenCluePrefab
			: _basicCluePrefab;
	
	
	private void Awake()
	{
		_grid = GetComponent<UIGrid>();
		if (_saver == null)
		{
			_saver = FindObjectOfType<UnlockedClueSaver>();
		}

		if (_unlockedClues == null)
		{
			_unlockedClues = _saver.GetUnlockedCluesObject();
		}

		if (_nextPageButton != null && _previousPageButton != null)
		{
			_nextPageButton.OnPressed += AssignNextPage;
			_previousPageButton.OnPressed += AssignPreviousPage;
		}
	}

	private void OnEnable()
	{
		if (_saver == null)
		{
			_saver = FindObjectOfType<UnlockedClueSaver>();
		}

		if (_unlockedClues == null)
		{
			_unlockedClues = _saver.GetUnlockedCluesObject();
		}

		if (_clueDataCreator == null)
		{
			_clueDataCreator = FindObjectOfType<ClueDataCreator>();
		}
		
		// _populated is set before any fill, so the unlock subscription and the first fill happen
		// once per component, even across repeated enables.
		if (_populateOnEnable && !_populated)
		{
			_populated = true;
			// A clue unlocked later gets its object straight away, in the next free or a random
			// cell, without a page rebuild.
			_unlockedClues.OnClueUnlocked += CreateClueObject;
			if (_listenToSaveDataApplied)
			{
				_saver.OnLoadedUnlockedClues += PopulateExistingUnlockedCluesPage0;
			}
			else
			{
				PopulateExistingUnlockedCluesPage0();
			}
		}
	}

	private void OnDestroy()
	{
		if (_unlockedClues != null)
		{
			_unlockedClues.OnClueUnlocked -= CreateClueObject;
		}

		if (_nextPageButton != null && _previousPageButton != null)
		{
			_nextPageButton.OnPressed -= AssignNextPage;
			_previousPageButton.OnPressed -= AssignPreviousPage;
		}

		_saver.OnLoadedUnlockedClues -= PopulateExistingUnlockedCluesPage0;
	}

	/// <summary>
	/// Searches the created instances one by one; returns null for an unknown id or for a clue
	/// whose load has not finished.
	/// </summary>
	public ClueUI GetClueUIFromID(int clueID)
	{
		foreach (GameObject clueObject in _createdClueObjects)
		{
			if (clueObject.TryGetComponent(out ClueUI clueUI) && clueUI.Clue.Id == clueID)
			{
				return clueUI;
			}
		}
		return null;
	}

	public void Populate(List<int> clueIdsToPopulateWith)
	{
		PopulateClueGrid(clueIdsToPopulateWith);
	}
	
	private void PopulateExistingUnlockedCluesPage0()
	{
		PopulateExistingUnlockedClues(0);
	}

	private void PopulateExistingUnlockedClues(int pageId)
	{
		PopulateClueGrid();
	}

	/// <summary>
	/// Example with grid size 3 on page 0 and unlocked list [Case A, other, Case B, Case C]: A
	/// takes slot 0. The non-Case entry raises the page skip count to 1, so slot 1 is retried at
	/// index 2 for B, and C then fills slot 2. With an id list, Case clues not in it are skipped
	/// the same way.
	/// </summary>
	private void PopulateClueGrid(List<int> clueIdsToPopulateWith = null)
	{
		Clear();
		bool usePreSortedClues = clueIdsToPopulateWith != null;
		// The current page's skip count is reset to zero, or created, because it is recounted
		// below; counts for earlier pages are kept and shift where this page starts.
		if (_currentSkippedClues.Count > _currentPageId)
		{
			_currentSkippedClues[_currentPageId] = 0;
		}

		if (_currentSkippedClues.Count <= _currentPageId)
		{
			_currentSkippedClues.Add(0);
		}

		for (int i = 0; i < _grid.Size; i++)
		{
			int pageOffset = GetSkippedForPage(_currentPageId);
			// Index is the skips of all pages up to this one, plus the slot, plus page times size,
			// so each skip moves every later slot one entry further along.
			int index = pageOffset + (i + _currentPageId * _grid.Size);
			
			if (index >= _unlockedClues.Value.Count)
			{
				break;
			}
			
			Clue clue = _unlockedClues.Value[index];

			if (clue.Type != EClueType.Case)
			{
				// Decrementing i keeps the slot open for the next entry, and the raised skip count
				// moves the index forward.
				i--;
				++_currentSkippedClues[_currentPageId];
			} 
			else if (usePreSortedClues && clueIdsToPopulateWith.Contains(clue.Id) || !usePreSortedClues)
			{
				CreateClueObject(clue);
			}
			else
			{
				i--;
				++_currentSkippedClues[_currentPageId];
			}
		}

		if (_nextPageButton != null && _previousPageButton != null)
		{
			SetPageButtons();
		}
	}

	/// <summary>
	/// Only Case clues get objects, which also filters the unlock events.
	/// </summary>
	private void CreateClueObject(Clue clue)
	{
		if (clue.Type != EClueType.Case)
		{
			return;
		}
		CoroutineAssistant.AssistCoroutine(CreateClueObjectAsync(clue));
	}

	/// <summary>
	/// Picks a free random cell, or the first free cell in row order; (-1,-1) from either means
	/// there is no free cell.
	/// </summary>
	private Vector2Int GetGridPositionForClue(Clue clue){
		Vector2Int newPoint = -Vector2Int.one;
		if (newPoint.x < 0 || newPoint.y < 0)
		{
			if (_populateRandom)
			{
				newPoint = _grid.GetRandomGridPosition(true);
			}
			else
			{
				newPoint = _grid.GetNextGridPosition();
			}
		}

		// The position is saved only when both coordinates are zero or above, so a missing cell
		// is never saved.
		if (newPoint.x >= 0 && newPoint.y >= 0 && _saveClueLocation && _saver != null)
		{
			_saver.SetGridPositionForClue(clue, newPoint);
		}
		return newPoint;
	}
	
	private IEnumerator CreateClueObjectAsync(Clue clue)
	{
		// The cell is chosen only after the instance has loaded, so placement order follows load
		// completion, not list order.
		AsyncOperationHandle<GameObject> loadOp = Addressables.InstantiateAsync(_cluePrefab.RuntimeKey);
		yield return loadOp;
		GameObject newClueObject = loadOp.Result;
		
		Vector2Int newPoint = GetGridPositionForClue(clue);
		// With no free cell, the loaded instance is released and never tracked.
		if (newPoint.x < 0 || newPoint.y < 0)
		{
			this.PostWarning("Destroyed new clue object due to grid size limitation, consider updating the grid size or amount of clues");
			Addressables.Release(newClueObject);
			yield break;
		}

		_grid.AttachToPosition(newClueObject.transform, newPoint);
		_createdClueObjects.Add(newClueObject);
		
		ClueUI clueUI = newClueObject.GetComponent<ClueUI>();
		// The ClueUI is set up from the data creator's clue for this id, not from the unlocked
		// list entry.
		clueUI.Setup(_clueDataCreator.GetClue(clue.Id));
		clueUI.SetCallback(OnClueSelectedCallback);
		clueUI.SetCallback(OnClueHighlightCallback);
		clueUI.SetHighlightCallback(OnClueHighlightCallback);
	}

	private void OnClueSelectedCallback(ClueUI clue)
	{
		// Selecting a clue clears its new flag in the saver before listeners are told.
		_saver.SetClueNew(clue.Clue, false);
		OnClueSelected?.Invoke(clue.Clue);
	}

	private void OnClueHighlightCallback(ClueUI clue)
	{
		// A null highlight is passed on as null but leaves _lastSelectedClue unchanged.
		if (clue != null)
		{
			_lastSelectedClue = clue;
			OnClueHighlighted?.Invoke(clue.Clue);
		}
		else
		{
			OnClueHighlighted?.Invoke(null);
		}
		
	}

	public void Clear()
	{
		// Stops coroutines started on this component, then releases each tracked instance through
		// Addressables and forgets them.
		StopAllCoroutines();
		
		foreach (GameObject toDestroy in _createdClueObjects)
		{
			Addressables.ReleaseInstance(toDestroy);
		}
		
		_createdClueObjects.Clear();
	}

	private void SetPageButtons()
	{
		// The next button shows when Case clues outnumber the slots up to this page: with size 6
		// on page 0, 7 Case clues show it and 6 hide it.
		_nextPageButton.Interactable = _unlockedClues.GetAmountOfCaseClues() > _grid.Size * (_currentPageId + 1);
		_nextPageButton.gameObject.SetActive(_unlockedClues.GetAmountOfCaseClues() > _grid.Size * (_currentPageId + 1));
		
		_previousPageButton.Interactable = _currentPageId > 0;
		_previousPageButton.gameObject.SetActive(_currentPageId > 0);
	}
	
	private void AssignNextPage(UIButton button)
	{
		PopulateExistingUnlockedClues(++_currentPageId);
	}
	
	private void AssignPreviousPage(UIButton button)
	{
		PopulateExistingUnlockedClues(--_currentPageId);
	}

	/// <summary>
	/// Sums the stored skip counts for pages 0 to page inclusive; pages never counted add nothing.
	/// </summary>
	private int GetSkippedForPage(int page)
	{
		int skippedForPage = 0;
		for (int i = 0, iLen = page + 1; i < iLen; i++)
		{
			if (i >= _currentSkippedClues.Count)
			{
				break;
			}
			
			skippedForPage += _currentSkippedClues[i];
		}

		return skippedForPage;
	}

	public void SetLastClueAsSelected()
	{
		// Needs a prior non-null highlight, or _lastSelectedClue is still null.
		EventSystem.current.SetSelectedGameObject(_lastSelectedClue.gameObject);
	}
}
