/// <summary>
/// Non-generic base of IEventListener&lt;T&gt;, so EventManager can keep listeners of every event
/// type in one list and cast each back to IEventListener&lt;T&gt; when it triggers.
/// </summary>
public interface IEventListenerBase
{
}
