/*
 * Tracks a single-achievement counter that needs the scene's StatisticsTracker. Unless the
 * achievement is already reached, Init starts one waiting coroutine through CoroutineAssistant.
 * The coroutine waits for a Dialogue, Home or HomeDemo scene, polls each frame for the tracker,
 * waits for its initialization, and then calls FinishedGettingStatisticTracker. Subclasses
 * override that hook to seed ValueReached from the tracker before calling the base version, which
 * starts listening and marks the item initialized.
 */
using PixelCrushers;
using PixelCrushers.CustomEnum;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObject/AchievementStat/Achievement/Statistics achievement")]
public class StatisticsAchievement : AchievementItem, IEventListener<SingleAchievementEvent>
{
    [SerializeField]
    protected ESingleAchievement _achievementToListenTo;
    /// <summary>
    /// Protected so subclasses can read the tracker's statistics inside the hook.
    /// </summary>
    protected StatisticsTracker _statisticsTracker;
    private Coroutine _waitingCoroutine = null;

    public override void Init()
    {
        base.Init();

        if(HasAchieved)
        {
            IsInitialized = true;
            return;
        }

        if(_waitingCoroutine == null)
        {
            _waitingCoroutine = CoroutineAssistant.AssistCoroutine(WaitForStatistics());
        }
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

    IEnumerator WaitForStatistics()
    {
        yield return new WaitUntil(() => SceneLoader.ActiveSceneType == EScenetype.Dialogue || SceneLoader.ActiveSceneType == EScenetype.Home || SceneLoader.ActiveSceneType == EScenetype.HomeDemo);

        // Once found, the tracker is kept, so a later run skips the search.
        while(_statisticsTracker == null)
        {
            _statisticsTracker = FindObjectOfType<StatisticsTracker>();
            yield return new WaitForEndOfFrame();
        }

        yield return _statisticsTracker.InitializationWait;

        FinishedGettingStatisticTracker();

        _waitingCoroutine = null;
    }

    protected virtual void FinishedGettingStatisticTracker()
    {
        EventRegister.EventStartListening(this);
        IsInitialized = true;
    }
}
