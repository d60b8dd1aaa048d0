/*
 * Seeds the achievement counter with the number of entries in the tracker's total cocktail counts,
 * then lets the base class start listening.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObject/AchievementStat/Achievement/Drink achievement")]
public class DrinkAchievement : StatisticsAchievement
{
    protected override void FinishedGettingStatisticTracker()
    {
        ValueReached = _statisticsTracker.TrackedStatistics.CocktailCountsTotal.Count;

        base.FinishedGettingStatisticTracker();
    }
}
