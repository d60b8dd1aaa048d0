/*
 * Keeps inspector fields for a clip reference and two flags. Its PlayClip is marked obsolete as an
 * error, so any call to it fails to compile, and its body only logs an error.
 */
using Peldedex.Logs;
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Audio;

public class SoundEffectPlayer : MonoBehaviour
{
    [SerializeField]
    private AssetReferenceT<AudioClip> _clipToPlay;
    [SerializeField]
    private bool _keepSoundLoaded;
    [SerializeField]
    private bool _playAsUiSound;

    [Obsolete("Not used any more", true)]
    public void PlayClip()
    {
       Log.PostError("This function is deprecated and should be replaced");
    }
}
