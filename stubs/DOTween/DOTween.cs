// Stand-in for DG.Tweening.DOTween and its tween manager: creates tweens and sequences, and ticks them at the start of every engine frame.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using Stubs.Engine;
using UnityEngine;

namespace DG.Tweening
{
    public enum AutoPlay { AutoPlaySequences, AutoPlayTweeners, All }

    public class DOTween
    {
        public static Ease defaultEaseType = Ease.OutQuad;
        public static bool defaultAutoKill = true;
        public static AutoPlay defaultAutoPlay = AutoPlay.All;
        public static float timeScale = 1f;

        /// <summary>A new empty Sequence; it plays from the next frame unless paused.</summary>
        public static Sequence Sequence()
        {
            return new Sequence();
        }

        /// <summary>Tweens a float through a getter and a setter.</summary>
        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return TweenFactory.Float(getter, setter, endValue, duration);
        }

        /// <summary>Kills every running tween (completing it first when complete is true); returns how many.</summary>
        public static int KillAll(bool complete = false)
        {
            int count = 0;
            foreach (Tween t in TweenManager.Roots())
            {
                if (!t.active) continue;
                if (complete) t.DoComplete(false);
                t.DoKill();
                count++;
            }
            return count;
        }

        /// <summary>Kills the tweens whose target or id is the given object; returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            if (targetOrId == null) return 0;
            int count = 0;
            foreach (Tween t in TweenManager.Roots())
            {
                if (!t.active || !Matches(t, targetOrId)) continue;
                if (complete) t.DoComplete(false);
                t.DoKill();
                count++;
            }
            return count;
        }

        private static bool Matches(Tween t, object targetOrId)
        {
            return ReferenceEquals(t.target, targetOrId) || (t.id != null && t.id.Equals(targetOrId));
        }
    }
}

namespace DG.Tweening.Core
{
    /// <summary>The running tweens that are not nested in a sequence, ticked from EngineLoop.BeforeUpdate.</summary>
    internal static class TweenManager
    {
        private static readonly List<Tween> RootTweens = new List<Tween>();

        static TweenManager()
        {
            EngineLoop.BeforeUpdate += Tick;
            EngineLoop.OnReset += Clear;
        }

        internal static void AddRoot(Tween t) { RootTweens.Add(t); }

        internal static void RemoveRoot(Tween t) { RootTweens.Remove(t); }

        internal static Tween[] Roots() { return RootTweens.ToArray(); }

        private static void Tick()
        {
            foreach (Tween t in RootTweens.ToArray())
            {
                if (!t.active) continue;
                if (t.TargetDestroyed || t.failed)
                {
                    t.DoKill();
                    continue;
                }
                if (!t.isPlaying) continue;
                float delta = (t.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime) * DOTween.timeScale * t.timeScale;
                t.Update(delta);
                if (t.active && t.failed)
                {
                    t.DoKill();
                    continue;
                }
                if (t.active && t.isComplete && t.autoKill) t.DoKill();
            }
        }

        private static void Clear()
        {
            foreach (Tween t in RootTweens.ToArray()) t.Deactivate();
            RootTweens.Clear();
        }

        /// <summary>Runs a tween callback; an exception in it is logged and the tween goes on, as DOTween's safe mode does.</summary>
        internal static void Fire(TweenCallback callback)
        {
            if (callback == null) return;
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                // Rethrowing when EngineLoop.ThrowOnException is set goes beyond DOTween, whose
                // safe mode only logs the error and lets the tween continue.
                if (EngineLoop.ThrowOnException) throw new Exception("Exception in a tween callback", e);
            }
        }
    }

    /// <summary>The ease curves: each maps a time from 0 to 1 to a progress (Back and Elastic overshoot).</summary>
    internal static class EaseManager
    {
        private const float HalfPi = (float)(Math.PI / 2);
        private const float TwoPi = (float)(Math.PI * 2);

        internal static float Evaluate(Ease ease, float t, float overshoot, float period)
        {
            if (ease == Ease.Unset) ease = DOTween.defaultEaseType;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * HalfPi);
                case Ease.OutSine: return (float)Math.Sin(t * HalfPi);
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return -t * (t - 2f);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: { float u = t - 1f; return u * u * u + 1f; }
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f + 4f * (t - 1f) * (t - 1f) * (t - 1f);
                case Ease.InQuart: return t * t * t * t;
                case Ease.OutQuart: { float u = t - 1f; return 1f - u * u * u * u; }
                case Ease.InOutQuart: { if (t < 0.5f) return 8f * t * t * t * t; float u = t - 1f; return 1f - 8f * u * u * u * u; }
                case Ease.InQuint: return t * t * t * t * t;
                case Ease.OutQuint: { float u = t - 1f; return u * u * u * u * u + 1f; }
                case Ease.InOutQuint: { if (t < 0.5f) return 16f * t * t * t * t * t; float u = t - 1f; return 1f + 16f * u * u * u * u * u; }
                case Ease.InExpo: return t <= 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1f));
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
                case Ease.InOutExpo:
                    if (t <= 0f) return 0f;
                    if (t >= 1f) return 1f;
                    return t < 0.5f ? 0.5f * (float)Math.Pow(2, 20 * t - 10) : 1f - 0.5f * (float)Math.Pow(2, -20 * t + 10);
                case Ease.InCirc: return 1f - (float)Math.Sqrt(Math.Max(0f, 1f - t * t));
                case Ease.OutCirc: { float u = t - 1f; return (float)Math.Sqrt(Math.Max(0f, 1f - u * u)); }
                case Ease.InOutCirc:
                    if (t < 0.5f) return 0.5f * (1f - (float)Math.Sqrt(Math.Max(0f, 1f - 4f * t * t)));
                    { float u = 2f * t - 2f; return 0.5f * ((float)Math.Sqrt(Math.Max(0f, 1f - u * u)) + 1f); }
                // These elastic curves take only the period and ignore the overshoot argument;
                // DOTween reads that argument as the amplitude of its elastic eases.
                case Ease.InElastic: return InElastic(t, period > 0f ? period : 0.3f);
                case Ease.OutElastic: return 1f - InElastic(1f - t, period > 0f ? period : 0.3f);
                case Ease.InOutElastic:
                    {
                        float p = period > 0f ? period : 0.45f;
                        return t < 0.5f ? 0.5f * InElastic(2f * t, p) : 0.5f + 0.5f * (1f - InElastic(2f - 2f * t, p));
                    }
                case Ease.InBack: return t * t * ((overshoot + 1f) * t - overshoot);
                case Ease.OutBack: { float u = t - 1f; return u * u * ((overshoot + 1f) * u + overshoot) + 1f; }
                case Ease.InOutBack:
                    {
                        float s = overshoot * 1.525f;
                        if (t < 0.5f) { float u = 2f * t; return 0.5f * (u * u * ((s + 1f) * u - s)); }
                        { float u = 2f * t - 2f; return 0.5f * (u * u * ((s + 1f) * u + s) + 2f); }
                    }
                case Ease.InBounce: return 1f - OutBounce(1f - t);
                case Ease.OutBounce: return OutBounce(t);
                case Ease.InOutBounce: return t < 0.5f ? 0.5f * (1f - OutBounce(1f - 2f * t)) : 0.5f * OutBounce(2f * t - 1f) + 0.5f;
                case Ease.INTERNAL_Zero: return 1f;
                // Any ease not listed above falls back to linear here; DOTween gives eases beyond
                // this list, such as the Flash family, curves of their own.
                default: return t;
            }
        }

        private static float InElastic(float t, float period)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            float s = period / 4f;
            float u = t - 1f;
            return -(float)(Math.Pow(2, 10 * u) * Math.Sin((u - s) * TwoPi / period));
        }

        private static float OutBounce(float t)
        {
            if (t < 1f / 2.75f) return 7.5625f * t * t;
            if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
            if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + 0.984375f;
        }
    }
}
