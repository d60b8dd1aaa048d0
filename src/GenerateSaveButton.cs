/*
 * Saves the game into the slot chosen by the slider, rounding its value to the nearest integer.
 */
using UnityEngine;
using Peldedex.Logs;
using UnityEngine.UI;

public class GenerateSaveButton : MonoBehaviour
{
	[SerializeField]
	private Slider _slotSlider;

	public void GenerateSave()
	{
		CustomSaveSystem.Save(Mathf.RoundToInt(_slotSlider.value));
	}
}
