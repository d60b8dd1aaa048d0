/*
 * Plays the startup video sequence: after a warning screen shows for _warningTime, it cross-fades
 * to the video canvas and starts a first clip chosen by language. Chinese and Japanese use their
 * own clip in place of _clip[0], and every language then continues through _clip, each clip end
 * advancing _currentIndex and reusing the same VideoPlayer. From the second clip on, audio comes
 * from a per-language track on _audioSource instead of the video. On the trailer index, that track
 * and a timeline start with the video, and Update keeps the timeline on the video clock.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Video;

public class MainCutscenePlayer : CutscenePlayer
{
    [SerializeField]
    private List<VideoClip> _clip = new List<VideoClip>();

    [SerializeField]
    private ObjectDuration<CanvasGroup> _warningCanvasGroup = default;
    [SerializeField]
    private ObjectDuration<CanvasGroup> _videoCanvasGroup = default;
    [SerializeField]
    private float _warningTime = 5f;
    [SerializeField]
    private VideoClip _chineseClip = default;
    [SerializeField]
    private VideoClip _japaneseClip = default;
    [SerializeField]
    private PlayableDirector _timeline = default;
    [SerializeField]
    private AudioClip _englishAudioTrack = default;
    [SerializeField]
    private AudioClip _chineseAudioTrack = default;
    [SerializeField]
    private AudioClip _japaneseAudioTrack = default;
    [SerializeField]
    private AudioClip _koreanAudioTrack = default;

    [SerializeField]
    private int _indexTrailer = 1;

    int _currentIndex = 0;

    private IEnumerator Start()
    {
        yield return new WaitForSeconds(_warningTime);

        _warningCanvasGroup.Object.DOFade( 0, _warningCanvasGroup.Duration );
        _videoCanvasGroup.Object.DOFade( 1, _videoCanvasGroup.Duration );

        // Waiting the fade length means the warning has faded out before the video starts.
        yield return new WaitForSeconds( _warningCanvasGroup.Duration );

        if (LocalizationManager.CurrentLanguageCode == "zh")
        {
            StartVideo(_chineseClip);
        }
        else if (LocalizationManager.CurrentLanguageCode == "ja")
        {
            StartVideo(_japaneseClip);
        }
        else
        {
            StartVideo(_clip[_currentIndex]);
        }
    }

    protected override void StartPlaying()
    {
        base.StartPlaying();

        // Only the trailer clip starts the separate track and timeline; the track is assigned in
        // PlayNextClip, which runs from index 1 onward.
        if(_indexTrailer == _currentIndex)
        {
            _audioSource.Play();
            _timeline.Play();
        }
    }

    protected override void FinishedVideo(VideoPlayer clip)
    {
        // Advances before checking, e.g. with three clips the ends at indices 0 and 1 play the
        // next clip and the end at index 2 goes to the base finish.
        _currentIndex++;

        if (_currentIndex < _clip.Count)
        {
            PlayNextClip();
        }
        else
        {
            base.FinishedVideo(clip);
        }
    }

    private void Update()
    {
        if (_videoPlayer != null && _videoPlayer.isPlaying && _indexTrailer == _currentIndex)
        {
            // The timeline is set from the video's time each frame so its content follows the
            // video rather than its own clock.
            _timeline.time = _videoPlayer.time;
            _timeline.Evaluate();
        }
    }

    private void PlayNextClip()
    {
        // WaitForPrepare hooks the skip input again, so it is unhooked first to keep a single
        // subscription per clip.
        DisableSkipInteraction();

        _videoPlayer.targetTexture.Release();
        // SetupVideoPlayer adds FinishedVideo again, so it is removed first to avoid two calls at
        // the next clip end.
        _videoPlayer.loopPointReached -= FinishedVideo;

        SetupVideoPlayer(_videoPlayer, _clip[_currentIndex]);

        // The video's own audio is switched off; the language track chosen below plays through
        // _audioSource instead.
        _videoPlayer.SetTargetAudioSource(0, null);
        _videoPlayer.audioOutputMode = VideoAudioOutputMode.None;

        _audioSource.playOnAwake = false;
        switch(LocalizationManager.CurrentLanguageCode)
        {
            case "zh":
            _audioSource.clip = _chineseAudioTrack;
            break;
            case "ja":
            _audioSource.clip = _japaneseAudioTrack;
            break;
            case "ko":
            _audioSource.clip = _koreanAudioTrack;
            break;
            default:
            _audioSource.clip = _englishAudioTrack;
            break;
        }
        _audioSource.Stop();

        StartCoroutine(WaitForPrepare());
    }
}
