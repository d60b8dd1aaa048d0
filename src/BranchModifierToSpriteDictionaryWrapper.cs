/*
 * Defines a serializable sprite-plus-localized-string pair, and an editor-creatable asset holding
 * a BranchModifierToSpriteDictionary.
 */
using UnityEngine;
using I2.Loc;

[System.Serializable]
public class BranchInfo
{
	public Sprite LinkedSprite;
	public LocalizedString LinkedString = null;
}

[CreateAssetMenu(menuName = "ScriptableObject/Dictionary Wrappers/Branch Modifier To Sprite")]
public class BranchModifierToSpriteDictionaryWrapper : ScriptableObject
{
	public BranchModifierToSpriteDictionary BranchModifiersToSprites = new BranchModifierToSpriteDictionary();
}
