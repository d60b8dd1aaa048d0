/*
 * Forwards one recipe and its press callback to the page slot at the given index, always with an
 * unknown drink preference; the index must lie inside the serialized list.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

public class RecipeBookEntry : MonoBehaviour
{
    [SerializeField] List<RecipePageEntry> _recipes = new();

    public void LinkRecipe(int index, DrinkRecipe recipe, Action<DrinkRecipe> pressedCallback)
    {
        _recipes[index].LinkRecipe(recipe, pressedCallback, ECustomerDrinkPreference.Unknown);
    }
}
