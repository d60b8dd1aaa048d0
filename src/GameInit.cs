/*
 * Boot sequence that applies saved settings, starts achievement loading and waits for the intro
 * cutscene to report it stopped. It then loads the main menu through Addressables behind the
 * loading screen, invokes OnGameInitialized, activates the scene and closes the screen. The
 * loading bar tracks the load first and then the activation.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

public class GameInit : MonoBehaviour
{
    public delegate void GameInitializedEvent();
    public event GameInitializedEvent OnGameInitialized;

    [SerializeField] private MainCutscenePlayer _mainPlayer = null;
    [SerializeField] private AchievementLoader _achievementLoader = null;

    [SerializeField] private string _mainMenuKey = "MainMenu";
    [SerializeField] private int _maxFramerate = 60;

    private bool _donePlaying = false;
    private const float PERCENT_TO_PROGRESS = .01f;

    private IEnumerator Start()
    {
        // Keeps this object alive through the single-mode scene load, so the coroutine can finish
        // and close the loading screen afterwards.
        DontDestroyOnLoad(this);
        _mainPlayer.OnCutsceneStopped += CutsceneStopped;
        SettingsManager.LoadAndApplySettings();
        SettingsManager.LinkSettings();

        // Load achievements during the first screen
        // To be able to see it at main menu
        StartCoroutine(_achievementLoader.LoadAchievements());

        yield return null;
        yield return new WaitUntil(() => _donePlaying);

        // resetProgress is false, so the bar continues from whatever it already shows.
        LoadingScreen.Open(this, resetProgress: false);
        yield return new WaitUntil(() => LoadingScreen.IsVisible);

        // Passing false for activateOnLoad keeps the loaded scene inactive until ActivateAsync
        // below, so OnGameInitialized runs before the menu becomes active.
        AsyncOperationHandle<SceneInstance> asyncSceneInstance
            = Addressables.LoadSceneAsync(_mainMenuKey, LoadSceneMode.Single, false);

        while (!asyncSceneInstance.IsDone)
        {
            LoadingScreen.SetLoadingBarProgress(asyncSceneInstance.PercentComplete * PERCENT_TO_PROGRESS);
            yield return null;
        }

        OnGameInitialized?.Invoke();

        var activateOp = asyncSceneInstance.Result.ActivateAsync();
        while (!activateOp.isDone)
        {
            LoadingScreen.SetLoadingBarProgress(activateOp.progress);
            yield return null;
        }

        LoadingScreen.Close(this);

        // Destroys only this component, not its GameObject.
        Destroy(this);
    }

    private void CutsceneStopped()
    {
        _donePlaying = true;
    }
}
