// Stand-in for DG.Tweening.Sequence: nested tweens and callbacks placed on a timeline, fired in time order as the sequence plays.
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        /// <summary>One thing on the timeline: a nested tween or a callback.</summary>
        private sealed class Item
        {
            public float Position;
            public float End;
            public Tween Tween;
            public TweenCallback Callback;
        }

        private readonly List<Item> _items = new List<Item>();
        internal float lastTweenInsertTime;
        private bool _freshCycle = true;

        internal Sequence()
        {
            easeType = Ease.Linear;
        }

        internal override void Startup() { }

        internal override void ResetCycle() { _freshCycle = true; }

        private bool Locked(string what)
        {
            // Only a killed sequence refuses new items here, so tweens and callbacks can still be
            // added while it plays; DOTween also refuses them once the sequence has started.
            if (!active)
            {
                Debug.LogWarning("DOTween: " + what + " on a killed Sequence is ignored");
                return true;
            }
            return false;
        }

        private void AddItem(Item item)
        {
            int index = _items.Count;
            while (index > 0 && _items[index - 1].Position > item.Position) index--;
            _items.Insert(index, item);
        }

        internal void InsertTween(float atPosition, Tween t)
        {
            if (Locked("Insert")) return;
            if (t == null || !t.active || t.isSequenced || ReferenceEquals(t, this))
            {
                Debug.LogWarning("DOTween: the tween added to a Sequence is null, killed or already nested, and is ignored");
                return;
            }
            TweenManager.RemoveRoot(t);
            atPosition += t.delay;
            lastTweenInsertTime = atPosition;
            t.sequenceParent = this;
            t.autoKill = false;
            t.isPlaying = true;
            t.delay = 0f;
            t.elapsedDelay = 0f;
            t.delayComplete = true;
            if (t.loops < 0) t.loops = 1;
            float end = atPosition + t.duration * t.loops;
            AddItem(new Item { Position = atPosition, End = end, Tween = t });
            if (end > duration) duration = end;
        }

        internal void InsertCallbackAt(float atPosition, TweenCallback callback)
        {
            if (Locked("InsertCallback")) return;
            if (callback == null) return;
            AddItem(new Item { Position = atPosition, End = atPosition, Callback = callback });
            if (atPosition > duration) duration = atPosition;
        }

        internal void AppendIntervalOf(float interval)
        {
            if (Locked("AppendInterval")) return;
            duration += interval;
        }

        internal override void KillNested()
        {
            foreach (Item item in _items.ToArray())
            {
                if (item.Tween != null) item.Tween.DoKill();
            }
        }

        internal override void Deactivate()
        {
            base.Deactivate();
            foreach (Item item in _items)
            {
                item.Tween?.Deactivate();
            }
        }

        /// <summary>The timeline position for a loop and a position inside it (Yoyo runs odd loops backwards; the sequence's ease warps time).</summary>
        private float Map(int cycle, float position)
        {
            float p = position;
            if (easeType != Ease.Linear && easeType != Ease.Unset && duration > 0f)
            {
                p = duration * EaseManager.Evaluate(easeType, position / duration, easeOvershootOrAmplitude, easePeriod);
            }
            if (loopType == LoopType.Yoyo && cycle % 2 == 1) p = duration - p;
            return p;
        }

        internal override void ApplyPosition(float from, float to, UpdateMode mode)
        {
            int version = GotoVersion;
            if (duration <= 0f)
            {
                if (_freshCycle)
                {
                    _freshCycle = false;
                    RunCycle(0f, 0f, mode, true, version);
                }
                return;
            }
            int fromCycle, toCycle;
            float fromPos, toPos;
            SplitPosition(from, out fromCycle, out fromPos);
            SplitPosition(to, out toCycle, out toPos);
            if (to < from)
            {
                // Going back (Rewind): undo the current loop, then the earlier ones, without sequence callbacks.
                for (int cycle = fromCycle; cycle >= toCycle; cycle--)
                {
                    float start = cycle == fromCycle ? fromPos : duration;
                    float stop = cycle == toCycle ? toPos : 0f;
                    RunCycle(Map(cycle, start), Map(cycle, stop), mode, false, version);
                    if (Interrupted(version)) return;
                }
                return;
            }
            if (_freshCycle)
            {
                _freshCycle = false;
                RunCycle(Map(fromCycle, fromPos), Map(fromCycle, fromCycle == toCycle ? toPos : duration), mode, true, version);
            }
            else
            {
                RunCycle(Map(fromCycle, fromPos), Map(fromCycle, fromCycle == toCycle ? toPos : duration), mode, false, version);
            }
            if (Interrupted(version)) return;
            for (int cycle = fromCycle + 1; cycle <= toCycle; cycle++)
            {
                if (loopType != LoopType.Yoyo)
                {
                    // A Restart loop puts the nested tweens back to their start, quietly.
                    RunCycle(duration, 0f, UpdateMode.IgnoreOnUpdate, false, version);
                    if (Interrupted(version)) return;
                }
                // A Yoyo loop turns round where the last one ended, so what sits there has already fired.
                RunCycle(Map(cycle, 0f), Map(cycle, cycle == toCycle ? toPos : duration), mode, loopType != LoopType.Yoyo, version);
                if (Interrupted(version)) return;
            }
        }

        /// <summary>Plays the timeline between two positions: nested tweens are moved and callbacks crossed are fired, in time order.</summary>
        private void RunCycle(float from, float to, UpdateMode mode, bool includeFrom, int version)
        {
            Item[] items = _items.ToArray();
            if (to >= from)
            {
                foreach (Item item in items)
                {
                    if (item.Position > to) break;
                    if (item.Callback != null)
                    {
                        if (mode == UpdateMode.Update && (item.Position > from || (includeFrom && item.Position >= from)))
                        {
                            TweenManager.Fire(item.Callback);
                        }
                    }
                    else
                    {
                        if (item.End < from || (item.End <= from && !includeFrom)) continue;
                        if (item.Tween.active) item.Tween.Goto(to - item.Position, mode);
                    }
                    if (Interrupted(version)) return;
                }
            }
            else
            {
                for (int i = items.Length - 1; i >= 0; i--)
                {
                    Item item = items[i];
                    if (item.Position > from || item.End < to) continue;
                    if (item.Callback != null)
                    {
                        if (mode == UpdateMode.Update && (item.Position < from || (includeFrom && item.Position <= from)))
                        {
                            TweenManager.Fire(item.Callback);
                        }
                    }
                    else
                    {
                        if (item.Position >= from && !includeFrom && item.Tween.fullPosition <= 0f) continue;
                        if (item.Tween.active) item.Tween.Goto(Mathf.Max(0f, to - item.Position), mode);
                    }
                    if (Interrupted(version)) return;
                }
            }
        }
    }
}
