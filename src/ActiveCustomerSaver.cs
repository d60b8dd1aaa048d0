/*
 * Moves ActiveCustomerData between the save system and this component: RecordData serializes
 * whatever CurrentActiveCustomerData holds, and ApplyData replaces it only when the string is
 * non-empty and deserializes to an object.
 */
using UnityEngine;
using PixelCrushers;
using Peldedex.Logs;

public class ActiveCustomerSaver : Saver
{
    public ActiveCustomerData CurrentActiveCustomerData;

    public override void ApplyData(string activeCustomerData)
    {
        // Either early return leaves the previous CurrentActiveCustomerData in place.
        if (activeCustomerData == null || string.IsNullOrEmpty(activeCustomerData))
        {
            this.PostWarning("Save data did not include the active customer data, this is fine if there wasn't an active customer");
            return;
        }

        var activeCustomerDataObject = SaveSystem.Deserialize<ActiveCustomerData>(activeCustomerData);

        if (activeCustomerDataObject == null)
        {
            this.PostWarning("Unable to convert saved string to active customer data, this is fine if there wasn't an active customer");
            return;
        }

        CurrentActiveCustomerData = activeCustomerDataObject;
    }

    public override string RecordData()
    {
        return SaveSystem.Serialize(CurrentActiveCustomerData);
    }
}
