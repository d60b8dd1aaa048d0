/*
 * Loads the achievement database and its items through Addressables as a persistent singleton,
 * initializes each item and exposes them in database order. Other code waits on
 * InitializationWait, which completes only after every item has been loaded and had Init called.
 * Each save load re-runs Init on all items, and destruction cleans up and releases every loaded
 * asset.
 */
using PixelCrushers;
using Peldedex.Logs;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class AchievementLoader : MonoBehaviour
{
    [SerializeField] private AssetReferenceT<AchievementDatabase> _achievementDatabaseAssetRef;
    private List<AchievementItem> _loadedAchievements = new List<AchievementItem>();
    public List<AchievementItem> LoadedAchievements { get { return _loadedAchievements; } }
    private AchievementDatabase _achievementDatabase;
    public static AchievementLoader Instance { get; private set; }
    private bool _isInitialized;
    private WaitUntil _initializationWait;
    public WaitUntil InitializationWait
    {
        get
        {
            // Cached so every waiter shares one WaitUntil that reads the same flag.
            if (_initializationWait == null)
            {
                _initializationWait = new WaitUntil(() => _isInitialized);
            }
            return _initializationWait;
        }
    }

    private void Awake()
    {
        // The first instance survives scene changes and subscribes to save loads; later instances
        // destroy themselves.
        if (Instance == null)
        {
            Instance = this;
            _isInitialized = false;
            SaveSystem.loadStarted += ResetAchievements;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        foreach (AchievementItem item in _loadedAchievements)
        {
            // CleanUp runs before release so subclasses can unsubscribe while the asset is still
            // held.
            item.CleanUp();
            Addressables.Release(item);
        }
        _loadedAchievements.Clear();
        if (_achievementDatabase != null)
        {
            Addressables.Release(_achievementDatabase);
        }
        _achievementDatabase = null;
        SaveSystem.loadStarted -= ResetAchievements;
    }


    public IEnumerator LoadAchievements()
    {
        // The database is fetched only once and kept for later calls.
        if (_achievementDatabase == null)
        {
            AsyncOperationHandle<AchievementDatabase> databaseLoadOp = Addressables.LoadAssetAsync<AchievementDatabase>(_achievementDatabaseAssetRef.RuntimeKey);
            yield return databaseLoadOp;
            _achievementDatabase = databaseLoadOp.Result;
        }

        List<AsyncOperationHandle<AchievementItem>> achievementOperationHandles = new List<AsyncOperationHandle<AchievementItem>>();

        // Every item load starts before any is awaited, so the loads run concurrently.
        foreach (AssetReferenceT<AchievementItem> achievementRef in _achievementDatabase.Achievements)
        {
            achievementOperationHandles.Add(Addressables.LoadAssetAsync<AchievementItem>(achievementRef.RuntimeKey));

        }

        foreach (AsyncOperationHandle<AchievementItem> achievementOperationHandle in achievementOperationHandles)
        {
            // Awaiting in list order keeps LoadedAchievements in the database's order.
            yield return achievementOperationHandle;
            achievementOperationHandle.Result.Init();
            _loadedAchievements.Add(achievementOperationHandle.Result);
        }

        // Set only after every item has run Init, which releases InitializationWait.
        _isInitialized = true;
    }

    public void ResetAchievements()
    {
        // Init re-reads each item's state from the platform and resets its retry counter.
        foreach (var item in _loadedAchievements)
        {
            item.Init();
        }
    }
}
