using System.Linq;
using PixelCrushers.CustomEnum;
using PixelCrushers.DialogueSystem;
using Stubs.Engine;
using UnityEngine;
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
            DialogueDatabase db = BarScene.NewDialogue("Bob");
            DialogueEntry hello = BarScene.Line(db, 1, false, "Hello there.", 2, 3);
            hello.canServe = true;
            hello.canLeave = true;
            BarScene.Line(db, 2, true, "Ask about the night", 4);
            BarScene.Line(db, 3, true, "Goodbye");
            BarScene.Line(db, 4, false, "It was quiet.", 2, 3).userScript = "CostAction(); AddCurrentCustomerAffection(10)";
            BarScene.Line(db, 5, false, "What will it be?").nodeType = ENodeType.ServeDrink;
            BarScene.Line(db, 6, false, "See you.").nodeType = ENodeType.LeaveEarly;
            return db;
        }

        private static BarScene BarWithBob(out Customer bob)
        {
            BarScene bar = BarScene.Build();
            bar.AddCustomer(1, "Bob", ESeat.SeatOne, BobDialogue());
            bar.Start();
            bob = bar.CustomerLoader.Customers[1];
            return bar;
        }

        [Fact]
        public void PressingASeatedCustomerStartsTheirConversationWithTheCustomerOnTheTalkingSeat()
        {
            BarScene bar = BarWithBob(out Customer bob);
            Assert.Same(bob, bar.Seats[0].LinkedCustomer);

            bar.Talk(bar.Seats[0]);
            Assert.True(EngineLoop.RunUntil(() => bar.SubtitleText == "Hello there.", 600));
            bar.Continue();
            EngineLoop.RunSeconds(1f);

            Assert.Equal(new[] { "Ask about the night", "Goodbye" }, bar.Responses.Select(r => r.text));
            Assert.Null(bar.Seats[0].LinkedCustomer);
            Assert.Same(bob, bar.TalkingSeat.LinkedCustomer);
            Assert.Equal("BobNormal", bar.TalkingSeat.SeatSpriteRenderer.sprite?.name);
            Assert.Equal(1, bar.ActiveSaver.CurrentActiveCustomerData.CustomerID);
        }
    
        [Fact]
        public void ChoosingAResponseSpendsAnActionAndMarksTheChoiceVisitedWhenTheMenuComesBack()
        {
            BarScene bar = BarWithBob(out Customer bob);
            bar.Talk(bar.Seats[0]);
            EngineLoop.RunUntil(() => bar.SubtitleText == "Hello there.", 600);
            bar.Continue();

            bar.Choose("Ask about the night");
            Assert.Equal("It was quiet.", bar.SubtitleText);
            bar.Continue();
            EngineLoop.RunFrames(2);

            Assert.Equal(2, bob.ActionCount);
            Assert.Equal(2, bar.ActionSaver.SaveActionCount);
            Assert.True(bar.ActionSaver.HasVisitedNode("Bob", 2));
            ModifierUIResponseButton asked = (ModifierUIResponseButton)bar.Responses[0], goodbye = (ModifierUIResponseButton)bar.Responses[1];
            Assert.Equal(Color.grey, asked.label.color);
            Assert.False(Inspector.Get<GameObject>(asked, "_newIndicator").activeSelf);
            Assert.Equal(asked.defaultColor, goodbye.label.color);

            // The same node again is free: CostAction charges a node once.
            bar.Choose("Ask about the night");
            bar.Continue();
            Assert.Equal(2, bob.ActionCount);
        }

        [Fact]
        public void ServeAndLeaveButtonsJumpToTheirNodesWhileTheLineOffersThem()
        {
            BarScene bar = BarWithBob(out Customer bob);
            UIButton serve = bar.AddServeButton(), leave = bar.AddLeaveButton();
            Assert.False(serve.Interactable);

            bar.Talk(bar.Seats[0]);
            EngineLoop.RunUntil(() => bar.SubtitleText == "Hello there.", 600);
            Assert.True(serve.Interactable);
            Assert.True(leave.Interactable);

            serve.Button.onClick.Invoke();
            EngineLoop.RunFrames(3);
            Assert.Equal("What will it be?", bar.SubtitleText);
            Assert.Equal(5, bar.ActiveSaver.CurrentActiveCustomerData.CurrentNodeID);
            Assert.False(serve.Interactable);
            Assert.False(leave.Interactable);
        }
    }
}
