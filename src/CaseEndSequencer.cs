/*
 * Holds the shared loading screen until it is this object's alone, then plays the ending cutscenes
 * only when the calendar marks the final case and cutscenes are configured; otherwise it hides its
 * own canvas group and goes straight to the closing fade. Cutscene clips load in parallel through
 * Addressables into preallocated slots, so playback order matches cutscene order whatever order
 * the loads finish in. Start plays the first clip, FinishedVideo chains the rest through
 * _currentVideoIndex, and the base class's OnCutsceneStopped tells Start when the chain is over.
 * PlayCaseEndSequence then brings the main canvas back between two fades, while FadeFallback
 * clears any overlay still visible after the expected fade time.
 */
using DG.Tweening;
using Peldedex.Logs;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Video;

public class CaseEndSequencer : CutscenePlayer
{
    //-------------------------------------------------
    // Initialization
    //-------------------------------------------------
    [Header("Case End Sequence")]

    [SerializeField] private GameObject _mainCanvas;
    [SerializeField] private CalendarSaver _calendarSaver;
    [SerializeField] private EndingCutsceneDataCollection _endingCutsceneDataCollection;

    [SerializeField] private CustomerSeatingFade _screenFading;
    [SerializeField] private float _blackoutDuration = 1f;

    /// <summary>
    /// One slot per cutscene, in cutscene order; null slots are failed loads and are removed before
    /// playback.
    /// </summary>
    private List<VideoClip> _videosToPlay;

    private int _currentVideoIndex;

    /// <summary>
    /// Number of clip loads not yet finished. It lets the wait in Start end even when a load
    /// returns null and its slot never fills.
    /// </summary>
    private int _pendingClipLoads;

    /// <summary>
    /// Extra seconds FadeFallback waits beyond the blackout and fade-out durations.
    /// </summary>
    private const float FALLBACK_DELAY = 0.5f;

    //-------------------------------------------------
    // Methods
    //-------------------------------------------------
    #region Methods

    private IEnumerator Start()
    {
        LoadingScreen.Open(this, false);
        // Waits until any other owners have closed the loading screen, so closing it below really
        // hides it.
        yield return new WaitUntil(() => LoadingScreen.IsOnlyOwner(this));

        if (_calendarSaver.AllCalendarData.IsFinalCase && _endingCutsceneDataCollection.AreAnyCutscenesSet)
        {
            // Hide the game
            _mainCanvas.SetActive(false);

            var cutscenes = _endingCutsceneDataCollection.GetAppropriateCutscenes();

            _videosToPlay = new List<VideoClip>(cutscenes.Count);
            _pendingClipLoads = cutscenes.Count;

            // Prepopulate list to enable non-sequential filling
            for (int i = 0; i < cutscenes.Count; i++)
            {
                _videosToPlay.Add(null);
                StartCoroutine(LoadVideoClip(cutscenes[i].GetCutscene(), i));
            }

            // Wait for async clip loading
            yield return new WaitUntil(() => VerifyClipListFilled() || _pendingClipLoads <= 0);
            // Drops failed clips and keeps order: loads of [a, fail, c] leave [a, c].
            _videosToPlay.RemoveAll(loadedClip => loadedClip == null);

            LoadingScreen.Close(this);

            yield return new WaitUntil(() => LoadingScreen.IsVisible == false);

            // Reached when the cutscene collection yields no entries or no clip could be loaded.
            if (_videosToPlay.Count == 0)
            {
                // In this path the main canvas comes back through the fade alone, and FadeFallback
                // is not started because of the yield break.
                this.PostWarning("Attempted to play ending cutscene sequence, but no videos to play were found!");

                yield return PlayCaseEndSequence();

                _canvasGroup.HideCanvasImmediate();
                yield break;
            }

            // Play set cutscenes
            StartVideo(_videosToPlay[_currentVideoIndex]);

            // Wait for end of cutscenes
            bool cutscenesPlaying = true;
            // The base class raises OnCutsceneStopped once the final clip's FinishedVideo reaches
            // base.FinishedVideo.
            CutsceneEvents onCutsceneStopped = () => { cutscenesPlaying = false; };
            OnCutsceneStopped += onCutsceneStopped;
            while (cutscenesPlaying)
            {
                yield return null;
            }

            // Unsubscribes so later stops do not touch this finished coroutine's flag.
            OnCutsceneStopped -= onCutsceneStopped;
        }
        else
        {
            _canvasGroup.HideCanvasImmediate();
            LoadingScreen.Close(this);
        }

        // Started before the fade so its timer runs alongside PlayCaseEndSequence.
        StartCoroutine(FadeFallback());
        yield return PlayCaseEndSequence();
    }

    /// <summary>
    /// The main canvas is re-enabled after _blackoutDuration, between DoFadeIn and DoFadeOut.
    /// </summary>
    private IEnumerator PlayCaseEndSequence()
    {
        _screenFading.DoFadeIn();
        yield return new WaitForSeconds(_blackoutDuration);
        _mainCanvas.SetActive(true);
        _screenFading.DoFadeOut();
    }

    private IEnumerator FadeFallback()
    {
        // For example, a blackout of 1 s and a fade-out of 0.5 s give 1 + 0.5 + 0.5 = 2 s.
        yield return new WaitForSeconds(_blackoutDuration + _screenFading.RealFadeOutDuration + FALLBACK_DELAY);

        // && binds tighter than ||, so this holds when the fade object is active, or when its
        // image exists, is active and is not fully transparent.
        if (_screenFading.gameObject.activeInHierarchy ||
            _screenFading.FadeIOImage != null && _screenFading.FadeIOImage.gameObject.activeInHierarchy &&
            _screenFading.FadeIOImage.color.a > 0f)
        {
            float remainingDuration = _screenFading.RealFadeOutDuration;

            // Alpha ramps linearly from about 1 down to 0 over RealFadeOutDuration, whatever the
            // image's current alpha; after 0.25 s of a 0.5 s fade it is 0.5.
            while (remainingDuration > 0)
            {
                remainingDuration -= Time.deltaTime;
                Color color = _screenFading.FadeIOImage.color;
                color.a = remainingDuration / _screenFading.RealFadeOutDuration;
                _screenFading.FadeIOImage.color = color;

                yield return null;
            }

            _screenFading.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Each finished clip advances the index. The next clip plays only if one remains and the
    /// finished player is not null; otherwise the sequence fades and ends.
    /// </summary>
    protected override void FinishedVideo(VideoPlayer clip)
    {
        _currentVideoIndex++;

        if (_currentVideoIndex < _videosToPlay.Count && clip != null)
        {
            StartVideo(_videosToPlay[_currentVideoIndex]);
        }
        else
        {
            // Pins the index at the end so any later call also takes this branch.
            _currentVideoIndex = _videosToPlay.Count;

            _screenFading.DoFadeIn();

            base.FinishedVideo(clip);
        }
    }

    /// <summary>
    /// False while the list does not exist or any slot is null; true for an empty list.
    /// </summary>
    private bool VerifyClipListFilled()
    {
        if (_videosToPlay == null)
        {
            return false;
        }

        foreach (VideoClip obj in _videosToPlay)
        {
            if (obj == null)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Writes into its own index, so completion order cannot change playback order, and then counts
    /// itself done whether or not a clip was returned.
    /// </summary>
    private IEnumerator LoadVideoClip(AssetReferenceT<VideoClip> videoClip, int indexToAddAt)
    {
        var clipLoader = Addressables.LoadAssetAsync<VideoClip>(videoClip);
        yield return clipLoader;

        _videosToPlay[indexToAddAt] = clipLoader.Result;
        _pendingClipLoads--;
    }

    #endregion
}
