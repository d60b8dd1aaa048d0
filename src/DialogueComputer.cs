/*
 * Makes a computer object interactable once the calendar reports that a computer day has passed.
 * At that point it hides its covers, loads its customer asset through Addressables and asks
 * DialogueLoader for that customer's dialogue database and localization prefab. Interacting locks
 * the selector and waits until all three assets are present. It then plays the start tween
 * sequence and starts the dialogue through DialogueStarter. When the conversation ends, it cleans
 * up the active customer. Unless all conversations were being stopped, it also autosaves and plays
 * the end sequence.
 */
using DG.Tweening;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using System.Collections;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Events;

[RequireComponent(typeof(GameObjectSelectable), typeof(SwapMaterialOnSelected))]
public class DialogueComputer : MonoBehaviour
{
    [SerializeField]
    private DialogueStarter _dialogueStarter;
    [SerializeField]
    private DialogueLoader _dialogueLoader;

    [SerializeField]
    private StartComputerConversationTweenSequence _startComputerConversationSequence;
    [SerializeField]
    private EndComputerConversationTweenSequence _endComputerConversationSequence;

    [SerializeField]
    private GameObject _computerCloth;
    [SerializeField]
    private GameObject _computerReflectionCloth;

    [SerializeField]
    private GameObjectSelector _gameobjectSelector;
    [SerializeField]
    private ParallaxLayer _layer;

    [SerializeField]
    private AssetReferenceT<Customer> _customerRef;

    private Customer _customer;
    private DialogueDatabase _dialogueDatabase;
    private GameObject _localizationObject;
    private GameObjectSelectable _gameObjectSelectable;
    private SwapMaterialOnSelected _swapMaterialOnSelected;
    private bool _shouldAutoSave = true;

    public AssetReferenceT<Customer> CustomerRef { get => _customerRef; }

    private void Awake()
    {
        _gameObjectSelectable = GetComponent<GameObjectSelectable>();

        _swapMaterialOnSelected = GetComponent<SwapMaterialOnSelected>();
        _swapMaterialOnSelected.LinkEvents(null, _gameObjectSelectable);

        AllCalendarData.OnComputerDayPassed += UnlockComputer;
    }

    private void Start()
    {
        // A conversation cut short by stopping all conversations clears _shouldAutoSave, so its
        // end skips the autosave and end sequence.
        DialogueManager.instance.stoppingAllConversations += ShouldNotAutosave;
    }

    private void OnDestroy()
    {
        // Removes the interact listener that UnlockComputer adds.
        _gameObjectSelectable.OnInteract.RemoveListener(StartingConversation);

        // The manager is checked because it may already be gone when this object is destroyed.
        if (DialogueManager.Instance != null)
        {
            DialogueManager.Instance.conversationEnded -= EndConversation;
            DialogueManager.instance.stoppingAllConversations -= ShouldNotAutosave;
        }

        AllCalendarData.OnComputerDayPassed -= UnlockComputer;
        // Detached here as well, because OnComputerDatabaseLoaded only unsubscribes itself once
        // this computer's customer has arrived.
        _dialogueLoader.OnDatabasesLoaded -= OnComputerDatabaseLoaded;

        if (_customer != null)
        {
            // Releases the customer asset loaded in LoadNeededAssets.
            Addressables.Release(_customer);
        }
    }

    private void UnlockComputer()
    {
        // Removing before adding keeps repeated unlocks from registering StartingConversation more
        // than once.
        _gameObjectSelectable.OnInteract.RemoveListener(StartingConversation);
        _gameObjectSelectable.OnInteract.AddListener(StartingConversation);
        _gameObjectSelectable.Occupy(true);

        if (_computerCloth != null)
        {
            _computerCloth.SetActive(false);
        }
        if (_computerReflectionCloth != null)
        {
            _computerReflectionCloth.SetActive(false);
        }

        StartCoroutine(LoadNeededAssets());
    }

    private IEnumerator LoadNeededAssets()
    {
        // A customer that is already loaded means the assets were requested before, so a later
        // unlock does not reload or resubscribe.
        if (_customer != null)
        {
            yield break;
        }

        // Load needed assets.
        AsyncOperationHandle<Customer> newCustomerHandle = Addressables.LoadAssetAsync<Customer>(_customerRef.RuntimeKey);
        yield return newCustomerHandle;
        _customer = newCustomerHandle.Result;

        // Subscribes before the request so the completion event for this customer is not missed.
        _dialogueLoader.OnDatabasesLoaded += OnComputerDatabaseLoaded;
        _dialogueLoader.LoadCustomerDatabases(_customer);
    }

    private void OnComputerDatabaseLoaded(Customer customer, DialogueDatabase dialogueDatabase, GameObject localizationObject)
    {
        // The loader raises this event for every customer it loads, so loads for other customers
        // are ignored.
        if (customer != _customer)
        {
            return;
        }

        _dialogueLoader.OnDatabasesLoaded -= OnComputerDatabaseLoaded;

        _dialogueDatabase = dialogueDatabase;
        _localizationObject = localizationObject;
    }

    public void StartingConversation()
    {
        _gameobjectSelector.Lock(true);
        StartCoroutine(DelayedStartConversation());
    }

    private IEnumerator DelayedStartConversation()
    {
        // An interaction made before loading finishes simply waits, and the conversation starts as
        // soon as customer, database and localization are all set.
        yield return new WaitUntil(() => _customer != null && _dialogueDatabase != null && _localizationObject != null);

        StartConversation();
    }

    private void StartConversation()
    {
        // Subscribed only while this computer's conversation runs and removed in EndConversation,
        // so other conversations ending do not trigger this cleanup.
        DialogueManager.instance.conversationEnded += EndConversation;

        _customer.CanBeSpokenTo = false;

        // The dialogue starts only from the completion callback of the start tween sequence.
        _startComputerConversationSequence.StartSequence(() => StartDialogue());
    }

    private void StartDialogue()
    {
        // Reset at each start so a stop-all from an earlier conversation does not suppress this
        // autosave.
        _shouldAutoSave = true;
        _dialogueStarter.StartDialogue(_customer, _dialogueDatabase, _localizationObject, false);
    }

    private void EndConversation(Transform t)
    {
        _dialogueStarter.CleanUpActiveCustomer();

        DialogueManager.instance.conversationEnded -= EndConversation;

        // After ShouldNotAutosave has run, only the active customer is cleaned up, with no
        // autosave, conversation cleanup or end sequence.
        if (_shouldAutoSave)
        {
            CustomSaveSystem.AutoSave();
            _dialogueStarter.CleanupAfterConversation();
            _endComputerConversationSequence.StartSequence();
        }
    }

    private void ShouldNotAutosave()
    {
        _shouldAutoSave = false;
    }
}
