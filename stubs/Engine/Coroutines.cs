// The engine's coroutine scheduler: runs each routine to its first yield at once, then resumes it on the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Stubs.Engine
{
    public static class Coroutines
    {
        private static readonly List<Coroutine> Running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { Owner = owner, Root = routine };
            co.Stack.Add(routine);
            Running.Add(co);
            Step(co);
            return co;
        }

        internal static void Stop(Coroutine co)
        {
            if (co == null) return;
            co.Finished = true;
            Running.Remove(co);
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in Running.ToArray())
            {
                if (co.Owner == owner && co.Root == routine) Stop(co);
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in Running.ToArray())
            {
                if (ReferenceEquals(co.Owner, owner)) Stop(co);
            }
        }

        internal static void StopAllOn(GameObject go)
        {
            foreach (Coroutine co in Running.ToArray())
            {
                if (ReferenceEquals(co.Owner.gameObject, go)) Stop(co);
            }
        }

        internal static void Clear() { Running.Clear(); }

        /// <summary>Resumes every routine whose wait is over; endOfFrame resumes only those waiting for the frame's end.</summary>
        internal static void Tick(bool endOfFrame)
        {
            foreach (Coroutine co in Running.ToArray())
            {
                if (co.Finished) continue;
                if (!Object.IsAlive(co.Owner) || !co.Owner.gameObject.activeInHierarchy)
                {
                    Stop(co);
                    continue;
                }
                if (endOfFrame != co.Waiting is WaitForEndOfFrame) continue;
                if (!endOfFrame && co.LastFrame == Time.frameCount) continue;
                if (IsWaiting(co)) continue;
                Step(co);
            }
        }

        private static bool IsWaiting(Coroutine co)
        {
            switch (co.Waiting)
            {
                case null:
                    return false;
                case WaitForSeconds _:
                    return Time.time < co.WaitUntilTime - 1E-5f;
                case Coroutine other:
                    return !other.Finished;
                case AsyncOperation op:
                    return !op.isDone;
                case CustomYieldInstruction custom:
                    return custom.keepWaiting;
                default:
                    return false;
            }
        }

        private static void Step(Coroutine co)
        {
            co.Waiting = null;
            co.LastFrame = Time.frameCount;
            while (!co.Finished && co.Stack.Count > 0)
            {
                IEnumerator top = co.Stack[co.Stack.Count - 1];
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    EngineLoop.ReportException(e);
                    Stop(co);
                    return;
                }
                if (co.Finished) return;
                if (!moved)
                {
                    co.Stack.RemoveAt(co.Stack.Count - 1);
                    continue;
                }
                object yielded = top.Current;
                if (yielded is WaitForSeconds wait)
                {
                    co.Waiting = wait;
                    co.WaitUntilTime = Time.time + wait.m_Seconds;
                    return;
                }
                if (yielded is CustomYieldInstruction custom)
                {
                    if (!custom.keepWaiting) continue;
                    co.Waiting = custom;
                    return;
                }
                if (yielded is IEnumerator nested)
                {
                    co.Stack.Add(nested);
                    continue;
                }
                if (yielded is Coroutine other)
                {
                    if (other.Finished) continue;
                    co.Waiting = other;
                    return;
                }
                if (yielded is AsyncOperation op)
                {
                    if (op.isDone) continue;
                    co.Waiting = op;
                    return;
                }
                // WaitForFixedUpdate and any other yielded value end up here and resume on the
                // next frame's pass after Update in this stub, unlike Unity, which resumes a
                // WaitForFixedUpdate right after the fixed-update step.
                co.Waiting = yielded is WaitForEndOfFrame ? yielded : null;
                return;
            }
            if (co.Stack.Count == 0) Stop(co);
        }
    }
}
