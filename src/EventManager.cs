using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Static class to manage events
/// </summary>
public static class EventManager
{
    //Dictionary, key: event type used as a thing to listen for, value is a list of subscribers that want to listen to that event
    private static Dictionary<Type, List<IEventListenerBase>> _subscribersList =
        new Dictionary<Type, List<IEventListenerBase>>();

    /// <summary>
    /// Trigger an custom event, listeners are looped backwards, so order of other events looped is not affected when
    /// unsubscribing  
    /// </summary>
    /// <param name="newEvent"></param>
    /// <typeparam name="CustomEvent"></typeparam>
    public static void TriggerEvent<CustomEvent>(CustomEvent newEvent) where CustomEvent : struct
    {
        //check if the event type has any subscribers
        if(!_subscribersList.TryGetValue(typeof(CustomEvent), out List<IEventListenerBase> subscribersList))
        {
            // When no listener is registered for this type, the trigger does nothing.
            return;
        }
        
        //loop backwards
        for (int i = subscribersList.Count - 1; i >= 0; --i)
        {
            (subscribersList[i] as IEventListener<CustomEvent>).OnEvent(newEvent);
        }
    }
    
    /// <summary>
    /// Check if subscribtion has already been added, not sure if needed but we're being safe
    /// </summary>
    /// <param name="type">Type of the event that is being listened to</param>
    /// <param name="receiver">The subscriber himself </param>
    /// <returns></returns>
    private static bool SubscriptionExists(Type type, IEventListenerBase receiver)
    {
        bool exists = false;

        //Double check if there is a list with a particular key
        if (!_subscribersList.TryGetValue(type, out var receivers))
        {
            return exists;
        }
        
        //check if the value is filled with a list that contains the particular event-listener
        for (int i = receivers.Count - 1; i >= 0; --i)
        {
            // Compares references, so only the same listener object counts as a match.
            if (receivers[i] != receiver)
            {
                continue;
            }
            
            exists = true;
            break;
        }

        return exists;
    }

    /// <summary>
    ///  add a subscription to the dictionary
    /// </summary>
    /// <param name="listener"></param>
    /// <typeparam name="CustomEvent"></typeparam>
    public static void AddListener<CustomEvent>(IEventListener<CustomEvent> listener) where CustomEvent : struct
    {
        //get CustomEvent's type
        Type eventType = typeof(CustomEvent);
        
        //if there is currently no key like we're looking for, add one to the dictionary
        if (!_subscribersList.ContainsKey(eventType))
        {
            // The list for a type is created lazily, on the first listener.
            _subscribersList[eventType] = new List<IEventListenerBase>();
        }
        
        //check if subscription doesn't exist
        if (!SubscriptionExists(eventType, listener))
        {
            // Duplicate adds are ignored, so a listener receives each event only once.
            _subscribersList[eventType].Add(listener);
        }
    }

    /// <summary>
    /// Remove subscriber
    /// </summary>
    /// <param name="listener">remove the given event-listener</param>
    public static void RemoveListener<CustomEvent>(IEventListener<CustomEvent> listener) where CustomEvent : struct
    {
        //get CustomEvent's type
        Type eventType = typeof(CustomEvent);
        
        //if there is currently no key like we're looking for
        if (!_subscribersList.ContainsKey(eventType))
        {
            return;
        }
        
        var subscriberList = _subscribersList[eventType];
        
        //loop backwards through the list
        for (int i = subscriberList.Count - 1; i >=0; --i)
        {
            //skip until the listener is found
            if (subscriberList[i] != listener)
            {
                continue;
            }
            
            //remove
            subscriberList.Remove(subscriberList[i]);
            //if empty list, remove from dictionary too
            if (subscriberList.Count == 0)
            {
                // Drops the empty key; the next AddListener for this type creates a new list.
                _subscribersList.Remove(eventType);
            }
            // Adding never creates duplicates, so stopping after the first match removes the only
            // entry.
            return;
        }
    }
}
