/*
 * Drives the boot scene and the log setup through the stubbed engine loop, then checks what they
 * leave behind: settings applied to the mixer and player prefs, the main menu active, the intro's
 * hold-to-skip timing, and the format of log lines. Each test builds its objects, steps the loop
 * until a condition holds or a time passes, and reads private fields through Inspector.
 */
using System.IO;
using Peldedex.Logs;
using Stubs.Engine;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class BootTests : EngineTest
    {
        [Fact]
        public void GameInitAppliesSettingsThenActivatesTheMainMenuAndRemovesItself()
        {
            // 0.1 is stored as the master slider before the build so that the init applies it. The
            // -20 asserted below is 20·log10(0.1) in decibels.
            PlayerPrefs.SetFloat(ESliderOptions.MasterVolume.ToString(), 0.1f);
            GameInit gameInit = BootScene.Build();

            Assert.True(EngineLoop.RunUntil(() => gameInit == null, 60 * 60));

            Assert.Equal(BootScene.MainMenuKey, SceneManager.GetActiveScene().name);
            Assert.False(LoadingScreen.IsOpen);
            Assert.True(SoundManager.Instance != null);
            Inspector.Get<AudioMixer>(SoundManager.Instance, "_audioMixer").GetFloat(SoundManager.MASTER_VOLUME, out float master);
            Assert.Equal(-20f, master, 3);
            // No language was stored beforehand, so reading 0 instead of the -1 fallback shows
            // that the init wrote one.
            Assert.Equal(0, PlayerPrefs.GetInt(EDropdownOptions.LanguagePeldedex.ToString(), -1));
        }

        [Fact]
        public void HoldingSkipEndsTheIntroEarlyButAShortPressDoesNot()
        {
            GameInit gameInit = BootScene.Build();
            var player = Object.FindObjectOfType<MainCutscenePlayer>();
            bool stopped = false;
            player.OnCutsceneStopped += () => stopped = true;
            InputAction skip = Inspector.Get<InputActionReference>(player, "_skipInteractInputAction").action;
            // Each clip is set to 60 s so that none ends by itself during the holds below.
            Inspector.Get<System.Collections.Generic.List<UnityEngine.Video.VideoClip>>(player, "_clip").ForEach(clip => clip.length = 60);

            Assert.True(EngineLoop.RunUntil(() => skip.enabled, 60 * 20));
            InputSimulator.Press(skip);
            EngineLoop.RunSeconds(1f);
            InputSimulator.Release(skip);
            EngineLoop.RunSeconds(0.5f);
            Assert.False(stopped);

            Assert.Equal(0, Inspector.Get<int>(player, "_currentIndex"));

            // Each clip is skipped by its own hold: the first hold moves on to the trailer.
            InputSimulator.Press(skip);
            EngineLoop.RunSeconds(5.2f);
            Assert.Equal(1, Inspector.Get<int>(player, "_currentIndex"));
            InputSimulator.Release(skip);
            Assert.True(EngineLoop.RunUntil(() => skip.enabled, 60));

            float pressedAt = Time.time;
            InputSimulator.Press(skip);
            Assert.True(EngineLoop.RunUntil(() => stopped, 60 * 10));
            // The last hold must end the intro between 5 and 8 s after the press, in line with the
            // 5.2 s hold that advanced the first clip.
            Assert.InRange(Time.time - pressedAt, 5f, 8f);
        }
    }

    public class LogTests : EngineTest
    {
        [Fact]
        public void WarningFromAGameClassIsPostedWithItsObjectAndArguments()
        {
            var slots = new GameObject("PopUps").AddComponent<PopUpSlots>();
            var placed = new GameObject("Reward", typeof(RectTransform)).GetComponent<RectTransform>();

            Assert.Null(slots.PlaceOnSlot(placed, 3));

            // The line joins the object's name, the class name and the message with its arguments
            // filled in, separated by " > ".
            Assert.Contains("Warning: PopUps > PopUpSlots > Could not place Reward on slot 3, index was out of range!", EngineLoop.LogLines);
        }

        [Fact]
        public void LogComponentWritesTheRunsMessagesToLogsTxtOnQuit()
        {
            new GameObject("Log").AddComponent<Log>();
            EngineLoop.RunFrames(2);
            Log.PostError("Save slot {0} is broken", 4);

            Application.Quit();

            string[] lines = File.ReadAllLines(Path.Combine(Application.dataPath, Log.LOG_PATH));
            // The stamp is the time of the post. 0.0333 is 2/60, which matches the two frames run
            // first at 1/60 s each.
            Assert.StartsWith("0.0333 :: Save slot 4 is broken", lines[0]);
        }
    }
}
