/*
 * Counts how many other achievements are unlocked and unlocks once all of them are. After the
 * loader finishes, a coroutine sets the target to the item count minus one, waits for the other
 * items to report IsInitialized, and seeds ValueReached with the current unlocks. It then listens
 * for unlock events and adds one per matching event.
 */
using PixelCrushers;
using Peldedex.Logs;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObject/AchievementStat/Achievement/All achievement")]
public class AllAchievement : AchievementItem, IEventListener<SingleAchievementEvent>
{
    [SerializeField]
    private PixelCrushers.CustomEnum.ESingleAchievement _achievementToListenTo;

    private Coroutine _waitingCoroutine;

    public override void Init()
    {
        base.Init();
        if (HasAchieved)
        {
            IsInitialized = true;
        }
        else
        {
            // Prevents a second waiting coroutine when Init runs again before the first finishes.
            if (_waitingCoroutine == null)
            {
                _waitingCoroutine = CoroutineAssistant.AssistCoroutine(WaitForOtherAchievements());
            }
        }

    }

    public void OnEvent(SingleAchievementEvent eventType)
    {
        if (_achievementToListenTo == eventType.Achievement)
        {
            // Goes through the setter, so reaching the target unlocks this achievement.
            ValueReached++;
        }
    }

    public override void CleanUp()
    {
        base.CleanUp();
        EventRegister.EventStopListening<SingleAchievementEvent>(this);
    }

    private IEnumerator WaitForOtherAchievements()
    {
        yield return AchievementLoader.Instance.InitializationWait;
        // Excludes itself: with 5 loaded items the target is 4.
        _valueToReach = AchievementLoader.Instance.LoadedAchievements.Count - 1;

        int amountUnlocked = 0;
        foreach (AchievementItem achievement in AchievementLoader.Instance.LoadedAchievements)
        {
            if (achievement != this || achievement.HasAchieved)
            {
                yield return new WaitUntil(() => achievement.IsInitialized);
            }
            if (achievement.HasAchieved)
            {
                amountUnlocked++;
            }
        }
        // May unlock right away if all others were already unlocked.
        ValueReached = amountUnlocked;

        // Listening begins only after seeding, so earlier unlocks are not counted twice.
        EventRegister.EventStartListening<SingleAchievementEvent>(this);
        IsInitialized = true;
        _waitingCoroutine = null;
    }
}
