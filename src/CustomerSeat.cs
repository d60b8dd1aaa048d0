/*
 * Seat that draws the linked customer's seating sprite and starts a conversation when pressed. A
 * press is ignored while customer events play or while the seat is not interactable. If a start
 * sequence is assigned, the base press logic goes to that sequence as its callback, and otherwise
 * it runs at once.
 */
using DG.Tweening;
using Peldedex.MonoBehaviourExtensions;
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class CustomerSeat : Seat
{
    [SerializeField] private StartConversationTweenSequence _startConversationSequence;

    private SpriteRenderer _spriteRenderer;
    protected override void Awake()
    {
        base.Awake();
        // RequireComponent makes sure a SpriteRenderer exists on this object to fetch.
        _spriteRenderer = this.GetComponentIfNull(_spriteRenderer);
    }

    protected override void PressedCustomer()
    {
        if (_customerEventStarter.PlayingEvents)
            return;

        if (!_gameObjectSelectable.IsInteractable)
            return;

        if (_startConversationSequence)
        {
            // Gets the renderer, the customer and base.PressedCustomer, which it is left to
            // invoke.
            _startConversationSequence.StartSequence(_spriteRenderer, _customer, base.PressedCustomer);
        }
        else
            base.PressedCustomer();
    }

    public override void LinkCustomer(int customerID, Customer customer)
    {
        base.LinkCustomer(customerID, customer);
        
        _spriteRenderer.sprite = customer.CurrentSeatingSprite;
        // Linking resets the colour to white, which removes any tint set by SetSpriteColor.
        _spriteRenderer.color = Color.white;
    }

    public override void UnlinkCustomer()
    {
        base.UnlinkCustomer();
        
        // Only the sprite is cleared; the colour stays as it was until the next link.
        _spriteRenderer.sprite = null;
    }

    public void SetSpriteColor(Color color)
    {
        _spriteRenderer.color = color;
    }
}
