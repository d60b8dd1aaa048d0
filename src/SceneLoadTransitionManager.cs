/*
 * Drives Pixel Crushers scene transitions from the loading screen. Leaving waits a delay, raises
 * the leave events and holds until LoadingScreen reports full visibility. Load progress is
 * forwarded as an event. Entering waits, raises _onEnterComplete and holds until the screen is no
 * longer visible.
 */
using UnityEngine;
using PixelCrushers;
using System.Collections;
using UnityEngine.Events;

public class SceneLoadTransitionManager : SceneTransitionManager
{
    [SerializeField]
    private float _waitOnLeaveScene = 1f;
    [SerializeField]
    private float _waitOnEnterScene = 1f;
    [SerializeField]
    private UnityEvent _onLeaveStarted;        
    [SerializeField]
    private UnityEvent _onEnterComplete;
    [SerializeField]
    private UnityEvent<float> _onProgressUpdated;
    [SerializeField]
    private UnityEvent<bool> _onLeaveToHomeScene;

    /// <summary>
    /// These values match SceneLoader's home scene names.
    /// </summary>
    private const string HOMEPHASE_SCENENAME = "HomePhase";
    private const string DEMOHOMEPHASE_SCENENAME = "HomePhaseDemo";

    public override IEnumerator LeaveScene()
    {
        yield return new WaitForSeconds(_waitOnLeaveScene);
        
        _onLeaveStarted?.Invoke();
        
        // If nothing raises the loading screen to full alpha, this wait never ends.
        yield return new WaitUntil(() => LoadingScreen.IsVisible);
    }

    public override IEnumerator LeaveScene(string sceneName)
    {
        yield return new WaitForSeconds(_waitOnLeaveScene);
        bool toHomeScene = false;

        // For example, "HomePhaseDemo" sets toHomeScene to true while "BarPhase" leaves it false.
        // The flag is raised before _onLeaveStarted.
        if(HOMEPHASE_SCENENAME == sceneName || DEMOHOMEPHASE_SCENENAME == sceneName)
        {
            toHomeScene = true;
        }
        
        _onLeaveToHomeScene?.Invoke(toHomeScene);
        _onLeaveStarted?.Invoke();

        yield return new WaitUntil(() => LoadingScreen.IsVisible);
    }

    public override void OnLoading(float progress)
    {
        _onProgressUpdated?.Invoke(progress);
    }

    public override IEnumerator EnterScene()
    {
        yield return new WaitForSeconds(_waitOnEnterScene);
        
        _onEnterComplete?.Invoke();

        yield return new WaitUntil(() => LoadingScreen.IsVisible == false);
    }
}
