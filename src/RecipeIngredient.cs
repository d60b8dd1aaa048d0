/*
 * Serializable pairing of an Ingredient with a count. The ingredient's audio clip is read through
 * from the Ingredient.
 */
using UnityEngine;

[System.Serializable]
public class RecipeIngredient
{
    public Ingredient Ingredient;
    [SerializeField] private int _count = 0;

    public int Count { get => _count; set => _count = value; }

    public AudioClipCollection IngredientAudioClip => Ingredient.AudioClip;
}
