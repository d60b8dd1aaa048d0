/*
 * Implements the platform achievement on Steam user stats. The achievement uses the given id, and
 * its stat uses the id with "Stat" appended. Without the stat flag, the stored value reads as 0
 * and SetStat does nothing; the two-argument constructor leaves that flag unset.
 */
using Peldedex.Logs;
using Steamworks;

public class SteamAchievement : PlatformAchievement
{
    private bool _hasStat;
    private string _id = string.Empty;

    private static string STAT_NAME = "Stat";

    public SteamAchievement(string id, out int value)
    {
        _id = id;
        Init(out value);
    }

    public SteamAchievement(string id, bool hasStat, out int value, out bool hasAchieved)
    {
        _id = id;
        _hasStat = hasStat;
        Init(out value, out hasAchieved);
    }

    protected override void Init(out int value)
    {
        if(!_hasStat)
        {
            value = 0;
            return;
        }

        if(!GetStat(out value))
            Log.PostWarning("Couldn't get stat for id {0}", _id + STAT_NAME);
    }

    protected override void Init(out int value, out bool hasAchieved)
    {
        Init(out value);
        // A failed lookup only logs a warning; hasAchieved keeps whatever the Steam call wrote.
        if(!GetAchievement(out hasAchieved))
            Log.PostWarning("Couldn't get achievement for id {0}", _id);
    }

    public override bool UnlockAchievement()
    {
        bool returnValue = SteamUserStats.SetAchievement(_id);

        // Stats are stored only if Steam accepted the unlock.
        if(returnValue)
            StoreStats();

        return returnValue;
    } 

    public override bool GetAchievement(out bool hasAchieved)
    {
        return SteamUserStats.GetAchievement(_id, out hasAchieved);
    }

    public override void SetStat(int value)
    {
        if(!_hasStat)
            return;

        SteamUserStats.SetStat(_id + STAT_NAME, value);
        // Each write is stored straight away.
        StoreStats();
    }

    public override bool ShowAchievementProgress(int value, int max)
    {
        // Both counts are cast to uint, so a negative value such as -1 becomes 4294967295.
        return SteamUserStats.IndicateAchievementProgress(_id, (uint)value, (uint)max);
    }

    public override bool GetStat(out int value)
    {
        value = -1;
        return SteamUserStats.GetStat(_id + STAT_NAME, out value);
    }

    private void StoreStats()
    {
        SteamUserStats.StoreStats();
    }
}
