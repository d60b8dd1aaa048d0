/*
 * Asset for one ingredient, exposing its localized name, addressable icon sprite and audio clip
 * collection read-only. RecipeIngredient pairs it with a count.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.AddressableAssets;

[CreateAssetMenu(menuName = "ScriptableObject/Ingredient/Ingredient")]
public class Ingredient : ScriptableObject
{
    [SerializeField] private LocalizedString _name;
    [SerializeField] private AssetReferenceSprite _icon = null;

    [SerializeField] private AudioClipCollection _audioClip = null;
    
    public LocalizedString Name => _name;
    public AssetReferenceSprite Icon => _icon;
    public AudioClipCollection AudioClip => _audioClip;
}
