/*
 * Asset listing addressable references to the stat items that StatLoader loads and initializes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

[CreateAssetMenu(menuName = "ScriptableObject/AchievementStat/StatDatabase")]
public class StatDatabase : ScriptableObject
{
    public List<AssetReferenceT<StatItem>> Stats;
}
