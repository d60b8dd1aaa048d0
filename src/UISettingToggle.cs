/*
 * Toggle bound to one settings option, saved in PlayerPrefs as an int under the option's enum name
 * and broadcast through a static event that SettingsManager subscribes to.
 */
using Peldedex.Logs;
using System;
using UnityEngine;

public class UISettingToggle : UIToggle, IAmResetable
{
    public delegate void SettingsValueChangeEvent(EToggleOptions option, bool value);

    public static SettingsValueChangeEvent OnSettingsValueChanged;

    [SerializeField]
    private EToggleOptions _toggleOptions;

    [SerializeField]
    private bool _defaultValue = false;

    [SerializeField]
    private bool _automaticSave = true;


    protected void Start()
    {
        // Stored as 0 or 1; the default is converted the same way, and any nonzero saved value
        // reads as true.
        SetToggleValue(System.Convert.ToBoolean(PlayerPrefs.GetInt(_toggleOptions.ToString(), System.Convert.ToInt32(_defaultValue))));
    }

    protected override void ToggleValueChanged(bool newValue)
    {
        base.ToggleValueChanged(newValue);

        // Saving happens before the event, so listeners reading PlayerPrefs see the new state.
        if(_automaticSave)
        {
            SaveToggleValue();
        }

        OnSettingsValueChanged?.Invoke(_toggleOptions, newValue);
    }

    public void ResetToDefault()
    {
        SetToggleValue(_defaultValue);
    }

    private void SetToggleValue(bool newValue)
    {
        if (_toggle == null)
        {
            return;
        }

        _toggle.isOn = newValue;
        if (_automaticSave)
        {
            SaveToggleValue();
        }
    }

    public void SaveToggleValue()
    {
        PlayerPrefs.SetInt(_toggleOptions.ToString(), System.Convert.ToInt32(_toggle.isOn));
    }

}
