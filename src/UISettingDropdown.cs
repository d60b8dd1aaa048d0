/*
 * Dropdown bound to one settings option that saves its index in PlayerPrefs under the option's
 * enum name. It broadcasts changes through a static event that SettingsManager subscribes to.
 */
using Peldedex.Logs;
using UnityEngine;

public class UISettingDropdown : UIDropdown, IAmResetable
{
    public delegate void SettingsValueChangeEvent(EDropdownOptions option, int value);

    public static SettingsValueChangeEvent OnSettingsValueChanged;

    [SerializeField]
    private EDropdownOptions _dropdownOptions;

    [SerializeField]
    private int _defaultValue = 0;

    [SerializeField]
    private bool _automaticSave = true;


    protected void Start()
    {
        // Options are filled first so the index refers to populated entries; SettingsManager may
        // save a detected index here on first launch, which the next line then reads.
        SettingsManager.FillDropdown(_dropdownOptions, _dropdown);
        SetDropdownValue(PlayerPrefs.GetInt(_dropdownOptions.ToString(), _defaultValue));
    }

    protected override void DropdownValueChanged(int newValue)
    {
        base.DropdownValueChanged(newValue);
        if(_automaticSave)
        {
            SaveDropdown();
        }
        // Saving happens before the event, so listeners reading PlayerPrefs see the new index.
        OnSettingsValueChanged?.Invoke(_dropdownOptions, newValue);
    }

    public void ResetToDefault()
    {
        SetDropdownValue(_defaultValue);
    }

    private void SetDropdownValue(int newValue)
    {
        if(_dropdown == null)
        {
            return;
        }

        _dropdown.value = newValue;
        if (_automaticSave)
        {
            SaveDropdown();
        }
    }

    public void SaveDropdown()
    {
        PlayerPrefs.SetInt(_dropdownOptions.ToString(), _dropdown.value);
    }

}
