/*
 * Pairs a recipe ID with the affection it grants and its favourite flag.
 */
using System;
using UnityEngine;

[Serializable]
public class AffectionPerRecipe
{
    [Recipe]
    public int RecipeID;
    public int AffectionGain = 0;
    public bool Favourite = false;
}
