/*
 * Places customers into seats as the calendar loads them into the bar, clears them when they
 * leave, and raises seated and left events that other components listen to. A customer's
 * CurrentSeat enum value doubles as the index into the seat list, and DefaultSeat means the
 * customer has no seat. A running count of seated customers drives layered ambience. A base bar
 * loop starts on the first arrival, and an activity loop is cross-faded through high, medium and
 * low levels, or silenced, as the count crosses thresholds. Event conversations also remove the
 * speaking customer from their seat.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using Peldedex.Logs;
using UnityEngine;

public class CustomerSeater : MonoBehaviour
{
    /// <summary>
    /// Handlers receive the customer and the seat from the list that matches the customer's
    /// CurrentSeat.
    /// </summary>
    public delegate void CustomerSeatedEvent(Customer customer, Seat seat);
    public CustomerSeatedEvent OnCustomerSeated;
    public CustomerSeatedEvent OnCustomerLeft;

    [SerializeField] private List<Seat> _customerSeats = new List<Seat>();

    [SerializeField] private DialogueStarter _dialogueStarter;
    [SerializeField] private CalendarManager _calendarManager;
    [SerializeField] private ActiveCustomerSaver _activeCustomerSaver;
    
    [SerializeField] private AudioClipCollection _barAmbience;
    
    [SerializeField] private AudioClipCollection _highActivityBarAmbience;
    [SerializeField] private AudioClipCollection _mediumActivityBarAmbience;
    [SerializeField] private AudioClipCollection _lowActivityBarAmbience;
    
    /// <summary>
    /// Seated-count thresholds for the activity levels; the checks in UpdateActivity expect high to
    /// be above medium and medium above low.
    /// </summary>
    [SerializeField] private int _amountHighActivity = 5;
    [SerializeField] private int _amountMediumActivity = 3;
    [SerializeField] private int _amountLowActivity = 1;
    [SerializeField] private float _activityFadeDuration = 2f;

    /// <summary>
    /// Changed only by customers entering and leaving the bar, not by reseating or
    /// RemoveAllCustomers.
    /// </summary>
    private int _seatedCustomers = 0;
    
    private AudioSource _ambienceSource;
    private AudioSource _barActivitySource;
    private Coroutine _fadeRoutine;
    
    public List<Seat> CustomerSeats => _customerSeats;

    private void Start()
    {
        // Clears any link left on the seats so none starts occupied before calendar events arrive.
        foreach (Seat seat in _customerSeats)
        {
            seat.UnlinkCustomer();
        }
        
        DialogueStarter.OnConversationStarted += ConversationStarted;
        _calendarManager.OnBarCustomerLoaded += CustomerEnteredBar;
    }
    
    private void OnDestroy()
    {
        DialogueStarter.OnConversationStarted -= ConversationStarted;
        _calendarManager.OnBarCustomerLoaded -= CustomerEnteredBar;
        
        // Both ambience sources are handed back to the SoundManager; the three activity
        // collections share one source, so each collection that has settings is cleaned up against
        // it.
        if (_barAmbience.CurrentSettings != null) SoundManager.Instance.CleanUpAudioSource(_ambienceSource, _barAmbience.CurrentSettings);
        if (_highActivityBarAmbience.CurrentSettings != null) SoundManager.Instance.CleanUpAudioSource(_barActivitySource, _highActivityBarAmbience.CurrentSettings);
        if (_mediumActivityBarAmbience.CurrentSettings != null) SoundManager.Instance.CleanUpAudioSource(_barActivitySource, _mediumActivityBarAmbience.CurrentSettings);
        if (_lowActivityBarAmbience.CurrentSettings != null) SoundManager.Instance.CleanUpAudioSource(_barActivitySource, _lowActivityBarAmbience.CurrentSettings);
    }

    private void CustomerEnteredBar(Customer customer)
    {
        // The customer currently in dialogue and customers without a seat are not seated and do
        // not raise the activity count.
        if (_dialogueStarter.CurrentCustomer != customer && customer.CurrentSeat != ESeat.DefaultSeat)
        {
            SeatCustomer(customer);
            
            UpdateActivity(1);
        }

        // The base ambience starts once, on the first customer loaded, whether or not that
        // customer was seated.
        if (_ambienceSource == null)
        {
            SoundManager.Instance.PlaySoundEffect(_barAmbience.GetRandomizedClipSettings(), out _ambienceSource);
        }
    }

    public void CustomerLeavesBar(Customer customer)
    {
        if (customer.CurrentSeat == ESeat.DefaultSeat) return;
        
        // The seat list is indexed by the enum value, so its order must match the ESeat values.
        _customerSeats[(int)customer.CurrentSeat].UnlinkCustomer();
        OnCustomerLeft?.Invoke(customer, _customerSeats[(int)customer.CurrentSeat]);
        
        UpdateActivity(-1);
    }

    /// <summary>
    /// Only a threshold crossing starts a fade. With thresholds 1, 3 and 5, going from 4 to 5 fades
    /// to high, 5 to 4 fades to medium, 3 to 2 fades to low and 1 to 0 fades to silence. Going from
    /// 1 to 2 matches no branch and keeps the current loop.
    /// </summary>
    private void UpdateActivity(int changeInCustomers)
    {
        int previousCustomers = _seatedCustomers;
        
        _seatedCustomers += changeInCustomers;

        if (_seatedCustomers >= _amountHighActivity && previousCustomers < _amountHighActivity)
        {
            StartFade(_highActivityBarAmbience);
        }
        else if (_seatedCustomers >= _amountMediumActivity && (previousCustomers < _amountMediumActivity || previousCustomers >= _amountHighActivity))
        {
            StartFade(_mediumActivityBarAmbience);
        }
        else if (_seatedCustomers >= _amountLowActivity && (previousCustomers < _amountLowActivity || previousCustomers >= _amountMediumActivity))
        {
            StartFade(_lowActivityBarAmbience);
        }
        else if (_seatedCustomers < _amountLowActivity && previousCustomers >= _amountLowActivity)
        {
            StartFade(null);
        }
    }

    private void StartFade(AudioClipCollection newAmbience)
    {
        // Stopping the running fade cuts its wait short, so only the latest requested level is
        // faded in.
        if (_fadeRoutine != null) StopCoroutine(_fadeRoutine);
        _fadeRoutine = StartCoroutine(FadeTo(newAmbience));
    }

    private IEnumerator FadeTo(AudioClipCollection newAmbience)
    {
        // The old activity loop is faded to zero, then disabled and forgotten before the new one
        // starts, so the two loops never overlap.
        if (_barActivitySource != null)
        {
            DOTween.To(() => _barActivitySource.volume, (volume) => _barActivitySource.volume = volume, 0, _activityFadeDuration);
            yield return new WaitForSeconds(_activityFadeDuration);
            
            _barActivitySource.enabled = false;
            _barActivitySource = null;
        }

        if (newAmbience != null)
        {
            // The new loop starts silent and rises to the volume picked by its randomized settings
            // over the same duration.
            SoundManager.Instance.PlaySoundEffect(newAmbience.GetRandomizedClipSettings(), out _barActivitySource);
            float newVolume = newAmbience.CurrentSettings.RandomVolume;
            _barActivitySource.volume = 0;
            DOTween.To(() => _barActivitySource.volume, (volume) => _barActivitySource.volume = volume, newVolume, _activityFadeDuration);
        }
    }

    /// <summary>
    /// Re-links a customer to their seat without touching the activity count or the ambience.
    /// </summary>
    public void CustomerReseat(Customer customer)
    {
        if (customer.CurrentSeat == ESeat.DefaultSeat) return;
        SeatCustomer(customer);
    }

    private void SeatCustomer(Customer customer)
    {
        Seat seat = _customerSeats[(int)customer.CurrentSeat];
        
        // The seat is interactable only when the customer can be spoken to.
        seat.SetInteractable(customer.CanBeSpokenTo);
        seat.LinkCustomer(customer.CustomerID, customer);
        OnCustomerSeated?.Invoke(customer, seat);
    }

    public bool IsCustomerSeated(Customer customer)
    {
        if (customer.CurrentSeat == ESeat.DefaultSeat) return false;
        return _customerSeats[(int)customer.CurrentSeat].IsCustomerSeated(customer);
    }
    
    /// <summary>
    /// Checks every seat, for callers that only have an ID.
    /// </summary>
    public bool IsCustomerSeated(int customerID)
    {
        foreach (Seat seat in _customerSeats)
        {
            if (seat.IsCustomerSeated(customerID)) return true;
        }
        return false;
    }

    private void ConversationStarted(Customer customer, Conversation conversation, bool fromDrinkMixing)
    {
        // The customer vacates the seat only when the conversation belongs to the active customer
        // saved as an event.
        if (_activeCustomerSaver.CurrentActiveCustomerData.CustomerID == customer.CustomerID && _activeCustomerSaver.CurrentActiveCustomerData.IsEvent)
        {
            CustomerLeavesBar(customer);
        }
    }

    /// <summary>
    /// Unlinks every seat without raising OnCustomerLeft or changing the activity count.
    /// </summary>
    public void RemoveAllCustomers()
    {
        foreach (Seat seat in _customerSeats)
        {
            seat.UnlinkCustomer();
        }
    }
}
