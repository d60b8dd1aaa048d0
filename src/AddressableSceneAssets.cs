using UnityEngine;
using UnityEngine.AddressableAssets;

// Reference to all keys
// So we can get rid of a lot of serialized fields
[CreateAssetMenu(menuName = "ScriptableObject/Addressable Scene Assets")]
public class AddressableSceneAssets : ScriptableObject
{
    [SerializeField] private SceneTypeToSceneReferenceDictionary _sceneByType = null;

    public SceneTypeToSceneReferenceDictionary SceneByType => _sceneByType;

    public AssetReference GetScene(EScenetype type)
    {
        return SceneByType[type];
    }
}
