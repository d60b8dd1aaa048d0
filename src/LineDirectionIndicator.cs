/*
 * Turns this object so its up axis points along the line segment after a given point, tweening
 * only the z rotation; on start it waits for the line to get points and aims at the first segment.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class LineDirectionIndicator : MonoBehaviour
{
    [SerializeField]
    private LineRenderer _lineRenderer;

    [SerializeField]
    private float _smoothRotationDuration = 0.3f;

    private IEnumerator Start()
    {
        yield return new WaitUntil(() => _lineRenderer.positionCount > 0);

        UpdateIndicatorDirection(0);
    }

    public void UpdateIndicatorDirection(int passedId)
    {
        // With N points the last segment starts at N-2, so an index of N-1 or more leaves the
        // rotation unchanged.
        if (_lineRenderer.positionCount - 1 <= passedId)
        {
            return;
        }

        Vector2 currentPoint = _lineRenderer.GetPosition(passedId);
        Vector2 direction = (Vector2) _lineRenderer.GetPosition(passedId + 1) - currentPoint;
        
        // The negated angle from the direction to up is the z rotation that puts the up axis on
        // the direction; for example, direction (1,0) gives -90.
        float angle = -Vector2.SignedAngle(direction, Vector2.up);

        transform.DORotateQuaternion(Quaternion.Euler(0, 0, angle), _smoothRotationDuration).Play();
    }
}
