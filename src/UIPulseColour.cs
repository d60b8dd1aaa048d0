/*
 * Pulses each listed image between the colour captured in Awake and the colour at the same index
 * in _coloursToPulseTo, looping through rise, hold, fall and hold phases. StopPulsing swaps the
 * loop for a one-shot ease back to the originals, and StopPulsingImmediate restores them at once.
 * _easeOutGeneration lets a later stop end an older ease-out.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIPulseColour : MonoBehaviour
{
    [SerializeField] private List<Image> _imagesToPulse = new List<Image>();
    [SerializeField] private List<Color> _coloursToPulseTo = new List<Color>();

    [SerializeField] private float _timeToReachPulseColour = 1f;
    [SerializeField] private float _timeToStayAtPulseColour = 0.25f;
    [SerializeField] private float _timeToReturnToNormal = 0.75f;
    [SerializeField] private float _timeToStayAtNormal = 0.25f;

    [SerializeField] private float _pulseInterruptEaseOutTime = 0.5f;

    private Coroutine _runningPulseRoutine = null;
    private int _easeOutGeneration = 0;
    /// <summary>
    /// Filled once in Awake and index-matched to _imagesToPulse.
    /// </summary>
    private List<Color> _originalColours = new List<Color>();

    private void Awake()
    {
        foreach (var image in _imagesToPulse)
        {
            _originalColours.Add(image.color);
        }
    }

    public void StartPulsing()
    {
        // Also returns while an ease-out is running, since that routine is stored here too.
        if (_runningPulseRoutine != null)
        {
            return;
        }

        _runningPulseRoutine = StartCoroutine(PulseRoutine());
    }

    public void StopPulsing()
    {
        if (_runningPulseRoutine == null)
        {
            return;
        }

        StopCoroutine(_runningPulseRoutine);
        // Bumping the generation makes any earlier ease-out quit at its next frame.
        ++_easeOutGeneration;
        _runningPulseRoutine = CoroutineAssistant.AssistCoroutine(EaseOutRoutine());
    }

    public void StopPulsingImmediate()
    {
        if (_runningPulseRoutine == null)
        {
            return;
        }

        StopCoroutine(_runningPulseRoutine);
        ++_easeOutGeneration;
        _runningPulseRoutine = null;

        for (int i = 0; i < _imagesToPulse.Count; ++i)
        {
            _imagesToPulse[i].color = _originalColours[i];
        }
    }

    private System.Collections.IEnumerator PulseRoutine()
    {
        // Starts one frame in, so the first lerp is not at exactly zero.
        float elapsed = Time.deltaTime;
        while (true)
        {
            // glow up
            while (elapsed <= _timeToReachPulseColour)
            {
                for (int i = 0; i < _imagesToPulse.Count; ++i)
                {
                    _imagesToPulse[i].color = Color.Lerp(_originalColours[i], _coloursToPulseTo[i], elapsed / _timeToReachPulseColour);
                }

                yield return null;
                elapsed += Time.deltaTime;
            }

            // Overshoot carries into the next phase: with a 1 s rise ending at 1.02 s, the fall
            // starts at 0.02 s; the holds do not add to elapsed.
            elapsed -= _timeToReachPulseColour;
            yield return new WaitForSeconds(_timeToStayAtPulseColour);

            // glow down
            while (elapsed <= _timeToReturnToNormal)
            {
                for (int i = 0; i < _imagesToPulse.Count; ++i)
                {
                    _imagesToPulse[i].color = Color.Lerp(_coloursToPulseTo[i], _originalColours[i], elapsed / _timeToReturnToNormal);
                }

                yield return null;
                elapsed += Time.deltaTime;
            }

            elapsed -= _timeToReturnToNormal;
            yield return new WaitForSeconds(_timeToStayAtNormal);
        }
    }

    private System.Collections.IEnumerator EaseOutRoutine()
    {
        // glow down
        int generation = _easeOutGeneration;
        float elapsed = Time.deltaTime;
        while (elapsed <= _pulseInterruptEaseOutTime)
        {
            for (int i = 0; i < _imagesToPulse.Count; ++i)
            {
                // Runs from the full pulse colours back to the originals over
                // _pulseInterruptEaseOutTime.
                _imagesToPulse[i].color = Color.Lerp(_coloursToPulseTo[i], _originalColours[i], elapsed / _pulseInterruptEaseOutTime);
            }

            yield return null;
            // A newer stop has taken over _runningPulseRoutine, so it is left untouched.
            if (generation != _easeOutGeneration)
            {
                yield break;
            }
            elapsed += Time.deltaTime;
        }

        // Clearing the handle lets StartPulsing start a new pulse.
        _runningPulseRoutine = null;
    }
}
