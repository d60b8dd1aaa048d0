/*
 * Shows one recipe ingredient as a name and a count, with the name text taken from the ingredient
 * asset's object name.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using TMPro;

public class RecipeIngredientEntry : MonoBehaviour
{
    [SerializeField] private Localize _ingredientName;
    [SerializeField] private TMP_Text _ingredientSetName;
    [SerializeField] private TMP_Text _ingredientCount;

    public void LinkRecipeIngredient(RecipeIngredient ingredient)
    {
        LinkIngredientName(ingredient.Ingredient.Name, ingredient.Ingredient.name);
        LinkIngredientCount(ingredient.Count);
    }

    void LinkIngredientCount(int count)
    {
        // The count is written as plain decimal text.
        _ingredientCount.text = count.ToString();
    }

    void LinkIngredientName(LocalizedString name, string ingredientName = null)
    {
        _ingredientSetName.text = ingredientName;
    }
}
