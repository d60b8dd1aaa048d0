/*
 * Opens the sibling TutorialSequence on one configured calendar and day. Start waits for the
 * loading screen to close, then either reads the saver's calendar data and also listens for later
 * day changes, or, with no saver assigned, checks the static CalendarSaver values once. On a
 * matching day the tutorial opens at once or, when told to wait, only after the customer event
 * starter has no events left and any pending cutscene has finished. OnDestroy removes both event
 * subscriptions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(TutorialSequence))]
public class CalendarActivatedSequence : MonoBehaviour
{
    [SerializeField] private bool _waitUntilEventConversationsDone = true;
    [SerializeField] private CalendarSaver _calendarSaver = null;
    [SerializeField] private CustomerEventStarter _customerEventStarter = null;
    [SerializeField] private int _calendarIndex = 0;
    [SerializeField] private int _dayIndex = 0;

    IEnumerator Start() {
        if (LoadingScreen.IsOpen) {
            yield return new WaitWhile(() => LoadingScreen.IsOpen);
        }

        if (_calendarSaver != null) {
            // The saver fills AllCalendarData later, so this waits until it is assigned before
            // reading the current calendar.
            yield return new WaitUntil(() => _calendarSaver.AllCalendarData != null);
            if (_calendarSaver.AllCalendarData.CurrentCalenderIndex == _calendarIndex) {
                ActivateDayTutorial(_calendarSaver.AllCalendarData.CurrentDay);
                // Subscribing after the first check also catches days reached later; it only
                // happens when the calendar matches.
                _calendarSaver.AllCalendarData.OnNewDay += ActivateDayTutorial;
            }
        } else {
            //if this object is the pre-posed tutorial backup
            if (CalendarSaver.CurrentCalendar == _calendarIndex) {
                ActivateDayTutorial(CalendarSaver.CurrentDay);
            }
        }
    }

    private void OnDestroy() {
        if (_customerEventStarter) {
            _customerEventStarter.OnFinalEventCustomerLeft -= StartTutorialAndUnsubscribe;
        }
        // The saver or its data may already be gone during teardown, and reading OnNewDay from
        // either would throw.
        if (_calendarSaver == null || _calendarSaver.AllCalendarData == null) {
            return; //self destructed
        }
        _calendarSaver.AllCalendarData.OnNewDay -= ActivateDayTutorial;
    }

    private void ActivateDayTutorial(int newDay) {
        if (newDay == _dayIndex) {
            if (!_waitUntilEventConversationsDone) {
                StartTutorial();
                return;
            }
            // With events done, no final-customer event will arrive, so the tutorial starts now.
            // If the starter is not yet initialized, it waits for that event instead.
            if (_customerEventStarter.Initialized && !_customerEventStarter.HasAnyEventsLeft()) {
                if (_customerEventStarter.WaitingForCutscene()) {
                    StartCoroutine(StartTutorialOnceCutsceneFinished());
                } else {
                    StartTutorial();
                }
            } else {
                // Removed again by StartTutorialAndUnsubscribe or OnDestroy.
                _customerEventStarter.OnFinalEventCustomerLeft += StartTutorialAndUnsubscribe;
            }
        }
    }

    private IEnumerator StartTutorialOnceCutsceneFinished()
    {
        // Polled each frame until the starter no longer waits for a cutscene.
        yield return new WaitWhile(() => _customerEventStarter.WaitingForCutscene());
        StartTutorial();
    }

    private void StartTutorial() {
        GetComponent<TutorialSequence>().Open();
    }

    private void StartTutorialAndUnsubscribe() {
        // Unhooks first, so a later final-customer event does not open the tutorial a second time.
        _customerEventStarter.OnFinalEventCustomerLeft -= StartTutorialAndUnsubscribe;
        if(_customerEventStarter.WaitingForCutscene()) {
            StartCoroutine(StartTutorialOnceCutsceneFinished());
        } else {
            StartTutorial();
        }
    }
}
