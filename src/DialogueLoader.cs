/*
 * Loads and caches, per customer, a dialogue database asset and a localization prefab through
 * Addressables. The asset paths are built from the current calendar index and the customer's name
 * ID. Loads start when CustomerLoader reports a customer, or when LoadCustomerDatabases or
 * GetCustomerDatabases asks for one. Each load runs as a coroutine tracked per customer, so a
 * second request for a customer already loaded or loading starts nothing. Completion is announced
 * through OnDatabasesLoaded, and all cached assets are released on destroy.
 */
using PixelCrushers.DialogueSystem;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class DialogueLoader : MonoBehaviour
{
    [SerializeField]
    private CalendarSaver _calendarSaver;
    [SerializeField]
    private CustomerLoader _customerLoader;

    /// <summary>
    /// Finished loads are kept in the first two dictionaries, and the third tracks loads still in
    /// progress.
    /// </summary>
    private Dictionary<Customer, DialogueDatabase> _customerDialogues = new Dictionary<Customer, DialogueDatabase>();
    private Dictionary<Customer, GameObject> _customerLocalization = new Dictionary<Customer, GameObject>();
    private Dictionary<Customer, Coroutine> _customerCoroutines = new Dictionary<Customer, Coroutine>();

    //  Customer, Dialogue database, Localization GameObject prefab.
    public delegate void DatabasesLoadedEvent(Customer customer, DialogueDatabase dialogueDatabase, GameObject gameObject);
    public event DatabasesLoadedEvent OnDatabasesLoaded;

    /// <summary>
    /// Placeholders are calendar index, customer name ID and extension. For example, index 1 and
    /// name ID A give Assets/Data/Data_Case1/Data_Case1A/Case1A.asset.
    /// </summary>
    private const string DIALOGUE_PATH = "Assets/Data/Data_Case{0}/Data_Case{0}{1}/Case{0}{1}.{2}";
    private const string ASSET = "asset";
    private const string PREFAB = "prefab";

    private void Start()
    {
        _customerLoader.OnCustomerLoaded += LoadCustomerDatabases;
    }

    private void OnDestroy()
    {
        _customerLoader.OnCustomerLoaded -= LoadCustomerDatabases;

        foreach (KeyValuePair<Customer, DialogueDatabase> kvp in _customerDialogues)
        {
            // Releases each cached asset before the dictionaries are cleared.
            Addressables.Release(kvp.Value);
        }
        _customerDialogues.Clear();

        foreach (KeyValuePair<Customer, GameObject> kvp in _customerLocalization)
        {
            Addressables.Release(kvp.Value);
        }
        _customerLocalization.Clear();
    }

    public void LoadCustomerDatabases(Customer customer)
    {
        // Requests for a customer already cached or already loading are ignored.
        if (!_customerDialogues.ContainsKey(customer) &&
            !_customerCoroutines.ContainsKey(customer))
        {
            _customerCoroutines.Add(customer, StartCoroutine(LoadCustomerDialogueSetup(customer)));
        }
    }

    private IEnumerator LoadCustomerDialogueSetup(Customer customer)
    {
        #region Load dialogue
        // The index is read when the load begins, so the assets belong to the calendar current at
        // that moment.
        int calendarIndex = _calendarSaver.AllCalendarData.CurrentCalenderIndex;

        //  Load dialogue database.
        AsyncOperationHandle<DialogueDatabase> asyncOperationDialogueDatabase = Addressables.LoadAssetAsync<DialogueDatabase>(string.Format(DIALOGUE_PATH, calendarIndex, customer.CustomerNameID, ASSET));
        // Both loads are started before either is awaited, so they run concurrently.
        AsyncOperationHandle<GameObject> asyncOperationLocalization = Addressables.LoadAssetAsync<GameObject>(string.Format(DIALOGUE_PATH, calendarIndex, customer.CustomerNameID, PREFAB));

        yield return asyncOperationDialogueDatabase;
        yield return asyncOperationLocalization;

        // Add throws on an existing key, and each caller starts this coroutine only when the
        // customer has no cached database.
        _customerDialogues.Add(customer, asyncOperationDialogueDatabase.Result);
        _customerLocalization.Add(customer, asyncOperationLocalization.Result);

        // Raised for every customer, so listeners must check which customer it is for.
        OnDatabasesLoaded?.Invoke(customer, _customerDialogues[customer], _customerLocalization[customer]);

        // Removing the entry marks the load finished, which lets GetCustomerDatabases start a
        // reload later.
        _customerCoroutines.Remove(customer);
        #endregion
    }

    public bool GetCustomerDatabases(Customer customer, out DialogueDatabase customerDatabase, out GameObject customerLocalization)
    {
        // The pair counts as missing if no database is cached or the cached localization is null,
        // and the short-circuit avoids indexing the localization dictionary for an absent
        // customer.
        if (!_customerDialogues.ContainsKey(customer) ||
            _customerLocalization[customer] == null)
        {
            customerDatabase = null;
            customerLocalization = null;

            // While a load for this customer is running, it just returns false and lets that load
            // finish.
            if (!_customerCoroutines.ContainsKey(customer))
            {
                if (_customerDialogues.ContainsKey(customer))
                {
                    if (_customerDialogues[customer] != null)
                    {
                        // The stale database is released and both entries are dropped, so the new
                        // load's Add calls find no existing key.
                        Addressables.Release(_customerDialogues[customer]);
                    }
                    _customerDialogues.Remove(customer);
                    _customerLocalization.Remove(customer);
                }
                _customerCoroutines.Add(customer, StartCoroutine(LoadCustomerDialogueSetup(customer)));
            }
            // False tells the caller to wait for OnDatabasesLoaded or ask again later.
            return false;
        }

        customerDatabase = _customerDialogues[customer];
        customerLocalization = _customerLocalization[customer];
        return true;
    }
}
