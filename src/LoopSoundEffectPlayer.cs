/*
 * Starts a sound from a clip collection and keeps its source so StopClip can hand it back to the
 * sound manager. No finish callback is passed, so the link stays until StopClip clears it.
 */
using UnityEngine;
using UnityEngine.Audio;

public class LoopSoundEffectPlayer : MonoBehaviour
{
    [SerializeField]
    private AudioClipCollection _clipCollection;
    private AudioSource _linkedAudioSource;

    public void PlayClip()
    {
        SoundManager.Instance.PlaySoundEffect(_clipCollection.GetRandomizedClipSettings(), out _linkedAudioSource, null);
    }
    public void StopClip()
    {
        if(_linkedAudioSource != null)
        {
            SoundManager.Instance.CleanUpAudioSource(_linkedAudioSource, _clipCollection.CurrentSettings);
            _linkedAudioSource = null;
        }
    }
}
