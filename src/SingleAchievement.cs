/*
 * Counts occurrences of one configured SingleAchievementEvent type toward the achievement. Init
 * marks the item initialized at once and listens only if the achievement is not yet reached, while
 * CleanUp always stops listening.
 */
using PixelCrushers;
using PixelCrushers.CustomEnum;
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObject/AchievementStat/Achievement/Single achievement")]
public class SingleAchievement : AchievementItem, IEventListener<SingleAchievementEvent>
{
    [SerializeField]
    private ESingleAchievement _achievementToListenTo;

    public override void Init()
    {
        base.Init();

        IsInitialized = true;

        if(HasAchieved)
            return;

        EventRegister.EventStartListening(this);
    }

    public void OnEvent(SingleAchievementEvent eventType)
    {
        if(_achievementToListenTo == eventType.Achievement)
        {
            ValueReached++;
        }
    }

    public override void CleanUp()
    {
        base.CleanUp();

        EventRegister.EventStopListening(this);
    }
}
