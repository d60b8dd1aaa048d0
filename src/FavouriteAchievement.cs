/*
 * Seeds the achievement counter with the number of saved customers whose favourite drink was
 * found, then lets the base class start listening.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObject/AchievementStat/Achievement/Favourite achievement")]
public class FavouriteAchievement : StatisticsAchievement
{
    protected override void FinishedGettingStatisticTracker()
    {
        ValueReached = _statisticsTracker.TrackedStatistics.SavedCustomersFavouriteDrinkFound.Count;

        base.FinishedGettingStatisticTracker();
    }
}
