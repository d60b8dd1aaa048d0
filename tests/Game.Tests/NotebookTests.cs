using Stubs.Addressables;
using Stubs.Engine;
using Stubs.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Video;
using Xunit;
using static Game.Tests.ClueScene;

namespace Game.Tests
{
    public class NotebookTests : EngineTest
    {
        [Fact]
        public void RecipeBookTurnsBetweenSpreadsAndStopsAtBothEnds()
        {
            UIBase();
            var home = Inactive("HomePhase", null, true);
            var calendar = Add<CalendarSaver>(home);
            calendar.AllCalendarData = new AllCalendarData();
            var bookObject = Inactive("RecipeBook", home, true);
            Transform left = Inactive("Left", bookObject, true).transform, right = Inactive("Right", bookObject, true).transform;
            var pageCount = Add<TMPro.TextMeshProUGUI>(Inactive("PageCount", bookObject, true));
            var book = Add<RecipeBook>(bookObject, "_page", RecipePagePrefab(2), "_leftPageParent", left, "_rightPageParent", right,
                "_amountOfRecipesPerPage", 2, "_calendarSaver", calendar, "_pageCount", pageCount, "_recipeDatabaseReference", Recipes(9));
            Add<LoadSequencer>(home, "_loadSequences", new System.Collections.Generic.List<Object> { book });
            var next = Button<NextPageButton>(home, "Next", "_book", book);
            var previous = Button<PreviousPageButton>(home, "Previous", "_book", book);
            foreach (Transform part in new[] { left, right, pageCount.transform })
            {
                part.gameObject.SetActive(true);
            }
            home.SetActive(true);
            Assert.True(EngineLoop.RunUntil(() => pageCount.text == "1/3", 120));

            book.Open();
            EngineLoop.RunFrames(3);
            Assert.Equal("1/3", pageCount.text);
            Assert.Equal(new[] { "Drink0", "Drink1" }, RecipeTerms(left));
            Assert.Equal(new[] { "Drink2", "Drink3" }, RecipeTerms(right));

            UIInput.Click(next.gameObject);
            UIInput.Click(next.gameObject);
            Assert.Equal("3/3", pageCount.text);
            Assert.Equal(new[] { "Drink8" }, RecipeTerms(left));
            Assert.Empty(RecipeTerms(right));
            UIInput.Click(next.gameObject);
            Assert.Equal("3/3", pageCount.text);

            UIInput.Click(previous.gameObject);
            Assert.Equal("2/3", pageCount.text);
            Assert.Equal(new[] { "Drink4", "Drink5" }, RecipeTerms(left));
            UIInput.Click(previous.gameObject);
            UIInput.Click(previous.gameObject);
            Assert.Equal("1/3", pageCount.text);
            Assert.Equal(new[] { "Drink0", "Drink1" }, RecipeTerms(left));
        }
    }
}
