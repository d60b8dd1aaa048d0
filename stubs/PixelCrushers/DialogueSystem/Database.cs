// Stand-in for the Pixel Crushers Dialogue System database model: DialogueDatabase, assets, conversations, entries, links and fields (with the project's entry additions).
using System;
using System.Collections.Generic;
using System.Globalization;
using PixelCrushers.CustomEnum;
using UnityEngine;
using UnityEngine.Events;

namespace PixelCrushers.DialogueSystem
{
    public enum FieldType { Text, Number, Boolean, Files, Localization, Actor, Item, Location }

    public enum ConditionPriority { Low, BelowNormal, Normal, AboveNormal, High }

    /// <summary>A titled value, as every asset and entry keeps its data.</summary>
    [Serializable]
    public class Field
    {
        public string title;
        public string value;
        public FieldType type = FieldType.Text;

        public Field() { }

        public Field(string title, string value, FieldType type)
        {
            this.title = title;
            this.value = value;
            this.type = type;
        }

        public static Field Lookup(List<Field> fields, string title)
        {
            if (fields == null || title == null) return null;
            foreach (Field field in fields)
            {
                if (field != null && string.Equals(field.title, title)) return field;
            }
            return null;
        }

        public static string LookupValue(List<Field> fields, string title)
        {
            Field field = Lookup(fields, title);
            return field == null ? null : field.value;
        }

        public static int LookupInt(List<Field> fields, string title)
        {
            int result;
            return int.TryParse(LookupValue(fields, title), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        public static bool LookupBool(List<Field> fields, string title)
        {
            return string.Equals(LookupValue(fields, title), "true", StringComparison.OrdinalIgnoreCase);
        }

        public static void SetValue(List<Field> fields, string title, string value, FieldType type = FieldType.Text)
        {
            if (fields == null) return;
            Field field = Lookup(fields, title);
            if (field == null)
            {
                fields.Add(new Field(title, value, type));
            }
            else
            {
                field.value = value;
            }
        }

        public static void SetValue(List<Field> fields, string title, bool value)
        {
            SetValue(fields, title, value ? "True" : "False", FieldType.Boolean);
        }
    }

    /// <summary>Base of every database asset: an id and its fields ("Name", ...).</summary>
    [Serializable]
    public class Asset
    {
        public int id;
        public List<Field> fields = new List<Field>();

        public string Name
        {
            get { return LookupValue("Name"); }
            set { Field.SetValue(fields, "Name", value); }
        }

        /// <summary>The field with this title if it holds a value, otherwise null.</summary>
        public Field AssignedField(string title)
        {
            Field field = Field.Lookup(fields, title);
            return field != null && !string.IsNullOrEmpty(field.value) ? field : null;
        }

        public string LookupValue(string title) { return Field.LookupValue(fields, title); }
        public int LookupInt(string title) { return Field.LookupInt(fields, title); }
        public bool LookupBool(string title) { return Field.LookupBool(fields, title); }
    }

    [Serializable]
    public class Actor : Asset
    {
        public Sprite spritePortrait;

        public bool IsPlayer
        {
            get { return LookupBool("IsPlayer"); }
            set { Field.SetValue(fields, "IsPlayer", value); }
        }
    }

    [Serializable]
    public class Item : Asset { }

    [Serializable]
    public class Location : Asset { }

    [Serializable]
    public class Variable : Asset
    {
        public string InitialValue
        {
            get { return LookupValue("Initial Value"); }
            set { Field.SetValue(fields, "Initial Value", value, Type); }
        }

        public FieldType Type
        {
            get
            {
                Field initial = Field.Lookup(fields, "Initial Value");
                return initial == null ? FieldType.Text : initial.type;
            }
            set
            {
                Field initial = Field.Lookup(fields, "Initial Value");
                if (initial == null) fields.Add(new Field("Initial Value", string.Empty, value));
                else initial.type = value;
            }
        }
    }

    /// <summary>A link from one entry to another (possibly in another conversation).</summary>
    [Serializable]
    public class Link
    {
        public int originConversationID;
        public int originDialogueID;
        public int destinationConversationID;
        public int destinationDialogueID;
        public bool isConnector;
        public ConditionPriority priority = ConditionPriority.Normal;

        public Link() { }

        public Link(int originConversationID, int originDialogueID, int destinationConversationID, int destinationDialogueID)
        {
            this.originConversationID = originConversationID;
            this.originDialogueID = originDialogueID;
            this.destinationConversationID = destinationConversationID;
            this.destinationDialogueID = destinationDialogueID;
            isConnector = originConversationID != destinationConversationID;
        }
    }

    /// <summary>One node of a conversation. Text, actor and sequence live in fields, as in the library.</summary>
    [Serializable]
    public class DialogueEntry
    {
        public int id;
        public List<Field> fields = new List<Field>();
        public int conversationID;
        public bool isGroup;
        /// <summary>"Block" (default) or "Passthrough": what a false condition does.</summary>
        public string falseConditionAction = "Block";
        public List<Link> outgoingLinks = new List<Link>();
        public string conditionsString = string.Empty;
        public string userScript = string.Empty;
        public UnityEvent onExecute = new UnityEvent();

        // The project's additions to its copy of the library.
        public ENodeType nodeType;
        public string clueName = string.Empty;
        public bool canServe;
        public string ServeCondition = string.Empty;
        public bool canSubmitCase;
        public string SubmitCaseCondition = string.Empty;
        public bool canLeave;
        public bool canGiveClues;
        public List<EBranchModifierCondition> branchModifierConditions = new List<EBranchModifierCondition>();

        public DialogueEntry() { }

        public int ActorID
        {
            get { return Field.LookupInt(fields, "Actor"); }
            set { Field.SetValue(fields, "Actor", value.ToString(CultureInfo.InvariantCulture), FieldType.Actor); }
        }

        public int ConversantID
        {
            get { return Field.LookupInt(fields, "Conversant"); }
            set { Field.SetValue(fields, "Conversant", value.ToString(CultureInfo.InvariantCulture), FieldType.Actor); }
        }

        public string DialogueText
        {
            get { return Field.LookupValue(fields, "Dialogue Text") ?? string.Empty; }
            set { Field.SetValue(fields, "Dialogue Text", value, FieldType.Localization); }
        }

        public string MenuText
        {
            get { return Field.LookupValue(fields, "Menu Text") ?? string.Empty; }
            set { Field.SetValue(fields, "Menu Text", value, FieldType.Localization); }
        }

        public string Sequence
        {
            get { return Field.LookupValue(fields, "Sequence") ?? string.Empty; }
            set { Field.SetValue(fields, "Sequence", value); }
        }

        /// <summary>
        /// These return the base fields whatever the current language, unlike the library, which
        /// reads the field for the current language (such as a localized "Dialogue Text") and falls
        /// back to the base field only when that is blank.
        /// </summary>
        public string currentDialogueText { get { return DialogueText; } }
        public string currentMenuText { get { return MenuText; } }
        public string currentSequence { get { return Sequence; } }

        /// <summary>The text shown as a subtitle: the dialogue text, or the menu text when that is blank.</summary>
        public string subtitleText
        {
            get
            {
                string text = currentDialogueText;
                return string.IsNullOrEmpty(text) ? currentMenuText : text;
            }
        }

        /// <summary>The text shown on a response button: the menu text, or the dialogue text when that is blank.</summary>
        public string responseButtonText
        {
            get
            {
                string text = currentMenuText;
                return string.IsNullOrEmpty(text) ? currentDialogueText : text;
            }
        }
    }

    [Serializable]
    public class Conversation : Asset
    {
        public List<DialogueEntry> dialogueEntries = new List<DialogueEntry>();

        public string Title
        {
            get { return LookupValue("Title"); }
            set { Field.SetValue(fields, "Title", value); }
        }

        public int ActorID
        {
            get { return LookupInt("Actor"); }
            set { Field.SetValue(fields, "Actor", value.ToString(CultureInfo.InvariantCulture), FieldType.Actor); }
        }

        public int ConversantID
        {
            get { return LookupInt("Conversant"); }
            set { Field.SetValue(fields, "Conversant", value.ToString(CultureInfo.InvariantCulture), FieldType.Actor); }
        }

        public DialogueEntry GetDialogueEntry(int dialogueEntryID)
        {
            foreach (DialogueEntry entry in dialogueEntries)
            {
                if (entry != null && entry.id == dialogueEntryID) return entry;
            }
            return null;
        }

        /// <summary>The START entry: id 0 if present, otherwise the first entry.</summary>
        public DialogueEntry GetFirstDialogueEntry()
        {
            DialogueEntry start = GetDialogueEntry(0);
            if (start != null) return start;
            return dialogueEntries.Count > 0 ? dialogueEntries[0] : null;
        }
    }

    /// <summary>How one emphasis tag ([em1]..[em4]) is shown.</summary>
    [Serializable]
    public class EmphasisSetting
    {
        public Color color = Color.white;
        public bool bold;
        public bool italic;
        public bool underline;

        public EmphasisSetting() { }

        public EmphasisSetting(Color color, bool bold, bool italic, bool underline)
        {
            this.color = color;
            this.bold = bold;
            this.italic = italic;
            this.underline = underline;
        }
    }

    /// <summary>A dialogue database asset: actors, items, locations, variables and conversations.</summary>
    public class DialogueDatabase : ScriptableObject
    {
        public EmphasisSetting[] emphasisSettings = new EmphasisSetting[]
        {
            new EmphasisSetting(Color.white, false, false, false),
            new EmphasisSetting(Color.red, false, false, false),
            new EmphasisSetting(Color.green, false, false, false),
            new EmphasisSetting(Color.blue, false, false, false),
        };
        public List<Actor> actors = new List<Actor>();
        public List<Item> items = new List<Item>();
        public List<Location> locations = new List<Location>();
        public List<Variable> variables = new List<Variable>();
        public List<Conversation> conversations = new List<Conversation>();

        public Actor GetActor(int id) { return actors.Find(a => a != null && a.id == id); }
        public Conversation GetConversation(int conversationID) { return conversations.Find(c => c != null && c.id == conversationID); }
        public Conversation GetConversation(string conversationTitle) { return conversations.Find(c => c != null && c.Title == conversationTitle); }

        public DialogueEntry GetDialogueEntry(int conversationID, int dialogueEntryID)
        {
            Conversation conversation = GetConversation(conversationID);
            return conversation == null ? null : conversation.GetDialogueEntry(dialogueEntryID);
        }

        public DialogueEntry GetDialogueEntry(Link link)
        {
            return link == null ? null : GetDialogueEntry(link.destinationConversationID, link.destinationDialogueID);
        }

        /// <summary>Adds another database's assets to this one (the master database holds every loaded one).</summary>
        public void Add(DialogueDatabase database)
        {
            if (database == null) return;
            AddMissing(actors, database.actors);
            AddMissing(items, database.items);
            AddMissing(locations, database.locations);
            AddMissing(variables, database.variables);
            AddMissing(conversations, database.conversations);
        }

        public void Clear()
        {
            actors.Clear();
            items.Clear();
            locations.Clear();
            variables.Clear();
            conversations.Clear();
        }

        private static void AddMissing<T>(List<T> target, List<T> source)
        {
            if (source == null) return;
            foreach (T asset in source)
            {
                if (asset != null && !target.Contains(asset)) target.Add(asset);
            }
        }
    }
}
