/*
 * Declares concrete subclasses of SerializableDictionary, each marked [Serializable]. Every
 * subclass fixes one key type and one value type so a serialized field can name a single closed
 * type. Several of them map enums, integers or asset references to addressable references,
 * sprites, input actions, audio groups or localized strings. The classes add no members, so lookup
 * behaviour comes entirely from the base class.
 */
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.InputSystem;
using UnityEngine.Audio;

using PixelCrushers;

/// <summary>
/// Generic base for integer-keyed maps whose values are addressable references. A value only points
/// to an asset, which must be loaded before it can be used.
/// </summary>
[Serializable]
public class IndexToAssetReferenceDictionary<T> : SerializableDictionary<int, AssetReferenceT<T>> where T : UnityEngine.Object
{
}


/// <summary>
/// Fixes the referenced asset type to Clue. The Customer subclass below does the same for Customer.
/// </summary>
[Serializable]
public class IndexToClueAssetReferenceDictionary : IndexToAssetReferenceDictionary<Clue>
{
}

[Serializable]
public class IndexToCustomerAssetReferenceDictionary : IndexToAssetReferenceDictionary<Customer>
{
}

/// <summary>
/// The next three dictionaries share the SelectableGroup key and map it to input overrides, a
/// material and an input action reference respectively.
/// </summary>
[Serializable]
public class SelectorGroupIdToInputOverrideDictionary : SerializableDictionary<SelectableGroup, GroupInputActions>
{
}

[Serializable]
public class SelectorGroupIdToMaterialDictionary : SerializableDictionary<SelectableGroup, Material>
{
}

[Serializable]
public class SelectorGroupIdToInputActionDictionary : SerializableDictionary<SelectableGroup, InputActionReference>
{
}


[Serializable]
public class SceneTypeToSceneReferenceDictionary : SerializableDictionary<EScenetype, AssetReference>
{
}


/// <summary>
/// Generic base keyed by typed asset references. U is restricted to reference types, so each entry
/// holds a class instance rather than a struct.
/// </summary>
[Serializable]
public class AssetReferenceToClassDictionary<T, U> : SerializableDictionary<AssetReferenceT<T>, U> where T : UnityEngine.Object where U : class
{
}


/// <summary>
/// Both subclasses key on Customer references; one stores DayInfo values and the other stores
/// EventInfo values.
/// </summary>
[Serializable]
public class CustomerAssetReferenceToMoodSeatDictionary : AssetReferenceToClassDictionary<Customer, DayInfo>
{
}

[Serializable]
public class CustomerAssetReferenceToEventFlags : AssetReferenceToClassDictionary<Customer, EventInfo>
{

}


[Serializable]
public class SeatToSpriteDictionary : SerializableDictionary<ESeat, AssetReferenceSprite>
{
}


[Serializable]
public class ExpressionToSpriteDictionary : SerializableDictionary<PixelCrushers.CustomEnum.EExpression, AssetReferenceSprite>
{
}


/// <summary>
/// Generic base keyed by any enum type, with addressable references as values. It is declared here,
/// but no concrete subclass of it appears in this code.
/// </summary>
[Serializable]
public class EnumToAssetReferenceDictionary<T, U> : SerializableDictionary<T, AssetReferenceT<U>> where U : UnityEngine.Object where T : System.Enum
{
}


[Serializable]
public class TalkingSeatToCustomerIDDictionary : SerializableDictionary<PixelCrushers.CustomEnum.ETalkingSeatPosition, DictionaryCustomerInt>
{
}

/// <summary>
/// Maps each ETrack value to an AudioClip reference, which has to be loaded before the clip can
/// play.
/// </summary>
[Serializable]
public class TrackEnumToMusicTrack : SerializableDictionary<PixelCrushers.CustomEnum.ETrack, AssetReferenceT<AudioClip>>
{
}


[Serializable]
public class BranchModifierToSpriteDictionary : SerializableDictionary<PixelCrushers.CustomEnum.EBranchModifierCondition, BranchInfo>
{
}


[Serializable]
public class StringToGameObjectDictionary : SerializableDictionary<string, GameObject>
{
}

[Serializable]
public class InputActionsToInputDictionary : SerializableDictionary<EInputAction, InputActionReference>
{
}

/// <summary>
/// Nests two lookups. The first indexes by action map and returns the per-map dictionary, and the
/// second indexes that by action to get the InputActionReference.
/// </summary>
[Serializable]
public class InputActionMapToInputActionDictionary : SerializableDictionary<EInputActionMap, InputActionsToInputDictionary>
{
}

[Serializable]
public class CatFlagToCatStringDictionary : SerializableDictionary<DialogueFlags, I2.Loc.LocalizedString>
{
}

[Serializable]
public class EnumToAudioMixerGroupDictionary : SerializableDictionary<EAudioMixerGroup, AudioMixerGroup>
{
}
