/*
 * Counts completions of one configured case number, reported through CaseCompletedEvent, toward
 * the achievement. When _shouldHaveCorrectKiller is set, completions with the wrong killer are
 * ignored. Unlike the other achievements shown, Init starts listening even when the achievement is
 * already reached.
 */
using PixelCrushers;
using PixelCrushers.CustomEnum;
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObject/AchievementStat/Achievement/CompleteCase")]
public class CompleteCaseAchievement : AchievementItem, IEventListener<CaseCompletedEvent>
{
    [SerializeField]
    private int _caseNumberToComplete = 0;
    [SerializeField]
    private bool _shouldHaveCorrectKiller = false;
  
    public override void Init()
    {
        base.Init();

        EventRegister.EventStartListening(this);
        IsInitialized = true;
    }

    public void OnEvent(CaseCompletedEvent eventType)
    {
        if(_caseNumberToComplete == eventType.CaseNumber)
        {
            if(_shouldHaveCorrectKiller && !eventType.CorrectKiller)
                return;

            // Each matching completion adds one, so completing the same case twice counts twice.
            ValueReached++;
        }
    }

    public override void CleanUp()
    {
        base.CleanUp();

        EventRegister.EventStopListening(this);
    }
}
