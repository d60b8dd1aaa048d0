// Stand-in for TextMesh Pro text: TMP_Text, TextMeshProUGUI, text info, fonts, TMPro_EventManager (plain metrics).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Stubs.Engine;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace TMPro
{
    /// <summary>
    /// Imitates TextMesh Pro text with fixed metrics. Each change marks the text dirty.
    /// GenerateTextMesh then rebuilds its layout (lines, a four-vertex quad per non-whitespace
    /// character, and bounds) in four cases: when textInfo or bounds is read, on ForceMeshUpdate,
    /// or at the engine loop's AfterUpdate. Each rebuild raises
    /// TMPro_EventManager.TEXT_CHANGED_EVENT. The dirty set and the event's listeners are cleared
    /// on EngineLoop.OnReset.
    /// </summary>
    [Flags]
    public enum FontStyles { Normal = 0, LowerCase = 8, UpperCase = 16, SmallCaps = 32 }

    public enum TextAlignmentOptions { TopLeft = 257 }

    public enum HorizontalAlignmentOptions { Center = 2, Right = 4 }

    public enum TextWrappingModes { NoWrap = 0, Normal = 1, PreserveWhitespace = 2 }

    /// <summary>A delegate list that TMP uses for its global events.</summary>
    public class FastAction<A>
    {
        private readonly List<Action<A>> _delegates = new List<Action<A>>();

        public void Add(Action<A> rhs) { if (!_delegates.Contains(rhs)) _delegates.Add(rhs); }
        public void Remove(Action<A> rhs) { _delegates.Remove(rhs); }
        public void Call(A a) { foreach (Action<A> d in _delegates.ToArray()) d(a); }
        internal void Clear() { _delegates.Clear(); }
    }

    /// <summary>TMP's global events; TEXT_CHANGED_EVENT is raised each time a text's mesh is generated.</summary>
    public static class TMPro_EventManager
    {
        public static readonly FastAction<Object> TEXT_CHANGED_EVENT = new FastAction<Object>();

        static TMPro_EventManager()
        {
            EngineLoop.OnReset += () =>
            {
                TEXT_CHANGED_EVENT.Clear();
            };
        }

        public static void ON_TEXT_CHANGED(Object obj) { TEXT_CHANGED_EVENT.Call(obj); }
    }

    public abstract class TMP_Asset : ScriptableObject
    {
    }

    /// <summary>A font for TMP text (holds its name and fallbacks; no glyphs).</summary>
    public class TMP_FontAsset : TMP_Asset
    {
    }

    public struct TMP_CharacterInfo
    {
        public char character;
        public int index;
        public int stringLength;
        public bool isVisible;
        public int vertexIndex;
        public int materialReferenceIndex;
        public int lineNumber;
        public int pageNumber;
        public float pointSize;
        public float baseLine;
        public float ascender;
        public float descender;
        public float xAdvance;
        public float origin;
        public Vector3 topLeft;
        public Vector3 bottomLeft;
        public Vector3 topRight;
        public Vector3 bottomRight;
        public Color32 color;
        public FontStyles style;
    }

    public struct TMP_MeshInfo
    {
        public Vector3[] vertices;
        public Color32[] colors32;
        public int vertexCount;
    }

    public struct TMP_LineInfo
    {
        public int characterCount;
        public int firstCharacterIndex;
        public int lastCharacterIndex;
        public float width;
        public float lineHeight;
        public float baseline;
    }

    /// <summary>What the last mesh generation found: characters, their quads, lines.</summary>
    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int characterCount;
        public int spriteCount;
        public int spaceCount;
        public int wordCount;
        public int linkCount;
        public int lineCount;
        public int pageCount;
        public int materialCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[8];
        public TMP_LineInfo[] lineInfo = new TMP_LineInfo[2];
        public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[1];

        public TMP_TextInfo(TMP_Text textComponent) { this.textComponent = textComponent; }

        public void Clear()
        {
            characterCount = spriteCount = spaceCount = wordCount = linkCount = lineCount = 0;
            pageCount = 0;
        }
    }

    /// <summary>
    /// TMP text. Metrics are plain: every character is half the font size wide and a line is the font size
    /// high, so preferred size, wrapping, overflow and auto-size follow the text and the rect. The mesh (text
    /// info) is generated on ForceMeshUpdate, when read after a change, and at the end of a frame after a change;
    /// each generation raises TMPro_EventManager.TEXT_CHANGED_EVENT.
    /// </summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        private static readonly Regex TagPattern = new Regex(@"<(/?[a-zA-Z#][^<>]*|/)>", RegexOptions.Compiled);
        private static readonly HashSet<TMP_Text> Dirty = new HashSet<TMP_Text>();
        private static readonly HashSet<TMP_Text> Generating = new HashSet<TMP_Text>();
        private static bool _hooked;

        [SerializeField] [TextArea(5, 10)] protected string m_text = "";
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected float m_fontSizeBase = 36f;
        [SerializeField] protected float m_fontSizeMin = 18f;
        [SerializeField] protected float m_fontSizeMax = 72f;
        [SerializeField] protected bool m_enableAutoSizing;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected TextWrappingModes m_TextWrappingMode = TextWrappingModes.Normal;
        [SerializeField] protected bool m_isRichText = true;
        [SerializeField] protected bool m_parseCtrlCharacters = true;
        [SerializeField] protected int m_maxVisibleCharacters = 99999;
        [SerializeField] protected int m_maxVisibleLines = 99999;
        [SerializeField] protected int m_firstVisibleCharacter;
        [SerializeField] protected float m_characterSpacing;
        [SerializeField] protected float m_lineSpacing;
        [SerializeField] protected Vector4 m_margin;

        [NonSerialized] protected TMP_TextInfo m_textInfo;
        [NonSerialized] private bool m_havePropertiesChanged = true;
        [NonSerialized] private Bounds m_bounds;

        public virtual string text
        {
            get { return m_text; }
            set
            {
                if (m_text == value) return;
                m_text = value ?? "";
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        public TMP_FontAsset font { get { return m_fontAsset; } set { if (m_fontAsset == value) return; m_fontAsset = value; SetAllDirty(); } }

        public float fontSize { get { return m_fontSize; } set { if (m_fontSize == value) return; m_fontSize = value; if (!m_enableAutoSizing) m_fontSizeBase = value; SetAllDirty(); } }
        public float fontSizeMin { get { return m_fontSizeMin; } set { m_fontSizeMin = value; SetAllDirty(); } }
        public float fontSizeMax { get { return m_fontSizeMax; } set { m_fontSizeMax = value; SetAllDirty(); } }
        public bool enableAutoSizing { get { return m_enableAutoSizing; } set { if (m_enableAutoSizing == value) return; m_enableAutoSizing = value; SetAllDirty(); } }
        public bool enableWordWrapping
        {
            get { return m_TextWrappingMode == TextWrappingModes.Normal || m_TextWrappingMode == TextWrappingModes.PreserveWhitespace; }
            set { m_TextWrappingMode = value ? TextWrappingModes.Normal : TextWrappingModes.NoWrap; SetAllDirty(); }
        }
        public int maxVisibleCharacters { get { return m_maxVisibleCharacters; } set { if (m_maxVisibleCharacters == value) return; m_maxVisibleCharacters = value; SetVerticesDirty(); } }

        public bool havePropertiesChanged
        {
            get { return m_havePropertiesChanged; }
            set { m_havePropertiesChanged = value; if (value) MarkDirty(); }
        }

        public TMP_TextInfo textInfo
        {
            get
            {
                if (m_textInfo == null || m_havePropertiesChanged) GenerateTextMesh();
                return m_textInfo;
            }
        }

        public Bounds bounds { get { EnsureMesh(); return m_bounds; } }

        public float preferredWidth { get { return Measure(ParsedText, CurrentSize, float.PositiveInfinity).x; } }
        public float preferredHeight { get { return Measure(ParsedText, CurrentSize, WrapWidth).y; } }
        public float minWidth { get { return 0f; } }
        public float minHeight { get { return 0f; } }
        public float flexibleWidth { get { return -1f; } }
        public float flexibleHeight { get { return -1f; } }

        /// <summary>
        /// Both arguments are ignored here, and the mesh is regenerated even on an inactive object.
        /// In TextMesh Pro they decide whether an inactive text is updated and whether the text is
        /// parsed again.
        /// </summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { GenerateTextMesh(); }

        /// <summary>Pushes edited vertices to the mesh (nothing to draw here, so the edited vertices stay as they are).</summary>
        public void UpdateVertexData() { }

        public override void SetVerticesDirty() { MarkDirty(); }
        public override void SetLayoutDirty() { MarkDirty(); }
        /// <summary>
        /// Empty in this stub. TextMesh Pro marks the material dirty and registers the text for a
        /// graphic rebuild.
        /// </summary>
        public override void SetMaterialDirty() { }

        protected override void OnEnable()
        {
            base.OnEnable();
            MarkDirty();
        }

        private void MarkDirty()
        {
            m_havePropertiesChanged = true;
            HookFrameEnd();
            Dirty.Add(this);
        }

        private void EnsureMesh()
        {
            if (m_textInfo == null || m_havePropertiesChanged) GenerateTextMesh();
        }

        private static void HookFrameEnd()
        {
            if (_hooked) return;
            _hooked = true;
            EngineLoop.AfterUpdate += RebuildDirty;
            EngineLoop.OnReset += () =>
            {
                Dirty.Clear();
                Generating.Clear();
            };
        }

        /// <summary>The canvas rebuild at the end of a frame: texts changed this frame get their mesh.</summary>
        private static void RebuildDirty()
        {
            if (Dirty.Count == 0) return;
            var texts = new List<TMP_Text>(Dirty);
            Dirty.Clear();
            foreach (TMP_Text t in texts)
            {
                if (t != null && t.isActiveAndEnabled && t.m_havePropertiesChanged) t.GenerateTextMesh();
            }
        }

        private string ParsedText { get { return Parse(m_text); } }

        private string Parse(string source)
        {
            if (string.IsNullOrEmpty(source)) return "";
            string s = source;
            if (m_parseCtrlCharacters) s = s.Replace("\\n", "\n").Replace("\\t", "\t");
            // Rich-text tags are removed here, not applied. A br tag becomes a newline and any
            // sprite tag becomes one placeholder character. Every other tag, such as color or
            // size, disappears and has no effect on layout, whereas TextMesh Pro applies them.
            if (m_isRichText)
            {
                s = TagPattern.Replace(s, m =>
                {
                    string tag = m.Groups[1].Value.ToLowerInvariant();
                    if (tag == "br") return "\n";
                    if (tag.StartsWith("sprite")) return "\u25A1";
                    return "";
                });
            }
            // SmallCaps is treated here as UpperCase at full size, while TextMesh Pro draws the
            // lowered letters at a reduced size.
            if ((m_fontStyle & FontStyles.UpperCase) != 0 || (m_fontStyle & FontStyles.SmallCaps) != 0) s = s.ToUpperInvariant();
            else if ((m_fontStyle & FontStyles.LowerCase) != 0) s = s.ToLowerInvariant();
            return s;
        }

        private float CurrentSize { get { return m_fontSize; } }

        private Rect TextRect
        {
            get
            {
                var rt = transform as RectTransform;
                Rect r = rt != null ? rt.rect : new Rect(0f, 0f, 0f, 0f);
                return new Rect(r.x + m_margin.x, r.y + m_margin.w, Mathf.Max(0f, r.width - m_margin.x - m_margin.z), Mathf.Max(0f, r.height - m_margin.y - m_margin.w));
            }
        }

        private float WrapWidth
        {
            get
            {
                float w = TextRect.width;
                return enableWordWrapping && w > 0f ? w : float.PositiveInfinity;
            }
        }

        /// <summary>
        /// Every character gets the same width: half the point size, plus the character spacing as
        /// a percentage of the size. For example, size 36 with spacing 0 gives 18 per character.
        /// TextMesh Pro uses each glyph's own advance from the font asset instead.
        /// </summary>
        private float CharWidth(float size) { return size * 0.5f + m_characterSpacing * 0.01f * size; }
        private float LineHeight(float size) { return size * (1f + m_lineSpacing * 0.01f); }

        /// <summary>Splits the text into lines: at newlines, and at spaces where a line would be wider than the width.</summary>
        private List<(int start, int length)> Lines(string parsed, float size, float width)
        {
            var lines = new List<(int, int)>();
            float cw = CharWidth(size);
            int maxChars = float.IsPositiveInfinity(width) || cw <= 0f ? int.MaxValue : Math.Max(1, (int)Math.Floor(width / cw + 1e-4));
            int lineStart = 0;
            for (int i = 0; i <= parsed.Length; i++)
            {
                if (i == parsed.Length || parsed[i] == '\n')
                {
                    AddWrapped(parsed, lineStart, i - lineStart, maxChars, lines);
                    lineStart = i + 1;
                }
            }
            return lines;
        }

        private static void AddWrapped(string s, int start, int length, int maxChars, List<(int, int)> lines)
        {
            while (length > maxChars)
            {
                int cut = s.LastIndexOf(' ', start + maxChars, maxChars + 1);
                int take = cut > start ? cut - start : maxChars;
                lines.Add((start, take));
                int skip = cut > start ? take + 1 : take;
                start += skip;
                length -= skip;
            }
            lines.Add((start, Math.Max(0, length)));
        }

        private Vector2 Measure(string parsed, float size, float width)
        {
            if (parsed.Length == 0) return Vector2.zero;
            List<(int start, int length)> lines = Lines(parsed, size, width);
            int longest = 0;
            foreach (var l in lines) longest = Math.Max(longest, l.length);
            return new Vector2(longest * CharWidth(size), lines.Count * LineHeight(size));
        }

        private bool Fits(string parsed, float size)
        {
            Rect r = TextRect;
            if (r.width <= 0f && r.height <= 0f) return true;
            Vector2 m = Measure(parsed, size, enableWordWrapping && r.width > 0f ? r.width : float.PositiveInfinity);
            bool widthOk = r.width <= 0f || m.x <= r.width + 1e-3f;
            bool heightOk = r.height <= 0f || m.y <= r.height + 1e-3f;
            return widthOk && heightOk;
        }

        /// <summary>Lays the text out: auto-size, lines, one quad per visible character, bounds; then TEXT_CHANGED_EVENT.</summary>
        protected void GenerateTextMesh()
        {
            string parsed = ParsedText;
            if (m_enableAutoSizing)
            {
                float size = m_fontSizeMax;
                while (size > m_fontSizeMin && !Fits(parsed, size)) size = Mathf.Max(m_fontSizeMin, size - 1f);
                m_fontSize = size;
            }
            float cw = CharWidth(m_fontSize);
            float lh = LineHeight(m_fontSize);
            Rect r = TextRect;
            List<(int start, int length)> lines = Lines(parsed, m_fontSize, WrapWidth);

            if (m_textInfo == null) m_textInfo = new TMP_TextInfo(this);
            TMP_TextInfo info = m_textInfo;
            info.Clear();
            int count = parsed.Length;
            if (info.characterInfo == null || info.characterInfo.Length < count) info.characterInfo = new TMP_CharacterInfo[Math.Max(8, count)];
            if (info.lineInfo == null || info.lineInfo.Length < lines.Count) info.lineInfo = new TMP_LineInfo[Math.Max(2, lines.Count)];
            var vertices = new List<Vector3>();
            Vector3 min = new Vector3(float.MaxValue, float.MaxValue, 0f);
            Vector3 max = new Vector3(float.MinValue, float.MinValue, 0f);
            bool any = false;
            int visibleIndex = 0;
            int words = 0;
            bool inWord = false;
            for (int li = 0; li < lines.Count; li++)
            {
                var (start, length) = lines[li];
                float lineWidth = length * cw;
                float x0 = r.x;
                // Only the low byte of the alignment, its horizontal part, is read, and every line
                // is placed from the top of the rect. So vertical alignment such as middle or
                // bottom has no effect in this stub, unlike in TextMesh Pro.
                int h = (int)m_textAlignment & 0xFF;
                if (h == (int)HorizontalAlignmentOptions.Center) x0 = r.x + (r.width - lineWidth) * 0.5f;
                else if (h == (int)HorizontalAlignmentOptions.Right) x0 = r.xMax - lineWidth;
                float top = r.yMax - li * lh;
                float baseLine = top - m_fontSize * 0.8f;
                info.lineInfo[li] = new TMP_LineInfo
                {
                    firstCharacterIndex = start,
                    lastCharacterIndex = start + length - 1,
                    characterCount = length,
                    width = lineWidth,
                    lineHeight = lh,
                    baseline = baseLine,
                };
                int end = li + 1 < lines.Count ? lines[li + 1].start : count;
                for (int i = start; i < end; i++)
                {
                    char c = parsed[i];
                    int col = i - start;
                    float x = x0 + Math.Min(col, length) * cw;
                    bool whitespace = char.IsWhiteSpace(c);
                    bool visible = !whitespace && i >= m_firstVisibleCharacter && i < m_maxVisibleCharacters && li < m_maxVisibleLines;
                    var ci = new TMP_CharacterInfo
                    {
                        character = c,
                        index = i,
                        stringLength = 1,
                        isVisible = visible,
                        vertexIndex = 0,
                        materialReferenceIndex = 0,
                        lineNumber = li,
                        pageNumber = 0,
                        pointSize = m_fontSize,
                        baseLine = baseLine,
                        ascender = top,
                        descender = top - lh,
                        xAdvance = x + cw,
                        origin = x,
                        bottomLeft = new Vector3(x, baseLine - m_fontSize * 0.2f, 0f),
                        topLeft = new Vector3(x, top, 0f),
                        topRight = new Vector3(x + cw, top, 0f),
                        bottomRight = new Vector3(x + cw, baseLine - m_fontSize * 0.2f, 0f),
                        color = color,
                        style = m_fontStyle,
                    };
                    if (!whitespace)
                    {
                        ci.vertexIndex = visibleIndex * 4;
                        vertices.Add(ci.bottomLeft);
                        vertices.Add(ci.topLeft);
                        vertices.Add(ci.topRight);
                        vertices.Add(ci.bottomRight);
                        visibleIndex++;
                        if (visible)
                        {
                            min = Vector3.Min(min, ci.bottomLeft);
                            max = Vector3.Max(max, ci.topRight);
                            any = true;
                        }
                    }
                    if (c == ' ') info.spaceCount++;
                    if (!whitespace && !inWord) words++;
                    inWord = !whitespace;
                    info.characterInfo[i] = ci;
                }
            }
            info.characterCount = count;
            info.wordCount = words;
            info.lineCount = count == 0 ? 0 : lines.Count;
            info.pageCount = count == 0 ? 0 : 1;
            // All characters share one material and one mesh info entry, and there is at most one
            // page. TextMesh Pro keeps an entry per material and splits text into pages by its
            // overflow mode.
            info.materialCount = 1;
            if (info.meshInfo == null || info.meshInfo.Length < 1) info.meshInfo = new TMP_MeshInfo[1];
            var colors = new Color32[vertices.Count];
            Color32 c32 = color;
            for (int i = 0; i < colors.Length; i++) colors[i] = c32;
            info.meshInfo[0] = new TMP_MeshInfo { vertices = vertices.ToArray(), colors32 = colors, vertexCount = vertices.Count };

            m_bounds = any ? new Bounds((min + max) * 0.5f, max - min) : new Bounds(Vector3.zero, Vector3.zero);
            m_havePropertiesChanged = false;
            Dirty.Remove(this);

            if (Generating.Add(this))
            {
                try
                {
                    TMPro_EventManager.ON_TEXT_CHANGED(this);
                }
                finally
                {
                    Generating.Remove(this);
                }
            }
        }
    }

    /// <summary>TMP text on a canvas.</summary>
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    [DisallowMultipleComponent]
    public class TextMeshProUGUI : TMP_Text, ILayoutElement
    {
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual int layoutPriority { get { return 0; } }
    }
}
