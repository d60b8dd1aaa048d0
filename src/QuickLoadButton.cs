/*
 * Loads the slot stored under the savedgame_lastSlotNum player preference if that slot holds a
 * save, and ignores presses while the loading screen is open.
 */
using PixelCrushers;
using UnityEngine;

public class QuickLoadButton : MonoBehaviour
{
    [SerializeField] private UIButton _saveButton;

    public void QuickLoad()
    {
        if (LoadingScreen.IsOpen)
        {
            return;
        }
        
        if (_saveButton != null)
        {
            _saveButton.Button.interactable = false;
        }
        // Reads 0 if the key was never set.
        int lastSlot = PlayerPrefs.GetInt("savedgame_lastSlotNum");
        if (SaveSystem.HasSavedGameInSlot(lastSlot))
            SaveSystem.LoadFromSlot(lastSlot);
    }
}
