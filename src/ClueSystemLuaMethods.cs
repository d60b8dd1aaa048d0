/*
 * Exposes UnlockClue and IsClueUnlocked to Dialogue System Lua scripts and resolves dialogue item
 * names to loaded clues through ClueLoader. Unlock requests made before loading finishes are
 * queued and replayed when ClueLoader raises OnLoadComplete. Unlock checks made that early return
 * false instead.
 */
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using Peldedex.Logs;
using UnityEngine;

public class ClueSystemLuaMethods : MonoBehaviour
{
    [SerializeField] private ClueLoader    _clueLoader;
    [SerializeField] private UnlockedClues _unlockedClues;
    
    private Queue<string> _itemsToUnlock = new Queue<string>();

    void Start()
    {
        // The lambda only lets GetMethodInfo find the method, and its empty argument is never
        // passed. Each function is registered under its C# method name.
        Lua.RegisterFunction(nameof(UnlockClue), this, SymbolExtensions.GetMethodInfo((ClueSystemLuaMethods obj) => obj.UnlockClue(string.Empty)));
        Lua.RegisterFunction(nameof(IsClueUnlocked), this, SymbolExtensions.GetMethodInfo((ClueSystemLuaMethods obj) => obj.IsClueUnlocked(string.Empty)));
    }

    private void OnDestroy()
    {
        // Unregistering by name removes the global Lua functions, so scripts can no longer reach
        // this destroyed instance.
        Lua.UnregisterFunction(nameof(UnlockClue));
        Lua.UnregisterFunction(nameof(IsClueUnlocked));
    }

    public void UnlockClue(string itemName)
    {
        if (!_clueLoader.IsLoadFinished())
        {
            this.PostWarning("Tried to unlock a clue when clues were not loaded yet");
            QueueItemAndWaitForClueLoadComplete(itemName);
            
            return;
        }
        
        string key = _clueLoader.GetLoadedClueKey(itemName);
        if (string.IsNullOrEmpty(key))
        {
            this.PostWarning("Failed to unlock clue with itemName {0}", itemName);
            return;
        }
        
        // The unlock uses the clue's Addressables key from ClueLoader, not the item name.
        _unlockedClues.UnlockAsync(key);
    }
    
    private void UnlockQueuedClues()
    {
        while (_itemsToUnlock.Count > 0)
        {
            // Loading has finished when this runs, so each replayed call takes the unlock path and
            // is not queued again.
            UnlockClue(_itemsToUnlock.Dequeue());
        }

        _clueLoader.OnLoadComplete -= UnlockQueuedClues;
    }
    
    private void QueueItemAndWaitForClueLoadComplete(string itemName)
    {
        _itemsToUnlock.Enqueue(itemName);
        // Removing the handler before adding it keeps a single subscription however many items are
        // queued, so the queue is drained once.
        _clueLoader.OnLoadComplete -= UnlockQueuedClues;
        _clueLoader.OnLoadComplete += UnlockQueuedClues;
    }
    
    public bool IsClueUnlocked(string itemName)
    {
        if (!_clueLoader.IsLoadFinished())
        {
            this.PostWarning("Tried to check if a clue is unlocked when clues were not loaded yet, This will always return false");
            return false;
        }
        
        // A null clue here means the item name was not among the loaded clues.
        Clue clue = _clueLoader.GetLoadedClue(itemName);
        if (clue == null)
        {
            this.PostWarning("Failed to check if a clue with itemName {0} is unlocked because the loader returned null", itemName);
            return false;
        }
        
        return _unlockedClues.Has(clue);
    }
}
