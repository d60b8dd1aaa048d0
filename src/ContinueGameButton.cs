/*
 * Shows a continue button that loads a saved game, and deactivates the button when no save can be
 * loaded. Start runs the visibility check at once if save info is already loaded, or else when it
 * finishes loading. The check runs again whenever the storer reports a deleted save file. The
 * check also stores the slot that a press will load.
 */
using PixelCrushers;
using UnityEngine;

[RequireComponent(typeof(UIButton))]
public class ContinueGameButton : MonoBehaviour
{
    [SerializeField] private CustomDiskSavedGameDataStorer _customDiskSavedGameDataStorer;
    /// <summary>
    /// Holds int.MinValue until HideSelfIfNecessary first runs.
    /// </summary>
    private int _lastSaveSlot = int.MinValue;

    private void Awake()
    {
        GetComponent<UIButton>().OnPressed += ContinueGame;
    }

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

    private void OnDestroy()
    {
        _customDiskSavedGameDataStorer.OnDeletedSaveFile -= HideSelfIfNecessary;

        if (CustomSaveSystem.Instance)
        {
            CustomSaveSystem.Instance.StopListeningToSaveInfoLoadedEvent(HideSelfIfNecessary);
        }
    }

    private void HideSelfIfNecessary()
    {
        // PlayerPrefs.GetInt returns 0 when the key is absent, so slot 0 is checked in that case.
        _lastSaveSlot = PlayerPrefs.GetInt("savedgame_lastSlotNum");

        if (!SaveSystem.HasSavedGameInSlot(_lastSaveSlot))
        {
            // A negative ID is treated as no save file found.
            int saveFileID = CustomSaveSystem.Instance.GetLatestSaveFileID();

            //if no other save file found, hide the the button
            if (saveFileID >= 0 && SaveSystem.HasSavedGameInSlot(saveFileID))
            {
                _lastSaveSlot = saveFileID;
                return;
            }

            gameObject.SetActive(false);
        }
    }

    private void ContinueGame(UIButton button)
    {
        // Loads the slot HideSelfIfNecessary picked: the last-used slot, else the newest save.
        SaveSystem.LoadFromSlot(_lastSaveSlot);
    }
}
