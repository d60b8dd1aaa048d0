// Stand-in for TMPro.TMP_InputField: text with its events; editing starts when selected and ends (onEndEdit) when deselected or submitted.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Imitates a TextMesh Pro input field. It holds text that is cleaned and cut to the character
    /// limit, shows that text (as asterisks for passwords) on its text component, and toggles a
    /// placeholder. Focus begins on select, click or submit. Editing ends with onEndEdit on
    /// deselect, submit or cancel, and cancelling can restore the text held when focus began.
    /// </summary>
    public class TMP_InputField : Selectable, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler, ISubmitHandler, ICancelHandler, ICanvasElement, ILayoutElement
    {
        public enum ContentType { Standard, Password }
        public enum InputType { Standard, Password }
        public enum LineType { SingleLine }

        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] private ContentType m_ContentType = ContentType.Standard;
        [SerializeField] private InputType m_InputType = InputType.Standard;
        [SerializeField] private LineType m_LineType = LineType.SingleLine;
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private bool m_ReadOnly;
        [SerializeField] private bool m_OnFocusSelectAll = true;
        [SerializeField] private bool m_RestoreOriginalTextOnEscape = true;
        [SerializeField] private char m_AsteriskChar = '*';
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] private SelectionEvent m_OnSelect = new SelectionEvent();
        [SerializeField] private SelectionEvent m_OnDeselect = new SelectionEvent();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        [NonSerialized] private bool m_AllowInput;
        [NonSerialized] private bool m_WasCanceled;
        [NonSerialized] private string m_OriginalText = "";
        [NonSerialized] private int m_CaretPosition;
        [NonSerialized] private int m_SelectionAnchor;

        protected TMP_InputField() { }

        public OnValidateInput onValidateInput { get; set; }

        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }

        public string text
        {
            get { return m_Text; }
            set { SetText(value); }
        }


        protected virtual void SetText(string value, bool sendCallback = true)
        {
            if (value == null) value = "";
            value = value.Replace("\0", string.Empty);
            if (m_LineType == LineType.SingleLine) value = value.Replace("\n", "").Replace("\t", "");
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
            if (m_Text == value) return;
            m_Text = value;
            if (m_CaretPosition > m_Text.Length) m_CaretPosition = m_SelectionAnchor = m_Text.Length;
            UpdateLabel();
            if (sendCallback) m_OnValueChanged.Invoke(m_Text);
        }

        /// <summary>Shows the text (asterisks for a password) on the text component and the placeholder when empty.</summary>
        protected void UpdateLabel()
        {
            if (m_TextComponent != null)
            {
                m_TextComponent.text = m_ContentType == ContentType.Password || m_InputType == InputType.Password ? new string(m_AsteriskChar, m_Text.Length) : m_Text;
            }
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }

        /// <summary>Typing: appends the characters as the keyboard would (while focused and not read-only).</summary>
        public void ProcessTyping(string input)
        {
            // Typed characters are always appended at the end of the text, even when a selection
            // exists. This stub ignores the caret and the selection that focus makes, whereas
            // TextMesh Pro replaces the selected text with the typed character.
            if (!m_AllowInput || m_ReadOnly || string.IsNullOrEmpty(input)) return;
            string result = m_Text;
            foreach (char c in input)
            {
                char added = onValidateInput != null ? onValidateInput(result, result.Length, c) : c;
                if (added == 0) continue;
                if (m_CharacterLimit > 0 && result.Length >= m_CharacterLimit) break;
                result += added;
            }
            text = result;
            m_CaretPosition = m_SelectionAnchor = m_Text.Length;
        }

        public void ActivateInputField()
        {
            // Focus starts at once in this stub. TextMesh Pro's ActivateInputField only marks the
            // field to be activated on its next update, and on mobile it also opens the touch
            // screen keyboard.
            if (m_TextComponent == null && !isActiveAndEnabled) return;
            if (m_AllowInput) return;
            m_AllowInput = true;
            m_WasCanceled = false;
            m_OriginalText = m_Text;
            if (m_OnFocusSelectAll)
            {
                m_SelectionAnchor = 0;
                m_CaretPosition = m_Text.Length;
            }
        }

        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!m_AllowInput) return;
            m_AllowInput = false;
            if (m_WasCanceled && m_RestoreOriginalTextOnEscape) text = m_OriginalText;
            if (clearSelection) m_SelectionAnchor = m_CaretPosition;
            m_OnEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            m_OnSelect.Invoke(m_Text);
            if (IsInteractable()) ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
            m_OnDeselect.Invoke(m_Text);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            ActivateInputField();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            if (m_AllowInput)
            {
                m_OnSubmit.Invoke(m_Text);
                DeactivateInputField();
            }
            else
            {
                ActivateInputField();
            }
        }

        public virtual void OnCancel(BaseEventData eventData)
        {
            if (!m_AllowInput) return;
            m_WasCanceled = true;
            DeactivateInputField();
        }

        /// <summary>
        /// Dragging does nothing in this stub. TextMesh Pro moves the caret and extends the
        /// selection while the pointer drags.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_Text == null) m_Text = string.Empty;
            UpdateLabel();
        }

        protected override void OnDisable()
        {
            m_AllowInput = false;
            base.OnDisable();
        }

        public virtual void Rebuild(CanvasUpdate update) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth { get { return 0f; } }
        public virtual float preferredWidth { get { return m_TextComponent != null ? m_TextComponent.preferredWidth : 0f; } }
        public virtual float flexibleWidth { get { return -1f; } }
        public virtual float minHeight { get { return 0f; } }
        public virtual float preferredHeight { get { return m_TextComponent != null ? m_TextComponent.preferredHeight : 0f; } }
        public virtual float flexibleHeight { get { return -1f; } }
        public virtual int layoutPriority { get { return 1; } }
    }
}
