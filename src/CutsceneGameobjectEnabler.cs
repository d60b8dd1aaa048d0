/*
 * Hides its own GameObject while the referenced cutscene player is playing and shows it again when
 * that cutscene stops, subscribing in Start and unsubscribing in OnDestroy.
 */
using UnityEngine;

public class CutsceneGameobjectEnabler : MonoBehaviour
{
    [SerializeField]
    private CutscenePlayer _cutscenePlayer;

    private void Start()
    {
        _cutscenePlayer.OnCutsceneStarted += VideoStarted;
        _cutscenePlayer.OnCutsceneStopped += VideoStopped;
    }

    private void OnDestroy()
    {
        _cutscenePlayer.OnCutsceneStarted -= VideoStarted;
        _cutscenePlayer.OnCutsceneStopped -= VideoStopped;
    }

    private void VideoStarted()
    {
        gameObject.SetActive(false);
    }

    private void VideoStopped()
    {
        gameObject.SetActive(true);
    }
}
