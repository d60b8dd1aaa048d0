/*
 * Drives the drink-mixing flow end to end through a fresh MixingScene for each test. Each test
 * talks until the mixing step, picks the recipe, plays, skips or cancels the shaker minigame, then
 * steps the engine until the conversation reaches an expected node. It then checks drink quality,
 * affection, alcohol, statistics, the glass sprite and which of menu, minigame and dialogue
 * remain. The order of calls matters: TalkUntilMixing comes before ChooseRecipe, and simulated
 * input comes before RunUntil waits for the result. The EngineTest base resets the engine and
 * static state between tests, so no result carries over.
 */
using PixelCrushers.DialogueSystem;
using Stubs.Engine;
using Stubs.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class DrinkMixingTests : EngineTest
    {
        /// <summary>
        /// xUnit creates a new class instance for each fact, so every test gets its own scene from
        /// the constructor.
        /// </summary>
        private readonly MixingScene _bar;

        public DrinkMixingTests()
        {
            _bar = new MixingScene();
        }

        [Fact]
        public void MixingTheCustomersFavouriteServesAPerfectDrinkTheyLike()
        {
            // Marks the recipe as already found by this customer; the recipe entry's preference
            // icon is then expected to be the sprite at the Favourite enum index.
            _bar.Customer.SaveData.FoundDrinkIds.Add(MixingScene.RecipeId);
            _bar.TalkUntilMixing();
            // The private field is looked up by its string name, so renaming
            // _customerPreferenceIcon breaks this test at run time rather than at compile time.
            Image preference = Inspector.Get<Image>(_bar.Menu.GetComponentInChildren<RecipePageEntry>(), "_customerPreferenceIcon");
            Assert.Same(_bar.PreferenceIcons[(int)ECustomerDrinkPreference.Favourite], preference.sprite);

            _bar.ChooseRecipe();
            _bar.Drag(8f, 40);
            InputSimulator.Release(_bar.Hold);
            // The limit 60 * 20 = 1200 bounds the wait, so a flow that never reaches the served
            // node fails the test instead of hanging.
            Assert.True(EngineLoop.RunUntil(() => _bar.CurrentNode == MixingScene.ServedNode, 60 * 20));

            Assert.Equal("Perfect", DialogueLua.GetVariable("Quality").asString);
            Assert.Equal(3, _bar.Customer.CurrentAffection);
            // The expected action count is 5, written as 3 + 2.
            Assert.Equal(3 + 2, _bar.Customer.ActionCount);
            Assert.Contains(_bar.Customer.CustomerID, _bar.Stats.TrackedStatistics.SavedCustomersFavouriteDrinkFound);
            Statistics stats = _bar.Stats.TrackedStatistics;
            Assert.Equal(new CocktailCount(MixingScene.RecipeId, 1), Assert.Single(stats.CocktailCounts));
            Assert.Equal(MixingScene.RecipeId, stats.MostServedCocktail);
            // After one served drink, both the served and the total alcohol are expected to be 2.
            Assert.Equal((2f, 2f), (stats.ServedAlcohol, stats.ServedAlcoholTotal));
            Assert.Equal(MixingScene.RecipeId, _bar.ActiveData.DrinkID);
            Assert.Same(_bar.Glass, _bar.Slot.Sprite.sprite);
            Assert.Equal(1f, _bar.Slot.Sprite.color.a);
            Assert.True(_bar.DialogueShown);
            // One more frame runs before the check, and == null is used rather than Assert.Null,
            // because a destroyed Unity object compares equal to null through the overloaded
            // operator.
            EngineLoop.RunFrame();
            Assert.True(_bar.MiniGame == null);
        }

        [Fact]
        public void ACaughtShakerRuinsTheDrinkWhoseAlcoholStillLeavesTheCustomerWasted()
        {
            // Starting at 8, one drink's alcohol takes the customer to 10, the level asserted
            // below, and the conversation is expected to end at the wasted node.
            _bar.Customer.CurrentAlcoholLevel = 8;
            _bar.TalkUntilMixing();
            _bar.ChooseRecipe();
            _bar.Drag(1f, 10);
            // Waits, up to 600, for the glass to show the ruined sprite before skipping.
            Assert.True(EngineLoop.RunUntil(() => _bar.Slot.Sprite.sprite == _bar.RuinedGlass, 600));
            _bar.ClickSkip(); // skips the pour; the drink is still given once
            _bar.ClickSkip(); // a second press serves nothing more
            Assert.True(EngineLoop.RunUntil(() => _bar.CurrentNode == MixingScene.WastedNode, 120));
            // The extra two seconds give any delayed serving time to run, so the single-count
            // assertions below would catch a second serve.
            EngineLoop.RunSeconds(2);

            Assert.Equal("Ruined", DialogueLua.GetVariable("Quality").asString);
            Assert.Equal(10, _bar.Customer.CurrentAlcoholLevel);
            Assert.Equal(0, _bar.Customer.CurrentAffection);
            Assert.Equal(1, _bar.Customer.ActionCount);
            Assert.True(_bar.ActiveData.RuinedDrink);
            Assert.Equal(new CocktailCount(MixingScene.RecipeId, 1), Assert.Single(_bar.Stats.TrackedStatistics.CocktailCounts));
            Assert.Same(_bar.RuinedGlass, _bar.Slot.Sprite.sprite);
        }

        [Fact]
        public void CancellingTheMinigameReopensTheRecipesAndClosingThemReturnsToTheConversation()
        {
            _bar.TalkUntilMixing();
            _bar.ChooseRecipe();
            _bar.ClickSkip();
            // Skipping during the minigame is expected to remove it and reopen the recipe menu;
            // FinishedLoading is awaited so the Back child exists before it is clicked.
            Assert.True(EngineLoop.RunUntil(() => _bar.MiniGame == null && _bar.Menu != null && _bar.Menu.FinishedLoading, 600));
            Assert.False(_bar.DialogueShown);

            UIInput.Click(_bar.Menu.transform.Find("Back").gameObject);
            Assert.True(EngineLoop.RunUntil(() => _bar.CurrentNode == MixingScene.ReturnNode, 120));
            EngineLoop.RunFrames(30);

            Assert.True(_bar.Menu == null);
            Assert.True(_bar.DialogueShown);
            Assert.False(_bar.ActiveData.InDrinkMixingMenu);
            // int.MinValue is the DrinkID the test expects when no drink was chosen.
            Assert.Equal(int.MinValue, _bar.ActiveData.DrinkID);
            Assert.False(_bar.Customer.Served);
        }

        [Fact]
        public void WithNoRecipeTheConversationReturnsWithoutADrink()
        {
            _bar.TalkUntilMixing();
            // Hands the starter a null recipe directly instead of using the menu; the node id is
            // expected to change at once, before any frame runs.
            _bar.Starter.GiveCreatedRecipe(null, true);
            Assert.Equal(MixingScene.ReturnNode, _bar.ActiveData.CurrentNodeID);

            UIWindow.Back();
            Assert.True(EngineLoop.RunUntil(() => _bar.CurrentNode == MixingScene.ReturnNode, 120));
            Assert.False(_bar.Customer.Served);
            Assert.Equal(int.MinValue, _bar.ActiveData.DrinkID);
        }

        [Fact]
        public void InTheTutorialTheMinigameCannotBeCancelledAndRepeatsUntilWon()
        {
            // The section is built before talking and entered only after the recipe is chosen, so
            // the minigame is already running when the tutorial starts.
            TutorialSection section = _bar.BuildTutorialSection();
            _bar.TalkUntilMixing();
            _bar.ChooseRecipe();
            section.EnterSection();
            // In the tutorial a skip is expected to do nothing: two seconds later the minigame
            // still exists.
            _bar.ClickSkip();
            EngineLoop.RunSeconds(2);
            Assert.True(_bar.MiniGame != null);

            // The same short drag that ruins the drink in the second test here leaves the minigame
            // running, hides its Chaser child and serves nothing.
            _bar.Drag(1f, 10);
            EngineLoop.RunSeconds(3);
            InputSimulator.Release(_bar.Hold);
            Assert.True(_bar.MiniGame != null);
            Assert.False(_bar.MiniGame.transform.Find("Chaser").gameObject.activeSelf);
            Assert.False(_bar.Customer.Served);

            // A second attempt with the longer drag, the one that makes a perfect drink in the
            // first test, is expected to serve the normal glass.
            _bar.Drag(8f, 40);
            InputSimulator.Release(_bar.Hold);
            Assert.True(EngineLoop.RunUntil(() => _bar.CurrentNode == MixingScene.ServedNode, 60 * 20));
            Assert.Same(_bar.Glass, _bar.Slot.Sprite.sprite);
        }
    }
}
