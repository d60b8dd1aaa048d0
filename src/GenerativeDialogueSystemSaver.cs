/*
 * Saves the dialogue system's variables and shows each flag variable as a toggle. A coroutine
 * makes sure a dialogue manager exists, then creates one toggle per Lua variable whose name starts
 * with the flag prefix. When the customer saver publishes a new found list, each flag ending with
 * the found suffix is switched on if some found customer's first name appears in its key. Loading
 * a save applies the data with a revert to defaults, then pulls every toggle back in line with
 * Lua.
 */
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class GenerativeDialogueSystemSaver : Saver
{
    [SerializeField]
    private string _flagCheckerString = "Flag_";
    [SerializeField]
    private string _foundCheckerString = "Met";
    [SerializeField]
    private AssetReferenceGameObject _dialogueManagerPrefab;
    [SerializeField]
    private GenerativeCustomerSaver _customerSaver;
    [SerializeField]
    private GenerativeFlagSetting _flagSetterTemplate;
    [SerializeField]
    private CustomerLoader _customerLoader;

    private List<GenerativeFlagSetting> _flagSettings = new List<GenerativeFlagSetting>();

    public override void Start()
    {
		base.Start();
        _customerSaver.OnFoundCustomersChanged += FoundCustomersChanged; 
		StartCoroutine(FillFlagOptions());
	}

    private void FoundCustomersChanged(AllCustomersSaveData newFoundData)
    {
        foreach(GenerativeFlagSetting flagSetup in _flagSettings)
        {
            if(flagSetup.Key.EndsWith(_foundCheckerString))
            {
                bool found = false;

                foreach (Customer.CustomerData customerData in newFoundData.CustomerData)
                {
                    Customer customer = _customerLoader.Customers[customerData.CustomerID];
                    string customerFirstName = GetFirstNameFromFullName(customer.TrueName);
                    // This is a plain substring test against the whole key.
                    if (flagSetup.Key.Contains(customerFirstName))
                    {
                        found = true;
                        break;
                    }
                }

                // ForceToSetting changes the toggle with notification, so on a change the Lua
                // variable is rewritten through GenerativeFlagSetting.OnToggled.
                flagSetup.ForceToSetting(found);
            }
        }
    }

    private string GetFirstNameFromFullName(string fullName)
    {
        // Example: "Jane Doe" gives "Jane" from capture group 1, while a single word such as
        // "Jane" has no space, does not match, and is returned whole.
        MatchCollection matches = Regex.Matches(fullName, @"^([A-Z][a-z]+)\s([A-Z]?[a-z]+(?:\s[A-Z][a-z]+)*)$");

        // Check if there is atleast one name with capture groups
        if (matches.Count == 0 || matches[0].Groups.Count <= 1)
            return fullName;

        // The first match should contain the first name in the CaptureGroup at index 1
        return matches[0].Groups[1].Value;
    }

    private IEnumerator FillFlagOptions()
    {
		// The prefab is spawned only when no manager exists, and the instantiation is awaited
		// before the Variable table is read.
		if (!DialogueManager.hasInstance)
        {
			AsyncOperationHandle<GameObject> instantiateOperation = _dialogueManagerPrefab.InstantiateAsync();
            yield return instantiateOperation;
        }
        LuaTableWrapper variableTable = Lua.Run("return Variable").AsTable;
        
        foreach(string variableName in variableTable.Keys)
        {
            if (string.IsNullOrEmpty(variableName))
                continue;

            if (!variableName.StartsWith(_flagCheckerString))
                continue;

            bool flagValue = variableTable.luaTable.GetValue(variableName).GetBooleanValue();

            GenerativeFlagSetting newFlagSetter = Instantiate(_flagSetterTemplate, _flagSetterTemplate.transform.parent);
            newFlagSetter.Initialize();
            newFlagSetter.gameObject.SetActive(true);
            // The label strips every occurrence of the prefix, so "Flag_DoorOpen" is shown as
            // "DoorOpen".
            newFlagSetter.MountFlag(variableName, variableName.Replace(_flagCheckerString, ""), flagValue);
            _flagSettings.Add(newFlagSetter);
        }
    }

    public override void ApplyData(string data)
    {
        // Variables absent from the save revert to defaults. Each toggle then reads its Lua
        // variable and treats a missing one as false.
        PersistentDataManager.ApplySaveData(data, DatabaseResetOptions.RevertToDefault);
        foreach(GenerativeFlagSetting flagSetter in _flagSettings)
        {
            flagSetter.ForceToSetting(DialogueLua.GetVariable(flagSetter.Key, false));
        }
	}

	public override string RecordData()
    {
        return PersistentDataManager.GetSaveData();
	}
}
