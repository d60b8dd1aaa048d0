/*
 * Shows one recipe in the menu and doubles as its button. LinkRecipe fills the name, loads the
 * visual through Addressables, writes smoothness, alcohol and the ingredient list, and sets the
 * preference icon. It also wires the press to the callback with a copy of the recipe; a null
 * recipe hides the entry. Entries start non-interactable until the menu enables them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Component that has visual references for a recipe, also acts as a button for population reasons
/// </summary>
[RequireComponent(typeof(UIButton))]
public class RecipePageEntry : MonoBehaviour
{
    [SerializeField] private Localize _recipeName;
    [SerializeField] private TMP_Text _smoothnessText;
    [SerializeField] private TMP_Text _alcoholText;
    [SerializeField] private TMP_Text _ingredientsText;
    [SerializeField] private Image _recipeVisual;
    [SerializeField] private Image _customerPreferenceIcon;
    /// <summary>
    /// Indexed by the ECustomerDrinkPreference value cast to int, so the array order must follow
    /// the enum and cover each value in use.
    /// </summary>
    [SerializeField] private Sprite[] _preferenceIcons;

    private UIButton _button;
    private DrinkRecipe _recipe; 
    
    private void Awake()
    {
        _button = GetComponent<UIButton>();
        SetInteractable(false);
    }

    private void OnDestroy()
    {
        if (_recipeVisual.sprite != null)
        {
            // Only a sprite set by LinkImage is released, then the reference is dropped.
            Addressables.Release(_recipeVisual.sprite);
            _recipeVisual.sprite = null;
        }
    }

    public void SetInteractable(bool interact)
    {
        _button.Interactable = interact;
    }

    public void SetSelected()
    {
        EventSystem.current.SetSelectedGameObject(gameObject);
    }
    
    public void LinkRecipe(
        DrinkRecipe recipe, Action<DrinkRecipe> pressedCallback, ECustomerDrinkPreference drinkPreference)
    {
        // A null recipe hides the entry and leaves its button unchanged.
        if (recipe == null)
        {
            gameObject.SetActive(false);
            return;
        }
        
        //enable this in case it was disabled
        gameObject.SetActive(true);
        
        _recipe = recipe;
        
        LinkButton(pressedCallback);

        LinkName(recipe.Name);

        // The object was activated above; Unity can't start a coroutine on an inactive object.
        StartCoroutine(LinkImage(recipe.Visual));

        LinkSmoothness(recipe.Smoothness);

        LinkAlcohol(recipe.Alcohol);

        LinkIngredients(recipe.Ingredients);

        LinkCustomerPreference(drinkPreference);
    }

    public string GetLocalizationTerm()
    {
        return _recipeName.Term;
    }
    
    private void LinkButton(Action<DrinkRecipe> pressedCallback)
    {
        _button = GetComponent<UIButton>();

        //if there is no callback
        if (pressedCallback == null) 
        {
            // Without a callback the button stays disabled and keeps any earlier handler.
            _button.Interactable = false;
            
            return;
        }

        // Earlier handlers are cleared so relinking doesn't stack presses.
        _button.OnPressed = null;
        
        //add event
        _button.OnPressed += (button) =>
        {
            //callback uses a copy of the recipe, this so we can change the data within the minigame,
            //without affecting the recipe database
            pressedCallback?.Invoke(Instantiate(_recipe));
        };
    }

    private void LinkName(LocalizedString recipeName)
    {
        _recipeName.SetTerm(recipeName.mTerm);
    }
    
    private IEnumerator LinkImage(AssetReferenceT<Sprite> spriteReference)
    {
        var spriteLoadOp = Addressables.LoadAssetAsync<Sprite>(spriteReference.RuntimeKey);

        yield return spriteLoadOp;
        
        _recipeVisual.sprite = spriteLoadOp.Result;
    }
    
    private void LinkSmoothness(float smoothnessValue)
    {
        // E.g. a value of 2.5 shows as ":2.5".
        _smoothnessText.text = string.Format(":{0}", smoothnessValue);
    }

    private void LinkAlcohol(float alcoholValue)
    {
        _alcoholText.text = string.Format(":{0}", alcoholValue);
    }
    
    private void LinkIngredients(List<RecipeIngredient> ingredients)
    {
        _ingredientsText.text = "";
        // Names are joined with ", " before every name but the first; three ingredients give "A,
        // B, C", and an empty list gives an empty string.
        for (int i = 0; i < ingredients.Count; i++)
        {
            if (i > 0)
                _ingredientsText.text += ", ";

            // Uses the term's translation for the current language.
            string currentIngredientName = LocalizationManager.GetTermTranslation(ingredients[i].Ingredient.Name.mTerm);
            _ingredientsText.text += currentIngredientName;
        }
    }

    private void LinkCustomerPreference(ECustomerDrinkPreference drinkPreference)
    {
        _customerPreferenceIcon.sprite = _preferenceIcons[(int)drinkPreference];
    }
}
