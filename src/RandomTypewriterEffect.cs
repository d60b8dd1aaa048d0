/*
 * Plays typing sounds at a random rhythm. StartTypewriterEffect picks one main delay for the whole
 * run. Each cycle starts a sound coroutine that waits its own random delay before playing, then
 * waits the main delay and starts the next cycle as a new coroutine. StopTypewriterEffect stops
 * the latest cycle, which ends the chain.
 */
using PixelCrushers.DialogueSystem.SequencerCommands;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RandomTypewriterEffect : MonoBehaviour
{
    [SerializeField]
    private AudioClipCollection _clipCollection;

    [SerializeField]
    private float _minMainDelay = 0.1f;
    [SerializeField]
    private float _maxMainDelay = 0.16f;

    [SerializeField]
    private float _minSfxDelay = 0;
    [SerializeField]
    private float _maxSfxDelay = 0.5f;

    private Coroutine _typewriterCoroutine;
    private float _mainDelay;

    private void OnValidate()
    {
        _minMainDelay = Mathf.Clamp(_minMainDelay, 0, _maxMainDelay);
        _minSfxDelay = Mathf.Clamp(_minSfxDelay, 0, _maxSfxDelay);
    }

    public void StartTypewriterEffect()
    {
        _mainDelay = Random.Range(_minMainDelay, _maxMainDelay);

        // Stored so that stopping can target it; each new cycle overwrites it.
        _typewriterCoroutine = StartCoroutine(PlayTypewriterEffect());
    }

    private IEnumerator PlayTypewriterEffect()
    {
        StartCoroutine(PlayTypewriterSoundEffect());

        yield return new WaitForSeconds(_mainDelay);
        // With a main delay of 0.1 and sound delays of up to 0.5, several sound coroutines can be
        // pending at once; stopping the chain does not cancel them, so sounds already scheduled
        // still play.
        _typewriterCoroutine = StartCoroutine(PlayTypewriterEffect());
    }

    private IEnumerator PlayTypewriterSoundEffect()
    {
        float sfxDelay = Random.Range(_minSfxDelay, _maxSfxDelay);
        yield return new WaitForSeconds(sfxDelay);

        SoundManager.Instance.PlaySoundEffect(_clipCollection.GetRandomizedClipSettings());
    }

    public void StopTypewriterEffect()
    {
        if(_typewriterCoroutine != null)
        {
            StopCoroutine(_typewriterCoroutine);
            _typewriterCoroutine = null;
        }
    }
}
