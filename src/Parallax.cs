/*
 * Each frame shifts every layer horizontally against the target's x, divided by the layer's
 * distance, and static helpers solve for a camera x.
 */
using System.Collections.Generic;
using UnityEngine;

public class Parallax : MonoBehaviour
{
    [SerializeField] private Transform _targetTransform;
    [SerializeField] private List<ParallaxLayer> _layers = new List<ParallaxLayer>();

    public const float MIN_DISTANCE = 1;

    //--------------------------------------
    // Methods
    //--------------------------------------
    #region Methods

    private void Update()
    {
        SetPosition(_targetTransform.position.x);
    }

    public void SetPosition(float pos)
    {
        foreach (ParallaxLayer elem in _layers)
        {
            Transform obj = elem.transform;

            // Only x changes: with pos 10 and Distance 2, the layer moves to x = -5, keeping its y
            // and z.
            elem.transform.position = new Vector3(-pos / elem.Distance, obj.position.y, obj.position.z);
        }
    }

    public static float GetCameraXPositionForLayerOffset(ParallaxLayer layer, Vector2 targetPosition)
    {
        return GetCameraXPositionForLayerOffset(layer, targetPosition, Camera.main.transform.position);
    }

    public static float GetCameraXPositionForLayerOffset(ParallaxLayer layer, Vector2 targetPosition, Vector2 currentCameraTarget)
    {
        // For Distance 1, target x 4 and current camera x 2: (4 + 2/1) * 1 / 2 = 3.
        return (targetPosition.x + (currentCameraTarget.x / layer.Distance)) * layer.Distance / (layer.Distance + 1);
    }

    #endregion
}
