// Stand-in for DOTween's enums, delegates and plugin option structs (DG.Tweening, DG.Tweening.Core, DG.Tweening.Plugins.Options).
namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Unset,
        Linear,
        InSine, OutSine, InOutSine,
        InQuad, OutQuad, InOutQuad,
        InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart,
        InQuint, OutQuint, InOutQuint,
        InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic,
        InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce,
        /// <summary>
        /// DOTween's Flash eases and INTERNAL_Custom are absent here.
        /// </summary>
        INTERNAL_Zero
    }

    public enum LoopType { Restart, Yoyo, Incremental }

    /// <summary>
    /// DOTween also has FastBeyond360, WorldAxisAdd and LocalAxisAdd.
    /// </summary>
    public enum RotateMode { Fast }

    /// <summary>
    /// DOTween also defines W = 16.
    /// </summary>
    public enum AxisConstraint { None = 0, X = 2, Y = 4, Z = 8 }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>How a jump along a tween's timeline treats its callbacks (DOTween's internal update modes).</summary>
    internal enum UpdateMode { Update, Goto, IgnoreOnUpdate, IgnoreOnComplete }
}

namespace DG.Tweening.Plugins.Options
{
    public interface IPlugOptions
    {
    }

    public struct NoOptions : IPlugOptions
    {
    }

    public struct FloatOptions : IPlugOptions
    {
        public bool snapping;
    }

    public struct ColorOptions : IPlugOptions
    {
        public bool alphaOnly;
    }

    public struct VectorOptions : IPlugOptions
    {
        public AxisConstraint axisConstraint;
        public bool snapping;
    }

    public struct QuaternionOptions : IPlugOptions
    {
        public RotateMode rotateMode;
    }
}
