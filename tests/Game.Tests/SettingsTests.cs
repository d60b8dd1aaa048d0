/*
 * Drives the settings menu end to end in the stubbed engine. Each test boots the settings part of
 * the boot scene and builds sliders, toggles or dropdowns on inactive objects, so their inspector
 * fields are filled before they wake. It then works them through UIInput clicks and moves, and
 * checks the mixer, the screen, QualitySettings, PlayerPrefs and the static SettingsManager flags.
 * Restart rebuilds the engine on the same persistentDataPath with the statics cleared, so whatever
 * a test checks after it must have come back from storage. The statics are reset on construction
 * and on Dispose, because xUnit makes a fresh instance for each test while static fields live on.
 */
using System;
using System.Collections.Generic;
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
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>
    /// Jobs 41-45: settings changed through the menu's sliders, toggles and dropdowns, kept across a restart,
    /// reset; language; accessibility; music.
    /// </summary>
    public class SettingsTests : EngineTest
    {
        /// <summary>
        /// Filled by each Boot. After a Restart it holds the new mixer, so Volume always reads the
        /// one the latest boot made.
        /// </summary>
        private AudioMixer _mixer;

        /// <summary>
        /// Statics survive from one test to the next, so each test first puts them back to the
        /// values a new process would have.
        /// </summary>
        public SettingsTests() { FreshStatics(); }

        public override void Dispose()
        {
            base.Dispose();
            // Cleared again after the engine is disposed, so nothing this test set is left in the
            // statics on the way out either.
            FreshStatics();
        }

        /// <summary>What a new process starts with: the settings' statics at their first values, nothing linked.</summary>
        private static void FreshStatics()
        {
            // Chained assignment: both flags become true.
            SettingsManager.Vsync = SettingsManager.ShouldAutoSave = true;
            SettingsManager.DisableTutorials = SettingsManager.DyslexiaFont = SettingsManager.LightMode = false;
            SettingsManager.FontSize = 100f;
            SettingsManager.TextSpeed = ETextSpeed.Normal;
            // These static events still hold the handlers of widgets from an earlier test until
            // they are set to null here.
            UISettingSlider.OnSettingsValueChanged = null;
            UISettingToggle.OnSettingsValueChanged = null;
            UISettingDropdown.OnSettingsValueChanged = null;
        }

        /// <summary>The boot scene's part for settings (languages, SoundManager and its mixer), then GameInit's two calls.</summary>
        private void Boot()
        {
            // Built inactive, like every root in Boot, so components get their fields before they
            // wake; the roots are activated together further down.
            GameObject languages = Inactive("I2Languages");
            LanguageSourceData source = languages.AddComponent<LanguageSource>().mSource;
            source.AddLanguage("English", "en");
            source.AddLanguage("Japanese", "ja");
            // The one localized term, with an English and a Japanese text; the language test
            // checks the label switches between them.
            source.AddTerm("Menu/Play", "Play", "プレイ");

            _mixer = new AudioMixer { name = "MainMixer" };
            var groups = new EnumToAudioMixerGroupDictionary();
            // A group is made for every EAudioMixerGroup value, so a lookup by any group, such as
            // FX for a sound effect, finds an entry.
            foreach (EAudioMixerGroup group in Enum.GetValues(typeof(EAudioMixerGroup)))
            {
                groups[group] = new AudioMixerGroup { name = group.ToString(), audioMixer = _mixer };
            }
            GameObject sound = Inactive("SoundManager");
            SoundManager soundManager = sound.AddComponent<SoundManager>();
            Inspector.Set(soundManager, "_audioMixer", _mixer);
            Inspector.Set(soundManager, "_audioMixerGroups", groups);
            // The music group is also handed over on its own, and it is the same object as the
            // dictionary's Music entry.
            Inspector.Set(soundManager, "_audioMixerMusic", groups[EAudioMixerGroup.Music]);
            GameObject eventSystem = Inactive("EventSystem");
            eventSystem.AddComponent<EventSystem>();
            foreach (GameObject root in new[] { languages, sound, eventSystem })
            {
                root.SetActive(true);
            }

            // Stored settings are loaded and applied before they are linked, the same order as
            // GameInit's two calls.
            SettingsManager.LoadAndApplySettings();
            SettingsManager.LinkSettings();
            // One frame lets the newly active components run their start-up code before the test
            // goes on.
            EngineLoop.RunFrame();
        }

        /// <summary>A restart of the game: the engine afresh on the same persistentDataPath, then the boot again.</summary>
        private void Restart()
        {
            EngineLoop.Reset();
            EngineLoop.ThrowOnException = true;
            // The restarted engine gets the same DataPath, so the second boot finds what the first
            // run stored there.
            Application.persistentDataPath = DataPath;
            // With the statics back at their first values, anything still set after the reboot
            // must have been loaded, not kept in memory.
            FreshStatics();
            Boot();
        }

        private float Volume(string parameter)
        {
            // Fails the test if the mixer does not report the parameter; otherwise returns its
            // value in decibels.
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
            // Set while the object is inactive, so the setting reads its option and default when
            // go is activated on the next line but one.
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
            // With no captions the dropdown starts empty, for the lists SettingsManager fills
            // itself. Window mode is given the FullScreenMode names, so its default index 1 is
            // FullScreenWindow.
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
            // TMP_Dropdown names each list item "Item N: caption", so the match is on the suffix.
            // Single fails if no item, or more than one, has that caption.
            Toggle item = dropdown.GetComponentsInChildren<Toggle>().Single(t => t.name.EndsWith(": " + caption));
            Assert.True(UIInput.Click(item.gameObject));
            // Half a second lets the list finish closing and the new value take effect before the
            // caller checks it.
            EngineLoop.RunSeconds(0.5f);
        }

        private static void Move(Selectable selectable, MoveDirection direction, int times)
        {
            // Move navigates from the selected object, so the control is selected first. On a 0..1
            // slider each Left or Right move shifts the value by a tenth of the range, here 0.1.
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

            // Five moves of 0.1 take the slider from its default 1 down to 0.5.
            Move(slider.Slider, MoveDirection.Left, 5);

            // The mixer takes decibels: 20 * log10(0.5) is about -6.02 dB.
            Assert.Equal(20f * Mathf.Log10(0.5f), Volume(SoundManager.MUSIC_VOLUME), 3);
            Restart();
            // Right after the reboot no slider exists yet, so this level comes from the settings
            // the boot loaded and applied.
            Assert.Equal(20f * Mathf.Log10(0.5f), Volume(SoundManager.MUSIC_VOLUME), 3);
            slider = Slider(ESliderOptions.MusicVolume, 1f);
            EngineLoop.RunFrame();
            // The new slider shows the stored 0.5, not the default 1 it was given.
            Assert.Equal(0.5f, slider.Slider.value, 3);
        }

        [Fact]
        public void VsyncToggleTurnsVsyncOffAndTheNextStartKeepsItOff()
        {
            Boot();
            // Vsync starts true, which shows here as one vSyncCount.
            Assert.Equal(1, QualitySettings.vSyncCount);
            UISettingToggle toggle = Toggle(EToggleOptions.Vsync, true);
            EngineLoop.RunFrame();

            // One click turns the toggle, and with it vsync, off.
            Assert.True(UIInput.Click(toggle.gameObject));

            Assert.Equal(0, QualitySettings.vSyncCount);
            Restart();
            Assert.Equal(0, QualitySettings.vSyncCount);
            toggle = Toggle(EToggleOptions.Vsync, true);
            EngineLoop.RunFrame();
            // Over the default of true, the rebuilt toggle shows the stored off.
            Assert.False(toggle.Toggle.isOn);
        }

        [Fact]
        public void ResolutionDropdownSetsTheScreenAndTheNextStartAppliesItAgain()
        {
            Boot();
            // Its list is filled by SettingsManager, so no captions are passed.
            UISettingDropdown resolution = Dropdown(EDropdownOptions.Resolution, 0);
            Dropdown(EDropdownOptions.WindowMode, 1, Enum.GetNames(typeof(FullScreenMode)));
            EngineLoop.RunFrame();
            // The screen starts at 1920 x 1080, and the window-mode dropdown's default index 1
            // keeps FullScreenWindow.
            Assert.Equal((1920, 1080, FullScreenMode.FullScreenWindow), (Screen.width, Screen.height, Screen.fullScreenMode));

            // Resolution captions read "width x height".
            Choose(resolution, "1280 x 720");

            Assert.Equal((1280, 720, FullScreenMode.FullScreenWindow), (Screen.width, Screen.height, Screen.fullScreenMode));
            Restart();
            // After the reboot no dropdown exists, so the stored resolution is applied by the boot
            // itself.
            Assert.Equal((1280, 720, FullScreenMode.FullScreenWindow), (Screen.width, Screen.height, Screen.fullScreenMode));
        }

        [Fact]
        public void ChoosingAWindowModeWithNoSavedResolutionKeepsTheCurrentResolution()
        {
            Boot();
            UISettingDropdown mode = Dropdown(EDropdownOptions.WindowMode, 1, Enum.GetNames(typeof(FullScreenMode)));
            EngineLoop.RunFrame();

            Choose(mode, "Windowed");

            // Only the mode changes; with no resolution stored, the current 1920 x 1080 is kept.
            Assert.Equal((1920, 1080, FullScreenMode.Windowed), (Screen.width, Screen.height, Screen.fullScreenMode));
        }
    
        [Fact]
        public void ResetPutsEachSettingBackToItsDefaultAndAppliesIt()
        {
            Boot();
            // Default 0.5. Three Left moves take it to 0.2, which is 20 * log10(0.2), about -14
            // dB, hence the check below -10.
            UISettingSlider master = Slider(ESliderOptions.MasterVolume, 0.5f);
            UISettingToggle autoSave = Toggle(EToggleOptions.AutoSave, true);
            // The enum member and its PlayerPrefs key are spelled TestSpeed. "Instant" is index 2
            // of the three captions.
            UISettingDropdown textSpeed = Dropdown(EDropdownOptions.TestSpeed, 0, "Normal", "Slow", "Instant");
            GameObject resetButton = Inactive("ResetSettingsButton");
            ResetSettingsButton reset = resetButton.AddComponent<ResetSettingsButton>();
            // The reset list is filled while the button is inactive, before it wakes.
            Inspector.Get<List<Object>>(reset, "_resetableOptions").AddRange(new Object[] { master, autoSave, textSpeed });
            resetButton.SetActive(true);
            EngineLoop.RunFrame();
            Move(master.Slider, MoveDirection.Left, 3);
            // Auto-save starts true, so one click turns it off.
            UIInput.Click(autoSave.gameObject);
            Choose(textSpeed, "Instant");
            Assert.Equal((false, ETextSpeed.Instant), (SettingsManager.ShouldAutoSave, SettingsManager.TextSpeed));
            Assert.True(Volume(SoundManager.MASTER_VOLUME) < -10f);

            Assert.True(UIInput.Click(resetButton));

            // Reset brings the master level back to 0.5, about -6.02 dB.
            Assert.Equal(20f * Mathf.Log10(0.5f), Volume(SoundManager.MASTER_VOLUME), 3);
            Assert.Equal((true, ETextSpeed.Normal), (SettingsManager.ShouldAutoSave, SettingsManager.TextSpeed));
            // Reset also writes the defaults to PlayerPrefs under the enum names: 0.5, 1 for true,
            // and index 0 for Normal.
            Assert.Equal((0.5f, 1, 0), (PlayerPrefs.GetFloat("MasterVolume"), PlayerPrefs.GetInt("AutoSave"), PlayerPrefs.GetInt("TestSpeed")));
        }

        [Fact]
        public void ChoosingJapaneseRelocalizesTheTextsAndSwapsTheLogo()
        {
            Boot();
            GameObject play = Inactive("PlayText");
            TMP_Text text = play.AddComponent<TextMeshProUGUI>();
            play.AddComponent<Localize>().mTerm = "Menu/Play";
            Sprite englishLogo = new Sprite { name = "Logo" };
            Sprite japaneseLogo = new Sprite { name = "Logo_ja" };
            GameObject logoObject = Inactive("Logo");
            Image logo = logoObject.AddComponent<Image>();
            logo.sprite = englishLogo;
            // The Japanese logo comes through an asset reference, so switching language has to
            // load it before it can be shown.
            Inspector.Set(logoObject.AddComponent<LogoSwap>(), "_japaneseLogo", AssetRegistry.NewReference<AssetReferenceT<Sprite>>(japaneseLogo));
            play.SetActive(true);
            logoObject.SetActive(true);
            // Its list is filled from the languages the boot added, English then Japanese.
            UISettingDropdown language = Dropdown(EDropdownOptions.LanguagePeldedex, 0);
            EngineLoop.RunFrame();
            // After one frame the label shows the English text of the term.
            Assert.Equal("Play", text.text);

            Choose(language, "Japanese");

            Assert.Equal("プレイ", text.text);
            Assert.Same(japaneseLogo, logo.sprite);
            // Index 1 is Japanese, the second language added in Boot.
            Assert.Equal(1, PlayerPrefs.GetInt(EDropdownOptions.LanguagePeldedex.ToString()));
        }

        [Fact]
        public void AccessibilityOptionsSwapTheFontScaleItAndLightenThePanel()
        {
            Boot();
            var regular = ScriptableObject.CreateInstance<TMP_FontAsset>();
            var dyslexic = ScriptableObject.CreateInstance<TMP_FontAsset>();
            var fonts = ScriptableObject.CreateInstance<AccessabilityFonts>();
            // Only the English dyslexia font is given, and the language is still English.
            Inspector.Set(fonts, "_dyslexiaFontEN", dyslexic);
            GameObject panel = Inactive("Panel");
            Image background = panel.AddComponent<Image>();
            background.color = Color.black;
            GameObject body = new GameObject("Body");
            body.transform.SetParent(panel.transform, false);
            TMP_Text text = body.AddComponent<TextMeshProUGUI>();
            text.font = regular;
            text.fontSize = 24f;
            text.color = Color.white;
            Inspector.Set(body.AddComponent<TextChanger>(), "_accessabilityFonts", fonts);
            LightModeAccessability lightMode = panel.AddComponent<LightModeAccessability>();
            Inspector.Set(lightMode, "_background", background);
            Inspector.Set(lightMode, "_text", text);
            panel.SetActive(true);
            UISettingToggle dyslexia = Toggle(EToggleOptions.DyslexiaFont, false);
            UISettingToggle light = Toggle(EToggleOptions.LightMode, false);
            // Range 50..150, so each move is 10. Two Right moves give 120, and the 24-point text
            // becomes 24 * 1.2 = 28.8.
            UISettingSlider fontSize = Slider(ESliderOptions.FontSize, 100f, 50f, 150f);
            EngineLoop.RunFrame();

            UIInput.Click(dyslexia.gameObject);
            UIInput.Click(light.gameObject);
            Move(fontSize.Slider, MoveDirection.Right, 2);

            Assert.Same(dyslexic, text.font);
            Assert.Equal(28.8f, text.fontSize, 3);
            // Light mode swaps the colours: white background, black text.
            Assert.Equal((Color.white, Color.black), (background.color, text.color));
            // A second click on each toggle turns it off again, and the font and colours go back.
            UIInput.Click(dyslexia.gameObject);
            UIInput.Click(light.gameObject);
            Assert.Same(regular, text.font);
            Assert.Equal((Color.black, Color.white), (background.color, text.color));
        }

        private static AssetReferenceT<AudioClip> Track(string name, float seconds = 120f)
        {
            // Stereo at 44100 Hz, so the sample count is 44100 per second; the default 120 s gives
            // 5,292,000 samples.
            return AssetRegistry.NewReference<AssetReferenceT<AudioClip>>(AudioClip.Create(name, (int)(44100 * seconds), 2, 44100, false));
        }

        [Fact]
        public void SwitchingTheTrackFadesOverToItAndStoppingEndsIt()
        {
            Boot();
            var tracks = new TrackEnumToMusicTrack { [ETrack.Menu] = Track("Menu"), [ETrack.Cafe] = Track("Cafe") };
            GameObject go = Inactive("MusicPlayer");
            MusicPlayer player = go.AddComponent<MusicPlayer>();
            Inspector.Set(player, "_musicClips", tracks);
            go.SetActive(true);
            AudioSource music = Inspector.Get<AudioSource>(SoundManager.Instance, "_audioSourceMusic");
            // Two and a half seconds are enough for the Menu track to load and start.
            EngineLoop.RunSeconds(2.5f);
            Assert.Equal(("Menu", true), (music.clip.name, music.isPlaying));

            player.SetMusic(ETrack.Cafe);
            // Half a second after the switch the old track is still on, so the change waits for a
            // fade.
            EngineLoop.RunSeconds(0.5f);
            Assert.Equal("Menu", music.clip.name);
            EngineLoop.RunSeconds(2f);

            Assert.Equal(("Cafe", true), (music.clip.name, music.isPlaying));
            // Once the new track is on, the music level is back at 0 dB.
            Assert.Equal(0f, Volume(SoundManager.MUSIC_VOLUME), 3);
            player.StopMusic();
            // After stopping, 1.5 s is enough for playback to end and the clip to be cleared.
            EngineLoop.RunSeconds(1.5f);
            Assert.False(music.isPlaying);
            Assert.Null(music.clip);
        }

        [Fact]
        public void AskingForTheSameTrackAgainWhileItLoadsStillPlaysIt()
        {
            Boot();
            GameObject go = Inactive("MusicPlayer");
            MusicPlayer player = go.AddComponent<MusicPlayer>();
            Inspector.Set(player, "_musicClips", new TrackEnumToMusicTrack { [ETrack.Menu] = Track("Menu") });
            go.SetActive(true);
            EngineLoop.RunFrame();
            // Menu is asked for again while it may still be loading from activation. The check
            // below shows the second request does not leave the source silent.
            player.SetMusic(ETrack.Menu);
            AudioSource music = Inspector.Get<AudioSource>(SoundManager.Instance, "_audioSourceMusic");
            EngineLoop.RunSeconds(2.5f);
            // clip?.name keeps the check from throwing if no clip was set.
            Assert.Equal(("Menu", true), (music.clip?.name, music.isPlaying));
        }

        [Fact]
        public void SoundEffectPlaysOnItsGroupThenFreesItsPooledSourceAndReleasesTheClip()
        {
            Boot();
            // 22050 samples at 44100 Hz is half a second of sound.
            AudioClip glass = AudioClip.Create("Glass", 22050, 2, 44100, false);
            var collection = ScriptableObject.CreateInstance<AudioClipCollection>();
            Inspector.Set(collection, "_playType", EPlayType.Simple);
            Inspector.Set(collection, "_audioClips", new List<AssetReferenceT<AudioClip>> { AssetRegistry.NewReference<AssetReferenceT<AudioClip>>(glass) });
            Inspector.Set(collection, "_group", EAudioMixerGroup.FX);
            Inspector.Set(collection, "_shouldCleanUpAfterPlay", true);
            GameObject go = Inactive("MusicPlayer");
            MusicPlayer player = go.AddComponent<MusicPlayer>();
            // The effect list is filled before activation; it holds one collection, index 0.
            Inspector.Get<List<AudioClipCollection>>(player, "_soundEffects").Add(collection);
            go.SetActive(true);

            player.PlaySoundEffect(0);
            // Three frames let the clip load and the pooled source start.
            EngineLoop.RunFrames(3);

            AudioSource source = SoundManager.Instance.GetComponent<AudioSource>();
            Assert.Equal((true, "FX", "Glass"), (source.isPlaying, source.outputAudioMixerGroup.name, source.clip.name));
            EngineLoop.RunSeconds(1f);
            // One second outlasts the half-second clip. The source is then disabled with no clip,
            // and since the collection asks for clean-up, the registry holds no reference to the
            // clip.
            Assert.Equal((false, null, 0), (source.enabled, source.clip, AssetRegistry.ReferenceCount(glass)));
            player.PlaySoundEffect(0);
            // Index 1 is past the end of the one-entry list. It only logs, and no second source is
            // made, so one AudioSource remains.
            player.PlaySoundEffect(1);
            EngineLoop.RunFrames(3);
            Assert.Equal((true, 1), (source.isPlaying, SoundManager.Instance.GetComponents<AudioSource>().Length));
            Assert.Contains(EngineLoop.LogLines, line => line.Contains("sound effect with index 1"));
        }

        [Fact]
        public void TutorialToggleOnSkipsTheTutorialsAlsoAfterARestart()
        {
            Boot();
            UISettingToggle tutorial = Toggle(EToggleOptions.Tutorial, false);
            EngineLoop.RunFrame();
            // One click turns the tutorial option on, which then survives the Restart.
            Assert.True(UIInput.Click(tutorial.gameObject));
            Restart();
            GameObject go = Inactive("Tutorial");
            TutorialSequence sequence = go.AddComponent<TutorialSequence>();
            // One bare section is enough, since the sequence is expected to complete without
            // showing it.
            Inspector.Set(sequence, "_sections", new List<TutorialSection> { go.AddComponent<TutorialSection>() });
            go.SetActive(true);

            sequence.Open();

            // Open completes the sequence at once, because the stored setting disables tutorials.
            Assert.True(sequence.Completed);
        }

        [Fact]
        public void PlatformModifiersApplyOnceAndOnlyOnTheirPlatform()
        {
            // No Boot: the platform modifiers do not need the settings objects.
            GameObject panel = Inactive("Panel");
            TMP_Text text = panel.AddComponent<TextMeshProUGUI>();
            text.fontSize = 24f;
            UIModifierScale scale = panel.AddComponent<UIModifierScale>();
            // A flags value: the scale applies on PC or Steam Deck, the font size only on Steam
            // Deck.
            Inspector.Set(scale, "_executeOnPlatform", EPlatform.PC | EPlatform.SteamDeck);
            Inspector.Set(scale, "_scaleFactor", 2f);
            UIModifierTMPFontSize deckFontSize = panel.AddComponent<UIModifierTMPFontSize>();
            Inspector.Set(deckFontSize, "_executeOnPlatform", EPlatform.SteamDeck);
            Inspector.Set(deckFontSize, "_directFontSize", 30f);

            panel.SetActive(true);
            EngineLoop.RunFrame();
            // Deactivating and reactivating runs the enable path again, to show a modifier does
            // not apply twice.
            panel.SetActive(false);
            panel.SetActive(true);
            EngineLoop.RunFrame();

            // Applied once the scale is 2 in each axis; applied twice it would be 4.
            Assert.Equal(new Vector3(2f, 2f, 2f), panel.transform.localScale);
            // The font size is unchanged, so the Steam Deck-only modifier did not run on this
            // platform.
            Assert.Equal(24f, text.fontSize);
        }
}
}
