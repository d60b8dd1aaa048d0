/*
 * Runs the Lua functions that DialogueLuaFunctions and DialogueSaveLuaMethods register, by calling
 * them from the userScript of Bob's lines in a built bar scene. Each test configures the subsystem
 * a function reaches (music and sound effects, achievements, save slots, questionnaire
 * objectives), then starts the bar and talks to Bob. It then continues or chooses responses and
 * checks the result. BarWithBob gives a two-line conversation with a script on each line, and
 * TalkToBob waits for the first line.
 */
using System.Collections.Generic;
using PixelCrushers.CustomEnum;
using PixelCrushers.DialogueSystem;
using Stubs.Addressables;
using Stubs.Engine;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The dialogue's side of Lua: the functions DialogueLuaFunctions and
    /// DialogueSaveLuaMethods register with Lua, called from Bob's conversation in the bar.
    /// </summary>
    public class DialogueLuaTests : EngineTest
    {
        /// <summary>Bob: 1 (first line) runs the given script and leads to 2, which runs the second.</summary>
        private static BarScene BarWithBob(string firstScript, string secondScript = "")
        {
            DialogueDatabase db = BarScene.NewDialogue("Bob");
            BarScene.Line(db, 1, false, "Hello there.", 2).userScript = firstScript;
            BarScene.Line(db, 2, false, "Anything else?").userScript = secondScript;
            BarScene bar = BarScene.Build();
            bar.AddCustomer(1, "Bob", ESeat.SeatOne, db);
            return bar;
        }

        private static void TalkToBob(BarScene bar)
        {
            bar.Talk(bar.Seats[0]);
            // Bob is talked to at the first seat, and the wait is up to a RunUntil limit of 600
            // for his first line to show.
            Assert.True(EngineLoop.RunUntil(() => bar.SubtitleText == "Hello there.", 600));
        }

        private static AssetReferenceT<AudioClip> Clip(string name, float seconds)
        {
            // Builds a stereo 44100 Hz clip whose sample count is 44100 × seconds. For example,
            // 120 s gives 5,292,000 samples, enough that no track ends during a test.
            return AssetRegistry.NewReference<AssetReferenceT<AudioClip>>(AudioClip.Create(name, (int)(44100 * seconds), 2, 44100, false));
        }

        [Fact]
        public void DialogueChangesTheTrackPlaysASoundEffectAndStopsTheMusic()
        {
            // The first line runs ChangeMusic(2) and PlaySoundEffect(0). The second runs
            // StopMusicAfterDuration(0.5), which only happens after bar.Continue.
            BarScene bar = BarWithBob("ChangeMusic(2); PlaySoundEffect(0)", "StopMusicAfterDuration(0.5)");
            MusicPlayer player = bar.Starter.GetComponent<MusicPlayer>();
            Inspector.Set(player, "_musicClips", new TrackEnumToMusicTrack { [ETrack.Menu] = Clip("Menu", 120f), [ETrack.Cafe] = Clip("Cafe", 120f), [ETrack.AMBIENCE] = Clip("Ambience", 120f) });
            var glass = ScriptableObject.CreateInstance<AudioClipCollection>();
            Inspector.Set(glass, "_playType", EPlayType.Simple);
            Inspector.Set(glass, "_audioClips", new List<AssetReferenceT<AudioClip>> { Clip("Glass", 5f) });
            Inspector.Set(glass, "_group", EAudioMixerGroup.FX);
            // The glass collection is added to the player's sound effects, and the test expects
            // PlaySoundEffect(0) to play it on the FX mixer group.
            Inspector.Get<List<AudioClipCollection>>(player, "_soundEffects").Add(glass);
            bar.Start();
            TalkToBob(bar);
            // Checked at once: the scene's ambience is not a loop, so the seater's fade later
            // disables the pooled source the effect reuses.
            EngineLoop.RunFrames(3);
            AudioSource effect = System.Array.Find(SoundManager.Instance.GetComponents<AudioSource>(), s => s.clip?.name == "Glass");
            Assert.Equal((true, "FX"), (effect.isPlaying, effect.outputAudioMixerGroup.name));

            // After 2.5 s the music source is expected to play the Ambience clip. After
            // continuing, 0.6 s is longer than the 0.5 s duration, so the music has stopped and
            // its clip is cleared.
            EngineLoop.RunSeconds(2.5f);
            AudioSource music = Inspector.Get<AudioSource>(SoundManager.Instance, "_audioSourceMusic");
            Assert.Equal(("Ambience", true), (music.clip?.name, music.isPlaying));
            bar.Continue();
            Assert.Equal("Anything else?", bar.SubtitleText);
            EngineLoop.RunSeconds(0.6f);
            Assert.False(music.isPlaying);
            Assert.Null(music.clip);
        }

        [Fact]
        public void DialogueUnlocksTheAchievementItNames()
        {
            // With _valueToReach at 1, a single unlock from UnlockAchievement(4) completes the
            // achievement. The loader's coroutine is started before bar.Start, after which the
            // achievement reports initialized.
            var achievement = ScriptableObject.CreateInstance<SingleAchievement>();
            Inspector.Set(achievement, "_valueToReach", 1);
            Inspector.Set(achievement, "_steamId", "ACH_MINIGAME");
            Inspector.Set(achievement, "_achievementToListenTo", ESingleAchievement.MiniGame);
            var database = ScriptableObject.CreateInstance<AchievementDatabase>();
            database.Achievements = new List<AssetReferenceT<AchievementItem>> { AssetRegistry.NewReference<AssetReferenceT<AchievementItem>>(achievement) };
            var loaderObject = new GameObject("AchievementLoader");
            loaderObject.SetActive(false);
            AchievementLoader loader = loaderObject.AddComponent<AchievementLoader>();
            Inspector.Set(loader, "_achievementDatabaseAssetRef", AssetRegistry.NewReference<AssetReferenceT<AchievementDatabase>>(database));
            loaderObject.SetActive(true);
            loader.StartCoroutine(loader.LoadAchievements());

            BarScene bar = BarWithBob("UnlockAchievement(4)");
            bar.Start();
            Assert.True(achievement.IsInitialized);
            Assert.False(achievement.HasAchieved);
            TalkToBob(bar);

            Assert.Equal((1, true), (achievement.ValueReached, achievement.HasAchieved));
            // The achievement counts as reached locally even though the log carries the warning
            // that ACH_MINIGAME could not be unlocked.
            Assert.Contains("Warning: Can't unlock achievement for ACH_MINIGAME", EngineLoop.LogLines);
        }

        [Fact]
        public void DialogueAutosavesTheConversationInTheNextAutosaveSlot()
        {
            // Autosave is switched on and a disk storer is set up. The first line runs no script
            // and the second runs AutoSave(), so slot 25 is empty until Bob's second line.
            SettingsManager.ShouldAutoSave = true;
            CustomDiskSavedGameDataStorer storer = WindowTests.SaveSystemObject();
            BarScene bar = BarWithBob(string.Empty, "AutoSave()");
            new GameObject("DialogueSaveLua").AddComponent<DialogueSaveLuaMethods>();
            bar.Start();
            TalkToBob(bar);
            Assert.False(storer.HasDataInSlot(25));

            bar.Continue();
            EngineLoop.RunFrames(3);
            // The saved ActiveCustomer data should hold customer 1, node 2 and 3 actions, read
            // back through the save system's deserializer.
            string saved = storer.RetrieveSavedGameData(25).GetData("ActiveCustomer");
            ActiveCustomerData active = PixelCrushers.SaveSystem.Deserialize<ActiveCustomerData>(saved);
            Assert.Equal((1, 2, 3), (active.CustomerID, active.CurrentNodeID, active.CurrentAction));
        }

        [Fact]
        public void DialogueSpendsActionsEachTimeMarksANodeAndStepsTheObjectiveUpToTheLast()
        {
            DialogueDatabase db = BarScene.NewDialogue("Bob");
            BarScene.Line(db, 1, false, "Hello there.", 2);
            BarScene.Line(db, 2, true, "Any news?", 3);
            BarScene.Line(db, 3, false, "Go see the docks.", 2, 4).userScript = "CostActionRepeatable(); MarkNodeAsVisited(4); NextObjective()";
            BarScene.Line(db, 4, true, "The docks?");
            BarScene bar = BarScene.Build();
            bar.AddCustomer(1, "Bob", ESeat.SeatOne, db);
            var tips = ScriptableObject.CreateInstance<QuestionnaireData>();
            // Two objective tips mean ObjectiveNumber can go from 0 to 1 but no further, so it
            // stays at 1 on the second pass.
            tips.TipCurrentObjective.AddRange(new[] { new I2.Loc.LocalizedString { mTerm = "Talk" }, new I2.Loc.LocalizedString { mTerm = "Docks" } });
            var questionnaires = ScriptableObject.CreateInstance<QuestionnaireDatabase>();
            questionnaires.QuestionnairePerCase.Add(AssetRegistry.NewReference<AssetReferenceT<QuestionnaireData>>(tips));
            var questionnaireObject = new GameObject("Questionnaire");
            questionnaireObject.SetActive(false);
            var questionnaire = questionnaireObject.AddComponent<Questionnaire>();
            Inspector.Set(questionnaire, "_questionnaireDatabase", AssetRegistry.NewReference<AssetReferenceT<QuestionnaireDatabase>>(questionnaires));
            Inspector.Set(questionnaire, "_calendarSaver", bar.CalendarSaver);
            questionnaireObject.SetActive(true);
            // The questionnaire is wired into DialogueLuaFunctions so that NextObjective reaches
            // these tips.
            Inspector.Set(bar.Starter.GetComponent<DialogueLuaFunctions>(), "_questionnaire", questionnaire);
            bar.Start();
            TalkToBob(bar);
            bar.Continue();

            bar.Choose("Any news?");
            Assert.Equal("Go see the docks.", bar.SubtitleText);
            Assert.Equal((2, 1), (bar.Action.CurrentActions, DialogueLua.GetVariable("ObjectiveNumber", -1)));
            bar.Continue();
            Assert.Equal(Color.grey, System.Array.Find(bar.Responses, r => r.text == "The docks?").label.color);
            bar.Choose("Any news?");
            Assert.Equal((1, 1), (bar.Action.CurrentActions, DialogueLua.GetVariable("ObjectiveNumber", -1)));
        }
    }
}
