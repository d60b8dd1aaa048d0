// Stand-in for the Dialogue System's conversation runtime: ConversationModel, ConversationState, Subtitle, Response, CharacterInfo, FormattedText, ConversationController, ConversationView.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using PixelCrushers.CustomEnum;
using Stubs.Engine;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public enum CharacterType { PC, NPC }

    /// <summary>A participant of a conversation line.</summary>
    public class CharacterInfo
    {
        public int id;
        public string nameInDatabase;
        public Transform transform;
        public CharacterType characterType;
        public Sprite portrait;

        public CharacterInfo(int id, string nameInDatabase, Transform transform, CharacterType characterType, Sprite portrait)
        {
            this.id = id;
            this.nameInDatabase = nameInDatabase ?? string.Empty;
            this.transform = transform;
            this.characterType = characterType;
            this.portrait = portrait;
            Name = this.nameInDatabase;
        }

        /// <summary>The display name (the actor's "Display Name" field if set, else its name).</summary>
        public string Name { get; set; }

        public bool isPlayer { get { return characterType == CharacterType.PC; } }
    }

    /// <summary>Text after the Dialogue System's markup was processed ([var=x], [lua(...)], [em1], [f], [a], [nosubtitle]).</summary>
    public class FormattedText
    {
        public string text = string.Empty;
        public int position = -1;
        public bool forceMenu;
        public bool forceAuto;
        public bool noSubtitle;
        public int pic;
        public int picActor;
        public int picConversant;

        public FormattedText() { }

        private static readonly Regex VarTag = new Regex(@"\[var=([^\]]+)\]");
        private static readonly Regex LuaTag = new Regex(@"\[lua\((.*?)\)\]");
        private static readonly Regex EmTag = new Regex(@"\[em([1-4])\](.*?)\[/em\1\]", RegexOptions.Singleline);
        private static readonly Regex PicTag = new Regex(@"\[pic(a|c)?=(\d+)\]");
        private static readonly Regex PositionTag = new Regex(@"\[position=(\d+)\]");

        public static FormattedText Parse(string rawText, EmphasisSetting[] emphasisSettings = null)
        {
            var result = new FormattedText();
            string text = rawText ?? string.Empty;
            text = LuaTag.Replace(text, m => Lua.Run("return " + m.Groups[1].Value).asString);
            // A [var=?name] tag gets no special handling in this stub, so "?name" is looked up as
            // an ordinary variable; the Dialogue System treats such a tag as a prompt that asks
            // the player to type a value.
            text = VarTag.Replace(text, m => DialogueLua.GetVariable(m.Groups[1].Value).asString);
            if (text.Contains("[f]")) { result.forceMenu = true; text = text.Replace("[f]", string.Empty); }
            if (text.Contains("[a]")) { result.forceAuto = true; text = text.Replace("[a]", string.Empty); }
            if (text.Contains("[auto]")) { result.forceAuto = true; text = text.Replace("[auto]", string.Empty); }
            if (text.Contains("[nosubtitle]")) { result.noSubtitle = true; text = text.Replace("[nosubtitle]", string.Empty); }
            text = PicTag.Replace(text, m =>
            {
                int n = int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
                if (m.Groups[1].Value == "a") result.picActor = n;
                else if (m.Groups[1].Value == "c") result.picConversant = n;
                else result.pic = n;
                return string.Empty;
            });
            text = PositionTag.Replace(text, m =>
            {
                result.position = int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
                return string.Empty;
            });
            text = EmTag.Replace(text, m =>
            {
                int index = int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) - 1;
                EmphasisSetting setting = emphasisSettings != null && index < emphasisSettings.Length ? emphasisSettings[index] : null;
                return setting == null ? m.Groups[2].Value : Emphasize(m.Groups[2].Value, setting);
            });
            result.text = text;
            return result;
        }

        private static string Emphasize(string text, EmphasisSetting setting)
        {
            var sb = new StringBuilder();
            Color32 c = setting.color;
            sb.Append("<color=#").Append(c.r.ToString("x2")).Append(c.g.ToString("x2")).Append(c.b.ToString("x2")).Append(c.a.ToString("x2")).Append('>');
            if (setting.bold) sb.Append("<b>");
            if (setting.italic) sb.Append("<i>");
            if (setting.underline) sb.Append("<u>");
            sb.Append(text);
            if (setting.underline) sb.Append("</u>");
            if (setting.italic) sb.Append("</i>");
            if (setting.bold) sb.Append("</b>");
            return sb.Append("</color>").ToString();
        }

        private static readonly Regex RichTextTag = new Regex(@"<[^<>]+>");

        /// <summary>The text as it appears: rich text tags removed.</summary>
        internal static string StripRichText(string text)
        {
            return string.IsNullOrEmpty(text) ? string.Empty : RichTextTag.Replace(text, string.Empty);
        }
    }

    /// <summary>One line of a conversation as the UI shows it.</summary>
    public class Subtitle
    {
        public CharacterInfo speakerInfo;
        public CharacterInfo listenerInfo;
        public FormattedText formattedText;
        public string sequence;
        public string responseMenuSequence;
        public DialogueEntry dialogueEntry;

        public Subtitle(CharacterInfo speakerInfo, CharacterInfo listenerInfo, FormattedText formattedText, string sequence, string responseMenuSequence, DialogueEntry dialogueEntry)
        {
            this.speakerInfo = speakerInfo;
            this.listenerInfo = listenerInfo;
            this.formattedText = formattedText ?? new FormattedText();
            this.sequence = sequence;
            this.responseMenuSequence = responseMenuSequence;
            this.dialogueEntry = dialogueEntry;
        }
    }

    /// <summary>A way on from a state: the entry it leads to and its menu text.</summary>
    public class Response
    {
        public FormattedText formattedText;
        public DialogueEntry destinationEntry;
        public bool enabled;

        public Response(FormattedText formattedText, DialogueEntry destinationEntry, bool enabled = true)
        {
            this.formattedText = formattedText;
            this.destinationEntry = destinationEntry;
            this.enabled = enabled;
        }
    }

    /// <summary>A state of a conversation: the entry's subtitle and the open links (NPC and player responses).</summary>
    public class ConversationState
    {
        public Subtitle subtitle;
        public Response[] npcResponses;
        public Response[] pcResponses;
        public bool isGroup;

        public ConversationState(Subtitle subtitle, Response[] npcResponses, Response[] pcResponses, bool isGroup = false)
        {
            this.subtitle = subtitle;
            this.npcResponses = npcResponses ?? new Response[0];
            this.pcResponses = pcResponses ?? new Response[0];
            this.isGroup = isGroup;
        }

        public bool hasNPCResponse { get { return npcResponses.Length > 0; } }
        public Response firstNPCResponse { get { return hasNPCResponse ? npcResponses[0] : null; } }
        public bool hasPCResponses { get { return pcResponses.Length > 0; } }
        /// <summary>A single player response marked [a] (auto), which is chosen without showing a menu.</summary>
        public bool hasPCAutoResponse { get { return pcAutoResponse != null; } }

        public Response pcAutoResponse
        {
            get
            {
                if (pcResponses.Length == 1 && pcResponses[0].formattedText != null && pcResponses[0].formattedText.forceAuto) return pcResponses[0];
                return null;
            }
        }
    }

    public class SelectedResponseEventArgs : EventArgs
    {
        public Response response;

        public SelectedResponseEventArgs(Response response) { this.response = response; }
    }

    /// <summary>The data side of a conversation: builds each state from the database, running entry scripts and link conditions in Lua.</summary>
    public class ConversationModel
    {
        private readonly DialogueDatabase m_database;
        private readonly Dictionary<int, CharacterInfo> m_characterInfoCache = new Dictionary<int, CharacterInfo>();
        private readonly Transform m_actor;
        private readonly Transform m_conversant;
        private int m_currentConversationID;

        public ConversationModel(DialogueDatabase database, string title, Transform actor, Transform conversant, int initialDialogueEntryID = -1)
        {
            m_database = database;
            m_actor = actor;
            m_conversant = conversant;
            Conversation conversation = database != null ? database.GetConversation(title) : null;
            if (conversation == null)
            {
                Debug.LogWarning("Dialogue System: Conversation '" + title + "' not found in database.");
                return;
            }
            m_currentConversationID = conversation.id;
            actorInfo = GetCharacterInfo(conversation.ActorID, actor);
            conversantInfo = GetCharacterInfo(conversation.ConversantID, conversant);
            DialogueEntry start = initialDialogueEntryID == -1 ? conversation.GetFirstDialogueEntry() : conversation.GetDialogueEntry(initialDialogueEntryID);
            if (start == null && initialDialogueEntryID != -1)
            {
                Debug.LogWarning("Dialogue System: Entry " + initialDialogueEntryID + " not found in '" + title + "'; starting at START.");
                start = conversation.GetFirstDialogueEntry();
            }
            if (start == null) return;
            firstState = GetState(start);
        }

        public ConversationState firstState { get; private set; }

        public bool hasValidEntry { get { return firstState != null; } }

        public CharacterInfo actorInfo { get; private set; }

        public CharacterInfo conversantInfo { get; private set; }

        /// <summary>The title of the conversation of the current entry.</summary>
        public string conversationTitle
        {
            get
            {
                Conversation conversation = m_database != null ? m_database.GetConversation(m_currentConversationID) : null;
                return conversation != null ? conversation.Title : string.Empty;
            }
        }

        public CharacterInfo GetCharacterInfo(int id) { return GetCharacterInfo(id, null); }

        public CharacterInfo GetCharacterInfo(int id, Transform character)
        {
            CharacterInfo info;
            if (m_characterInfoCache.TryGetValue(id, out info))
            {
                if (info.transform == null && character != null) info.transform = character;
                return info;
            }
            Actor actor = m_database != null ? m_database.GetActor(id) : null;
            string name = actor != null ? actor.Name : (character != null ? character.name : "Actor " + id);
            info = new CharacterInfo(id, name, character, actor != null && actor.IsPlayer ? CharacterType.PC : CharacterType.NPC, actor != null ? actor.spritePortrait : null);
            if (actor != null)
            {
                // Only the database's plain "Display Name" field is read here; the Dialogue System
                // also honours per-language display name fields when choosing the name to show.
                string displayName = actor.LookupValue("Display Name");
                if (!string.IsNullOrEmpty(displayName)) info.Name = displayName;
            }
            if (info.transform == null)
            {
                if (actorInfo != null && actorInfo.id == id) info.transform = m_actor;
                else if (conversantInfo != null && conversantInfo.id == id) info.transform = m_conversant;
            }
            m_characterInfoCache[id] = info;
            return info;
        }

        public ConversationState GetState(DialogueEntry entry) { return GetState(entry, true); }

        /// <summary>Enters an entry (runs its script and onExecute) and gathers the responses whose conditions hold.</summary>
        public ConversationState GetState(DialogueEntry entry, bool includeLinks)
        {
            if (entry == null) return null;
            m_currentConversationID = entry.conversationID;
            Lua.Run("thisID = " + entry.id.ToString(CultureInfo.InvariantCulture));
            DialogueLua.SetDialogTable(entry.conversationID);
            DialogueLua.MarkDialogueEntry(entry, "WasDisplayed");
            Lua.Run(entry.userScript);
            entry.onExecute?.Invoke();
            EmphasisSetting[] emphases = m_database != null ? m_database.emphasisSettings : null;
            var subtitle = new Subtitle(GetCharacterInfo(entry.ActorID), GetCharacterInfo(entry.ConversantID), FormattedText.Parse(entry.subtitleText, emphases), entry.currentSequence, string.Empty, entry);
            var npcResponses = new List<Response>();
            var pcResponses = new List<Response>();
            if (includeLinks) EvaluateLinks(entry, npcResponses, pcResponses, new HashSet<DialogueEntry>());
            return new ConversationState(subtitle, npcResponses.ToArray(), pcResponses.ToArray(), entry.isGroup);
        }

        private void EvaluateLinks(DialogueEntry entry, List<Response> npcResponses, List<Response> pcResponses, HashSet<DialogueEntry> visited)
        {
            if (!visited.Add(entry)) return;
            for (int priority = (int)ConditionPriority.High; priority >= (int)ConditionPriority.Low; priority--)
            {
                foreach (Link link in entry.outgoingLinks)
                {
                    if (link == null || (int)link.priority != priority) continue;
                    DialogueEntry destination = m_database.GetDialogueEntry(link);
                    if (destination == null) continue;
                    bool valid = Lua.IsTrue(destination.conditionsString);
                    if (!valid && destination.falseConditionAction == "Passthrough")
                    {
                        EvaluateLinks(destination, npcResponses, pcResponses, visited);
                        continue;
                    }
                    if (destination.isGroup)
                    {
                        if (valid) EvaluateLinks(destination, npcResponses, pcResponses, visited);
                        continue;
                    }
                    CharacterInfo speaker = GetCharacterInfo(destination.ActorID);
                    if (speaker.isPlayer)
                    {
                        if (valid || DialogueManager.hasInstance && DialogueManager.instance.displaySettings.inputSettings.includeInvalidEntries)
                        {
                            pcResponses.Add(new Response(FormattedText.Parse(destination.responseButtonText, m_database.emphasisSettings), destination, valid));
                            if (valid) DialogueLua.MarkDialogueEntry(destination, "WasOffered");
                        }
                    }
                    else if (valid)
                    {
                        npcResponses.Add(new Response(FormattedText.Parse(destination.subtitleText, m_database.emphasisSettings), destination, true));
                    }
                }
                if (npcResponses.Count > 0 || pcResponses.Exists(r => r.enabled)) return;
            }
        }
    }

    /// <summary>
    /// Drives a conversation: shows each state through the view, follows NPC links after a subtitle, shows the
    /// player's responses, goes to the chosen one, and ends when no link is open.
    /// </summary>
    public class ConversationController
    {
        /// <summary>The project's hook: raised for every state the conversation enters.</summary>
        public static Action<ConversationState> OnNewConversationState;

        /// <summary>The project's hook: raised when the conversation reaches a MixDrink entry (it waits there for a jump).</summary>
        public static Action OnStartDrinkMixing;

        private ConversationModel m_model;
        private ConversationView m_view;
        private bool m_alwaysForceResponseMenu = true;
        private Action<ConversationController> m_endConversationHandler;
        private bool m_holdAtState;

        static ConversationController()
        {
            EngineLoop.OnReset += () =>
            {
                OnNewConversationState = null;
                OnStartDrinkMixing = null;
            };
        }

        public ConversationController() { }

        public ConversationModel conversationModel { get { return m_model; } }
        public ConversationView conversationView { get { return m_view; } }
        public ConversationState currentState { get; private set; }
        public bool isActive { get; private set; }

        public void Initialize(ConversationModel model, ConversationView view, bool alwaysForceResponseMenu, Action<ConversationController> endConversationHandler)
        {
            m_model = model;
            m_view = view;
            m_alwaysForceResponseMenu = alwaysForceResponseMenu;
            m_endConversationHandler = endConversationHandler;
            isActive = true;
            m_view.FinishedSubtitleHandler += OnFinishedSubtitle;
            m_view.SelectedResponseHandler += OnSelectedResponse;
        }

        /// <summary>Opens the UI and enters the model's first state.</summary>
        internal void Begin()
        {
            if (!isActive) return;
            m_view.Open();
            GotoState(m_model.firstState);
        }

        public void GotoState(ConversationState state)
        {
            if (!isActive) return;
            currentState = state;
            m_holdAtState = false;
            if (state == null)
            {
                Close();
                return;
            }
            OnNewConversationState?.Invoke(state);
            if (!isActive || currentState != state) return;
            if (state.isGroup)
            {
                FollowLinks(state);
                return;
            }
            if (state.subtitle.dialogueEntry != null && state.subtitle.dialogueEntry.nodeType == ENodeType.MixDrink)
            {
                m_holdAtState = true;
                OnStartDrinkMixing?.Invoke();
                if (!isActive || currentState != state) return;
            }
            bool autoNext = state.hasPCAutoResponse || (!m_alwaysForceResponseMenu && state.pcResponses.Length == 1 && !state.pcResponses[0].formattedText.forceMenu);
            bool menuNext = !state.hasNPCResponse && state.hasPCResponses && !autoNext;
            m_view.StartSubtitle(state.subtitle, menuNext, autoNext);
        }

        private void OnFinishedSubtitle(object sender, EventArgs e)
        {
            if (!isActive || currentState == null || m_holdAtState) return;
            FollowLinks(currentState);
        }

        private void FollowLinks(ConversationState state)
        {
            if (state.hasNPCResponse)
            {
                GotoState(m_model.GetState(state.firstNPCResponse.destinationEntry));
            }
            else if (state.hasPCResponses)
            {
                Response auto = state.pcAutoResponse;
                if (auto == null && !m_alwaysForceResponseMenu && state.pcResponses.Length == 1 && !state.pcResponses[0].formattedText.forceMenu)
                {
                    auto = state.pcResponses[0];
                }
                if (auto != null)
                {
                    GotoState(m_model.GetState(auto.destinationEntry));
                }
                else
                {
                    m_view.StartResponses(state.subtitle, state.pcResponses);
                }
            }
            else
            {
                Close();
            }
        }

        private void OnSelectedResponse(object sender, SelectedResponseEventArgs e)
        {
            if (!isActive || e == null || e.response == null || e.response.destinationEntry == null) return;
            GotoState(m_model.GetState(e.response.destinationEntry));
        }

        /// <summary>Ends the conversation: closes the UI and informs the Dialogue Manager.</summary>
        public void Close()
        {
            if (!isActive) return;
            isActive = false;
            m_view.FinishedSubtitleHandler -= OnFinishedSubtitle;
            m_view.SelectedResponseHandler -= OnSelectedResponse;
            m_view.Close();
            m_endConversationHandler?.Invoke(this);
        }
    }
}
