/*
 * Loads the scene mapped from a serialized scene type, using the save system's scene loading.
 */
using PixelCrushers;
using Peldedex.Logs;
using UnityEngine;

public class SceneLoadButton : MonoBehaviour
{
    [SerializeField]
    private EScenetype _sceneType;

    public void OpenScene()
    {
        SaveSystem.LoadScene(SceneLoader.TypeToSceneName(_sceneType));
    }
}
