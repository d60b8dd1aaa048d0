/*
 * Build creates each boot object inactive, sets its private serialized fields by name through
 * Inspector.Set and Inspector.Get, and then activates all the roots in one pass. In Unity, a
 * component added to an inactive object gets no Awake until that object is activated, so every
 * reference is already in place when the game's code first runs. The mixer groups dictionary is
 * shared by SoundManager and the cutscene player. BuildLoadingScreen runs before BuildSaveSystem
 * because the save system's transition events call methods on the LoadingScreenMethods it returns.
 * Build returns the GameInit it wired, which ends up holding the cutscene player and the
 * achievement loader.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using PixelCrushers;
using Stubs.Addressables;
using Stubs.Engine;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Audio;
using UnityEngine.InputSystem;
using UnityEngine.Playables;
using UnityEngine.UI;
using UnityEngine.Video;
using Log = Peldedex.Logs.Log;

/// <summary>
/// Does the engine's part for the boot scene: creates the objects it holds with the game's own
/// classes, sets their serialized fields as the scene does, and registers the assets the boot chain
/// loads. Art and clips are blank placeholders; the main menu scene's contents are not written.
/// </summary>
public static class BootScene
{
    /// <summary>
    /// Used both as the registered scene key and as the scene name Program waits to see active.
    /// </summary>
    public const string MainMenuKey = "MainMenu";
    /// <summary>
    /// Sets the length of every video clip and the sample count of every audio track, so they all
    /// last the same 2 seconds.
    /// </summary>
    public const float IntroClipSeconds = 2f;

    public static GameInit Build()
    {
        // Registered before any object exists, so the key is known by the time activation starts
        // the boot chain.
        AssetRegistry.RegisterScene(MainMenuKey);
        var achievementDatabase = ScriptableObject.CreateInstance<AchievementDatabase>();
        achievementDatabase.name = "AchievementDatabase";
        // Left empty, so the loader loads zero achievements and Program prints a count of 0.
        achievementDatabase.Achievements = new List<AssetReferenceT<AchievementItem>>();
        // Wraps the in-memory database in a reference that resolves through AssetRegistry; the
        // AchievementLoader gets it below.
        var achievementDatabaseRef = AssetRegistry.NewReference<AssetReferenceT<AchievementDatabase>>(achievementDatabase);

        GameObject languages = Inactive("I2Languages");
        // English, with the code "en", is the only language the source offers.
        languages.AddComponent<LanguageSource>().mSource.AddLanguage("English", "en");

        GameObject cameraObject = Inactive("Main Camera");
        // This tag is what Camera.main searches for.
        cameraObject.tag = "MainCamera";
        Camera camera = cameraObject.AddComponent<Camera>();

        var mixer = new AudioMixer { name = "MainMixer" };
        var mixerGroups = new EnumToAudioMixerGroupDictionary();
        // Adds one group for each enum value, so the Music and Cutscenes lookups below cannot
        // miss. Each group points back to the single mixer.
        foreach (EAudioMixerGroup group in Enum.GetValues(typeof(EAudioMixerGroup)))
        {
            mixerGroups[group] = new AudioMixerGroup { name = group.ToString(), audioMixer = mixer };
        }

        GameObject sound = Inactive("SoundManager");
        Inspector.Set(sound.AddComponent<SoundManager>(), "_audioMixer", mixer);
        // GetComponent returns the SoundManager added on the line above, since the object has only
        // one.
        Inspector.Set(sound.GetComponent<SoundManager>(), "_audioMixerGroups", mixerGroups);
        Inspector.Set(sound.GetComponent<SoundManager>(), "_audioMixerMusic", mixerGroups[EAudioMixerGroup.Music]);

        LoadingScreenMethods loadingScreenMethods = BuildLoadingScreen();

        GameObject saveSystem = BuildSaveSystem(loadingScreenMethods);

        GameObject inputDevices = Inactive("InputDeviceManager");
        inputDevices.AddComponent<InputDeviceManager>();

        GameObject log = Inactive("Log");
        log.AddComponent<Log>();

        // The cutscene audio goes to the Cutscenes group of the same dictionary that SoundManager
        // holds.
        MainCutscenePlayer cutscenePlayer = BuildCutscenePlayer(camera, mixerGroups[EAudioMixerGroup.Cutscenes]);

        GameObject achievements = Inactive("AchievementLoader");
        Inspector.Set(achievements.AddComponent<AchievementLoader>(), "_achievementDatabaseAssetRef", achievementDatabaseRef);

        GameObject init = Inactive("GameInit");
        GameInit gameInit = init.AddComponent<GameInit>();
        Inspector.Set(gameInit, "_mainPlayer", cutscenePlayer);
        Inspector.Set(gameInit, "_achievementLoader", achievements.GetComponent<AchievementLoader>());

        // Activation follows this array order, so GameInit wakes last, after everything it
        // references.
        foreach (GameObject root in new[] { languages, cameraObject, sound, loadingScreenMethods.gameObject, saveSystem, inputDevices, log, cutscenePlayer.gameObject, achievements, init })
        {
            root.SetActive(true);
        }
        // Program keeps this reference and treats it becoming null (GameInit destroyed) as part of
        // finishing boot.
        return gameInit;
    }

    /// <summary>
    /// The persistent Save System object: the storer and the project's save system, the scene transitions
    /// driving the loading screen through its methods, and the SceneLoader.
    /// </summary>
    public static GameObject BuildSaveSystem(LoadingScreenMethods loadingScreenMethods)
    {
        GameObject saveSystem = Inactive("Save System");
        saveSystem.AddComponent<SaveSystem>();
        var storer = saveSystem.AddComponent<CustomDiskSavedGameDataStorer>();
        var customSaveSystem = saveSystem.AddComponent<CustomSaveSystem>();
        // The storer and the save system reference each other; both fields must be set.
        Inspector.Set(storer, "_customSaveSystem", customSaveSystem);
        Inspector.Set(customSaveSystem, "_savedGameDataStorer", storer);
        var transitions = saveSystem.AddComponent<SceneLoadTransitionManager>();
        // Persistent listeners are bound by method name. Starting to leave a scene opens the
        // loading screen, and finishing the enter closes it.
        Inspector.Get<UnityEngine.Events.UnityEvent>(transitions, "_onLeaveStarted").AddPersistentListener(loadingScreenMethods, nameof(LoadingScreenMethods.OpenLoadingScreen));
        Inspector.Get<UnityEngine.Events.UnityEvent>(transitions, "_onEnterComplete").AddPersistentListener(loadingScreenMethods, nameof(LoadingScreenMethods.CloseLoadingScreen));
        // The float progress is forwarded unchanged, and the bool for leaving to the home scene
        // picks the night version.
        Inspector.Get<UnityEngine.Events.UnityEvent<float>>(transitions, "_onProgressUpdated").AddPersistentListener(loadingScreenMethods, nameof(LoadingScreenMethods.UpdateLoadingScreenProgress));
        Inspector.Get<UnityEngine.Events.UnityEvent<bool>>(transitions, "_onLeaveToHomeScene").AddPersistentListener(loadingScreenMethods, nameof(LoadingScreenMethods.UseNightVersionLoadingscreen));
        saveSystem.AddComponent<SceneLoader>();
        return saveSystem;
    }

    /// <summary>
    /// The persistent loading screen: its canvas group is the black layer, the art fades in over it.
    /// </summary>
    public static LoadingScreenMethods BuildLoadingScreen()
    {
        GameObject root = Inactive("LoadingScreen");
        // This single CanvasGroup is given both to LoadingScreen as _canvasGroup and to the polish
        // as _blackedOutGroup.
        CanvasGroup black = root.AddComponent<CanvasGroup>();
        GameObject parent = Child(root, "Content");
        CanvasGroup art = parent.AddComponent<CanvasGroup>();
        // The same fill Image goes to LoadingScreen and to LoadingScreenPolish, so both act on one
        // bar.
        Image fill = Child(parent, "ProgressFill").AddComponent<Image>();
        Image bar = Child(parent, "ProgressBar").AddComponent<Image>();
        GameObject text = Child(parent, "ProgressText");
        text.AddComponent<TextMeshProUGUI>();

        LoadingScreen loadingScreen = root.AddComponent<LoadingScreen>();
        Inspector.Set(loadingScreen, "_parent", parent);
        Inspector.Set(loadingScreen, "_progressFillImage", fill);
        Inspector.Set(loadingScreen, "_barBackground", bar);
        // The progress text field receives a Localize component that sits on the same object as
        // the TextMeshProUGUI.
        Inspector.Set(loadingScreen, "_progressText", text.AddComponent<Localize>());
        Inspector.Set(loadingScreen, "_canvasGroup", black);

        LoadingScreenPolish polish = root.AddComponent<LoadingScreenPolish>();
        Inspector.Set(polish, "_artGroup", art);
        Inspector.Set(polish, "_blackedOutGroup", black);
        Inspector.Set(polish, "_progressFillImage", fill);
        // Each LoadingScreen event forwards to the matching LoadingScreenPolish method: open,
        // close, progress and reset.
        Inspector.Get<UnityEngine.Events.UnityEvent>(loadingScreen, "_onOpen").AddPersistentListener(polish, nameof(LoadingScreenPolish.StartOpeningAnimation));
        Inspector.Get<UnityEngine.Events.UnityEvent>(loadingScreen, "_onClose").AddPersistentListener(polish, nameof(LoadingScreenPolish.StartClosingAnimation));
        Inspector.Get<UnityEngine.Events.UnityEvent<float>>(loadingScreen, "_onUpdateProgress").AddPersistentListener(polish, nameof(LoadingScreenPolish.UpdateProgress));
        Inspector.Get<UnityEngine.Events.UnityEvent>(loadingScreen, "_onResetProgress").AddPersistentListener(polish, nameof(LoadingScreenPolish.ResetProgress));
        // Added last, after its siblings are wired. Build activates its gameObject, which is this
        // root.
        return root.AddComponent<LoadingScreenMethods>();
    }

    /// <summary>
    /// The warning screen and two intro clips (the second is the trailer with its language track and
    /// subtitle timeline), skipped by holding the skip action.
    /// </summary>
    private static MainCutscenePlayer BuildCutscenePlayer(Camera camera, AudioMixerGroup mixerGroup)
    {
        GameObject root = Inactive("MainCutscenePlayer");
        CanvasGroup warning = Child(root, "Warning").AddComponent<CanvasGroup>();
        GameObject video = Child(root, "Video");
        CanvasGroup videoGroup = video.AddComponent<CanvasGroup>();
        UICanvasGroup videoCanvas = video.AddComponent<UICanvasGroup>();
        TextMeshProUGUI skipText = Child(video, "SkipText").AddComponent<TextMeshProUGUI>();
        Image skipProgress = Child(video, "SkipProgress").AddComponent<Image>();
        PlayableDirector timeline = Child(root, "Subtitles").AddComponent<PlayableDirector>();

        MainCutscenePlayer player = root.AddComponent<MainCutscenePlayer>();
        Inspector.Set(player, "_mainCamera", camera);
        // A 1920×1080 render texture with a 0-bit depth buffer.
        Inspector.Set(player, "_targetTexture", new RenderTexture(1920, 1080, 0));
        Inspector.Set(player, "_mixerGroup", mixerGroup);
        Inspector.Set(player, "_canvasGroup", videoCanvas);
        Inspector.Set(player, "_canSkip", true);
        // A new button action with no bindings is added here.
        Inspector.Set(player, "_skipInteractInputAction", InputActionReference.Create(new InputAction("SkipCutscene", InputActionType.Button)));
        Inspector.Set(player, "_skipText", skipText);
        Inspector.Set(player, "_skipProgressIndicator", skipProgress);
        // The clips are listed in play order, Intro first and then Trailer.
        Inspector.Set(player, "_clip", new List<VideoClip> { Clip("Intro"), Clip("Trailer") });
        // The warning fade and the video fade each take 0.5 seconds.
        Inspector.Set(player, "_warningCanvasGroup", new ObjectDuration<CanvasGroup> { Object = warning, Duration = 0.5f });
        Inspector.Set(player, "_videoCanvasGroup", new ObjectDuration<CanvasGroup> { Object = videoGroup, Duration = 0.5f });
        Inspector.Set(player, "_chineseClip", Clip("Intro_zh"));
        Inspector.Set(player, "_japaneseClip", Clip("Intro_ja"));
        Inspector.Set(player, "_timeline", timeline);
        Inspector.Set(player, "_englishAudioTrack", Track("Trailer_en"));
        Inspector.Set(player, "_chineseAudioTrack", Track("Trailer_zh"));
        Inspector.Set(player, "_japaneseAudioTrack", Track("Trailer_ja"));
        Inspector.Set(player, "_koreanAudioTrack", Track("Trailer_ko"));
        return player;
    }

    private static VideoClip Clip(string name) => new VideoClip { name = name, length = IntroClipSeconds };

    /// <summary>
    /// 44100 × 2 = 88200 sample frames of stereo audio at 44100 Hz, not streamed, so each track
    /// matches the 2-second clip.
    /// </summary>
    private static AudioClip Track(string name) => AudioClip.Create(name, (int)(44100 * IntroClipSeconds), 2, 44100, false);

    private static GameObject Inactive(string name)
    {
        var go = new GameObject(name);
        // Deactivated right after creation, so the components added later do not wake until Build
        // activates the root.
        go.SetActive(false);
        return go;
    }

    private static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        // Passing false keeps the child's local transform at its defaults instead of preserving
        // its world position. Children stay active themselves and come alive together with their
        // root.
        go.transform.SetParent(parent.transform, false);
        return go;
    }
}
