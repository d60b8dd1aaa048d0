/*
 * Builds the playback settings for one sound request from an inspector-configured list of
 * addressable clips. GetRandomizedClipSettings picks the clip by play type, either the first entry
 * or a shuffled one. It then sets volume and pitch, either fixed at the maximums or random between
 * min and max. Shuffled picks skip the indices held in _lastPlayed, a newest-first history capped
 * at _shuffleAvoidRepeatCount. The history and CurrentSettings live on the asset, so every
 * component referencing the same asset shares them.
 */
using Peldedex.Logs;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

[CreateAssetMenu(menuName = "ScriptableObject/Audio/Audio Clip Collection")]
public class AudioClipCollection : ScriptableObject
{
    [SerializeField]
    private EPlayType _playType;
    [SerializeField]
    private List<AssetReferenceT<AudioClip>> _audioClips;
    [SerializeField]
    private EAudioMixerGroup _group;

    [SerializeField, Range(0.0f, 1.0f)]
    private float _minVolume = 1.0f;
    [SerializeField, Range(0.0f, 1.0f)]
    private float _maxVolume = 1.0f;
    [SerializeField, Range(-3.0f, 3.0f)]
    private float _minPitch = 1.0f;
    [SerializeField, Range(-3.0f, 3.0f)]
    private float _maxPitch = 1.0f;

    [SerializeField]
    private int _shuffleAvoidRepeatCount;
    [SerializeField]
    private bool _shouldCleanUpAfterPlay;

    /// <summary>
    /// Not serialized, so the history exists only at runtime; index 0 is the most recent pick.
    /// </summary>
    private List<int> _lastPlayed = new List<int>();

    /// <summary>
    /// Replaced on each call to GetRandomizedClipSettings; players pass it back to the sound
    /// manager when cleaning up a source.
    /// </summary>
    public AudioClipSettings CurrentSettings { get; private set; }

    private void OnValidate()
    {
        _minVolume = Mathf.Clamp(_minVolume, 0.0f, _maxVolume);
        _minPitch = Mathf.Clamp(_minPitch, 0.0f, _maxPitch);

        // Keeps the avoided-repeat count at most one below the clip count, so SetRandomClip always
        // has an index left; with 4 clips the cap is 3, and with 0 or 1 clips it is 0.
        int clipCollectionLength = Mathf.Max(0, _audioClips.Count - 1);
        _shuffleAvoidRepeatCount = Mathf.Clamp(_shuffleAvoidRepeatCount, 0, clipCollectionLength);
    }

    public AudioClipSettings GetRandomizedClipSettings()
    {
        if(_audioClips == null || _audioClips.Count == 0)
        {
            Log.PostWarning("Attempted to get random audio clip from {0}, but no clips were found!", name);
            return null;
        }

        // The fresh object is assigned before the play type is checked, so the Invalid case also
        // replaces CurrentSettings before returning null.
        CurrentSettings = new AudioClipSettings();
        switch(_playType)
        {
            case EPlayType.Invalid:                                                     return null;
            case EPlayType.Simple:              SetSimpleClip(CurrentSettings);         SetSimpleAudioSettings(CurrentSettings);                                break;
            case EPlayType.Looping:             SetSimpleClip(CurrentSettings);         SetSimpleAudioSettings(CurrentSettings);    CurrentSettings.ShouldLoop = true;  break;
            case EPlayType.SimpleRandomized:    SetSimpleClip(CurrentSettings);         SetRandomAudioSettings(CurrentSettings);                                break;
            case EPlayType.ShuffleSimple:       SetRandomClip(CurrentSettings);         SetSimpleAudioSettings(CurrentSettings);                                break;
            case EPlayType.ShuffleRandomized:   SetRandomClip(CurrentSettings);         SetRandomAudioSettings(CurrentSettings);                                break;
        }
        CurrentSettings.AudioMixerGroup = _group;
        CurrentSettings.ShouldCleanUpAfterPlay = _shouldCleanUpAfterPlay;

        return CurrentSettings;
    }

    private void RecordClipPlayed(int clipIndex)
    {
        // Newest first, then trimmed: with a cap of 2 and history [1, 3], recording 0 gives [0, 1,
        // 3] and then [0, 1]. A cap of 0 empties the list every time.
        _lastPlayed.Insert(0, clipIndex);

        if(_lastPlayed.Count > _shuffleAvoidRepeatCount)
        {
            _lastPlayed.RemoveRange(_shuffleAvoidRepeatCount, _lastPlayed.Count - _shuffleAvoidRepeatCount);
        }
    }

    private void SetSimpleAudioSettings(AudioClipSettings settings)
    {
        settings.RandomVolume = _maxVolume;
        settings.RandomPitch = _maxPitch;
    }
    private void SetRandomAudioSettings(AudioClipSettings settings)
    {
        settings.RandomVolume = Random.Range(_minVolume, _maxVolume);
        settings.RandomPitch = Random.Range(_minPitch, _maxPitch);
    }
    private void SetSimpleClip(AudioClipSettings settings)
    {
        settings.AudioClip = _audioClips[0];
    }
    private void SetRandomClip(AudioClipSettings settings)
    {
        List<int> validShuffleIndicies = new List<int>();
        for(int i = 0, length = _audioClips.Count; i < length; i++)
        {
            if(!_lastPlayed.Contains(i))
                validShuffleIndicies.Add(i);
        }

        // The integer overload of Random.Range excludes its upper bound, so each candidate
        // position can be chosen.
        int randomClipIndex = validShuffleIndicies[Random.Range(0, validShuffleIndicies.Count)];
        RecordClipPlayed(randomClipIndex);

        settings.AudioClip = _audioClips[randomClipIndex];
    }
}
