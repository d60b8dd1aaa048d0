/*
 * Builds ClueData records by joining a Clue with two sources: combination details from a
 * ClueCombinationContainer loaded through Addressables, and new and presentation state from
 * UnlockedClueSaver. Awake starts the asynchronous load and OnDestroy releases the loaded asset.
 * Until the load finishes, every lookup reports the clue as not combined, with an empty list. The
 * array and id overloads of GetClue both end in the single-Clue overload.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

public struct KeyedClue
{
    public string Key;
    public Clue Clue;

    public KeyedClue(string key, Clue clue)
    {
        Key = key;
        Clue = clue;
    }
}

public class ClueDataCreator : MonoBehaviour
{
    [SerializeField]
    private UnlockedClues _unlockedClues;
    [SerializeField]
    private UnlockedClueSaver _unlockedClueSaver;

    [SerializeField]
    private AssetReferenceT<ClueCombinationContainer> _clueCombinationAssetReference;

    private ClueCombinationContainer _clueCombinationContainer;

    private void Awake()
    {
        StartCoroutine(LoadClueCombination());
    }

    private void OnDestroy()
    {
        // Release only what was actually loaded; if the object is destroyed before the load
        // completes, the field is still null.
        if (_clueCombinationContainer != null)
        {
            Addressables.Release(_clueCombinationContainer);
        }
    }

    private IEnumerator LoadClueCombination()
    {
        var popupLoadOp = Addressables.LoadAssetAsync<ClueCombinationContainer>(
            _clueCombinationAssetReference.RuntimeKey);
        yield return popupLoadOp;
        // From here on GetCombinationClues stops returning its early "not combined" answer.
        _clueCombinationContainer = popupLoadOp.Result;
    }

    public ClueData GetClue(Clue clue)
    {
        bool combine = GetCombinationClues(clue.Id, out List<Clue> usedClues);
        bool isNew = _unlockedClueSaver.IsClueNew(clue);
        UnlockedClueSaver.ECluePresentationState state = _unlockedClueSaver.WasCluePresentedToCurrentCustomer(clue);
        return new ClueData
        {
            Clue = clue,
            IsCombined = combine,
            IsNew = isNew,
            CombinationClues = usedClues,
            CluePresentationState = state
        };
    }

    public ClueData[] GetClue(Clue[] clue)
    {
        int amountOfClues = clue.Length;
        ClueData[] customerList = new ClueData[amountOfClues];
        for (int i = 0; i < amountOfClues; i++)
        {
            // A null entry leaves that slot of the result at its default value, so output indices
            // stay aligned with input indices.
            if (clue[i] == null)
                continue;

            customerList[i] = GetClue(clue[i]);
        }
        return customerList;
    }

    public ClueData GetClue(int clueId)
    {
        Clue clue = _unlockedClues.GetClue(clueId);
        // An id that _unlockedClues cannot resolve yields a default ClueData instead of a
        // populated one.
        if (clue == null)
            return new ClueData();
        return GetClue(clue);
    }

    private bool GetCombinationClues(int clueId, out List<Clue> usedClues)
    {
        // The list is created before any early return, so callers get an empty list, not null,
        // even when nothing matched or the container is not loaded yet.
        usedClues = new List<Clue>();
        if (_clueCombinationContainer == null)
            return false;

        bool result = _clueCombinationContainer.IsCombined(clueId, out List<int> usedCluesIds);
        // IsCombined hands back null when no combination produces this clue; result is false in
        // that case.
        if (usedCluesIds == null)
            return result;

        foreach (int usedId in usedCluesIds)
        {
            // Each source id is resolved through _unlockedClues in the order the combination lists
            // them.
            usedClues.Add(_unlockedClues.GetClue(usedId));
        }

        return result;
    }
}
