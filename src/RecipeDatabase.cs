/*
 * Stores one list of addressable recipe references per case. LoadAll loads one case's recipes as
 * instantiated copies, announces each through the static OnRecipeLoaded, and lets them be looked
 * up by ID. Each LoadAll call adds an owner and each ReleaseLoadedRecipes call removes one; the
 * copies are destroyed once no owners are left.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

[System.Serializable]
public class CaseRecipeDatabase
{
    public List<AssetReferenceT<DrinkRecipe>> Recipes = null;
}

[CreateAssetMenu(menuName = "ScriptableObject/Recipe/Database")]
public class RecipeDatabase : ScriptableObject
{
    public delegate void RecipeLoadedEvent(int recipeID, DrinkRecipe recipe);
    public static RecipeLoadedEvent OnRecipeLoaded = null;

    public List<CaseRecipeDatabase> RecipeCaseBasedDatabases = null;

    /// <summary>
    /// In-flight loads, keyed by the runtime key string, so that concurrent requests for the same
    /// recipe share one load.
    /// </summary>
    private Dictionary<string, AsyncOperationHandle<DrinkRecipe>> _recipesLoadOperationHandles = new Dictionary<string, AsyncOperationHandle<DrinkRecipe>>();

    private Dictionary<string, DrinkRecipe> _loadedRecipes = new Dictionary<string, DrinkRecipe>();

    private int _amountOfOwners = 0;

    public IEnumerator LoadRecipe(AssetReferenceT<DrinkRecipe> recipeReference)
    {
        DrinkRecipe loaded;

        // A recipe already loaded is announced again and not reloaded.
        if (_loadedRecipes.ContainsKey(recipeReference.AssetGUID))
        {
            loaded = _loadedRecipes[recipeReference.AssetGUID];

            OnRecipeLoaded?.Invoke(loaded.ID, loaded);

            yield break;
        }

        string guid = recipeReference.RuntimeKey.ToString();

        // Another coroutine is already loading this key. This call waits for that load and one
        // more frame, and leaves storing and announcing the copy to the first loader.
        if (_recipesLoadOperationHandles.ContainsKey(guid))
        {
            yield return _recipesLoadOperationHandles[guid];

            yield return null;

            yield break;
        }

        var recipeLoadOp = Addressables.LoadAssetAsync<DrinkRecipe>(recipeReference.RuntimeKey);
        _recipesLoadOperationHandles.Add(guid, recipeLoadOp);

        yield return recipeLoadOp;

        // Each recipe is an Instantiate copy, so edits to it stay off the asset and the asset
        // handle can be released right away.
        loaded = Instantiate(_recipesLoadOperationHandles[guid].Result);

        _loadedRecipes.Add(recipeReference.AssetGUID, loaded);

        OnRecipeLoaded?.Invoke(loaded.ID, loaded);

        Addressables.Release(_recipesLoadOperationHandles[guid]);

        _recipesLoadOperationHandles.Remove(guid);
    }

    public IEnumerator LoadAll(int caseIndex)
    {
        // Counts as an owner even when every recipe is already loaded. With two callers the count
        // reaches 2, and only the second ReleaseLoadedRecipes call destroys the copies.
        _amountOfOwners += 1;

        // caseIndex must be a valid index into RecipeCaseBasedDatabases.
        foreach (AssetReferenceT<DrinkRecipe> recipeReference in RecipeCaseBasedDatabases[caseIndex].Recipes)
        {
            yield return CoroutineAssistant.AssistCoroutine(LoadRecipe(recipeReference));
        }
    }

    public DrinkRecipe GetRecipeFromId(int recipeId)
    {
        // Returns null when nothing is loaded or no ID matches. Otherwise it returns the first
        // match found while scanning the loaded copies.
        if (_loadedRecipes.Count == 0)
        {
            return null;
        }

        foreach (KeyValuePair<string, DrinkRecipe> recipe in _loadedRecipes)
        {
            if (recipe.Value.ID == recipeId)
            {
                return recipe.Value;
            }
        }

        return null;
    }

    public void ReleaseLoadedRecipes()
    {
        _amountOfOwners -= 1;

        if (_amountOfOwners > 0)
        {
            return;
        }

        foreach (KeyValuePair<string, DrinkRecipe> recipe in _loadedRecipes)
        {
            // These are the copies made by Instantiate in LoadRecipe, not the addressable assets.
            Destroy(recipe.Value);
        }

        _loadedRecipes.Clear();
    }
}
