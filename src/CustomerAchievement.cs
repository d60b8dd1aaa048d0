/*
 * Tracks a single-achievement counter whose starting value comes from saved customer data. Unless
 * the achievement is already reached, Init starts one waiting coroutine through
 * CoroutineAssistant. The coroutine waits for a Dialogue, Home or HomeDemo scene, finds the
 * CustomerSaver, and waits for its initialization. It then seeds ValueReached from the saver's
 * achievement count and only after that starts listening.
 */
using PixelCrushers;
using PixelCrushers.CustomEnum;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObject/AchievementStat/Achievement/Customer achievement")]
public class CustomerAchievement : AchievementItem, IEventListener<SingleAchievementEvent>
{
    [SerializeField]
    protected ESingleAchievement _achievementToListenTo;
    private Coroutine _waitingCoroutine = null;

    public override void Init()
    {
        base.Init();

        if(HasAchieved)
        {
            IsInitialized = true;
            return;
        }

        // The guard stops repeated Init calls from starting a second wait while one is pending.
        if(_waitingCoroutine == null)
        {
            _waitingCoroutine = CoroutineAssistant.AssistCoroutine(WaitForCustomerLoader());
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

    IEnumerator WaitForCustomerLoader()
    {
        yield return new WaitUntil(() => SceneLoader.ActiveSceneType == EScenetype.Dialogue || SceneLoader.ActiveSceneType == EScenetype.Home || SceneLoader.ActiveSceneType == EScenetype.HomeDemo);

        CustomerSaver customerSaver = null;
        // Polls once per frame until a CustomerSaver exists in the loaded scene.
        while(customerSaver == null)
        {
            customerSaver = FindObjectOfType<CustomerSaver>();
            yield return new WaitForEndOfFrame();
        }

        yield return customerSaver.InitializationWait;
        ValueReached = customerSaver.GetCustomerAchievementCount();

        // Listening starts after seeding, so an event increment cannot be overwritten by the saved
        // count.
        EventRegister.EventStartListening(this);
        IsInitialized = true;

        _waitingCoroutine = null;
    }
}
