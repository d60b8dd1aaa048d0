using DG.Tweening;
using UnityEngine;

public class StartEavesdropTweenSequence : TransitionSequence
{
    [Header("Camera center and Sound Triggers")]
    [SerializeField]
    private CameraController _cameraController;
    /// <summary>
    /// Unused in the shown code, as are the serialized zoom and slow-camera values below.
    /// </summary>
    private const float CAMERA_Y = -7f;

    [SerializeField]
    private float _zoomIn = 15f;
    [SerializeField]
    private float _slowCamera = 1f;
    [SerializeField]
    private float _slowResetDelay = 1f;

    /// <summary>
    /// Mirrors EndEavesdropTweenSequence: everything is a callback, so the camera stops following
    /// input, moves its target to point (keeping its depth) and startConversationCallback runs in
    /// one step.
    /// </summary>
    public void StartSequence(Vector2 point, TweenCallback startConversationCallback)
    {
        if (!StartSequence())
        {
            return;
        }

        AppendCallback(_sequence, _cameraController.DisableCameraMove);
        AppendCallback(_sequence, delegate { _cameraController.MoveCameraTarget(new Vector3(point.x, point.y, _cameraController.CameraTarget.z), false); });
        AppendCallback(_sequence, startConversationCallback);

        _sequence.Play();
    }
}
