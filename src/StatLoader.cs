/*
 * Loads the stat items and keeps them for the whole game. The first instance becomes the
 * persistent singleton, and later instances destroy themselves. Loadstats, a coroutine run by the
 * caller, loads the database once and requests every listed stat at once. It then waits on each
 * stat in list order, calling Init and storing it. OnDestroy cleans up and releases everything
 * loaded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class StatLoader : MonoBehaviour
{
    [SerializeField]
    private AssetReferenceT<StatDatabase> _statDatabaseAssetRef;
    private StatDatabase _statDatabase;
    private List<StatItem> _loadedStats = new List<StatItem>();
    public static StatLoader Instance { get; private set; }

    void Awake()
    {
        if(Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            // A destroyed duplicate still runs OnDestroy, but with nothing loaded it releases
            // nothing.
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        foreach(StatItem stat in _loadedStats)
        {
            stat.CleanUp();
            Addressables.Release(stat);
        }
        _loadedStats.Clear();

        if(_statDatabase != null)
            Addressables.Release(_statDatabase);
        _statDatabase = null;
    }

    public IEnumerator Loadstats()
    {
        if(_statDatabase == null)
        {
            AsyncOperationHandle<StatDatabase> databaseLoadOp = Addressables.LoadAssetAsync<StatDatabase>(_statDatabaseAssetRef.RuntimeKey);
            yield return databaseLoadOp;
            _statDatabase = databaseLoadOp.Result;
        }

        List<AsyncOperationHandle<StatItem>> statOperationHandles = new List<AsyncOperationHandle<StatItem>>();
        // All loads start before any is awaited, so they can progress together.
        foreach(AssetReferenceT<StatItem> statItem in _statDatabase.Stats)
        {
            statOperationHandles.Add(Addressables.LoadAssetAsync<StatItem>(statItem.RuntimeKey));
        }

        foreach(AsyncOperationHandle<StatItem> statOperationHandle in statOperationHandles)
        {
            yield return statOperationHandle;
            // Each item's Init runs as soon as its own load has been awaited, ahead of later items
            // in the list.
            statOperationHandle.Result.Init();
            _loadedStats.Add(statOperationHandle.Result);
        }
    }
}
