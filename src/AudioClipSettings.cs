/*
 * Plain data for one sound request: clip reference, mixer group, volume, pitch, looping, and
 * whether to clean up after playing.
 */
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class AudioClipSettings
{
    public AssetReferenceT<UnityEngine.AudioClip> AudioClip;
    public EAudioMixerGroup AudioMixerGroup;
    public float RandomVolume = 1.0f;
    public float RandomPitch;
    public bool ShouldLoop;
    public bool ShouldCleanUpAfterPlay;
}
