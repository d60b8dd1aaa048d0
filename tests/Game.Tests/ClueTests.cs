using PixelCrushers.DialogueSystem;
using Stubs.Engine;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;
using static Game.Tests.ClueScene;

namespace Game.Tests
{
    public class ClueTests : EngineTest
    {
        [Fact]
        public void LuaUnlockClueIsQueuedUntilTheCaseCluesLoadAndWorksDirectlyAfterwards()
        {
            Clue knife = NewClue(3, "Knife"), rope = NewClue(4, "Rope");
            ClueDatabase database = Database(out AssetReferenceT<ClueDatabase> databaseRef, knife, rope);
            var dialogue = Inactive("Dialogue Manager");
            Add<DialogueSystemController>(dialogue, "initialDatabase",
                Dialogue(("Case0Knife", database.Objects[3].AssetGUID), ("Case0Rope", database.Objects[4].AssetGUID)));
            var bar = Inactive("Bar");
            var calendar = Add<CalendarSaver>(bar);
            calendar.AllCalendarData = new AllCalendarData();
            var loader = Add<ClueLoader>(bar, "_calendarSaver", calendar);
            UnlockedClueSaver saver = Clues(bar, databaseRef);
            UnlockedClues unlocked = saver.GetUnlockedCluesObject();
            Add<ClueSystemLuaMethods>(bar, "_clueLoader", loader, "_unlockedClues", unlocked);
            dialogue.SetActive(true);
            bar.SetActive(true);
            EngineLoop.RunFrames(3);

            Lua.Run("UnlockClue('Case0Knife')");
            EngineLoop.RunFrames(3);
            Assert.False(Lua.Run("return IsClueUnlocked('Case0Knife')").asBool);
            Assert.Empty(unlocked.Value);

            InitializeDay(calendar.AllCalendarData);
            Assert.True(EngineLoop.RunUntil(() => unlocked.Has(knife), 60));
            Assert.True(Lua.Run("return IsClueUnlocked('Case0Knife')").asBool);
            Assert.False(Lua.Run("return IsClueUnlocked('Case0Rope')").asBool);

            Lua.Run("UnlockClue('Case0Rope')");
            Assert.True(EngineLoop.RunUntil(() => unlocked.Has(rope), 60));
            string saved = saver.RecordData();
            Assert.Contains("\"ClueId\":3", saved);
            Assert.Contains("\"ClueId\":4", saved);
        }
    }
}
