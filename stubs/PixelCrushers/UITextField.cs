// Stand-in for PixelCrushers.UITextField: a serializable reference to a text component, with its text, colour and visibility.
using System;
using TMPro;
using UnityEngine;

namespace PixelCrushers
{
    /// <summary>
    /// Wraps a TextMesh Pro text. Without one assigned, the text and colour are held here, so
    /// they still read back as set.
    /// </summary>
    [Serializable]
    public class UITextField
    {
        [SerializeField] private TMP_Text m_textMeshProUGUI;
        [SerializeField] private string m_text = string.Empty;
        [SerializeField] private Color m_color = Color.white;

        public UITextField() { }

        public UITextField(TMP_Text textMeshProUGUI)
        {
            m_textMeshProUGUI = textMeshProUGUI;
        }

        public TMP_Text textMeshProUGUI
        {
            get { return m_textMeshProUGUI; }
            set { m_textMeshProUGUI = value; }
        }

        public GameObject gameObject
        {
            get { return m_textMeshProUGUI != null ? m_textMeshProUGUI.gameObject : null; }
        }

        public string text
        {
            get { return m_textMeshProUGUI != null ? m_textMeshProUGUI.text : m_text; }
            set
            {
                m_text = value;
                if (m_textMeshProUGUI != null) m_textMeshProUGUI.text = value;
            }
        }

        public Color color
        {
            get { return m_textMeshProUGUI != null ? m_textMeshProUGUI.color : m_color; }
            set
            {
                m_color = value;
                if (m_textMeshProUGUI != null) m_textMeshProUGUI.color = value;
            }
        }

        public override string ToString() { return text; }
    }
}
