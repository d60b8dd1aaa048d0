// Stand-in for the Dialogue System's dialogue UI: IDialogueUI, AbstractDialogueUI, StandardDialogueUI and its subtitle panels, menu panel and response buttons.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PixelCrushers.DialogueSystem
{
    public interface IDialogueUI
    {
        event EventHandler<SelectedResponseEventArgs> SelectedResponseHandler;
        void Open();
        void Close();
        void ShowSubtitle(Subtitle subtitle);
        void HideSubtitle(Subtitle subtitle);
        void ShowResponses(Subtitle subtitle, Response[] responses, float timeout);
        void HideResponses();
    }

    /// <summary>Base of dialogue UIs: reports the chosen response and passes continue clicks to the conversation.</summary>
    public abstract class AbstractDialogueUI : MonoBehaviour, IDialogueUI
    {
        public event EventHandler<SelectedResponseEventArgs> SelectedResponseHandler;

        public bool isOpen { get; protected set; }

        public virtual void Open() { isOpen = true; }

        public virtual void Close() { isOpen = false; }

        public abstract void ShowSubtitle(Subtitle subtitle);
        public abstract void HideSubtitle(Subtitle subtitle);
        public abstract void ShowResponses(Subtitle subtitle, Response[] responses, float timeout);
        public abstract void HideResponses();

        public virtual void ShowContinueButton(Subtitle subtitle) { }
        public virtual void HideContinueButton(Subtitle subtitle) { }

        /// <summary>A response button's click (a Response as data): the conversation goes to that response.</summary>
        public virtual void OnClick(object data)
        {
            if (data is Response response)
            {
                if (response.enabled) SelectedResponseHandler?.Invoke(this, new SelectedResponseEventArgs(response));
            }
        }

        /// <summary>The continue button: the line being shown finishes and the conversation moves on.</summary>
        public virtual void OnContinue()
        {
            OnContinueConversation();
        }

        public virtual void OnContinueConversation()
        {
            ConversationView view = DialogueManager.conversationView;
            if (view != null) view.HandleContinueButtonClick();
        }
    }

    /// <summary>The panels of a StandardDialogueUI, as the inspector assigns them.</summary>
    [Serializable]
    public class StandardUIDialogueControls
    {
        public PixelCrushers.UIPanel mainPanel;
        public StandardUISubtitlePanel[] subtitlePanels = new StandardUISubtitlePanel[0];
        public StandardUISubtitlePanel defaultNPCSubtitlePanel;
        public StandardUISubtitlePanel defaultPCSubtitlePanel;
        public StandardUIMenuPanel[] menuPanels = new StandardUIMenuPanel[0];
        public StandardUIMenuPanel defaultMenuPanel;
    }

    /// <summary>
    /// The standard dialogue UI: a main panel, an NPC and a player subtitle panel (falling back to subtitlePanels
    /// or the ones in its children) and a menu panel of response buttons.
    /// </summary>
    public class StandardDialogueUI : AbstractDialogueUI
    {
        public StandardUIDialogueControls conversationUIElements = new StandardUIDialogueControls();

        private readonly List<PixelCrushers.UIPanel> m_panelsToReopen = new List<PixelCrushers.UIPanel>();
        private StandardUIMenuPanel m_activeMenuPanel;
        private bool m_dialoguePanelHidden;

        /// <summary>Starts hidden: every panel is closed until a conversation opens the UI.</summary>
        protected virtual void Start()
        {
            if (isOpen) return;
            foreach (StandardUISubtitlePanel panel in AllSubtitlePanels()) panel.Close();
            foreach (StandardUIMenuPanel panel in AllMenuPanels()) panel.Close();
            if (conversationUIElements.mainPanel != null) conversationUIElements.mainPanel.Close();
        }

        public override void Open()
        {
            base.Open();
            m_dialoguePanelHidden = false;
            m_panelsToReopen.Clear();
            if (conversationUIElements.mainPanel != null) conversationUIElements.mainPanel.Open();
        }

        public override void Close()
        {
            base.Close();
            HideResponses();
            foreach (StandardUISubtitlePanel panel in AllSubtitlePanels())
            {
                panel.HideSubtitle(panel.currentSubtitle);
                panel.Close();
            }
            foreach (StandardUIMenuPanel panel in AllMenuPanels()) panel.Close();
            if (conversationUIElements.mainPanel != null) conversationUIElements.mainPanel.Close();
            m_dialoguePanelHidden = false;
            m_panelsToReopen.Clear();
        }

        public override void ShowSubtitle(Subtitle subtitle)
        {
            StandardUISubtitlePanel panel = GetSubtitlePanel(subtitle);
            if (panel == null)
            {
                Debug.LogWarning("Dialogue System: The dialogue UI has no subtitle panel to show '" + subtitle.formattedText.text + "'.");
                return;
            }
            if (m_dialoguePanelHidden)
            {
                panel.SetContent(subtitle);
                if (!m_panelsToReopen.Contains(panel)) m_panelsToReopen.Add(panel);
                return;
            }
            panel.ShowSubtitle(subtitle);
        }

        public override void HideSubtitle(Subtitle subtitle)
        {
            foreach (StandardUISubtitlePanel panel in AllSubtitlePanels())
            {
                if (panel.currentSubtitle == subtitle) panel.HideSubtitle(subtitle);
            }
        }

        public override void ShowResponses(Subtitle subtitle, Response[] responses, float timeout)
        {
            StandardUIMenuPanel panel = GetMenuPanel();
            if (panel == null)
            {
                Debug.LogWarning("Dialogue System: The dialogue UI has no menu panel to show the responses.");
                return;
            }
            m_activeMenuPanel = panel;
            // The timeout argument is not passed on here, so no response timer ever runs; in the
            // Dialogue System library, the menu panel starts a countdown when timeout is above
            // zero.
            panel.ShowResponses(subtitle, responses, transform);
            if (m_dialoguePanelHidden)
            {
                panel.Close();
                if (!m_panelsToReopen.Contains(panel)) m_panelsToReopen.Add(panel);
            }
        }

        public override void HideResponses()
        {
            if (m_activeMenuPanel != null)
            {
                m_panelsToReopen.Remove(m_activeMenuPanel);
                m_activeMenuPanel.HideResponses();
            }
            m_activeMenuPanel = null;
        }

        public override void ShowContinueButton(Subtitle subtitle)
        {
            StandardUISubtitlePanel panel = GetSubtitlePanel(subtitle);
            if (panel != null) panel.ShowContinueButton();
        }

        public override void HideContinueButton(Subtitle subtitle)
        {
            foreach (StandardUISubtitlePanel panel in AllSubtitlePanels()) panel.HideContinueButton();
        }

        /// <summary>The project's addition: true if the main panel, a subtitle panel holding a line, or the extra panel is in this state.</summary>
        public bool AreAnyPanels(StandardUISubtitlePanel extraSubtitlePanel, PixelCrushers.UIPanel.PanelState state)
        {
            if (conversationUIElements.mainPanel != null && conversationUIElements.mainPanel.panelState == state) return true;
            foreach (StandardUISubtitlePanel panel in AllSubtitlePanels())
            {
                if (panel.currentSubtitle != null && panel.panelState == state) return true;
            }
            return extraSubtitlePanel != null && extraSubtitlePanel.panelState == state;
        }

        public bool AreAnyPanelsClosing(StandardUISubtitlePanel extraSubtitlePanel = null)
        {
            const PixelCrushers.UIPanel.PanelState closing = PixelCrushers.UIPanel.PanelState.Closing;
            if (conversationUIElements.mainPanel != null && conversationUIElements.mainPanel.panelState == closing) return true;
            foreach (StandardUISubtitlePanel panel in AllSubtitlePanels())
            {
                if (panel.panelState == closing) return true;
            }
            foreach (StandardUIMenuPanel panel in AllMenuPanels())
            {
                if (panel.panelState == closing) return true;
            }
            return extraSubtitlePanel != null && extraSubtitlePanel.panelState == closing;
        }

        /// <summary>Hides the open dialogue panels, or opens again the ones that were hidden.</summary>
        internal void SetDialoguePanelVisible(bool show, bool immediate)
        {
            if (!show)
            {
                if (m_dialoguePanelHidden) return;
                m_dialoguePanelHidden = true;
                var open = new List<PixelCrushers.UIPanel>();
                foreach (StandardUISubtitlePanel panel in AllSubtitlePanels()) if (panel.isOpen) open.Add(panel);
                foreach (StandardUIMenuPanel panel in AllMenuPanels()) if (panel.isOpen) open.Add(panel);
                if (conversationUIElements.mainPanel != null && conversationUIElements.mainPanel.isOpen) open.Add(conversationUIElements.mainPanel);
                foreach (PixelCrushers.UIPanel panel in open)
                {
                    if (!m_panelsToReopen.Contains(panel)) m_panelsToReopen.Add(panel);
                    panel.Close();
                }
            }
            else
            {
                if (!m_dialoguePanelHidden) return;
                m_dialoguePanelHidden = false;
                if (conversationUIElements.mainPanel != null && m_panelsToReopen.Contains(conversationUIElements.mainPanel)) conversationUIElements.mainPanel.Open();
                foreach (PixelCrushers.UIPanel panel in m_panelsToReopen.ToArray())
                {
                    if (panel != null && panel != conversationUIElements.mainPanel) panel.Open();
                }
                m_panelsToReopen.Clear();
            }
        }

        private StandardUISubtitlePanel GetSubtitlePanel(Subtitle subtitle)
        {
            StandardUIDialogueControls c = conversationUIElements;
            bool isPC = subtitle != null && subtitle.speakerInfo != null && subtitle.speakerInfo.isPlayer;
            StandardUISubtitlePanel npc = c.defaultNPCSubtitlePanel;
            if (npc == null && c.subtitlePanels != null && c.subtitlePanels.Length > 0) npc = c.subtitlePanels[0];
            StandardUISubtitlePanel[] children = GetComponentsInChildren<StandardUISubtitlePanel>(true);
            if (npc == null && children.Length > 0) npc = children[0];
            if (!isPC) return npc;
            StandardUISubtitlePanel pc = c.defaultPCSubtitlePanel;
            if (pc == null && c.subtitlePanels != null && c.subtitlePanels.Length > 1) pc = c.subtitlePanels[1];
            if (pc == null && children.Length > 1) pc = children[1];
            return pc != null ? pc : npc;
        }

        private StandardUIMenuPanel GetMenuPanel()
        {
            StandardUIDialogueControls c = conversationUIElements;
            if (c.defaultMenuPanel != null) return c.defaultMenuPanel;
            if (c.menuPanels != null && c.menuPanels.Length > 0 && c.menuPanels[0] != null) return c.menuPanels[0];
            return GetComponentInChildren<StandardUIMenuPanel>(true);
        }

        private List<StandardUISubtitlePanel> AllSubtitlePanels()
        {
            var panels = new List<StandardUISubtitlePanel>();
            StandardUIDialogueControls c = conversationUIElements;
            AddPanel(panels, c.defaultNPCSubtitlePanel);
            AddPanel(panels, c.defaultPCSubtitlePanel);
            if (c.subtitlePanels != null) foreach (StandardUISubtitlePanel panel in c.subtitlePanels) AddPanel(panels, panel);
            foreach (StandardUISubtitlePanel panel in GetComponentsInChildren<StandardUISubtitlePanel>(true)) AddPanel(panels, panel);
            return panels;
        }

        private List<StandardUIMenuPanel> AllMenuPanels()
        {
            var panels = new List<StandardUIMenuPanel>();
            StandardUIDialogueControls c = conversationUIElements;
            AddPanel(panels, c.defaultMenuPanel);
            if (c.menuPanels != null) foreach (StandardUIMenuPanel panel in c.menuPanels) AddPanel(panels, panel);
            foreach (StandardUIMenuPanel panel in GetComponentsInChildren<StandardUIMenuPanel>(true)) AddPanel(panels, panel);
            return panels;
        }

        private static void AddPanel<T>(List<T> panels, T panel) where T : PixelCrushers.UIPanel
        {
            if (panel != null && !panels.Contains(panel)) panels.Add(panel);
        }
    }

    /// <summary>Shows one speaker's lines: the speaker's name, the text (typed by a typewriter on the text's GameObject) and a continue button.</summary>
    public class StandardUISubtitlePanel : PixelCrushers.UIPanel
    {
        public PixelCrushers.UITextField subtitleText = new PixelCrushers.UITextField();
        public PixelCrushers.UITextField portraitName = new PixelCrushers.UITextField();
        /// <summary>Shown while the line waits for the player; unless wired in the inspector, the panel wires its click to OnContinue.</summary>
        public Button continueButton;
        public bool addSpeakerName = false;
        public string addSpeakerNameFormat = "{0}: {1}";

        public Subtitle currentSubtitle { get; private set; }

        protected virtual void Awake()
        {
            if (continueButton != null && continueButton.onClick.GetPersistentEventCount() == 0) continueButton.onClick.AddListener(OnContinue);
        }

        public virtual void ShowSubtitle(Subtitle subtitle)
        {
            Open();
            SetContent(subtitle);
        }

        /// <summary>Puts the line in the fields and starts the typewriter, without opening the panel.</summary>
        public virtual void SetContent(Subtitle subtitle)
        {
            currentSubtitle = subtitle;
            if (subtitle == null) return;
            string speakerName = subtitle.speakerInfo != null ? subtitle.speakerInfo.Name : string.Empty;
            string text = subtitle.formattedText != null ? subtitle.formattedText.text : string.Empty;
            if (addSpeakerName) text = string.Format(addSpeakerNameFormat, speakerName, text);
            portraitName.text = speakerName;
            subtitleText.text = text;
            AbstractTypewriterEffect typewriter = GetTypewriter();
            if (typewriter != null && typewriter.isActiveAndEnabled) typewriter.StartTyping(text);
        }

        public virtual void HideSubtitle(Subtitle subtitle)
        {
            if (subtitle != null && subtitle != currentSubtitle) return;
            AbstractTypewriterEffect typewriter = GetTypewriter();
            if (typewriter != null && typewriter.isPlaying) typewriter.Stop();
            currentSubtitle = null;
            HideContinueButton();
            Close();
        }

        public virtual void ShowContinueButton()
        {
            if (continueButton != null) continueButton.gameObject.SetActive(true);
        }

        public virtual void HideContinueButton()
        {
            if (continueButton != null) continueButton.gameObject.SetActive(false);
        }

        /// <summary>The continue button's click: continues the conversation.</summary>
        public virtual void OnContinue()
        {
            AbstractDialogueUI ui = GetComponentInParent<AbstractDialogueUI>(true);
            if (ui != null) ui.OnContinue();
            else
            {
                ConversationView view = DialogueManager.conversationView;
                if (view != null) view.HandleContinueButtonClick();
            }
        }

        public AbstractTypewriterEffect GetTypewriter()
        {
            GameObject textObject = subtitleText.gameObject;
            return textObject != null ? textObject.GetComponent<AbstractTypewriterEffect>() : null;
        }
    }

    /// <summary>Lists the player's responses on buttons: the assigned buttons first, then copies of the button template.</summary>
    public class StandardUIMenuPanel : PixelCrushers.UIPanel
    {
        public StandardUIResponseButton[] buttons = new StandardUIResponseButton[0];
        public StandardUIResponseButton buttonTemplate;
        public Transform buttonTemplateHolder;

        private readonly List<StandardUIResponseButton> m_instantiatedButtons = new List<StandardUIResponseButton>();

        /// <summary>The buttons made from the template for the responses being shown.</summary>
        public List<StandardUIResponseButton> instantiatedButtons { get { return m_instantiatedButtons; } }

        protected virtual void Awake()
        {
            if (buttonTemplate != null) buttonTemplate.gameObject.SetActive(false);
        }

        public virtual void ShowResponses(Subtitle subtitle, Response[] responses, Transform target)
        {
            Open();
            if (buttonTemplate != null) buttonTemplate.gameObject.SetActive(false);
            ClearResponseButtons();
            responses = responses ?? new Response[0];
            int assigned = 0;
            for (int i = 0; i < responses.Length; i++)
            {
                StandardUIResponseButton button = null;
                while (buttons != null && assigned < buttons.Length && button == null) button = buttons[assigned++];
                if (button == null && buttonTemplate != null)
                {
                    Transform holder = buttonTemplateHolder != null ? buttonTemplateHolder : buttonTemplate.transform.parent;
                    button = Instantiate(buttonTemplate, holder);
                    button.name = "Response: " + StripForName(responses[i].formattedText);
                    m_instantiatedButtons.Add(button);
                }
                if (button == null)
                {
                    Debug.LogWarning("Dialogue System: The menu panel has no button for response '" + responses[i].formattedText.text + "'.");
                    break;
                }
                button.gameObject.SetActive(true);
                SetResponseButton(button, responses[i], target);
            }
        }

        protected virtual void SetResponseButton(StandardUIResponseButton button, Response response, Transform target)
        {
            button.SetFormattedText(response.formattedText);
            button.isVisible = true;
            button.isClickable = response.enabled;
            button.target = target;
            button.response = response;
        }

        public virtual void HideResponses()
        {
            ClearResponseButtons();
            Close();
        }

        private void ClearResponseButtons()
        {
            if (buttons != null)
            {
                foreach (StandardUIResponseButton button in buttons)
                {
                    if (button == null) continue;
                    button.Reset();
                    button.gameObject.SetActive(false);
                }
            }
            foreach (StandardUIResponseButton button in m_instantiatedButtons)
            {
                if (button != null) Destroy(button.gameObject);
            }
            m_instantiatedButtons.Clear();
        }

        private static string StripForName(FormattedText text)
        {
            return text == null ? string.Empty : FormattedText.StripRichText(text.text);
        }
    }

    /// <summary>A response button: shows a response's text and, when clicked, sends OnClick(response) to the dialogue UI.</summary>
    public class StandardUIResponseButton : MonoBehaviour, ISelectHandler
    {
        public Button button;
        public PixelCrushers.UITextField label = new PixelCrushers.UITextField();
        public bool setLabelColor = true;
        public Color defaultColor = Color.white;
        public Color disabledColor = Color.gray;

        private Response m_response;
        private bool m_isVisible;

        public virtual Response response
        {
            get { return m_response; }
            set { m_response = value; }
        }

        /// <summary>The dialogue UI's transform, which receives OnClick(response).</summary>
        public Transform target { get; set; }

        public virtual bool isClickable
        {
            get { return button != null && button.interactable; }
            set
            {
                if (button != null) button.interactable = value;
                if (setLabelColor) label.color = value ? defaultColor : disabledColor;
            }
        }

        public virtual bool isVisible
        {
            get { return m_isVisible; }
            set { m_isVisible = value; }
        }

        public virtual string text
        {
            get { return label.text; }
            set { label.text = value; }
        }

        public virtual void Awake()
        {
            if (button == null) button = GetComponent<Button>();
            if (button != null && button.onClick.GetPersistentEventCount() == 0) button.onClick.AddListener(OnClick);
        }

        public virtual void Reset()
        {
            isClickable = false;
            isVisible = false;
            text = string.Empty;
        }

        public virtual void SetFormattedText(FormattedText formattedText)
        {
            text = formattedText != null ? formattedText.text : string.Empty;
        }

        public virtual void OnClick()
        {
            if (target != null) target.SendMessage("OnClick", response, SendMessageOptions.RequireReceiver);
        }

        public virtual void OnSelect(BaseEventData eventData) { }
    }
}
