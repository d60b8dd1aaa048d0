/*
 * Holds the list of addressable references to the achievement assets that the loader loads at
 * startup.
 */
using System.Collections.Generic;
using UnityEngine.AddressableAssets;

[UnityEngine.CreateAssetMenu(menuName = "ScriptableObject/AchievementStat/AchievementDatabase")]
public class AchievementDatabase : UnityEngine.ScriptableObject
{
    public List<AssetReferenceT<AchievementItem>> Achievements;
}
