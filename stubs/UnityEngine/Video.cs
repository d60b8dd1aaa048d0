// Stand-in for UnityEngine.Video: a VideoClip has a length; a VideoPlayer prepares on the next frame, plays for the clip's length in loop time, then raises loopPointReached.
using System;

namespace UnityEngine.Video
{
    public enum VideoRenderMode { CameraFarPlane = 0, CameraNearPlane = 1, RenderTexture = 2, MaterialOverride = 3, APIOnly = 4 }
    public enum VideoAudioOutputMode { None = 0, AudioSource = 1, Direct = 2, APIOnly = 3 }
    public enum VideoSource { VideoClip = 0, Url = 1 }
    public enum VideoAspectRatio { NoScaling = 0, FitVertically = 1, FitHorizontally = 2, FitInside = 3, FitOutside = 4, Stretch = 5 }
    public enum VideoTimeUpdateMode { DSPTime = 0, GameTime = 1, UnscaledGameTime = 2 }

    /// <summary>A video asset: no frames, only its length (hosts set it) and nominal frame rate.</summary>
    public sealed class VideoClip : Object
    {
        [SerializeField] private double _length;
        [SerializeField] private double _frameRate = 30.0;
        [SerializeField] private uint _width = 1920;
        [SerializeField] private uint _height = 1080;
        [SerializeField] private string _originalPath = "";

        /// <summary>Seconds the clip plays for (settable here so that hosts can make one).</summary>
        public double length { get { return _length; } set { _length = Math.Max(0.0, value); } }
        public double frameRate { get { return _frameRate; } set { _frameRate = value; } }
        public ulong frameCount { get { return (ulong)Math.Round(_length * _frameRate); } }
        public uint width { get { return _width; } set { _width = value; } }
        public uint height { get { return _height; } set { _height = value; } }
        public string originalPath { get { return _originalPath; } set { _originalPath = value ?? ""; } }
        public ushort audioTrackCount { get { return 1; } }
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
        public delegate void TimeEventHandler(VideoPlayer source, double seconds);

        [SerializeField] private VideoClip _clip;
        [SerializeField] private string _url = "";
        [SerializeField] private VideoSource _source;
        [SerializeField] private bool _playOnAwake = true;
        [SerializeField] private bool _isLooping;
        [SerializeField] private bool _waitForFirstFrame = true;
        [SerializeField] private bool _skipOnDrop = true;
        [SerializeField] private float _playbackSpeed = 1f;
        [SerializeField] private VideoRenderMode _renderMode = VideoRenderMode.CameraFarPlane;
        [SerializeField] private VideoAudioOutputMode _audioOutputMode = VideoAudioOutputMode.Direct;
        [SerializeField] private VideoAspectRatio _aspectRatio = VideoAspectRatio.FitHorizontally;
        [SerializeField] private VideoTimeUpdateMode _timeUpdateMode = VideoTimeUpdateMode.GameTime;
        [SerializeField] private RenderTexture _targetTexture;
        [SerializeField] private Camera _targetCamera;
        [SerializeField] private float _targetCameraAlpha = 1f;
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

        public string url
        {
            get { return _url; }
            set
            {
                _url = value ?? "";
                if (_source == VideoSource.Url) ResetPlayback();
            }
        }

        public VideoSource source { get { return _source; } set { _source = value; } }
        public bool playOnAwake { get { return _playOnAwake; } set { _playOnAwake = value; } }
        public bool isLooping { get { return _isLooping; } set { _isLooping = value; } }
        public bool waitForFirstFrame { get { return _waitForFirstFrame; } set { _waitForFirstFrame = value; } }
        public bool skipOnDrop { get { return _skipOnDrop; } set { _skipOnDrop = value; } }
        public float playbackSpeed { get { return _playbackSpeed; } set { _playbackSpeed = Math.Max(0f, value); } }
        public VideoRenderMode renderMode { get { return _renderMode; } set { _renderMode = value; } }
        public VideoAudioOutputMode audioOutputMode { get { return _audioOutputMode; } set { _audioOutputMode = value; } }
        public VideoAspectRatio aspectRatio { get { return _aspectRatio; } set { _aspectRatio = value; } }
        public VideoTimeUpdateMode timeUpdateMode { get { return _timeUpdateMode; } set { _timeUpdateMode = value; } }
        public RenderTexture targetTexture { get { return _targetTexture; } set { _targetTexture = value; } }
        public Camera targetCamera { get { return _targetCamera; } set { _targetCamera = value; } }
        public float targetCameraAlpha { get { return _targetCameraAlpha; } set { _targetCameraAlpha = Mathf.Clamp01(value); } }

        public bool isPrepared { get { return _prepared; } }
        public bool isPlaying { get { return _playing && !_paused && !_destroyed && isActiveAndEnabled; } }
        public bool isPaused { get { return _paused; } }
        public bool canSetTime { get { return true; } }
        public bool canSetPlaybackSpeed { get { return true; } }
        public ushort audioTrackCount { get { return 1; } }

        /// <summary>The length of what is to be played: the clip's length, 0 without a clip.</summary>
        public double length { get { return _source == VideoSource.VideoClip && _clip != null ? _clip.length : 0.0; } }
        public ulong frameCount { get { return _clip != null ? _clip.frameCount : 0UL; } }
        public float frameRate { get { return _clip != null ? (float)_clip.frameRate : 0f; } }

        public double time
        {
            get { return _time; }
            set
            {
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

        public AudioSource GetTargetAudioSource(ushort trackIndex)
        {
            return trackIndex < _targetAudioSources.Length ? _targetAudioSources[trackIndex] : null;
        }

        public void EnableAudioTrack(ushort trackIndex, bool enabled) { }
        public void SetDirectAudioVolume(ushort trackIndex, float volume) { }
        public void SetDirectAudioMute(ushort trackIndex, bool mute) { }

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

        public void Pause()
        {
            if (!_playing) Play();
            _paused = true;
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

        public void StepForward()
        {
            if (frameRate > 0f) time = _time + 1.0 / frameRate;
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
