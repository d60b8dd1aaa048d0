/*
 * A recipe book UI that loads its database through Addressables during its load sequence. It
 * collects each recipe the database reports while loading for the current calendar index and pages
 * through them. A spread holds two pages of _amountOfRecipesPerPage entries each, and picking a
 * recipe closes the book and raises OnRecipeSelected.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using I2.Loc;
using TMPro;
using UnityEngine.EventSystems;
using System.Collections;
using Peldedex.Logs;
using System;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;


public class RecipeBook : UIBook, IHasLoadSequence
{
    public delegate void RecipeSelectedEvent(DrinkRecipe recipe);
    public RecipeSelectedEvent OnRecipeSelected;

    [SerializeField] AssetReferenceT<RecipeDatabase> _recipeDatabaseReference;
    RecipeDatabase _recipeDatabase;
    [SerializeField] private int _amountOfRecipesPerPage = 5;
    [SerializeField] private CalendarSaver _calendarSaver;
    [SerializeField] private TMP_Text _pageCount;
    private int _maxPageCount;

    List<DrinkRecipe> _loadedRecipes = new();

    public IEnumerator Load()
    {
        AsyncOperationHandle<RecipeDatabase> recipeDatabaseLoadOp = Addressables.LoadAssetAsync<RecipeDatabase>(_recipeDatabaseReference.RuntimeKey);
        yield return recipeDatabaseLoadOp;
        _recipeDatabase = recipeDatabaseLoadOp.Result;
        if (_recipeDatabase == null)
        {
            // Without a database, no recipes are collected and the page count is never set.
            yield break;
        }

        // Subscribed only around LoadAll, so only recipes reported during this load are collected.
        RecipeDatabase.OnRecipeLoaded += HoldRecipe;
        yield return CoroutineAssistant.AssistCoroutine(_recipeDatabase.LoadAll(_calendarSaver.AllCalendarData.CurrentCalenderIndex));
        RecipeDatabase.OnRecipeLoaded -= HoldRecipe;
        CalculatePageCount();
    }

    void CalculatePageCount()
    {
        // Example: 23 recipes at 5 per page give 23/10 = 2.3, rounded up to 3 spreads.
        float pageCount = (float)_loadedRecipes.Count / (_amountOfRecipesPerPage * 2);
        _maxPageCount = Mathf.CeilToInt(pageCount);
        SetPageIndex(0);
    }

    void HoldRecipe(int recipeId, DrinkRecipe recipe)
    {
        _loadedRecipes.Add(recipe);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        RecipeDatabase.OnRecipeLoaded -= HoldRecipe;
        _recipeDatabase.ReleaseLoadedRecipes();
        Addressables.Release(_recipeDatabase);
    }

    protected override void LinkPage(GameObject page, int pageIndex)
    {
        // Hides the page only when the page index itself reaches the recipe count; entries past
        // the end are blanked below.
        if (_loadedRecipes.Count <= pageIndex) // Prevent index out of bounds from happening
        {
            page.SetActive(false);
            return;
        }
        
        RecipeBookEntry recipeBookEntry = page.GetComponent<RecipeBookEntry>();
        if (recipeBookEntry != null)
        {
            for (int i = 0; i < _amountOfRecipesPerPage; i++)
                if ((pageIndex * _amountOfRecipesPerPage) + i >= _loadedRecipes.Count)
                {
                    recipeBookEntry.LinkRecipe(i, null, null);
                }
                else
                {
                    recipeBookEntry.LinkRecipe(i, _loadedRecipes[(pageIndex * _amountOfRecipesPerPage) + i], CloseAndThrowRecipeSelected);
                }
        }
        else
        {
            this.PostWarning("No RecipebookEntry component found on spawned page object");
        }
        // Two pages per spread, so pages 2 and 3 display as spread 2.
        SetPageIndex(pageIndex / 2);
    }

    protected override bool ValidateNextPage()
    {
        // For example, left page 2 at 5 per page with 23 recipes gives 10 + 10 = 20 < 23, so
        // turning is allowed.
        return (_leftPageIndex * _amountOfRecipesPerPage) + (_amountOfRecipesPerPage * 2) < _loadedRecipes.Count;
    }

    void CloseAndThrowRecipeSelected(DrinkRecipe selectedRecipe)
    {
        Close();
        OnRecipeSelected?.Invoke(selectedRecipe);
    }

    void SetPageIndex(int pageIndex)
    {
        _pageCount.text = $"{pageIndex + 1}/{_maxPageCount}";
    }
}
