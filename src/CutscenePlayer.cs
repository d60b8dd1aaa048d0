/*
 * Base for video cutscenes: StartVideo sets up the skip hint, shows the canvas and calls
 * CreateVideoPlayer, which adds a VideoPlayer and AudioSource to a camera and prepares the clip.
 * WaitForPrepare plays once preparation and any loading screen are done, then raises
 * OnCutsceneStarted and, if allowed, hooks the skip input. The clip end, or holding skip for
 * _timeToSkip seconds, reaches FinishedVideo and WaitForHideFinished. OnAfterFinished then raises
 * the stop notifications and destroys the added components. Subclasses override the virtual steps
 * to change where and how clips play.
 */
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.Audio;

public abstract class CutscenePlayer : MonoBehaviour
{
    public delegate void CutsceneEvents();

    /// <summary>
    /// Plain delegate fields: OnCutsceneStarted fires right after Play in WaitForPrepare, and
    /// OnCutsceneStopped fires from OnAfterFinished.
    /// </summary>
    public CutsceneEvents OnCutsceneStarted;
    public CutsceneEvents OnCutsceneStopped;

    [SerializeField]
    protected Camera _mainCamera = default;

    [SerializeField]
    private RenderTexture _targetTexture = default;

    [SerializeField]
    protected AudioMixerGroup _mixerGroup = default;

    [Header("Cutscene canvas")]
    [SerializeField]
    protected UICanvasGroup _canvasGroup = default;

    [Header("Skip")]

    [SerializeField]
    private bool _canSkip;

    [SerializeField]
    private InputActionReference _skipInteractInputAction = default;

    /// <summary>
    /// Seconds the skip input must be held; DelayedSkip uses it both as the fill tween length and
    /// as the wait, so the indicator is full when the skip fires.
    /// </summary>
    [SerializeField]
    private int _timeToSkip = 5;

    [SerializeField]
    private TMP_Text _skipText = default;

    [SerializeField]
    private float _skipTextFadeInDuration = 0.5f;

    [SerializeField]
    private float _skipTextFadeOutDuration = 2f;

    [SerializeField]
    private Image _skipProgressIndicator = default;

    [SerializeField]
    protected float _audioFadeOutDuration = 1f;

    [SerializeField]
    private UnityEvent _onVideoStart;

    [SerializeField]
    private UnityEvent _onVideoStop;

    protected VideoPlayer _videoPlayer;
    protected AudioSource _audioSource;

    private Coroutine _coroutineSkip;

    /// <summary>
    /// Unhooks the clip-end callback and the skip input so neither calls back into this destroyed
    /// component.
    /// </summary>
    protected virtual void OnDestroy()
    {
        if (_videoPlayer != null)
        {
            _videoPlayer.loopPointReached -= FinishedVideo;
        }

        DisableSkipInteraction();
    }

    protected void StartVideo(VideoClip clip)
    {
        // Vsync is forced on for playback; FinishedVideo later restores it from
        // SettingsManager.Vsync.
        QualitySettings.vSyncCount = 1;

        // The skip hint starts fully opaque and then fades out over _skipTextFadeOutDuration.
        var temp = _skipText.color;
        temp.a = 1;
        _skipText.color = temp;

        _skipText.DOFade(0, _skipTextFadeOutDuration);

        _skipProgressIndicator.fillAmount = 0;

        if (InputDeviceManager.Instance != null)
        {
            InputDeviceManager.Instance.ShowCursor(false);
        }

        _onVideoStart?.Invoke();
        _canvasGroup.ShowCanvas();

        // The override must assign both _videoPlayer and _audioSource, because WaitForPrepare,
        // WaitForHideFinished and OnAfterFinished use them directly.
        CreateVideoPlayer(clip);

        StartCoroutine(WaitForPrepare());
    }

    protected IEnumerator WaitForPrepare()
    {
        // Playback waits until the clip is prepared and no loading screen is open or visible, so
        // the start is not hidden behind it.
        yield return new WaitUntil(() => _videoPlayer.isPrepared);

        //Until loading is done
        yield return new WaitUntil(() => !LoadingScreen.IsOpen && !LoadingScreen.IsVisible);

        _videoPlayer.Play();
        StartPlaying();

        OnCutsceneStarted?.Invoke();

        // Skip input is hooked only after playback has begun, so holding the button during
        // preparation has no effect.
        if (_canSkip)
        {
            _skipInteractInputAction.action.started += StartSkipVideo;
            _skipInteractInputAction.action.canceled += StopSkipVideo;
            _skipInteractInputAction.action.Enable();
        }
    }

    protected virtual void StartPlaying()
    {
        // To be overridden by child classes
    }

    /// <summary>
    /// Pressing skip fades in the hint and indicator, resets the fill and starts the hold timer;
    /// releasing early cancels it in StopSkipVideo.
    /// </summary>
    protected virtual void StartSkipVideo(InputAction.CallbackContext obj)
    {
        _skipText.DOKill();
        _skipText.DOFade(1, _skipTextFadeInDuration);

        _skipProgressIndicator.DOKill();
        _skipProgressIndicator.DOFade(1, _skipTextFadeInDuration);
        _skipProgressIndicator.fillAmount = 0;

        _coroutineSkip = StartCoroutine(DelayedSkip());
    }

    protected virtual void StopSkipVideo(InputAction.CallbackContext context)
    {
        // A release with no hold timer running does nothing.
        if (_coroutineSkip == null)
        {
            return;
        }

        _skipText.DOKill();
        _skipText.DOFade(0, _skipTextFadeOutDuration);

        _skipProgressIndicator.DOKill();
        _skipProgressIndicator.DOFade(0, _skipTextFadeOutDuration);

        StopCoroutine(_coroutineSkip);
        _coroutineSkip = null;
    }

    private IEnumerator DelayedSkip()
    {
        _skipProgressIndicator.DOFillAmount(1, _timeToSkip);
        yield return new WaitForSeconds(_timeToSkip);
        SkipVideo();
    }

    private void SkipVideo()
    {
        // Skipping reuses the clip-end path and passes null as the player, which the base
        // FinishedVideo does not read.
        FinishedVideo(null);
    }

    protected virtual void FinishedVideo(VideoPlayer clip)
    {
        QualitySettings.vSyncCount = SettingsManager.Vsync ? 1 : 0;
        StartCoroutine(WaitForHideFinished());
    }

    protected virtual IEnumerator WaitForHideFinished()
    {
        // Audio fades to zero while the canvas hides; the player and source are stopped only after
        // the hide has finished.
        DOTween.To(() => _audioSource.volume, volume => _audioSource.volume = volume, 0f, _audioFadeOutDuration);

        yield return _canvasGroup.HideCanvasEnumerator();

        _videoPlayer.Stop();
        _audioSource.Stop();

        OnAfterFinished();
    }

    /// <summary>
    /// Shared teardown that releases the render texture and destroys the components
    /// CreateVideoPlayer added, so every StartVideo needs a fresh CreateVideoPlayer.
    /// </summary>
    protected void OnAfterFinished()
    {
        OnCutsceneStopped?.Invoke();

        if (InputDeviceManager.Instance != null)
        {
            InputDeviceManager.Instance.ShowCursor(true);
        }

        _onVideoStop?.Invoke();

        _videoPlayer.targetTexture.Release();

        _videoPlayer.loopPointReached -= FinishedVideo;

        Destroy(_videoPlayer);
        Destroy(_audioSource);

        if (_canSkip)
            DisableSkipInteraction();
    }

    protected void DisableSkipInteraction()
    {
        // Guards an unassigned action reference, since OnDestroy calls this whether or not
        // skipping was ever enabled.
        if (_skipInteractInputAction == null)
        {
            return;
        }
        _skipInteractInputAction.action.started -= StartSkipVideo;
        _skipInteractInputAction.action.canceled -= StopSkipVideo;
    }

    protected virtual void CreateVideoPlayer(VideoClip clip)
    {
        _videoPlayer = _mainCamera.gameObject.AddComponent<VideoPlayer>();
        _audioSource = _mainCamera.gameObject.AddComponent<AudioSource>();
        _audioSource.outputAudioMixerGroup = _mixerGroup;
        SetupVideoPlayer(_videoPlayer, clip);
    }

    protected void SetupVideoPlayer(VideoPlayer player, VideoClip clip)
    {
        // The player draws on the camera's far plane, sends audio through _audioSource and calls
        // FinishedVideo at the clip end; Prepare starts loading so WaitForPrepare can wait on
        // isPrepared.
        player.Stop();
        player.playOnAwake = false;
        player.loopPointReached += FinishedVideo;
        player.renderMode = VideoRenderMode.CameraFarPlane;
        player.targetTexture = _targetTexture;
        player.clip = clip;
        player.audioOutputMode = VideoAudioOutputMode.AudioSource;
        player.SetTargetAudioSource(0, _audioSource);
        player.Prepare();
    }
}
