/*
 * Shows the active customer's drink sprite and frees its Addressables. After save data is first
 * applied, it loads the recipe database and the recipes for the current calendar index. It then
 * picks the normal or ruined sprite from the customer's drink data and moves the slot to the
 * character transform. Clearing runs on the end-conversation event and on destroy. It fades the
 * sprite out before releasing the sprites, but releases the recipe database at once.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using PixelCrushers;

public class DrinkSlot : MonoBehaviour
{
    [SerializeField]
    private CalendarSaver _calendarSaver;

    [SerializeField]
    private ActiveCustomerSaver _activeCustomerSaver;

    [SerializeField]
    private SpriteRenderer _sprite;

    [SerializeField]
    private AssetReferenceT<RecipeDatabase> _recipeDatabaseReference;

    [SerializeField]
    private Transform _mixingTransform;

    [SerializeField]
    private Transform _characterTransform;

    [SerializeField]
    private EndConversationTweenSequence _endConversationTweenSequence;

    [SerializeField]
    private float _fadeTime = 1.0f;

    private RecipeDatabase _recipeDatabase;
    public SpriteRenderer Sprite => _sprite;
    private Sprite _normalVisual;
    public Sprite RuinedVisual { get; set; }
    /// <summary>
    /// Evaluated on each access, so it follows whatever data the saver currently holds.
    /// </summary>
    private ActiveCustomerData _activeCustomerData => _activeCustomerSaver.CurrentActiveCustomerData;

    private void Awake()
    {
        SaveSystem.saveDataApplied += FinishedLoading;
    }

    private void Start()
    {
        _endConversationTweenSequence.OnClearDrinkEndConversation += ClearDrink;
    }

    private void OnDestroy()
    {
        SaveSystem.saveDataApplied -= FinishedLoading;
        _endConversationTweenSequence.OnClearDrinkEndConversation -= ClearDrink;
        ClearDrink();
    }

    private void ClearDrink()
    {
        // The fade runs only when a sprite is shown. The sprite handles are released in
        // DestroyDrink once the fade completes, not here.
        if (_sprite.sprite != null)
        {
            _sprite.DOFade(0.0f, _fadeTime).OnComplete(DestroyDrink).Play();
        }

        // Nulling the database after release keeps a second clear from releasing it again.
        if (_recipeDatabase != null)
        {
            _recipeDatabase.ReleaseLoadedRecipes();
            Addressables.Release(_recipeDatabase);
            _recipeDatabase = null;
        }
    }

    private void DestroyDrink (){
        if (_normalVisual != null)
        {
            Addressables.Release(_normalVisual);
            _normalVisual = null;
        }

        if (RuinedVisual != null)
        {
            Addressables.Release(RuinedVisual);
            RuinedVisual = null;
        }

        _sprite.sprite = null;
    }

    private void FinishedLoading()
    {
        // The handler removes itself, so only the first applied save triggers a load.
        SaveSystem.saveDataApplied -= FinishedLoading;

        //Makes sure we don't try loading when no drink is in there
        if (_activeCustomerData.DrinkID != int.MinValue)
        {
            StartCoroutine(LoadActiveDrink());
        }
    }

    public IEnumerator LoadActiveDrink()
    {
        AsyncOperationHandle<RecipeDatabase> recipeDatabaseLoadOp = Addressables.LoadAssetAsync<RecipeDatabase>(_recipeDatabaseReference.RuntimeKey);
        yield return recipeDatabaseLoadOp;

        // Falls back to a scene search when the serialized reference is unset.
        if (_calendarSaver == null)
        {
            _calendarSaver = FindObjectOfType<CalendarSaver>();
        }

        _recipeDatabase = recipeDatabaseLoadOp.Result;

        // Recipes for the current calendar index must finish loading before GetRecipeFromId can
        // resolve the stored DrinkID.
        yield return CoroutineAssistant.AssistCoroutine(_recipeDatabase.LoadAll(_calendarSaver.AllCalendarData.CurrentCalenderIndex));

        DrinkRecipe drinkRecipe = _recipeDatabase.GetRecipeFromId(_activeCustomerData.DrinkID);
        AssetReferenceSprite chosenVisualReference = drinkRecipe.Visual;

        // A ruined drink swaps in the ruined reference, so only one of the two sprites is loaded.
        if (_activeCustomerData.RuinedDrink)
        {
            chosenVisualReference = drinkRecipe.RuinedVisual;
        }

        yield return LoadDrinkSprite(chosenVisualReference);
    }

    private IEnumerator LoadDrinkSprite(AssetReferenceSprite spriteReference)
    {
        AsyncOperationHandle<Sprite> spriteLoadOp = Addressables.LoadAssetAsync<Sprite>(spriteReference.RuntimeKey);
        yield return spriteLoadOp;

        // Killing running tweens without completing them keeps a pending fade's OnComplete from
        // nulling the sprite that is about to be assigned.
        _sprite.DOKill();
       
        _sprite.sprite = spriteLoadOp.Result;
        // Resets alpha, which an earlier fade may have left at zero.
        _sprite.color = Color.white;
        // Keeps the loaded sprite so DestroyDrink can release its handle later.
        _normalVisual = _sprite.sprite;
        transform.position = _characterTransform.position;
        transform.localScale = _characterTransform.localScale;
    }

    public void SetMixingPosition()
    {
        transform.position = _mixingTransform.position;
        transform.localScale = _mixingTransform.localScale;
    }

    public void ShowRuinedVisual()
    {
        _sprite.sprite = RuinedVisual;
    }
}
