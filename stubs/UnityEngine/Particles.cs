// Stand-in for UnityEngine.ParticleSystem: no particles are drawn; a system plays for its duration (or until stopped when looping) and stays alive for the particles' lifetime after.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemCustomData { Custom1 = 0, Custom2 = 1 }
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }

    /// <summary>
    /// Play starts emitting; a non-looping system stops emitting after main.duration; once it
    /// stopped emitting it is alive for main.startLifetime more seconds. playOnAwake starts it on
    /// the first frame it is active.
    /// </summary>
    public sealed class ParticleSystem : Component, ITimedPlayback
    {
        [Serializable]
        public struct MinMaxCurve
        {
            [SerializeField] private ParticleSystemCurveMode m_Mode;
            [SerializeField] private float m_ConstantMin;
            [SerializeField] private float m_ConstantMax;
            [SerializeField] private float m_CurveMultiplier;
            [SerializeField] private AnimationCurve m_CurveMin;
            [SerializeField] private AnimationCurve m_CurveMax;

            public MinMaxCurve(float constant)
            {
                m_Mode = ParticleSystemCurveMode.Constant;
                m_ConstantMin = constant;
                m_ConstantMax = constant;
                m_CurveMultiplier = 1f;
                m_CurveMin = null;
                m_CurveMax = null;
            }

            public MinMaxCurve(float min, float max) : this(max)
            {
                m_Mode = ParticleSystemCurveMode.TwoConstants;
                m_ConstantMin = min;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve) : this(multiplier)
            {
                m_Mode = ParticleSystemCurveMode.Curve;
                m_CurveMax = curve;
            }

            public ParticleSystemCurveMode mode { get { return m_Mode; } set { m_Mode = value; } }
            public float constant { get { return m_ConstantMax; } set { m_ConstantMax = value; } }
            public float constantMin { get { return m_ConstantMin; } set { m_ConstantMin = value; } }
            public float constantMax { get { return m_ConstantMax; } set { m_ConstantMax = value; } }
            public float curveMultiplier { get { return m_CurveMultiplier; } set { m_CurveMultiplier = value; } }
            public AnimationCurve curve { get { return m_CurveMax; } set { m_CurveMax = value; } }

            public float Evaluate(float time) { return Evaluate(time, 1f); }

            public float Evaluate(float time, float lerpFactor)
            {
                switch (m_Mode)
                {
                    case ParticleSystemCurveMode.TwoConstants:
                        return Mathf.Lerp(m_ConstantMin, m_ConstantMax, lerpFactor);
                    case ParticleSystemCurveMode.Curve:
                    case ParticleSystemCurveMode.TwoCurves:
                        return (m_CurveMax != null ? m_CurveMax.Evaluate(time) : 0f) * m_CurveMultiplier;
                    default:
                        return m_ConstantMax;
                }
            }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        /// <summary>The main module: a view onto the system's settings (changes write through, as in Unity).</summary>
        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system) { _system = system; }

            public bool loop { get { return _system._loop; } set { _system._loop = value; } }
            public float duration { get { return _system._duration; } set { _system._duration = Math.Max(0.05f, value); } }
            public MinMaxCurve startLifetime { get { return _system._startLifetime; } set { _system._startLifetime = value; } }
            public float startLifetimeMultiplier { get { return _system._startLifetime.constant; } set { var c = _system._startLifetime; c.constant = value; _system._startLifetime = c; } }
            public MinMaxCurve startDelay { get { return _system._startDelay; } set { _system._startDelay = value; } }
            public MinMaxCurve startSpeed { get { return _system._startSpeed; } set { _system._startSpeed = value; } }
            public MinMaxCurve startSize { get { return _system._startSize; } set { _system._startSize = value; } }
            public Color startColor { get { return _system._startColor; } set { _system._startColor = value; } }
            public float simulationSpeed { get { return _system._simulationSpeed; } set { _system._simulationSpeed = value; } }
            public bool playOnAwake { get { return _system._playOnAwake; } set { _system._playOnAwake = value; } }
            public int maxParticles { get { return _system._maxParticles; } set { _system._maxParticles = value; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return _system._simulationSpace; } set { _system._simulationSpace = value; } }
            public bool useUnscaledTime { get { return _system._useUnscaledTime; } set { _system._useUnscaledTime = value; } }
        }

        /// <summary>The custom data module: the values set per stream and component are held.</summary>
        public struct CustomDataModule
        {
            private readonly ParticleSystem _system;

            internal CustomDataModule(ParticleSystem system) { _system = system; }

            public bool enabled { get { return _system._customDataEnabled; } set { _system._customDataEnabled = value; } }

            public void SetVector(ParticleSystemCustomData stream, int component, MinMaxCurve curve)
            {
                _system._customData[((int)stream * 4) + Mathf.Clamp(component, 0, 3)] = curve;
            }

            public MinMaxCurve GetVector(ParticleSystemCustomData stream, int component)
            {
                return _system._customData.TryGetValue(((int)stream * 4) + Mathf.Clamp(component, 0, 3), out MinMaxCurve c) ? c : new MinMaxCurve(0f);
            }
        }

        /// <summary>The emission module: enabled and rate are held.</summary>
        public struct EmissionModule
        {
            private readonly ParticleSystem _system;

            internal EmissionModule(ParticleSystem system) { _system = system; }

            public bool enabled { get { return _system._emissionEnabled; } set { _system._emissionEnabled = value; } }
            public MinMaxCurve rateOverTime { get { return _system._rateOverTime; } set { _system._rateOverTime = value; } }
        }

        [SerializeField] private bool _loop = true;
        [SerializeField] private float _duration = 5f;
        [SerializeField] private MinMaxCurve _startLifetime = new MinMaxCurve(5f);
        [SerializeField] private MinMaxCurve _startDelay = new MinMaxCurve(0f);
        [SerializeField] private MinMaxCurve _startSpeed = new MinMaxCurve(5f);
        [SerializeField] private MinMaxCurve _startSize = new MinMaxCurve(1f);
        [SerializeField] private Color _startColor = Color.white;
        [SerializeField] private float _simulationSpeed = 1f;
        [SerializeField] private bool _playOnAwake = true;
        [SerializeField] private int _maxParticles = 1000;
        [SerializeField] private ParticleSystemSimulationSpace _simulationSpace;
        [SerializeField] private bool _useUnscaledTime;
        [SerializeField] private bool _customDataEnabled;
        [SerializeField] private Dictionary<int, MinMaxCurve> _customData = new Dictionary<int, MinMaxCurve>();
        [SerializeField] private bool _emissionEnabled = true;
        [SerializeField] private MinMaxCurve _rateOverTime = new MinMaxCurve(10f);

        private bool _awakeHandled;
        private bool _emitting;
        private bool _paused;
        private float _time;
        private float _aliveFor;

        public ParticleSystem()
        {
            PlaybackTicker.Add(this);
        }

        public MainModule main { get { return new MainModule(this); } }
        public CustomDataModule customData { get { return new CustomDataModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }

        public bool isPlaying { get { return (_emitting || _aliveFor > 0f) && !_paused; } }
        public bool isEmitting { get { return _emitting && !_paused; } }
        public bool isStopped { get { return !_emitting && _aliveFor <= 0f && !_paused; } }
        public bool isPaused { get { return _paused; } }
        public int particleCount { get { return isPlaying || _paused ? 1 : 0; } }

        public float time
        {
            get { return _time; }
            set { _time = Math.Max(0f, value); }
        }

        public void Play() { Play(true); }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren)) system.PlaySelf();
        }

        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem system in Systems(withChildren)) system.StopSelf(stopBehavior);
        }

        public void Pause() { Pause(true); }

        public void Pause(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                if (system._emitting || system._aliveFor > 0f) system._paused = true;
            }
        }

        public void Clear() { Clear(true); }

        public void Clear(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                if (!system._emitting) system._aliveFor = 0f;
            }
        }

        public bool IsAlive() { return IsAlive(true); }

        public bool IsAlive(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                if (system._emitting || system._aliveFor > 0f) return true;
            }
            return false;
        }

        public void Emit(int count)
        {
            if (count <= 0) return;
            _aliveFor = Math.Max(_aliveFor, _startLifetime.constantMax);
            PlaybackTicker.Add(this);
        }

        public void Simulate(float t) { Simulate(t, true, true); }

        public void Simulate(float t, bool withChildren, bool restart)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                if (restart) system._time = 0f;
                system._paused = true;
                system.Step(t);
            }
        }

        private IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            if (!withChildren || gameObject == null) return new[] { this };
            return gameObject.GetComponentsInChildren<ParticleSystem>(true);
        }

        private void PlaySelf()
        {
            _awakeHandled = true;
            if (_paused)
            {
                _paused = false;
                return;
            }
            if (_emitting) return;
            _emitting = true;
            _time = 0f;
            _aliveFor = 0f;
            PlaybackTicker.Add(this);
        }

        private void StopSelf(ParticleSystemStopBehavior behavior)
        {
            _paused = false;
            if (_emitting) _aliveFor = behavior == ParticleSystemStopBehavior.StopEmittingAndClear ? 0f : _startLifetime.constantMax;
            else if (behavior == ParticleSystemStopBehavior.StopEmittingAndClear) _aliveFor = 0f;
            _emitting = false;
            _time = 0f;
        }

        private void Step(float dt)
        {
            if (_emitting)
            {
                _time += dt;
                float total = _duration + _startDelay.constantMax;
                if (!_loop && _time >= total - 1E-5f)
                {
                    _emitting = false;
                    _aliveFor = _startLifetime.constantMax;
                }
            }
            else if (_aliveFor > 0f)
            {
                _aliveFor -= dt;
                if (_aliveFor < 1E-5f) _aliveFor = 0f;
            }
        }

        bool ITimedPlayback.Advance()
        {
            if (_destroyed) return false;
            if (gameObject == null) return true;
            if (!_awakeHandled)
            {
                if (!gameObject.activeInHierarchy) return true;
                _awakeHandled = true;
                if (_playOnAwake) PlaySelf();
                return _emitting;
            }
            if (!gameObject.activeInHierarchy)
            {
                StopSelf(ParticleSystemStopBehavior.StopEmittingAndClear);
                _awakeHandled = false;
                return true;
            }
            if (_paused) return true;
            Step((_useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime) * _simulationSpeed);
            return _emitting || _aliveFor > 0f;
        }
    }
}
