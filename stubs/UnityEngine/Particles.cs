// Stand-in for UnityEngine.ParticleSystem: no particles are drawn; a system plays for its duration (or until stopped when looping) and stays alive for the particles' lifetime after.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemCustomData { Custom1 = 0 }
    public enum ParticleSystemCurveMode { Constant = 0 }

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

            public float constantMax { get { return m_ConstantMax; } set { m_ConstantMax = value; } }
        }

        /// <summary>The main module: a view onto the system's settings (changes write through, as in Unity).</summary>
        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system) { _system = system; }

            public bool loop { get { return _system._loop; } set { _system._loop = value; } }
        }

        /// <summary>The custom data module: the values set per stream and component are held.</summary>
        public struct CustomDataModule
        {
            private readonly ParticleSystem _system;

            internal CustomDataModule(ParticleSystem system) { _system = system; }

            public void SetVector(ParticleSystemCustomData stream, int component, MinMaxCurve curve)
            {
                _system._customData[((int)stream * 4) + Mathf.Clamp(component, 0, 3)] = curve;
            }
        }

        [SerializeField] private bool _loop = true;
        [SerializeField] private float _duration = 5f;
        [SerializeField] private MinMaxCurve _startLifetime = new MinMaxCurve(5f);
        [SerializeField] private MinMaxCurve _startDelay = new MinMaxCurve(0f);
        [SerializeField] private float _simulationSpeed = 1f;
        [SerializeField] private bool _playOnAwake = true;
        [SerializeField] private bool _useUnscaledTime;
        [SerializeField] private Dictionary<int, MinMaxCurve> _customData = new Dictionary<int, MinMaxCurve>();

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

        public void Play() { Play(true); }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren)) system.PlaySelf();
        }

        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem system in Systems(withChildren)) system.StopSelf(stopBehavior);
        }

        public bool IsAlive() { return IsAlive(true); }

        public bool IsAlive(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                // Liveness here is a timer, not a particle count. Once emission ends, the system
                // counts as alive for exactly startLifetime.constantMax seconds, even if nothing
                // was emitted. Unity's IsAlive is true only while particles remain or more will be
                // emitted.
                if (system._emitting || system._aliveFor > 0f) return true;
            }
            return false;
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
