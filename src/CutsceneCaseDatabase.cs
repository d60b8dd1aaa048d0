/*
 * Asset data listing cutscene videos per case, each with an Addressables video reference, a
 * starting and ending month (1 and 12 by default), a playback speed and a localized time-skip
 * string.
 */
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Video;

[CreateAssetMenu(menuName = "ScriptableObject/Cutscenes/Database")]
public class CutsceneCaseDatabase : ScriptableObject
{
    public List<CaseCutsceneData> CutscenesPerCase = new List<CaseCutsceneData>();
}

[System.Serializable]
public class CaseCutsceneData
{
    public AssetReferenceT<VideoClip> VideoClipAssetRef;
    public int StartingMonth = 1;
    public int EndingMonth = 12;
    public float Speed = 1;
    public LocalizedString TimeSkippedString = null;
}
