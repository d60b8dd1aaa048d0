/*
 * Shows one clue as a labelled toggle and reports the row and its new state through OnToggled once
 * Initialize has wired the toggle.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GenerativeClueSetting : MonoBehaviour
{
	[SerializeField]
	private TMP_Text _label;
	[SerializeField]
	private Toggle _toggle;

	public Clue Clue { get; private set; }
	public UnityEngine.Events.UnityAction<GenerativeClueSetting, bool> OnToggled;

	public void Initialize()
	{
		_toggle.onValueChanged.AddListener(OnToggleValueChanged);
	}

	private void OnToggleValueChanged(bool isOn)
	{
		OnToggled?.Invoke(this, isOn);
	}

	/// <summary>
	/// Setting isOn raises OnToggled when the state actually changes, whereas MountClue sets the
	/// toggle silently.
	/// </summary>
	public void ForceToSetting(bool isOn)
	{
		_toggle.isOn = isOn;
	}

	public void MountClue(Clue clue, string label, bool initialValue)
	{
		Clue = clue;
		_label.text = label;
		_toggle.SetIsOnWithoutNotify(initialValue);
	}
}
