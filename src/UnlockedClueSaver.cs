using System;
using System.Collections;
using System.Collections.Generic;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using Peldedex.Logs;
using UnityEngine;
using UnityEngine.AddressableAssets;

[DisallowMultipleComponent]
public class UnlockedClueSaver : Saver
{
    private UnlockedClueData _data = new UnlockedClueData();
    /// <summary>
    /// Counts saved entries, which can differ from loaded clues when ids were skipped on load.
    /// </summary>
    public int AmountOfClues => _data != null && _data.UnlockedClues != null ? _data.UnlockedClues.Count : 0;

    public enum ECluePresentationState
    {
        Invalid,        //State is invalid or an error happened
        CanNotPresent,  //The dialogue state does not allow, or there is no dialogue, you can not give a clue
        NotPresented,   //This clue was not shown to the currently speaking customer
        WasPresented,   //The clue was shown to the current customer
        ShowPresentSuspectButton = NotPresented //Not a state: the lowest state that shows the give button
    }

    [Header("Asset References")]
    [SerializeField] private AssetReferenceT<ClueDatabase> _clueDatabase;
    [SerializeField] private UnlockedClues _unlockedClues;
    [SerializeField] private DialogueStarter _dialogueStarter;

    public delegate void LoadEvent();
    public LoadEvent OnLoadedUnlockedClues;
    
    private bool _isInitialized;
    private WaitUntil _initializationWait;
    public WaitUntil InitializationWait
    {
        get
        {
            if (_initializationWait == null)
            {
                // Created once and reused, so coroutines can yield on it repeatedly without new
                // allocations.
                _initializationWait = new WaitUntil(() => _isInitialized);
            }

            return _initializationWait;
        }
    }

    public override void Awake()
    {
        base.Awake();
    
        //Get the unlocked clues
        _unlockedClues.OnClueUnlocked += ClueUnlocked;

        //Link events if possible
        if (_dialogueStarter != null)
        {
            _dialogueStarter.OnCluePresentedToCustomer += AddCustomerToClueShownList;
        }

        // Stays false until ApplyData finishes loading or finds nothing to load.
        _isInitialized = false;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        _unlockedClues.OnClueUnlocked -= ClueUnlocked;
        if (_dialogueStarter != null)
        {
            _dialogueStarter.OnCluePresentedToCustomer -= AddCustomerToClueShownList;
        }
    }

    /// <summary>
    /// Only runs for fresh unlocks, since restored clues come through AddAsyncEnumerator, which
    /// does not raise this event.
    /// </summary>
    private void ClueUnlocked(Clue clue)
    {
        //Shouldnt happen
        foreach (SavedClueEntry entry in _data.UnlockedClues)
        {
            if (entry.ClueId == clue.Id)
            {
                this.PostWarning("Clue {0} was already in the unlocked clue list!", clue.name);
                return;
            }
        }
        
        //Add clue
        _data.AddEntryForClue(clue);
    }

    public override string RecordData()
    {
        return SaveSystem.Serialize(_data);
    }

    //Makes sure any unlocked clues are added to the save file, also removes clues if needed
    private void UpdateSaveData()
    {
        // Removal goes first so entries for clues no longer unlocked are dropped before new ones
        // are added.
        _data.RemoveOldUnlockedClues(_unlockedClues.Value);
        
        foreach (var clue in _unlockedClues.Value)
        {
            _data.AddEntryForClue(clue);
        }
    }

    public override void ApplyData(string unlockedClueData)
    {
        //No data to load
        if (_unlockedClues == null || string.IsNullOrEmpty(unlockedClueData))
        {
            _isInitialized = true;
            OnLoadedUnlockedClues?.Invoke();
            this.PostWarning("Save data did not include unlocked clues");
            return;
        }
        
        //Reset current clues
        _unlockedClues.Value.Clear();

        // _data is passed in as the existing object to deserialize into.
        var convertedClueData = SaveSystem.Deserialize<UnlockedClueData>(unlockedClueData, _data);
        //Failed to convert
        if (convertedClueData == null)
        {
            _isInitialized = true;
            OnLoadedUnlockedClues?.Invoke();
            this.PostWarning("Unable to convert saved string to data using json");
            return; 
        }
        
        _data = convertedClueData; 
        
        StartCoroutine(LoadClueDatabase());
    }

    private IEnumerator LoadClueDatabase()
    {
        //Load database entry Async
        var clueDatabaseLoadOp = Addressables.LoadAssetAsync<ClueDatabase>(_clueDatabase.RuntimeKey);
        yield return clueDatabaseLoadOp;

        //Unlock all clues
        yield return FetchUnlockedClueReferences(clueDatabaseLoadOp.Result);
        
        // Set only after every saved clue has been loaded, so waiters see the full list.
        _isInitialized = true;
        OnLoadedUnlockedClues?.Invoke();
        // Clue handles loaded through the database stay held; only the database handle is released
        // here.
        Addressables.Release(clueDatabaseLoadOp);
    }
    
    private IEnumerator FetchUnlockedClueReferences(ClueDatabase clueDatabase)
    {
        //Circle every unlocked clue
        foreach (SavedClueEntry clueEntry in _data.UnlockedClues)
        {
            //id invalid or not in db, skip this
            if (clueEntry.ClueId < 0 ||
                !clueDatabase.Objects.ContainsKey(clueEntry.ClueId))
            {
                this.PostWarning("Found an invalid clue id in the save data, skipping this id. You might miss an unlocked clue");
                continue;
            }

            // Loads one at a time, waiting for each before the next.
            yield return _unlockedClues.AddAsyncEnumerator(clueDatabase.Objects[clueEntry.ClueId].RuntimeKey.ToString());
        }
    }

    //Gets if given clue is on the board, and if it is, gets its position. Returns false if clue is not on board or not unlocked.
    public bool TryGetGridPositionForClue(Clue clue, out Vector2 position)
    {
        foreach (SavedClueEntry clueEntry in _data.UnlockedClues)
        {
            if (clueEntry.ClueId == clue.Id)
            {
                position = clueEntry.Position;
                return clueEntry.IsOnBoard;
            }
        }

        this.PostWarning("Clue {0} is not unlocked", clue.name);
        // Outputs (-1, -1) when the clue has no saved entry.
        position = -Vector2Int.one;
        return false;
    }
    
    //Used to update save data about a clue's placement on the board
    public void SetGridPositionForClue(Clue clue, Vector2 gridPosition)
    {
        //Change board placement data
        foreach (SavedClueEntry clueEntry in _data.UnlockedClues)
        {
            if (clueEntry.ClueId == clue.Id)
            {
                //On board
                clueEntry.IsOnBoard = true;
                clueEntry.Position = gridPosition;
                return;
            }
        }
        
        this.PostWarning("Clue {0} is not unlocked", clue.name);
    }
    
    //used to set clue off the board
    public void WipeGridPositionForClue(Clue clue)
    {
        //Change board placement data
        foreach (SavedClueEntry clueEntry in _data.UnlockedClues)
        {
            if (clueEntry.ClueId == clue.Id)
            {
                //Not on board
                clueEntry.IsOnBoard = false;
                return;
            }
        }
    }

    public bool IsAnyClueNew()
    {
        foreach (SavedClueEntry clueEntry in _data.UnlockedClues)
        {
            if (clueEntry.IsNew)
            {
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// CanNotPresent covers missing dialogue, no current customer, or a dialogue entry that does
    /// not allow clues; Invalid means the clue has no saved entry.
    /// </summary>
    public ECluePresentationState WasCluePresentedToCurrentCustomer(Clue clue)
    {
        //Check for silly things
        if (
            //No dialogue
            _dialogueStarter == null ||
            !DialogueManager.IsConversationActive ||
            //No active customer
            _dialogueStarter.CurrentCustomer == null
            )
        {
            return ECluePresentationState.CanNotPresent;
        }
        
        //Cant give clues during this entry
        if (!DialogueManager.conversationController.currentState.subtitle.dialogueEntry.canGiveClues)
        {
            return ECluePresentationState.CanNotPresent;
        }

        //Check everything
        foreach (SavedClueEntry clueEntry in _data.UnlockedClues)
        {
            //Found clue, check if it was shown
            if (clueEntry.ClueId == clue.Id)
            {
                //Was already shown
                if (clueEntry.CustomersShownTo.Contains(_dialogueStarter.CurrentCustomer.CustomerID))
                {
                    return ECluePresentationState.WasPresented;
                }

                //Was NOT already shown
                return ECluePresentationState.NotPresented;
            }
        }

        //Clue not found
        this.PostWarning("Clue {0} is not unlocked", clue.name);
        return ECluePresentationState.Invalid;
    }

    private void AddCustomerToClueShownList(Customer customer, Clue clue)
    {
        //Check everything
        foreach (SavedClueEntry clueEntry in _data.UnlockedClues)
        {
            //Found clue, check if it was shown
            if (clueEntry.ClueId == clue.Id)
            {
                //Was not shown yet
                if (!clueEntry.CustomersShownTo.Contains(_dialogueStarter.CurrentCustomer.CustomerID))
                {
                    // Only the first showing to a customer is recorded.
                    clueEntry.CustomersShownTo.Add(customer.CustomerID);
                }

                return;
            }
        }

        //Clue not found
        this.PostWarning("Clue {0} is not unlocked", clue.name);
    }

    public bool IsClueNew(Clue clue)
    {
        foreach (SavedClueEntry clueEntry in _data.UnlockedClues)
        {
            if (clueEntry.ClueId == clue.Id)
            {
                return clueEntry.IsNew;
            }
        }

        this.PostWarning("Clue {0} is not unlocked", clue.name);
        return false;
    }

    public void SetClueNew(Clue clue, bool isNew)
    {
        if (clue == null)
        {
            return;
        }
        
        foreach (SavedClueEntry clueEntry in _data.UnlockedClues)
        {
            if (clueEntry.ClueId == clue.Id)
            {
                clueEntry.IsNew = isNew;
                return;
            }
        }
        this.PostWarning("Clue {0} is not unlocked", clue.name);
    }
    
    public UnlockedClues GetUnlockedCluesObject()
    {
        return _unlockedClues;
    }

    public void ResetSaver()
    {
        _data = new UnlockedClueData();
    }

    /// <summary>
    /// Removes only saved Case entries, going backwards so RemoveAt does not shift the entries
    /// still to be checked. Loaded clues in UnlockedClues are left as they are.
    /// </summary>
    public void ResetHardClues()
    {
        for (int i = _data.UnlockedClues.Count - 1; i >= 0; i--)
        {
            if (_data.UnlockedClues[i].ClueType == EClueType.Case)
            {
                _data.UnlockedClues.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Links each clue to every other clue in the combination. For ids [3, 5, 8], entry 3 gets 5
    /// and 8, entry 5 gets 3 and 8, and entry 8 gets 3 and 5. Ids are never added twice.
    /// </summary>
    public void AddFailedConnection(List<int> clueCombination)
    {
        //Make connection both ways
        int currentComboIndex = 0;
        int maxComboSize = clueCombination.Count;
        
        for (int j = 0; j < maxComboSize; j++) 
        {
            var firstPin = GetSavedClueEntryFromId(clueCombination[j]);
            
            //a null value would mean a missing clue entry in the save data, which shouldn't really happen. Ignore it if so, we need it for the connections.
            if (firstPin != null)
            {
                for (int i = 0; i < maxComboSize; i++)
                {
                    //Circle all combos
                    if (currentComboIndex != i)
                    {
                        if (!firstPin.FailedConnectedClueIds.Contains(clueCombination[i]))
                        {
                            firstPin.FailedConnectedClueIds.Add(clueCombination[i]);
                        }
                    }
                }
            }
            
            currentComboIndex++;
        }
    }
    
    /// <summary>
    /// Like AddFailedConnection, but it also records unlockedClueId as created by every clue in the
    /// combination.
    /// </summary>
    public void AddSuccesConnection(List<int> clueCombination, int unlockedClueId)
    {
        //Make connection both ways
        int currentComboIndex = 0;
        int maxComboSize = clueCombination.Count;

        for (int j = 0; j < maxComboSize; j++)
        {
            var firstPin = GetSavedClueEntryFromId(clueCombination[j]);

            //a null value would mean a missing clue entry in the save data, which shouldn't really happen. Ignore it if so, we need it for the connections.
            if (firstPin != null)
            {
                if (!firstPin.CreatedClueIds.Contains(unlockedClueId))
                {
                    firstPin.CreatedClueIds.Add(unlockedClueId);
                }

                for (int i = 0; i < maxComboSize; i++)
                {
                    //Circle all combos
                    if (currentComboIndex != i)
                    {
                        if (!firstPin.SuccessConnectedClueIds.Contains(clueCombination[i]))
                        {
                            firstPin.SuccessConnectedClueIds.Add(clueCombination[i]);
                        }

                    }
                }
            }


            currentComboIndex++;
        }
    }

    public SavedClueEntry GetSavedClueEntryFromId(int clueId)
    {
        foreach (var unlockedClue in _data.UnlockedClues)
        {
            if (unlockedClue.ClueId == clueId)
            {
                return unlockedClue;
            }
        }

        // Returns null when the id has no saved entry; callers skip such ids.
        return null;
    }
}
