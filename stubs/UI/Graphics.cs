// Stand-in for UnityEngine.UI graphics: Graphic, MaskableGraphic, Image, masks, GraphicRaycaster, CanvasScaler.
using System;
using System.Collections.Generic;
using Stubs.Engine;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Unity's CanvasUpdate has stages from Prelayout to MaxUpdateValue; this stub's enum is empty.
    /// </summary>
    public enum CanvasUpdate { }

    public interface ICanvasElement
    {
        void Rebuild(CanvasUpdate executing);
        Transform transform { get; }
        void LayoutComplete();
        void GraphicUpdateComplete();
        bool IsDestroyed();
    }

    public interface IMaskable { void RecalculateMasking(); }

    public interface IClippable
    {
        GameObject gameObject { get; }
        void RecalculateClipping();
        RectTransform rectTransform { get; }
        void Cull(Rect clipRect, bool validRect);
        void SetClipRect(Rect value, bool validRect);
        void SetClipSoftness(Vector2 clipSoftness);
    }

    public interface IMaterialModifier { Material GetModifiedMaterial(Material baseMaterial); }

    /// <summary>Runs the CrossFadeColor/CrossFadeAlpha fades of graphics over loop time.</summary>
    internal static class CrossFades
    {
        private sealed class Fade
        {
            public CanvasRenderer Renderer;
            public Color From;
            public Color To;
            public float Duration;
            public float Elapsed;
            public bool IgnoreTimeScale;
        }

        private static readonly List<Fade> Running = new List<Fade>();
        private static bool _hooked;

        internal static void Start(CanvasRenderer renderer, Color target, float duration, bool ignoreTimeScale)
        {
            Hook();
            Running.RemoveAll(f => f.Renderer == renderer);
            Color from = renderer.GetColor();
            from.a = renderer.GetAlpha();
            if (duration <= 0f)
            {
                Apply(renderer, target);
                return;
            }
            Running.Add(new Fade { Renderer = renderer, From = from, To = target, Duration = duration, IgnoreTimeScale = ignoreTimeScale });
        }

        private static void Apply(CanvasRenderer renderer, Color c)
        {
            renderer.SetColor(new Color(c.r, c.g, c.b, renderer.GetColor().a));
            renderer.SetAlpha(c.a);
        }

        private static void Hook()
        {
            if (_hooked) return;
            _hooked = true;
            EngineLoop.BeforeUpdate += Tick;
            EngineLoop.OnReset += () => Running.Clear();
        }

        private static void Tick()
        {
            foreach (Fade f in Running.ToArray())
            {
                if (f.Renderer == null)
                {
                    Running.Remove(f);
                    continue;
                }
                f.Elapsed += f.IgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                float t = Mathf.Clamp01(f.Elapsed / f.Duration);
                Apply(f.Renderer, Color.Lerp(f.From, f.To, t));
                if (t >= 1f) Running.Remove(f);
            }
        }
    }

    /// <summary>Base of everything drawn on a canvas: colour, raycast target.</summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour, ICanvasElement
    {
        protected static Texture2D s_WhiteTexture;

        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        [NonSerialized] private CanvasRenderer m_CanvasRenderer;
        [NonSerialized] private RectTransform m_RectTransform;

        public virtual Color color { get { return m_Color; } set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }

        public virtual Texture mainTexture { get { return s_WhiteTexture; } }

        public RectTransform rectTransform
        {
            get
            {
                if (m_RectTransform == null) m_RectTransform = GetComponent<RectTransform>();
                return m_RectTransform;
            }
        }

        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (m_CanvasRenderer == null)
                {
                    m_CanvasRenderer = GetComponent<CanvasRenderer>();
                    if (m_CanvasRenderer == null) m_CanvasRenderer = gameObject.AddComponent<CanvasRenderer>();
                }
                return m_CanvasRenderer;
            }
        }

        public virtual void SetAllDirty()
        {
            SetLayoutDirty();
            SetVerticesDirty();
            SetMaterialDirty();
        }

        /// <summary>
        /// In Unity these queue the graphic for a layout, mesh or material rebuild; in this stub
        /// they do nothing.
        /// </summary>
        public virtual void SetLayoutDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }

        public virtual void Rebuild(CanvasUpdate update) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }

        /// <summary>True when the screen point is in the rect and no CanvasGroup above blocks raycasts.</summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            // Unity asks every ICanvasRaycastFilter on the graphic and its parents, masks
            // included; this stub asks only about CanvasGroups, and GraphicRaycaster checks masks
            // itself.
            if (!isActiveAndEnabled) return false;
            return CanvasGroup.Allows(gameObject, g => g.blocksRaycasts);
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            if (!useRGB && !useAlpha) return;
            Color current = canvasRenderer.GetColor();
            current.a = canvasRenderer.GetAlpha();
            Color target = new Color(useRGB ? targetColor.r : current.r, useRGB ? targetColor.g : current.g, useRGB ? targetColor.b : current.b, useAlpha ? targetColor.a : current.a);
            // Unity tweens on the graphic and, if its GameObject is inactive in the hierarchy,
            // sets the target colour at once; here every fade goes to CrossFades and keeps running
            // while the object is inactive.
            CrossFades.Start(canvasRenderer, target, duration, ignoreTimeScale);
        }

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            CrossFadeColor(new Color(1f, 1f, 1f, alpha), duration, ignoreTimeScale, true, false);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetAllDirty();
        }

        Transform ICanvasElement.transform { get { return transform; } }
    }

    public abstract class MaskableGraphic : Graphic, IClippable, IMaskable, IMaterialModifier
    {
        /// <summary>
        /// Unity returns a stencil material under a Mask and clips for RectMask2D; this stub
        /// changes no material and clips nothing.
        /// </summary>
        public virtual Material GetModifiedMaterial(Material baseMaterial) { return baseMaterial; }
        public virtual void Cull(Rect clipRect, bool validRect) { }
        public virtual void SetClipRect(Rect clipRect, bool validRect) { }
        public virtual void SetClipSoftness(Vector2 clipSoftness) { }
        public virtual void RecalculateClipping() { }
        public virtual void RecalculateMasking() { }
    }

    /// <summary>A sprite on the canvas, with the fill settings.</summary>
    public class Image : MaskableGraphic, ILayoutElement
    {
        [SerializeField] private Sprite m_Sprite;
        [NonSerialized] private Sprite m_OverrideSprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite { get { return m_Sprite; } set { if (m_Sprite == value) return; m_Sprite = value; SetAllDirty(); } }
        public Sprite overrideSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : sprite; } set { m_OverrideSprite = value; SetAllDirty(); } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); } }
        /// <summary>
        /// Unity uses the active sprite and divides by the canvas's referencePixelsPerUnit, times
        /// pixelsPerUnitMultiplier; this stub uses sprite and a fixed 100.
        /// </summary>
        public float pixelsPerUnit { get { return sprite != null ? sprite.pixelsPerUnit / 100f : 1f; } }

        public override Texture mainTexture { get { return overrideSprite != null ? overrideSprite.texture : base.mainTexture; } }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth { get { return 0f; } }
        public virtual float preferredWidth { get { return overrideSprite == null ? 0f : overrideSprite.rect.width / pixelsPerUnit; } }
        public virtual float flexibleWidth { get { return -1f; } }
        public virtual float minHeight { get { return 0f; } }
        public virtual float preferredHeight { get { return overrideSprite == null ? 0f : overrideSprite.rect.height / pixelsPerUnit; } }
        public virtual float flexibleHeight { get { return -1f; } }
        public virtual int layoutPriority { get { return 0; } }
    }

    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    public class Mask : UIBehaviour, IMaterialModifier
    {
        public RectTransform rectTransform { get { return GetComponent<RectTransform>(); } }

        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            return !isActiveAndEnabled || RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);
        }

        public virtual Material GetModifiedMaterial(Material baseMaterial) { return baseMaterial; }
    }

    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    public class RectMask2D : UIBehaviour
    {
        public RectTransform rectTransform { get { return GetComponent<RectTransform>(); } }

        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            return !isActiveAndEnabled || RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);
        }
    }

    /// <summary>
    /// Raycasts the graphics of its canvas: a graphic is hit when it is a raycast target, active, under the screen
    /// point (RectTransformUtility's mapping) and not blocked by a CanvasGroup or a mask; topmost (last drawn) first.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        private Canvas canvas { get { return GetComponent<Canvas>(); } }

        public override int sortOrderPriority { get { return canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay ? canvas.sortingOrder : base.sortOrderPriority; } }
        public override int renderOrderPriority { get { return canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay ? canvas.renderOrder : base.renderOrderPriority; } }

        public override Camera eventCamera
        {
            get
            {
                // For a world-space canvas with no worldCamera, Unity falls back to Camera.main;
                // this stub returns null.
                Canvas c = canvas;
                if (c == null || c.renderMode == RenderMode.ScreenSpaceOverlay) return null;
                return c.worldCamera;
            }
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Canvas c = canvas;
            if (c == null || !c.isActiveAndEnabled) return;
            Camera cam = eventCamera;
            Vector2 pos = eventData.position;
            // depth is the graphic's place in GetComponentsInChildren order, counting graphics
            // that are not hit, in place of Unity's canvasRenderer.absoluteDepth; Unity's checks
            // on reversed graphics, blocking objects and distance are absent here.
            int drawOrder = 0;
            var hits = new List<RaycastResult>();
            foreach (Graphic g in GetComponentsInChildren<Graphic>())
            {
                drawOrder++;
                if (!g.raycastTarget || !g.isActiveAndEnabled || g.canvas != c) continue;
                if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, pos, cam)) continue;
                if (!MasksAllow(g, pos, cam)) continue;
                if (!g.Raycast(pos, cam)) continue;
                hits.Add(new RaycastResult
                {
                    gameObject = g.gameObject,
                    module = this,
                    distance = 0f,
                    screenPosition = pos,
                    worldPosition = g.rectTransform.position,
                    depth = drawOrder,
                    sortingLayer = c.sortingLayerID,
                    sortingOrder = c.sortingOrder,
                });
            }
            hits.Sort((a, b) => b.depth.CompareTo(a.depth));
            for (int i = 0; i < hits.Count; i++)
            {
                RaycastResult r = hits[i];
                r.index = resultAppendList.Count;
                resultAppendList.Add(r);
            }
        }

        private static bool MasksAllow(Graphic g, Vector2 pos, Camera cam)
        {
            for (Transform t = g.transform.parent; t != null; t = t.parent)
            {
                Mask mask = t.GetComponent<Mask>();
                if (mask != null && !mask.IsRaycastLocationValid(pos, cam)) return false;
                RectMask2D rectMask = t.GetComponent<RectMask2D>();
                if (rectMask != null && !rectMask.IsRaycastLocationValid(pos, cam)) return false;
            }
            return true;
        }
    }

    /// <summary>Holds the canvas scaling settings.</summary>
    [RequireComponent(typeof(Canvas))]
    [DisallowMultipleComponent]
    public class CanvasScaler : UIBehaviour
    {
        /// <summary>
        /// Unity's CanvasScaler sets the canvas scale factor from its mode; this stub stores the
        /// reference resolution and scales nothing.
        /// </summary>
        [SerializeField] protected Vector2 m_ReferenceResolution = new Vector2(800f, 600f);

        public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; } }
    }
}
