/*
 * Records gameplay events into a Statistics object and answers end-of-case queries about it. Start
 * subscribes to affection changes, clue unlocks, save-data application and new calendars, and
 * registers AccuseKiller as a Lua function. AccuseKiller stores the accused suspect with that
 * suspect's motive and evidence clue ids. The query coroutines wait for the questionnaire,
 * customer or clue components to be ready, then report through a callback. AmountCorrectlyFound
 * scores the stored accusation against the active questionnaire.
 */
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using Peldedex.Logs;
using System.Collections;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;

public class StatisticsTracker : MonoBehaviour
{
    [SerializeField]
    private UnlockedClues _unlockedClues;
    [SerializeField]
    private UnlockedClueSaver _clueSaver;
    [SerializeField]
    private Questionnaire _questionnaire;
    [SerializeField]
    private CustomerLoader _customerLoader;
    [SerializeField]
    private CustomerSaver _customerSaver;
    [SerializeField]
    private CalendarSaver _calendarSaver;
    [SerializeField]
    private AssetReferenceT<RecipeDatabase> _recipeDatabaseReference;
    [SerializeField]
    private ActiveCustomerEvents _affectionEvents;

    /// <summary>
    /// StatisticsSaver.ApplyData swaps this object out wholesale, so read it through this field
    /// instead of caching it.
    /// </summary>
    [HideInInspector]
    public Statistics TrackedStatistics;

    /// <summary>
    /// AmountCorrectlyFound gives one point each for the right killer, an unlocked motive clue and
    /// an unlocked evidence clue, so 3 is a full score.
    /// </summary>
    public static int CORRECT = 3;
    public static int PARTIALLYCORRECT = 2;

    private RecipeDatabase _recipeDatabase;
    /// <summary>
    /// Set by the clue saver's loaded event; the motive, evidence and scoring coroutines block
    /// until it is true.
    /// </summary>
    private bool _canRequestClues;
    private bool _isInitialized;

    private WaitUntil _initializationWait;

    /// <summary>
    /// Creates one WaitUntil on first use and reuses it; it resumes once SaveSystem.saveDataApplied
    /// has fired after Start.
    /// </summary>
    public WaitUntil InitializationWait
    {
        get
        {
            if (_initializationWait == null)
                _initializationWait = new WaitUntil(() => _isInitialized);
            return _initializationWait;
        }
    }

    private void Start()
    {
        _affectionEvents.OnAffectionChangedForCustomer += AddAffectionEarned;
        // The lambda only selects the method for reflection; string.Empty is never passed at
        // runtime, and Lua supplies the customer GUID.
        Lua.RegisterFunction("AccuseKiller", this, SymbolExtensions.GetMethodInfo(() => AccuseKiller(string.Empty)));
        // If no clue saver is assigned, _canRequestClues stays false and the coroutines that wait
        // on it do not resume.
        if (_clueSaver != null)
            _clueSaver.OnLoadedUnlockedClues += SetCanRequestClues;

        _unlockedClues.OnClueUnlocked += AddClueUnlocked;
        // Cleared here so the wait reflects only a save-data application that happens after this
        // component starts.
        _isInitialized = false;
        SaveSystem.saveDataApplied += LoadCompleted;
        AllCalendarData.OnNewCalendar += ResetCaseSpecificStatistics;
    }

    void OnDestroy()
    {
        _affectionEvents.OnAffectionChangedForCustomer -= AddAffectionEarned;
        _unlockedClues.OnClueUnlocked -= AddClueUnlocked;
        // Present only if GetMostServedCocktail ran; its loaded recipes are released before the
        // asset itself.
        if (_recipeDatabase != null)
        {
            _recipeDatabase.ReleaseLoadedRecipes();
            Addressables.Release(_recipeDatabase);
        }
        SaveSystem.saveDataApplied -= LoadCompleted;
        AllCalendarData.OnNewCalendar -= ResetCaseSpecificStatistics;
        Lua.UnregisterFunction("AccuseKiller");
    }

    private void LoadCompleted()
    {
        _isInitialized = true;
    }

    private void AccuseKiller(string customerGuid)
    {
        //get data
        int accusedKillerId = _customerLoader.GetCustomerIdFromGUID(customerGuid);
        TrackedStatistics.AccusedKillerId = accusedKillerId;

        // The current calendar index picks the case whose day count is recorded.
        int currentCase = _calendarSaver.AllCalendarData.CurrentCalenderIndex;
        TrackedStatistics.TotalDaysInCalendar = _calendarSaver.AllCalendarData.Calendars[currentCase].Days.Count;
        TrackedStatistics.DayOfSubmission = _calendarSaver.AllCalendarData.CurrentDay + 1;
        KillerBasedQuestionnaireResponses suspect = GetSuspectClues(accusedKillerId);
        // When no questionnaire response matches, the accused id and day fields are already
        // written, but the motive and evidence ids keep their previous values.
        if (suspect == null)
        {
            this.PostWarning("Nobody was submitted, this cannot be correct");
            return;
        }

        TrackedStatistics.MotiveClueId = suspect.MotiveClueId;
        TrackedStatistics.EvidenceClueId = suspect.EvidenceClueId;
    }

    private KillerBasedQuestionnaireResponses GetSuspectClues(int customerId)
    {
        // First response whose killer id matches wins.
        foreach (KillerBasedQuestionnaireResponses response in _questionnaire.Active.Questions)
        {
            if (response.KillerCustomerId == customerId)
            {
                return response;
            }
        }

        return null;
    }

    public void AddServedCocktail(DrinkRecipe recipe)
    {
        // Alcohol goes to both the per-case and cross-case totals, and the recipe count is handled
        // by Statistics.
        TrackedStatistics.ServedAlcohol += recipe.Alcohol;
        TrackedStatistics.ServedAlcoholTotal += recipe.Alcohol;

        TrackedStatistics.AddCountToRecipe(recipe.ID);
    }

    public void AddAffectionEarned(int customerId, int affection)
    {
        TrackedStatistics.AddAffectionEarned(customerId, affection);
    }

    public IEnumerator GetAccusedCustomer(UnityAction<Customer> callback)
    {
        // Both customer components must be ready before loading the accused by id and reading them
        // from the Customers dictionary.
        yield return _customerLoader.InitializationWait;
        yield return _customerSaver.InitializationWait;
        yield return _customerLoader.LoadCustomerWithID(TrackedStatistics.AccusedKillerId, true);

        callback?.Invoke(_customerLoader.Customers[TrackedStatistics.AccusedKillerId]);
    }

    public IEnumerator GetOtherSuspects(UnityAction<System.Collections.Generic.List<Customer>> callback)
    {
        yield return _questionnaire.InitializationWait;
        yield return _customerLoader.InitializationWait;
        yield return _customerSaver.InitializationWait;

        System.Collections.Generic.List<Customer> suspects = new System.Collections.Generic.List<Customer>();

        foreach (KillerBasedQuestionnaireResponses suspect in _questionnaire.Active.Questions)
        {
            // The accused is excluded, so only the other suspects are returned.
            if (suspect.KillerCustomerId == TrackedStatistics.AccusedKillerId)
                continue;

            // Suspects flagged HiddenWhenNotMet are left out unless they are already in the
            // loader's Customers dictionary.
            if (suspect.HiddenWhenNotMet && !_customerLoader.Customers.ContainsKey(suspect.KillerCustomerId))
                continue;

            yield return _customerLoader.LoadCustomerWithID(suspect.KillerCustomerId, true);
            Customer customer = _customerLoader.Customers[suspect.KillerCustomerId];
            if (customer != null)
                suspects.Add(customer);
        }

        callback?.Invoke(suspects);
    }

    public IEnumerator GetHighestAffectionCustomer(int highestAffectionCustomerId, UnityAction<I2.Loc.LocalizedString> callback)
    {
        yield return _customerLoader.InitializationWait;
        yield return _customerSaver.InitializationWait;

        // An unknown id ends the coroutine without invoking the callback.
        if (!_customerLoader.Customers.ContainsKey(highestAffectionCustomerId))
            yield break;

        Customer customer = _customerLoader.Customers[highestAffectionCustomerId];
        callback?.Invoke(customer.DisplayedName);
    }

    /// <summary>
    /// Returns the sum of the correct accusations.
    /// </summary>
    /// <param name="callback"></param>
    /// <returns></returns>
    public IEnumerator AmountCorrectlyFound(UnityAction<int> callback)
    {
        yield return _questionnaire.InitializationWait;

        int amountCorrect = 0;
        foreach (KillerBasedQuestionnaireResponses suspect in _questionnaire.Active.Questions)
        {
            // The first point needs the accused id to match a response flagged IsKiller; the loop
            // stops at that match.
            if (suspect.KillerCustomerId == TrackedStatistics.AccusedKillerId && suspect.IsKiller)
            {
                amountCorrect++; //person is correct
                break;
            }
        }
        // Clue lookups are only meaningful after the clue saver has loaded unlocked clues.
        yield return new WaitUntil(() => _canRequestClues);

        // Example: right killer and unlocked motive, but locked evidence, gives 2, which is not
        // CORRECT, so no case is recorded.
        if (_unlockedClues.GetClue(TrackedStatistics.MotiveClueId) != null) //player has unlocked the correct motive
            amountCorrect++;
        if (_unlockedClues.GetClue(TrackedStatistics.EvidenceClueId) != null) //player has unlocked the correct evidence
            amountCorrect++;

        // Only a full score records the current calendar index as a successful case;
        // AddSuccessfulCase ignores duplicates.
        if (amountCorrect == CORRECT)
            TrackedStatistics.AddSuccessfulCase(_calendarSaver.AllCalendarData.CurrentCalenderIndex);

        callback?.Invoke(amountCorrect);
    }

    public IEnumerator AccusedRealKiller(UnityAction<bool> callback)
    {
        yield return _questionnaire.InitializationWait;

        // If no response matches the accused id, the coroutine ends without calling the callback.
        foreach (KillerBasedQuestionnaireResponses suspect in _questionnaire.Active.Questions)
        {
            if (suspect.KillerCustomerId == TrackedStatistics.AccusedKillerId)
            {
                callback?.Invoke(suspect.IsKiller);
                yield break;
            }
        }
    }

    public IEnumerator GetVictim(UnityAction<Customer> callback)
    {
        yield return _questionnaire.InitializationWait;
        // The victim id comes from the active questionnaire, which must be initialized before it
        // is read.
        int victim = _questionnaire.Active.VictimCustomerId;

        yield return _customerLoader.InitializationWait;
        yield return _customerLoader.LoadCustomerWithID(victim, false);
        callback?.Invoke(_customerLoader.Customers[victim]);
    }

    public IEnumerator GetMostServedCocktail(int mostServedCocktailId, UnityAction<DrinkRecipe> callback)
    {
        var recipeDatabaseLoadOp = Addressables.LoadAssetAsync<RecipeDatabase>(_recipeDatabaseReference.RuntimeKey);
        yield return recipeDatabaseLoadOp;
        _recipeDatabase = recipeDatabaseLoadOp.Result;
        // LoadAll for the current calendar index must finish before GetRecipeFromId can resolve
        // the id.
        yield return CoroutineAssistant.AssistCoroutine(recipeDatabaseLoadOp.Result.LoadAll(_calendarSaver.AllCalendarData.CurrentCalenderIndex));

        DrinkRecipe recipe = recipeDatabaseLoadOp.Result.GetRecipeFromId(mostServedCocktailId);
        callback?.Invoke(recipe);
    }

    private void SetCanRequestClues()
    {
        _canRequestClues = true;
    }

    public IEnumerator GetMotiveClue(UnityAction<Clue> callback)
    {
        yield return new WaitUntil(() => _canRequestClues);
        // Passes whatever GetClue returns for the stored id, which may be null when that clue is
        // not unlocked.
        callback?.Invoke(_unlockedClues.GetClue(TrackedStatistics.MotiveClueId));
    }

    public IEnumerator GetEvidenceClue(UnityAction<Clue> callback)
    {
        yield return new WaitUntil(() => _canRequestClues);
        callback?.Invoke(_unlockedClues.GetClue(TrackedStatistics.EvidenceClueId));
    }

    public int GetCurrentCase()
    {
        return _calendarSaver.AllCalendarData.CurrentCalenderIndex;
    }

    public void AddEavesdropToSaved(int customerId)
    {
        TrackedStatistics.AddEavesdropToSavedEavesdrops(customerId);
    }

    public void AddSavedCustomersFavouriteDrinkFound(int customerId)
    {
        TrackedStatistics.AddSavedCustomersFavouriteDrinkFound(customerId);
    }

    /// <summary>
    /// Event function that listens for clues being found, which
    /// is used to track the found clues and the related achievement
    /// </summary>
    /// <param name="clue"></param>
    private void AddClueUnlocked(Clue clue)
    {
        // Only case clues count toward CluesFound and its achievement, as the case's clue total
        // (QuestionnaireData.AmountOfClues) counts only those.
        if(clue.Type == EClueType.Case)
        {
            TrackedStatistics.CluesFound++;
            TrackedStatistics.CluesFoundTotal++;
            SingleAchievementEvent.Trigger(PixelCrushers.CustomEnum.ESingleAchievement.ClueFound);
        }
    }

    /// <summary>
    /// This function is ran on new calendar being ran.
    /// Case specific statistics need to be reset.
    /// </summary>
    /// <param name="caseIndex"></param>
    private void ResetCaseSpecificStatistics(int caseIndex)
    {
        // caseIndex is not used; every new calendar clears only the per-case statistics.
        TrackedStatistics.ResetStats();
    }
}
