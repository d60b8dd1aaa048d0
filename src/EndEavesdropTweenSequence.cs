/*
 * Ends an eavesdrop with zero-length callback steps run in order: centre the camera, reset zoom,
 * re-enable camera movement, make the captured customer leave the bar, then run the caller's
 * callback.
 */
using DG.Tweening;
using UnityEngine;

public class EndEavesdropTweenSequence : TransitionSequence
{
    [SerializeField]
    private CameraController _cameraController;
    [SerializeField]
    private CustomerSeater _barSeater;

    public void StartSequence(Customer customer, TweenCallback endConversationCallback)
    {
        if (!StartSequence())
        {
            return;
        }

        AppendCallback(_sequence, _cameraController.CenterCameraView);
        AppendCallback(_sequence, _cameraController.ResetZoom);
        AppendCallback(_sequence, delegate { _cameraController.ToggleCameraMove(true); });
        AppendCallback(_sequence, delegate { _barSeater.CustomerLeavesBar(customer); });
        AppendCallback(_sequence, endConversationCallback);

        _sequence.Play();
    }
}
