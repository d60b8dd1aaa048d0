// Stand-in for DOTween's Tween, Tweener and Core.TweenerCore: a timeline of loops advanced by the frame loop, with DOTween's callback order.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening.Core
{
    public abstract class ABSSequentiable
    {
        internal TweenCallback onStart;
    }
}

namespace DG.Tweening
{
    /// <summary>A Tweener or a Sequence. Its position runs from 0 to duration * loops, after its delay.</summary>
    public abstract class Tween : ABSSequentiable
    {
        public float timeScale = 1f;
        public object id;
        public object target;
        public TweenCallback onPlay;
        public TweenCallback onPause;
        public TweenCallback onUpdate;
        public TweenCallback onStepComplete;
        public TweenCallback onComplete;
        public TweenCallback onKill;

        internal float duration;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal float delay;
        internal float elapsedDelay;
        internal bool delayComplete = true;
        internal bool isIndependentUpdate;
        internal bool autoKill;
        internal bool isRelative;
        internal Ease easeType;
        internal float easeOvershootOrAmplitude = 1.70158f;
        internal float easePeriod;
        internal Sequence sequenceParent;
        internal bool active = true;
        internal bool isPlaying;
        internal bool isComplete;
        internal bool startupDone;
        internal bool playedOnce;
        internal bool failed;
        internal float fullPosition;
        private int _gotoVersion;

        internal Tween()
        {
            autoKill = DOTween.defaultAutoKill;
            AutoPlay auto = DOTween.defaultAutoPlay;
            isPlaying = auto == AutoPlay.All || (this is Sequence ? auto == AutoPlay.AutoPlaySequences : auto == AutoPlay.AutoPlayTweeners);
            TweenManager.AddRoot(this);
        }

        internal bool isSequenced { get { return sequenceParent != null; } }

        internal float FullDuration { get { return loops < 0 ? float.PositiveInfinity : duration * loops; } }

        internal int CompletedLoops
        {
            get
            {
                if (isComplete) return loops;
                if (duration <= 0f) return 0;
                return (int)Math.Floor(fullPosition / duration + 1E-6);
            }
        }

        /// <summary>True when the tween's target is a Unity object that has been destroyed.</summary>
        internal bool TargetDestroyed
        {
            get
            {
                var unityTarget = target as UnityEngine.Object;
                return !ReferenceEquals(unityTarget, null) && unityTarget == null;
            }
        }

        /// <summary>Captures the start values (Tweener) the first time the tween is applied.</summary>
        internal abstract void Startup();

        /// <summary>Applies the timeline from one full position (loops included) to another.</summary>
        internal abstract void ApplyPosition(float from, float to, UpdateMode mode);

        /// <summary>Advances a root tween by one frame's time.</summary>
        internal void Update(float deltaTime)
        {
            if (!delayComplete)
            {
                elapsedDelay += deltaTime;
                if (elapsedDelay < delay) return;
                deltaTime = elapsedDelay - delay;
                elapsedDelay = delay;
                delayComplete = true;
            }
            Goto(fullPosition + deltaTime, UpdateMode.Update);
        }

        /// <summary>Moves the tween to a full position, firing OnStart, OnPlay, OnUpdate, OnStepComplete and OnComplete as DOTween does.</summary>
        internal void Goto(float to, UpdateMode mode)
        {
            int version = ++_gotoVersion;
            if (!startupDone)
            {
                startupDone = true;
                Startup();
            }
            if (!playedOnce && mode == UpdateMode.Update)
            {
                playedOnce = true;
                TweenManager.Fire(onStart);
                if (Interrupted(version)) return;
                TweenManager.Fire(onPlay);
                if (Interrupted(version)) return;
            }
            float full = FullDuration;
            if (to > full) to = full;
            if (to < 0f) to = 0f;
            float from = fullPosition;
            int previousLoops = CompletedLoops;
            bool wasComplete = isComplete;
            fullPosition = to;
            isComplete = loops >= 0 && to >= full;
            if (isComplete && !isSequenced) isPlaying = false;
            ApplyPosition(from, to, mode);
            if (Interrupted(version)) return;
            if (mode != UpdateMode.IgnoreOnUpdate)
            {
                TweenManager.Fire(onUpdate);
                if (Interrupted(version)) return;
            }
            int steps = CompletedLoops - previousLoops;
            if (mode == UpdateMode.Update)
            {
                for (int i = 0; i < steps; i++)
                {
                    TweenManager.Fire(onStepComplete);
                    if (Interrupted(version)) return;
                }
            }
            if (isComplete && !wasComplete && mode != UpdateMode.IgnoreOnComplete) TweenManager.Fire(onComplete);
        }

        /// <summary>True when a callback killed the tween or moved it elsewhere, so the rest of this step is dropped.</summary>
        internal bool Interrupted(int version) { return !active || version != _gotoVersion; }

        internal int GotoVersion { get { return _gotoVersion; } }

        internal void DoPlay()
        {
            if (!active || isSequenced) return;
            if (isPlaying || isComplete) return;
            isPlaying = true;
            if (playedOnce && delayComplete) TweenManager.Fire(onPlay);
        }

        internal void DoPause()
        {
            if (!active || isSequenced || !isPlaying) return;
            isPlaying = false;
            TweenManager.Fire(onPause);
        }

        /// <summary>Jumps to the end (callbacks inside a sequence only when withCallbacks), then auto-kills.</summary>
        internal bool DoComplete(bool withCallbacks)
        {
            if (!active || isSequenced || loops < 0 || isComplete) return false;
            delayComplete = true;
            Goto(FullDuration, withCallbacks ? UpdateMode.Update : UpdateMode.Goto);
            isPlaying = false;
            if (active && autoKill) DoKill();
            return true;
        }

        /// <summary>Kills the tween: OnKill, then the nested tweens of a sequence. A killed tween never completes.</summary>
        internal void DoKill()
        {
            if (!active) return;
            active = false;
            isPlaying = false;
            TweenManager.RemoveRoot(this);
            TweenManager.Fire(onKill);
            KillNested();
        }

        internal virtual void KillNested() { }

        /// <summary>Clears the tween without any callback (engine reset).</summary>
        internal virtual void Deactivate()
        {
            active = false;
            isPlaying = false;
        }

        internal virtual void ResetCycle() { }

        /// <summary>Splits a full position into a loop index and a position inside that loop (the end of a loop stays in that loop).</summary>
        internal void SplitPosition(float full, out int cycle, out float position)
        {
            if (duration <= 0f)
            {
                cycle = loops > 0 ? loops - 1 : 0;
                position = 0f;
                return;
            }
            cycle = (int)Math.Floor(full / duration + 1E-6);
            position = full - cycle * duration;
            if (position < 1E-6f)
            {
                position = 0f;
                if (cycle > 0)
                {
                    cycle--;
                    position = duration;
                }
            }
            if (loops >= 0 && cycle >= loops)
            {
                cycle = loops - 1;
                position = duration;
            }
        }
    }

    /// <summary>A tween that changes one value from its start to its end.</summary>
    public abstract class Tweener : Tween
    {
        internal Tweener()
        {
            easeType = DOTween.defaultEaseType;
        }

        internal abstract void SetValue(float easedTime);

        internal override void ApplyPosition(float from, float to, UpdateMode mode)
        {
            if (failed || TargetDestroyed) return;
            int cycle;
            float position;
            SplitPosition(to, out cycle, out position);
            float normal = duration <= 0f ? 1f : Mathf.Clamp01(position / duration);
            if (loopType == LoopType.Yoyo && cycle % 2 == 1) normal = 1f - normal;
            float eased = EaseManager.Evaluate(easeType, normal, easeOvershootOrAmplitude, easePeriod);
            if (loopType == LoopType.Incremental) eased += cycle;
            try
            {
                SetValue(eased);
            }
            catch (Exception e)
            {
                Fail(e);
            }
        }

        internal void Fail(Exception e)
        {
            failed = true;
            Debug.LogWarning("DOTween: a tween's target could not be reached and the tween stops (" + e.GetType().Name + ": " + e.Message + ")");
        }
    }
}

namespace DG.Tweening.Core
{
    /// <summary>A tweener of a T1 value (read by the getter, written by the setter) between T2 start and end values.</summary>
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct, IPlugOptions
    {
        public T2 startValue;
        public T2 endValue;
        public TPlugOptions plugOptions;
        public DOGetter<T1> getter;
        public DOSetter<T1> setter;

        private readonly Func<T1, T2> _capture;
        private readonly Func<TweenerCore<T1, T2, TPlugOptions>, float, T1> _evaluate;
        private readonly Func<T2, T2, T2> _add;
        internal Action<TweenerCore<T1, T2, TPlugOptions>> afterStartup;

        internal TweenerCore(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration,
            Func<T1, T2> capture, Func<TweenerCore<T1, T2, TPlugOptions>, float, T1> evaluate, Func<T2, T2, T2> add)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration < 0f ? 0f : duration;
            _capture = capture;
            _evaluate = evaluate;
            _add = add;
        }

        internal override void Startup()
        {
            if (TargetDestroyed) return;
            try
            {
                startValue = _capture(getter());
                if (isRelative && _add != null) endValue = _add(startValue, endValue);
                afterStartup?.Invoke(this);
            }
            catch (Exception e)
            {
                Fail(e);
            }
        }

        internal override void SetValue(float easedTime)
        {
            setter(_evaluate(this, easedTime));
        }
    }
}
