/*
 * ScriptableObject asset wrapping one index-to-clue asset-reference dictionary.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObject/Clues/Database")]
public class ClueDatabase : ScriptableObject
{
    public IndexToClueAssetReferenceDictionary Objects;
}
