/*
 * Places this object at the world point under a UI RectTransform. It recomputes the position after
 * the first frame and on every resolution change.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameobjectFollowUI : MonoBehaviour
{
    [SerializeField] RectTransform _uiToFolllow;
    [SerializeField] Camera _camera;

    private void Awake()
    {
        SettingsManager.OnResolutionChanged += UpdatePosition;
    }

    IEnumerator Start()
    {
        // The one-frame wait reads the UI position after the first frame rather than during Start.
        yield return null;
        UpdatePosition();
    }

    private void OnDestroy()
    {
        SettingsManager.OnResolutionChanged -= UpdatePosition;
    }

    private void UpdatePosition()
    {
        Vector3 screenPos = RectTransformUtility.WorldToScreenPoint(_camera, _uiToFolllow.position);

        // Using the near clip distance as depth puts the point on the camera's near plane. Its z
        // is then set to 0.
        screenPos.z = _camera.nearClipPlane;

        var wp = _camera.ScreenToWorldPoint(screenPos);

        wp.z = 0;

        transform.position = wp;
    }
}
