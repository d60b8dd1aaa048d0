/*
 * Ends a bar conversation with one tween sequence built from a customer. The sequence may play a
 * stool scrape, then waits, raises OnClearDrinkEndConversation, fades the talking seat sprites to
 * black and then to transparent, and finally runs the caller's callback. The customer is stored in
 * _customer because both fade helpers read from it whether one seat or several must fade.
 */
using System.Collections.Generic;
using DG.Tweening;
using PixelCrushers.CustomEnum;
using UnityEngine;

public class EndConversationTweenSequence : TransitionSequence
{
    [SerializeField]
    private float _stoolScrapeDelay = 0.75f;
    [SerializeField]
    private float _durationBarSeatFadeOut = 0.5f;
    [SerializeField]
    private float _durationBarSeatFadeBlack = 0.5f;

    [Header("Stool scrape")]
    [SerializeField]
    private AudioClipCollection _stoolScrapeSfx;

    [Header("Center Seat customer fade")]
    [SerializeField]
    private DialogueTalkingSeater _talkingSeater;

    private Customer _customer;

    public event ClearDrinkEndConversationEvent OnClearDrinkEndConversation;
    public delegate void ClearDrinkEndConversationEvent();

    public void StartSequence(Customer customer, TweenCallback endConversationCallback)
    {
        // If the parameterless StartSequence refuses, the customer is not stored and nothing is
        // queued.
        if (!StartSequence())
        {
            return;
        }

        _customer = customer;

        // Eavesdrop conversations get no scrape sound, but the delay after it is still added.
        if (!customer.IsEavesConvo)
        {
            AppendCallback(_sequence, PlayStoolScrapeSfx);
        }

        AppendDelay(_sequence, _stoolScrapeDelay);
        AppendCallback(_sequence, ThrowClearDrinkEvent);
        // The colour fade and the alpha fade are separate steps. The sprites first darken over
        // _durationBarSeatFadeBlack and only then vanish over _durationBarSeatFadeOut, which is
        // 0.5 s plus 0.5 s with the defaults.
        AddTalkingSpriteFadeToColour(Color.black, _durationBarSeatFadeBlack);
        AddTalkingSpriteFade(0f, _durationBarSeatFadeOut);
        AppendCallback(_sequence, endConversationCallback);

        _sequence.Play();
    }

    private void PlayStoolScrapeSfx()
    {
        SoundManager.Instance.PlaySoundEffect(_stoolScrapeSfx.GetRandomizedClipSettings());
    }

    private void AddTalkingSpriteFadeToColour(Color color, float duration)
    {
        // A single conversation always fades the FIRST seat.
        if (!_customer.IsMultiConvo)
        {
            AppendSpriteColourFade(_sequence, _talkingSeater.MappedTalkingSeats[ETalkingSeatPosition.FIRST].SeatSpriteRenderer, color, duration);
            return;
        }

        bool isFirst = false;

        // The first pair is appended and each later one joined to it, so all seats fade together
        // as one step. With three customers that is one Append and two Joins, lasting duration
        // once. An empty dictionary adds no step.
        foreach (KeyValuePair<ETalkingSeatPosition, DictionaryCustomerInt> customerSeatPair in _customer.MultiConvoCustomers)
        {
            if (!isFirst)
            {
                AppendSpriteColourFade(_sequence, _talkingSeater.MappedTalkingSeats[customerSeatPair.Key].SeatSpriteRenderer, color, duration);
                isFirst = true;
                continue;
            }

            JoinSpriteColourFade(_sequence, _talkingSeater.MappedTalkingSeats[customerSeatPair.Key].SeatSpriteRenderer, color, duration);
        }
    }

    /// <summary>
    /// Uses the same append-then-join pattern as AddTalkingSpriteFadeToColour, but fades the seat
    /// sprites' alpha to the given value.
    /// </summary>
    private void AddTalkingSpriteFade(float alpha, float duration)
    {
        if (!_customer.IsMultiConvo)
        {
            AppendSpriteFade(_sequence, _talkingSeater.MappedTalkingSeats[ETalkingSeatPosition.FIRST].SeatSpriteRenderer, alpha, duration);
            return;
        }

        bool isFirst = false;

        foreach (KeyValuePair<ETalkingSeatPosition, DictionaryCustomerInt> customerSeatPair in _customer.MultiConvoCustomers)
        {
            if (!isFirst)
            {
                AppendSpriteFade(_sequence, _talkingSeater.MappedTalkingSeats[customerSeatPair.Key].SeatSpriteRenderer, alpha, duration);
                isFirst = true;
                continue;
            }

            JoinSpriteFade(_sequence, _talkingSeater.MappedTalkingSeats[customerSeatPair.Key].SeatSpriteRenderer, alpha, duration);
        }
    }

    private void ThrowClearDrinkEvent()
    {
        OnClearDrinkEndConversation?.Invoke();
    }
}
