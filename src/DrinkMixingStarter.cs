/*
 * Loads the recipe database for the current calendar entry and, when a conversation asks for drink
 * mixing, opens the recipe window wired to this starter and the DialogueStarter. When a recipe is
 * picked, the dialogue is hidden and the mixing mini game runs; its result and the chosen recipe
 * go back to the DialogueStarter. Start subscribes to the conversation event before it begins
 * loading. OnDestroy undoes the subscriptions and gives back this object's share of the database.
 */
using System.Collections;
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using I2.Loc;
using Peldedex;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.ResourceManagement.AsyncOperations;

public class DrinkMixingStarter : MonoBehaviour
{
    #region Variables

    [SerializeField] private CalendarSaver _calendarSaver;
    [SerializeField] private DialogueStarter _dialogueStarter;
    [SerializeField] private DialogueVisibility _dialogueVisibility;

    [Header("Recipes")]
    [SerializeField] private AssetReferenceT<GameObject> _recipeWindow;
    [SerializeField] private AssetReferenceT<RecipeDatabase> _recipeDatabaseReference = null;

    [Header("MiniGame")]
    [SerializeField] private MiniGameGenerator _miniGameGenerator = null;

    private RecipeDatabase _recipeDatabase = null;

    private DrinkRecipe _createdDrink = null;

    public bool FinishedLoading { get; set; } = false;
    #endregion

    #region Loading
    /// <summary>
    /// Because Start returns IEnumerator, Unity runs it as a coroutine, so loading continues across
    /// frames after the subscription is made.
    /// </summary>
    private IEnumerator Start()
    {
        ConversationController.OnStartDrinkMixing += ShouldDrinkMixing;

        yield return LoadRecipeMenu();
    }

    private IEnumerator LoadRecipeMenu()
    {
        // The load handle is not kept. OnDestroy releases the asset through the loaded object
        // instead.
        var recipeDatabaseLoadOp = Addressables.LoadAssetAsync<RecipeDatabase>(_recipeDatabaseReference.RuntimeKey);
        yield return recipeDatabaseLoadOp;

        _recipeDatabase = recipeDatabaseLoadOp.Result;

        // FinishedLoading also turns true when no database was loaded, so it means loading has
        // ended, not that it worked.
        if (_recipeDatabase == null)
        {
            FinishedLoading = true;
            yield break;
        }

        if (_calendarSaver == null)
        {
            _calendarSaver = FindObjectOfType<CalendarSaver>();
        }

        // The calendar index below comes from AllCalendarData, so this waits until the
        // CalendarSaver has filled it in.
        yield return new WaitUntil(() => _calendarSaver.AllCalendarData != null);

        // LoadAll counts this starter as one owner of the database's loaded recipes. The
        // ReleaseLoadedRecipes call in OnDestroy is its pair.
        yield return CoroutineAssistant.AssistCoroutine(_recipeDatabase.LoadAll(_calendarSaver.AllCalendarData.CurrentCalenderIndex));

        FinishedLoading = true;
    }


    private void OnDestroy()
    {
        // The cleanup handler is only present if RestartDrinkMixing added it and no window has
        // opened since, so it is removed here in case it is still attached.
        UIWindowStack canvasWindowStack = UICanvas.GetCanvasWindowStack(ECanvasType.Main);

        if (canvasWindowStack != null)
        {
            canvasWindowStack.OnWindowOpened -= CleanUpMixingGame;
        }

        ConversationController.OnStartDrinkMixing -= ShouldDrinkMixing;

        if (_recipeDatabase != null)
        {
            // Recipe copies are released before the database asset itself.
            _recipeDatabase.ReleaseLoadedRecipes();

            Addressables.Release(_recipeDatabase);
        }
    }
    #endregion

    #region RecipeMenu

    private void ShouldDrinkMixing()
    {
        // Once the window has opened, LinkVariables hands the RecipeMenu this starter and the
        // DialogueStarter.
        UIWindow.Open(_recipeWindow, null, LinkVariables);
    }

    public void RestartDrinkMixing()
    {
        // Adds a one-shot handler for the next window opened on the main canvas stack. It lifts
        // this starter's dialogue hide and then unsubscribes itself.
        UICanvas.GetCanvasWindowStack(ECanvasType.Main).OnWindowOpened += CleanUpMixingGame;

        UIWindow.Open(_recipeWindow, null, LinkVariables);
    }

    private void LinkVariables(UIWindow window)
    {
        window.GetComponent<RecipeMenu>().LinkDrinkMixingStarter(this, _dialogueStarter);
    }

    #endregion

    #region MixingGame

    public void StartRecipeMiniGame(DrinkRecipe recipe)
    {
        // The hide is keyed by this object. CleanupDialogueBasedPrototype or CleanUpMixingGame
        // lifts it with the same key.
        _dialogueVisibility.HideDialogue(this);

        // Kept so the mini game's completion callback can pass the recipe on to the
        // DialogueStarter.
        _createdDrink = recipe;

        _miniGameGenerator.CreateMiniGame(recipe, CleanupDialogueBasedPrototype);
    }


    /// <summary>
    /// To be called after the Drinkmixing game has finished
    /// </summary>
    /// <param name="success">bool indicating if the player has successfully mixed a drink</param>
    private void CleanupDialogueBasedPrototype(bool success)
    {
        _dialogueVisibility.ReleaseHideDialogue(this);

        // The recipe is passed on whether or not the mix succeeded. The success flag tells the two
        // cases apart.
        _dialogueStarter.GiveCreatedRecipe(_createdDrink, success);
    }

    private void CleanUpMixingGame(UIWindow window)
    {
        UICanvas.GetCanvasWindowStack(ECanvasType.Main).OnWindowOpened -= CleanUpMixingGame;

        _dialogueVisibility.ReleaseHideDialogue(this);
    }

    #endregion
}
