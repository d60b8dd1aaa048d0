using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves the bar camera towards its target within MaxCameraOffset of where it started, centres it,
/// zooms back and shakes it. Movement is switched with ToggleCameraMove; while any owner holds a
/// control lock it stays off, and it returns to the last requested state once the last lock is
/// released. OnCameraMoveEnabled reports every switch, the input events only real changes.
/// </summary>
public class CameraController : MonoBehaviour
{
    public delegate void CameraMoveEnabledEvent(bool enabled);
    public delegate void CameraInputEvent();

    public event CameraMoveEnabledEvent OnCameraMoveEnabled;
    public event CameraInputEvent OnCameraInputEnabled;
    public event CameraInputEvent OnCameraInputDisabled;

    [SerializeField] private Camera _camera;
    [SerializeField] private Vector2 _maxCameraOffset = new Vector2(4f, 1f);
    [SerializeField] private float _sensitivity = 1f;
    [SerializeField] private float _followSpeed = 8f;

    private readonly List<object> _controlLocks = new List<object>();

    private Vector3 _worldCenter;
    private Vector3 _cameraTarget;
    private float _defaultSize;
    private bool _moveRequested;
    private bool _moveEnabled;
    private bool _duringGameTime;
    private float _shakeTimeLeft;
    private float _shakeMagnitude;

    public Vector3 CameraTarget => _cameraTarget;
    public Vector2 ScreenCenter => new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
    public Vector3 WorldCenter => _worldCenter;
    public Vector2 MaxCameraOffset => _maxCameraOffset;
    public float Sensitivity => _sensitivity;

    private void Awake()
    {
        if (_camera == null)
        {
            _camera = GetComponent<Camera>();
        }

        _worldCenter = _camera.transform.position;
        _cameraTarget = _worldCenter;
        _defaultSize = _camera.orthographicSize;
    }

    public void ToggleCameraMove(bool enable)
    {
        _moveRequested = enable;
        ApplyCameraMove();
    }

    public void DisableCameraMove()
    {
        ToggleCameraMove(false);
    }

    public void CenterCameraView()
    {
        _cameraTarget = _worldCenter;
        _camera.transform.position = _worldCenter;
    }

    public void ResetZoom()
    {
        _camera.orthographicSize = _defaultSize;
    }

    /// <summary>
    /// Taken even while movement is off, so a sequence can aim the camera (the eavesdrop table);
    /// the player's pointer stops calling this while camera input is off. duringGameTime follows
    /// scaled time, otherwise unscaled time.
    /// </summary>
    public void MoveCameraTarget(Vector3 target, bool duringGameTime)
    {
        target.x = Mathf.Clamp(target.x, _worldCenter.x - _maxCameraOffset.x, _worldCenter.x + _maxCameraOffset.x);
        target.y = Mathf.Clamp(target.y, _worldCenter.y - _maxCameraOffset.y, _worldCenter.y + _maxCameraOffset.y);
        target.z = _worldCenter.z;
        _cameraTarget = target;
        _duringGameTime = duringGameTime;
    }

    public void StartShake(float time, float magnitude)
    {
        _shakeTimeLeft = time;
        _shakeMagnitude = magnitude;
    }

    public void RegisterCameraControlLock(object owner)
    {
        if (!_controlLocks.Contains(owner))
        {
            _controlLocks.Add(owner);
        }

        ApplyCameraMove();
    }

    public void UnregisterCameraControlLock(object owner)
    {
        _controlLocks.Remove(owner);
        ApplyCameraMove();
    }

    private void ApplyCameraMove()
    {
        bool enable = _moveRequested && _controlLocks.Count == 0;
        bool changed = enable != _moveEnabled;
        _moveEnabled = enable;

        OnCameraMoveEnabled?.Invoke(enable);

        if (!changed)
        {
            return;
        }

        if (enable)
        {
            OnCameraInputEnabled?.Invoke();
        }
        else
        {
            OnCameraInputDisabled?.Invoke();
        }
    }

    private void Update()
    {
        float deltaTime = _duringGameTime ? Time.deltaTime : Time.unscaledDeltaTime;
        Vector3 position = Vector3.Lerp(_camera.transform.position, _cameraTarget, 1f - Mathf.Exp(-_followSpeed * deltaTime));

        if (_shakeTimeLeft > 0f)
        {
            _shakeTimeLeft -= Time.deltaTime;
            position.x += Random.Range(-_shakeMagnitude, _shakeMagnitude);
            position.y += Random.Range(-_shakeMagnitude, _shakeMagnitude);
        }

        _camera.transform.position = position;
    }
}
