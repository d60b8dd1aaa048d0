/*
 * Asset describing one drink. It holds its normal, ruined and mixing background sprites as
 * addressable references, a localized name, the ingredient list, display colours, smoothness and
 * alcohol values, and the point paths used by the shake mini game.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.AddressableAssets;

[CreateAssetMenu(menuName = "ScriptableObject/DrinkRecipe")]
public class DrinkRecipe : ScriptableObject
{
    /// <summary>
    /// Defaults to -1 and has a private setter hidden from the inspector, so only serialized data
    /// sets it. RecipeDatabase.GetRecipeFromId matches on this value.
    /// </summary>
    [field: SerializeField, HideInInspector] public int ID { get; private set; } = -1;

    [SerializeField] private AssetReferenceSprite _visual = null;
    [SerializeField] private AssetReferenceSprite _ruinedVisual = null;
    [SerializeField] private AssetReferenceSprite _mixingBackground = null;

    [SerializeField] private LocalizedString _name = null;

    [SerializeField] private Recipe _recipe = new Recipe();

    [SerializeField] private Color _mainColour = Color.white;
    [SerializeField] private Color _highlightColour = new Color(1.0f, 0.823f, 0.6196f, 1.0f);

    [Header("Recipe Values")]
    [SerializeField] private float _recipeSmoothness = 0f;
    [SerializeField] private float _recipeAlcohol = 0f;

    [Header("Mini Game")]
    public List<PointCollection> ShakePoints = null;

    public AssetReferenceSprite Visual => _visual;
    public AssetReferenceSprite RuinedVisual => _ruinedVisual;
    public AssetReferenceSprite MixingBackground => _mixingBackground;

    public LocalizedString Name => _name;

    /// <summary>
    /// Returns the inner Recipe's own list, not a copy, so changes to it change this object.
    /// </summary>
    public List<RecipeIngredient> Ingredients => _recipe.Ingredients;

    public Color MainColour => _mainColour;
    public Color HighlightColour => _highlightColour;

    /// <summary>
    /// Writable. RecipeDatabase hands out Instantiate copies, so writes to those copies do not
    /// touch the asset.
    /// </summary>
    public float Smoothness { get => _recipeSmoothness; set => _recipeSmoothness = value; }
    public float Alcohol { get => _recipeAlcohol; set => _recipeAlcohol = value; }
}
