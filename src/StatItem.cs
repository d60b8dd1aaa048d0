/*
 * Holds one stat and mirrors its value to the platform. Init starts listening for StatUpdateEvent
 * and wires OnStatChanged to push changes to the platform. It also creates the SteamAchievement,
 * which reads the stored value straight into _valueReached, so loading raises no OnStatChanged.
 * Init must run before any change, since SetStat uses the achievement it creates.
 */
using PixelCrushers;
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObject/AchievementStat/StatItem")]
public class StatItem : ScriptableObject, IEventListener<StatUpdateEvent>
{
    public delegate void StatChanged(int value);
    public StatChanged OnStatChanged;

    [SerializeField]
    private int _valueToReach;
    private int _valueReached = 0;

    private string _id;
    [SerializeField]
    private string _steamId;
    [SerializeField]
    private bool _showProgression = false;
    private PlatformAchievement _achievement;

    public bool IsInitialized = false;

    public int ValueReached
    {
        get{return _valueReached;}
        set
        {
            // Setting the same value again raises no event and sends nothing.
            if(_valueReached != value)
            {
                _valueReached = value;
                OnStatChanged?.Invoke(value);
            }
        }
    }

    public virtual void Init()
    {   
        EventRegister.EventStartListening(this);
        OnStatChanged += SetStat;
     
        _id = _steamId;
        _achievement = new SteamAchievement(_id, out _valueReached);
    }

    /// <summary>
    /// Writes the field directly, so no listener is told and the platform keeps its value.
    /// </summary>
    public void ResetStats()
    {
        _valueReached = 0;
    }

    private void SetStat(int newValue)
    {
        _achievement.SetStat(newValue);
    }

    public virtual void CleanUp()
    {
        EventRegister.EventStopListening(this);
    }

    public void OnEvent(StatUpdateEvent eventType)
    {
        if(_steamId == eventType.Id)
        {
            // Sends the event's value to the platform without changing ValueReached.
            SetStat(eventType.NewValue);
        }
    }
}
