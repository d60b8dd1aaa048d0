/*
 * Loads a ClueDatabase asset through Addressables when the component starts, maps clue ids to
 * their Addressables keys, and releases the asset on destroy.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class DatabaseClueLoader : MonoBehaviour
{
    [SerializeField] private AssetReferenceT<ClueDatabase> _clueDatabaseRef;
    
    private ClueDatabase _clueDatabase;

    void Start()
    {
        LoadDatabase();
    }

    private void LoadDatabase()
    {
        StartCoroutine(LoadDatabaseAssetReference());
    }
    
    private IEnumerator LoadDatabaseAssetReference()
    {
        AsyncOperationHandle<ClueDatabase> databaseLoadOp = Addressables.LoadAssetAsync<ClueDatabase>(_clueDatabaseRef.RuntimeKey);
        yield return databaseLoadOp;

        _clueDatabase = databaseLoadOp.Result;
    }

    public string GetClueKey(int clueId)
    {
        // The id is used as an index into Objects, so it must be in range and the load must have
        // finished.
        return _clueDatabase.Objects[clueId].RuntimeKey.ToString();
    }

    private void OnDestroy()
    {
        Addressables.Release(_clueDatabase);
    }
}
