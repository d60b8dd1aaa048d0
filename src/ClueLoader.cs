/*
 * Loads the clue assets named by dialogue database items for the current calendar, keeps them
 * keyed by item name, and releases them on destroy. Start shows a loading screen and waits for
 * calendar data. It then subscribes to the day-initialized event, and that handler unsubscribes
 * itself after starting the load coroutine. The coroutine starts every Addressables load first and
 * only then awaits each one, so the loads run side by side. Other components can poll
 * IsLoadFinished, yield on InitializationWait or subscribe to OnLoadComplete, and then look clues
 * up by item name or by clue instance.
 */
using System.Collections;
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using Peldedex.Logs;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class ClueLoader : MonoBehaviour
{
    public delegate void ClueLoadEvent();

    /// <summary>
    /// Raised after the loading screen is closed, once every selected clue has been stored.
    /// </summary>
    public ClueLoadEvent OnLoadComplete;
    /// <summary>
    /// Raised at the start of a release, before any asset is released, while _loadedClues still
    /// holds every entry.
    /// </summary>
    public ClueLoadEvent OnReleaseStart;

    [SerializeField] private DialogueStarter _dialogueStarter;
    [SerializeField] private CalendarSaver   _calendarSaver;

    /// <summary>
    /// Maps a dialogue item name to its clue and Addressables key. LoadClues fills it and
    /// ReleaseDialogueClues empties it.
    /// </summary>
    private Dictionary<string, KeyedClue> _loadedClues = new Dictionary<string, KeyedClue>();

    private WaitUntil _initializationWait;
    /// <summary>
    /// Created on first access and then cached, so callers can yield the same instance many times.
    /// It resumes once _loadComplete is true.
    /// </summary>
    public WaitUntil InitializationWait
    {
        get
        {
            if (_initializationWait == null)
            {
                _initializationWait = new WaitUntil(() => { return _loadComplete; });
            }

            return _initializationWait;
        }
    }

    private bool _loadComplete;

    public const string CLUE_REFERENCE_ITEM_FIELD_NAME = "ClueReference";
    public const string CASE_REFERENCE = "Case";
    public const string DEMO_REFERENCE = "Demo";

    private IEnumerator Start()
    {
        LoadingScreen.Open(this, true);
        // AllCalendarData is null until the calendar saver has loaded, and subscribing before then
        // would throw a NullReferenceException.
        yield return new WaitUntil(() => { return _calendarSaver.AllCalendarData != null; });

        _calendarSaver.AllCalendarData.OnCurrentDayInitialized += StartLoadingClues;
    }

    private void OnDestroy()
    {
        ReleaseDialogueClues();

        _calendarSaver.AllCalendarData.OnCurrentDayInitialized -= StartLoadingClues;
    }
    
    private void StartLoadingClues(int day)
    {
        LoadDialogueClues(DialogueManager.databaseManager.defaultDatabase);

        // Removing the handler here makes the load run only for the first day initialization after
        // Start subscribed.
        _calendarSaver.AllCalendarData.OnCurrentDayInitialized -= StartLoadingClues;
    }
    
    private void LoadDialogueClues(DialogueDatabase database)
    {
        _loadComplete = false;
        StartCoroutine(LoadClues(database));
    }

    private IEnumerator LoadClues(DialogueDatabase database)
    {
        Dictionary<Item, AsyncOperationHandle<Clue>> clueLoadOperations = new Dictionary<Item, AsyncOperationHandle<Clue>>();
        HashSet<string> requestedClueNames = new HashSet<string>();
        foreach (Item item in database.items)
        {
            // At calendar index 0, items whose name contains "Demo" are picked. At any index,
            // items whose name contains "Case" followed by the index are picked, for example
            // "Case2" at index 2.
            if (_calendarSaver.AllCalendarData.CurrentCalenderIndex == 0 && item.Name.Contains(DEMO_REFERENCE) || item.Name.Contains($"{CASE_REFERENCE}{_calendarSaver.AllCalendarData.CurrentCalenderIndex}"))
            {
                Field field = item.AssignedField(CLUE_REFERENCE_ITEM_FIELD_NAME);
                // Items that have no clue field, are already loaded or repeat within this pass are
                // skipped with a warning. HashSet.Add returns false for a repeat.
                if (field == null || _loadedClues.ContainsKey(item.Name) || !requestedClueNames.Add(item.Name))
                {
                    this.PostWarning("Failed to find a clue field on item {0}", item.Name);
                    continue;
                }

                // The field value serves as the Addressables key of the clue asset.
                AsyncOperationHandle<Clue> clueLoadOperation = Addressables.LoadAssetAsync<Clue>(field.value);
            
                clueLoadOperations.Add(item, clueLoadOperation);
            }
        }

        // Every load is already running, so waiting on them in turn takes about as long as the
        // slowest load, not the sum of all of them.
        foreach (KeyValuePair<Item, AsyncOperationHandle<Clue>> clueLoadOperation in clueLoadOperations)
        {
            yield return clueLoadOperation.Value;
            Field keyField = clueLoadOperation.Key.AssignedField(CLUE_REFERENCE_ITEM_FIELD_NAME);
            // The key is stored with the clue so that GetLoadedClueKey can return it later. The
            // duplicate check above keeps Add from meeting a name twice in one pass.
            _loadedClues.Add(clueLoadOperation.Key.Name, new KeyedClue(keyField.value, clueLoadOperation.Value.Result));
        }

        _loadComplete = true;
        LoadingScreen.Close(this);
        OnLoadComplete?.Invoke();
    }

    private void ReleaseDialogueClues()
    {
        // The flag is cleared first, so IsLoadFinished is already false for OnReleaseStart
        // listeners.
        _loadComplete = false;
        OnReleaseStart?.Invoke();
        
        foreach (KeyValuePair<string, KeyedClue> loadedClue in _loadedClues)
        {
            // Each result came from LoadAssetAsync, so releasing it drops the reference that load
            // held.
            Addressables.Release(loadedClue.Value.Clue);
        }
        
        _loadedClues.Clear();
    }

    public Clue GetLoadedClue(string itemName)
    {
        if (!_loadedClues.ContainsKey(itemName))
        {
            this.PostWarning("Failed to fetch a loaded clue by itemName {0}", itemName);
            return null;
        }

        return _loadedClues[itemName].Clue;
    }

    public string GetLoadedClueKey(string itemName)
    {
        if (!_loadedClues.ContainsKey(itemName))
        {
            this.PostWarning("Failed to fetch a loaded clue by itemName {0}", itemName);
            return null;
        }

        return _loadedClues[itemName].Key;
    }

    /// <summary>
    /// Linear search by reference that returns the item name, or an empty string when the clue is
    /// not loaded.
    /// </summary>
    public string GetClueName(Clue clue)
    {
        foreach (KeyValuePair<string, KeyedClue> loadedClue in _loadedClues)
        {
            if (loadedClue.Value.Clue == clue)
            {
                return loadedClue.Key;
            }
        }

        return "";
    }

    public bool IsLoadFinished()
    {
        return _loadComplete;
    }
}
