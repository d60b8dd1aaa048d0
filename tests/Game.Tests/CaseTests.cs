/*
 * Exercises the case flow of the bar: submitting a case to the detective early, from inside a
 * conversation or on the last day. It also covers the case end page, endings and headlines that
 * follow an accusation. BarWithDetective and Case build and configure small DayScenes. Accuse
 * plays the detective's conversation up to its accusing entry. The tests then step the engine loop
 * and read the shown line, UI objects and private fields.
 */
using System.Collections.Generic;
using System.Linq;
using PixelCrushers.CustomEnum;
using PixelCrushers.DialogueSystem;
using Stubs.Engine;
using Stubs.UI;
using UnityEngine;
using UnityEngine.Video;
using Xunit;

namespace Game.Tests
{
    public class CaseTests : EngineTest
    {
        /// <summary>
        /// Builds and loads a bar where Ann visits on each of the given number of days. The
        /// detective has an opening line and a StartConversationOnRetry line, and the submit tests
        /// expect a jump to the second one.
        /// </summary>
        private DayScene BarWithDetective(int days)
        {
            DayScene.Boot();
            var scene = new DayScene();
            scene.AddCustomer(1, "Ann", ESeat.SeatOne);
            scene.AddCustomer(DayScene.DetectiveID, "Hugo");
            scene.AddConversation(DayScene.DetectiveID, ("Evening. Anything new?", default), ("So, who did it?", ENodeType.StartConversationOnRetry));
            var day = scene.Day((1, new DayInfo()));
            scene.AddCalendar(Enumerable.Repeat(day, days).ToArray());
            scene.Load();
            return scene;
        }

        [Fact]
        public void SubmittingBeforeTheDeadlineBringsTheDetectiveStraightToTheAccusation()
        {
            // Two days leave day 0 before the deadline, so submitting at any time is allowed.
            DayScene scene = BarWithDetective(2);
            SubmitCaseAnytimeButton button = scene.AddSubmitAnytimeButton(out var confirm);
            Assert.True(button.GetComponent<UIButton>().Interactable);

            // confirm is invoked directly, as a confirmed submission would invoke it.
            confirm.Invoke();

            Assert.True(EngineLoop.RunUntil(() => scene.ShownLine != null, 600));
            // Ten frames after the first shown line let the conversation move on. The line
            // expected is the retry one, with the detective as the current customer.
            EngineLoop.RunFrames(10);
            Assert.Equal("So, who did it?", scene.ShownLine);
            Assert.Same(scene.Loader.Customers[DayScene.DetectiveID], scene.Starter.CurrentCustomer);
        }
    
        [Fact]
        public void OnTheDeadlineDayTheSubmitAnytimeButtonIsDisabled()
        {
            // With one day, day 0 is already the deadline day.
            DayScene scene = BarWithDetective(1);

            SubmitCaseAnytimeButton button = scene.AddSubmitAnytimeButton(out _);

            Assert.False(button.GetComponent<UIButton>().Interactable);
        }
    
        [Fact]
        public void InsideAConversationTheSubmitButtonJumpsToTheAccusationAndSubmitAnytimeIsOff()
        {
            DayScene.Boot();
            var scene = new DayScene();
            scene.AddCustomer(DayScene.DetectiveID, "Hugo", ESeat.SeatOne);
            Conversation talk = scene.AddConversation(DayScene.DetectiveID, ("Anything new?", default), ("Just a drink, then.", default), ("Let's hear it.", ENodeType.SubmitCase));
            // Marks the entry at index 1 as one from which the case can be submitted.
            talk.dialogueEntries[1].canSubmitCase = true;
            scene.AddCalendar(scene.Day((DayScene.DetectiveID, new DayInfo())), scene.Day());
            scene.Load();
            GameObject submit = DayScene.Inactive("SubmitCase");
            submit.AddComponent<UIButton>();
            submit.AddComponent<SubmitCaseButton>();
            submit.SetActive(true);
            // Interacting with the detective's seat starts the conversation.
            scene.Seats[0].GetComponent<GameObjectSelectable>().Interact();
            Assert.True(EngineLoop.RunUntil(() => scene.ShownLine != null, 600));

            Assert.True(submit.activeSelf);
            // Submit-anytime is off while a conversation runs, even though a second day follows.
            Assert.False(scene.AddSubmitAnytimeButton(out _).GetComponent<UIButton>().Interactable);
            // The in-conversation button jumps straight to the SubmitCase node and hides itself.
            Assert.True(UIInput.Click(submit));
            EngineLoop.RunFrames(10);

            Assert.Equal("Let's hear it.", scene.ShownLine);
            Assert.False(submit.activeSelf);
        }

        /// <summary>
        /// Bob killed Ann. On the last day the detective comes in the morning, hears the player's
        /// finds (two clues unlocked) and accuses the one the player names, then ends the case.
        /// </summary>
        private static DayScene Case(int accused, int cases, string flags = "")
        {
            DayScene.Boot();
            var scene = new DayScene();
            scene.AddCustomer(1, "Ann");
            scene.AddCustomer(2, "Bob");
            scene.AddCustomer(3, "Cat");
            scene.AddCustomer(DayScene.DetectiveID, "Hugo");
            scene.AddClue(10, "Case0Knife");
            scene.AddClue(11, "Case0Letter");
            Conversation talk = scene.AddConversation(DayScene.DetectiveID, ("What did you find?", default), ("Then we have our culprit.", default));
            // Showing this entry unlocks both of Bob's clues, so two of the case's three clues are
            // found.
            talk.dialogueEntries[1].userScript = "UnlockClue(\"Case0Knife\"); UnlockClue(\"Case0Letter\")";
            // flags is Lua run before the accusation. The accused is named by asset GUID, and
            // EndCalendar closes the case in the same entry.
            talk.dialogueEntries[2].userScript = flags + $"AccuseKiller(\"{scene.Database.Objects[accused].AssetGUID}\"); EndCalendar()";
            // Each case is a one-day calendar with the detective as a morning event, so with cases
            // = 2 a next case exists.
            for (int i = 0; i < cases; i++)
            {
                scene.AddCalendar(scene.Day((DayScene.DetectiveID, new EventInfo())));
            }
            QuestionnaireData file = scene.CaseFiles[0];
            file.VictimCustomerId = 1;
            file.Questions.Add(new KillerBasedQuestionnaireResponses { KillerCustomerId = 2, IsKiller = true, MotiveClueId = 10, EvidenceClueId = 11 });
            // Cat's motive and evidence ids 12 and 13 match no added clue, so accusing Cat shows
            // NotFound for both.
            file.Questions.Add(new KillerBasedQuestionnaireResponses { KillerCustomerId = 3, MotiveClueId = 12, EvidenceClueId = 13 });
            Inspector.Set(file, "_endCaseHeadlineMax", (I2.Loc.LocalizedString)"Headline/BobCaught");
            Inspector.Set(file, "_endCaseHeadlineMin", (I2.Loc.LocalizedString)"Headline/KillerWalksFree");
            Inspector.Set(file, "_endCaseTitle", (I2.Loc.LocalizedString)"Case0Title");
            Inspector.Set(file, "_endCaseVictimQuestion", (I2.Loc.LocalizedString)"WhoKilledAnn");
            // _amountOfClues of 3 with two clues unlocked gives the "2/3" that the page test
            // expects.
            Inspector.Set(file, "_amountOfClues", 3f);
            return scene;
        }

        /// <summary>
        /// Loads the scene, waits for the detective's first line, lets 1 s pass and then continues,
        /// which reaches the accusing entry.
        /// </summary>
        private static void Accuse(DayScene scene)
        {
            scene.Load();
            Assert.True(EngineLoop.RunUntil(() => scene.ShownLine != null, 600));
            EngineLoop.RunSeconds(1);
            DialogueManager.standardDialogueUI.OnContinue();
        }

        [Theory]
        [InlineData(2, true)]
        [InlineData(3, false)]
        public void TheAccusationIsScoredOnTheCaseEndPageThenTheNextCaseBegins(int accused, bool solved)
        {
            DayScene scene = Case(accused, 2);
            GameObject Page(string path) => scene.CaseEndPage.transform.Find(path).gameObject;
            string Term(string path) => Page(path).GetComponent<I2.Loc.Localize>().mTerm;
            Accuse(scene);

            Assert.True(EngineLoop.RunUntil(() => EngineLoop.ActiveSceneName == SceneLoader.CASEENDSCENE_NAME && !LoadingScreen.IsOpen, 600));
            // The page is read 3 s after the case end scene is active and the loading screen has
            // closed.
            EngineLoop.RunSeconds(3);

            Assert.False(DialogueManager.isConversationActive);
            // Each solved object is on exactly when its unsolved twin is off.
            Assert.Equal(solved, scene.CaseEndPage.transform.Find("_guiltyObject").gameObject.activeSelf);
            Assert.Equal(!solved, scene.CaseEndPage.transform.Find("_unsolvedObject").gameObject.activeSelf);
            Assert.Equal(solved, Page("_solvedTextObject").activeSelf);
            Assert.Equal(!solved, Page("_unsolvedTextObject").activeSelf);
            Assert.Equal(solved ? "Headline/BobCaught" : "Headline/KillerWalksFree", Inspector.Get<I2.Loc.Localize>(scene.Headlines, "_headline").mTerm);
            Assert.Equal(new[] { "Case0Title", "WhoKilledAnn" }, new[] { "_title", "_suspectQuestion" }.Select(Term));
            Assert.Equal(solved, scene.Tracker.TrackedStatistics.SuccessfulCases.Contains(0));
            // Accusing Cat shows Cat's name and NotFound for both clue names; accusing Bob shows
            // his two unlocked clues.
            Assert.Equal(solved ? new[] { "Bob", "Case0Knife", "Case0Letter" } : new[] { "Cat", "NotFound", "NotFound" },
                new[] { "_suspectName", "_motiveClueName", "_evidenceClueName" }.Select(Term));
            // 1/1 is day 1 of a one-day calendar; 2/3 is two clues found out of three.
            Assert.Equal(new[] { "1/1", "2/3" }, new[] { "_submissionDayText", "_totalCluesFoundText" }.Select(name => Page(name).GetComponent<TMPro.TextMeshProUGUI>().text));
            // OtherSuspect0 shows the suspect who was not accused; with just two questions,
            // OtherSuspect1 stays hidden.
            Assert.Equal(solved ? "CatProfile" : "BobProfile", Page("OtherSuspect0").GetComponent<UnityEngine.UI.Image>().sprite.name);
            Assert.False(Page("OtherSuspect1").activeSelf);

            // NextCase cannot be clicked until Continue has hidden the current case info and a
            // frame has passed.
            Assert.False(UIInput.Click(Page("NextCaseInfo/NextCase")));
            Assert.True(UIInput.Click(Page("CurrentCaseInfo/Continue")));
            Assert.False(Page("CurrentCaseInfo").activeSelf);
            EngineLoop.RunFrame();
            Assert.True(UIInput.Click(Page("NextCaseInfo/NextCase")));
            Assert.True(EngineLoop.RunUntil(() => EngineLoop.ActiveSceneName == SceneLoader.DIALOGUESCENE_NAME && scene.Saver.AllCalendarData != null && !LoadingScreen.IsOpen, 600));
            // The next case is calendar 1, day 0, the second calendar that Case added.
            Assert.Equal((1, 0), (CalendarSaver.CurrentCalendar, CalendarSaver.CurrentDay));
        }
    
        [Fact]
        public void OnTheLastCaseTheEndingsWhoseFlagsHoldPlayInOrderBeforeTheCaseEndPageAndItsHeadlines()
        {
            // BobConfessed is set by the accusing entry's Lua, while AnnLived and HugoLeft are
            // never set. The expected results treat unset flags as false.
            DayScene scene = Case(2, 1, "Variable[\"BobConfessed\"] = true; ");
            var confessed = new EndingCutsceneData.FlagGate { FlagToCheckAgainst = "BobConfessed" };
            var annLived = new EndingCutsceneData.FlagGate { FlagToCheckAgainst = "AnnLived" };
            var hugoStays = new EndingCutsceneData.FlagGate { FlagToCheckAgainst = "HugoLeft", InvertResult = true };
            scene.AddEnding("Trial", confessed);
            scene.AddEnding("Reunion", new EndingCutsceneData.AndGate { CollectedEntries = new List<EndingCutsceneData.LogicGate> { annLived, confessed } });
            // Worked through: Trial passes on BobConfessed. Reunion fails because AnnLived is
            // false inside the And. Epilogue passes because the inverted HugoLeft gate is true
            // inside the Or.
            scene.AddEnding("Epilogue", new EndingCutsceneData.OrGate { CollectedEntries = new List<EndingCutsceneData.LogicGate> { annLived, hugoStays } });
            QuestionnaireData file = scene.CaseFiles[0];
            // Of the main headlines only BobConfesses has a passing gate; the sub headline
            // HugoStays passes through the inverted gate.
            file.MainHeadlineInfo.Add(new HeadlineInfo { BaseLogicGate = annLived, Headline = "Headline/AnnLives" });
            file.MainHeadlineInfo.Add(new HeadlineInfo { BaseLogicGate = confessed, Headline = "Headline/BobConfesses" });
            file.SubHeadlineInfo.Add(new HeadlineInfo { BaseLogicGate = hugoStays, Headline = "Sub/HugoStays" });
            Accuse(scene);

            var played = new List<string>();
            // Records each clip the first time a camera video player plays it and checks that the
            // case end page is hidden at that moment. The wait stops once a clip has played and
            // the page is shown.
            Assert.True(EngineLoop.RunUntil(() =>
            {
                VideoPlayer video = scene.CutsceneCamera != null ? scene.CutsceneCamera.GetComponents<VideoPlayer>().FirstOrDefault(v => v.isPlaying) : null;
                if (video != null && !played.Contains(video.clip.name))
                {
                    played.Add(video.clip.name);
                    Assert.False(scene.CaseEndPage.activeSelf);
                }
                return played.Count > 0 && scene.CaseEndPage.activeSelf;
            }, 60 * 60));

            Assert.Equal(new[] { "Trial", "Epilogue" }, played);
            Assert.Equal(new[] { "Headline/BobConfesses", "Sub/HugoStays" }, new[] { "_headline", "_subHeadline" }
                .Select(field => Inspector.Get<I2.Loc.Localize>(scene.Headlines, field).mTerm));
            EngineLoop.RunSeconds(3);
            // Three seconds after the page shows, the Fade object beside the cutscene camera is
            // off.
            Assert.False(scene.CutsceneCamera.transform.parent.Find("Fade").gameObject.activeSelf);
        }

        [Fact]
        public void AnEndingWhoseClipFailsToLoadStillLeadsToTheCaseEndPage()
        {
            DayScene scene = Case(2, 1, "Variable[\"BobConfessed\"] = true; ");
            scene.AddEnding("Missing", new EndingCutsceneData.FlagGate { FlagToCheckAgainst = "BobConfessed" });
            // The clip reference gets a new GUID that no asset was registered under, so the clip
            // cannot load, and the flow must still reach the page.
            Inspector.Set(scene.Endings[0], "_cutscene", new UnityEngine.AddressableAssets.AssetReferenceT<VideoClip>(Stubs.Addressables.AssetRegistry.NewGuid()));
            Accuse(scene);

            Assert.True(EngineLoop.RunUntil(() => scene.CaseEndPage != null && scene.CaseEndPage.activeSelf && !LoadingScreen.IsOpen, 600));
        }
    }
}
