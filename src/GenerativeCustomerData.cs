/*
 * Edits one Customer.CustomerData from a row of controls. The affection slider and bad-mood toggle
 * write straight into the linked data, while the found toggle only forwards its state through
 * OnFoundOverride. Initialize must run for any of these edits to take effect.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using TMPro;
using UnityEngine.UI;

public class GenerativeCustomerData : MonoBehaviour
{
	[SerializeField]
	private Slider _affectionSlider;
	[SerializeField]
	private Toggle _badMoodToggle;
	[SerializeField]
	private Toggle _foundToggle;
	[SerializeField]
	private TMP_Text _characterName;

	public Customer.CustomerData LinkedCustomerData { get; private set; }
	public UnityEngine.Events.UnityAction<Customer.CustomerData, bool> OnFoundOverride;

	public void Initialize()
	{
		_foundToggle.onValueChanged.AddListener(OnFoundChanged);
		_badMoodToggle.onValueChanged.AddListener(OnMoodChanged);
		_affectionSlider.onValueChanged.AddListener(OnAffectionChanged);
	}

	private void OnAffectionChanged(float newAffection)
	{
		// Affection is stored as the slider value rounded to the nearest integer.
		LinkedCustomerData.CustomerAffection = Mathf.RoundToInt(newAffection);
	}

	private void OnMoodChanged(bool badMood)
	{
		LinkedCustomerData.BadMood = badMood;
	}

	private void OnFoundChanged(bool found)
	{
		OnFoundOverride?.Invoke(LinkedCustomerData, found);
	}

	public void LinkCustomerData(Customer.CustomerData customerData, string customerName, bool found)
	{
		_characterName.text = customerName;
		_affectionSlider.value = customerData.CustomerAffection;
		_badMoodToggle.isOn = customerData.BadMood;
		_foundToggle.isOn = found;
		LinkedCustomerData = customerData;
	}

	/// <summary>
	/// The data is linked before the slider is set, so the slider's change event writes into the
	/// new data. Mood and found are set silently.
	/// </summary>
	public void ForcedRelinkFoundCustomer(Customer.CustomerData customerData)
	{
		LinkedCustomerData = customerData;
		_affectionSlider.value = customerData.CustomerAffection;
		_badMoodToggle.SetIsOnWithoutNotify(customerData.BadMood);
		SetFound(true);
	}

	/// <summary>
	/// The slider and mood toggle are set with notification, so a linked record gets affection 0
	/// and BadMood false written into it; found is cleared silently.
	/// </summary>
	public void ClearLingeringData()
	{
		_affectionSlider.value = 0;
		_badMoodToggle.isOn = false;
		SetFound(false);
	}

	public void SetFound(bool found)
	{
		_foundToggle.SetIsOnWithoutNotify(found);
	}
}
