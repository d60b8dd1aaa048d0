/*
 * Seeds the achievement counter with the number of saved eavesdrops in the tracker, then lets the
 * base class start listening.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObject/AchievementStat/Achievement/Eavesdrop achievement")]
public class EavesdropAchievement : StatisticsAchievement
{
    protected override void FinishedGettingStatisticTracker()
    {
        ValueReached = _statisticsTracker.TrackedStatistics.SavedEavesdrops.Count;

        base.FinishedGettingStatisticTracker();
    }
}
