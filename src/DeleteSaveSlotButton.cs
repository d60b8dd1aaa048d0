/*
 * A delete control for one save slot. Setup copies the slot's details and hides the control when
 * the slot has no scene name. Pressing it opens a confirmation pop-up whose first action deletes
 * the slot, redraws it and tells the populator. The second action returns selection to the slot's
 * own button.
 */
using System.Collections.Generic;
using UnityEngine;
using PixelCrushers;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Peldedex.Logs;

/// <summary>
/// A UI button to delete a save slot.
/// </summary>
[RequireComponent(typeof(UIButton))]
public class DeleteSaveSlotButton : MonoBehaviour
{
    [SerializeField] PopUpData _confirmPopUp;
    SaveSlotUI _saveSlotUI;
    SaveSlotPopulator _saveSlotPopulator;

    string _sceneName = string.Empty;
    int _slotID = int.MinValue;
    bool _shouldLoad;

    EnableOnDeviceType _enableOnDeviceType;

    private void Awake()
    {
        // Optional; when present, it controls visibility instead of the GameObject's active state.
        _enableOnDeviceType = GetComponent<EnableOnDeviceType>();
        UIButton button = GetComponent<UIButton>();
        button.OnPressed += DeleteSaveSlot;
    }

    public void Setup(SaveSlotUI saveSlotUI, SaveSlotPopulator saveSlotPopulator, int slotID, SaveGameInfo saveGameInfo, bool shouldLoad)
    {
        _sceneName = saveGameInfo.Scenename;
        if (string.IsNullOrEmpty(saveGameInfo.Scenename))
        {
            if (_enableOnDeviceType != null)
            {
                _enableOnDeviceType.ShouldShow(false);
            }
            else
            {
                gameObject.SetActive(false);
            }
            // Returns before storing the slot fields, but the empty scene name already stored
            // blocks deletion.
            return;
        }

        if (_enableOnDeviceType != null)
        {
            _enableOnDeviceType.ShouldShow(true);
        }
        else
        {
            gameObject.SetActive(true);
        }

        _saveSlotPopulator = saveSlotPopulator;
        _slotID = slotID;
        _saveSlotUI = saveSlotUI;
        _shouldLoad = shouldLoad;

    }

    public void DeleteSaveSlot(UIButton _)
    {
        if (string.IsNullOrEmpty(_sceneName))
        {
            return;
        }

        _confirmPopUp.Create(new List<UnityAction>() { DeleteSlot, () => EventSystem.current.SetSelectedGameObject(_saveSlotUI.SaveSlotButton)});
    }

    void DeleteSlot()
    {
        SaveSystem.DeleteSavedGameInSlot(_slotID);
        // Redraws from the summary list as it stands after the delete call.
        _saveSlotUI.Setup(_saveSlotPopulator, _slotID, CustomSaveSystem.Instance.SaveGameInfo[_slotID], _shouldLoad);
        _saveSlotPopulator.OnSlotDeleted();
    }
}
