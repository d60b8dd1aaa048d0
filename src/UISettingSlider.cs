/*
 * Slider bound to one settings option that saves its value in PlayerPrefs under the option's enum
 * name and broadcasts changes through a static event that SettingsManager subscribes to. Start
 * loads the saved or default value and refreshes the shown value. Resetting can use a separate
 * default on a Steam Deck.
 */
using Peldedex.Logs;
using Steamworks;
using UnityEngine;

public class UISettingSlider : UISlider, IAmResetable
{
    public delegate void SettingsValueChangeEvent(ESliderOptions option, float value);

    public static SettingsValueChangeEvent OnSettingsValueChanged;

    [SerializeField]
    private ESliderOptions _sliderOptions;

    [SerializeField]
    private float _defaultValue = 0.5f;

    [SerializeField]
    private float _smallScreenDefaultOverride = 110f;

    [SerializeField]
    private bool _overrideForSmallScreens;

    [SerializeField]
    private bool _automaticSave = true;


    public void Start()
    {
        SetSliderValue(PlayerPrefs.GetFloat(_sliderOptions.ToString(), _defaultValue));
        SetValueRepresentation(_slider.value);
    }

    protected override void SliderValueChanged(float newValue)
    {
        base.SliderValueChanged(newValue);
        if (_automaticSave)
        {
            SaveSliderValue();
        }
        OnSettingsValueChanged?.Invoke(_sliderOptions, newValue);
    }

    // IAmResetable
    public void ResetToDefault()
    {
        // The small-screen default is used only when _overrideForSmallScreens is set and Steam
        // reports a Steam Deck; otherwise _defaultValue is used.
        bool isSteamDeck = false;
        if(_overrideForSmallScreens)
        {
            isSteamDeck = SteamUtils.IsSteamRunningOnSteamDeck();
        }


        SetSliderValue(isSteamDeck ? _smallScreenDefaultOverride : _defaultValue);
    }

    private void SetSliderValue(float newValue)
    {
        // Without a slider, nothing is set or saved.
        if (_slider == null)
        {
            return;
        }

        _slider.value = newValue;
        if (_automaticSave)
        {
            SaveSliderValue();
        }
    }

    public void SaveSliderValue()
    {
        PlayerPrefs.SetFloat(_sliderOptions.ToString(), _slider.value);
    }

}
