// Stand-in for TMPro.TMP_Dropdown: options, value (onValueChanged), caption refresh, and a list that opens and closes.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// A dropdown. Show builds the list (CreateDropdownList from the template, one Toggle item per option; a click
    /// on an item picks it and closes the list); Hide destroys it after the fade (DestroyDropdownList).
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class TMP_Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        /// <summary>
        /// Imitates a TextMesh Pro dropdown: a list of options, a value clamped to them that raises
        /// onValueChanged, a caption refreshed from the selected option, and a list that Show
        /// builds under the dropdown and Hide destroys after a real-time delay.
        /// </summary>
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;
            [SerializeField] private Sprite m_Image;

            public OptionData() { }
            public OptionData(string text) { m_Text = text; }

            public string text { get { return m_Text; } set { m_Text = value; } }
            public Sprite image { get { return m_Image; } set { m_Image = value; } }
        }

        [Serializable]
        public class OptionDataList
        {
            [SerializeField] private List<OptionData> m_Options = new List<OptionData>();

            public List<OptionData> options { get { return m_Options; } set { m_Options = value; } }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        /// <summary>One entry of the open list.</summary>
        protected internal class DropdownItem : MonoBehaviour, IPointerEnterHandler, ICancelHandler
        {
            [SerializeField] private TMP_Text m_Text;
            [SerializeField] private RectTransform m_RectTransform;
            [SerializeField] private Toggle m_Toggle;

            public TMP_Text text { get { return m_Text; } set { m_Text = value; } }
            public RectTransform rectTransform { get { return m_RectTransform; } set { m_RectTransform = value; } }
            public Toggle toggle { get { return m_Toggle; } set { m_Toggle = value; } }

            public virtual void OnPointerEnter(PointerEventData eventData) { EventSystem.current.SetSelectedGameObject(gameObject); }

            public virtual void OnCancel(BaseEventData eventData)
            {
                TMP_Dropdown dropdown = GetComponentInParent<TMP_Dropdown>();
                if (dropdown) dropdown.Hide();
            }
        }

        [SerializeField] private RectTransform m_Template;
        [SerializeField] private TMP_Text m_CaptionText;
        [SerializeField] private Image m_CaptionImage;
        [SerializeField] private Graphic m_Placeholder;
        [SerializeField] private int m_Value;
        [SerializeField] private OptionDataList m_Options = new OptionDataList();
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();
        [SerializeField] private float m_AlphaFadeSpeed = 0.15f;

        [NonSerialized] private GameObject m_Dropdown;
        [NonSerialized] private readonly List<DropdownItem> m_Items = new List<DropdownItem>();
        [NonSerialized] private Coroutine m_DelayedDestroy;

        protected TMP_Dropdown() { }

        public TMP_Text captionText { get { return m_CaptionText; } set { m_CaptionText = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public List<OptionData> options
        {
            get { return m_Options.options; }
            set { m_Options.options = value; RefreshShownValue(); }
        }

        public int value
        {
            get { return m_Value; }
            set { SetValue(value); }
        }

        /// <summary>True while the list is open.</summary>
        public bool IsExpanded { get { return m_Dropdown != null; } }

        public void SetValueWithoutNotify(int input) { SetValue(input, false); }

        private void SetValue(int value, bool sendCallback = true)
        {
            if (value == m_Value || options.Count == 0) return;
            m_Value = Mathf.Clamp(value, m_Placeholder ? -1 : 0, options.Count - 1);
            RefreshShownValue();
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }

        protected override void Awake()
        {
            base.Awake();
            if (m_Template) m_Template.gameObject.SetActive(false);
        }

        protected override void Start()
        {
            base.Start();
            RefreshShownValue();
        }

        protected override void OnDisable()
        {
            ImmediateDestroyDropdownList();
            base.OnDisable();
        }

        /// <summary>Shows the selected option on the caption text and image (or the placeholder when there is none).</summary>
        public void RefreshShownValue()
        {
            OptionData data = null;
            if (options.Count > 0 && m_Value >= 0) data = options[Mathf.Clamp(m_Value, 0, options.Count - 1)];
            if (m_CaptionText)
            {
                m_CaptionText.text = data != null && data.text != null ? data.text : "";
            }
            if (m_CaptionImage)
            {
                m_CaptionImage.sprite = data != null ? data.image : null;
                m_CaptionImage.enabled = m_CaptionImage.sprite != null;
            }
            if (m_Placeholder) m_Placeholder.enabled = options.Count == 0 || m_Value == -1;
        }

        public void AddOptions(List<string> options)
        {
            foreach (string s in options) this.options.Add(new OptionData(s));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = m_Placeholder ? -1 : 0;
            RefreshShownValue();
        }

        public virtual void OnPointerClick(PointerEventData eventData) { Show(); }
        public virtual void OnSubmit(BaseEventData eventData) { Show(); }
        public virtual void OnCancel(BaseEventData eventData) { Hide(); }

        /// <summary>Opens the list (when active, interactable and not already open).</summary>
        public void Show()
        {
            if (m_DelayedDestroy != null)
            {
                StopCoroutine(m_DelayedDestroy);
                m_DelayedDestroy = null;
                ImmediateDestroyDropdownList();
            }
            if (!IsActive() || !IsInteractable() || m_Dropdown != null) return;

            GameObject templateObject = m_Template != null ? m_Template.gameObject : null;
            // With no template this stub still opens, using an empty object. TextMesh Pro's
            // dropdown instead checks its template first and does not open when the template is
            // missing or not valid.
            m_Dropdown = CreateDropdownList(templateObject);
            m_Dropdown.name = "Dropdown List";
            m_Dropdown.SetActive(true);
            m_Dropdown.transform.SetParent(transform, false);
            m_Items.Clear();
            for (int i = 0; i < options.Count; i++)
            {
                DropdownItem item = AddItem(options[i], i == m_Value, i);
                m_Items.Add(item);
            }
            if (m_Items.Count > 0 && m_Value >= 0 && m_Value < m_Items.Count && EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(m_Items[m_Value].gameObject);
            }
        }

        private DropdownItem AddItem(OptionData data, bool selected, int index)
        {
            // Each item here is a bare object with a new Toggle and a text label, with no image
            // and no layout. TextMesh Pro copies the template's item for each option and positions
            // it. This stub also adds no blocker behind the list, so a click elsewhere does not
            // close it as it does in TextMesh Pro.
            var go = new GameObject("Item " + index + ": " + (data.text ?? ""), typeof(RectTransform));
            go.transform.SetParent(m_Dropdown.transform, false);
            DropdownItem item = go.AddComponent<DropdownItem>();
            item.rectTransform = (RectTransform)go.transform;
            item.toggle = go.AddComponent<Toggle>();
            item.toggle.SetIsOnWithoutNotify(selected);
            var label = new GameObject("Item Label", typeof(RectTransform));
            label.transform.SetParent(go.transform, false);
            item.text = label.AddComponent<TextMeshProUGUI>();
            item.text.text = data.text ?? "";
            item.toggle.onValueChanged.AddListener(x => OnSelectItem(item.toggle));
            return item;
        }

        /// <summary>An item was clicked: it becomes the value and the list closes.</summary>
        public void OnSelectItem(Toggle toggle)
        {
            if (!toggle.isOn) toggle.SetIsOnWithoutNotify(true);
            int selectedIndex = -1;
            for (int i = 0; i < m_Items.Count; i++)
            {
                if (m_Items[i] != null && m_Items[i].toggle == toggle)
                {
                    selectedIndex = i;
                    break;
                }
            }
            if (selectedIndex < 0) return;
            value = selectedIndex;
            Hide();
        }

        /// <summary>Closes the list: it is destroyed once the fade is over (at once when inactive).</summary>
        public void Hide()
        {
            if (m_DelayedDestroy != null || m_Dropdown == null) return;
            if (IsActive())
            {
                // The list is only kept for the fade time and then destroyed. Unlike TextMesh Pro,
                // which fades the list's alpha to zero over that time, nothing fades here.
                m_DelayedDestroy = StartCoroutine(DelayedDestroyDropdownList(m_AlphaFadeSpeed));
            }
            else
            {
                ImmediateDestroyDropdownList();
            }
            Select();
        }

        private IEnumerator DelayedDestroyDropdownList(float delay)
        {
            yield return new WaitForSecondsRealtime(delay);
            m_DelayedDestroy = null;
            ImmediateDestroyDropdownList();
        }

        private void ImmediateDestroyDropdownList()
        {
            m_Items.Clear();
            if (m_Dropdown != null)
            {
                GameObject list = m_Dropdown;
                m_Dropdown = null;
                DestroyDropdownList(list);
            }
            if (m_DelayedDestroy != null) StopCoroutine(m_DelayedDestroy);
            m_DelayedDestroy = null;
        }

        /// <summary>Makes the list object: a copy of the template (an empty object when there is no template).</summary>
        protected virtual GameObject CreateDropdownList(GameObject template)
        {
            if (template == null) return new GameObject("Dropdown List", typeof(RectTransform));
            return Instantiate(template);
        }

        protected virtual void DestroyDropdownList(GameObject dropdownList)
        {
            Destroy(dropdownList);
        }
    }
}
