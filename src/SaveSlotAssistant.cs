/*
 * Forwards slot loads and saves straight to the PixelCrushers SaveSystem, without
 * CustomSaveSystem's instance and autosave handling.
 */
using PixelCrushers;
using UnityEngine;

public class SaveSlotAssistant : MonoBehaviour
{
    public void LoadFromSlot(int slot)
    {
        SaveSystem.LoadFromSlot(slot);
    }

    public void SaveToSlot(int slot)
    {
        SaveSystem.SaveToSlot(slot);
    }
}
