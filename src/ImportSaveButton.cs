/*
 * Lets a slider choose a save slot and a button load it. The button is enabled only while the
 * rounded slot holds a saved game, and the import checks again before applying.
 */
using PixelCrushers;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ImportSaveButton : MonoBehaviour
{
    [SerializeField]
    private Slider _slotSlider;

    private Button _button;

    private void Awake()
    {
        _slotSlider.onValueChanged.AddListener(OnSlotChanged);
		_button = GetComponent<Button>();
        _button.onClick.AddListener(ImportSave);
        OnSlotChanged(_slotSlider.value);
	}

    private void OnSlotChanged(float newValue)
    {
		// Reads the slider directly and rounds half to even, so 2.5 gives slot 2 and 3.5 gives
		// slot 4.
		int val = Mathf.RoundToInt(_slotSlider.value);
        _button.interactable = SaveSystem.HasSavedGameInSlot(val);
	}

    public void ImportSave()
    {
		int val = Mathf.RoundToInt(_slotSlider.value);
        if (SaveSystem.HasSavedGameInSlot(val))
        {
            SaveSystem.ApplySavedGameData(SaveSystem.storer.RetrieveSavedGameData(val));
        }
	}
}
