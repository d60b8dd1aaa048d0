// Stand-in for the Dialogue System's ConversationView: shows subtitles and response menus through the dialogue UI and plays each line's sequence.
using System;
using System.Globalization;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    /// <summary>
    /// The conversation's presentation: shows a subtitle, plays its sequence, and finishes it when the sequence
    /// ends or the player continues (depending on the continue button mode); shows responses and reports the choice.
    /// </summary>
    public class ConversationView : MonoBehaviour
    {
        private IDialogueUI m_ui;
        private Sequencer m_sequencer;
        private DisplaySettings m_settings;
        private Subtitle m_subtitle;
        private bool m_subtitleActive;
        private bool m_waitForContinue;
        private bool m_subtitleShown;
        private bool m_showingResponses;
        private bool m_cameFromMenu;
        private bool m_closed;

        public event EventHandler FinishedSubtitleHandler;
        public event EventHandler<SelectedResponseEventArgs> SelectedResponseHandler;

        public void Initialize(IDialogueUI ui, Sequencer sequencer, DisplaySettings settings)
        {
            m_ui = ui;
            m_sequencer = sequencer;
            m_settings = settings ?? new DisplaySettings();
            m_ui.SelectedResponseHandler += OnUISelectedResponse;
            m_sequencer.FinishedSequenceHandler += OnFinishedSequence;
        }

        public void Open()
        {
            m_ui.Open();
        }

        public void Close()
        {
            if (m_closed) return;
            m_closed = true;
            m_subtitleActive = false;
            if (m_ui != null)
            {
                m_ui.SelectedResponseHandler -= OnUISelectedResponse;
                if (m_showingResponses) m_ui.HideResponses();
                m_ui.Close();
            }
            m_showingResponses = false;
            if (m_sequencer != null)
            {
                m_sequencer.FinishedSequenceHandler -= OnFinishedSequence;
                m_sequencer.Stop();
                Destroy(m_sequencer);
            }
            Destroy(this);
        }

        /// <summary>Shows a line (unless it is blank or a hidden player line) and plays its sequence.</summary>
        public void StartSubtitle(Subtitle subtitle, bool isPCResponseMenuNext, bool isPCAutoResponseNext)
        {
            if (m_closed || subtitle == null) return;
            if (m_subtitleActive)
            {
                m_subtitleActive = false;
                m_sequencer.Stop();
            }
            if (m_showingResponses)
            {
                m_showingResponses = false;
                m_ui.HideResponses();
            }
            m_subtitle = subtitle;
            SubtitleSettings settings = m_settings.subtitleSettings;
            bool isPC = subtitle.speakerInfo != null && subtitle.speakerInfo.isPlayer;
            bool skip = isPC && m_cameFromMenu && settings.skipPCSubtitleAfterResponseMenu;
            m_cameFromMenu = false;
            bool hasText = !string.IsNullOrEmpty(subtitle.formattedText.text);
            m_subtitleShown = hasText && !skip && !subtitle.formattedText.noSubtitle && (isPC ? settings.showPCSubtitlesDuringLine : settings.showNPCSubtitlesDuringLine);
            bool beforeMenu = isPCResponseMenuNext || isPCAutoResponseNext;
            bool showContinue = false;
            m_waitForContinue = false;
            if (m_subtitleShown) ContinueMode(settings.continueButton, isPC, beforeMenu, out showContinue, out m_waitForContinue);
            m_subtitleActive = true;
            if (m_subtitleShown) m_ui.ShowSubtitle(subtitle);
            if (m_ui is AbstractDialogueUI abstractUI)
            {
                if (showContinue) abstractUI.ShowContinueButton(subtitle);
                else abstractUI.HideContinueButton(subtitle);
            }
            Inform("OnConversationLine", subtitle);
            if (!m_subtitleActive || m_subtitle != subtitle) return;
            m_sequencer.PlaySequence(skip ? "None()" : GetSequence(subtitle, isPC), subtitle.speakerInfo != null ? subtitle.speakerInfo.transform : null, subtitle.listenerInfo != null ? subtitle.listenerInfo.transform : null);
        }

        private static void ContinueMode(ContinueButtonMode mode, bool isPC, bool beforeMenu, out bool show, out bool wait)
        {
            switch (mode)
            {
                case ContinueButtonMode.Always:
                    show = true; wait = true; break;
                case ContinueButtonMode.Optional:
                    show = true; wait = false; break;
                case ContinueButtonMode.OptionalBeforeResponseMenu:
                    show = true; wait = !beforeMenu; break;
                case ContinueButtonMode.NotBeforeResponseMenu:
                    show = !beforeMenu; wait = !beforeMenu; break;
                case ContinueButtonMode.OptionalForPC:
                    show = true; wait = !isPC; break;
                case ContinueButtonMode.NotForPC:
                    show = !isPC; wait = !isPC; break;
                default:
                    show = false; wait = false; break;
            }
        }

        private string GetSequence(Subtitle subtitle, bool isPC)
        {
            CameraSettings camera = m_settings.cameraSettings;
            string defaultSequence = isPC && !string.IsNullOrEmpty(camera.defaultPlayerSequence) ? camera.defaultPlayerSequence : camera.defaultSequence;
            string sequence = subtitle.sequence;
            if (string.IsNullOrEmpty(sequence) || sequence.Trim().Length == 0)
            {
                sequence = subtitle.dialogueEntry != null && subtitle.dialogueEntry.id == 0 ? "None()" : defaultSequence;
            }
            sequence = sequence.Replace("{{default}}", defaultSequence ?? string.Empty);
            SubtitleSettings settings = m_settings.subtitleSettings;
            int length = FormattedText.StripRichText(subtitle.formattedText.text).Length;
            float end = Mathf.Max(settings.minSubtitleSeconds, settings.subtitleCharsPerSecond > 0 ? length / settings.subtitleCharsPerSecond : 0f);
            return sequence.Replace("{{end}}", end.ToString(CultureInfo.InvariantCulture));
        }

        private void OnFinishedSequence()
        {
            if (m_subtitleActive && !m_waitForContinue) FinishSubtitle();
        }

        /// <summary>The continue button: finishes the line being shown, so the conversation moves on.</summary>
        public void HandleContinueButtonClick()
        {
            if (m_subtitleActive) FinishSubtitle();
        }

        private void FinishSubtitle()
        {
            if (!m_subtitleActive) return;
            m_subtitleActive = false;
            m_sequencer.Stop();
            Subtitle subtitle = m_subtitle;
            if (m_ui is AbstractDialogueUI abstractUI) abstractUI.HideContinueButton(subtitle);
            if (m_subtitleShown && subtitle != null && subtitle.speakerInfo != null && subtitle.speakerInfo.isPlayer) m_ui.HideSubtitle(subtitle);
            Inform("OnConversationLineEnd", subtitle);
            FinishedSubtitleHandler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Shows the player's response menu.</summary>
        public void StartResponses(Subtitle subtitle, Response[] responses)
        {
            if (m_closed) return;
            m_showingResponses = true;
            m_ui.ShowResponses(subtitle, responses, m_settings.inputSettings.responseTimeout);
        }

        private void OnUISelectedResponse(object sender, SelectedResponseEventArgs e)
        {
            if (m_closed) return;
            if (m_showingResponses)
            {
                m_showingResponses = false;
                m_cameFromMenu = true;
                m_ui.HideResponses();
            }
            SelectedResponseHandler?.Invoke(this, e);
        }

        private void Inform(string message, Subtitle subtitle)
        {
            // The line messages go only to this view's own GameObject in this stub, whereas the
            // Dialogue System also sends them to the conversation's participants.
            gameObject.SendMessage(message, subtitle, SendMessageOptions.DontRequireReceiver);
        }
    }
}
