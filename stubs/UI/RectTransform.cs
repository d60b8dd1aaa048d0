// Stand-in for UnityEngine's UI layout core: RectTransform, RectTransformUtility, Canvas, CanvasGroup, CanvasRenderer.
using System;
using System.Collections.Generic;
using Stubs.Engine;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0 }

    [Flags]
    public enum AdditionalCanvasShaderChannels { None = 0, TexCoord1 = 1 }

    /// <summary>
    /// A Transform with a rectangle: anchors in the parent's rect, a pivot and a size. The anchored position is
    /// the pivot's offset from the anchor point and is kept in the Transform's localPosition, as Unity does.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        private Vector2 _anchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 _anchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 _sizeDelta = new Vector2(100f, 100f);
        private Vector2 _pivot = new Vector2(0.5f, 0.5f);

        static RectTransform()
        {
            Cloner.TransformCopied += (from, to) =>
            {
                if (from is RectTransform src && to is RectTransform dst)
                {
                    dst._anchorMin = src._anchorMin;
                    dst._anchorMax = src._anchorMax;
                    dst._sizeDelta = src._sizeDelta;
                    dst._pivot = src._pivot;
                }
            };
        }

        private Rect ParentRect
        {
            get
            {
                var p = parent as RectTransform;
                return p != null ? p.rect : new Rect(0f, 0f, 0f, 0f);
            }
        }

        /// <summary>The point in the parent's local space that the anchored position is measured from.</summary>
        private Vector2 AnchorReference
        {
            get
            {
                Rect pr = ParentRect;
                return new Vector2(
                    pr.x + pr.width * Mathf.Lerp(_anchorMin.x, _anchorMax.x, _pivot.x),
                    pr.y + pr.height * Mathf.Lerp(_anchorMin.y, _anchorMax.y, _pivot.y));
            }
        }

        /// <summary>
        /// localPosition is what is stored here, and the anchored position is derived from it.
        /// Resizing or re-anchoring the parent therefore shifts this child's anchoredPosition while
        /// its localPosition stays put. In Unity the anchored position is kept and the child
        /// follows its parent's rect.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get
            {
                Vector3 lp = localPosition;
                Vector2 reference = AnchorReference;
                return new Vector2(lp.x - reference.x, lp.y - reference.y);
            }
            set
            {
                Vector2 reference = AnchorReference;
                localPosition = new Vector3(reference.x + value.x, reference.y + value.y, localPosition.z);
            }
        }

        public Vector2 anchorMin
        {
            get { return _anchorMin; }
            set { Vector2 a = anchoredPosition; _anchorMin = value; anchoredPosition = a; }
        }

        public Vector2 anchorMax
        {
            get { return _anchorMax; }
            set { Vector2 a = anchoredPosition; _anchorMax = value; anchoredPosition = a; }
        }

        public Vector2 sizeDelta
        {
            get { return _sizeDelta; }
            set { _sizeDelta = value; }
        }

        public Vector2 pivot
        {
            get { return _pivot; }
            set { Vector2 a = anchoredPosition; _pivot = value; anchoredPosition = a; }
        }

        public Rect rect
        {
            get
            {
                Rect pr = ParentRect;
                float w = pr.width * (_anchorMax.x - _anchorMin.x) + _sizeDelta.x;
                float h = pr.height * (_anchorMax.y - _anchorMin.y) + _sizeDelta.y;
                return new Rect(-_pivot.x * w, -_pivot.y * h, w, h);
            }
        }
    }

    /// <summary>Screen/rect conversions. Without a camera a screen point is the world point (overlay canvas).</summary>
    public sealed class RectTransformUtility
    {
        private RectTransformUtility() { }

        /// <summary>
        /// The screen point is set at the rect's depth along z rather than cast as a ray onto the
        /// rect's plane, so it matches Unity only when the rect faces the camera square on.
        /// ScreenPointToLocalPointInRectangle then returns true for any rect that is not null,
        /// where Unity returns false when the ray misses the plane.
        /// </summary>
        private static Vector3 ScreenToWorld(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (cam == null) return new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
            float distance = Mathf.Abs(rect.position.z - cam.transform.position.z);
            return cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, distance));
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (rect == null) return false;
            localPoint = rect.InverseTransformPoint(ScreenToWorld(rect, screenPoint, cam));
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            return RectangleContainsScreenPoint(rect, screenPoint, null);
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local)) return false;
            Rect r = rect.rect;
            return local.x >= r.xMin && local.x <= r.xMax && local.y >= r.yMin && local.y <= r.yMax;
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
            return cam.WorldToScreenPoint(worldPoint);
        }
    }

    /// <summary>Where UI is drawn: render mode, camera and sorting, held as set.</summary>
    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    public sealed class Canvas : Behaviour
    {
        [SerializeField] private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField] private Camera m_Camera;
        [SerializeField] private bool m_OverrideSorting;
        [SerializeField] private int m_SortingOrder;
        [SerializeField] private string m_SortingLayerName = "Default";
        [SerializeField] private int m_SortingLayerID;
        [SerializeField] private AdditionalCanvasShaderChannels m_AdditionalShaderChannelsFlag = AdditionalCanvasShaderChannels.None;

        public RenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; } }
        public Camera worldCamera { get { return m_Camera; } set { m_Camera = value; } }
        public bool overrideSorting { get { return m_OverrideSorting; } set { m_OverrideSorting = value; } }
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
        /// <summary>
        /// The name and the ID are held apart here, so setting one leaves the other unchanged,
        /// unlike Unity.
        /// </summary>
        public string sortingLayerName { get { return m_SortingLayerName; } set { m_SortingLayerName = value; } }
        public int sortingLayerID { get { return m_SortingLayerID; } set { m_SortingLayerID = value; } }
        public AdditionalCanvasShaderChannels additionalShaderChannels { get { return m_AdditionalShaderChannelsFlag; } set { m_AdditionalShaderChannelsFlag = value; } }

        /// <summary>
        /// Unity reports the order in which the canvas was emitted for rendering, not its
        /// sortingOrder.
        /// </summary>
        public int renderOrder { get { return m_SortingOrder; } }
    }

    /// <summary>Fades and blocks a UI subtree: alpha, interactable, blocksRaycasts (read by selectables and raycasts).</summary>
    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;
        [SerializeField] private bool m_IgnoreParentGroups;

        public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
        public bool ignoreParentGroups { get { return m_IgnoreParentGroups; } set { m_IgnoreParentGroups = value; } }

        /// <summary>True when no enabled group from the object up to an ignoreParentGroups one turns the flag off.</summary>
        internal static bool Allows(GameObject go, Func<CanvasGroup, bool> flag)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!flag(g)) return false;
                    if (g.ignoreParentGroups) return true;
                }
            }
            return true;
        }
    }

    /// <summary>What a Graphic draws with: the colour and alpha that cross-fades change (over loop time).</summary>
    public sealed class CanvasRenderer : Component
    {
        private Color _color = Color.white;
        private float _alpha = 1f;

        public Color GetColor() { return _color; }
        public void SetColor(Color color) { _color = color; }
        public float GetAlpha() { return _alpha; }
        public void SetAlpha(float alpha) { _alpha = alpha; }
    }
}
