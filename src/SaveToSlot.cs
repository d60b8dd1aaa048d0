/*
 * Holds a slot number that can be changed at runtime and saves to it through
 * CustomSaveSystem.Save, which does nothing without an instance.
 */
using PixelCrushers;
using Peldedex.Logs;
using UnityEngine;


public class SaveToSlot : MonoBehaviour
{
    [SerializeField] int _slot;

    public void SetSlot(int slot)
    {
        _slot = slot;
    }

    public void Save()
    {
        CustomSaveSystem.Save(_slot);
    }
}
