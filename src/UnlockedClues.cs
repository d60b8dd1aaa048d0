/*
 * Holds the Clue assets currently loaded, loading them by Addressables key and releasing each one
 * when it leaves the list or the component is destroyed. UnlockAsync loads a clue and, if it was
 * not already listed, raises OnClueAdded then OnClueUnlocked; AddAsyncEnumerator only adds and
 * raises OnClueAdded, and callers yield it to wait for the load. Lookups go by reference or by
 * clue Id.
 */
using System.Collections;
using System.Collections.Generic;
using Peldedex.Logs;
using UnityEngine;
using UnityEngine.AddressableAssets;

[DisallowMultipleComponent]
public class UnlockedClues : MonoBehaviour
{
    public delegate void ClueUnlockEvent(Clue clue);

    /// <summary>
    /// Every entry is expected to be a loaded Addressables asset, since removal and wiping release
    /// each one.
    /// </summary>
    [HideInInspector]public List<Clue> Value;

    public ClueUnlockEvent OnClueAdded;
    public ClueUnlockEvent OnClueUnlocked;
    public ClueUnlockEvent OnClueRemoved;
    
    private void OnDestroy()
    {
        //Free all addressable clues if needed
        WipeClueList();
    }
    
    //Wipe all clues from list and free their memory if needed
    public void WipeClueList()
    {
        foreach (Clue clue in Value)
        {
            Addressables.Release(clue);
        }
        
        Value.Clear();
    }

    public void UnlockAsync(string clueKey)
    {
        StartCoroutine(UnlockAsyncInternal(clueKey));
    }

    private IEnumerator UnlockAsyncInternal(string clueKey)
    {
        Clue clueToFill = null;
        // The lambda captures the loaded clue because an iterator cannot hand back a value through
        // yield.
        yield return LoadClueAsset(clueKey, (Clue clue) =>
        {
            clueToFill = clue;
        });
        
        // OnClueUnlocked fires only for a newly added clue, so a duplicate load raises no events.
        if (Add(clueToFill))
        {
            Unlock(clueToFill);
        }
    }

    public IEnumerator AddAsyncEnumerator(string clueKey)
    {
        Clue clueToFill = null;
        yield return LoadClueAsset(clueKey, (Clue clue) =>
        {
            clueToFill = clue;
        });
        Add(clueToFill);
    }

    private IEnumerator LoadClueAsset(string clueKey, UnityEngine.Events.UnityAction<Clue> loadedCallback)
    {
        //Load database entry Async
        var clueLoadOp = Addressables.LoadAssetAsync<Clue>(clueKey);
        yield return clueLoadOp;
        
        loadedCallback?.Invoke(clueLoadOp.Result);
    }
    

    /* Add to list */
    private bool Add(Clue addedClue)
    {
        //Shouldnt happen
        if (Value.Contains(addedClue))
        {
            this.PostWarning("Tried to add a clue that was already added!");
            // The duplicate load still added an Addressables reference, so it is released here
            // while the listed copy stays.
            Addressables.Release(addedClue);
            return false;
        }
        
        //Add clue
        Value.Add(addedClue);
        OnClueAdded?.Invoke(addedClue);
        return true;
    }

    private void Unlock(Clue newClue)
    {
        OnClueUnlocked?.Invoke(newClue);
    }

    
    /* Getters */
    public bool Has(Clue isUnlocked)
    {
        return Value.Contains(isUnlocked);
    }

    public bool Has(int clueId)
    {
        foreach (Clue clue in Value)
        {
            if (clue.Id == clueId)
            {
                return true;
            }
        }

        return false;
    }
    
    /* Remove from list */
    public void Remove(Clue deletedClue)
    {
        if (Value.Contains(deletedClue))
        {
            Value.Remove(deletedClue);
            // Listeners get the clue before its asset is released.
            OnClueRemoved?.Invoke(deletedClue);
            
            //Free the asset
            Addressables.Release(deletedClue);
            return;
        }
                       
        this.PostWarning("Tried to delete a clue {0} that is not unlocked", deletedClue.name);  
    }

    public void RemoveId(int clueId)
    {
        foreach (Clue clue in Value)
        {
            if (clue.Id == clueId)
            {
                // The loop exits right after Remove, since Remove changes Value during the
                // enumeration.
                Remove(clue);
                return;
            }
        }
        
        this.PostWarning("Tried to remove a clue with id {0}, but it is not unlocked", clueId);  
    }

    public Clue GetClue(int clueId)
    {
        // Returns null when no clue has the Id.
        return Value.Find(clue => clue.Id == clueId);
    }

    public int GetAmountOfCaseClues()
    {
        int amount = 0;
        
        foreach (Clue clue in Value)
        {
            if (clue.Type == EClueType.Case)
            {
                amount++;
            }
        }

        return amount;
    }
}
