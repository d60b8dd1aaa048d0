/*
 * Saves and restores every met customer's data through the Pixel Crushers save system. RecordData
 * gathers SaveData from each customer the loader lists as met and serializes them in one
 * AllCustomersSaveData. ApplyData deserializes that list, then a coroutine waits for the loader,
 * loads each saved customer in turn and assigns its data. InitializationWait lets other code yield
 * until loading has finished or been skipped.
 */
using PixelCrushers;
using PixelCrushers.DialogueSystem;

using Peldedex.Logs;

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Wrapper holding the customer list, so it serializes as one object.
/// </summary>
[Serializable]
public class AllCustomersSaveData
{
    public List<Customer.CustomerData> CustomerData = new List<Customer.CustomerData>();
}

public class CustomerSaver : Saver
{
    [SerializeField] private CustomerLoader _customerLoader;
    
    private AllCustomersSaveData _customersSaveData = new AllCustomersSaveData();
    
    private bool _isInitialized;
    private WaitUntil _initializationWait;
    /// <summary>
    /// Created on first access and reused; it yields until _isInitialized is set.
    /// </summary>
    public WaitUntil InitializationWait
    {
        get
        {
            if (_initializationWait == null)
            {
                _initializationWait = new WaitUntil(() => _isInitialized);
            }
            return _initializationWait;
        }
    }
    /// <summary>
    /// An empty string or a failed deserialize still sets _isInitialized, so code waiting on
    /// InitializationWait does not wait forever.
    /// </summary>
    public override void ApplyData(string customerData)
    {
        if (customerData == null || string.IsNullOrEmpty(customerData))
        {
            this.PostWarning("Save data did not include any customer save data");
            _isInitialized = true;
            return;
        }
        
        AllCustomersSaveData saveData = SaveSystem.Deserialize<AllCustomersSaveData>(customerData);
        if (saveData == null)
        {
            this.PostWarning("Unable to convert saved data to current customer data");
            _isInitialized = true;
            return;
        }
        
        _customersSaveData = saveData;
        // Initialization completes only when the coroutine ends, after the last customer has
        // loaded.
        StartCoroutine(WaitForCustomerLoader());
    }

    private IEnumerator WaitForCustomerLoader()
    {
        yield return _customerLoader.InitializationWait;
        foreach (var customerData in _customersSaveData.CustomerData)
        {
            // Each customer finishes loading before its save data is assigned and before the next
            // one starts.
            yield return _customerLoader.LoadCustomerWithID(customerData.CustomerID, true);
            _customerLoader.AssignSaveData(customerData);
        }
            
        _isInitialized = true;
    }

    public override string RecordData()
    {
        // The list is rebuilt from the met customers on each save, so customers removed from
        // AllMetCustomers are not saved again.
        _customersSaveData.CustomerData.Clear();

        foreach (var metCustomer in _customerLoader.AllMetCustomers)
        {
            _customersSaveData.CustomerData.Add(metCustomer.SaveData);
        }
        
        return SaveSystem.Serialize(_customersSaveData);
    }

    public void ResetSaver()
    {
        _customerLoader.AllMetCustomers.Clear();
        _customersSaveData = new AllCustomersSaveData();
    }
    
    /// <summary>
    /// Counts met customers whose data is flagged for the achievement; ids 4, 8 and 36 count
    /// whatever their flag. Returns 0 when there is no save data.
    /// </summary>
    public int GetCustomerAchievementCount()
    {
        if (_customersSaveData != null && _customersSaveData.CustomerData != null)
        {
            int achievementCount = 0;
            
            foreach (var item in _customerLoader.AllMetCustomers)
            {
                if (item.SaveData.ShouldCountForAchievement || item.CustomerID == 4 || item.CustomerID == 8 || item.CustomerID == 36)
                {
                    achievementCount += 1;
                }
            }
            
            return achievementCount;
        }
        
        return 0;
    }
}
