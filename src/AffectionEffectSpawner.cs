/*
 * Plays one of two inspector-assigned UnityEvents each time the affection of a seated customer
 * goes up or down. CustomerBasedEffects reports when a customer is seated or unseated, and this
 * spawner attaches to or detaches from that customer's OnCurrentAffectionChanged at those moments.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.AddressableAssets;

/// <summary>
/// Effect spawner that reacts to <see cref="Customer"/>'s current affection with customers.
/// </summary>
public class AffectionEffectSpawner : MonoBehaviour
{
    /// <summary>
    /// Awake and OnDestroy use this reference with no null check, so it must be assigned in the
    /// inspector.
    /// </summary>
    [SerializeField] private CustomerBasedEffects _customerBasedEffects = null;
    
    [SerializeField] private UnityEvent _onAffectionIncreased = null;
    [SerializeField] private UnityEvent _onAffectionDecreased = null;

    private void Awake()
    {
        _customerBasedEffects.OnCustomerSeated += BindDelegatesForSeatedCustomer;
        _customerBasedEffects.OnCustomerUnseated += UnbindDelegatesFromSeatedCustomer;
    }

    private void OnDestroy()
    {
        _customerBasedEffects.OnCustomerSeated -= BindDelegatesForSeatedCustomer;
        _customerBasedEffects.OnCustomerUnseated -= UnbindDelegatesFromSeatedCustomer;
    }

    private void BindDelegatesForSeatedCustomer(Customer customer)
    {
        customer.OnCurrentAffectionChanged += OnAffectionChanged;
    }

    private void UnbindDelegatesFromSeatedCustomer(Customer customer)
    {
        customer.OnCurrentAffectionChanged -= OnAffectionChanged;
    }

    private void OnAffectionChanged(Customer customer, int newVal, int valueChanged)
    {
        // A drop is reported if either sign says so: newVal below CurrentAffection, or a negative
        // valueChanged. Anything else counts as an increase, including no change at all. For
        // example, newVal 5, CurrentAffection 5 and valueChanged 0 invoke _onAffectionIncreased.
        if (newVal - customer.CurrentAffection < 0 || valueChanged < 0)
        {
            _onAffectionDecreased?.Invoke();
        }
        else
        {
            _onAffectionIncreased?.Invoke();
        }
    }
}
