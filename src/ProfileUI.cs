/*
 * Fills one profile panel from a Customer: pictures, localized name and background, first and last
 * name texts, favourite drinks, note entries built from the customer's soft clues, and the case
 * clue grid. Most image, text and Localize fields may be left unassigned because the setters skip
 * null targets. An optional button hands the shown customer to a callback set through SetCallback.
 * A null customer restores the original picture and the empty-name term and stops there.
 */
using I2.Loc;

using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class ProfileUI : MonoBehaviour
{
    [SerializeField] private UIButton _button;
    [SerializeField] private LocalizedString _emptyName = null;
    [SerializeField] private LocalizedString _unfoundFavouriteDrinkName = null;

    [Header("General Info")]
    [SerializeField] private Image _profilePicture;
    [SerializeField] private Image _suspectProfilePicture;
    [SerializeField] private Localize _profileName;
    [SerializeField] private TMP_Text _profileFirstName;
    [SerializeField] private TMP_Text _profileLastName;
    [SerializeField] private Localize _profileBackgroundInfo;

    [Header("Drinks")]
    [SerializeField] private Localize[] _foundFavouriteDrinkNames;

    [Header("Clues")]
    [SerializeField] private Localize[] _notebookClueEntries;
    [SerializeField] private ClueGridPopulator _caseCluePopulator;

    private Sprite _originalProfilePicture;

    private Customer _customer;

    System.Action<Customer> _callback;

    private void Awake()
    {
        if (_button != null)
        {
            // The button stays disabled until SetCallback supplies a non-null callback.
            _button.Interactable = _callback != null;
            _button.OnPressed += ThrowCallback;
        }

        if (_profilePicture != null)
        {
            // Kept so a null customer can restore the default picture.
            _originalProfilePicture = _profilePicture.sprite;
        }

    }
    public void Setup(Customer customer, RecipeDatabase recipeDatabase = null, UnlockedClues unlockedClues = null) 
    {
        // Activated first so the panel shows even on the null-customer path.
        gameObject.SetActive(true);
        _customer = customer;

        if (_customer == null) 
        {
            SetSprite(_profilePicture, _originalProfilePicture);
            SetLocalization(_profileName, _emptyName.mTerm);

            return;
        }

        SetSprite(_profilePicture, _customer.LoadedProfileSprite);
        SetSprite(_suspectProfilePicture, _customer.LoadedSuspectProfileSprite);
        SetLocalization(_profileName, _customer.DisplayedName.mTerm);
        SetLocalization(_profileBackgroundInfo, _customer.BackgroundInfo.mTerm);

        SetFavouriteRecipes(recipeDatabase, _customer.CustomerID);

        SetText(_profileFirstName, _customer.FirstName);
        SetText(_profileLastName, _customer.LastName);
         

        SetNotes(unlockedClues);
        SetClues();
    }

    public void SetCallback(Action<Customer> eventCallback) 
    {
        _callback = eventCallback;
        _button.Interactable = eventCallback != null;
    }

    private void ThrowCallback(UIButton button)
    {
        _callback?.Invoke(_customer);
    }

    private void SetSprite(Image spriteRenderer, Sprite sprite) 
    {
        if(spriteRenderer != null)
        {
            spriteRenderer.sprite = sprite;
        }
    }

    private void SetLocalization(Localize localize, string term) 
    {
        if(localize != null)
        {
            localize.SetTerm(term);
        }
    }

    private void SetText(TMP_Text textField, string text) 
    {
        if(textField != null)
        {
            textField.text = text;
        }
    }

    private void SetNotes(UnlockedClues unlockedClues) 
    {
        if(_notebookClueEntries.Length == 0)
        {
            return;
        }

        List<string> customerNotes = new List<string>();

        foreach (int id in _customer.SoftClueIds)
        {
            // Without an UnlockedClues, or for an id it cannot resolve, the note is skipped.
            Clue clue = unlockedClues?.GetClue(id);

            if (clue != null)
            {
                customerNotes.Add(clue.Description.mTerm);
            }
        }

        // Notes fill the entries in order and leftover entries have their text cleared; e.g. three
        // entries and two notes set entries 0 and 1 and clear entry 2.
        for (int i = 0; i < _notebookClueEntries.Length; i++)
        {
            if (customerNotes.Count > i)
            {
                SetLocalization(_notebookClueEntries[i], customerNotes[i]);
            }
            else
            {
                SetText(_notebookClueEntries[i].GetComponent<TMP_Text>(), "");
            }
        }
    }

    private void SetClues()
    {
        if(_caseCluePopulator != null)
        {
            _caseCluePopulator.Populate(_customer.CaseClueIds);
        }
    }

    private void SetFavouriteRecipes(RecipeDatabase recipeDatabase, int customerId)
    {
        if (recipeDatabase != null)
        {
            List<int> foundRecipes = _customer.SaveData.FoundDrinkIds;
            List<int> favouriteRecipeIds = new List<int> ();
            foreach (AffectionPerRecipe recipeAffectionPair in _customer.RecipeAffection) 
            { 
                if(recipeAffectionPair.Favourite) 
                {
                    favouriteRecipeIds.Add(recipeAffectionPair.RecipeID);
                }
            }

            // All drink slots are expected to share the first slot's parent, and the array needs
            // at least one slot. Each slot after the first also toggles the sibling just before it
            // in that parent together with the slot.
            Transform recycleBin = _foundFavouriteDrinkNames[0].transform.parent;
            int index = 0;
            foreach (int recipeId in favouriteRecipeIds)
            {
                // Found favourites take the leading slots in favourite order; found favourites
                // beyond the slot count are left out.
                if (foundRecipes.Contains(recipeId) && _foundFavouriteDrinkNames.Length > index )
                {
                    int siblingIndex = _foundFavouriteDrinkNames[index].transform.GetSiblingIndex();
                    _foundFavouriteDrinkNames[index].gameObject.SetActive(true);

                    if (index > 0) { recycleBin.GetChild(siblingIndex - 1).gameObject.SetActive(true); }

                    SetLocalization(_foundFavouriteDrinkNames[index], recipeDatabase.GetRecipeFromId(recipeId).Name.mTerm);

                    index++;
                }
            }

            // Remaining slots show the unfound placeholder up to the number of favourites and are
            // hidden past it; e.g. three slots, favourites 5, 7 and 9 with only 7 found: slot 0
            // names drink 7, slots 1 and 2 show the placeholder.
            for (int i = index, length = _foundFavouriteDrinkNames.Length; i < length; i++)
            {
                int siblingIndex = _foundFavouriteDrinkNames[i].transform.GetSiblingIndex();
                _foundFavouriteDrinkNames[i].gameObject.SetActive(i < favouriteRecipeIds.Count);

                if (i > 0) { recycleBin.GetChild(siblingIndex - 1).gameObject.SetActive(i < favouriteRecipeIds.Count); }

                if (i < favouriteRecipeIds.Count)
                {
                    SetLocalization(_foundFavouriteDrinkNames[i], _unfoundFavouriteDrinkName.mTerm);
                }
            }
        }
    }

    public TMP_Text GetNameText() 
    {
        if(_profileName != null)
        {
            // Returns the text component on the name's Localize object, or null when no name field
            // is assigned.
            return _profileName.GetComponent<TMP_Text>();
        }

        return null;
    }
}
