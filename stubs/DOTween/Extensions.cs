// Stand-in for DOTween's TweenSettingsExtensions and TweenExtensions: the chained settings, sequence building and control calls.
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        private static bool Settable(Tween t)
        {
            if (t == null || !t.active) return false;
            return true;
        }

        private static bool Unstarted(Tween t)
        {
            // DOTween locks a tween's timing once it is nested or has started.
            return Settable(t) && !t.isSequenced && !t.startupDone;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            if (Settable(t)) t.target = target;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (!Unstarted(t)) return t;
            t.loops = loops < -1 ? -1 : (loops == 0 ? 1 : loops);
            t.loopType = loopType;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (Settable(t)) t.onComplete = action;
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            if (Settable(t)) t.onKill = action;
            return t;
        }

        /// <summary>Adds the tween at the end of the sequence.</summary>
        public static Sequence Append(this Sequence s, Tween t)
        {
            if (s == null) return s;
            s.InsertTween(s.duration, t);
            return s;
        }

        /// <summary>Adds the tween at the position of the last tween added.</summary>
        public static Sequence Join(this Sequence s, Tween t)
        {
            if (s == null) return s;
            s.InsertTween(s.lastTweenInsertTime, t);
            return s;
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            if (s == null) return s;
            s.InsertTween(atPosition, t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            if (s == null) return s;
            s.AppendIntervalOf(interval);
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            if (s == null) return s;
            s.InsertCallbackAt(s.duration, callback);
            return s;
        }

        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback)
        {
            if (s == null) return s;
            s.InsertCallbackAt(atPosition, callback);
            return s;
        }
    }

    public static class TweenExtensions
    {
        private static bool Controllable(Tween t)
        {
            if (t == null || !t.active) return false;
            if (t.isSequenced)
            {
                Debug.LogWarning("DOTween: a tween nested in a Sequence can't be controlled on its own");
                return false;
            }
            return true;
        }

        /// <summary>True while the tween exists and has not been killed.</summary>
        public static bool IsActive(this Tween t)
        {
            return t != null && t.active;
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (Controllable(t)) t.DoPlay();
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (Controllable(t)) t.DoPause();
            return t;
        }

        /// <summary>Kills the tween; with complete true it first jumps to the end (OnComplete fires).</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (!Controllable(t)) return;
            if (complete) t.DoComplete(false);
            t.DoKill();
        }

        /// <summary>Jumps to the end: OnComplete fires; callbacks inside a sequence only when withCallbacks is true.</summary>
        public static void Complete(this Tween t)
        {
            Complete(t, false);
        }

        public static void Complete(this Tween t, bool withCallbacks)
        {
            if (Controllable(t)) t.DoComplete(withCallbacks);
        }

        /// <summary>A yield instruction that waits until the tween completes or is killed.</summary>
        public static CustomYieldInstruction WaitForCompletion(this Tween t)
        {
            return new WaitForTweenCompletion(t);
        }

        private sealed class WaitForTweenCompletion : CustomYieldInstruction
        {
            private readonly Tween _tween;

            public WaitForTweenCompletion(Tween tween) { _tween = tween; }

            public override bool keepWaiting { get { return _tween != null && _tween.active && !_tween.isComplete; } }
        }
    }
}
