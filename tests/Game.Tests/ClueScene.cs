using System.Collections.Generic;
using I2.Loc;
using PixelCrushers.DialogueSystem;
using Stubs.Addressables;
using Stubs.Engine;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Game.Tests
{
    /// <summary>
    /// Builds the clue assets and the objects of the home phase and the bar that hold the clues, as
    /// their scenes and the asset database would.
    /// </summary>
    internal static class ClueScene
    {
        /// <summary>A clue asset as the editor writes it (its id is a hidden serialized auto-property).</summary>
        internal static Clue NewClue(int id, string term, EClueType type = EClueType.Case, int customer = -1)
        {
            var clue = ScriptableObject.CreateInstance<Clue>();
            clue.name = term;
            Inspector.Set(clue, "<Id>k__BackingField", id);
            Inspector.Set(clue, "_name", (LocalizedString)term);
            Inspector.Set(clue, "_description", (LocalizedString)(term + "Desc"));
            Inspector.Set(clue, "_type", type);
            Inspector.Set(clue, "_linkedCustomer", customer);
            return clue;
        }

        /// <summary>Registers the clues and a database of them; returns the database and its reference.</summary>
        internal static ClueDatabase Database(out AssetReferenceT<ClueDatabase> reference, params Clue[] clues)
        {
            var database = ScriptableObject.CreateInstance<ClueDatabase>();
            database.Objects = new IndexToClueAssetReferenceDictionary();
            foreach (Clue clue in clues)
            {
                database.Objects[clue.Id] = AssetRegistry.NewReference<AssetReferenceT<Clue>>(clue);
            }
            reference = AssetRegistry.NewReference<AssetReferenceT<ClueDatabase>>(database);
            return database;
        }

        internal static AssetReferenceT<ClueCombinationContainer> Combinations(params (int result, int[] ids)[] combinations)
        {
            var container = ScriptableObject.CreateInstance<ClueCombinationContainer>();
            foreach (var (result, ids) in combinations)
            {
                container.ClueCombinations.Add(new ClueCombinationData { ClueIds = new List<int>(ids), ResultingClue = result });
            }
            return AssetRegistry.NewReference<AssetReferenceT<ClueCombinationContainer>>(container);
        }

        /// <summary>A dialogue database whose items name the case clues (field "ClueReference" = the clue's key).</summary>
        internal static DialogueDatabase Dialogue(params (string itemName, string clueKey)[] items)
        {
            var database = ScriptableObject.CreateInstance<DialogueDatabase>();
            foreach (var (itemName, clueKey) in items)
            {
                var item = new Item { id = database.items.Count + 1 };
                item.Name = itemName;
                Field.SetValue(item.fields, ClueLoader.CLUE_REFERENCE_ITEM_FIELD_NAME, clueKey);
                database.items.Add(item);
            }
            return database;
        }

        internal static GameObject Inactive(string name, GameObject parent = null, bool rect = false)
        {
            var go = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            go.SetActive(false);
            if (parent != null)
            {
                go.transform.SetParent(parent.transform, false);
            }
            return go;
        }

        /// <summary>Adds a component and sets its serialized fields (name, value pairs), as the inspector would.</summary>
        internal static T Add<T>(GameObject go, params object[] fields) where T : Component
        {
            T component = go.AddComponent<T>();
            for (int i = 0; i < fields.Length; i += 2)
            {
                Inspector.Set(component, (string)fields[i], fields[i + 1]);
            }
            return component;
        }

        /// <summary>UnlockedClues and its saver (saved under "UnlockedClues") on one object.</summary>
        internal static UnlockedClueSaver Clues(GameObject go, AssetReferenceT<ClueDatabase> database)
        {
            var unlocked = Add<UnlockedClues>(go);
            var saver = Add<UnlockedClueSaver>(go, "_unlockedClues", unlocked, "_clueDatabase", database);
            saver.key = "UnlockedClues";
            return saver;
        }

        /// <summary>Raises the calendar's "current day initialized", as CalendarManager does once the day is set up.</summary>
        internal static void InitializeDay(AllCalendarData calendar)
        {
            Inspector.Get<AllCalendarData.InitializeNewDayEvent>(calendar, "OnCurrentDayInitialized")?.Invoke(calendar.CurrentDay);
        }
    }
}
