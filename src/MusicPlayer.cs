/*
 * Drives music and one-shot sound effects for a scene through the SoundManager singleton. It plays
 * the Menu track on start, stops music while a cutscene runs, and returns to Menu when the
 * cutscene stops. The cutscene subscriptions made in Start are removed in OnDestroy.
 * PlaySoundEffect plays an entry from the inspector list by index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Audio;
using PixelCrushers.CustomEnum;
using Peldedex.Logs;

public class MusicPlayer : MonoBehaviour
{
    [SerializeField]
    private TrackEnumToMusicTrack _musicClips;

    [SerializeField]
    private CutscenePlayer _cutscenePlayer;

    [SerializeField]
    private List<AudioClipCollection> _soundEffects = new List<AudioClipCollection>();

    private void Start()
    {
        if(_cutscenePlayer != null)
        {
            _cutscenePlayer.OnCutsceneStarted += CutsceneStarted;
            _cutscenePlayer.OnCutsceneStopped += CutsceneStopped;
        }

        SetMusic(ETrack.Menu);
    }

    private void OnDestroy()
    {
        if(_cutscenePlayer != null)
        {
            _cutscenePlayer.OnCutsceneStarted -= CutsceneStarted;
            _cutscenePlayer.OnCutsceneStopped -= CutsceneStopped;
        }
    }

    public void SetMusic(ETrack track)
    {
        // A track missing from the map, or a missing SoundManager, is skipped without a message.
        // The second argument is true for every track except Menu.
        if(_musicClips != null && _musicClips.ContainsKey(track) && SoundManager.Instance != null)
        {
            SoundManager.Instance.PlayMusic(_musicClips[track], track != ETrack.Menu);
        }
    }

    public void StopMusic()
    {
        SoundManager.Instance.StopMusic();
    }

    public void StopMusicEased(float duration)
    {
        SoundManager.Instance.StopMusicEased(duration);
    }

    public void PlaySoundEffect(int index)
    {
        // Valid indices run from 0 to Count minus 1; with three entries, index 3 logs a warning
        // and plays nothing.
        if(index < 0 || index >= _soundEffects.Count)
        {
            this.PostWarning("Attempted to play sound effect with index {0}, but it was out of range!", index);
            return;
        }

        SoundManager.Instance.PlaySoundEffect(_soundEffects[index].GetRandomizedClipSettings());
    }

    private void CutsceneStopped()
    {
        SetMusic(ETrack.Menu);
    }

    private void CutsceneStarted()
    {
        StopMusic();
    }
}
