using PixelCrushers.CustomEnum;

/// <summary>
/// Struct for sending the single achievement id
/// </summary>
public struct SingleAchievementEvent
{
    public ESingleAchievement Achievement;


    /// <summary>
    /// One static instance is reused on every Trigger and passed by value.
    /// </summary>
    private static SingleAchievementEvent _singleAchievementEvent;

    public static void Trigger(ESingleAchievement achievement)
    {
        _singleAchievementEvent.Achievement = achievement;
        EventManager.TriggerEvent(_singleAchievementEvent);
    }
}
