using Peldedex.Logs;

using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

using static UnityEngine.Audio.AudioMixer;

public class SoundManager : MonoBehaviour
{
    public const string MASTER_VOLUME = "MasterVolume";
    public const string FX_VOLUME = "FXVolume";
    public const string MUSIC_VOLUME = "MusicVolume";
    public const string UI_VOLUME = "UIVolume";

    private const float DECIBEL_CONVERSION = 20.0f;
    private const float DECIBEL_SCALE = 10.0f;

    /* When volume goes below this point,
     * Unity still tries to use decibel ratios between 0 and the clipping point of the simulation
     * this causes our code to clamp it to a minimum value, with the concession that sounds will be heavily degraded.
     * but solves the issue*/
    private const float MINIMUM_VOLUME = 0.0001f;

    [Header("Settings")]
    [SerializeField]
    private float _defaultMasterVolume = 0.5f;
    [SerializeField]
    private float _defaultSliderVolume = 1.0f;
    [SerializeField]
    private float _defaultEaseDuration = 1.0f;

    [Header("Main Mixer")]
    [SerializeField]
    private AudioMixer _audioMixer;
    [SerializeField]
    private EnumToAudioMixerGroupDictionary _audioMixerGroups;

    [Header("Child Mixers")]
    [SerializeField]
    private AudioMixerGroup _audioMixerMusic;

    [Header("Audio Sources")]
    [SerializeField]
    private AudioSource _audioSourceMusic;
    [SerializeField]
    private List<AudioSource> _pooledAudioSources = new();

    private Coroutine _runningMusicChangeRoutine;

    private List<LoadedAudioClip> _loadedMusic = new();
    private List<LoadedAudioClip> _loadedSoundEffects = new();

    // ----------------------------------------------------------------------------------

    public static SoundManager Instance { get; private set; }
    public float DefaultSliderVolume { get { return _defaultSliderVolume; } }
    public float DefaultMasterVolume { get { return _defaultMasterVolume; } }
    public float MasterVolume { get { return PlayerPrefs.GetFloat(ESliderOptions.MasterVolume.ToString(), _defaultMasterVolume); } }
    public float MusicVolume { get { return PlayerPrefs.GetFloat(ESliderOptions.MusicVolume.ToString(), _defaultSliderVolume); } }

    // ----------------------------------------------------------------------------------

    private void Awake()
    {
        // Only the first instance survives scene loads; any later copy destroys its whole
        // GameObject, so nothing else should be placed on that object.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        // A music source left unassigned in the inspector is created as a child here. The source
        // is passed by ref so the field then holds the new component.
        PrepareSource(ref _audioSourceMusic, _audioMixerMusic, "Music Source");
    }

    /// <summary>
    /// The given mixer group is always assigned, whether the source was serialized or created here.
    /// </summary>
    private void PrepareSource(ref AudioSource source, AudioMixerGroup mixerGroup, string fallbackName = "")
    {
        if (source == null)
        {
            GameObject preparedGameObject = new GameObject(fallbackName, new Type[] { typeof(AudioSource) });
            preparedGameObject.transform.SetParent(transform, false);
            source = preparedGameObject.GetComponent<AudioSource>();
        }

        source.outputAudioMixerGroup = mixerGroup;
    }
  
    // ----------------------------------------------------------------------------------

    /// <summary>
    /// Stops music playback with default easing.
    /// </summary>
    public void StopMusic()
    {
        StopMusicEased(_defaultEaseDuration);
    }

    /// <summary>
    /// Stops music playback with custom easing.
    /// </summary>
    public void StopMusicEased(float easeDuration)
    {
        // Any running fade is cancelled first, even when nothing is playing, so a pending fade-in
        // cannot restart music after a stop request.
        if (_runningMusicChangeRoutine != null)
        {
            StopCoroutine(_runningMusicChangeRoutine);
            _runningMusicChangeRoutine = null;
        }

        if (!_audioSourceMusic.isPlaying)
        {
            this.PostWarning("Attempted to stop music, but none was playing!");
            return;
        }

        if (easeDuration <= 0)
        {
            StopMusicInstant();
            return;
        }

        // The fade targets 0, which EaseVolume clamps to MINIMUM_VOLUME (about -80 dB). The music
        // channel stays at that level until the next PlayMusic fades it back up.
        _runningMusicChangeRoutine = StartCoroutine(StopMusicAfterFade(_audioMixer, MUSIC_VOLUME, easeDuration, 0));
    }

    private IEnumerator StopMusicAfterFade(AudioMixer audioMixer, string volumeParameterName, float duration, float targetVolume)
    {
        yield return EaseVolume(audioMixer, volumeParameterName, duration, targetVolume);

        // Cleanup
        CleanupMusicClip(_audioSourceMusic.clip);
        // The clip is released before Stop and the clip is cleared. The source must not be played
        // again until a new clip is assigned.
        _audioSourceMusic.Stop();
        _audioSourceMusic.clip = null;
    }

    private void CleanupMusicClip(AudioClip clip)
    {
        // Matching is by clip reference. A null clip is ignored, so entries still loading are
        // never matched.
        if (clip == null)
        {
            return;
        }
        LoadedAudioClip wantedLoadedClip = _loadedMusic.Find((loadedClip) => loadedClip.Clip == clip);
        if (wantedLoadedClip == null)
        {
            return;
        }

        if (wantedLoadedClip.CleanupAfterPlay)
        {
            // Music is released as soon as it stops. There is no use count for music, unlike sound
            // effects.
            Addressables.Release(wantedLoadedClip.Clip);
            _loadedMusic.Remove(wantedLoadedClip);
        }
    }

    /// <summary>
    /// Stops music playback instantly.
    /// </summary>
    public void StopMusicInstant()
    {
        if (!_audioSourceMusic.isPlaying)
        {
            this.PostWarning("Attempted to stop music, but none was playing!");
            return;
        }

        CleanupMusicClip(_audioSourceMusic.clip);
        _audioSourceMusic.Stop();
        _audioSourceMusic.clip = null;
    }

    /// <summary>
    /// Plays music from a clip and fades to it from silence with default easing or handles volume easing, if its already playing on the source.
    /// </summary>
    public void PlayMusic(AssetReferenceT<AudioClip> clipReference, bool cleanupAfterPlay)
    {
        // Uses the stored music slider volume as the fade target.
        PlayMusic(clipReference, _defaultEaseDuration, cleanupAfterPlay);
    }

    /// <summary>
    /// Plays music from a clip with custom easing or handles volume easing, if its already playing on the source.
    /// </summary>
    public void PlayMusic(AssetReferenceT<AudioClip> clipReference, float easeDuration, bool cleanupAfterPlay)
    {
        if (clipReference == null || string.IsNullOrEmpty(clipReference.AssetGUID))
        {
            this.PostWarning("Trying to play a null clip as music!");
            return;
        }

        // Entries are keyed by Addressables GUID, so requesting the same reference again reuses
        // the entry instead of loading twice.
        LoadedAudioClip musicClip = _loadedMusic.Find(loadedClip => loadedClip.GUID.Equals(clipReference.AssetGUID));
        if (musicClip == null)
        {
            // The entry is added with a null clip before the load finishes. FadeSourceToClip waits
            // for the clip after its fade-out.
            musicClip = new LoadedAudioClip(clipReference.AssetGUID, null, cleanupAfterPlay);
            _loadedMusic.Add(musicClip);

            StartCoroutine(LoadAndFillClip(clipReference, musicClip));
        }
        else if (musicClip.Clip != null && musicClip.Clip == _audioSourceMusic.clip)
        {
            if (_runningMusicChangeRoutine != null)
            {
                StopCoroutine(_runningMusicChangeRoutine);
                _runningMusicChangeRoutine = null;
            }

            _runningMusicChangeRoutine = StartCoroutine(EaseVolume(_audioMixer, MUSIC_VOLUME, easeDuration, MusicVolume));

            return;
        }

        if (_runningMusicChangeRoutine != null)
        {
            StopCoroutine(_runningMusicChangeRoutine);
            _runningMusicChangeRoutine = null;
        }

        // Fades out the current track, swaps clips, then fades in. Any earlier fade was stopped
        // above, so only one routine drives the music parameter.
        _runningMusicChangeRoutine = StartCoroutine(FadeSourceToClip(_audioSourceMusic, _audioMixer, musicClip, MUSIC_VOLUME, easeDuration, MusicVolume));
    }

    // ----------------------------------------------------------------------------------

    /// <summary>
    /// Plays a sound effect from a sound effect properties unit and gives back the AudioSource it has been played by to optionally control it.
    /// </summary>
    /// <param name="clipSettings">Sound data unit containing the wanted AudioClip and multiple parameters for it.</param>
    /// <param name="linkedAudioSource">AudioSource this sound effect has been played by, can be disabled to stop it from playing.</param>
    /// <param name="finishedCallback">Callback action containing instructions to be performed after the sound is played or cleanups are performed.</param>
    public void PlaySoundEffect(AudioClipSettings clipSettings, out AudioSource linkedAudioSource, Action finishedCallback = null)
    {
        linkedAudioSource = null;
        // The returned source stays enabled and owned by this call until playback ends or
        // CleanUpAudioSource disables it.
        linkedAudioSource = GetFreeAudioSource();

        PlayOneShotSoundOnSource(linkedAudioSource, clipSettings, finishedCallback);
    }

    /// <summary>
    /// Plays a sound effect from a sound effect properties unit.
    /// </summary>
    public void PlaySoundEffect(AudioClipSettings clipSettings)
    {
        AudioSource playSource = null;
        playSource = GetFreeAudioSource();

        PlayOneShotSoundOnSource(playSource, clipSettings);
    }

    /// <summary>
    /// Used to play sound effects on a playback unit/AudioSource in a postponed oneshot manner.
    /// </summary>
    public void PlayOneShotSoundOnSource(AudioSource source, AudioClipSettings clipSettings, Action finishedCallback = null)
    {
        if (clipSettings.AudioClip == null || string.IsNullOrEmpty(clipSettings.AudioClip.AssetGUID))
        {
            this.PostWarning("Trying to play a null clip as sound effect!");
            return;
        }

        LoadedAudioClip loadedAudioClip = _loadedSoundEffects.Find(loadedClip => loadedClip.GUID.Equals(clipSettings.AudioClip.AssetGUID));
        if (loadedAudioClip == null)
        {
            loadedAudioClip = new LoadedAudioClip(clipSettings.AudioClip.AssetGUID, null, clipSettings.ShouldCleanUpAfterPlay);
            _loadedSoundEffects.Add(loadedAudioClip);
        }

        // Counts users of the clip so it is released only when the last one finishes.
        loadedAudioClip.CurrentlyActiveCount++;
        // Clips that are never released would otherwise keep counting up. The count is held at
        // int.MaxValue - 1 so it cannot overflow.
        if (!clipSettings.ShouldCleanUpAfterPlay && loadedAudioClip.CurrentlyActiveCount == int.MaxValue)
        {
            loadedAudioClip.CurrentlyActiveCount--;
        }

        StartCoroutine(PlaySoundOnceLoaded(source, clipSettings, loadedAudioClip, finishedCallback));
    }

    private IEnumerator PlaySoundOnceLoaded(AudioSource source, AudioClipSettings clipSettings, LoadedAudioClip loadedAudioClip, Action finishedCallback = null)
    {
        if (loadedAudioClip.Clip == null)
        {
            // The first caller loads the clip; concurrent callers wait inside LoadAndFillClip
            // because their count is above 1.
            yield return LoadAndFillClip(clipSettings.AudioClip, loadedAudioClip);
        }

        source.clip = loadedAudioClip.Clip;

        source.volume = clipSettings.RandomVolume;
        source.pitch = clipSettings.RandomPitch;
        source.loop = clipSettings.ShouldLoop;

        // Routes to the requested mixer group if it is mapped, otherwise to Master. Master must
        // therefore exist in the dictionary.
        if (_audioMixerGroups.ContainsKey(clipSettings.AudioMixerGroup))
        {
            source.outputAudioMixerGroup = _audioMixerGroups[clipSettings.AudioMixerGroup];
        }
        else
        {
            source.outputAudioMixerGroup = _audioMixerGroups[EAudioMixerGroup.Master];
        }

        source.Play();

        // Looping sounds never reach the cleanup below. They must be released through
        // CleanUpAudioSource.
        if (clipSettings.ShouldLoop)
        {
            yield break;
        }

        yield return new WaitUntil(() => !source.isPlaying);
        // Already cleaned up through CleanUpAudioSource, or the source now holds another sound.
        if (source.clip == null || source.clip != loadedAudioClip.Clip)
        {
            yield break;
        }
        CleanUpLoadedAudioClip(source, loadedAudioClip);
        source.clip = null;
        // A disabled source counts as free in GetFreeAudioSource, so this returns it to the pool.
        source.enabled = false;

        finishedCallback?.Invoke();
    }

    /// <summary>
    /// For looping or interrupted sounds, the caller passes the same settings used to play the
    /// clip.
    /// </summary>
    public void CleanUpAudioSource(AudioSource source, AudioClipSettings clipSettings)
    {
        LoadedAudioClip loadedAudioClip = _loadedSoundEffects.Find(loadedClip => loadedClip.GUID.Equals(clipSettings.AudioClip.AssetGUID));
        // If the source already holds a different clip, it has been reused for another sound, so
        // the call is ignored.
        if (loadedAudioClip != null && loadedAudioClip.Clip != null && source != null && source.clip != loadedAudioClip.Clip)
        {
            // It is not yet done with play -> ignore this call
            return;
        }

        CleanUpLoadedAudioClip(source, loadedAudioClip);

        if (source != null)
        {
            source.clip = null;
            source.enabled = false;
        }
    }

    private void CleanUpLoadedAudioClip(AudioSource source, LoadedAudioClip loadedAudioClip)
    {
        // Entries without CleanupAfterPlay, or still loading, are left untouched and keep their
        // count.
        if (loadedAudioClip != null && loadedAudioClip.CleanupAfterPlay && loadedAudioClip.Clip != null)
        {
            loadedAudioClip.CurrentlyActiveCount--;
            // Handles going to zero or below. The count may also be decremented by
            // CleanUpAudioSource after an early stop.
            if (loadedAudioClip.CurrentlyActiveCount <= 0)
            {
                Addressables.Release(loadedAudioClip.Clip);
                loadedAudioClip.Clip = null;
                _loadedSoundEffects.Remove(loadedAudioClip);
            }
        }
    }

    // ----------------------------------------------------------------------------------

    private float DecibelSafeClamp(float value)
    {
        // Keeps Log10 finite. 0 would give negative infinity; the minimum maps to 20*log10(0.0001)
        // = -80 dB.
        return Mathf.Clamp(value, MINIMUM_VOLUME, 1.0f);
    }

    public void SetVolume(string name, float volume)
    {
        // The linear 0..1 slider value becomes decibels. For example, 0.5 gives about -6 dB and
        // 1.0 gives 0 dB.
        _audioMixer.SetFloat(name, DECIBEL_CONVERSION * Mathf.Log10(DecibelSafeClamp(volume)));
    }

    private IEnumerator EaseVolume(AudioMixer audioMixer, string volumeParameterName, float duration, float targetVolume)
    {
        // Unmixing sound, convert -80 ... 0 decibels to 0 ... 1 ratio
        // https://docs.unity3d.com/ScriptReference/Audio.AudioMixer.GetFloat.html
        if (!audioMixer.GetFloat(volumeParameterName, out float initialVolume))
        {
            this.PostWarning("Tried to get volume parameter {0} on mixer {1}, but it was not found!", volumeParameterName, audioMixer.name);
            yield break;
        }
        // Decibels back to a linear ratio, so the lerp is linear in amplitude. For example, -20 dB
        // gives 10^(-1) = 0.1.
        initialVolume = Mathf.Pow(DECIBEL_SCALE, (initialVolume / DECIBEL_CONVERSION));

        targetVolume = DecibelSafeClamp(targetVolume);

        float elapsed = 0;
        // A duration of 0 or less skips the loop, so the parameter is set to the target directly.
        if (duration <= 0)
        {
            audioMixer.SetFloat(volumeParameterName, Mathf.Log10(targetVolume) * DECIBEL_CONVERSION);
        }
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            
            // Volume change
            float volume = Mathf.Lerp(initialVolume, targetVolume, elapsed / duration);
            
            // Mixing sound, convert 0 ... 1 ratio to -80 ... 0 decibels
            audioMixer.SetFloat(volumeParameterName, Mathf.Log10(volume) * DECIBEL_CONVERSION);

            yield return null;
        }

        // Clears the shared handle when done. FadeSourceToClip restores its own handle after
        // calling this.
        _runningMusicChangeRoutine = null;
    }

    private IEnumerator LoadAndFillClip(AssetReferenceT<AudioClip> clipReference, LoadedAudioClip loadedClip)
    {
        // A count above 1 means another caller started this load. That caller waits for the clip
        // instead of loading the asset a second time.
        if (loadedClip.CurrentlyActiveCount > 1)
        {
            // If it gets here we are diretly fetching a new clip that is currently being loaded (sped by t clicking)
            // -> this means the load happening right now is still in progress but not finished, wait for it to finish instead
            yield return new WaitUntil(() => loadedClip.Clip != null);
            yield break;
        }

        AsyncOperationHandle<AudioClip> clipLoadOperationHandle = clipReference.LoadAssetAsync();
        yield return clipLoadOperationHandle;
        // The handle is not kept. Release happens later through the loaded AudioClip object.
        loadedClip.Clip = clipLoadOperationHandle.Result;
    }

    private IEnumerator FadeSourceToClip(AudioSource audioSource, AudioMixer audioMixer, LoadedAudioClip clip, string volumeParameterName, float duration, float targetVolume)
    {
        if (!audioMixer.GetFloat(volumeParameterName, out float initialVolume))
        {
            this.PostWarning("Tried to get volume parameter {0} on mixer {1}, but it was not found!", volumeParameterName, audioMixer.name);
            yield break;
        }

        // The nested EaseVolume nulls the handle. Saving it and restoring it keeps later cancels
        // pointed at this routine.
        Coroutine routineToResetToAfterEase = _runningMusicChangeRoutine;
        yield return EaseVolume(audioMixer, volumeParameterName, duration, 0);
        _runningMusicChangeRoutine = routineToResetToAfterEase;

        // Cleanup
        CleanupMusicClip(audioSource.clip);

        if (clip.Clip == null)
        {
            this.PostLog("Awaiting clip load for guid {0}", clip.GUID);
            // Waits at least one frame before polling, giving a load started in the same frame
            // time to run.
            yield return null;
            yield return new WaitWhile(() => clip.Clip == null);
        }

        audioSource.clip = clip.Clip;
        audioSource.Play();

        // Fades in to the slider volume, clamped for the same reason as SetVolume.
        yield return EaseVolume(audioMixer, volumeParameterName, duration, DecibelSafeClamp(targetVolume));
    }

    /// <summary>
    /// Fetches a free AudioSource from the Sound Pool or enables one to be available.
    /// </summary>
    private AudioSource GetFreeAudioSource()
    {
        foreach (AudioSource poolAudioSource in _pooledAudioSources)
        {
            // Disabled sources, or sources on an inactive object, count as free. The first one
            // found is reused.
            if (!poolAudioSource.isActiveAndEnabled)
            {
                poolAudioSource.enabled = true;
                return poolAudioSource;
            }
        }

        // The pool grows without bound. Every added source sits on this GameObject and stays
        // pooled.
        AudioSource audioSource = gameObject.AddComponent<AudioSource>();
        _pooledAudioSources.Add(audioSource);
        audioSource.enabled = true;

        return audioSource;
    }

    private class LoadedAudioClip
    {
        public string GUID; // GUID to the actual (Addressable) source clip
        public AudioClip Clip; // loaded clip that is being played
        public int CurrentlyActiveCount; // How many sounds are currently using this LoadedAudioClip
        public bool CleanupAfterPlay; // If true, this LoadedAudioClip gets cleaned up after all currently active sounds are done.


        /// <summary>
        /// Use count starts at 0. PlayOneShotSoundOnSource raises it before any load starts.
        /// </summary>
        public LoadedAudioClip(string guid, AudioClip clip = null, bool cleanupAfterPlay = true)
        {
            GUID = guid;
            Clip = clip;
            CleanupAfterPlay = cleanupAfterPlay;
            CurrentlyActiveCount = 0;
        }
    }
}
