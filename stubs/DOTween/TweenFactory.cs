// Stand-in for DOTween's value plugins: how each value type (float, Vector2/3, Color, Quaternion) is captured and interpolated.
using System;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening.Core
{
    internal static class TweenFactory
    {
        internal static TweenerCore<float, float, FloatOptions> Float(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return new TweenerCore<float, float, FloatOptions>(getter, setter, endValue, duration, v => v,
                (c, t) =>
                {
                    float v = c.startValue + (c.endValue - c.startValue) * t;
                    return c.plugOptions.snapping ? (float)Math.Round(v) : v;
                },
                (a, b) => a + b);
        }

        internal static TweenerCore<Vector2, Vector2, VectorOptions> Vector2(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return new TweenerCore<Vector2, Vector2, VectorOptions>(getter, setter, endValue, duration, v => v,
                (c, t) =>
                {
                    Vector2 v = UnityEngine.Vector2.LerpUnclamped(c.startValue, c.endValue, t);
                    AxisConstraint axis = c.plugOptions.axisConstraint;
                    if (axis != AxisConstraint.None)
                    {
                        Vector2 current = c.getter();
                        if (axis == AxisConstraint.X) current.x = v.x;
                        else if (axis == AxisConstraint.Y) current.y = v.y;
                        v = current;
                    }
                    if (c.plugOptions.snapping) v = new Vector2((float)Math.Round(v.x), (float)Math.Round(v.y));
                    return v;
                },
                (a, b) => a + b);
        }

        internal static TweenerCore<Vector3, Vector3, VectorOptions> Vector3(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return new TweenerCore<Vector3, Vector3, VectorOptions>(getter, setter, endValue, duration, v => v,
                (c, t) =>
                {
                    Vector3 v = UnityEngine.Vector3.LerpUnclamped(c.startValue, c.endValue, t);
                    AxisConstraint axis = c.plugOptions.axisConstraint;
                    if (axis != AxisConstraint.None)
                    {
                        Vector3 current = c.getter();
                        if (axis == AxisConstraint.X) current.x = v.x;
                        else if (axis == AxisConstraint.Y) current.y = v.y;
                        else if (axis == AxisConstraint.Z) current.z = v.z;
                        v = current;
                    }
                    if (c.plugOptions.snapping) v = new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z));
                    return v;
                },
                (a, b) => a + b);
        }

        internal static TweenerCore<Color, Color, ColorOptions> Color(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return new TweenerCore<Color, Color, ColorOptions>(getter, setter, endValue, duration, v => v,
                (c, t) =>
                {
                    if (c.plugOptions.alphaOnly)
                    {
                        Color current = c.getter();
                        current.a = c.startValue.a + (c.endValue.a - c.startValue.a) * t;
                        return current;
                    }
                    return UnityEngine.Color.LerpUnclamped(c.startValue, c.endValue, t);
                },
                (a, b) => a + b);
        }

        /// <summary>Fades only the alpha of a colour (DOTween.ToAlpha).</summary>
        internal static TweenerCore<Color, Color, ColorOptions> Alpha(DOGetter<Color> getter, DOSetter<Color> setter, float endAlpha, float duration)
        {
            TweenerCore<Color, Color, ColorOptions> t = Color(getter, setter, new Color(0f, 0f, 0f, endAlpha), duration);
            t.plugOptions.alphaOnly = true;
            return t;
        }

        internal static TweenerCore<Quaternion, Quaternion, NoOptions> Quaternion(DOGetter<Quaternion> getter, DOSetter<Quaternion> setter, Quaternion endValue, float duration)
        {
            return new TweenerCore<Quaternion, Quaternion, NoOptions>(getter, setter, endValue, duration, v => v,
                (c, t) => Nlerp(c.startValue, c.endValue, t),
                (a, b) => a * b);
        }

        /// <summary>Rotates by Euler angles; the Fast mode takes the shorter way round on each axis.</summary>
        internal static TweenerCore<Quaternion, Vector3, QuaternionOptions> Rotation(DOGetter<Quaternion> getter, DOSetter<Quaternion> setter, Vector3 endValue, float duration, RotateMode mode)
        {
            var tween = new TweenerCore<Quaternion, Vector3, QuaternionOptions>(getter, setter, endValue, duration, q => q.eulerAngles,
                (c, t) => UnityEngine.Quaternion.Euler(UnityEngine.Vector3.LerpUnclamped(c.startValue, c.endValue, t)),
                (a, b) => a + b);
            tween.plugOptions.rotateMode = mode;
            tween.afterStartup = c =>
            {
                if (c.plugOptions.rotateMode != RotateMode.Fast || c.isRelative) return;
                Vector3 s = c.startValue;
                Vector3 e = c.endValue;
                c.endValue = new Vector3(s.x + Mathf.DeltaAngle(s.x, e.x), s.y + Mathf.DeltaAngle(s.y, e.y), s.z + Mathf.DeltaAngle(s.z, e.z));
            };
            return tween;
        }

        private static Quaternion Nlerp(Quaternion a, Quaternion b, float t)
        {
            float dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
            if (dot < 0f) b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
            var q = new Quaternion(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t);
            float m = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return m < 1E-6f ? UnityEngine.Quaternion.identity : new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
        }
    }
}
