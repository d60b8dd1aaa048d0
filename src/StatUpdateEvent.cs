/// <summary>
/// Struct for updating statistics
/// </summary>
public struct StatUpdateEvent
{
    public string Id;
    public int NewValue;

    private static StatUpdateEvent _statUpdateEvent;
    /// <summary>
    /// One static instance is reused; as a struct it is passed by value, so each trigger hands
    /// listeners a copy.
    /// </summary>
    public static void Trigger(string id, int newValue)
    {
        _statUpdateEvent.Id = id;
        _statUpdateEvent.NewValue = newValue;
        EventManager.TriggerEvent(_statUpdateEvent);
    }
}
