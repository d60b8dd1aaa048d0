/*
 * Shows a customer's profile page in the notebook and pages through met customers. Opening a
 * profile stores the customer's position in the loader's met-customer list in _customerDataIndex,
 * which the next and previous buttons step from, skipping customers whose ShouldShowCustomer is
 * false. The recipe database is loaded through Addressables on first use, with recipes for every
 * case up to the current calendar index, and ProfileUI is filled only once it is ready, after
 * which the SpecificProfile tab opens. Scene services are found with FindObjectOfType when first
 * needed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Peldedex;

using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class ProfileLoader : MonoBehaviour
{
    [SerializeField] ProfileGridPopulator _profileGridPopulator;
    [SerializeField] ProfileUI _ui;
    [SerializeField] private Notebook _notebook;

    private CalendarSaver _calendarSaver;
    private UnlockedClues _unlockedClues;
    private CustomerLoader _customerLoader;

    [SerializeField] private AssetReferenceT<RecipeDatabase> _recipeDatabaseReference;
    private RecipeDatabase _recipeDatabase;

    [SerializeField] private UIButton _previousPageButton;
    [SerializeField] private UIButton _nextPageButton;

    /// <summary>
    /// Position in AllMetCustomers of the shown profile; -1 means none, so the next search starts
    /// at index 0.
    /// </summary>
    private int _customerDataIndex = -1;

    private void Awake()
    {
        LinkObjectsAndEvents();
    }

    private void OnDestroy()
    {
        // Only set once loading has finished, so this releases the fully loaded asset along with
        // its recipes.
        if(_recipeDatabase != null)
        {
            _recipeDatabase.ReleaseLoadedRecipes();
            Addressables.Release(_recipeDatabase);
        }

        if (_profileGridPopulator != null)
        {
            _profileGridPopulator.OnProfileSelected -= OpenProfileUI;
        }
    }

    private void LinkObjectsAndEvents()
    {
        // _calendarSaver doubles as the marker that setup already ran, so the button handlers are
        // added only once even though every profile open calls this.
        if (_calendarSaver != null) return;


        if (_calendarSaver == null)
        {
            _calendarSaver = FindObjectOfType<CalendarSaver>();
        }

        if (_customerLoader == null)
        {
            _customerLoader = FindObjectOfType<CustomerLoader>();
        }

        if (_unlockedClues == null)
        {
            _unlockedClues = FindObjectOfType<UnlockedClues>();
        }

        if (_profileGridPopulator != null)
        {
            _profileGridPopulator.OnProfileSelected += OpenProfileUI;
        }
        _nextPageButton.OnPressed += NextProfile;
        _previousPageButton.OnPressed += PreviousProfile;
    }

    public void NextProfile(UIButton button) 
    {
        _customerDataIndex = GetNextCustomerDataIndex();

        OpenProfileUI();
    }

    public void PreviousProfile(UIButton button)
    {
        _customerDataIndex = GetPreviousCustomerDataIndex();

        OpenProfileUI();
    }

    private void OpenProfileUI() 
    {
        // Keeps the index inside the list, e.g. -1 with five met customers becomes 0 and 7 becomes
        // 4.
        _customerDataIndex = Mathf.Clamp(_customerDataIndex, 0, _customerLoader.AllMetCustomers.Count - 1);
        OpenProfileUI(_customerLoader.AllMetCustomers[_customerDataIndex], false);
    }

    public void OpenCustomerIDProfile(int customerId) 
    {
        if (_customerLoader == null) 
        {
            _customerLoader = FindObjectOfType<CustomerLoader>();
        }

        // Falls back to whoever is talking when the id matches no known customer.
        Customer customer = _customerLoader.GetCustomerFromCustomerID(customerId);

        if(customer != null)
        {
            OpenProfileUI(customer, false);
        }
        else
        {
            OpenActiveProfile();
        }
    }

    public void OpenActiveProfile() 
    {
        DialogueTalkingSeater activeTalkingSeater = FindObjectOfType<DialogueTalkingSeater>();

        // Prefers the talking seater's last customer, then the first talking eavesdrop seat with a
        // customer; if neither exists, nothing opens.
        if (activeTalkingSeater != null && activeTalkingSeater.LastTalkedCustomer != null)
        {
            OpenProfileUI(activeTalkingSeater.LastTalkedCustomer);
        }
	    else 
	    {
            foreach (EavesdropSeat seat in new List<EavesdropSeat>(FindObjectsOfType<EavesdropSeat>()))
            {
                if (seat.IsTalking && seat.LastTalkedCustomer != null)
                {
                    OpenProfileUI(seat.LastTalkedCustomer);
                    return;
                }
            }
        }
    }

    public void OpenProfileUI(Customer customer)
    {
        OpenProfileUI(customer, true);
    }

    private void OpenProfileUI(Customer customer, bool searchCustomerDataIndex)
    {
        LinkObjectsAndEvents();

        // IndexOf gives -1 for a customer not in the met list, which hides the previous button and
        // makes the next search start at index 0.
        _customerDataIndex = _customerLoader.AllMetCustomers.IndexOf(customer);

        if (_recipeDatabase == null)
        {
            // Loading runs alongside; PopulateUI below waits for it while the database is still
            // null.
            CoroutineAssistant.AssistCoroutine(LoadRecipeDatabase());
        }
        PopulateUI(customer);
    }

    private void PopulateUI(Customer customer) 
    {
        if (_recipeDatabase == null)
        {
            CoroutineAssistant.AssistCoroutine(PopulateUIAfterRecipeDatabaseLoad(customer));
        }
        else
        {
            _ui.Setup(customer, _recipeDatabase, _unlockedClues);

            SetPageButtons();

            _notebook.OpenTab(ENotebookTab.SpecificProfile);
        }
    }

    private IEnumerator PopulateUIAfterRecipeDatabaseLoad(Customer customer) 
    {
        // WaitUntil checks the condition once per frame.
        yield return new WaitUntil(() => { return _recipeDatabase != null; });

        PopulateUI(customer);
    }

    private IEnumerator LoadRecipeDatabase() 
    {
        AsyncOperationHandle<RecipeDatabase> recipeDatabaseLoadOp = Addressables.LoadAssetAsync<RecipeDatabase>(_recipeDatabaseReference.RuntimeKey);
        yield return recipeDatabaseLoadOp;

        if(_calendarSaver == null)
        {
            _calendarSaver = FindObjectOfType<CalendarSaver>();
        }
        // Inclusive loop: with a current calendar index of 2, cases 0, 1 and 2 load in turn, each
        // waiting for the previous one.
        for (int caseIndex = 0; caseIndex <= _calendarSaver.AllCalendarData.CurrentCalenderIndex; caseIndex++)
        {
            yield return CoroutineAssistant.AssistCoroutine(recipeDatabaseLoadOp.Result.LoadAll(caseIndex));
        }

        // Assigned only after every case has loaded, so a waiting population never sees a partly
        // loaded database.
        _recipeDatabase = recipeDatabaseLoadOp.Result;
    }

    private void SetPageButtons()
    {
        int nextCustomerDataIndex = GetNextCustomerDataIndex();
        int previousCustomerDataIndex = GetPreviousCustomerDataIndex();

        // A button shows only when a visible customer exists in that direction; e.g. met list [A,
        // B hidden, C] at index 0 gives next 2 and previous -1, hiding the previous button.
        _nextPageButton.Interactable = nextCustomerDataIndex >= 0;
        _nextPageButton.gameObject.SetActive(nextCustomerDataIndex >= 0);

        _previousPageButton.Interactable = previousCustomerDataIndex >= 0;
        _previousPageButton.gameObject.SetActive(previousCustomerDataIndex >= 0);
    }

    /// <summary>
    /// Doesn't update currentIndex
    /// </summary>
    /// <returns></returns>
    private int GetNextCustomerDataIndex()
    {
        // Starts next to the current index and returns the first customer with ShouldShowCustomer
        // set, or -1.
        for (int i = _customerDataIndex + 1; i < _customerLoader.AllMetCustomers.Count; i++)
        {
            if (_customerLoader.AllMetCustomers[i].ShouldShowCustomer)
            {
                return i;
            }
        }

        return -1;
    }

    private int GetPreviousCustomerDataIndex()
    {
        for (int i = _customerDataIndex - 1; i >= 0; i--)
        {
            if (_customerLoader.AllMetCustomers[i].ShouldShowCustomer)
            {
                return i;
            }
        }

        return -1;
    }
}
