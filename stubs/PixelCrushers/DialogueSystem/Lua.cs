// Stand-in for the Dialogue System's Lua layer (Lua, Lua.Result, LuaTableWrapper, DialogueLua, PersistentDataManager), handing on to MoonSharp.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using MoonSharp.Interpreter;
using Stubs.Engine;
using UnityEngine;

namespace Language.Lua
{
    /// <summary>A Lua value as the library's own interpreter hands it out.</summary>
    public class LuaValue
    {
        internal readonly DynValue m_value;

        public static readonly LuaValue Nil = new LuaValue(DynValue.Nil);

        internal LuaValue(DynValue value) { m_value = value ?? DynValue.Nil; }

        internal static LuaValue Wrap(DynValue value)
        {
            if (value == null || value.IsNil() || value.IsVoid()) return Nil;
            return value.Type == DataType.Table ? new LuaTable(value.Table) : new LuaValue(value);
        }

        /// <summary>The value as a CLR object: double, string, bool, or null for nil.</summary>
        public virtual object Value { get { return PixelCrushers.DialogueSystem.Lua.ToClrObject(m_value); } }

        /// <summary>Lua truthiness: false only for nil and false.</summary>
        public virtual bool GetBooleanValue() { return m_value.CastToBool(); }

        public override string ToString() { return PixelCrushers.DialogueSystem.Lua.ToLuaString(m_value); }
    }

    /// <summary>A Lua table.</summary>
    public class LuaTable : LuaValue
    {
        internal readonly Table m_table;

        internal LuaTable(Table table) : base(DynValue.NewTable(table)) { m_table = table; }

        public LuaValue GetValue(string name) { return Wrap(m_table.Get(name)); }

        public override object Value { get { return this; } }
    }
}

namespace PixelCrushers.DialogueSystem
{
    using Language.Lua;

    /// <summary>The Lua environment of the Dialogue System: runs code, evaluates conditions, registers C# functions.</summary>
    public sealed class Lua
    {
        /// <summary>The result of running Lua code.</summary>
        public struct Result
        {
            private readonly DynValue m_value;

            internal Result(DynValue value) { m_value = value; }

            public bool hasReturnValue { get { return m_value != null && !m_value.IsNil() && !m_value.IsVoid(); } }

            public bool isTable { get { return m_value != null && m_value.Type == DataType.Table; } }

            /// <summary>The value as text; "nil" for nil, as the library reports it; empty for no result.</summary>
            public string asString { get { return m_value == null ? string.Empty : ToLuaString(m_value); } }

            /// <summary>True for the boolean true or the text "true".</summary>
            public bool asBool
            {
                get
                {
                    if (m_value == null) return false;
                    if (m_value.Type == DataType.Boolean) return m_value.Boolean;
                    return string.Equals(asString, "true", StringComparison.OrdinalIgnoreCase);
                }
            }

            public int asInt
            {
                get
                {
                    if (m_value == null) return 0;
                    if (m_value.Type == DataType.Number) return (int)m_value.Number;
                    int i;
                    return int.TryParse(asString, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : 0;
                }
            }

            public LuaTableWrapper asTable
            {
                get { return isTable ? new LuaTableWrapper(new LuaTable(m_value.Table)) : new LuaTableWrapper(null); }
            }

            public LuaTableWrapper AsTable { get { return asTable; } }

            public override string ToString() { return asString; }
        }

        public static readonly Result NoResult = new Result(null);

        private static Script s_environment;

        static Lua()
        {
            EngineLoop.OnReset += () => { s_environment = null; };
        }

        /// <summary>The MoonSharp script holding the Dialogue System's tables and the registered functions.</summary>
        internal static Script environment
        {
            get
            {
                if (s_environment == null)
                {
                    s_environment = CreateScript();
                    DialogueLua.InitializeTables(s_environment);
                }
                return s_environment;
            }
        }

        private static bool s_scriptTypeReady;

        /// <summary>
        /// MoonSharp takes the UnityEngine types here for a Unity player and prints a failure to set up its Unity
        /// script loader on first use; that line is kept out of the game's output.
        /// </summary>
        private static Script CreateScript()
        {
            if (s_scriptTypeReady) return new Script(CoreModules.Preset_SoftSandbox);
            TextWriter output = Console.Out;
            try
            {
                Console.SetOut(TextWriter.Null);
                return new Script(CoreModules.Preset_SoftSandbox);
            }
            finally
            {
                Console.SetOut(output);
                s_scriptTypeReady = true;
            }
        }

        /// <summary>Runs Lua code and returns its (first) return value. Errors are logged, or thrown if allowExceptions.</summary>
        public static Result Run(string luaCode, bool debug = false, bool allowExceptions = false)
        {
            if (string.IsNullOrEmpty(luaCode)) return NoResult;
            try
            {
                if (debug) Debug.Log("Dialogue System: Lua(" + luaCode + ")");
                DynValue value = environment.DoString(luaCode);
                if (value != null && value.Type == DataType.Tuple)
                {
                    value = value.Tuple.Length > 0 ? value.Tuple[0] : DynValue.Nil;
                }
                return new Result(value ?? DynValue.Nil);
            }
            catch (Exception e)
            {
                if (allowExceptions) throw;
                string message = e is InterpreterException ie && !string.IsNullOrEmpty(ie.DecoratedMessage) ? ie.DecoratedMessage : e.Message;
                Debug.LogError("Dialogue System: Lua code '" + luaCode + "' threw exception '" + message + "'");
                // In this stub an error is thrown again after logging when the engine loop's
                // ThrowOnException is set; the library only logs it and returns NoResult unless
                // allowExceptions is true.
                if (EngineLoop.ThrowOnException) throw new Exception("Lua code '" + luaCode + "' threw an exception", e);
                return NoResult;
            }
        }

        /// <summary>True if the condition is blank or evaluates to true.</summary>
        public static bool IsTrue(string luaCondition, bool debug = false, bool allowExceptions = false)
        {
            if (string.IsNullOrEmpty(luaCondition) || luaCondition.Trim().Length == 0) return true;
            return Run("return " + luaCondition, debug, allowExceptions).asBool;
        }

        /// <summary>Makes a C# method callable from Lua under the given name. Lua numbers reach it as the parameter types ask (double).</summary>
        public static void RegisterFunction(string functionName, object target, MethodInfo method)
        {
            if (string.IsNullOrEmpty(functionName) || method == null)
            {
                Debug.LogWarning("Dialogue System: Can't register Lua function '" + functionName + "': no method.");
                return;
            }
            var callback = new CallbackFunction((context, args) => Invoke(target, method, args), functionName);
            environment.Globals.Set(functionName, DynValue.NewCallback(callback));
        }

        public static void UnregisterFunction(string functionName)
        {
            if (string.IsNullOrEmpty(functionName) || s_environment == null) return;
            s_environment.Globals.Set(functionName, DynValue.Nil);
        }

        private static DynValue Invoke(object target, MethodInfo method, CallbackArguments args)
        {
            ParameterInfo[] parameters = method.GetParameters();
            var values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                if (i >= args.Count && parameters[i].HasDefaultValue)
                {
                    values[i] = parameters[i].DefaultValue;
                    continue;
                }
                values[i] = ToClr(i < args.Count ? args[i] : DynValue.Nil, parameters[i].ParameterType);
            }
            object result;
            try
            {
                result = method.Invoke(method.IsStatic ? null : target, values);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            return method.ReturnType == typeof(void) ? DynValue.Nil : FromClr(result);
        }

        internal static object ToClr(DynValue value, Type type)
        {
            if (value == null || value.IsNil() || value.IsVoid())
            {
                if (type == typeof(string) || !type.IsValueType) return null;
                return Activator.CreateInstance(type);
            }
            if (type == typeof(DynValue)) return value;
            if (type == typeof(string))
            {
                return value.Type == DataType.String ? value.String : ToLuaString(value);
            }
            if (type == typeof(bool))
            {
                if (value.Type == DataType.String) return string.Equals(value.String, "true", StringComparison.OrdinalIgnoreCase);
                return value.CastToBool();
            }
            if (type.IsEnum)
            {
                return Enum.ToObject(type, (int)ToNumber(value));
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                return Convert.ChangeType(ToNumber(value), type, CultureInfo.InvariantCulture);
            }
            object clr = ToClrObject(value);
            return clr != null && type.IsInstanceOfType(clr) ? clr : (type.IsValueType ? Activator.CreateInstance(type) : null);
        }

        private static double ToNumber(DynValue value)
        {
            switch (value.Type)
            {
                case DataType.Number:
                    return value.Number;
                case DataType.Boolean:
                    return value.Boolean ? 1 : 0;
                case DataType.String:
                    double d;
                    return double.TryParse(value.String, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
                default:
                    return 0;
            }
        }

        internal static DynValue FromClr(object value)
        {
            switch (value)
            {
                case null:
                    return DynValue.Nil;
                case DynValue dyn:
                    return dyn;
                case bool b:
                    return DynValue.NewBoolean(b);
                case string s:
                    return DynValue.NewString(s);
                case Enum e:
                    return DynValue.NewNumber(Convert.ToDouble(e, CultureInfo.InvariantCulture));
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type == typeof(decimal))
            {
                return DynValue.NewNumber(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            }
            return DynValue.NewString(value.ToString());
        }

        internal static object ToClrObject(DynValue value)
        {
            if (value == null) return null;
            switch (value.Type)
            {
                case DataType.Number:
                    return value.Number;
                case DataType.String:
                    return value.String;
                case DataType.Boolean:
                    return value.Boolean;
                case DataType.Table:
                    return new LuaTable(value.Table);
                case DataType.Nil:
                case DataType.Void:
                    return null;
                default:
                    return value.ToObject();
            }
        }

        internal static string ToLuaString(DynValue value)
        {
            if (value == null) return string.Empty;
            switch (value.Type)
            {
                case DataType.Nil:
                case DataType.Void:
                    return "nil";
                case DataType.Boolean:
                    return value.Boolean ? "true" : "false";
                case DataType.Number:
                    return value.Number.ToString(CultureInfo.InvariantCulture);
                case DataType.String:
                    return value.String;
                case DataType.Table:
                    return "Table";
                default:
                    return value.ToPrintString();
            }
        }

        /// <summary>A Lua literal for a value: a quoted string, a number, true/false or nil.</summary>
        internal static string ToLuaLiteral(DynValue value)
        {
            if (value == null) return "nil";
            switch (value.Type)
            {
                case DataType.Boolean:
                    return value.Boolean ? "true" : "false";
                case DataType.Number:
                    return value.Number.ToString("R", CultureInfo.InvariantCulture);
                case DataType.String:
                    return Quote(value.String);
                default:
                    return "nil";
            }
        }

        internal static string Quote(string s)
        {
            var sb = new StringBuilder("\"");
            foreach (char c in s ?? string.Empty)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '"': sb.Append("\\\""); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\0': sb.Append("\\0"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.Append('"').ToString();
        }
    }

    /// <summary>Wraps a Lua table for C#: its keys and values.</summary>
    public class LuaTableWrapper
    {
        public LuaTable luaTable;

        public LuaTableWrapper(LuaTable luaTable) { this.luaTable = luaTable; }

        public bool isValid { get { return luaTable != null; } }

        /// <summary>Every key, as text (numeric keys too).</summary>
        public IEnumerable<string> Keys
        {
            get
            {
                if (!isValid) return new string[0];
                return luaTable.m_table.Pairs.Select(p => Lua.ToLuaString(p.Key)).ToList();
            }
        }
    }

    /// <summary>The Dialogue System's Lua tables (Variable, Actor, Item, Location, Conversation) and their access from C#.</summary>
    public static class DialogueLua
    {
        internal const string VariableTable = "Variable";
        internal const string ActorTable = "Actor";
        internal const string ItemTable = "Item";
        internal const string LocationTable = "Location";
        internal const string ConversationTable = "Conversation";

        public static Lua.Result GetVariable(string variable)
        {
            Table table = GetTable(VariableTable);
            if (table == null || variable == null) return Lua.NoResult;
            return new Lua.Result(table.Get(StringToTableIndex(variable)));
        }

        public static bool GetVariable(string variable, bool defaultValue)
        {
            Lua.Result result = GetVariable(variable);
            return result.hasReturnValue ? result.asBool : defaultValue;
        }

        public static int GetVariable(string variable, int defaultValue)
        {
            Lua.Result result = GetVariable(variable);
            return result.hasReturnValue ? result.asInt : defaultValue;
        }

        public static void SetVariable(string variable, object value)
        {
            if (variable == null) return;
            Table table = GetTable(VariableTable);
            if (table == null)
            {
                table = new Table(Lua.environment);
                Lua.environment.Globals.Set(VariableTable, DynValue.NewTable(table));
            }
            table.Set(StringToTableIndex(variable), Lua.FromClr(value));
        }

        /// <summary>The Lua table index for an asset or variable name: spaces, hyphens and brackets become underscores.</summary>
        internal static string StringToTableIndex(string s)
        {
            if (string.IsNullOrEmpty(s)) return string.Empty;
            var sb = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                sb.Append(c == ' ' || c == '-' || c == '(' || c == ')' || c == '"' || c == '\'' ? '_' : c);
            }
            return sb.ToString();
        }

        internal static Table GetTable(string name)
        {
            DynValue value = Lua.environment.Globals.Get(name);
            return value.Type == DataType.Table ? value.Table : null;
        }

        internal static void InitializeTables(Script script)
        {
            foreach (string name in new[] { VariableTable, ActorTable, ItemTable, LocationTable, ConversationTable })
            {
                script.Globals.Set(name, DynValue.NewTable(new Table(script)));
            }
            script.Globals.Set("Quest", script.Globals.Get(ItemTable));
            Table variables = script.Globals.Get(VariableTable).Table;
            variables.Set("Alert", DynValue.NewString(string.Empty));
        }

        /// <summary>Clears the tables and fills them again from the given databases' initial values (registered functions stay).</summary>
        internal static void ResetTables(IEnumerable<DialogueDatabase> databases)
        {
            InitializeTables(Lua.environment);
            foreach (DialogueDatabase database in databases) AddChatMapperVariables(database);
        }

        /// <summary>Adds a database's variables and assets to the Lua tables; entries that already exist keep their values.</summary>
        internal static void AddChatMapperVariables(DialogueDatabase database)
        {
            if (database == null) return;
            Script script = Lua.environment;
            Table variables = GetTable(VariableTable);
            foreach (Variable variable in database.variables)
            {
                if (variable == null || string.IsNullOrEmpty(variable.Name)) continue;
                string key = StringToTableIndex(variable.Name);
                if (!variables.Get(key).IsNil()) continue;
                variables.Set(key, FieldValue(variable.InitialValue, variable.Type));
            }
            AddAssets(script, ActorTable, database.actors.Cast<Asset>());
            AddAssets(script, ItemTable, database.items.Cast<Asset>());
            AddAssets(script, LocationTable, database.locations.Cast<Asset>());
            Table conversations = GetTable(ConversationTable);
            foreach (Conversation conversation in database.conversations)
            {
                if (conversation == null || !conversations.Get(conversation.id).IsNil()) continue;
                Table record = AssetTable(script, conversation);
                record.Set("Dialog", DynValue.NewTable(new Table(script)));
                conversations.Set(conversation.id, DynValue.NewTable(record));
            }
        }

        private static void AddAssets(Script script, string tableName, IEnumerable<Asset> assets)
        {
            Table table = GetTable(tableName);
            foreach (Asset asset in assets)
            {
                if (asset == null || string.IsNullOrEmpty(asset.Name)) continue;
                string key = StringToTableIndex(asset.Name);
                if (!table.Get(key).IsNil()) continue;
                table.Set(key, DynValue.NewTable(AssetTable(script, asset)));
            }
        }

        private static Table AssetTable(Script script, Asset asset)
        {
            var record = new Table(script);
            foreach (Field field in asset.fields)
            {
                if (field == null || string.IsNullOrEmpty(field.title)) continue;
                record.Set(StringToTableIndex(field.title), FieldValue(field.value, field.type));
            }
            return record;
        }

        private static DynValue FieldValue(string value, FieldType type)
        {
            switch (type)
            {
                case FieldType.Number:
                case FieldType.Actor:
                case FieldType.Item:
                case FieldType.Location:
                    double d;
                    return DynValue.NewNumber(double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0);
                case FieldType.Boolean:
                    return DynValue.NewBoolean(string.Equals(value, "true", StringComparison.OrdinalIgnoreCase));
                default:
                    return DynValue.NewString(value ?? string.Empty);
            }
        }

        /// <summary>Records that an entry was shown (Conversation[id].Dialog[entryID].SimStatus).</summary>
        internal static void MarkDialogueEntry(DialogueEntry entry, string simStatus)
        {
            if (entry == null) return;
            Table conversations = GetTable(ConversationTable);
            if (conversations == null) return;
            DynValue record = conversations.Get(entry.conversationID);
            if (record.Type != DataType.Table)
            {
                record = DynValue.NewTable(new Table(Lua.environment));
                conversations.Set(entry.conversationID, record);
            }
            DynValue dialog = record.Table.Get("Dialog");
            if (dialog.Type != DataType.Table)
            {
                dialog = DynValue.NewTable(new Table(Lua.environment));
                record.Table.Set("Dialog", dialog);
            }
            DynValue status = dialog.Table.Get(entry.id);
            if (status.Type != DataType.Table)
            {
                status = DynValue.NewTable(new Table(Lua.environment));
                dialog.Table.Set(entry.id, status);
            }
            if (simStatus == "WasOffered" && status.Table.Get("SimStatus").CastToString() == "WasDisplayed") return;
            status.Table.Set("SimStatus", DynValue.NewString(simStatus));
        }

        /// <summary>Points the Lua global Dialog at the current conversation's Dialog table, as the library does.</summary>
        internal static void SetDialogTable(int conversationID)
        {
            Table conversations = GetTable(ConversationTable);
            DynValue record = conversations == null ? DynValue.Nil : conversations.Get(conversationID);
            if (record.Type == DataType.Table) Lua.environment.Globals.Set("Dialog", record.Table.Get("Dialog"));
        }
    }

    public enum DatabaseResetOptions { RevertToDefault, KeepAllLoaded }

    /// <summary>Records and restores the Lua state (variables and asset fields) as Lua source.</summary>
    public static class PersistentDataManager
    {
        /// <summary>The Lua state as Lua code, e.g. <c>Variable["x"]=5; Item["Key"]["State"]="active";</c></summary>
        public static string GetSaveData()
        {
            var sb = new StringBuilder();
            Table variables = DialogueLua.GetTable(DialogueLua.VariableTable);
            if (variables != null)
            {
                foreach (TablePair pair in variables.Pairs.OrderBy(p => Lua.ToLuaString(p.Key), StringComparer.Ordinal))
                {
                    if (pair.Key.Type != DataType.String) continue;
                    string literal = Lua.ToLuaLiteral(pair.Value);
                    if (literal == "nil") continue;
                    sb.Append("Variable[").Append(Lua.Quote(pair.Key.String)).Append("]=").Append(literal).Append("; ");
                }
            }
            foreach (string tableName in new[] { DialogueLua.ItemTable, DialogueLua.ActorTable, DialogueLua.LocationTable })
            {
                Table table = DialogueLua.GetTable(tableName);
                if (table == null) continue;
                foreach (TablePair asset in table.Pairs.OrderBy(p => Lua.ToLuaString(p.Key), StringComparer.Ordinal))
                {
                    if (asset.Key.Type != DataType.String || asset.Value.Type != DataType.Table) continue;
                    string index = tableName + "[" + Lua.Quote(asset.Key.String) + "]";
                    sb.Append("if ").Append(index).Append("==nil then ").Append(index).Append("={} end; ");
                    foreach (TablePair field in asset.Value.Table.Pairs.OrderBy(p => Lua.ToLuaString(p.Key), StringComparer.Ordinal))
                    {
                        if (field.Key.Type != DataType.String) continue;
                        string literal = Lua.ToLuaLiteral(field.Value);
                        if (literal == "nil") continue;
                        sb.Append(index).Append("[").Append(Lua.Quote(field.Key.String)).Append("]=").Append(literal).Append("; ");
                    }
                }
            }
            return sb.ToString().TrimEnd();
        }

        /// <summary>Resets the Lua tables to the databases' initial values, then runs the saved Lua code.</summary>
        public static void ApplySaveData(string saveData, DatabaseResetOptions databaseResetOptions = DatabaseResetOptions.KeepAllLoaded)
        {
            if (string.IsNullOrEmpty(saveData)) return;
            DatabaseManager manager = DialogueManager.hasInstance ? DialogueManager.instance.databaseManager : null;
            if (manager != null)
            {
                manager.Reset(databaseResetOptions);
            }
            // This stub only resets the databases and runs the saved code; the library's
            // ApplySaveData also goes on to tell the scene's objects to apply their persistent
            // data.
            Lua.Run(saveData);
        }
    }
}
