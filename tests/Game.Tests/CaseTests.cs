using System.Linq;
using PixelCrushers.CustomEnum;
using PixelCrushers.DialogueSystem;
using Stubs.Engine;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class CaseTests : EngineTest
    {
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
            DayScene scene = BarWithDetective(2);
            SubmitCaseAnytimeButton button = scene.AddSubmitAnytimeButton(out var confirm);
            Assert.True(button.GetComponent<UIButton>().Interactable);

            confirm.Invoke();

            Assert.True(EngineLoop.RunUntil(() => scene.ShownLine != null, 600));
            EngineLoop.RunFrames(10);
            Assert.Equal("So, who did it?", scene.ShownLine);
            Assert.Same(scene.Loader.Customers[DayScene.DetectiveID], scene.Starter.CurrentCustomer);
        }
    
        [Fact]
        public void OnTheDeadlineDayTheSubmitAnytimeButtonIsDisabled()
        {
            DayScene scene = BarWithDetective(1);

            SubmitCaseAnytimeButton button = scene.AddSubmitAnytimeButton(out _);

            Assert.False(button.GetComponent<UIButton>().Interactable);
        }
    }
}
