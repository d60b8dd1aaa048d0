/*
 * Loads and tears down the drink mixing mini game for a recipe. CreateMiniGame hides the top bar,
 * picks one of the recipe's shake point sets at random and instantiates the controller prefab
 * asynchronously under the parent. Once it has loaded, the setup gets the points, the recipe and
 * two callbacks. The setup later calls CompleteDrinkMixing with a success flag or calls
 * CancelDrinkMixing; both release the instance, show the top bar and raise the end event.
 * Completion then reports the recipe and the result, while cancelling asks the starter to restart
 * mixing.
 */
using System.Collections;
using Peldedex.Logs;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.ResourceManagement.AsyncOperations;

[HelpURL("https://wiki.example/wiki/spaces/BSC/pages/205815810/Drink+Mixing+Mini+Game+Sequence")]
public class MiniGameGenerator : MonoBehaviour
{
    public GameObject Minigame => _miniGame;
    public UnityEvent OnMiniGameEnd => _onMiniGameEnd;

    [SerializeField]
    private DrinkMixingStarter _drinkMixingStarter;

    [Header("Mini Game")]

    [SerializeField]
    private AssetReferenceT<GameObject> _miniGameControllerPrefab;
    [SerializeField]
    private Transform _miniGameParent;
    private GameObject _miniGame; // Should return your nice little shack mini game controller

    [Header("UI")]

    [SerializeField]
    private GameObject _topBar;

    [Header("Events")]

    [SerializeField]
    private UnityEvent _onMiniGameStart;
    [SerializeField]
    private UnityEvent _onMiniGameEnd;
    [SerializeField]
    private UnityEvent<DrinkRecipe> _onMiniGameComplete;

    private bool _miniGameResult;
    private UnityAction<bool> _resultCallback;
    private DrinkRecipe _targetDrink;

    /// <summary>
    /// This forwards the flag to the loaded setup. Unlike EnablePlayerHold, it does not wait for
    /// loading and only warns when no instance exists yet.
    /// </summary>
    public void SetResetOnFailure(bool resetOnFailure)
    {
        if (_miniGame == null)
        {
            this.PostWarning("No MiniGame linked when trying to set _resetOnFailure!");
            return;
        }

        if (_miniGame.TryGetComponent<MiniGameSetup>(out MiniGameSetup setup))
        {
            setup.SetResetOnFailure(resetOnFailure);
        }
        else
        {
            this.PostWarning("No MiniGameSetup on _miniGame when trying to set _resetOnFailure!");
        }
    }

    /// <summary>
    /// A call made before the asynchronous spawn finishes is deferred to a coroutine that checks
    /// each frame and repeats the call once the instance exists.
    /// </summary>
    public void EnablePlayerHold(bool enabled)
    {
        if (_miniGame == null)
        {
            StartCoroutine(WaitMinigameLoaded(enabled));
            return;
        }

        if (_miniGame.TryGetComponent<MiniGameSetup>(out MiniGameSetup setup))
        {
            setup.EnablePlayerHold(enabled);
        }
        else
        {
            this.PostWarning("No MiniGameSetup on _miniGame when trying to set _resetOnFailure!");
        }
    }

    private IEnumerator WaitMinigameLoaded(bool enabled)
    {
        yield return new WaitUntil(() => _miniGame != null);

        EnablePlayerHold(enabled);
    }

    public void CreateMiniGame(DrinkRecipe targetDrink, UnityAction<bool> completedCallback)
    {
        _targetDrink = targetDrink;

        _resultCallback = completedCallback;

        _topBar.SetActive(false);

        // Random.Range with int bounds excludes the maximum, so with three shake point sets the
        // index is 0, 1 or 2.
        int minigameId = Random.Range(0, targetDrink.ShakePoints.Count);
        PointCollection miniGamePoints = targetDrink.ShakePoints[minigameId];

        _onMiniGameStart?.Invoke();

        StartCoroutine(SpawnMiniGame(miniGamePoints, targetDrink));
    }

    private IEnumerator SpawnMiniGame(PointCollection miniGamePoints, DrinkRecipe targetDrink)
    {
        AsyncOperationHandle<GameObject> miniGameObjectOp = Addressables.InstantiateAsync(_miniGameControllerPrefab, _miniGameParent);
        // Yielding the handle suspends until instantiation completes, so Result is read only after
        // that.
        yield return miniGameObjectOp;

        _miniGame = miniGameObjectOp.Result;
    
        _miniGame.GetComponent<MiniGameSetup>().Set(miniGamePoints, targetDrink, CompleteDrinkMixing, CancelDrinkMixing);
    }

    // On the result from the mini game,
    // 1) release the mini game
    // 2) show the top bar again
    // 3) invoke the on mini game end events
    // 4) invoke the complete events and the result callback
    public void CompleteDrinkMixing(bool success)
    {
        // With no spawned instance, this returns without raising events or calling the callback.
        if (_miniGame == null)
        {
            return;
        }

        Addressables.Release(_miniGame);

        _topBar.SetActive(true);

        _miniGameResult = success;
        
        _onMiniGameEnd?.Invoke();

        _onMiniGameComplete?.Invoke(_targetDrink);

        _resultCallback?.Invoke(_miniGameResult);
    }

    public void CancelDrinkMixing()
    {
        Addressables.Release(_miniGame);

        _topBar.SetActive(true);
        _onMiniGameEnd?.Invoke();

        _drinkMixingStarter.RestartDrinkMixing();
    }
}
