/*
 * Copies the total number of clues found from the statistics tracker into the achievement's
 * progress.
 */
using Peldedex.Logs;
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObject/AchievementStat/Achievement/Clue achievement")]
public class ClueAchievement : StatisticsAchievement
{
    protected override void FinishedGettingStatisticTracker()
    {
        // Assigned before the base call, and the setter can trigger an unlock.
        ValueReached = _statisticsTracker.TrackedStatistics.CluesFoundTotal;
        base.FinishedGettingStatisticTracker();
    }
}
