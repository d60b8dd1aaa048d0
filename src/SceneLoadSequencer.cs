/*
 * Runs the inherited steps and events, then loads the scene named for _sceneToLoad through the
 * Pixel Crushers save system. It raises _onSceneLoadCompleted once the save system reports a scene
 * loaded.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using PixelCrushers;

/// <summary>
/// Appends the given sequence with loading another scene
/// </summary>
public class SceneLoadSequencer : LoadSequencer
{
    [SerializeField] private EScenetype _sceneToLoad;
    [SerializeField] private UnityEvent _onSceneLoadCompleted;

    protected override IEnumerator LoadSequence()
    {
        yield return base.LoadSequence();

        PixelCrushers.SaveSystem.sceneLoaded += ThrowCompleteEvent;

        PixelCrushers.SaveSystem.LoadScene(SceneLoader.TypeToSceneName(_sceneToLoad));
    }

    private void ThrowCompleteEvent(string sceneName, int sceneId)
    {
        // The handler removes itself, so each run raises _onSceneLoadCompleted only once.
        PixelCrushers.SaveSystem.sceneLoaded -= ThrowCompleteEvent;
        _onSceneLoadCompleted?.Invoke();
    }
}
