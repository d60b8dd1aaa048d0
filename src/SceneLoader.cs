/*
 * Keeps one persistent SceneLoader that tracks which kind of scene is active by listening to the
 * Pixel Crushers save system. Each scene-loaded notification maps the scene name to an EScenetype
 * kept in static state, which other code reads through ActiveSceneType. TypeToSceneName maps types
 * back to names for loading. The start of a save-system load clears the dictionary of addressable
 * scene handles.
 */
using System.Collections.Generic;
using PixelCrushers;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using Peldedex.Logs;

/// <summary>
/// A singleton wrapper to load different addressable scenes encapsulated in a single object.
/// </summary>
public class SceneLoader : MonoBehaviour
{
    public static SceneLoader Instance => _instance;
    /// <summary>
    /// Reflects the last known scene name reported through SaveSystem.sceneLoaded, so once that
    /// event has fired it reads as the type of the scene just loaded.
    /// </summary>
    public static EScenetype ActiveSceneType => _activeSceneType;
    
    private static SceneLoader _instance = null;
    
    /// <summary>
    /// Static, so its contents outlive any one instance; the shown code only ever clears it.
    /// </summary>
    private static Dictionary<EScenetype, AsyncOperationHandle<SceneInstance>> _loadedScenes =
        new Dictionary<EScenetype, AsyncOperationHandle<SceneInstance>>();
    /// <summary>
    /// Stays Invalid until a known scene name is reported.
    /// </summary>
    private static EScenetype _activeSceneType = EScenetype.Invalid;

    private const string MIXINGSCENE_NAME = "MixingPhase";
    private const string INTERACTIVE_MIXINGSCENE_NAME = "InteractiveMixingPhase";

    public const string HOMESCENEDEMO_NAME = "HomePhaseDemo";
    public const string HOMESCENE_NAME = "HomePhase";
    public const string DIALOGUESCENE_NAME = "BarPhase";
    public const string MAINMENUSCENE_NAME = "MainMenu";
    public const string CASEENDSCENE_NAME = "CaseEndPhase";

    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            // Only the instance that takes the singleton slot subscribes to the save system
            // events.
            DontDestroyOnLoad(gameObject);

            PixelCrushers.SaveSystem.loadStarted += SaveSystemLoadStarted;
            PixelCrushers.SaveSystem.sceneLoaded += SaveSystemLoadEnded;
        }
        else
        {
            Log.PostWarning("Trying to awake a sceneloader when there is already another in the scene! destroying this game object: {0}", gameObject.name);
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        // Removing handlers that a destroyed duplicate never added has no effect.
        SaveSystem.loadStarted -= SaveSystemLoadStarted;
        SaveSystem.sceneLoaded -= SaveSystemLoadEnded;
    }

    private void SaveSystemLoadStarted()
    {
        _loadedScenes.Clear();
    }

    private void SaveSystemLoadEnded(string sceneName, int sceneIndex)
    {
        // Both mixing scenes map to DrinkMixing. Any other name leaves the previous value unchanged.
        if(sceneName == MIXINGSCENE_NAME || sceneName == INTERACTIVE_MIXINGSCENE_NAME)
        {
            _activeSceneType = EScenetype.DrinkMixing;
        }
        else if(sceneName == HOMESCENEDEMO_NAME)
        {
            _activeSceneType = EScenetype.HomeDemo;
        }
        else if(sceneName == DIALOGUESCENE_NAME)
        {
            _activeSceneType = EScenetype.Dialogue;
        }
        else if(sceneName == HOMESCENE_NAME)
        {
            _activeSceneType = EScenetype.Home;
        }
        else if(sceneName == CASEENDSCENE_NAME)
        {
            _activeSceneType = EScenetype.CaseEnd;
        }
        else if(sceneName == MAINMENUSCENE_NAME)
        {
            _activeSceneType = EScenetype.MainMenu;
        }
    }

    /// <summary>
    /// Scene types with no case here, such as DrinkMixing and Invalid, get an empty string. The
    /// mixing scene names are only used when reading loads, not in this mapping. For example, Home
    /// returns "HomePhase".
    /// </summary>
    public static string TypeToSceneName(EScenetype sceneType)
    {
        switch (sceneType)
        {
            case EScenetype.MainMenu:
                return MAINMENUSCENE_NAME;
            case EScenetype.Dialogue:
                return DIALOGUESCENE_NAME;
            case EScenetype.HomeDemo:
                return HOMESCENEDEMO_NAME;
            case EScenetype.Home:
                return HOMESCENE_NAME;
            case EScenetype.CaseEnd:
                return CASEENDSCENE_NAME;
            default:
                return string.Empty;
        }
    }
}
