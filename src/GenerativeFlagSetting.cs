/*
 * Binds one toggle to one dialogue Lua variable. User toggles write the variable, MountFlag sets
 * key, label and state without writing, and ForceToSetting notifies, so it writes too.
 */
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GenerativeFlagSetting : MonoBehaviour
{
	public string Key { get; private set; } = string.Empty;

    [SerializeField]
    private TMP_Text _label;
    [SerializeField]
    private Toggle _toggle;

    public void Initialize()
    {
        _toggle.onValueChanged.AddListener(OnToggled);
    }

    private void OnToggled(bool isOn)
    {
        DialogueLua.SetVariable(Key, isOn);
    }

    public void ForceToSetting(bool isOn)
    {
        _toggle.isOn = isOn;
    }

    public void MountFlag(string key, string label, bool initialValue)
    {
        Key = key;
        _label.text = label;
        _toggle.SetIsOnWithoutNotify(initialValue);
    }
}
