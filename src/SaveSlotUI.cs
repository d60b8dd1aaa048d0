/*
 * Sets up one save-slot entry: an empty slot in load mode is simply hidden; otherwise the entry is
 * activated, optionally selected, and its save and delete buttons are set up with the same slot
 * data.
 */
using Peldedex;
using UnityEngine;
using UnityEngine.EventSystems;

public class SaveSlotUI : MonoBehaviour
{
	[SerializeField]
	private SaveSlotButton _saveSlotButton;
	[SerializeField]
	private DeleteSaveSlotButton _deleteSaveSlotButton;
	public GameObject SaveSlotButton => _saveSlotButton.gameObject;
	public DeleteSaveSlotButton DeleteSaveSlotButton => _deleteSaveSlotButton;

	public void Setup(SaveSlotPopulator saveSlotPopulator, int slotID, SaveGameInfo saveInfo, bool shouldLoad, bool setSelected = false)
	{
		// Returning early leaves the child buttons without setup for hidden empty slots.
		if (shouldLoad && string.IsNullOrEmpty(saveInfo.Scenename))
		{
			base.gameObject.SetActive(value: false);
			return;
		}
		base.gameObject.SetActive(value: true);
		if (setSelected)
		{
			SetSelected();
		}
		_saveSlotButton.Setup(this, saveSlotPopulator, slotID, saveInfo, shouldLoad);
		_deleteSaveSlotButton.Setup(this, saveSlotPopulator, slotID, saveInfo, shouldLoad);
	}

	public void SetSelected()
	{
		// Selection always targets the save button, not the root object.
		EventSystem.current.SetSelectedGameObject(_saveSlotButton.gameObject);
	}

	public bool IsAutoSaveSlot()
	{
		return _saveSlotButton.IsAutoSaveSlot();
	}
}
