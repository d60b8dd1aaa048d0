// Stand-in for DOTween's Sprite module (DOTweenModuleSprite): colour and fade tweens on SpriteRenderer.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTweenModuleSprite
    {
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this SpriteRenderer target, Color endValue, float duration)
        {
            return TweenFactory.Color(() => target.color, x => target.color = x, endValue, duration).SetTarget(target);
        }

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return TweenFactory.Alpha(() => target.color, x => target.color = x, endValue, duration).SetTarget(target);
        }
    }
}
