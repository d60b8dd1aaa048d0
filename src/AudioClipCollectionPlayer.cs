/*
 * Plays one sound from a clip collection at a time. PlayClip does nothing while a source is
 * linked; the link is cleared either by StopClip, which hands the source back to the sound
 * manager, or by the CleanUp callback given to the manager.
 */
using UnityEngine;

public class AudioClipCollectionPlayer : MonoBehaviour
{
    [SerializeField]
    private AudioClipCollection _clipCollection;
    private AudioSource _linkedAudioSource;

    /// <summary>
    /// Any source still linked is handed back when this object goes away.
    /// </summary>
    private void OnDestroy()
    {
        StopClip();
    }

    public void PlayClip()
    {
        if(_linkedAudioSource == null)
            SoundManager.Instance.PlaySoundEffect(_clipCollection.GetRandomizedClipSettings(), out _linkedAudioSource, CleanUp);
    }

    public void StopClip()
    {
        if(_linkedAudioSource != null)
        {
            SoundManager.Instance.CleanUpAudioSource(_linkedAudioSource, _clipCollection.CurrentSettings);
            _linkedAudioSource = null;
        }
    }

    private void CleanUp()
    {
        _linkedAudioSource = null;
    }
}
