/*
 * Holds the game's settings as static fields and applies them to audio, display, localization and
 * listeners. LinkSettings subscribes it to the static change events of the UI setting slider,
 * toggle and dropdown classes, so every UI change goes through the three handlers below.
 * LoadAndApplySettings replays those same handlers from PlayerPrefs, whose keys are the option
 * enum names the UI widgets also save under. Resolution and window-mode dropdown indices are
 * positions in the cached collections, so these must be filled before any dropdown value is
 * applied.
 */
using I2.Loc;
using PixelCrushers.DialogueSystem;
using Peldedex.Logs;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

public static class SettingsManager
{
    /// <summary>
    /// Defaults that stand until a saved value is applied; Vsync's default is also applied on load
    /// when nothing is saved.
    /// </summary>
    public static bool Vsync = true;
    public static bool ShouldAutoSave = true;
    public static bool DisableTutorials = false;
    public static bool DyslexiaFont = false;
    public static float FontSize = DEFAULT_FONTSIZE;
    public static bool LightMode = false;

    public static ETextSpeed TextSpeed = ETextSpeed.Normal;

    /// <summary>
    /// Font size defaults: the console value replaces the standard one on a Steam Deck when no font
    /// size is saved.
    /// </summary>
    private const float DEFAULT_FONTSIZE = 100f;
    private const float CONSOLE_FONTSIZE = 130f;

    public delegate void FontSizeChangedEvent(float value);
    public static FontSizeChangedEvent OnFontSizeChanged;

    public delegate void DyslexiaFontChangedEvent(bool value);
    public static DyslexiaFontChangedEvent OnDyslexiaFontChanged;

    public delegate void LanguageChangedEvent();
    public static LanguageChangedEvent OnLanguageChanged;

    /// <summary>
    /// These reuse the delegate types above: light mode passes the new bool, resolution changes
    /// pass nothing.
    /// </summary>
    public static DyslexiaFontChangedEvent OnLightModeChanged;
    public static LanguageChangedEvent OnResolutionChanged;

    public delegate void TextSpeedChangedEvent(ETextSpeed textSpeed);
    public static TextSpeedChangedEvent OnTextSpeedChanged;

    /// <summary>
    /// Filled by LoadAndApplySettings; resolution and window-mode dropdown indices refer to
    /// positions in these.
    /// </summary>
    private static HashSet<Resolution> _uniqueResolutions = new HashSet<Resolution>();
    private static List<FullScreenMode> _fullScreenModes = new List<FullScreenMode>();


    public static void LoadAndApplySettings()
    {
        _uniqueResolutions.Clear();
        _fullScreenModes.Clear();
        
        // Replaces the cleared set with one built from the current display's modes.
        _uniqueResolutions = GetUniqueResolutions();
        // Adds every FullScreenMode value in enum order, so window-mode index i maps to the i-th
        // value.
        foreach(var mode in System.Enum.GetValues(typeof(FullScreenMode)))
        {
            _fullScreenModes.Add((FullScreenMode) mode);
        }
        // Order matters: the caches above are rebuilt before SetAllDropdowns resolves saved
        // indices against them.
        SetAllSliders();
        SetAllToggles();
        SetAllDropdowns();
    }

    /// <summary>
    /// Each call adds another subscription, so calling it twice would make every UI change be
    /// handled twice.
    /// </summary>
    public static void LinkSettings()
    {
        UISettingSlider.OnSettingsValueChanged += SliderSettingValueChanged;
        UISettingToggle.OnSettingsValueChanged += ToggleSettingValueChanged;
        UISettingDropdown.OnSettingsValueChanged += DropdownSettingValueChanged;
    }

    #region SetInitialValues
    /// <summary>
    /// Each volume comes from PlayerPrefs with SoundManager defaults as fallback, so
    /// SoundManager.Instance must exist before loading.
    /// </summary>
    private static void SetAllSliders()
    {
        SliderSettingValueChanged(ESliderOptions.MasterVolume, PlayerPrefs.GetFloat(ESliderOptions.MasterVolume.ToString(), SoundManager.Instance.DefaultMasterVolume));
        SliderSettingValueChanged(ESliderOptions.FXVolume, PlayerPrefs.GetFloat(ESliderOptions.FXVolume.ToString(), SoundManager.Instance.DefaultSliderVolume));
        SliderSettingValueChanged(ESliderOptions.MusicVolume, PlayerPrefs.GetFloat(ESliderOptions.MusicVolume.ToString(), SoundManager.Instance.DefaultSliderVolume));
        SliderSettingValueChanged(ESliderOptions.UIVolume, PlayerPrefs.GetFloat(ESliderOptions.UIVolume.ToString(), SoundManager.Instance.DefaultSliderVolume));
        SliderSettingValueChanged(ESliderOptions.SpeechVolume, PlayerPrefs.GetFloat(ESliderOptions.SpeechVolume.ToString(), SoundManager.Instance.DefaultSliderVolume));
        // Example: with no saved FontSize, a Steam Deck with Steam initialized gets 130 and any
        // other setup gets 100; a saved value always wins.
        float value = DEFAULT_FONTSIZE;
        if (SteamManager.Initialized && Steamworks.SteamUtils.IsSteamRunningOnSteamDeck())
        {
            value = CONSOLE_FONTSIZE;
        }
        SliderSettingValueChanged(ESliderOptions.FontSize, PlayerPrefs.GetFloat(ESliderOptions.FontSize.ToString(), value));

    }

    /// <summary>
    /// Vsync is always applied, so QualitySettings matches the field even on first launch; the
    /// other toggles are applied only when saved, otherwise their field defaults stay.
    /// </summary>
    private static void SetAllToggles()
    {
        if (PlayerPrefs.HasKey(EToggleOptions.Vsync.ToString()))
        {
            // Stored as a 0 or 1 int; any nonzero value reads as true.
            ToggleSettingValueChanged(EToggleOptions.Vsync, System.Convert.ToBoolean(PlayerPrefs.GetInt(EToggleOptions.Vsync.ToString())));
        }
        else
        {
            ToggleSettingValueChanged(EToggleOptions.Vsync, SettingsManager.Vsync);
        }

        if (PlayerPrefs.HasKey(EToggleOptions.AutoSave.ToString()))
            ToggleSettingValueChanged(EToggleOptions.AutoSave, System.Convert.ToBoolean(PlayerPrefs.GetInt(EToggleOptions.AutoSave.ToString())));
        if (PlayerPrefs.HasKey(EToggleOptions.Tutorial.ToString()))
            ToggleSettingValueChanged(EToggleOptions.Tutorial, System.Convert.ToBoolean(PlayerPrefs.GetInt(EToggleOptions.Tutorial.ToString())));
        if (PlayerPrefs.HasKey(EToggleOptions.DyslexiaFont.ToString()))
            ToggleSettingValueChanged(EToggleOptions.DyslexiaFont, System.Convert.ToBoolean(PlayerPrefs.GetInt(EToggleOptions.DyslexiaFont.ToString())));
        if (PlayerPrefs.HasKey(EToggleOptions.LightMode.ToString()))
            ToggleSettingValueChanged(EToggleOptions.LightMode, System.Convert.ToBoolean(PlayerPrefs.GetInt(EToggleOptions.LightMode.ToString())));
    }

    private static void SetAllDropdowns()
    {
        // On first launch the index is taken from the localization system's current language and
        // saved, so later loads take the saved branch.
        if (PlayerPrefs.HasKey(EDropdownOptions.LanguagePeldedex.ToString()))
        {
            DropdownSettingValueChanged(EDropdownOptions.LanguagePeldedex, PlayerPrefs.GetInt(EDropdownOptions.LanguagePeldedex.ToString()));
        }
        else
        {
            // This is -1 when the current language is not in the list; SetLanguage then leaves the
            // language unchanged but still raises OnLanguageChanged.
            var languageIndex = LocalizationManager.GetAllLanguages().IndexOf(LocalizationManager.CurrentLanguage);
            DropdownSettingValueChanged(EDropdownOptions.LanguagePeldedex, languageIndex); ;
            PlayerPrefs.SetInt(EDropdownOptions.LanguagePeldedex.ToString(), languageIndex);
        }

        // Resolution and window mode each read the other's saved index; an unsaved partner reads
        // as -1, which keeps the current value.
        if (PlayerPrefs.HasKey(EDropdownOptions.Resolution.ToString()))
            DropdownSettingValueChanged(EDropdownOptions.Resolution, PlayerPrefs.GetInt(EDropdownOptions.Resolution.ToString()));
        if (PlayerPrefs.HasKey(EDropdownOptions.WindowMode.ToString()))
            DropdownSettingValueChanged(EDropdownOptions.WindowMode, PlayerPrefs.GetInt(EDropdownOptions.WindowMode.ToString()));
        if (PlayerPrefs.HasKey(EDropdownOptions.TestSpeed.ToString()))
            DropdownSettingValueChanged(EDropdownOptions.TestSpeed, PlayerPrefs.GetInt(EDropdownOptions.TestSpeed.ToString()));
    }
    #endregion SetInitialValues

    #region SettingsChanged
    /// <summary>
    /// Volume options are forwarded to SoundManager under their named keys; font size is stored and
    /// then broadcast.
    /// </summary>
    private static void SliderSettingValueChanged(ESliderOptions option, float value)
    {
        switch (option)
        {
            case ESliderOptions.MasterVolume:
                SoundManager.Instance.SetVolume("MasterVolume", value);
                break;
            case ESliderOptions.FXVolume:
                SoundManager.Instance.SetVolume("FXVolume", value);
                break;
            case ESliderOptions.MusicVolume:
                SoundManager.Instance.SetVolume("MusicVolume", value);

                break;
            case ESliderOptions.UIVolume:
                SoundManager.Instance.SetVolume("UIVolume", value);
                break;
            case ESliderOptions.FontSize:
                FontSize = value;
                OnFontSizeChanged?.Invoke(value);
                break;
            case ESliderOptions.Invalid:
                Log.PostWarning("Changing a slider that is set to invalid");
                break;
            case ESliderOptions.SpeechVolume:
            case ESliderOptions.CameraSpeed:
            default:
                break;
        }
    }

    private static void ToggleSettingValueChanged(EToggleOptions option, bool value)
    {
        switch (option)
        {
            case EToggleOptions.Vsync:
                SetVsync(value);
                break;
            case EToggleOptions.AutoSave:
                ShouldAutoSave = value;
                break;
            // The Tutorial toggle's value is stored as DisableTutorials, so true means tutorials
            // are off.
            case EToggleOptions.Tutorial:
                DisableTutorials = value;
                break;
            case EToggleOptions.DyslexiaFont:
                DyslexiaFont = value;
                OnDyslexiaFontChanged?.Invoke(value);
                break;
            case EToggleOptions.LightMode:
                LightMode = value;
                OnLightModeChanged?.Invoke(value);
                break;
            case EToggleOptions.Invalid:
                Log.PostWarning("Changing a toggle that is set to invalid");
                break;
            default:
                break;
        }
    }

    private static void DropdownSettingValueChanged(EDropdownOptions option, int value)
    {
        switch (option)
        {
            case EDropdownOptions.LanguagePeldedex:
                SetLanguage(value);
                break;
            // Each of these two options passes its own new index and reads its partner's saved
            // index from PlayerPrefs, so changing one re-applies both.
            case EDropdownOptions.WindowMode:
                SetResolutionAndWindowMode(PlayerPrefs.GetInt(EDropdownOptions.Resolution.ToString(), -1), value);
                break;
            case EDropdownOptions.Resolution:
                SetResolutionAndWindowMode(value, PlayerPrefs.GetInt(EDropdownOptions.WindowMode.ToString(), -1));
                break;
            case EDropdownOptions.TestSpeed:
                SetTextSpeed(value);
                break;
            case EDropdownOptions.Invalid:
                Log.PostWarning("Changing a dropdown that is set to invalid");
                break;
            default:
                break;
        }
    }
    #endregion SettingsChanges

    #region Dropdowns
    /// <summary>
    /// Only language and resolution get generated options; every other option leaves the dropdown's
    /// options as they are.
    /// </summary>
    public static void FillDropdown(EDropdownOptions option, TMP_Dropdown dropdown)
    {
        switch (option)
        {
            case EDropdownOptions.LanguagePeldedex:
                FillLanguage(dropdown);
                break;
            case EDropdownOptions.Resolution:
                FillResolution(dropdown);
                break;
            case EDropdownOptions.WindowMode:
            default:
                break;
        }
    }
    #endregion Dropdowns

    #region OnChange
    /// <summary>
    /// Labels follow the enumeration order of _uniqueResolutions, the same order ElementAt walks in
    /// SetResolutionAndWindowMode, so a dropdown index maps back to the same size.
    /// </summary>
    private static void FillResolution(TMP_Dropdown dropdown)
    {
        dropdown.ClearOptions();
        var allResolutions = new List<string>();
        int index = 0;
        foreach (var item in _uniqueResolutions)
        {
            allResolutions.Add(item.width.ToString() + " x " + item.height.ToString());
            // With no saved resolution, this saves the index whose size matches the current
            // screen; once that is saved, later items skip the check. Example: current 1920x1080
            // found at index 2 saves 2.
            if (PlayerPrefs.GetInt(EDropdownOptions.Resolution.ToString(), -1) < 0)
                if (item.width == Screen.currentResolution.width)
                    if (item.height == Screen.currentResolution.height)
                        PlayerPrefs.SetInt(EDropdownOptions.Resolution.ToString(), index);

            index++;
        }

        dropdown.AddOptions(allResolutions);
    }

    /// <summary>
    /// Lists every window mode by enum name and, when none is saved, saves the index of the current
    /// Screen.fullScreenMode.
    /// </summary>
    private static void FillWindowMode(TMP_Dropdown dropdown)
    {
        dropdown.ClearOptions();
        var allFullScreenModes = new List<string>();
        int savedIndex = PlayerPrefs.GetInt(EDropdownOptions.WindowMode.ToString(), -1);
        for (int i = 0; i < _fullScreenModes.Count; i++)
        {
            allFullScreenModes.Add(_fullScreenModes[i].ToString());
            // savedIndex is non-negative after the first match, so only one index is ever saved.
            if (savedIndex < 0 && _fullScreenModes[i] == Screen.fullScreenMode)
            {
                savedIndex = i;
                PlayerPrefs.SetInt(EDropdownOptions.WindowMode.ToString(), savedIndex);
            }
        }

        dropdown.AddOptions(allFullScreenModes);
        dropdown.RefreshShownValue();
    }

    /// <summary>
    /// Options are the localization system's language list, so a dropdown index is the same index
    /// SetLanguage looks up.
    /// </summary>
    private static void FillLanguage(TMP_Dropdown dropdown)
    {
        dropdown.ClearOptions();
        dropdown.AddOptions(LocalizationManager.GetAllLanguages());
    }

    private static void SetLanguage(int index)
    {
        // Out-of-range indices, including -1, leave the language unchanged, and listeners are
        // notified either way.
        if(index >= 0 && LocalizationManager.GetAllLanguages().Count > index)
            LocalizationManager.CurrentLanguage = LocalizationManager.GetAllLanguages()[index];
        OnLanguageChanged?.Invoke();
    }

    /// <summary>
    /// Either index may be -1, and then that part keeps the current screen value.
    /// </summary>
    private static void SetResolutionAndWindowMode(int resIndex = -1, int windowModeIndex = -1)
    {
        // A window-mode index at or past the mode count, or a resolution index at or past the
        // Screen.resolutions length, skips both the change and the event.
        if(_fullScreenModes.Count > windowModeIndex && Screen.resolutions.Length > resIndex)
        {
            // Example: resIndex -1 with windowModeIndex 1 keeps the current width and height and
            // applies the second FullScreenMode value.
            Screen.SetResolution(resIndex >= 0 && resIndex < _uniqueResolutions.Count? _uniqueResolutions.ElementAt(resIndex).width : Screen.currentResolution.width, resIndex >= 0 && resIndex < _uniqueResolutions.Count? _uniqueResolutions.ElementAt(resIndex).height : Screen.currentResolution.height, windowModeIndex >= 0 && windowModeIndex < _fullScreenModes.Count ? _fullScreenModes[windowModeIndex] : Screen.fullScreenMode);
            OnResolutionChanged?.Invoke();
        }
    }

    /// <summary>
    /// vSyncCount 1 syncs to every vertical blank; 0 turns vsync off.
    /// </summary>
    private static void SetVsync(bool enabled)
    {
        Vsync = enabled;
        QualitySettings.vSyncCount = enabled ? 1 : 0;
    }

    /// <summary>
    /// Sorts the display modes largest first, then keeps only width and height, so modes that
    /// differ only in refresh rate collapse into one set entry.
    /// </summary>
    private static HashSet<Resolution> GetUniqueResolutions()
    {
        var uniqueResolutions = new HashSet<Resolution>();
        Resolution[] resolutions = Screen.resolutions;
        System.Array.Sort(resolutions, CompareResolutions);
        foreach (var resolution in resolutions)
        {
            // The new Resolution carries only width and height, so equal sizes compare equal in
            // the set.
            uniqueResolutions.Add(new Resolution { width = resolution.width, height = resolution.height });
        }

        return uniqueResolutions;
    }

    /// <summary>
    /// The dropdown index is cast straight to ETextSpeed, so the option order must match the enum's
    /// values.
    /// </summary>
    private static void SetTextSpeed(int value)
    {
        TextSpeed = (ETextSpeed) value;
        OnTextSpeedChanged?.Invoke(TextSpeed);
    }

    #endregion OnChange

    /// <summary>
    /// Sorts in descending order: the larger width comes first, and for equal widths the larger
    /// height comes first. Example: 1920x1200, 1920x1080, 1280x720.
    /// </summary>
    private static int CompareResolutions(Resolution a, Resolution b)
    {
        if (a.width != b.width)
        {
            return b.width.CompareTo(a.width);
        }
        else
        {
            return b.height.CompareTo(a.height);
        }
    }
}
