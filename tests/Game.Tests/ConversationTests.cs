/*
 * Drives whole conversations through a built bar scene. Each test makes a small dialogue database
 * with BarScene.Line, seats customers and calls Start, then presses seats, continues lines and
 * picks responses, stepping the engine loop between steps. Assertions read the subtitle, the
 * response menu, the seats and the savers' data, so they check both what the player sees and what
 * would be saved. BobDialogue, BarWithBob and TalkToBob set up the usual one-customer case. Tests
 * that need extra nodes or settings change the database before AddCustomer and Start, because the
 * customer takes the database as it is when added.
 */
using System.Linq;
using PixelCrushers.CustomEnum;
using PixelCrushers.DialogueSystem;
using Stubs.Engine;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class ConversationTests : EngineTest
    {
        /// <summary>
        /// Bob: 1 "Hello there." offers serve and leave and the responses 2 "Ask about the night"
        /// (to 4, which costs an action and adds affection, then back to the menu) and 3 "Goodbye"
        /// (the end). 5 is the serve node, 6 the leave node.
        /// </summary>
        private static DialogueDatabase BobDialogue()
        {
            // The numbers after each text are that node's outgoing links, so 1 leads to 2 and 3,
            // and 4 leads back to 2 and 3, which brings the menu back after Bob's answer. The
            // boolean marks the player's responses (2 and 3) apart from Bob's lines.
            DialogueDatabase db = BarScene.NewDialogue("Bob");
            DialogueEntry hello = BarScene.Line(db, 1, false, "Hello there.", 2, 3);
            hello.canServe = true;
            hello.canLeave = true;
            BarScene.Line(db, 2, true, "Ask about the night", 4);
            BarScene.Line(db, 3, true, "Goodbye");
            // Node 4's script holds the only CostAction in this dialogue, so action counts checked
            // in later tests change only when node 4 is reached.
            BarScene.Line(db, 4, false, "It was quiet.", 2, 3).userScript = "CostAction(); AddCurrentCustomerAffection(10)";
            // Nodes 5 and 6 have no incoming links. The serve and leave buttons reach them by node
            // type, and a saved node id can also resume at them.
            BarScene.Line(db, 5, false, "What will it be?").nodeType = ENodeType.ServeDrink;
            BarScene.Line(db, 6, false, "See you.").nodeType = ENodeType.LeaveEarly;
            return db;
        }

        /// <summary>
        /// Bob is looked up in the loader by 1, the customer id passed to AddCustomer.
        /// </summary>
        private static BarScene BarWithBob(out Customer bob)
        {
            BarScene bar = BarScene.Build();
            bar.AddCustomer(1, "Bob", ESeat.SeatOne, BobDialogue());
            bar.Start();
            bob = bar.CustomerLoader.Customers[1];
            return bar;
        }

        /// <summary>Presses Bob's seat and waits for his first line and the walk to the talking seat.</summary>
        private static void TalkToBob(BarScene bar)
        {
            bar.Talk(bar.Seats[0]);
            // The extra second after the first line shows lets the walk to the talking seat
            // finish, so callers can inspect seats or press Continue right away.
            Assert.True(EngineLoop.RunUntil(() => bar.SubtitleText == "Hello there.", 600));
            EngineLoop.RunSeconds(1f);
        }

        [Fact]
        public void PressingASeatedCustomerStartsTheirConversationWithTheCustomerOnTheTalkingSeat()
        {
            BarScene bar = BarWithBob(out Customer bob);
            // Before any press, Bob is linked to the first seat.
            Assert.Same(bob, bar.Seats[0].LinkedCustomer);

            bar.Talk(bar.Seats[0]);
            Assert.True(EngineLoop.RunUntil(() => bar.SubtitleText == "Hello there.", 600));
            // Continue moves past Bob's line to the response menu, and the second lets the seat
            // change complete.
            bar.Continue();
            EngineLoop.RunSeconds(1f);

            Assert.Equal(new[] { "Ask about the night", "Goodbye" }, bar.Responses.Select(r => r.text));
            // By now the first seat is empty and the talking seat holds Bob with his normal
            // sprite. The active-customer save records his id 1.
            Assert.Null(bar.Seats[0].LinkedCustomer);
            Assert.Same(bob, bar.TalkingSeat.LinkedCustomer);
            Assert.Equal("BobNormal", bar.TalkingSeat.SeatSpriteRenderer.sprite?.name);
            Assert.Equal(1, bar.ActiveSaver.CurrentActiveCustomerData.CustomerID);
        }
    
        [Fact]
        public void AfterTheTweensAreKilledMidWalkTheCustomerCanBeSpokenToAgain()
        {
            BarScene bar = BarWithBob(out _);
            bar.Talk(bar.Seats[0]);
            // Killing every tween right after the press cuts the walk short. The rest of the test
            // checks that the conversation still runs, and that after Goodbye a second press
            // starts another one, so nothing left from the cut walk blocks it.
            DG.Tweening.DOTween.KillAll(false);
            Assert.True(EngineLoop.RunUntil(() => bar.SubtitleText == "Hello there.", 600));
            bar.Continue();
            bar.Choose("Goodbye");
            EngineLoop.RunSeconds(3f);

            bar.Talk(bar.Seats[0]);
            Assert.True(EngineLoop.RunUntil(() => DialogueManager.isConversationActive, 600));
        }

        [Fact]
        public void ChoosingAResponseSpendsAnActionAndMarksTheChoiceVisitedWhenTheMenuComesBack()
        {
            BarScene bar = BarScene.Build();
            DialogueDatabase db = BobDialogue();
            // Giving node 2 the Angry and NotTierThree conditions makes its menu button show one
            // icon per condition. Those icons are read at the end of the test.
            db.conversations[0].dialogueEntries.Find(e => e.id == 2).branchModifierConditions.AddRange(new[] { EBranchModifierCondition.Angry, EBranchModifierCondition.NotTierThree });
            bar.AddCustomer(1, "Bob", ESeat.SeatOne, db);
            bar.Start();
            Customer bob = bar.CustomerLoader.Customers[1];
            // The visited choice shows its conditions, each locked while Bob does not meet it.
            var template = (ModifierUIResponseButton)bar.Menu.buttonTemplate;
            // Reflection fills the private fields the scene would otherwise get from the
            // inspector. Bob becomes the customer the conditions are judged against, and both
            // conditions get an icon entry so the button has something to show for each.
            Inspector.Set(Inspector.Get<DialogueCustomerDetails>(template, "_customerDetails"), "_currentCustomer", bob);
            var icons = Inspector.Get<BranchModifierToSpriteDictionaryWrapper>(template, "_modifiersToSprites").BranchModifiersToSprites;
            icons[EBranchModifierCondition.Angry] = icons[EBranchModifierCondition.NotTierThree] = new BranchInfo();
            GameObject icon = Inspector.Get<Image>(template, "_imageTemplate").gameObject;
            // The icon template's tooltip Selectable starts non-interactable. The final check
            // reads that flag on each copied icon.
            icon.AddComponent<UIElementShowTooltip>().GetComponent<Selectable>().interactable = false;
            TalkToBob(bar);
            bar.Continue();

            bar.Choose("Ask about the night");
            Assert.Equal("It was quiet.", bar.SubtitleText);
            bar.Continue();
            // Two frames let the menu rebuild after Continue before its buttons are read.
            EngineLoop.RunFrames(2);

            // The customer and the action saver both read 2 after the single charged choice, so
            // the saver follows the customer's count.
            Assert.Equal(2, bob.ActionCount);
            Assert.Equal(2, bar.ActionSaver.SaveActionCount);
            Assert.True(bar.ActionSaver.HasVisitedNode("Bob", 2));
            ModifierUIResponseButton asked = (ModifierUIResponseButton)bar.Responses[0], goodbye = (ModifierUIResponseButton)bar.Responses[1];
            // The visited choice is greyed and its new-indicator hidden. Goodbye, never chosen,
            // keeps the default colour.
            Assert.Equal(Color.grey, asked.label.color);
            Assert.False(Inspector.Get<GameObject>(asked, "_newIndicator").activeSelf);
            Assert.Equal(asked.defaultColor, goodbye.label.color);
            Transform shown = Inspector.Get<Image>(asked, "_imageTemplate").transform.parent;
            // Children 1 and 2 under the icon parent are taken as the two condition icons in
            // order. The expected true, false says Bob meets one condition and not the other.
            Assert.Equal(new[] { true, false }, new[] { 1, 2 }.Select(i => shown.GetChild(i).GetComponent<Selectable>().interactable));

            // The same node again is free: CostAction charges a node once.
            bar.Choose("Ask about the night");
            bar.Continue();
            Assert.Equal(2, bob.ActionCount);
        }

        [Fact]
        public void ServeAndLeaveButtonsJumpToTheirNodesWhileTheLineOffersThem()
        {
            BarScene bar = BarWithBob(out Customer bob);
            // With no conversation running, both buttons start non-interactable.
            UIButton serve = bar.AddServeButton(), leave = bar.AddLeaveButton();
            Assert.False(serve.Interactable);

            bar.Talk(bar.Seats[0]);
            EngineLoop.RunUntil(() => bar.SubtitleText == "Hello there.", 600);
            Assert.True(serve.Interactable);
            Assert.True(leave.Interactable);

            // Invoking onClick directly skips the pointer events. The three frames let the jump to
            // node 5 happen, and node 5 offers neither button.
            serve.Button.onClick.Invoke();
            EngineLoop.RunFrames(3);
            Assert.Equal("What will it be?", bar.SubtitleText);
            Assert.Equal(5, bar.ActiveSaver.CurrentActiveCustomerData.CurrentNodeID);
            Assert.False(serve.Interactable);
            Assert.False(leave.Interactable);
        }
    
        [Fact]
        public void TheEndOfTheConversationKeepsItsOutcomeAndSeatsTheCustomerBack()
        {
            BarScene bar = BarWithBob(out Customer bob);
            TalkToBob(bar);
            // Path: Bob's line, the menu, node 4 (one action spent), the menu again, then Goodbye.
            // Goodbye has no links, so it ends the conversation at once.
            bar.Continue();
            bar.Choose("Ask about the night");
            bar.Continue();
            bar.Choose("Goodbye");

            Assert.False(DialogueManager.isConversationActive);
            // After the end, Bob walks back to his seat and the talking seat empties. The active
            // customer id falls to int.MinValue, the first day-mood seat keeps his action count of
            // 2, and the selector is unlocked again.
            Assert.True(EngineLoop.RunUntil(() => bar.Seats[0].LinkedCustomer == bob, 600));
            Assert.Null(bar.TalkingSeat.LinkedCustomer);
            Assert.Equal(int.MinValue, bar.ActiveSaver.CurrentActiveCustomerData.CustomerID);
            Assert.Equal(2, bar.CalendarSaver.AllCalendarData.CurrentDayData.DayMoodSeat[0].ActionCount);
            Assert.False(bar.Selector.CheckLock(null));
        }

        [Fact]
        public void PressingACustomerWhoCantBeSpokenToOrWhileAConversationRunsStartsNothing()
        {
            BarScene bar = BarScene.Build(seatCount: 3);
            bar.AddCustomer(1, "Bob", ESeat.SeatOne, BobDialogue());
            // (ESeat)(id - 1) puts Ann on enum value 1 and Cid on 2; the test presses those as
            // Seats[1] and Seats[2]. Ann is added with speaks set to false.
            foreach ((int id, string name, bool speaks) in new[] { (2, "Ann", false), (3, "Cid", true) })
            {
                DialogueDatabase dialogue = BarScene.NewDialogue(name);
                BarScene.Line(dialogue, 1, false, "Hi, I'm " + name + ".");
                bar.AddCustomer(id, name, (ESeat)(id - 1), dialogue, speaks);
            }
            bar.Start();

            // Ann cannot be spoken to, so a second after pressing her seat no conversation has
            // started.
            bar.Talk(bar.Seats[1]);
            EngineLoop.RunSeconds(1f);
            Assert.False(DialogueManager.isConversationActive);

            TalkToBob(bar);
            // Pressing Cid while Bob's conversation runs leaves Bob's title and line in place.
            bar.Talk(bar.Seats[2]);
            EngineLoop.RunSeconds(1f);
            Assert.Equal("Bob", DialogueManager.conversationModel.conversationTitle);
            Assert.Equal("Hello there.", bar.SubtitleText);
        }
    
        [Fact]
        public void TheDialoguesLuaChangesTheCustomerAndTheAffectionOfANodeIsGivenOnce()
        {
            BarScene bar = BarScene.Build();
            DialogueDatabase db = BarScene.NewDialogue("Bob");
            BarScene.Line(db, 1, false, "Hello there.", 2);
            BarScene.Line(db, 2, true, "Compliment his hat", 3);
            // Node 3 links back to node 2, so choosing the compliment again replays node 3 and its
            // whole script.
            BarScene.Line(db, 3, false, "Thanks, I guess.", 2).userScript =
                "AddCurrentCustomerAffection(15); SetBadMood(true); AddCurrentCustomerIntoxication(2); SetExpression(0)";
            bar.AddCustomer(1, "Bob", ESeat.SeatOne, db);
            bar.Start();
            Customer bob = bar.CustomerLoader.Customers[1];

            TalkToBob(bar);
            // The talking seat shows a sprite before the script runs, so the later null check
            // shows that SetExpression(0) cleared it.
            Assert.NotNull(bar.TalkingSeat.SeatSpriteRenderer.sprite);
            bar.Continue();
            bar.Choose("Compliment his hat");
            Assert.Equal(15, bob.CurrentAffection);
            Assert.True(bar.ActiveSaver.CurrentActiveCustomerData.BadMood);
            Assert.Equal(2, bar.ActiveSaver.CurrentActiveCustomerData.CurrentAlcoholLevel);
            Assert.Null(bar.TalkingSeat.SeatSpriteRenderer.sprite);

            bar.Continue();
            // On the second pass the intoxication is added again (2 becomes 4), but the 15
            // affection is not given a second time.
            bar.Choose("Compliment his hat");
            Assert.Equal(15, bob.CurrentAffection);
            Assert.Equal(4, bob.CurrentAlcoholLevel);
        }

        [Fact]
        public void TheBarComputerOpensOnItsDayAndRunsItsOwnConversation()
        {
            BarScene bar = BarScene.Build();
            // Setting the unlock day to 0 lets the computer open on the day this test plays.
            bar.ComputerUnlockDay = 0;
            DialogueDatabase db = BarScene.NewDialogue("Computer");
            BarScene.Line(db, 1, false, "3 new messages.");
            DialogueComputer computer = bar.AddComputer(BarScene.NewCustomer(50, "Computer"), db, out GameObject background);
            bar.Start();

            // The computer is reached by selecting it and performing the Interact input rather
            // than by a seat press. Its background stays active while its conversation runs.
            bar.Selector.SetSelected(computer.GetComponent<GameObjectSelectable>());
            InputSimulator.Perform(bar.Interact);
            Assert.True(EngineLoop.RunUntil(() => bar.SubtitleText == "3 new messages.", 600));
            EngineLoop.RunSeconds(1f);
            Assert.True(background.activeSelf);

            // One Continue past the only line ends the conversation. The background then hides and
            // the selector unlocks.
            bar.Continue();
            Assert.False(DialogueManager.isConversationActive);
            Assert.True(EngineLoop.RunUntil(() => !background.activeSelf, 600));
            Assert.False(bar.Selector.CheckLock(null));

            // The computer-day event fires again (the next day): one interaction still runs one conversation.
            bar.CalendarSaver.AllCalendarData.InitializeCurrentDay();
            // Counting conversationStarted catches any extra conversation that the repeated day
            // event could start for the same interaction; the count must be 1.
            int starts = 0;
            DialogueManager.instance.conversationStarted += t => starts++;
            bar.Selector.SetSelected(computer.GetComponent<GameObjectSelectable>());
            InputSimulator.Perform(bar.Interact);
            Assert.True(EngineLoop.RunUntil(() => background.activeSelf, 600));
            EngineLoop.RunSeconds(1f);
            bar.Continue();
            Assert.True(EngineLoop.RunUntil(() => !background.activeSelf, 600));
            Assert.Equal(1, starts);
            Assert.False(bar.Selector.CheckLock(null));
        }

        [Fact]
        public void EavesdroppingMovesTheCameraToTheTableAndTheCustomersLeaveAfterwards()
        {
            // Sixteen seats are built. The eavesdrop table is added on its own, and customer 7 is
            // flagged with _isEavesConvo so its conversation is treated as an eavesdrop.
            BarScene bar = BarScene.Build(seatCount: 16);
            EavesdropSeat table = bar.AddEavesdropSeat(ESeat.EavesdropOne, 0);
            DialogueDatabase db = BarScene.NewDialogue("Pair");
            BarScene.Line(db, 1, false, "Did you hear that?");
            Customer pair = bar.AddCustomer(7, "Pair", ESeat.EavesdropOne, db);
            Inspector.Set(pair, "_isEavesConvo", true);
            bar.Start();
            Assert.NotNull(table.LinkedCustomer);

            bar.Talk(table);
            Assert.True(EngineLoop.RunUntil(() => bar.SubtitleText == "Did you hear that?", 600));
            EngineLoop.RunSeconds(1f);
            // While the conversation runs, the camera target moves to (3, 0.5, 0) and id 7 is
            // added to the saved eavesdrops.
            Assert.Equal(new Vector3(3f, 0.5f, 0f), bar.Camera.CameraTarget);
            Assert.Contains(7, bar.Statistics.TrackedStatistics.SavedEavesdrops);

            bar.Continue();
            // After the last line, the pair leaves the table, the camera target returns to the
            // world centre, and the first day-mood seat can no longer be spoken to.
            Assert.True(EngineLoop.RunUntil(() => table.LinkedCustomer == null, 600));
            Assert.Equal(bar.Camera.WorldCenter, bar.Camera.CameraTarget);
            Assert.False(bar.CalendarSaver.AllCalendarData.CurrentDayData.DayMoodSeat[0].CanBeSpokenTo);
        }
    
        [Fact]
        public void AHandoutOfTheRunningDialogueFadesIn()
        {
            BarScene bar = BarScene.Build();
            DialogueDatabase db = BobDialogue();
            var letter = new Location { id = 1, Name = "Letter" };
            letter.fields.Add(new Field("HandoutReference", Stubs.Addressables.AssetRegistry.RegisterWithNewGuid(new Sprite { name = "LetterSprite" }), FieldType.Text));
            db.locations.Add(letter);
            db.conversations[0].GetDialogueEntry(1).Sequence = "ShowHandout(Letter)";
            bar.AddCustomer(1, "Bob", ESeat.SeatOne, db);
            bar.AddHandoutLoader(out UnityEngine.UI.Image image);
            bar.Start();
            TalkToBob(bar);
            // The 1.1 seconds cover the fade-in, after which the image is active, shows
            // LetterSprite and is at full alpha.
            EngineLoop.RunSeconds(1.1f);

            Assert.True(image.gameObject.activeInHierarchy);
            Assert.Equal("LetterSprite", image.sprite.name);
            Assert.Equal(1f, image.color.a);
        }

        [Fact]
        public void PresentingAClueJumpsToItsNodeAndKeepsWhoItWasShownToAndAWrongClueGetsTheFallback()
        {
            BarScene bar = BarScene.Build();
            DialogueDatabase db = BobDialogue();
            db.conversations[0].GetDialogueEntry(1).canGiveClues = true;
            DialogueEntry knifeNode = BarScene.Line(db, 7, false, "That's my knife!");
            knifeNode.nodeType = ENodeType.PresentClue;
            knifeNode.clueName = "Case0Knife";
            BarScene.Line(db, 8, false, "Never seen it.").nodeType = ENodeType.PresentClue;
            bar.AddCustomer(1, "Bob", ESeat.SeatOne, db);
            Clue knife = bar.AddClue("Case0Knife", 40), letter = bar.AddClue("Case0Letter", 41);
            NotebookClues notebook = bar.AddNotebook();
            foreach (string term in new[] { "Show <clue> to <customer>?", "Bob", "Case0Knife", "Case0Letter" })
            {
                // Each term is added with itself as its text, so the confirmation prompt and the
                // names resolve.
                bar.Languages.mSource.AddTerm(term, term);
            }
            bar.Start();
            // Both clues are unlocked by their loaded keys before the talk, so the notebook can
            // offer either one.
            bar.UnlockedClues.UnlockAsync(bar.ClueLoader.GetLoadedClueKey("Case0Knife"));
            bar.UnlockedClues.UnlockAsync(bar.ClueLoader.GetLoadedClueKey("Case0Letter"));
            TalkToBob(bar);

            notebook.gameObject.SetActive(true);
            // Opening the clue prompt and giving the clue each get three frames to settle. The
            // knife jumps to node 7.
            notebook.OpenClueDialogue(knife);
            EngineLoop.RunFrames(3);
            notebook.GiveClue();
            EngineLoop.RunFrames(3);

            Assert.Equal("That's my knife!", bar.SubtitleText);
            // The saved clue data lists customer 1 as shown the knife, and no one as shown the
            // letter.
            UnlockedClueData kept = PixelCrushers.SaveSystem.Deserialize<UnlockedClueData>(bar.ClueSaver.RecordData());
            Assert.Equal(new[] { 1 }, kept.UnlockedClues.Find(entry => entry.ClueId == 40).CustomersShownTo);
            Assert.Empty(kept.UnlockedClues.Find(entry => entry.ClueId == 41).CustomersShownTo);

            // The letter has no node of its own, so giving it lands on the fallback node 8.
            notebook.OpenClueDialogue(letter);
            EngineLoop.RunFrames(3);
            notebook.GiveClue();
            EngineLoop.RunFrames(3);
            Assert.Equal("Never seen it.", bar.SubtitleText);
        }
    
        [Fact]
        public void WithNoActionLeftTheDialogueTakesItsOutOfActionsBranch()
        {
            BarScene bar = BarScene.Build();
            DialogueDatabase db = BobDialogue();
            DialogueEntry quiet = db.conversations[0].GetDialogueEntry(4);
            // A high-priority link from 4 to node 9 is inserted first among node 4's links. Node
            // 9's HasNoActionLeft() condition lets it win only when no action is left; otherwise
            // the links back to the menu are followed.
            quiet.outgoingLinks.Insert(0, new Link(1, 4, 1, 9) { priority = ConditionPriority.High });
            BarScene.Line(db, 9, false, "I should get going.").conditionsString = "HasNoActionLeft()";
            bar.AddCustomer(1, "Bob", ESeat.SeatOne, db);
            // With one action, node 4's CostAction spends it. At the following Continue node 9's
            // condition holds, and Bob's count reads 0.
            Inspector.Set(bar.Action, "_amountOfActions", 1);
            bar.Start();

            TalkToBob(bar);
            bar.Continue();
            bar.Choose("Ask about the night");
            bar.Continue();

            Assert.Equal("I should get going.", bar.SubtitleText);
            Assert.Equal(0, bar.CustomerLoader.Customers[1].ActionCount);
        }

        [Fact]
        public void LeavingDrinkMixingWithoutADrinkReturnsToTheReturnNode()
        {
            BarScene bar = BarScene.Build();
            DialogueDatabase db = BobDialogue();
            // Response 2 is redirected to node 10, a MixDrink node. Node 11 is the
            // ReturnToAfterDrinkMixing node to come back to.
            db.conversations[0].GetDialogueEntry(2).outgoingLinks[0].destinationDialogueID = 10;
            BarScene.Line(db, 10, false, "Let me mix you something.").nodeType = ENodeType.MixDrink;
            BarScene.Line(db, 11, false, "Changed your mind?").nodeType = ENodeType.ReturnToAfterDrinkMixing;
            bar.AddCustomer(1, "Bob", ESeat.SeatOne, db);
            bar.Start();
            bool mixing = false;
            // The static OnStartDrinkMixing event shows that reaching node 10 starts drink mixing.
            ConversationController.OnStartDrinkMixing += () => mixing = true;

            TalkToBob(bar);
            bar.Continue();
            bar.Choose("Ask about the night");
            Assert.True(mixing);

            // Passing a null recipe and false leaves mixing with no drink. Three frames later the
            // conversation is on node 11.
            bar.Starter.GiveCreatedRecipe(null, false);
            EngineLoop.RunFrames(3);
            Assert.Equal("Changed your mind?", bar.SubtitleText);
            Assert.Equal(11, bar.ActiveSaver.CurrentActiveCustomerData.CurrentNodeID);
        }
    
        [Fact]
        public void AConversationSavedWhileItRanResumesAtTheSavedNodeAfterALoad()
        {
            BarScene bar = BarScene.Build();
            bar.AddCustomer(1, "Bob", ESeat.SeatOne, BobDialogue());
            bar.AddComputer(BarScene.NewCustomer(50, "Computer"), BarScene.NewDialogue("Computer"), out _);
            var saved = new PixelCrushers.SavedGameData();
            // The saved ActiveCustomer record puts Bob mid-conversation at node 5, on seat one,
            // with CurrentAction 1.
            saved.SetData("ActiveCustomer", PixelCrushers.SaveSystem.Serialize(new ActiveCustomerData { CustomerID = 1, CurrentNodeID = 5, CurrentAction = 1, SeatNumber = ESeat.SeatOne }));

            bar.Start(saved);

            // Starting from that save shows node 5's line without any seat press. Bob's action
            // count is taken from CurrentAction, and he is kept off his bar seat.
            Assert.True(EngineLoop.RunUntil(() => bar.SubtitleText == "What will it be?", 600));
            Assert.Equal(1, bar.CustomerLoader.Customers[1].ActionCount);
            Assert.Null(bar.Seats[0].LinkedCustomer);
        }
    }
}
