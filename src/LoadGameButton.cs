/*
 * Deactivates a load-game button when neither the last-used slot nor the newest save file holds a
 * saved game. The check runs at once if save info is already loaded, or else when loading
 * finishes. It runs again on each save file deletion the storer reports. Unlike the continue
 * button, it stores no slot.
 */
using PixelCrushers;
using UnityEngine;

public class LoadGameButton : MonoBehaviour
{
    [SerializeField] private CustomDiskSavedGameDataStorer _customDiskSavedGameDataStorer;

    private void Start()
    {
        _customDiskSavedGameDataStorer.OnDeletedSaveFile += HideSelfIfNecessary;

        if (CustomSaveSystem.Instance.AreSavesLoaded())
        {
            HideSelfIfNecessary();
        }
        else
        {
            CustomSaveSystem.Instance.StartListeningToSaveInfoLoadedEvent(HideSelfIfNecessary);
        }
    }

    private void HideSelfIfNecessary()
    {
        // A missing key reads as slot 0.
        if (!SaveSystem.HasSavedGameInSlot(PlayerPrefs.GetInt("savedgame_lastSlotNum")))
        {
            // A negative ID counts as no save.
            int saveFileID = CustomSaveSystem.Instance.GetLatestSaveFileID();

            //if no other save file found, hide the the button
            if (saveFileID >= 0 && SaveSystem.HasSavedGameInSlot(saveFileID))
            {
                return;
            }

            gameObject.SetActive(false);
        }
    }

    private void OnDestroy()
    {
        _customDiskSavedGameDataStorer.OnDeletedSaveFile -= HideSelfIfNecessary;

        if (CustomSaveSystem.Instance)
        {
            CustomSaveSystem.Instance.StopListeningToSaveInfoLoadedEvent(HideSelfIfNecessary);
        }
    }
}
