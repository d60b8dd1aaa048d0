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
}
