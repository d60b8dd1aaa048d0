// Stand-in for UnityEngine.Video: a VideoClip has a length; a VideoPlayer prepares on the next frame, plays for the clip's length in loop time, then raises loopPointReached.
using System;

namespace UnityEngine.Video
{
    public enum VideoRenderMode { CameraFarPlane = 0 }
    public enum VideoAudioOutputMode { None = 0, AudioSource = 1, Direct = 2 }
    public enum VideoSource { VideoClip = 0 }
    public enum VideoTimeUpdateMode { GameTime = 1 }

    /// <summary>A video asset: no frames, only its length (hosts set it) and nominal frame rate.</summary>
    public sealed class VideoClip : Object
    {
        [SerializeField] private double _length;
        [SerializeField] private double _frameRate = 30.0;

        /// <summary>Seconds the clip plays for (settable here so that hosts can make one).</summary>
        public double length { get { return _length; } set { _length = Math.Max(0.0, value); } }
        public double frameRate { get { return _frameRate; } set { _frameRate = value; } }
    }

    /// <summary>
    /// Prepare completes on the next frame (a missing clip counts as an empty one); Play plays for
    /// the clip's length at playbackSpeed, then raises loopPointReached and stops, or wraps round
    /// when isLooping. Stop, a new clip, disabling or destroying it ends playback.
    /// </summary>
    public sealed class VideoPlayer : Behaviour, ITimedPlayback
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);

        [SerializeField] private VideoClip _clip;
        [SerializeField] private VideoSource _source;
        [SerializeField] private bool _playOnAwake = true;
        [SerializeField] private bool _isLooping;
        [SerializeField] private float _playbackSpeed = 1f;
        [SerializeField] private VideoRenderMode _renderMode = VideoRenderMode.CameraFarPlane;
        [SerializeField] private VideoAudioOutputMode _audioOutputMode = VideoAudioOutputMode.Direct;
        [SerializeField] private VideoTimeUpdateMode _timeUpdateMode = VideoTimeUpdateMode.GameTime;
        [SerializeField] private RenderTexture _targetTexture;
        [SerializeField] private AudioSource[] _targetAudioSources = new AudioSource[1];

        private bool _preparing;
        private bool _prepared;
        private bool _playRequested;
        private bool _playing;
        private bool _paused;
        private bool _startedPending;
        private double _time;

        public event EventHandler prepareCompleted;
        public event EventHandler started;
        public event EventHandler loopPointReached;
        public event EventHandler seekCompleted;
        public event ErrorEventHandler errorReceived;
        public event FrameReadyEventHandler frameReady;

        public VideoClip clip
        {
            get { return _clip; }
            set
            {
                if (ReferenceEquals(_clip, value)) return;
                _clip = value;
                ResetPlayback();
            }
        }

        public bool playOnAwake { get { return _playOnAwake; } set { _playOnAwake = value; } }
        public VideoRenderMode renderMode { get { return _renderMode; } set { _renderMode = value; } }
        public VideoAudioOutputMode audioOutputMode { get { return _audioOutputMode; } set { _audioOutputMode = value; } }
        public RenderTexture targetTexture { get { return _targetTexture; } set { _targetTexture = value; } }

        public bool isPrepared { get { return _prepared; } }
        public bool isPlaying { get { return _playing && !_paused && !_destroyed && isActiveAndEnabled; } }

        /// <summary>The length of what is to be played: the clip's length, 0 without a clip.</summary>
        public double length { get { return _source == VideoSource.VideoClip && _clip != null ? _clip.length : 0.0; } }
        public float frameRate { get { return _clip != null ? (float)_clip.frameRate : 0f; } }

        public double time
        {
            get { return _time; }
            set
            {
                // The seek completes at once here, so seekCompleted is raised inside the setter,
                // unlike Unity, which seeks in the background and raises it later.
                _time = Math.Max(0.0, Math.Min(value, length));
                seekCompleted?.Invoke(this);
            }
        }

        public long frame
        {
            get { return (long)(_time * frameRate); }
            set { time = frameRate > 0f ? value / (double)frameRate : 0.0; }
        }

        public void SetTargetAudioSource(ushort trackIndex, AudioSource source)
        {
            if (trackIndex >= _targetAudioSources.Length) Array.Resize(ref _targetAudioSources, trackIndex + 1);
            _targetAudioSources[trackIndex] = source;
        }

        public void Prepare()
        {
            if (_prepared || _preparing) return;
            if (!isActiveAndEnabled)
            {
                errorReceived?.Invoke(this, "Cannot prepare a disabled VideoPlayer.");
                return;
            }
            _preparing = true;
            PlaybackTicker.Add(this);
        }

        public void Play()
        {
            if (!isActiveAndEnabled) return;
            if (_paused)
            {
                _paused = false;
                return;
            }
            if (_playing) return;
            _playRequested = true;
            if (_prepared) StartPlaying();
            else Prepare();
        }

        public void Stop()
        {
            _playing = false;
            _paused = false;
            _playRequested = false;
            _preparing = false;
            _prepared = false;
            _startedPending = false;
            _time = 0.0;
        }

        private void ResetPlayback()
        {
            bool wasPlaying = _playing;
            Stop();
            if (wasPlaying) Play();
        }

        private void StartPlaying()
        {
            _playRequested = false;
            _playing = true;
            _paused = false;
            _startedPending = true;
            PlaybackTicker.Add(this);
        }

        private double DeltaTime()
        {
            return (_timeUpdateMode == VideoTimeUpdateMode.GameTime ? Time.deltaTime : Time.unscaledDeltaTime) * (double)_playbackSpeed;
        }

        bool ITimedPlayback.Advance()
        {
            if (_destroyed) return false;
            if (!isActiveAndEnabled)
            {
                Stop();
                return false;
            }
            if (_preparing)
            {
                _preparing = false;
                _prepared = true;
                prepareCompleted?.Invoke(this);
                if (_playRequested && _prepared) StartPlaying();
                return true;
            }
            if (!_playing) return false;
            if (_paused) return true;
            if (_startedPending)
            {
                _startedPending = false;
                started?.Invoke(this);
                if (!_playing) return false;
            }
            _time += DeltaTime();
            // frameReady is raised on every advance in this stub, unlike Unity, which raises it
            // only while sendFrameReadyEvents is true, a property this stub lacks.
            frameReady?.Invoke(this, frame);
            double end = length;
            if (_time >= end - 1E-6)
            {
                if (_isLooping && end > 0.0)
                {
                    _time %= end;
                    loopPointReached?.Invoke(this);
                }
                else
                {
                    _playing = false;
                    _time = end;
                    loopPointReached?.Invoke(this);
                }
            }
            return _playing || _preparing;
        }
    }
}
