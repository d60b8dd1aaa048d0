/*
 * Loads customer data on demand through Addressables, keeps one runtime copy of each customer
 * keyed by database ID, and loads or releases the sprites those copies point to. Start loads the
 * customer database once and sets the flag behind InitializationWait; the loading coroutines index
 * that database, so they must run after it is set. Full loads fire OnCustomerLoaded with seating
 * sprites ready, while silent loads fill the dictionary with profile sprites only. In-flight load
 * handles are tracked per ID so that overlapping requests wait on the running load instead of
 * starting a second one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Peldedex.Logs;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Random = UnityEngine.Random;

public class CustomerLoader : MonoBehaviour
{
    public delegate void CustomerLoadEvent(Customer loadedCustomer);
    public CustomerLoadEvent OnCustomerLoaded;
    
    private bool _isInitialized;
    /// <summary>
    /// Created lazily on first access and then reused, so each caller waits on the same instance.
    /// </summary>
    private WaitUntil _initializationWait;
    public WaitUntil InitializationWait => _initializationWait ??= new WaitUntil(() => _isInitialized);

    [SerializeField] private AssetReferenceT<CustomerDatabase> _customerDatabaseAssetRef;
    private CustomerDatabase _customerDatabase;

    private List<Customer> _allMetCustomers = new List<Customer>();
    public List<Customer> AllMetCustomers => _allMetCustomers;
    
    private Dictionary<int, Customer> _customers = new Dictionary<int, Customer>();
    public Dictionary<int, Customer> Customers => _customers;
    
    private Dictionary<int, AsyncOperationHandle<Customer>> _customerLoadOperationHandles = new Dictionary<int, AsyncOperationHandle<Customer>>();

    private List<int> _startedLoadingTalkingSpritesIDs = new List<int>();

    /// <summary>
    /// _isInitialized turns true only once the callback has stored the database, so anything
    /// waiting on InitializationWait can safely index _customerDatabase.
    /// </summary>
    private IEnumerator Start()
    {
        yield return LoadCustomerDatabase(loadedCustomerDatabase =>
        {
            _customerDatabase = loadedCustomerDatabase;
            _isInitialized = true;
        });
    }

    /// <summary>
    /// Each entry in _customers is a copy made with Instantiate, so it is destroyed here after its
    /// sprites are released, and then the dictionary is emptied.
    /// </summary>
    private void OnDestroy()
    {
        foreach (var customer in _customers)
        {
            UnloadSeatingSprites(customer.Value);
            UnloadTalkingSprites(customer.Value);
            UnloadProfileSprite(customer.Value);
            Destroy(customer.Value);
        }
        _customers.Clear();

        if (_customerDatabase != null)
        {
            // The database is released by the loaded object itself, because the load handle is not
            // kept.
            Addressables.Release(_customerDatabase);
        }
        _customerDatabase = null;
    }

    private IEnumerator LoadCustomerDatabase(Action<CustomerDatabase> callback)
    {
        AsyncOperationHandle<CustomerDatabase> asyncOperationCustomerDatabase = Addressables.LoadAssetAsync<CustomerDatabase>(_customerDatabaseAssetRef.RuntimeKey);
        yield return asyncOperationCustomerDatabase;
        callback.Invoke(asyncOperationCustomerDatabase.Result);
    }

    /// <summary>
    /// Expects Start to have loaded the database already, since this method doesn't wait on
    /// InitializationWait. With fromSaver set, only the customer and profile sprite load, with no
    /// seating sprites and no event. A customer that is already present only gets its seating
    /// sprites and the event.
    /// </summary>
    public IEnumerator LoadCustomerWithID(int customerId, bool fromSaver = false)
    {
        if (_customers.ContainsKey(customerId))
        {
            if (!fromSaver)
            {
                yield return LoadSeatingSprites(_customers[customerId]);
                OnCustomerLoaded?.Invoke(_customers[customerId]);
            }
        }
        else
        {
            // A load for this ID is already running, so this call waits for it and one more frame
            // and then ends without firing the event.
            if (_customerLoadOperationHandles.ContainsKey(customerId))
            {
                yield return _customerLoadOperationHandles[customerId];
                yield return null;
                yield break;
            }
            
            // The database is indexed directly by the ID, so an ID missing from it throws
            // KeyNotFoundException.
            AsyncOperationHandle<Customer> newCustomer = Addressables.LoadAssetAsync<Customer>(_customerDatabase.Objects[customerId].RuntimeKey);
            _customerLoadOperationHandles.Add(customerId, newCustomer);
            yield return newCustomer;
            Customer loadedCustomer = _customerLoadOperationHandles[customerId].Result;
            // Stores an instantiated copy, so loaded sprites and save data set at runtime stay off
            // the addressable asset, and the copy outlives the handle released below.
            // A silent load started earlier may have added the customer meanwhile.
            if (!_customers.ContainsKey(customerId))
            {
                _customers.Add(customerId, Instantiate(loadedCustomer));
            }

            if (loadedCustomer.IsMultiConvo)
            {
                // Each seat partner gets a full load with the default fromSaver of false, which
                // fires OnCustomerLoaded for the partner, and then gets its talking sprites.
                foreach (var seatPositionCustomerID in loadedCustomer.MultiConvoCustomers)
                {
                    yield return LoadCustomerWithID(seatPositionCustomerID.Value.CustomerID);
                    yield return LoadTalkingSprites(_customers[seatPositionCustomerID.Value.CustomerID]);
                }
            }
            yield return LoadProfileSprite(_customers[customerId]);
            
            if (!fromSaver)
            {
                yield return LoadSeatingSprites(_customers[customerId]);
                OnCustomerLoaded?.Invoke(_customers[customerId]);
            }

            yield return null;
            
            // The handle is released one frame after the work above, and removing the entry lets a
            // later request for this ID start a new load.
            Addressables.Release(_customerLoadOperationHandles[customerId]);
            _customerLoadOperationHandles.Remove(customerId);
        }
    }
    
    /// <summary>
    /// The customer must already be in _customers, or the indexer throws. It is marked as met
    /// without raising the achievement event.
    /// </summary>
    public void AssignSaveData(Customer.CustomerData customerData)
    {
        _customers[customerData.CustomerID].SaveData = customerData;
        MeetCustomer(_customers[customerData.CustomerID], false);
    }

    /// <summary>
    /// Starts every silent load at once on the helper and then waits until the dictionary count
    /// equals the database count. Customers loaded earlier count toward that total, so the wait
    /// ends when each database entry has a copy.
    /// </summary>
    public IEnumerator LoadAllCustomersSilent()
    {
        yield return InitializationWait;
        
        int totalAmount = _customerDatabase.Objects.Count;
        foreach (int customerId in _customerDatabase.Objects.Keys)
        {
            CoroutineAssistant.AssistCoroutine(LoadCustomerSilent(customerId));
        }

        yield return new WaitUntil(() => _customers.Count == totalAmount);
    }
    
    /// <summary>
    /// This handle is not added to _customerLoadOperationHandles, so the second ContainsKey check
    /// covers a full load that may have added the customer while this one was waiting. In that case
    /// the duplicate result is released.
    /// </summary>
    private IEnumerator LoadCustomerSilent(int customerId)
    {
        if (_customers.ContainsKey(customerId))
        {
            yield break;
        }

        if (_customerLoadOperationHandles.ContainsKey(customerId))
        {
            yield return _customerLoadOperationHandles[customerId];
            yield return null;
            yield break;
        }

        AsyncOperationHandle<Customer> newCustomer = Addressables.LoadAssetAsync<Customer>(_customerDatabase.Objects[customerId].RuntimeKey);
        yield return newCustomer;
        if (_customers.ContainsKey(customerId))
        {
            Addressables.Release(newCustomer);
            yield break;
        }
        Customer loadedCustomer = Instantiate(newCustomer.Result);
        _customers.Add(customerId, loadedCustomer);
        yield return LoadProfileSprite(_customers[customerId]);
        
        Addressables.Release(newCustomer);
    }
    
    /// <summary>
    /// Compares against each database entry's asset GUID. Returns int.MinValue, after posting a
    /// warning, when no entry matches.
    /// </summary>
    public int GetCustomerIdFromGUID(string customerGUID)
    {
        foreach (var customer in _customerDatabase.Objects)
        {
            if (customer.Value.AssetGUID == customerGUID)
            {
                return customer.Key;
            }
        }

        this.PostWarning("We couldn't find customer guid {0} please either update the database or the dialogue node", customerGUID);
        return int.MinValue;
    }

    /// <summary>
    /// Both lookups search only customers already met, so a loaded customer not yet met returns
    /// null.
    /// </summary>
    public Customer GetCustomerFromNameID(string nameID)
    {
        foreach (var customer in _allMetCustomers)
        {
            if (customer.CustomerNameID.Equals(nameID))
            {
                return customer;
            }
        }

        return null;
    }

    public Customer GetCustomerFromCustomerID(int customerID)
    {
        foreach (var customer in _allMetCustomers)
        {
            if (customer.CustomerID == customerID)
            {
                return customer;
            }
        }

        return null;
    }

    /// <summary>
    /// Adding the same customer twice is ignored, so the achievement event fires at most once per
    /// customer object.
    /// </summary>
    public void MeetCustomer(Customer customer, bool shouldEventTrigger = true)
    {
        if (_allMetCustomers.Contains(customer))
        {
            return;
        }
        
        _allMetCustomers.Add(customer);

        if (shouldEventTrigger)
        {
            SingleAchievementEvent.Trigger(PixelCrushers.CustomEnum.ESingleAchievement.MEET_CUSTOMER);
        }
    }

    public IEnumerator LoadSeatingSprites(Customer customer)
    {
        Dictionary<ESeat, AsyncOperationHandle<Sprite>> loadSeatingSpriteOperations = new Dictionary<ESeat, AsyncOperationHandle<Sprite>>();

        foreach (var seatingSprite in customer.SeatingSprites)
        {
            // A null entry is added at once, before the sprite has loaded, so a call that overlaps
            // this one skips the key instead of starting a second load. That overlapping call can
            // therefore return while some entries are still null.
            if (!customer.LoadedSeatingSprites.ContainsKey(seatingSprite.Key))
            {
                AsyncOperationHandle<Sprite> newSprite = Addressables.LoadAssetAsync<Sprite>(seatingSprite.Value.AssetGUID);
                loadSeatingSpriteOperations.Add(seatingSprite.Key, newSprite);
                customer.LoadedSeatingSprites.Add(seatingSprite.Key, null);
            }
        }

        foreach (var loadOperation in loadSeatingSpriteOperations)
        {
            yield return loadOperation.Value;
            customer.LoadedSeatingSprites[loadOperation.Key] = loadOperation.Value.Result;
        }
    }

    /// <summary>
    /// If a load for this customer ID is already running, the call returns at once without waiting
    /// for it. While the ID stays in the list, a second call can't Add the same expression keys
    /// again, which would throw.
    /// </summary>
    public IEnumerator LoadTalkingSprites(Customer customer)
    {
        if (_startedLoadingTalkingSpritesIDs.Contains(customer.CustomerID))
        {
        }
        else
        {
            _startedLoadingTalkingSpritesIDs.Add(customer.CustomerID);
            
            Dictionary<PixelCrushers.CustomEnum.EExpression, AsyncOperationHandle<Sprite>> loadTalkingSpriteOperations = new Dictionary<PixelCrushers.CustomEnum.EExpression, AsyncOperationHandle<Sprite>>();

            foreach (var talkingSprite in customer.TalkingSprites)
            {
                if (!customer.LoadedTalkingSprites.ContainsKey(talkingSprite.Key))
                {
                    AsyncOperationHandle<Sprite> newSprite = Addressables.LoadAssetAsync<Sprite>(talkingSprite.Value.AssetGUID);
                    loadTalkingSpriteOperations.Add(talkingSprite.Key, newSprite);
                }
            }

            foreach (var loadOperation in loadTalkingSpriteOperations)
            {
                yield return loadOperation.Value;

                // Entries appear only after each sprite finishes loading, unlike the null
                // placeholders used for seating sprites.
                customer.LoadedTalkingSprites.Add(loadOperation.Key, loadOperation.Value.Result);
            }

            _startedLoadingTalkingSpritesIDs.Remove(customer.CustomerID);
        }
    }

    /// <summary>
    /// Released by object and then cleared, so a later LoadSeatingSprites call loads every seating
    /// sprite again.
    /// </summary>
    public void UnloadSeatingSprites(Customer customer)
    {
        foreach (var loadedSeatingSprite in customer.LoadedSeatingSprites)
        {
            Addressables.Release(loadedSeatingSprite.Value);
        }
        customer.LoadedSeatingSprites.Clear();
    }
    
    public void UnloadTalkingSprites(Customer customer)
    {
        foreach (var loadedTalkingSprite in customer.LoadedTalkingSprites)
        {
            Addressables.Release(loadedTalkingSprite.Value);
        }
        customer.LoadedTalkingSprites.Clear();
    }

    public IEnumerator LoadProfileSprite(Customer customer)
    {
        // Does nothing if a profile sprite is already loaded or if the customer has no valid
        // profile key.
        if (customer.LoadedProfileSprite != null || !customer.ProfileSprite.RuntimeKeyIsValid())
        {
            yield break;
        }

        // The suspect sprite load starts before either load is awaited, so both run at the same
        // time. The suspect sprite is only loaded, awaited and stored when its key is valid.
        AsyncOperationHandle<Sprite> loadProfileSpriteOperation = Addressables.LoadAssetAsync<Sprite>(customer.ProfileSprite.AssetGUID);
        AsyncOperationHandle<Sprite> loadSuspectProfileSpriteOperation = default;
        
        if (customer.SuspectProfileSprite.RuntimeKeyIsValid())
        {
            loadSuspectProfileSpriteOperation = Addressables.LoadAssetAsync<Sprite>(customer.SuspectProfileSprite.AssetGUID);
        }

        yield return loadProfileSpriteOperation;
        
        if (customer.SuspectProfileSprite.RuntimeKeyIsValid())
        {
            yield return loadSuspectProfileSpriteOperation;
        }
        
        customer.LoadedProfileSprite = loadProfileSpriteOperation.Result;
        if (customer.SuspectProfileSprite.RuntimeKeyIsValid())
        {
            customer.LoadedSuspectProfileSprite = loadSuspectProfileSpriteOperation.Result;
        }
    }

    public void UnloadProfileSprite(Customer customer)
    {
        if (customer.LoadedProfileSprite != null)
        {
            Addressables.Release(customer.LoadedProfileSprite);
        }
    }

    public void LoadAndMeetCustomer(int customerId)
    {
        StartCoroutine(LoadAndMeetCustomerInternal(customerId));
    }

    /// <summary>
    /// Loads silently, marks the customer as met without the event, and sets its save data so it
    /// doesn't count toward the achievement.
    /// </summary>
    private IEnumerator LoadAndMeetCustomerInternal(int customerId)
    {
        yield return LoadCustomerSilent(customerId);
        MeetCustomer(_customers[customerId], false);
        _customers[customerId].SaveData.ShouldCountForAchievement = false;
    }
}
