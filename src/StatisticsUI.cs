/*
 * Fills the end-of-case statistics screen once saved data has been applied. Start opens the
 * loading screen and subscribes UpdateUi to the save system's applied event. UpdateUi writes the
 * plain counters at once, then AsyncUi runs the tracker's lookups one after another, each handing
 * its result to a setter. Finally it compares found clues with the case total and closes the
 * loading screen. The small Set helpers skip any null UI reference, so unassigned fields leave
 * that part of the screen untouched.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using PixelCrushers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StatisticsUI : MonoBehaviour
{
    [Header("UI")] // UI
    [SerializeField] private Image _accusedSuspectProfileImage = null;
    [SerializeField] private Image[] _otherSuspectProfileImages = null;
    [SerializeField] private Image _victimProfileImage = null;
    [SerializeField] private GameObject _guiltyObject = null;
    [SerializeField] private GameObject _solvedObject = null;
    [SerializeField] private GameObject _solvedTextObject = null;
    [SerializeField] private GameObject _unsolvedObject = null;
    [SerializeField] private GameObject _unsolvedTextObject = null;
    [SerializeField] private Localize _suspectName = null;
    [SerializeField] private Localize _motiveClueName = null;
    [SerializeField] private Localize _evidenceClueName = null;
    [SerializeField] private TMP_Text _submissionDayText = null;
    [SerializeField] private TMP_Text _totalCluesFoundText = null;
    [SerializeField] private TMP_Text _cocktailsServedText = null;
    [SerializeField] private TMP_Text _alcoholServedText = null;
    [SerializeField] private Localize _mostServedCocktailName = null;
    [SerializeField] private TMP_Text _totalAffectionEarnedText = null;
    [SerializeField] private Localize _highestAffectionCustomerName = null;
    [SerializeField] private LocalizedString _missingData = null;

    [Header("Data")]
    [SerializeField] private Questionnaire _questionnaire = null;
    [SerializeField] private StatisticsTracker _tracker;
    /// <summary>
    /// Read fresh on each use, so the values reflect whatever the tracker holds when UpdateUi runs.
    /// </summary>
    private Statistics _stats => _tracker.TrackedStatistics;

    private void Start()
    {
        // The loading screen stays open until AsyncUi reaches its end; if saved data is never
        // applied, this component does not close it.
        LoadingScreen.Open(this);
        SaveSystem.saveDataApplied += UpdateUi;
    }

    private void OnDestroy()
    {
        // Unsubscribes so the static save event no longer calls into this destroyed component.
        SaveSystem.saveDataApplied -= UpdateUi;
    }

    private void UpdateUi()
    {
        // Shown as a fraction; for example, day 5 of a 14-day calendar reads 5/14.
        SetText(_submissionDayText, $"{_stats.DayOfSubmission}/{_stats.TotalDaysInCalendar}");
        SetText(_cocktailsServedText, $"{_stats.TotalCocktailsServed}");
        SetText(_alcoholServedText, $"{_stats.ServedAlcohol}");
        SetText(_totalAffectionEarnedText, $"{_stats.TotalAffectionEarned}");

        StartCoroutine(AsyncUi());
    }

    private IEnumerator AsyncUi()
    {
        // Each lookup is awaited before the next one starts, so the setters run in this order and
        // the loading screen closes only after all of them.
        yield return _tracker.AmountCorrectlyFound(SetSolvedData);
        yield return _tracker.GetAccusedCustomer(SetAccusedSuspectData);
        yield return _tracker.GetOtherSuspects(SetOtherSuspectData);
        yield return _tracker.GetVictim(SetVictimData);
        yield return _tracker.GetMotiveClue(SetMotiveClueLoc);
        yield return _tracker.GetEvidenceClue(SetEvidenceClueLoc);
        yield return _tracker.GetMostServedCocktail(_stats.MostServedCocktail, SetMostServedCocktail);
        yield return _tracker.GetHighestAffectionCustomer(_stats.HighestAffectionCustomer, SetHighestAffectionCustomerName);
        
        yield return _questionnaire.InitializationWait;
        // With 9 found out of 12, the text reads 9/12; a whole-valued float total prints without
        // decimals.
        SetText(_totalCluesFoundText, $"{_stats.CluesFound}/{_questionnaire.Active.AmountOfClues}");
        if(_questionnaire.Active.AmountOfClues == _stats.CluesFound)
        {
            SingleAchievementEvent.Trigger(PixelCrushers.CustomEnum.ESingleAchievement.FindAllClues);
        }

        LoadingScreen.Close(this);
    }

    /// <summary>
    /// Each text object is shown together with its image, so solved shows the solved text object
    /// and hides the unsolved one. This also raises the case-completed event.
    /// </summary>
    private void SetSolvedData(int amountCorrect)
    {
        bool solved = amountCorrect == StatisticsTracker.CORRECT;

        _solvedObject.SetActive(solved);
        _solvedTextObject.SetActive(solved);

        _unsolvedObject.SetActive(!solved);
        _unsolvedTextObject.SetActive(!solved);

        _guiltyObject.SetActive(solved);

        // Raised after the screen objects are toggled. Solved is true only for CORRECT, so a
        // PARTIALLYCORRECT result counts as unsolved here.
        CaseCompletedEvent.Trigger(_tracker.GetCurrentCase(), solved);
    }

    private void SetAccusedSuspectData(Customer accusedSuspect)
    {
        SetImage(_accusedSuspectProfileImage, accusedSuspect.LoadedProfileSprite);
        SetLocalization(_suspectName, accusedSuspect.TrueName);
    }

    private void SetOtherSuspectData(List<Customer> otherSuspects)
    {
        // Fills the image slots in list order. With 3 slots and 2 other suspects, slots 0 and 1
        // get sprites and slot 2 is hidden; suspects beyond the slot count are not shown.
        int suspectPagesAvailable = _otherSuspectProfileImages.Length;
        int amountOfOtherSuspects = otherSuspects.Count;

        for (int i = 0; i < suspectPagesAvailable; i++)
        {
            if (i < amountOfOtherSuspects)
            {
                SetImage(_otherSuspectProfileImages[i], otherSuspects[i].LoadedProfileSprite);
            }
            else
            {
                _otherSuspectProfileImages[i].gameObject.SetActive(false);
            }
        }
    }

    private void SetVictimData(Customer victim)
    {
        SetImage(_victimProfileImage, victim.LoadedProfileSprite);
    }

    private void SetMotiveClueLoc(Clue motiveClue)
    {
        // A null clue shows the missing-data term instead of a name, and the evidence setter below
        // does the same.
        SetLocalization(_motiveClueName, motiveClue == null ? _missingData : motiveClue.Name);
    }

    private void SetEvidenceClueLoc(Clue evidenceClue)
    {
        SetLocalization(_evidenceClueName, evidenceClue == null ? _missingData : evidenceClue.Name);
    }

    private void SetHighestAffectionCustomerName(LocalizedString customerName)
    {
        SetLocalization(_highestAffectionCustomerName, customerName);
    }

    private void SetMostServedCocktail(DrinkRecipe recipe)
    {
        // A null recipe leaves the cocktail name as it was, unlike missing clues, which show the
        // missing-data term.
        if (recipe == null)
        {
            return;
        }

        SetLocalization(_mostServedCocktailName, recipe.Name);
    }

    private void SetImage(Image image, Sprite sprite)
    {
        if (image != null)
        {
            image.sprite = sprite;
        }
    }

    private void SetLocalization(Localize localization, LocalizedString localizedString)
    {
        if (localization != null)
        {
            localization.SetTerm(localizedString.mTerm);
        }
    }

    private void SetText(TMP_Text text, string textString)
    {
        if (text != null)
        {
            text.text = textString;
        }
    }
}
