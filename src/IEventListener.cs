using UnityEngine;

/// <summary>
/// in order to invoke specific events, this interface must be inherited with a specific <typeparamref name="T"/> type <br />
/// this will ensure that the enum for that <c>T</c> type recieves that event and only that event
/// </summary>
public interface IEventListener<T> : IEventListenerBase
{
    /// <summary>
    /// Each implementation gets only events of its own type T.
    /// </summary>
    public void OnEvent(T eventType);
}
