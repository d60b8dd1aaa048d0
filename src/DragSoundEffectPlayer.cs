/*
 * Plays a dragging sound whose volume follows the speed of a pin connector or a held object.
 * PlayClip starts the sound and links its source. Update then, once every _easeDuration seconds,
 * maps the current movement speed to a target volume and starts EaseVolume, which lerps toward
 * that target over the same duration. StopClip halts any running ease before handing the source
 * back to the sound manager.
 */
using System.Collections;
using UnityEngine;

public class DragSoundEffectPlayer : MonoBehaviour
{
    [SerializeField]
    private AudioClipCollection _clipCollection;
    [SerializeField]
    private PinConnector _pinConnector;
    [SerializeField]
    private PlayerHold _playerHold;
    [SerializeField]
    private float _maxDragSpeed = 25.0f;
    [SerializeField]
    private float _easeDuration = 0.5f;

    private AudioSource _linkedAudioSource;
    private float _updateTime;
    private Coroutine _easeCoroutine;

    private const float MINIMUM_VOLUME = 0.0001f;
    private const float MAXIMUM_VOLUME = 1.0f;

    public void PlayClip()
    {
        SoundManager.Instance.PlaySoundEffect(_clipCollection.GetRandomizedClipSettings(), out _linkedAudioSource, null);
    }

    public void StopClip()
    {
        if(_linkedAudioSource != null)
        {
            if(_easeCoroutine != null)
            {
                StopCoroutine(_easeCoroutine);
                _easeCoroutine = null;
            }
            SoundManager.Instance.CleanUpAudioSource(_linkedAudioSource, _clipCollection.CurrentSettings);
            _linkedAudioSource = null;
        }
    }

    private void Update()
    {
        if(_linkedAudioSource == null)
            return;

        _updateTime += Time.deltaTime;

        if(_updateTime < _easeDuration)
            return;
        _updateTime = 0;

        float targetVolume = MAXIMUM_VOLUME;
        if(_pinConnector != null)   targetVolume = ConvertToVolume(_pinConnector .MovementSpeed);
        // If both references are set, the held object's speed overrides the pin connector's.
        if(_playerHold != null)     targetVolume = ConvertToVolume(_playerHold  .MovementSpeed);

        // Each ease lasts _easeDuration, the same interval as the timer, so one ease follows
        // another toward each new target.
        _easeCoroutine = StartCoroutine(EaseVolume(targetVolume));
    }

    private float ConvertToVolume(float speed)
    {
        // Speed is scaled against _maxDragSpeed: with the default 25, a speed of 10 gives 0.4, and
        // any speed of 25 or more gives full volume.
        speed /= _maxDragSpeed;

        return Mathf.Clamp(speed, MINIMUM_VOLUME, MAXIMUM_VOLUME);
    }

    private IEnumerator EaseVolume(float targetVolume)
    {
        float initialVolume = _linkedAudioSource.volume;
        float elapsed = 0;
        while(elapsed < _easeDuration)
        {
            elapsed += Time.deltaTime;
            float volume = Mathf.Lerp(initialVolume, targetVolume, elapsed / _easeDuration);

            // If the link is cleared while easing, the coroutine ends without touching the volume.
            if(_linkedAudioSource == null)
            {
                _easeCoroutine = null;
                yield break;                
            }

            _linkedAudioSource.volume = volume;
            yield return null;
        }

        _easeCoroutine = null;
    }
}
