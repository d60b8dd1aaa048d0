/*
 * Tracks one achievement's progress against a target and mirrors it to the platform through a
 * SteamAchievement built in Init. Writing ValueReached raises OnStatChanged, which first pushes
 * the stat and unlocks at the target, then shows progress if enabled. Init must run before
 * ValueReached is written, because the handlers use the platform object it creates. A failed
 * platform unlock is retried on a 30-second coroutine a limited number of times.
 */
using Peldedex.Logs;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObject/AchievementStat/AchievementItem")]
public class AchievementItem : ScriptableObject
{
    [SerializeField]
    protected int _valueToReach = 0;

    protected int _valueReached = 0;

    public delegate void StatChanged(int value);
    public StatChanged OnStatChanged;
    public delegate void AchievementUnlocked();
    public AchievementUnlocked OnAchievementUnlocked;

    public int ValueReached
    {
        get
        {
            return _valueReached;
        }
        set
        {
            // The event fires only on a real change, so writing 3 twice in a row notifies once.
            if (_valueReached != value)
            {
                _valueReached = value;
                OnStatChanged?.Invoke(value);
            }
        }
    }

    private string _id;
    private bool _hasAchieved = false;
    public bool HasAchieved { get { return _hasAchieved; } }
    [SerializeField]
    private string _steamId;

    [SerializeField]
    private bool _showProgression = false;
    [SerializeField]
    private bool _hasStat;

    private PlatformAchievement _achievement;

    public bool IsInitialized = false;

    private int _retries;
    private const float RETRY_SECONDS = 30f;
    private const int AMOUNT_OF_RETRIES = 5;

    public virtual void Init()
    {
        _retries = 0;
        // Removing before adding keeps one subscription each when Init runs again on every save
        // load; the order makes the unlock check run before the progress display.
        OnStatChanged -= AchievementUnlockCheck;
        OnStatChanged -= ShowProgession;
        OnStatChanged += AchievementUnlockCheck;
        OnStatChanged += ShowProgession;
        _hasAchieved = false;
        _id = _steamId;
        // The out parameters load the stored stat and unlock state straight into the fields,
        // bypassing the setter so no event fires.
        _achievement = new SteamAchievement(_id, _hasStat, out _valueReached, out _hasAchieved);
    }

    /// <summary>
    /// Writes the fields directly, so no OnStatChanged is raised.
    /// </summary>
    public void ResetStats()
    {
        _hasAchieved = false;
        _valueReached = 0;
    }

    private void AchievementUnlockCheck(int newValue)
    {
        _achievement.SetStat(newValue);

        // With a target of 10, writing 10 or more unlocks; writing 9 only updates the stat.
        if (newValue >= _valueToReach)
        {
            Unlock();
        }
    }
    
    private void Unlock()
    {
        // Makes unlocking one-shot until Init clears the flag.
        if (_hasAchieved) return;

        _hasAchieved = true;

        // Raised before the platform call, so listeners count the unlock even when the platform
        // rejects it.
        SingleAchievementEvent.Trigger(PixelCrushers.CustomEnum.ESingleAchievement.UnlockedAchievement);

        if (!_achievement.UnlockAchievement())
        {
            Log.PostWarning("Can't unlock achievement for {0}", new object[] { _id });
            CoroutineAssistant.AssistCoroutine(DelayedUnlock());
        }
    }

    private void ShowProgession(int newValue)
    {
        if (!_showProgression || newValue <= 0) return;

        // ValueReached already equals newValue here because the setter assigns before invoking.
        if (!_achievement.ShowAchievementProgress(ValueReached, _valueToReach))
            Log.PostWarning("Couldn't show progression for achievement {0}", new object[] { _id });
    }

    public virtual void CleanUp()
    {
    }

    private IEnumerator DelayedUnlock()
    {
        yield return new WaitForSeconds(RETRY_SECONDS);
        // Init resets this counter; at 5 the coroutine stops, so after the first failure there are
        // at most 4 delayed attempts, the last at 120 seconds, and the warning comes at 150.
        _retries++;

        if (_retries < AMOUNT_OF_RETRIES)
        {
            if (!_achievement.UnlockAchievement())
            {
                Log.PostWarning("Can't unlock achievement for {0}", new object[] { _id });
                CoroutineAssistant.AssistCoroutine(DelayedUnlock());
            }
        }
        else
        {
            Log.PostWarning("Can't unlock achievement for {0} after {1} retries stopping and people will need to restart to get the achievement", new object[] { _id, _retries});
        }
    }
}
