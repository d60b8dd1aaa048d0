using UnityEngine;

/// <summary>
/// Script that extension methods that are used by components that are willing to listen to specific events
/// </summary>
public static class EventRegister
{
    /// <summary>
    /// An extension method, so a listener can call this.EventStartListening&lt;T&gt;() on itself.
    /// </summary>
    public static void EventStartListening<EventType>(this IEventListener<EventType> caller) where EventType : struct
    {
        EventManager.AddListener<EventType>(caller);
    }

    public static void EventStopListening<EventType>(this IEventListener<EventType> caller) where EventType : struct
    {
        EventManager.RemoveListener<EventType>(caller);
    }
}
