/*
 * A seat that shows a customer's seating sprite and, when pressed, runs an eavesdrop on the
 * customer seats linked to it. Linking a customer disables those linked seats. Pressing plays an
 * optional start tween toward the camera position for this seat's parallax layer before the base
 * press behaviour runs, then follows conversation states to tint whichever linked customer is
 * speaking. When the conversation ends, the linked seats are re-enabled and untinted, and an end
 * tween runs that unlinks this seat's customer.
 */
using System.Collections.Generic;
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class EavesdropSeat : Seat
{
    [SerializeField] private List<CustomerSeat> _linkedSeats = new List<CustomerSeat>();

    [SerializeField] private StartEavesdropTweenSequence _startEavesdropSequence;
    [SerializeField] private EndEavesdropTweenSequence _endEavesdropSequence;
    
    [SerializeField] private Color _talkingColor = new Color(1f, 1f, 1f);
    /// <summary>
    /// Tint for linked seats whose customer is not the current speaker; half brightness by default.
    /// </summary>
    [SerializeField] private Color _notTalkingColor = new Color(1f / 2f, 1f / 2f, 1f / 2f);
    
    [SerializeField] private ParallaxLayer _layer;
    [SerializeField] private StatisticsTracker _statisticsTracker;

    [SerializeField] private float _yOffset;
    
    private SpriteRenderer _spriteRenderer;

    public bool IsTalking { get; private set; }
    public Customer LastTalkedCustomer { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        
        _spriteRenderer = GetComponent<SpriteRenderer>();
    }
    
    protected override void Start()
    {
        base.Start();
        EnableLinkedSeat(true);
    }

    /// <summary>
    /// Removes the conversation handlers in case the object is destroyed while an eavesdrop is in
    /// progress.
    /// </summary>
    private void OnDestroy()
    {
        DialogueStarter.OnConversationEnded -= OnConversationEnded;
        ConversationController.OnNewConversationState -= GetNewConversationState;
    }

    protected override void PressedCustomer()
    {
        // Presses are ignored while customer events are playing or while the seat is not
        // interactable.
        if (_customerEventStarter.PlayingEvents) return;
        if (!_gameObjectSelectable.IsInteractable) return;
        
        IsTalking = true;
        // Until the first subtitle arrives, the first linked seat with a customer counts as the
        // one being talked to.
        SetTalkedCustomerToFirstFound();
        
        if (_startEavesdropSequence)
        {
            // Handlers are added only on this path, and OnConversationEnded removes them again.
            DialogueStarter.OnConversationEnded += OnConversationEnded;
            ConversationController.OnNewConversationState += GetNewConversationState;
            
            Vector2 point = Vector2.zero;
            point.x = Parallax.GetCameraXPositionForLayerOffset(_layer, transform.position);
            
            point.y = _yOffset;

            // base.PressedCustomer is passed as the completion callback, so the base press runs
            // after the start sequence rather than immediately.
            _startEavesdropSequence.StartSequence(point, base.PressedCustomer);
            _statisticsTracker.AddEavesdropToSaved(_customerID);
        }
        else
        {
            base.PressedCustomer();
        }
    }

    public override void LinkCustomer(int customerID, Customer customer)
    {
        // Customers who cannot be spoken to are never linked here, so the sprite stays as it was
        // and the linked seats stay enabled.
        if (!customer.CanBeSpokenTo) return;
        
        base.LinkCustomer(customerID, customer);
        
        _spriteRenderer.sprite = customer.CurrentSeatingSprite;
        _spriteRenderer.color = Color.white;
        
        EnableLinkedSeat(false);
    }

    public override void UnlinkCustomer()
    {
        base.UnlinkCustomer();
        _spriteRenderer.sprite = null;
    }

    private void EnableLinkedSeat(bool enable)
    {
        foreach (CustomerSeat linkedSeat in _linkedSeats)
        {
            linkedSeat.EnableSeat(enable);
        }
    }

    private void OnConversationEnded(Customer customer, Conversation conversation, bool fromDrinkMixing)
    {
        IsTalking = false;
        LastTalkedCustomer = null;
        
        DialogueStarter.OnConversationEnded -= OnConversationEnded;
        ConversationController.OnNewConversationState -= GetNewConversationState;

        EnableLinkedSeat(true);
        
        foreach (CustomerSeat seat in _linkedSeats)
        {
            seat.SetSpriteColor(_talkingColor);
        }
        
        // The end sequence is handed UnlinkCustomer, so the seat clears itself when the sequence
        // finishes.
        _endEavesdropSequence.StartSequence(_customer, UnlinkCustomer);
    }
    
    private void GetNewConversationState(ConversationState conversationState)
    {
        // Spaces are stripped from the speaker's database name so it can be compared with
        // CustomerNameID.
        string nameId = conversationState.subtitle.speakerInfo.nameInDatabase.Replace(" ", "");

        foreach (CustomerSeat seat in _linkedSeats)
        {
            // Every linked seat is dimmed first, and only the one whose customer matches the
            // speaker is brightened again.
            seat.SetSpriteColor(_notTalkingColor);
            if (seat.LinkedCustomer != null && nameId == seat.LinkedCustomer.CustomerNameID)
            {
                LastTalkedCustomer = seat.LinkedCustomer;
                seat.SetSpriteColor(_talkingColor);
            }
        }
    }

    private void SetTalkedCustomerToFirstFound()
    {
        foreach (CustomerSeat seat in _linkedSeats)
        {
            if (seat.LinkedCustomer != null)
            {
                LastTalkedCustomer = seat.LinkedCustomer;
                return;
            }
        }
    }
}
