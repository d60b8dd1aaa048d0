/*
 * Resets saved progress and dialogue variables when a case restarts. How much is cleared depends
 * on which calendar entry is current.
 */
using UnityEngine;
using Currency;
using PixelCrushers.DialogueSystem;

public class ResetOnCase : MonoBehaviour
{
    [SerializeField] CalendarSaver _calendarSaver;
    [SerializeField] CustomerSaver _customerSaver;
    [SerializeField] UnlockedClueSaver _clueUnlockerSaver;

    [Header("Flags to false")]
    [DialogueFlag]
    [SerializeField] string _caseSubmittedFlag;
    [DialogueFlag]
    [SerializeField] string _caseUnlockedFlag;
    [DialogueFlag]
    [SerializeField] string _calendarUnlockedFlag;

    public void ResetSavers()
    {
        // At calendar index 0, the customer and clue savers are fully reset. Any later index only
        // resets the hard clues and keeps everything else.
        if (_calendarSaver.AllCalendarData.CurrentCalenderIndex == 0)
        {
            _customerSaver.ResetSaver();
            _clueUnlockerSaver.ResetSaver();
        }
        else
        {
            _clueUnlockerSaver.ResetHardClues();
        }

        // These Lua variables are reset on both paths. ObjectiveNumber goes to 0 and the three
        // configured flags go to false.
        DialogueLua.SetVariable("ObjectiveNumber", 0);
        DialogueLua.SetVariable(_caseSubmittedFlag, false);
        DialogueLua.SetVariable(_caseUnlockedFlag, false);
        DialogueLua.SetVariable(_calendarUnlockedFlag, false);
    }
}
