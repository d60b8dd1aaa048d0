/*
 * Forwards affection changes of whichever customer is in a conversation as plain (customer ID,
 * difference) events. DialogueStarter's start and end events attach and detach this object from
 * that customer's OnCurrentAffectionChanged, so only customers in a conversation report. The
 * valueChanged argument is ignored.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class ActiveCustomerEvents : MonoBehaviour
{
    public delegate void OnValueChangedForCustomerEvent(int customerId, int value);

    public OnValueChangedForCustomerEvent OnAffectionChangedForCustomer = null;

    private void Awake()
    {
        DialogueStarter.OnConversationStarted += BindEventsForCustomer;
        DialogueStarter.OnConversationEnded += UnbindEventsForCustomer;
    }

    private void OnDestroy()
    {
        DialogueStarter.OnConversationStarted -= BindEventsForCustomer;
        DialogueStarter.OnConversationEnded -= UnbindEventsForCustomer;
    }

    private void BindEventsForCustomer(Customer customer, Conversation _, bool __)
    {
        customer.OnCurrentAffectionChanged += ThrowAffectionEvent;
    }

    private void UnbindEventsForCustomer(Customer customer, Conversation _, bool __)
    {
        customer.OnCurrentAffectionChanged -= ThrowAffectionEvent;
    }

    private void ThrowAffectionEvent(Customer customer, int newVal, int valueChanged)
    {
        // The difference is newVal minus the customer's CurrentAffection as read when the event is
        // raised. For example, newVal 7 and CurrentAffection 5 give +2.
        int valueDifference = newVal - customer.CurrentAffection;

        OnAffectionChangedForCustomer?.Invoke(customer.CustomerID, valueDifference);
    }
}
