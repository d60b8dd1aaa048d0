// Stand-in for PixelCrushers.SavedGameDataStorer: the component that keeps saved games in numbered slots.
using System.Collections;
using UnityEngine;

namespace PixelCrushers
{
    /// <summary>Stores and retrieves SavedGameData by slot number. SaveSystem.storer is one of these.</summary>
    public abstract class SavedGameDataStorer : MonoBehaviour
    {
        public abstract bool HasDataInSlot(int slotNumber);

        public abstract void StoreSavedGameData(int slotNumber, SavedGameData savedGameData);

        public abstract SavedGameData RetrieveSavedGameData(int slotNumber);

        public abstract void DeleteSavedGameData(int slotNumber);

        /// <summary>The data the last RetrieveSavedGameDataAsync read.</summary>
        public SavedGameData retrievedSavedGameData { get; protected set; }

        /// <summary>Stores the data; yieldable, finishes when it is stored.</summary>
        public virtual IEnumerator StoreSavedGameDataAsync(int slotNumber, SavedGameData savedGameData)
        {
            StoreSavedGameData(slotNumber, savedGameData);
            yield break;
        }

        /// <summary>Reads the slot into retrievedSavedGameData; yieldable, finishes when it is read.</summary>
        public virtual IEnumerator RetrieveSavedGameDataAsync(int slotNumber)
        {
            retrievedSavedGameData = RetrieveSavedGameData(slotNumber);
            yield break;
        }
    }
}
