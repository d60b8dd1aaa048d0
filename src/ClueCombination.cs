/*
 * Shows a clue popup whenever UnlockedClues reports an unlock, and announces when the popup's
 * sequence finishes. OpenPopup hides the back button and records the clue. A coroutine then blocks
 * selectable input while the popup is instantiated through Addressables. SetupPopup fills the
 * popup's ClueUI with data from the ClueDataCreator and starts its CombineCluesSequence.
 * CompleteClueUnlock runs from that sequence's completion event, restores the button and input,
 * and raises both completion events.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.ResourceManagement.AsyncOperations;
using PixelCrushers.CustomEnum;

/// <summary>
/// Spawns a clue combination popup that is at the top of the magnifier glas ui when a clue gets unlocked
/// </summary>
public class ClueCombination : MonoBehaviour
{
	public delegate void UnlockCompleteEvent();
	public event UnlockCompleteEvent OnUnlockComplete;
	
	[SerializeField]
	private UnlockedClues _unlockedClues;
	[SerializeField]
	private ClueDataCreator _dataCreator;

	[SerializeField]
	private AssetReferenceGameObject _clueCombinationPopup;
	[SerializeField]
	private Transform _popupParent;

	[SerializeField]
	private UnityEvent<Clue> _clueUnlockComplete;
	[SerializeField]
	private UnityEvent _showClue;

	[SerializeField]
	private SelectableInputOverrider _selectableInputOverrider;

	[SerializeField] 
	private GameObject _backButton;

	/// <summary>
	/// Holds the clue from the latest OpenPopup call. CompleteClueUnlock reports this field, so if
	/// a second unlock arrives before the first sequence completes, both completions report the
	/// newer clue.
	/// </summary>
	private Clue _unlockedClue;
	
	private void Start()
	{
		_unlockedClues.OnClueUnlocked += OpenPopup;
	}

	private void OnDestroy()
	{
		_unlockedClues.OnClueUnlocked -= OpenPopup;
	}

	private void OpenPopup(Clue unlockedClue)
	{
		if(_backButton != null)
		{
			_backButton.SetActive(false);
		}

		_unlockedClue = unlockedClue;

		StartCoroutine(SpawnClueCombinationPopup(unlockedClue));
	}
	
	private IEnumerator SpawnClueCombinationPopup(Clue unlockedClue)
	{
		_selectableInputOverrider.CanUseSelectableInput = false;
		
		AsyncOperationHandle<GameObject> popupLoadOp = Addressables.InstantiateAsync(_clueCombinationPopup.RuntimeKey, _popupParent, false, true);
		yield return popupLoadOp;

		// A failed or empty instantiate restores input and stops here, so no completion event is
		// raised for this clue.
		if (popupLoadOp.Result == null)
		{
			_selectableInputOverrider.CanUseSelectableInput = true;
			yield break;
		}

		SetupPopup(popupLoadOp.Result, unlockedClue);
	}

	private void SetupPopup(GameObject spawnedPopup, Clue unlockedClue)
	{
		ClueUI uiClue = spawnedPopup.GetComponent<ClueUI>();
		CombineCluesSequence combineSequence = spawnedPopup.GetComponent<CombineCluesSequence>();
		
		uiClue.Setup(_dataCreator.GetClue(unlockedClue));

		_showClue?.Invoke();
		
		combineSequence.StartSequence();
		combineSequence.OnSequenceComplete.AddListener(CompleteClueUnlock);

		SingleAchievementEvent.Trigger(ESingleAchievement.FindClue);
	}
	
	private void CompleteClueUnlock()
	{
		if(_backButton != null)
		{
			_backButton.SetActive(true);
		}
		
		_selectableInputOverrider.CanUseSelectableInput = true;
		
		_clueUnlockComplete?.Invoke(_unlockedClue);
		OnUnlockComplete?.Invoke();
	}
}
