// Stand-in for UnityEngine.UI layout and scrolling: ScrollRect, layout groups, fitters, LayoutRebuilder (values held).
using System;
using Stubs.Engine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }

    public interface ILayoutController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    public interface ILayoutGroup : ILayoutController { }
    public interface ILayoutSelfController : ILayoutController { }

    /// <summary>
    /// A scroll view. The normalized positions are held (1 = top/left... as Unity: vertical 1 is the top) and kept
    /// in step with the scrollbars: moving a scrollbar moves the view, and setting the view moves the scrollbars.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler, ICanvasElement, ILayoutElement, ILayoutGroup
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private Scrollbar m_HorizontalScrollbar;
        [SerializeField] private Scrollbar m_VerticalScrollbar;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        /// <summary>
        /// The position is held rather than read back from where the content lies, so moving
        /// m_Content directly leaves the normalized positions and the scrollbars as they were,
        /// unlike Unity, which derives them from the content bounds.
        /// </summary>
        [SerializeField] private Vector2 m_NormalizedPosition = new Vector2(0f, 1f);

        [NonSerialized] private bool m_Dragging;
        [NonSerialized] private Scrollbar m_ListenedHorizontal;
        [NonSerialized] private Scrollbar m_ListenedVertical;

        protected ScrollRect() { }

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public MovementType movementType { get { return m_MovementType; } set { m_MovementType = value; } }

        public float horizontalNormalizedPosition { get { return m_NormalizedPosition.x; } set { SetNormalizedPosition(value, 0); } }
        public float verticalNormalizedPosition { get { return m_NormalizedPosition.y; } set { SetNormalizedPosition(value, 1); } }

        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (m_NormalizedPosition[axis] == value) return;
            if (m_Content != null)
            {
                // The content moves by the part of it the view hides: vertically 1 shows its top and 0 its bottom, horizontally 0 its left end and 1 its right end.
                Rect view = (m_Viewport != null ? m_Viewport : (RectTransform)transform).rect;
                float hidden = axis == 0 ? m_Content.rect.width - view.width : m_Content.rect.height - view.height;
                Vector2 a = m_Content.anchoredPosition;
                a[axis] -= (value - m_NormalizedPosition[axis]) * hidden;
                m_Content.anchoredPosition = a;
            }
            Vector2 p = m_NormalizedPosition;
            p[axis] = value;
            m_NormalizedPosition = p;
            Scrollbar bar = axis == 0 ? m_HorizontalScrollbar : m_VerticalScrollbar;
            if (bar != null) bar.value = Mathf.Clamp01(value);
            // This fires at once inside the setter, whereas Unity raises onValueChanged from
            // LateUpdate after it sees the content move. Scrollbar size is never set here from the
            // ratio of view to content, unlike Unity.
            m_OnValueChanged.Invoke(m_NormalizedPosition);
        }

        private void SetHorizontalFromBar(float value) { SetNormalizedPosition(value, 0); }
        private void SetVerticalFromBar(float value) { SetNormalizedPosition(value, 1); }

        private void Listen()
        {
            if (m_ListenedHorizontal != null) m_ListenedHorizontal.onValueChanged.RemoveListener(SetHorizontalFromBar);
            if (m_ListenedVertical != null) m_ListenedVertical.onValueChanged.RemoveListener(SetVerticalFromBar);
            m_ListenedHorizontal = null;
            m_ListenedVertical = null;
            if (!IsActive()) return;
            if (m_HorizontalScrollbar != null)
            {
                m_HorizontalScrollbar.onValueChanged.AddListener(SetHorizontalFromBar);
                m_ListenedHorizontal = m_HorizontalScrollbar;
            }
            if (m_VerticalScrollbar != null)
            {
                m_VerticalScrollbar.onValueChanged.AddListener(SetVerticalFromBar);
                m_ListenedVertical = m_VerticalScrollbar;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Listen();
        }

        protected override void OnDisable()
        {
            if (m_ListenedHorizontal != null) m_ListenedHorizontal.onValueChanged.RemoveListener(SetHorizontalFromBar);
            if (m_ListenedVertical != null) m_ListenedVertical.onValueChanged.RemoveListener(SetVerticalFromBar);
            m_ListenedHorizontal = null;
            m_ListenedVertical = null;
            m_Dragging = false;
            base.OnDisable();
        }

        /// <summary>
        /// Elastic clamps just as Clamped does here, so the content never overshoots and springs
        /// back. No inertia carries it on after OnEndDrag either, unlike Unity.
        /// </summary>
        private float Clamp(float v) { return m_MovementType == MovementType.Unrestricted ? v : Mathf.Clamp01(v); }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            m_Dragging = true;
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_Dragging = false;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            Vector2 delta = eventData.delta;
            float height = m_Content != null ? m_Content.rect.height : 0f;
            if (m_Vertical && height > 0f) verticalNormalizedPosition = Clamp(verticalNormalizedPosition + delta.y / height);
            float width = m_Content != null ? m_Content.rect.width : 0f;
            if (m_Horizontal && width > 0f) horizontalNormalizedPosition = Clamp(horizontalNormalizedPosition - delta.x / width);
        }

        public virtual void Rebuild(CanvasUpdate executing) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth { get { return -1f; } }
        public virtual float preferredWidth { get { return -1f; } }
        public virtual float flexibleWidth { get { return -1f; } }
        public virtual float minHeight { get { return -1f; } }
        public virtual float preferredHeight { get { return -1f; } }
        public virtual float flexibleHeight { get { return -1f; } }
        public virtual int layoutPriority { get { return -1; } }
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
    }

    /// <summary>Base of the layout groups: padding, held as set (no layout pass runs here).</summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();

        [NonSerialized] private Vector2 m_TotalMinSize;
        [NonSerialized] private Vector2 m_TotalPreferredSize;
        [NonSerialized] private Vector2 m_TotalFlexibleSize;

        public RectOffset padding { get { return m_Padding; } set { m_Padding = value; SetDirty(); } }

        /// <summary>
        /// No layout input is gathered from the children and the totals are never written, so min,
        /// preferred and flexible sizes stay zero here, unlike Unity.
        /// </summary>
        public virtual void CalculateLayoutInputHorizontal() { }
        public abstract void CalculateLayoutInputVertical();
        public virtual float minWidth { get { return m_TotalMinSize.x; } }
        public virtual float preferredWidth { get { return m_TotalPreferredSize.x; } }
        public virtual float flexibleWidth { get { return m_TotalFlexibleSize.x; } }
        public virtual float minHeight { get { return m_TotalMinSize.y; } }
        public virtual float preferredHeight { get { return m_TotalPreferredSize.y; } }
        public virtual float flexibleHeight { get { return m_TotalFlexibleSize.y; } }
        public virtual int layoutPriority { get { return 0; } }
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        /// <summary>
        /// This is empty in this stub, while Unity's SetDirty marks the layout for rebuild.
        /// </summary>
        protected void SetDirty() { }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true;
        [SerializeField] protected bool m_ChildForceExpandHeight = true;
        [SerializeField] protected bool m_ChildControlWidth = true;
        [SerializeField] protected bool m_ChildControlHeight = true;

        public float spacing { get { return m_Spacing; } set { m_Spacing = value; SetDirty(); } }
        public bool childForceExpandWidth { get { return m_ChildForceExpandWidth; } set { m_ChildForceExpandWidth = value; } }
        public bool childForceExpandHeight { get { return m_ChildForceExpandHeight; } set { m_ChildForceExpandHeight = value; } }
        public bool childControlWidth { get { return m_ChildControlWidth; } set { m_ChildControlWidth = value; } }
        public bool childControlHeight { get { return m_ChildControlHeight; } set { m_ChildControlHeight = value; } }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected VerticalLayoutGroup() { }
        /// <summary>
        /// The children are never sized or placed here, whatever the spacing, padding and control
        /// flags say, unlike Unity's vertical layout.
        /// </summary>
        public override void CalculateLayoutInputVertical() { }
        public override void SetLayoutHorizontal() { }
        public override void SetLayoutVertical() { }
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
    {
        /// <summary>
        /// Only Unconstrained exists and both SetLayout methods are empty, so this fitter never
        /// resizes its rect the way Unity's MinSize and PreferredSize modes do.
        /// </summary>
        public enum FitMode { Unconstrained }

        [SerializeField] protected FitMode m_HorizontalFit = FitMode.Unconstrained;
        [SerializeField] protected FitMode m_VerticalFit = FitMode.Unconstrained;

        protected ContentSizeFitter() { }

        public FitMode horizontalFit { get { return m_HorizontalFit; } set { m_HorizontalFit = value; } }
        public FitMode verticalFit { get { return m_VerticalFit; } set { m_VerticalFit = value; } }

        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : UIBehaviour, ILayoutSelfController
    {
        [SerializeField] private float m_AspectRatio = 1f;

        protected AspectRatioFitter() { }

        public float aspectRatio { get { return m_AspectRatio; } set { m_AspectRatio = value; } }

        /// <summary>
        /// This is empty and there is no aspect mode, so the ratio is held but never applied to the
        /// rect, unlike Unity.
        /// </summary>
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
    }

    /// <summary>Layout rebuilds: there is no layout pass here, so a rebuild only records the request.</summary>
    public class LayoutRebuilder : ICanvasElement
    {
        private RectTransform m_ToRebuild;

        /// <summary>How many rebuilds were asked for (forced or marked) since the last reset.</summary>
        public static int RebuildRequests { get; private set; }

        static LayoutRebuilder()
        {
            EngineLoop.OnReset += () => RebuildRequests = 0;
        }

        public Transform transform { get { return m_ToRebuild; } }

        public bool IsDestroyed() { return m_ToRebuild == null; }
        public void Rebuild(CanvasUpdate executing) { }
        public void LayoutComplete() { }
        public void GraphicUpdateComplete() { }

        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            RebuildRequests++;
        }

        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            if (rect == null) return;
            RebuildRequests++;
        }
    }
}
