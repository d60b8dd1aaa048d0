/*
 * Keeps a toggle non-interactable and switched off while the current language is Chinese. It
 * checks once in Awake and again whenever the language dropdown setting changes.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class DisableOnChineseLanguage : MonoBehaviour
{
    Toggle _toggle;
    const string CHINESE_LANGUAGE_CODE = "zh";

    void Awake()
    {
        _toggle = GetComponent<Toggle>();

        // The static event is unsubscribed in OnDestroy, so a destroyed toggle is not called.
        UISettingDropdown.OnSettingsValueChanged += DropdownSettingValueChanged;
        ChangeInteractable();
    }

    private void OnDestroy()
    {
        UISettingDropdown.OnSettingsValueChanged -= DropdownSettingValueChanged;
    }

    void DropdownSettingValueChanged(EDropdownOptions option, int value)
    {
        if (option == EDropdownOptions.LanguagePeldedex)
        {
            ChangeInteractable();
        }
    }

    void ChangeInteractable()
    {
        // Other languages only restore interactability and leave isOn as it is, so a toggle
        // cleared under Chinese stays off.
        _toggle.interactable = I2.Loc.LocalizationManager.CurrentLanguageCode != CHINESE_LANGUAGE_CODE;

        if (I2.Loc.LocalizationManager.CurrentLanguageCode == CHINESE_LANGUAGE_CODE)
        {
            _toggle.isOn = false;
        }
    }
}
