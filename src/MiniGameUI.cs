/*
 * Builds the visuals of a drink mixing mini game. Set fills the drink name fields, starts
 * Addressables loads for the background and the drink slot's normal and ruined sprites, and tints
 * the fluid. It then spawns one star per line renderer point, loading each star's ingredient icon
 * in turn before switching all stars on and calling onComplete. Star ids used by the swap and
 * effect methods are indexes into that list, in line point order. Awake must run before Set, as it
 * finds the DrinkSlot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;

/// <summary>
/// Script to update the visuals of the mini game
/// </summary>
public class MiniGameUI : MonoBehaviour
{
    [SerializeField] 
    private string _canvasSortingLayerName = "MiniGameOverlay";
    
    [SerializeField]
    private LineRenderer _lineRenderer;
    [SerializeField] 
    private Canvas _backgroundCanvas;
    [SerializeField] 
    private Canvas _completeTextCanvas;

    [Header("Drink based")]
    [SerializeField]
    private Localize[] _drinkNameFields;

    [SerializeField] 
    private Image _drinkBackground;
    [SerializeField] 
    private SpriteRenderer _fluidSimSprite;
    [SerializeField]
    private string _fluidMaterialColourName = "LiquidColor";
    [SerializeField]
    private ParticleSystemRenderer _fluidSimSystemRenderer;
    [SerializeField]
    private string _highlightColourName = "_HighlightColor";

    [Header("Stars")]
    [SerializeField] 
    private GameObject _starObject;
    [SerializeField]
    private Color _starColourPlayerHit = Color.blue;
    [SerializeField]
    private Color _starColourChaserHit = Color.red;
    [SerializeField]
    private Color _starColourNeutral = Color.white;
    private List<Star> _stars = new List<Star>();

    private bool _allowColourResetting = false;

    private DrinkSlot _drinkSlot;
    
    private void Awake()
    {
        // The background canvas renders through the main camera at order 0 of the mini game
        // sorting layer.
        _backgroundCanvas.worldCamera = Camera.main;
        _backgroundCanvas.sortingLayerName = _canvasSortingLayerName;
        _backgroundCanvas.sortingOrder = 0;
        
        if (_completeTextCanvas != null)
        {
            _completeTextCanvas.sortingLayerName = _canvasSortingLayerName;
        }
        
        // Takes the first DrinkSlot Unity finds; Set calls into it, so one must exist in the
        // scene.
        _drinkSlot = FindObjectOfType<DrinkSlot>();
    }
    private void OnDestroy()
    {
        // Only a sprite loaded by LoadImage is released, and the reference is dropped after
        // release.
        if (_drinkBackground.sprite != null)
        {
            Addressables.Release(_drinkBackground.sprite);
            _drinkBackground.sprite = null;
        }
    }

    public void Set(DrinkRecipe targetDrink, Action onComplete)
    {
        foreach (Localize drinkNameField in _drinkNameFields)
        {
            drinkNameField.SetTerm(targetDrink.Name.mTerm);
        }
        //start load background image
        StartCoroutine(LoadImage(_drinkBackground, targetDrink.MixingBackground));
        
        //setup staging area
        _drinkSlot.SetMixingPosition();
       // Normal and ruined sprites load in the background; Set doesn't wait for them.
       StartCoroutine(LoadSprite(_drinkSlot, targetDrink.Visual, targetDrink.RuinedVisual));
        Color newColour = targetDrink.MainColour;
        // Only alpha is zeroed, so the hue stays; e.g. a MainColour of (1, 0.5, 0, 1) becomes (1,
        // 0.5, 0, 0).
        newColour.a = 0; //hide fluid
        _fluidSimSprite.color = newColour;

        //set up fluid sim
        if (_fluidSimSystemRenderer != null)
        {
            // Accessing material gives this renderer its own material instance, so the colours set
            // here don't change the shared asset.
            _fluidSimSystemRenderer.material.SetColor(_fluidMaterialColourName, targetDrink.MainColour);
            _fluidSimSystemRenderer.material.SetColor(_highlightColourName, targetDrink.HighlightColour);
        }
        
        //start the star object creation
        StartCoroutine(CreateStars(targetDrink.Ingredients, onComplete));
    }

    /// <summary>
    /// Stars are created one at a time, each waiting for its icon, so _stars order matches line
    /// point order.
    /// </summary>
    private IEnumerator CreateStars(List<RecipeIngredient> drinkIngredients, Action onComplete)
    {
        //Generate star positions from the positions on the line renderer
        for (int i = 0; i < _lineRenderer.positionCount; i++)
        {
            Vector2 vectorOfPosition = _lineRenderer.GetPosition(i);
            // The point's x and y are offset from the line renderer's position, and z comes from
            // the star prefab; e.g. position (2, 1, 0), point (0.5, -1) and prefab z 5 give (2.5,
            // 0, 5).
            Vector3 worldPositionOfStar = _lineRenderer.transform.position + new Vector3(vectorOfPosition.x, vectorOfPosition.y, _starObject.transform.position.z);
            
            //create the star
            Star newStar = Instantiate(_starObject, worldPositionOfStar, Quaternion.identity, _lineRenderer.transform)
                .GetComponent<Star>();

            //pick random ingredient from list, this one will be for the background circle
            int randomIngredientIndex = UnityEngine.Random.Range(0, drinkIngredients.Count);

            //put it in the star, it'll sort the request itself
            yield return LoadIngredient(newStar, drinkIngredients[randomIngredientIndex]);
            
            //add to star list
            _stars.Add(newStar);
        }

        
        //enable stars
        foreach (Star star in _stars)
        {
            star.gameObject.SetActive(true);
        }

        // Runs only once every star exists, so callers can index stars from here on.
        onComplete?.Invoke();

        // Until now SwapStarVisualsNeutral does nothing.
        _allowColourResetting = true;
    }

    private IEnumerator LoadIngredient(Star star, RecipeIngredient ingredient)
    {
        //get the ingredient's sprite
        var spriteLoadOp = Addressables.LoadAssetAsync<Sprite>(ingredient.Ingredient.Icon.RuntimeKey);
        yield return spriteLoadOp;
        
        // The icon handle isn't released here; Star releases its sprite on destroy.
        star.SetIngredient(ingredient, spriteLoadOp.Result);
    }
    private IEnumerator LoadImage(Image image, AssetReferenceSprite spriteReference)
    {
        var spriteLoadOp = Addressables.LoadAssetAsync<Sprite>(spriteReference.RuntimeKey);

        yield return spriteLoadOp;
        
        image.sprite = spriteLoadOp.Result;
    }
    private IEnumerator LoadSprite(DrinkSlot drinkSlot, AssetReferenceSprite spriteReferenceNormal, AssetReferenceSprite spriteReferenceRuined)
    {
        var spriteLoadOp = Addressables.LoadAssetAsync<Sprite>(spriteReferenceNormal.RuntimeKey);
        var spriteRuinedLoadOp = Addressables.LoadAssetAsync<Sprite>(spriteReferenceRuined.RuntimeKey);

        // Both loads were started before either wait, so they overlap.
        yield return spriteLoadOp;
        yield return spriteRuinedLoadOp;
        
        drinkSlot.Sprite.sprite = spriteLoadOp.Result;
        drinkSlot.RuinedVisual = spriteRuinedLoadOp.Result;
    }
    
    public void SwapStarVisualsNeutral()
    {
        if (!_allowColourResetting)
        {
            return;
        }
        
        foreach (Star star in _stars)
        {
            star.SetCircle(_starColourNeutral);
        }
    }
    public void SwapStarVisualPlayer(int starId)
    {
        SwapStarVisual(starId, _starColourPlayerHit);
    }
    public void SwapStarVisualChaser(int starId)
    {
        SwapStarVisual(starId, _starColourChaserHit);
    }
    /// <summary>
    /// starId must be from 0 to the star count minus one; other values throw.
    /// </summary>
    public void SwapStarVisual(int starId, Color spriteColour)
    {
        _stars[starId].SetCircle(spriteColour);
    }
    
    public void TriggerPlayerEffectOnStar(int starId)
    {
        _stars[starId].PlayPlayerEffect();
    }
    public void TriggerEnemyEffectOnStar (int starId)
    {
        _stars[starId].PlayEnemyEffect();
    }

    /// <summary>
    /// Returns the live list, not a copy.
    /// </summary>
    public List<Star> GetAllStars()
    {
        return _stars;
    }
    public void TriggerAudioClipRecipe(int starId)
    {
        _stars[starId].PlayAudioClip();
    }
}
