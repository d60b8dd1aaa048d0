// Stand-in for UnityEngine's audio: AudioClip (a length), AudioSource (a clip "plays" for its length in loop time), AudioMixer/AudioMixerGroup (parameters held).
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    /// <summary>A sound asset: no samples, only its length. Hosts make one with AudioClip.Create.</summary>
    public sealed class AudioClip : Object
    {
        [SerializeField] private int _samples;
        [SerializeField] private int _channels = 1;
        [SerializeField] private int _frequency = 44100;

        public float length { get { return _frequency > 0 ? (float)_samples / _frequency : 0f; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (channels <= 0) throw new ArgumentException("Number of channels must be greater than zero.");
            if (frequency <= 0) throw new ArgumentException("Frequency must be greater than zero.");
            return new AudioClip { name = name, _samples = lengthSamples, _channels = channels, _frequency = frequency };
        }
    }

    /// <summary>
    /// Plays a clip for its length (divided by the pitch) in loop time, then isPlaying turns false;
    /// a looping source plays until stopped. Disabling the source stops it, as in Unity.
    /// </summary>
    public sealed class AudioSource : Behaviour, ITimedPlayback
    {
        [SerializeField] private AudioClip _clip;
        [SerializeField] private AudioMixerGroup _outputAudioMixerGroup;
        [SerializeField] private float _volume = 1f;
        [SerializeField] private float _pitch = 1f;
        [SerializeField] private bool _loop;
        [SerializeField] private bool _playOnAwake = true;

        private bool _playing;
        private bool _paused;
        private float _time;
        private float _delay;
        private readonly List<float> _oneShots = new List<float>();

        public AudioClip clip
        {
            get { return _clip; }
            set
            {
                if (ReferenceEquals(_clip, value)) return;
                _clip = value;
                _playing = false;
                _paused = false;
                _time = 0f;
            }
        }

        public AudioMixerGroup outputAudioMixerGroup { get { return _outputAudioMixerGroup; } set { _outputAudioMixerGroup = value; } }
        public float volume { get { return _volume; } set { _volume = Mathf.Clamp01(value); } }
        public float pitch { get { return _pitch; } set { _pitch = Mathf.Clamp(value, -3f, 3f); } }
        public bool loop { get { return _loop; } set { _loop = value; } }
        public bool playOnAwake { get { return _playOnAwake; } set { _playOnAwake = value; } }

        /// <summary>True while the clip or a one-shot plays (a paused source is not playing).</summary>
        public bool isPlaying { get { return !_destroyed && isActiveAndEnabled && !_paused && (_playing || _oneShots.Count > 0); } }

        public void Play()
        {
            if (_clip == null || !isActiveAndEnabled)
            {
                if (!isActiveAndEnabled) Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            _playing = true;
            _paused = false;
            _time = 0f;
            _delay = 0f;
            PlaybackTicker.Add(this);
        }

        public void Stop()
        {
            _playing = false;
            _paused = false;
            _time = 0f;
            _oneShots.Clear();
        }

        bool ITimedPlayback.Advance()
        {
            if (_destroyed)
            {
                return false;
            }
            if (!isActiveAndEnabled)
            {
                Stop();
                return false;
            }
            if (_paused) return true;
            float dt = Time.unscaledDeltaTime;
            for (int i = _oneShots.Count - 1; i >= 0; i--)
            {
                _oneShots[i] -= dt;
                if (_oneShots[i] <= 1E-5f) _oneShots.RemoveAt(i);
            }
            if (_playing)
            {
                if (_delay > 0f)
                {
                    _delay -= dt;
                }
                else if (_clip == null)
                {
                    _playing = false;
                }
                else
                {
                    float length = _clip.length;
                    _time += dt * Math.Abs(_pitch);
                    if (_time >= length - 1E-5f)
                    {
                        if (_loop && length > 0f)
                        {
                            _time %= length;
                        }
                        else if (!_loop)
                        {
                            _playing = false;
                            _time = 0f;
                        }
                    }
                }
            }
            return _playing || _oneShots.Count > 0;
        }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>A mixer's exposed parameters are held: SetFloat keeps a value, GetFloat gives it back (0 dB before any set).</summary>
    public class AudioMixer : Object
    {
        [SerializeField] private List<string> _parameterNames = new List<string>();
        [SerializeField] private List<float> _parameterValues = new List<float>();

        /// <summary>
        /// Any non-empty name is added on first use, so every non-empty name returns true; Unity's
        /// SetFloat returns false for a name that is not an exposed parameter.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            if (string.IsNullOrEmpty(name)) return false;
            int i = _parameterNames.IndexOf(name);
            if (i < 0)
            {
                _parameterNames.Add(name);
                _parameterValues.Add(value);
            }
            else
            {
                _parameterValues[i] = value;
            }
            return true;
        }

        /// <summary>
        /// A name that was never set gives 0 and still returns true here; Unity's GetFloat returns
        /// false when the exposed parameter is not found.
        /// </summary>
        public bool GetFloat(string name, out float value)
        {
            int i = string.IsNullOrEmpty(name) ? -1 : _parameterNames.IndexOf(name);
            value = i >= 0 ? _parameterValues[i] : 0f;
            return !string.IsNullOrEmpty(name);
        }
    }

    public class AudioMixerGroup : Object
    {
        [SerializeField] private AudioMixer _audioMixer;

        public AudioMixer audioMixer { get { return _audioMixer; } set { _audioMixer = value; } }
    }
}
