/// <summary>
/// Platform-neutral contract for an achievement and its integer stat: loading the stored value and
/// unlocked state, unlocking, showing progress, and reading or writing the stat.
/// </summary>
public abstract class PlatformAchievement
{
    protected abstract void Init(out int value);
    protected abstract void Init(out int value, out bool hasAchieved);

    public abstract bool UnlockAchievement();
    public abstract bool GetAchievement(out bool hasAchieved);
    public abstract bool ShowAchievementProgress(int value, int max);
    public abstract void SetStat(int value);
    public abstract bool GetStat(out int value);
}
