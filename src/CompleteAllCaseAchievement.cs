/*
 * Uses the number of successful cases from the statistics tracker as the achievement's progress
 * value.
 */
using Peldedex.Logs;
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObject/AchievementStat/Achievement/Complete all cases")]
public class CompleteAllCaseAchievement : StatisticsAchievement
{
    protected override void FinishedGettingStatisticTracker()
    {
        // Assigned before the base call, and the setter can trigger an unlock.
        ValueReached = _statisticsTracker.TrackedStatistics.SuccessfulCases.Count;
        base.FinishedGettingStatisticTracker();
    }
}
