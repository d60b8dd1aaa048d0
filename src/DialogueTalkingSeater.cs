/*
 * Maps talking seats by position and highlights whichever seated customer is currently speaking.
 * Start builds the position lookup and subscribes to conversation state changes. Each new line of
 * dialogue dims every seat and the drink sprite, then brightens the seat whose customer matches
 * the speaker. The public methods forward to a seat through the lookup, so they only work after
 * Start has run and for positions that were mapped.
 */
using System.Collections.Generic;
using DG.Tweening;
using PixelCrushers.CustomEnum;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class DialogueTalkingSeater : MonoBehaviour
{
    [SerializeField]
    private List<DialogueTalkingSeat> _talkingSeats = new();
    private Dictionary<ETalkingSeatPosition, DialogueTalkingSeat> _mappedTalkingSeats = new();

    public Dictionary<ETalkingSeatPosition, DialogueTalkingSeat> MappedTalkingSeats => _mappedTalkingSeats;

    [SerializeField]
    private Color _talkingColor = new(1f, 1f, 1f);
    [SerializeField]
    private Color _notTalkingColor = new(0.5f, 0.5f, 0.5f);
    [SerializeField]
    private SpriteRenderer _drinkVisual = null;

    public Customer LastTalkedCustomer { get; private set; } = null;

    private void Start()
    {
        foreach (DialogueTalkingSeat talkingSeat in _talkingSeats)
        {
            // Dictionary.Add throws if two seats in the list share the same position.
            _mappedTalkingSeats.Add(talkingSeat.TalkingPosistion, talkingSeat);
        }
        
        // Subscribed in Start and removed in OnDestroy, so the static event holds no handler for a
        // destroyed seater.
        ConversationController.OnNewConversationState += GetNewConversationState;
    }

    private void OnDestroy()
    {
        ConversationController.OnNewConversationState -= GetNewConversationState;
    }

    private void GetNewConversationState(ConversationState conversationState)
    {
        // Entries with no dialogue text leave the current highlighting unchanged.
        if (string.IsNullOrEmpty(conversationState.subtitle.dialogueEntry.DialogueText))
            return;

        // Spaces are stripped so a database name such as "A B" can match a customer ID such as
        // "AB".
        string name = conversationState.subtitle.speakerInfo.nameInDatabase.Replace(" ", "");
        
        _drinkVisual.color = _notTalkingColor;
        foreach (DialogueTalkingSeat talkingSeat in _talkingSeats)
        {
            talkingSeat.SetSpriteColor(_notTalkingColor);
            
            if (talkingSeat.LinkedCustomer != null)
            {
                // If no seat matches the speaker, every seat stays dimmed and LastTalkedCustomer
                // keeps its previous value.
                if (name == talkingSeat.LinkedCustomer.CustomerNameID)
                {
                    LastTalkedCustomer = talkingSeat.LinkedCustomer;
                    talkingSeat.SetSpriteColor(_talkingColor);
                    _drinkVisual.color = _talkingColor;
                }
            }
        }
    }

    public void SetSeatExpression(ETalkingSeatPosition talkingPosition, EExpression expression)
    {
        // Indexing throws KeyNotFoundException for an unmapped position; the other seat methods
        // below behave the same way.
        _mappedTalkingSeats[talkingPosition].SetExpression(expression);
    }

    public void SetSeatExpressionFadeIn(ETalkingSeatPosition talkingPosition, EExpression expression)
    {
        _mappedTalkingSeats[talkingPosition].SetExpressionFadeIn(expression);
    }
    
    public void SetSeatExpressionFadeOut(ETalkingSeatPosition talkingPosition, EExpression expression)
    {
        _mappedTalkingSeats[talkingPosition].SetExpressionFadeOut(expression);
    }
    
    public void SetupCustomerOnSeat(ETalkingSeatPosition talkingPosition, Customer customer)
    {
        LastTalkedCustomer = customer;
        _mappedTalkingSeats[talkingPosition].SetupSeat(customer);
    }

    public void SetupStartingSeat(ETalkingSeatPosition talkingPosition)
    {
        _mappedTalkingSeats[talkingPosition].SetupStartingVariables();
    }

    public void CleanUpCustomerOnSeat(ETalkingSeatPosition talkingPosition = ETalkingSeatPosition.MainSeat)
    {
        // This is cleared whichever seat is cleaned, even if the last speaker sits elsewhere.
        LastTalkedCustomer = null;
        _mappedTalkingSeats[talkingPosition].CleanUpSeat();
    }

    /// <summary>
    /// Recolours only the seats; the drink sprite keeps its current colour.
    /// </summary>
    public void SetSeatColour(Color colour)
    {
        foreach (DialogueTalkingSeat talkingSeat in _talkingSeats)
        {
            talkingSeat.SetSpriteColor(colour);
        }
    }
}
