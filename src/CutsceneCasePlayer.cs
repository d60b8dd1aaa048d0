using System.Collections;
using DG.Tweening;
using Peldedex.Logs;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.Video;
using UnityEngine.Rendering;
using UnityEngine.Serialization;

/// <summary>
/// Plays the per-case cutscene when a new calendar starts, on its own overlay camera, loading the
/// case database and clip through Addressables and releasing both once the video has finished.
/// </summary>
public class CutsceneCasePlayer : CutscenePlayer
{
    [SerializeField]
    private StartCaseDayTweenSequence _startCaseDayTweenSequence = default;
    [SerializeField]
    private Camera _videoplayerCamera = default;
    [SerializeField]
    private CanvasGroup _videoCanvasGroup = default;
    [SerializeField]
    private CanvasGroup _blackBarCanvasGroup = default;
    [SerializeField]
    private CanvasGroup _titleCardCanvasGroup = default;

    [SerializeField]
    private GameObjectSelector _gameObjectSelector = default;

    [SerializeField]
    private AssetReferenceT<CutsceneCaseDatabase> _cutsceneSceneDatabase;
    private CutsceneCaseDatabase _cutsceneCaseDatabase;
    private VideoClip _loadedVideoClip;
    private bool _cutsceneRequested = false;

    private bool _shouldShowTransition = true;
    private bool _isStarting = false;

    public bool IsStarting => _isStarting;

    private void Start()
    {
        // Every new calendar plays its case cutscene with the transition shown, through the
        // one-argument overload.
        AllCalendarData.OnNewCalendar += PlayCaseCutscene;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        AllCalendarData.OnNewCalendar -= PlayCaseCutscene;
    }

    /// <summary>
    /// Overload with a single int so it matches the OnNewCalendar delegate; the optional parameter
    /// on the other overload would not.
    /// </summary>
    public void PlayCaseCutscene(int caseIndex)
    {
        PlayCaseCutscene(caseIndex, true);
    }

    public void PlayCaseCutscene(int caseIndex, bool shouldShowTransition = true)
    {
        _isStarting = true;
        // Locks object selection while the cutscene loads and plays; WaitForHideFinished unlocks
        // it.
        _gameObjectSelector.Lock(true);
        _shouldShowTransition = shouldShowTransition;

        _videoCanvasGroup.alpha = 1;
        _blackBarCanvasGroup.alpha = 1;
        _titleCardCanvasGroup.alpha = 0;

        // Case 0 never shows the animated calendar transition, whatever the caller passed.
        if (caseIndex == 0)
        {
            _shouldShowTransition = false;
        }

        StartCoroutine(LoadCutscene(caseIndex));
    }

    private IEnumerator LoadCutscene(int caseIndex)
    {
        //We start the transition before loading so the hiding doesn't stutter on the stuff we need to load
        //It also hides the loading from the player
        _cutsceneRequested = false;

        if (_shouldShowTransition)
        {
            _startCaseDayTweenSequence.KeepTransition();
        }
        else if (_startCaseDayTweenSequence != null)
        {
            _startCaseDayTweenSequence.CleanUpThis();
        }

        var asyncCutsceneCaseDatabase = Addressables.LoadAssetAsync<CutsceneCaseDatabase>(_cutsceneSceneDatabase.RuntimeKey);
        yield return asyncCutsceneCaseDatabase;
        _cutsceneCaseDatabase = asyncCutsceneCaseDatabase.Result;

        // An index past the database list logs a warning, releases the database and unlocks the
        // selector.
        if (caseIndex >= _cutsceneCaseDatabase.CutscenesPerCase.Count)
        {
            this.PostWarning("There was no cutscene defined for this case index {0}", caseIndex);
            Addressables.Release(_cutsceneCaseDatabase);
            _cutsceneCaseDatabase = null;
            _isStarting = false;
            _gameObjectSelector.Lock(false);
            yield break;
        }

        if (_shouldShowTransition)
        {
            // With the transition, StartCutscene runs as the calendar's end callback, so the clip
            // may still be loading when the calendar asks for it.
            _startCaseDayTweenSequence.ShowAnimatedCalendar(_cutsceneCaseDatabase.CutscenesPerCase[caseIndex], StartCutscene);
        }

        var asyncCutscene = Addressables.LoadAssetAsync<VideoClip>(_cutsceneCaseDatabase.CutscenesPerCase[caseIndex].VideoClipAssetRef.RuntimeKey);
        yield return asyncCutscene;
        _loadedVideoClip = asyncCutscene.Result;

        if (!_shouldShowTransition || _cutsceneRequested)
        {
            //We wait to call this incase the end callback is registered AFTER this call
            StartCutscene();
        }
    }

    private void StartCutscene()
    {
        // The calendar may finish before the clip has loaded; LoadCutscene starts it once ready.
        if (_loadedVideoClip == null)
        {
            _cutsceneRequested = true;
            return;
        }
        _cutsceneRequested = false;
        _videoplayerCamera.gameObject.SetActive(true);
        StartVideo(_loadedVideoClip);
    }

    /// <summary>
    /// Overrides the base hide: the canvas is not faded and the player is not stopped before
    /// cleanup; the audio fade is started but cleanup does not wait for it.
    /// </summary>
    protected override IEnumerator WaitForHideFinished()
    {
        DOTween.To(() => _audioSource.volume, volume => _audioSource.volume = volume, 0f, _audioFadeOutDuration);

        _isStarting = false;

        OnAfterFinished();

        // The database and clip are released once the video is done; both fields are cleared so a
        // later release cannot hit a stale handle.
        if (_cutsceneCaseDatabase != null)
            Addressables.Release(_cutsceneCaseDatabase);
        if (_loadedVideoClip != null)
            Addressables.Release(_loadedVideoClip);
        _cutsceneCaseDatabase = null;
        _loadedVideoClip = null;

        _gameObjectSelector.Lock(false);

        yield break;
    }

    public void DisableOverlayCamera()
    {
        if (_videoplayerCamera != null)
            _videoplayerCamera.gameObject.SetActive(false);
    }

    /// <summary>
    /// Places the VideoPlayer on the overlay camera so it draws on that camera's far plane, while
    /// the audio source stays on the main camera.
    /// </summary>
    protected override void CreateVideoPlayer(VideoClip clip)
    {
        _videoPlayer = _videoplayerCamera.gameObject.AddComponent<VideoPlayer>();
        _audioSource = _mainCamera.gameObject.AddComponent<AudioSource>();
        _audioSource.outputAudioMixerGroup = _mixerGroup;
        SetupVideoPlayer(_videoPlayer, clip);
    }
}
