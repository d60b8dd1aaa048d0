/*
 * Runs a forced autosave from a UI action and shows a reward-style notice before and after it,
 * using the reference image's sprite and the localized texts. One coroutine handle stops runs from
 * overlapping: it is cleared only after the save finishes and a cooldown passes, and the action is
 * ignored while the loading screen is open.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using System.Collections;
using Peldedex.Logs;

public class AutoSaveButton : MonoBehaviour
{
    [SerializeField] float _saveDelay = 3f;
    [SerializeField] Image _referenceImage;
    [SerializeField] LocalizedString _saveStartedTitle;
    [SerializeField] LocalizedString _saveStartedDescription;
    [SerializeField] LocalizedString _saveCompletedTitle;
    [SerializeField] LocalizedString _saveCompletedDescription;
    [SerializeField] private UIRewardSpawner _rewardSpawner;

    Coroutine _respawnCoroutine;

    public void AutoSave()
    {
        if (LoadingScreen.IsOpen)
        {
            return;
        }

        // A press while a run is active is dropped, not queued.
        if (_respawnCoroutine == null)
        {
            _respawnCoroutine = CoroutineAssistant.AssistCoroutine(SaveAndDisplayMessages());
        }

    }

    IEnumerator SaveAndDisplayMessages()
    {
        _rewardSpawner.SpawnBasicReward(_referenceImage.sprite, _saveStartedTitle, _saveStartedDescription);
        yield return CustomSaveSystem.ForceAsyncAutoSave();
        _rewardSpawner.SpawnBasicReward(_referenceImage.sprite, _saveCompletedTitle, _saveCompletedDescription);
        // The handle stays set during this wait, so with the default 3 seconds a press just after
        // completion is still ignored.
        yield return new WaitForSeconds(_saveDelay);
        _respawnCoroutine = null;
    }
}
