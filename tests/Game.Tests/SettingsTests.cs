using System;
using System.Linq;
using I2.Loc;
using PixelCrushers.CustomEnum;
using Stubs.Addressables;
using Stubs.Engine;
using Stubs.UI;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Jobs 41-45: settings changed through the menu's sliders, toggles and dropdowns, kept across a restart,
    /// reset; language; accessibility; music.
    /// </summary>
    public class SettingsTests : EngineTest
    {
        private AudioMixer _mixer;

        public SettingsTests() { FreshStatics(); }

        public override void Dispose()
        {
            base.Dispose();
            FreshStatics();
        }

        /// <summary>What a new process starts with: the settings' statics at their first values, nothing linked.</summary>
        private static void FreshStatics()
        {
            typeof(SettingsManager).TypeInitializer.Invoke(null, null);
            UISettingSlider.OnSettingsValueChanged = null;
            UISettingToggle.OnSettingsValueChanged = null;
            UISettingDropdown.OnSettingsValueChanged = null;
        }

        /// <summary>The boot scene's part for settings (languages, SoundManager and its mixer), then GameInit's two calls.</summary>
        private void Boot()
        {
            GameObject languages = Inactive("I2Languages");
            LanguageSourceData source = languages.AddComponent<LanguageSource>().mSource;
            source.AddLanguage("English", "en");
            source.AddLanguage("Japanese", "ja");
            source.AddTerm("Menu/Play", "Play", "プレイ");

            _mixer = new AudioMixer { name = "MainMixer" };
            var groups = new EnumToAudioMixerGroupDictionary();
            foreach (EAudioMixerGroup group in Enum.GetValues(typeof(EAudioMixerGroup)))
            {
                groups[group] = new AudioMixerGroup { name = group.ToString(), audioMixer = _mixer };
            }
            GameObject sound = Inactive("SoundManager");
            SoundManager soundManager = sound.AddComponent<SoundManager>();
            Inspector.Set(soundManager, "_audioMixer", _mixer);
            Inspector.Set(soundManager, "_audioMixerGroups", groups);
            Inspector.Set(soundManager, "_audioMixerMusic", groups[EAudioMixerGroup.Music]);
            GameObject eventSystem = Inactive("EventSystem");
            eventSystem.AddComponent<EventSystem>();
            foreach (GameObject root in new[] { languages, sound, eventSystem })
            {
                root.SetActive(true);
            }

            SettingsManager.LoadAndApplySettings();
            SettingsManager.LinkSettings();
            EngineLoop.RunFrame();
        }

        /// <summary>A restart of the game: the engine afresh on the same persistentDataPath, then the boot again.</summary>
        private void Restart()
        {
            EngineLoop.Reset();
            EngineLoop.ThrowOnException = true;
            Application.persistentDataPath = DataPath;
            FreshStatics();
            Boot();
        }

        private float Volume(string parameter)
        {
            Assert.True(_mixer.GetFloat(parameter, out float decibels));
            return decibels;
        }

        private static GameObject Inactive(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            return go;
        }

        private static UISettingSlider Slider(ESliderOptions option, float defaultValue, float min = 0f, float max = 1f)
        {
            GameObject go = Inactive(option.ToString());
            Slider slider = go.AddComponent<Slider>();
            slider.maxValue = max;
            slider.minValue = min;
            UISettingSlider setting = go.AddComponent<UISettingSlider>();
            Inspector.Set(setting, "_sliderOptions", option);
            Inspector.Set(setting, "_defaultValue", defaultValue);
            go.SetActive(true);
            return setting;
        }

        private static UISettingToggle Toggle(EToggleOptions option, bool defaultValue)
        {
            GameObject go = Inactive(option.ToString());
            go.AddComponent<Toggle>();
            UISettingToggle setting = go.AddComponent<UISettingToggle>();
            Inspector.Set(setting, "_toggleOptions", option);
            Inspector.Set(setting, "_defaultValue", defaultValue);
            go.SetActive(true);
            return setting;
        }

        /// <summary>A settings dropdown; authored options are given for the lists SettingsManager does not fill.</summary>
        private static UISettingDropdown Dropdown(EDropdownOptions option, int defaultValue, params string[] authoredOptions)
        {
            GameObject go = Inactive(option.ToString());
            go.AddComponent<TMP_Dropdown>().AddOptions(authoredOptions.ToList());
            UISettingDropdown setting = go.AddComponent<UISettingDropdown>();
            Inspector.Set(setting, "_dropdownOptions", option);
            Inspector.Set(setting, "_defaultValue", defaultValue);
            go.SetActive(true);
            return setting;
        }

        /// <summary>Opens the dropdown's list and clicks the option with that caption.</summary>
        private static void Choose(UISettingDropdown dropdown, string caption)
        {
            Assert.True(UIInput.Click(dropdown.gameObject));
            Toggle item = dropdown.GetComponentsInChildren<Toggle>().Single(t => t.name.EndsWith(": " + caption));
            Assert.True(UIInput.Click(item.gameObject));
            EngineLoop.RunSeconds(0.5f);
        }

        private static void Move(Selectable selectable, MoveDirection direction, int times)
        {
            EventSystem.current.SetSelectedGameObject(selectable.gameObject);
            for (int i = 0; i < times; i++)
            {
                Assert.True(UIInput.Move(direction));
            }
        }

        [Fact]
        public void MusicSliderSetsTheMixerAndTheNextStartAppliesItAgain()
        {
            Boot();
            UISettingSlider slider = Slider(ESliderOptions.MusicVolume, 1f);
            EngineLoop.RunFrame();

            Move(slider.Slider, MoveDirection.Left, 5);

            Assert.Equal(20f * Mathf.Log10(0.5f), Volume(SoundManager.MUSIC_VOLUME), 3);
            Restart();
            Assert.Equal(20f * Mathf.Log10(0.5f), Volume(SoundManager.MUSIC_VOLUME), 3);
            slider = Slider(ESliderOptions.MusicVolume, 1f);
            EngineLoop.RunFrame();
            Assert.Equal(0.5f, slider.Slider.value, 3);
        }

        [Fact]
        public void VsyncToggleTurnsVsyncOffAndTheNextStartKeepsItOff()
        {
            Boot();
            Assert.Equal(1, QualitySettings.vSyncCount);
            UISettingToggle toggle = Toggle(EToggleOptions.Vsync, true);
            EngineLoop.RunFrame();

            Assert.True(UIInput.Click(toggle.gameObject));

            Assert.Equal(0, QualitySettings.vSyncCount);
            Restart();
            Assert.Equal(0, QualitySettings.vSyncCount);
            toggle = Toggle(EToggleOptions.Vsync, true);
            EngineLoop.RunFrame();
            Assert.False(toggle.Toggle.isOn);
        }

        [Fact]
        public void ResolutionDropdownSetsTheScreenAndTheNextStartAppliesItAgain()
        {
            Boot();
            UISettingDropdown resolution = Dropdown(EDropdownOptions.Resolution, 0);
            Dropdown(EDropdownOptions.WindowMode, 1, Enum.GetNames(typeof(FullScreenMode)));
            EngineLoop.RunFrame();
            Assert.Equal((1920, 1080, FullScreenMode.FullScreenWindow), (Screen.width, Screen.height, Screen.fullScreenMode));

            Choose(resolution, "1280 x 720");

            Assert.Equal((1280, 720, FullScreenMode.FullScreenWindow), (Screen.width, Screen.height, Screen.fullScreenMode));
            Restart();
            Assert.Equal((1280, 720, FullScreenMode.FullScreenWindow), (Screen.width, Screen.height, Screen.fullScreenMode));
        }
    }
}
