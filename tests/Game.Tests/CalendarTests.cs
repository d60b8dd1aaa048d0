/*
 * Checks how a bar day is built from calendar data and how it ends. Each test builds a DayScene
 * with customers, conversations and calendars, where a calendar is a list of days and a day is a
 * list of customer id and info pairs. It then loads the scene and steps the engine loop. Finally
 * it asserts which seat holds whom, what line is shown, which scene is active and what the
 * calendar saver records.
 */
using System.Collections.Generic;
using System.Linq;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using Stubs.Engine;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class CalendarTests : EngineTest
    {
        [Fact]
        public void AFreshGameSeatsTheFirstDaysCustomersAndTheSaverKeepsTheCalendar()
        {
            DayScene.Boot();
            var scene = new DayScene();
            scene.AddCustomer(1, "Ann", ESeat.SeatOne);
            scene.AddCustomer(2, "Bob", ESeat.SeatTwo);
            scene.AddCustomer(3, "Cat", ESeat.SeatThree);
            var gated = new DayInfo { Seat = ESeat.DefaultSeat, EnabledDialogueFlags = new List<DialogueFlags> { new DialogueFlags { DialogueFlag = "CatInvited" } } };
            // Day 0 lists Ann with a SeatThree override, Bob on his own seat, and Cat gated by the
            // CatInvited flag, which nothing sets; day 1 lists Cat.
            scene.AddCalendar(
                scene.Day((1, new DayInfo { Seat = ESeat.SeatThree }), (2, new DayInfo()), (3, gated)),
                scene.Day((3, new DayInfo())));

            scene.Load();

            // Ann's override puts her at Seats[2] with the sprite SeatSprites[1] and leaves her
            // own SeatOne, Seats[0], empty; Cat's gate keeps Cat out of every seat.
            Assert.Same(scene.SeatSprites[1], scene.Seats[2].GetComponent<SpriteRenderer>().sprite);
            Assert.Equal("Ann", scene.Seats[2].LinkedCustomer.CustomerNameID);
            Assert.Equal("Bob", scene.Seats[1].LinkedCustomer.CustomerNameID);
            Assert.Null(scene.Seats[0].LinkedCustomer);
            Assert.Equal(0, CalendarSaver.CurrentDay);
            // The saved day still lists all three ids, including the gated Cat.
            Assert.Contains("\"Customers\":[1,2,3]", scene.Saver.RecordData());
        }
    
        [Fact]
        public void AMorningEventTalksBeforeTheBarFillsThenTheBellEndsTheDayInTheHomePhase()
        {
            DayScene.Boot();
            var scene = new DayScene();
            scene.AddCustomer(1, "Ann", ESeat.SeatOne);
            scene.AddCustomer(4, "Eve");
            scene.AddConversation(4, ("Morning, bartender.", default));
            scene.AddCalendar(scene.Day((1, new DayInfo()), (4, new EventInfo())), scene.Day((1, new DayInfo())));

            scene.Load();
Assert.True(EngineLoop.RunUntil(() => scene.ShownLine != null, 600));

            Assert.Equal("Morning, bartender.", scene.ShownLine);
            Assert.Null(scene.Seats[0].LinkedCustomer);
            scene.RingBell();
            EngineLoop.RunFrames(2);
            // Ringing during the morning event leaves the dialogue scene active; only the later
            // ring, after Ann is seated, ends the day.
            Assert.Equal(SceneLoader.DIALOGUESCENE_NAME, EngineLoop.ActiveSceneName);

            DialogueManager.standardDialogueUI.OnContinue();
            Assert.True(EngineLoop.RunUntil(() => scene.Seats[0].LinkedCustomer != null, 600));
            // Once Eve's conversation ends, the day's list of pending event customers is empty.
            Assert.Empty(scene.Saver.AllCalendarData.CurrentDayData.EventCustomers);
            EngineLoop.RunSeconds(1.5f);
            scene.RingBell();

            Assert.True(EngineLoop.RunUntil(() => EngineLoop.ActiveSceneName == SceneLoader.HOMESCENE_NAME, 600));
        }
    
        [Fact]
        public void TheNextDayShowsItsCardAndPastTheLastDayTheNextCaseBegins()
        {
            DayScene.Boot();
            var scene = new DayScene();
            scene.AddCustomer(1, "Ann", ESeat.SeatOne);
            scene.AddCustomer(2, "Bob", ESeat.SeatTwo);
            // Calendar 0 has a day with Ann and a day with Bob, and calendar 1 has one day with
            // both. The run therefore goes calendar 0 day 0, calendar 0 day 1, then calendar 1 day
            // 0.
            scene.AddCalendar(scene.Day((1, new DayInfo())), scene.Day((2, new DayInfo())));
            scene.AddCalendar(scene.Day((1, new DayInfo()), (2, new DayInfo())));
            scene.Load();

            scene.RingBell();
            Assert.True(EngineLoop.RunUntil(() => EngineLoop.ActiveSceneName == SceneLoader.HOMESCENE_NAME, 600));
            scene.Load();

            Assert.Equal(1, CalendarSaver.CurrentDay);
            Assert.Equal("Bob", scene.Seats[1].LinkedCustomer.CustomerNameID);
            Assert.Null(scene.Seats[0].LinkedCustomer);
            // The card number is 1-based: day index 1 shows "2", with TUESDAY as the current name
            // and MONDAY as the previous one.
            Assert.Equal("2", Inspector.Get<TMPro.TMP_Text>(scene.DayCard, "_currentDayIndexText").text);
            Assert.Equal("UI/TUESDAY", Inspector.Get<I2.Loc.Localize>(scene.DayCard, "_currentDayNameLoc").mTerm);
            Assert.Equal("UI/MONDAY", Inspector.Get<I2.Loc.Localize>(scene.DayCard, "_previousDayNameLoc").mTerm);
            int autoSaves = CustomSaveSystem.Instance.AmountOfSaves;
            // An auto-save must appear in one of the five slots from AmountOfSaves upward, e.g.
            // slots 3 to 7 when AmountOfSaves is 3.
            Assert.True(EngineLoop.RunUntil(() => System.Linq.Enumerable.Range(autoSaves, 5).Any(PixelCrushers.SaveSystem.HasSavedGameInSlot), 60));

            scene.RingBell();
            Assert.True(EngineLoop.RunUntil(() => EngineLoop.ActiveSceneName == SceneLoader.HOMESCENE_NAME, 600));
            scene.Load();

            // The ring on calendar 0's last day moves on to calendar 1, day 0.
            Assert.Equal((1, 0), (CalendarSaver.CurrentCalendar, CalendarSaver.CurrentDay));
            Assert.Equal("Ann", scene.Seats[0].LinkedCustomer.CustomerNameID);
            Assert.Equal("Bob", scene.Seats[1].LinkedCustomer.CustomerNameID);
        }
    
        [Fact]
        public void AConversationsLuaTakesACustomerOffTheCalendar()
        {
            DayScene.Boot();
            var scene = new DayScene();
            scene.AddCustomer(1, "Ann", ESeat.SeatOne);
            scene.AddCustomer(2, "Bob", ESeat.SeatTwo);
            scene.AddCustomer(4, "Eve");
            scene.AddConversation(4, ("Eve barges in anyway.", default));
            // The Lua on Ann's line removes Bob, named by his asset GUID, from the current
            // calendars, and removes Eve from today's event customers.
            scene.AddConversation(1, ("Bob left town this morning.", default)).dialogueEntries[1].userScript =
                $"RemoveCustomerFromCurrentCalendars(\"{scene.Database.Objects[2].AssetGUID}\"); RemoveEventCustomerFromCurrentDay(\"{scene.Database.Objects[4].AssetGUID}\")";
            // Ann and Eve are day 0 events and Bob is a regular; Bob is also the only customer of
            // days 1 and 2, where the removal is checked.
            scene.AddCalendar(scene.Day((1, new EventInfo()), (4, new EventInfo()), (2, new DayInfo())), scene.Day((2, new DayInfo())), scene.Day((2, new DayInfo())));
            scene.Load();
            Assert.True(EngineLoop.RunUntil(() => scene.ShownLine != null, 600));

            DialogueManager.standardDialogueUI.OnContinue();
            Assert.True(EngineLoop.RunUntil(() => Inspector.Get<bool>(scene.Bell.GetComponent<GameObjectSelectable>(), "_isOccupied"), 60 * 30));
            Assert.Null(scene.Seats[1].LinkedCustomer);
            Assert.DoesNotContain("\"EventCustomers\":[4]", scene.Saver.RecordData());
            Assert.Empty(scene.Saver.AllCalendarData.Calendars[0].Days[1].Customers);
            Assert.Empty(scene.Saver.AllCalendarData.Calendars[0].Days[2].Customers);
            scene.RingBell();
            Assert.True(EngineLoop.RunUntil(() => EngineLoop.ActiveSceneName == SceneLoader.HOMESCENE_NAME, 600));
            scene.Load();

            // On the next day Seats[1] stays empty, so the removal reached the saved days and not
            // only the seated bar.
            Assert.Equal(1, CalendarSaver.CurrentDay);
            Assert.Null(scene.Seats[1].LinkedCustomer);
        }
    
        [Fact]
        public void AnEndOfDayEventTalksOnceTheBellHasClearedTheBarThenTheDayEnds()
        {
            DayScene.Boot();
            var scene = new DayScene();
            scene.AddCustomer(1, "Ann", ESeat.SeatOne);
            scene.AddCustomer(4, "Eve");
            scene.AddConversation(4, ("Closing time, bartender.", default));
            // IsEndOfDayEvent holds Eve's event back: after 1.5 s Ann is seated, and no line is
            // shown until the bell rings.
            scene.AddCalendar(scene.Day((1, new DayInfo()), (4, new EventInfo { IsEndOfDayEvent = true })), scene.Day((1, new DayInfo())));
            scene.Load();
            EngineLoop.RunSeconds(1.5f);
            Assert.Equal("Ann", scene.Seats[0].LinkedCustomer.CustomerNameID);
            Assert.Null(scene.ShownLine);

            scene.RingBell();
            var bell = scene.Bell.GetComponent<GameObjectSelectable>();
            // Just after the ring the bell is not occupied. The event then runs with the bar
            // cleared, the day's customer list emptied and the dialogue scene active.
            Assert.False(Inspector.Get<bool>(bell, "_isOccupied"));
            Assert.True(EngineLoop.RunUntil(() => scene.ShownLine != null, 600));

            Assert.Equal("Closing time, bartender.", scene.ShownLine);
            Assert.Null(scene.Seats[0].LinkedCustomer);
            Assert.Empty(scene.Saver.AllCalendarData.CurrentDayData.Customers);
            Assert.Equal(SceneLoader.DIALOGUESCENE_NAME, EngineLoop.ActiveSceneName);

            DialogueManager.standardDialogueUI.OnContinue();
            // The wait ends at whichever comes first. The bell must not be occupied at that point,
            // and the home scene must follow afterwards.
            Assert.True(EngineLoop.RunUntil(() => Inspector.Get<bool>(bell, "_isOccupied") || EngineLoop.ActiveSceneName == SceneLoader.HOMESCENE_NAME, 600));
            Assert.False(Inspector.Get<bool>(bell, "_isOccupied"));
            Assert.True(EngineLoop.RunUntil(() => EngineLoop.ActiveSceneName == SceneLoader.HOMESCENE_NAME, 600));
        }

        [Fact]
        public void ASavedCalendarKeepsItsPlayedDaysAndTakesTheLaterDaysFromTheAuthoredCalendar()
        {
            DayScene.Boot();
            var scene = new DayScene();
            scene.AddCustomer(1, "Ann", ESeat.SeatOne);
            scene.AddCustomer(2, "Bob", ESeat.SeatTwo);
            scene.AddCustomer(3, "Cat", ESeat.SeatThree);
            scene.AddCalendar(scene.Day((1, new DayInfo())), scene.Day((2, new DayInfo())), scene.Day((2, new DayInfo())), scene.Day((1, new DayInfo())));
            scene.AddCalendar(scene.Day((3, new DayInfo())));
            // Saved makes a saved day with one customer id and one default DayMoodSeat entry.
            DayData Saved(int id) => new DayData { Customers = { id }, DayMoodSeat = { new DayInfo() } };
            // The save marks day 1 as current over the saved days Bob, Cat, Cat, while calendar 0
            // is authored as Ann, Bob, Bob, Ann.
            var saved = new AllCalendarData { CurrentDay = 1, Calendars = { new CalendarData { Days = { Saved(2), Saved(3), Saved(3) } } } };
            SaveSystem.currentSavedGameData.SetData("Calendar", SaveSystem.Serialize(saved));

            scene.Load();
            // Calendar 1 exists only in the authored data, so a count of 2 shows that the saver
            // has merged them.
            Assert.True(EngineLoop.RunUntil(() => scene.Saver.AllCalendarData.Calendars.Count == 2, 600));

            Assert.Equal(1, CalendarSaver.CurrentDay);
            Assert.Equal("Cat", scene.Seats[2].LinkedCustomer.CustomerNameID);
            Assert.Null(scene.Seats[1].LinkedCustomer);
            List<CalendarData> calendars = scene.Saver.AllCalendarData.Calendars;
            // Days 0 and 1, up to the current day, keep the saved ids 2 and 3. Days 2 and 3 take
            // the authored 2 and 1, so the saved Cat on day 2 is dropped.
            Assert.Equal(new[] { 2, 3, 2, 1 }, calendars[0].Days.Select(d => d.Customers.Single()));
            Assert.Equal(3, calendars[1].Days[0].Customers.Single());
        }

        [Fact]
        public void ADayWithoutCustomersStillStartsClosesTheLoadingScreenAndSeatsNobody()
        {
            DayScene.Boot();
            var scene = new DayScene();
            scene.AddCustomer(1, "Ann", ESeat.SeatOne);
            // Day 0 has no customers; Ann first comes on day 1.
            scene.AddCalendar(scene.Day(), scene.Day((1, new DayInfo())));

            scene.Load();

            Assert.False(LoadingScreen.IsOpen);
            Assert.Equal((0, 0), (CalendarSaver.CurrentCalendar, CalendarSaver.CurrentDay));
            Assert.All(scene.Seats, seat => Assert.Null(seat.LinkedCustomer));
            // An empty day plays no events, yet the loading screen still closes and the bell still
            // ends the day.
            Assert.False(scene.Events.PlayingEvents);
            scene.RingBell();
            Assert.True(EngineLoop.RunUntil(() => EngineLoop.ActiveSceneName == SceneLoader.HOMESCENE_NAME, 600));
        }
    }
}
