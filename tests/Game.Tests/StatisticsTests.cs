/*
 * Builds a bar scene on demand and checks play statistics and achievements through the save
 * system. The constructor registers the dialogue scene, with BuildBar as its builder, the
 * main-menu scene and three clue assets. Tests unlock clues through UnlockedClues and add events
 * on StatisticsTracker, then save and load slots to check that StatisticsSaver restores the
 * counters. Achievements load from a database as the boot scene would and react to tracker events.
 * With Steam unavailable, each unlock logs a warning, which is what the tests count.
 */
using System.Linq;
using PixelCrushers;
using PixelCrushers.CustomEnum;
using Stubs.Addressables;
using Stubs.Engine;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

namespace Game.Tests
{
    /// <summary>Jobs 46 (play statistics) and 47 (achievements), in the bar scene.</summary>
    public class StatisticsTests : EngineTest
    {
        public StatisticsTests()
        {
            WindowTests.SaveSystemObject();
            new GameObject("SceneLoader").AddComponent<SceneLoader>();
            // Every load of the dialogue scene runs BuildBar, so each load brings a new tracker.
            AssetRegistry.RegisterScene(SceneLoader.DIALOGUESCENE_NAME, _ => BuildBar());
            AssetRegistry.RegisterScene(SceneLoader.MAINMENUSCENE_NAME);
            // Two case clues and one notebook clue; ids are set directly, as the inspector would.
            Clue("Knife", 1, EClueType.Case);
            Clue("Rope", 2, EClueType.Case);
            Clue("Nickname", 3, EClueType.Notebook);
        }

        private static void Clue(string key, int id, EClueType type)
        {
            var clue = ScriptableObject.CreateInstance<Clue>();
            // Id is an auto-property, so its compiler-named backing field is set.
            Inspector.Set(clue, "<Id>k__BackingField", id);
            Inspector.Set(clue, "_type", type);
            AssetRegistry.Register(key, clue);
        }

        /// <summary>The bar scene's statistics objects.</summary>
        private static void BuildBar()
        {
            var go = new GameObject("Statistics");
            go.SetActive(false);
            var tracker = go.AddComponent<StatisticsTracker>();
            // All references are set while the object is inactive, and then it is activated.
            Inspector.Set(tracker, "_unlockedClues", go.AddComponent<UnlockedClues>());
            Inspector.Set(tracker, "_affectionEvents", go.AddComponent<ActiveCustomerEvents>());
            Inspector.Set(go.AddComponent<StatisticsSaver>(), "_tracker", tracker);
            go.SetActive(true);
        }

        private static StatisticsTracker Tracker() => Object.FindObjectOfType<StatisticsTracker>();

        private static void Unlock(params string[] clueKeys)
        {
            UnlockedClues clues = Object.FindObjectOfType<UnlockedClues>();
            int before = clues.Value.Count;
            foreach (string key in clueKeys) clues.UnlockAsync(key);
            // Unlocks are asynchronous, so this waits until the count has grown by the number of
            // keys, failing past the limit of 60.
            Assert.True(EngineLoop.RunUntil(() => clues.Value.Count == before + clueKeys.Length, 60));
        }

        private static T Achievement<T>(string steamId, int target, ESingleAchievement listensTo) where T : AchievementItem
        {
            var achievement = ScriptableObject.CreateInstance<T>();
            Inspector.Set(achievement, "_valueToReach", target);
            Inspector.Set(achievement, "_steamId", steamId);
            Inspector.Set(achievement, "_achievementToListenTo", listensTo);
            return achievement;
        }

        /// <summary>The boot scene's AchievementLoader, loading the database as GameInit starts it.</summary>
        private static void LoadAchievements(params AchievementItem[] achievements)
        {
            var database = ScriptableObject.CreateInstance<AchievementDatabase>();
            database.Achievements = achievements.Select(a => AssetRegistry.NewReference<AssetReferenceT<AchievementItem>>(a)).ToList();
            var loaderObject = new GameObject("AchievementLoader");
            loaderObject.SetActive(false);
            AchievementLoader loader = loaderObject.AddComponent<AchievementLoader>();
            Inspector.Set(loader, "_achievementDatabaseAssetRef", AssetRegistry.NewReference<AssetReferenceT<AchievementDatabase>>(database));
            loaderObject.SetActive(true);
            // The coroutine is started by hand, as GameInit would start it. The scene load then
            // makes the tracker the achievements listen to.
            loader.StartCoroutine(loader.LoadAchievements());
            SaveSystem.LoadScene(SceneLoader.DIALOGUESCENE_NAME);
            // Waits until every given achievement is initialized.
            Assert.True(EngineLoop.RunUntil(() => achievements.All(a => a.IsInitialized), 600));
        }

        [Fact]
        public void TrackerCountsTheGamesEventsAndTheSaverRestoresThemOnLoad()
        {
            SaveSystem.LoadScene(SceneLoader.DIALOGUESCENE_NAME);
            Assert.True(EngineLoop.RunUntil(() => !SaveSystem.isLoadingScene, 600));
            StatisticsTracker tracker = Tracker();
            // The first load has no stored tracker data, so the saver logs this warning.
            Assert.Contains("Warning: Statistics > StatisticsSaver > Save data did not include tracker data", EngineLoop.LogLines);

            Unlock("Knife", "Nickname");
            tracker.AddEavesdropToSaved(4);
            // The same eavesdrop is added twice, but it is stored only once, as the restored [4]
            // shows.
            tracker.AddEavesdropToSaved(4);
            tracker.AddSavedCustomersFavouriteDrinkFound(8);
            // Of Knife (case) and Nickname (notebook), both counters show one.
            Assert.Equal(1, tracker.TrackedStatistics.CluesFound);
            Assert.Equal(1, tracker.TrackedStatistics.CluesFoundTotal);

            SaveSystem.SaveToSlot(2);
            EngineLoop.RunFrames(2);
            // Added after the save, so it must be gone after the load.
            tracker.AddEavesdropToSaved(5);
            SaveSystem.LoadFromSlot(2);
            Assert.True(EngineLoop.RunUntil(() => !SaveSystem.FromLoadSlot, 600));

            Statistics restored = Tracker().TrackedStatistics;
            // Unity's == reports a destroyed object as null, so the old tracker went with the
            // reload.
            Assert.True(tracker == null);
            Assert.Equal(1, restored.CluesFound);
            Assert.Equal(new[] { 4 }, restored.SavedEavesdrops);
            Assert.Equal(new[] { 8 }, restored.SavedCustomersFavouriteDrinkFound);
        }

        [Fact]
        public void ClueAchievementReachesItsTargetWithoutSteamAndIsResetWhenALoadStarts()
        {
            var achievement = Achievement<ClueAchievement>("ACH_CLUES", 2, ESingleAchievement.ClueFound);
            LoadAchievements(achievement);

            Unlock("Knife");
            Assert.Equal(1, achievement.ValueReached);
            Assert.False(achievement.HasAchieved);
            Unlock("Rope");
            Assert.True(achievement.HasAchieved);
            // With no Steam, reaching the target still sets HasAchieved but logs that the unlock
            // failed.
            Assert.Contains("Warning: Can't unlock achievement for ACH_CLUES", EngineLoop.LogLines);

            // Continue from the main menu: the load resets it, then the loaded statistics set it again.
            SaveSystem.SaveToSlot(1);
            EngineLoop.RunFrames(2);
            SaveSystem.LoadScene(SceneLoader.MAINMENUSCENE_NAME);
            // Waits until the menu is loaded and the bar's tracker is gone.
            Assert.True(EngineLoop.RunUntil(() => Tracker() == null && !SaveSystem.isLoadingScene, 600));
            (int, bool) atLoadStart = (-1, true);
            // Records the achievement's state at the moment the slot load starts.
            SaveSystem.loadStarted += () => atLoadStart = (achievement.ValueReached, achievement.HasAchieved);
            SaveSystem.LoadFromSlot(1);
            Assert.True(EngineLoop.RunUntil(() => !SaveSystem.FromLoadSlot, 600));
            // The load start clears progress: 0 reached, not achieved.
            Assert.Equal((0, false), atLoadStart);
            Assert.True(EngineLoop.RunUntil(() => achievement.HasAchieved, 60));
            // The loaded statistics, two clues, bring it back to its target.
            Assert.Equal(2, achievement.ValueReached);
        }
            [Fact]
        public void AnUnlockCountsTowardTheAllAchievementAndSteamRetriesStopAfterFive()
        {
            var eavesdrop = Achievement<SingleAchievement>("ACH_EAVESDROP", 1, ESingleAchievement.EavesdropFound);
            // Target 0, listening for achievements being unlocked, so one unlock is enough.
            var all = Achievement<AllAchievement>("ACH_ALL", 0, ESingleAchievement.UnlockedAchievement);
            LoadAchievements(eavesdrop, all);

            Tracker().AddEavesdropToSaved(4);
            Tracker().AddEavesdropToSaved(4);

            // The second identical eavesdrop does not raise the value past 1.
            Assert.Equal(1, eavesdrop.ValueReached);
            Assert.True(eavesdrop.HasAchieved);
            Assert.True(all.HasAchieved);
            // Long enough for every Steam retry to run and log.
            EngineLoop.RunSeconds(151f);
            // Five retry warnings, then a final message saying it stops.
            Assert.Equal(5, EngineLoop.LogLines.Count(l => l == "Warning: Can't unlock achievement for ACH_EAVESDROP"));
            Assert.Contains("Warning: Can't unlock achievement for ACH_EAVESDROP after 5 retries stopping and people will need to restart to get the achievement", EngineLoop.LogLines);
        }
    }
}
