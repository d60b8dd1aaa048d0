using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using PixelCrushers.CustomEnum;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Start a conversation with specializations for the behaviour of starting a tween sequence
/// </summary>
public class StartConversationTweenSequence : TransitionSequence
{
    [Header("Seated sprite fade")]
    [SerializeField]
    private float _durationSeatedSpriteFade = 0.5f;

    [SerializeField]
    private float _walkDelay = 1.5f;

    [SerializeField]
    private float _stoolScrapeDelay = 0.75f;
    
    [SerializeField]
    private float _durationBarSeatFadeBlack = 0.5f;

    [SerializeField]
    private float _durationBarSeatFadeColour = 0.5f;

    [Header("Camera center and Sound Triggers")]
    [SerializeField]
    private CameraController _cameraController;

    [SerializeField]
    private AudioClipCollection _walkSfx;

    [SerializeField]
    private AudioClipCollection _stoolScrapeSfx;

    [Header("Seating customer fade")]
    [SerializeField]
    private DialogueTalkingSeater _talkingSeater;

    [SerializeField]
    private CustomerSeater _barSeater;

    [SerializeField]
    private ClueLoader _clueLoader;

    [SerializeField]
    private CustomerLoader _customerLoader;
    
    private bool _shouldOpenDialogue = true;

    /// <summary>
    /// Sequence played for when player clicks to start a conversation.
    /// </summary>
    private Sequence _barSeatSequence;

    private Customer _customer;

    private void OnDestroy()
    {
        ConversationController.OnNewConversationState -= GetNewConversationState;
    }

    /// <summary>
    /// Call this method for when we press the talking button and want
    /// to play the tween sequence first before starting the conversation
    /// </summary>
    public void StartSequence(SpriteRenderer seatedSprite, Customer customer, TweenCallback startConversationCallback)
    {
        // Same re-entry guard as the computer sequence; a second call while playing is ignored
        // entirely, including the conversation start.
        if (_barSeatSequence != null)
        {
            return;
        }

        _barSeatSequence = DOTween.Sequence();

        _barSeatSequence.Pause().OnComplete(ClearBarSeatSequence).OnKill(ClearBarSeatSequence);

        if (seatedSprite != null)
        {
            AppendSpriteFade(_barSeatSequence, seatedSprite, 0.0f, _durationSeatedSpriteFade);
        }

        // Wrapped in a lambda because the customer is only known at call time; the bar seat is
        // emptied after the seated sprite has faded out.
        AppendCallback(_barSeatSequence, () => _barSeater.CustomerLeavesBar(customer));
        
        // Unlike the computer sequence there is no null check here, so the camera controller must
        // be assigned.
        AppendCallback(_barSeatSequence, _cameraController.DisableCameraMove);
        AppendCallback(_barSeatSequence, _cameraController.CenterCameraView);
        AppendCallback(_barSeatSequence, PlayStoolScrapeSfx);
        AppendDelay(_barSeatSequence, _stoolScrapeDelay);
        
        _barSeatSequence.Play();

        StartShortSequence(customer, startConversationCallback);
    }

    /// <summary>
    /// Starts the short version of the tween sequence
    /// </summary>
    /// <param name="startConversationCallback">Start conversation callback here</param>
    /// /// <param name="customer">Target customer for conversation</param>
    public void StartShortSequence(Customer customer, TweenCallback startConversationCallback, bool shouldOpenDialogue = true)
    {
        // OnDestroy removes this subscription too, so destroying the object mid-conversation
        // leaves no dangling handler.
        ConversationController.OnNewConversationState += GetNewConversationState;
        _customer = customer;

        _shouldOpenDialogue = shouldOpenDialogue;

        // Customers are seated on talking seats, with their starting colour and expression, before
        // the conversation callback, so they are present when the first line shows.
        SetCustomerOnTalkingSeat();
        SetStartingVariablesTalkingSeat();

        startConversationCallback.Invoke();
    }

    /// <summary>
    /// Check the current dialogue state here
    /// </summary>
    /// <param name="conversationState">Current conversation state</param>
    private void GetNewConversationState(ConversationState conversationState)
    {
        if (string.IsNullOrEmpty(conversationState.subtitle.dialogueEntry.DialogueText))
        {
            return;
        }

        StartCoroutine(EndOfNewConversationState());
    }

    /// <summary>
    /// End the conversation state
    /// </summary>
    private IEnumerator EndOfNewConversationState()
    {
        // Appends to the base _sequence, not _barSeatSequence; the fade only runs if something
        // else plays that sequence.
        AddTalkingSpriteFadeToColour(new Color(1, 1, 1, 0.0f), _durationBarSeatFadeColour);

        // Unsubscribing waits for the clue loader, so later text entries can keep starting this
        // coroutine until loading finishes.
        yield return new WaitUntil(IsClueLoadFinished);
        
        ConversationController.OnNewConversationState -= GetNewConversationState;
    }

    private void AddTalkingSpriteFadeToColour(Color color, float duration)
    {
        if (!_customer.IsMultiConvo)
        {
            AppendSpriteColourFade(_sequence, _talkingSeater.MappedTalkingSeats[ETalkingSeatPosition.CENTER].SeatSpriteRenderer, color, duration);
            return;
        }

        // The first seat is appended and the rest are joined, so every multi-conversation seat
        // fades at the same time.
        bool hasAppendedOnce = false;
        foreach (KeyValuePair<ETalkingSeatPosition, DictionaryCustomerInt> multiConvoCustomers in _customer.MultiConvoCustomers)
        {
            if (!hasAppendedOnce)
            {
                AppendSpriteColourFade(_sequence, _talkingSeater.MappedTalkingSeats[multiConvoCustomers.Key].SeatSpriteRenderer, color, duration);
                hasAppendedOnce = true;
                continue;
            }

            JoinSpriteColourFade(_sequence, _talkingSeater.MappedTalkingSeats[multiConvoCustomers.Key].SeatSpriteRenderer, color, duration);
        }
    }

    /// <summary>
    /// Play the walking SFX
    /// </summary>
    private void PlayWalkSfx()
    {
        SoundManager.Instance.PlaySoundEffect(_walkSfx.GetRandomizedClipSettings());
    }

    private void PlayStoolScrapeSfx()
    {
        SoundManager.Instance.PlaySoundEffect(_stoolScrapeSfx.GetRandomizedClipSettings());
    }

    private void SetCustomerOnTalkingSeat()
    {
        if (_customer.IsMultiConvo)
        {
            foreach (KeyValuePair<ETalkingSeatPosition, DictionaryCustomerInt> multiConvoCustomers in _customer.MultiConvoCustomers)
            {
                // Each participant is looked up by ID in the customer loader, seated, then removed
                // from the bar, so the ID must be present in that collection.
                _talkingSeater.SetupCustomerOnSeat(multiConvoCustomers.Key, _customerLoader.Customers[multiConvoCustomers.Value.CustomerID]);
                _barSeater.CustomerLeavesBar(_customerLoader.Customers[multiConvoCustomers.Value.CustomerID]);
            }

            return;
        }

        // A single customer always takes the centre seat; that seat must be in MappedTalkingSeats
        // for the fade above.
        _talkingSeater.SetupCustomerOnSeat(ETalkingSeatPosition.CENTER, _customer);
    }

    private void SetStartingVariablesTalkingSeat()
    {
        if (_customer.IsMultiConvo)
        {
            foreach (KeyValuePair<ETalkingSeatPosition, DictionaryCustomerInt> multiConvoCustomers in _customer.MultiConvoCustomers)
            {
                _talkingSeater.SetupStartingSeat(multiConvoCustomers.Key);
            }

            return;
        }

        _talkingSeater.SetupStartingSeat(ETalkingSeatPosition.CENTER);
    }

    private bool IsClueLoadFinished()
    {
        return _clueLoader.IsLoadFinished();
    }

    /// <summary>
    /// Clear out the bar seat sequence variable
    /// </summary>
    private void ClearBarSeatSequence()
    {
        _barSeatSequence = null;
    }
}
