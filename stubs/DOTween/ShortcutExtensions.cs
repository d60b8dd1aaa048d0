// Stand-in for DOTween's ShortcutExtensions: the DO* tweens on Transform and Material, and DOKill on components.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        /// <summary>Kills the tweens whose target is this component; returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Material target, float endValue, float duration)
        {
            return TweenFactory.Alpha(() => target.color, x => target.color = x, endValue, duration).SetTarget(target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            var t = TweenFactory.Vector3(() => target.position, x => target.position = x, endValue, duration);
            t.plugOptions.snapping = snapping;
            return t.SetTarget(target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            var t = TweenFactory.Vector3(() => target.position, x => target.position = x, new Vector3(0f, endValue, 0f), duration);
            t.plugOptions.axisConstraint = AxisConstraint.Y;
            t.plugOptions.snapping = snapping;
            return t.SetTarget(target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            var t = TweenFactory.Vector3(() => target.localPosition, x => target.localPosition = x, endValue, duration);
            t.plugOptions.snapping = snapping;
            return t.SetTarget(target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            var t = TweenFactory.Vector3(() => target.localPosition, x => target.localPosition = x, new Vector3(0f, endValue, 0f), duration);
            t.plugOptions.axisConstraint = AxisConstraint.Y;
            t.plugOptions.snapping = snapping;
            return t.SetTarget(target);
        }

        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return TweenFactory.Rotation(() => target.rotation, x => target.rotation = x, endValue, duration, mode).SetTarget(target);
        }

        public static TweenerCore<Quaternion, Quaternion, NoOptions> DORotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            return TweenFactory.Quaternion(() => target.rotation, x => target.rotation = x, endValue, duration).SetTarget(target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return TweenFactory.Vector3(() => target.localScale, x => target.localScale = x, endValue, duration).SetTarget(target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
        {
            return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        }
    }
}
