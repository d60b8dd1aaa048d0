/*
 * Fills the recipe menu for the current customer. Start loads the recipe database and entry prefab
 * through Addressables. It listens to RecipeDatabase.OnRecipeLoaded only while the database loads
 * recipes for the current calendar index, creating one entry per recipe spread over the entry
 * parents. LinkDrinkMixingStarter must be called before those recipes arrive, since each entry
 * reads the current customer. After the window is opened, a short delay has passed and at least
 * one entry exists, the first entry is selected and all buttons are enabled. Picking a recipe
 * hands a copy to DrinkMixingStarter and closes the window once.
 */
using System.Collections;
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

/// <summary>
/// Script for when the livingroom item is opened and displays the known recipes
/// </summary>
public class RecipeMenu : MonoBehaviour
{
    [SerializeField]
    private CalendarSaver _calendarSaver;
    [SerializeField]
    private AssetReferenceT<RecipeDatabase> _recipeDatabaseReference;
    [SerializeField]
    private AssetReferenceT<GameObject> _recipeEntryReference;
    /// <summary>
    /// Most entries a parent takes before DecideParent moves on to the next one.
    /// </summary>
    [SerializeField]
    private int _amountPerParent = 5;
    [SerializeField]
    private Transform[] _entryParents;
    [SerializeField]
    private float _waitAfterLoad = 1f;
    /// <summary>
    /// An AffectionGain equal to this marks a recipe as liked; the disliked amount works the same
    /// way.
    /// </summary>
    [SerializeField]
    private int _likedAffectionAmount = 3;
    [SerializeField]
    private int _dislikedAffectionAmount = 1;

    private RecipeDatabase _recipeDatabase;
    private GameObject _recipeEntryPrefab;
    private DrinkMixingStarter _drinkMixingStarter;
    private DialogueStarter _dialogueStarter;
    [SerializeField]
    private IntoxicationSlider _intoxicationSlider;
    
    private List<RecipePageEntry> _recipes = new List<RecipePageEntry>();

    /// <summary>
    /// Once true, further picks and CloseWindow are ignored.
    /// </summary>
    private bool _recipeSelected;

    private bool _windowOpened = false;

    private TopBar _topBar;
    
    /// <summary>
    /// True after full setup, or early when the database fails to load.
    /// </summary>
    public bool FinishedLoading { get; set; }

    public void LinkDrinkMixingStarter(DrinkMixingStarter drinkMixingStarter, DialogueStarter dialogueStarter)
    {
        _drinkMixingStarter = drinkMixingStarter;
        _dialogueStarter = dialogueStarter;
        
        _dialogueStarter.ChangeInDrinkMixingMenu(true);
        
        _intoxicationSlider.LinkCustomer(_dialogueStarter.CurrentCustomer);
    }

    /// <summary>
    /// Linear search returning the first entry with a matching term, or null when none match.
    /// </summary>
    public RecipePageEntry GetEntryByLocalizeTerm(string term)
    {
        foreach (RecipePageEntry entry in _recipes)
        {
            if (entry.GetLocalizationTerm().Equals(term))
            {
                return entry;
            }
        }

        return null;
    }
    
    public void SetWindowOpened()
    {
        if (_topBar != null)
        {
            _topBar.gameObject.SetActive(false);
        }
        // Lets LoadRecipeMenu move past its wait for the window.
        _windowOpened = true;
    }

    private IEnumerator Start()
    {
        FinishedLoading = false;
        _topBar = FindObjectOfType<TopBar>();
        yield return LoadRecipeMenu();
    }

    private IEnumerator LoadRecipeMenu()
    {
        var recipeDatabaseLoadOp = Addressables.LoadAssetAsync<RecipeDatabase>(_recipeDatabaseReference.RuntimeKey);
        var recipeEntryLoadOp = Addressables.LoadAssetAsync<GameObject>(_recipeEntryReference.RuntimeKey);
        
        // Both loads were started before the first wait, so they run together.
        yield return recipeDatabaseLoadOp;
        yield return recipeEntryLoadOp;
        
        _recipeEntryPrefab = recipeEntryLoadOp.Result;
        _recipeDatabase = recipeDatabaseLoadOp.Result;

        if (_recipeDatabase == null)
        {
            FinishedLoading = true;
            yield break;
        }
        
        //get calendar first so we can load all the discovered recipes
        if (_calendarSaver == null)
        {
            _calendarSaver = FindObjectOfType<CalendarSaver>();
        }

        // The static event is subscribed only around LoadAll, so recipes loaded at other times
        // don't create entries here.
        RecipeDatabase.OnRecipeLoaded += HoldRecipe;
        
        //load them, this will start populating the recipe list
        yield return CoroutineAssistant.AssistCoroutine(_recipeDatabase.LoadAll(_calendarSaver.AllCalendarData.CurrentCalenderIndex));

        RecipeDatabase.OnRecipeLoaded -= HoldRecipe;
        
        //wait for the UI to have opened so the background sprite renderer is active
        yield return new WaitUntil(() =>
        {
            return _windowOpened;
        });
        
        //a little wait to make the slidein aesthetically acceptable
        yield return new WaitForSeconds(_waitAfterLoad);
        // Waits until at least one entry exists, since the next line reads the first one.
        yield return new WaitUntil(() =>
        {
            return _recipes.Count != 0;
        });
        
        _recipes[0].SetSelected();
        
        //set buttons interactable
        foreach (RecipePageEntry recipePageEntry in _recipes)
        {
            recipePageEntry.SetInteractable(true);
        }

        // Registered only once entries exist, so SelectFirstRecipe can read index 0; removed in
        // OnDestroy.
        InputDeviceManager.Instance.OnInputDeviceChange += SelectFirstRecipe;
        
        FinishedLoading = true;
    }

    private void HoldRecipe(int recipeId, DrinkRecipe loadedRecipe)
    {
        Transform parent = DecideParent();

        RecipePageEntry recipeEntry = Instantiate(_recipeEntryPrefab, parent).GetComponent<RecipePageEntry>();
        
        //add to list for ease of access later
        _recipes.Add(recipeEntry);

        //get the corresponding recipe that has the customer's specific liking
        ECustomerDrinkPreference drinkPreference = ECustomerDrinkPreference.Unknown;
        //check if found
        if (_dialogueStarter.CurrentCustomer.SaveData.FoundDrinkIds.Contains(recipeId))
        {
            // Only recipes the customer has found get a preference, and the first affection entry
            // with a matching id decides it. A favourite wins. Otherwise a gain of
            // _likedAffectionAmount gives Liked and _dislikedAffectionAmount gives Disliked, so
            // with the defaults 3 and 1 a gain of 2 stays Unknown.
            foreach (AffectionPerRecipe affectionPerRecipe in _dialogueStarter.CurrentCustomer.RecipeAffection)
            {
                if (affectionPerRecipe.RecipeID == recipeId)
                {
                    if (affectionPerRecipe.Favourite)
                    {
                        drinkPreference = ECustomerDrinkPreference.Favourite;
                        break;
                    }
                    else if (affectionPerRecipe.AffectionGain == _likedAffectionAmount)
                    {
                        drinkPreference = ECustomerDrinkPreference.Liked;
                        break;
                    }
                    else if (affectionPerRecipe.AffectionGain == _dislikedAffectionAmount)
                    {
                        drinkPreference = ECustomerDrinkPreference.Disliked;
                        break;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }
        
        recipeEntry.LinkRecipe(loadedRecipe, GiveRecipe, drinkPreference);
    }

    private Transform DecideParent()
    {
        // Picks the first parent with fewer children than _amountPerParent; with 5 per parent and
        // child counts 5 and 2, the second is used. When all are full, the first parent takes the
        // overflow.
        for (int i = 0; i < _entryParents.Length; i++)
        {
            if (_entryParents[i].childCount < _amountPerParent)
            {
                return _entryParents[i];
            }
        }

        return _entryParents[0];
    }

    private void GiveRecipe(DrinkRecipe recipe)
    {
        //only allow one selection
        if (_recipeSelected)
        {
            return;
        }
        
        _recipeSelected = true;

        // The recipe here is the copy made by the pressed entry.
        _drinkMixingStarter.StartRecipeMiniGame(recipe);

        UIWindow.Back();
    }

    public void CloseWindow()
    {
        // Ignored after a recipe was picked or before the window opened.
        if (_recipeSelected || !_windowOpened)
        {
           return;
            
        }
        if (_topBar != null)
        {
            _topBar.gameObject.SetActive(true);
        }
        
        UIWindow.Back();
        
        _dialogueStarter.ReturnToBeforeDrinkMixing();
        
        _dialogueStarter.ChangeInDrinkMixingMenu(false);
    }

    private void OnDestroy()
    {
        // Recipes loaded by the database are released first, then the database and prefab handles.
        _recipeDatabase.ReleaseLoadedRecipes();
        
        Addressables.Release(_recipeDatabase);
        Addressables.Release(_recipeEntryPrefab);
        
        _dialogueStarter.ChangeInDrinkMixingMenu(false);
        
        InputDeviceManager.Instance.OnInputDeviceChange -= SelectFirstRecipe;
    }

    private void SelectFirstRecipe(EDeviceType previous, EDeviceType current)
    {
        // Switching to a gamepad refocuses the first entry so navigation has a starting point.
        if (current == EDeviceType.Gamepad)
        {
            _recipes[0].SetSelected();
        }
    }
}
