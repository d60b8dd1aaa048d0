using System;
using Stubs.Engine;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: builds the boot scene as the engine would, then runs the frame loop until GameInit has
/// finished and the main menu scene is active. Besides the game's own log, it prints each boot step
/// as the engine sees it happen.
/// </summary>
public static class Program
{
    private const int MaxFrames = 60 * 120;

    public static int Main(string[] args)
    {
        GameInit gameInit = BootScene.Build();
        MainCutscenePlayer cutscenePlayer = UnityEngine.Object.FindObjectOfType<MainCutscenePlayer>();

        SettingsManager.OnLanguageChanged += () => Step($"settings applied (language {I2.Loc.LocalizationManager.CurrentLanguage}, vsync {QualitySettings.vSyncCount})");
        cutscenePlayer.OnCutsceneStopped += () => Step("intro cutscene ended");
        SceneManager.sceneLoaded += (scene, mode) => Step($"scene {scene.name} loaded ({mode})");
        SceneManager.activeSceneChanged += (previous, next) => Step($"scene {next.name} activated");
        bool achievementsLoaded = false;

        bool reached = EngineLoop.RunUntil(() =>
        {
            if (!achievementsLoaded && AchievementLoader.Instance != null && !AchievementLoader.Instance.InitializationWait.keepWaiting)
            {
                achievementsLoaded = true;
                Step($"achievements loaded ({AchievementLoader.Instance.LoadedAchievements.Count})");
            }
            return gameInit == null && SceneManager.GetActiveScene().name == BootScene.MainMenuKey;
        }, MaxFrames);

        Console.WriteLine(reached
            ? $"Boot finished after {Time.frameCount} frames ({Time.time:F2} s): GameInit removed itself, scene {SceneManager.GetActiveScene().name} is active."
            : $"Boot did not reach the main menu within {MaxFrames} frames.");
        Application.Quit();
        return reached ? 0 : 1;
    }

    private static void Step(string text)
    {
        Console.WriteLine($"[{Time.time,6:F2} s] {text}");
    }
}
