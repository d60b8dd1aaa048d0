/*
 * Serializable wrapper around the ingredient list that DrinkRecipe exposes as Ingredients.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.Scripting;

[Serializable]
public class Recipe
{
    public List<RecipeIngredient> Ingredients = new List<RecipeIngredient>();
}
