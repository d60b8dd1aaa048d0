using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws the part of the path already travelled, one position per passed point plus a live last
/// position that tracks the follower, and spawns one effect object per finished segment keyed by
/// the point id it ends on.
/// </summary>
[RequireComponent(typeof(LineRenderer))]
public class FollowingLineRenderer : MonoBehaviour
{
    [SerializeField]
    private LineRenderer _following;
    [SerializeField]
    private CursorDraggableAlongLine _follower;
    [SerializeField]
    private GameObject _lineEffect;
    [SerializeField]
    private float _referenceLength = 5; // The length of the line in the reference prefab

    private const float QUARTER_CIRCLE = 90;
    private const float HALF_CIRCLE = 180;
    private const float FULL_CIRCLE = 360;

    private LineRenderer _followerLineRenderer;
    private Dictionary<int, GameObject> _lines;

    private void Awake()
    {
        _lines = new Dictionary<int, GameObject>();
    }

    private void Start()
    {
        _followerLineRenderer = GetComponent<LineRenderer>();
    }

    public void AssignStartValues()
    {
        CoroutineAssistant.AssistCoroutine(DelaySetupLine());
    }

    public void KillEffectLines()
    {
        if (_lines != null)
        {
            foreach (KeyValuePair<int, GameObject> keyPair in _lines)
            {
                Destroy(keyPair.Value);
            }
            _lines.Clear();
        }
    }

    /// <summary>
    /// Waits one fixed update before reading positions so the path and follower have been placed;
    /// existing effect lines are cleared first so a restart begins with none.
    /// </summary>
    private IEnumerator DelaySetupLine()
    {
        KillEffectLines();
        if (_followerLineRenderer == null)
        {
            _followerLineRenderer = GetComponent<LineRenderer>();    
        }

        yield return new WaitForFixedUpdate();

        _followerLineRenderer.positionCount = 2;
        _followerLineRenderer.SetPosition(0, _following.GetPosition(0));
        _followerLineRenderer.SetPosition(1, _follower.transform.localPosition - transform.localPosition);
    }

    public void UpdateProgress()
    {
        // The follower position is made relative to this object because the line positions are
        // stored in its local space.
        Vector3 lastPosition = _follower.transform.localPosition - transform.localPosition;
        lastPosition.z = 0;

        // if we're backtracking over a next point, then temporarily make this line going behind by making Z -1
        if (_followerLineRenderer.positionCount > 2)
        {
            // Any distance from the second-to-last point pushes the live end to z -1, so it draws
            // behind the already placed segments.
            if (((Vector2) lastPosition - (Vector2) _followerLineRenderer.GetPosition(_followerLineRenderer.positionCount-2)).sqrMagnitude
                > Mathf.Epsilon)
            {
                lastPosition.z = -1;
            }
        }

        // Before setup runs the count is zero, and index -1 would be rejected by SetPosition.
        if (_followerLineRenderer.positionCount > 0) // if this is called before the setup coroutine it will throw unity errors
        {
            _followerLineRenderer.SetPosition(_followerLineRenderer.positionCount - 1, lastPosition);
        }
    }

    public void AddPoint()
    {
        // Both the new and the previous last slot get the passed point, so the finished segment
        // ends exactly on it and the live end starts from there.
        _followerLineRenderer.positionCount += 1;

        Vector3 lastPosition = _following.GetPosition(_follower.PassedId);

        if (_followerLineRenderer.positionCount > 1)
        {
            _followerLineRenderer.SetPosition(_followerLineRenderer.positionCount - 2, lastPosition);
            _followerLineRenderer.SetPosition(_followerLineRenderer.positionCount - 1, lastPosition);
        }
        else
        {
            _followerLineRenderer.SetPosition(0, lastPosition);    
        }

        GameObject effectObject = Instantiate(_lineEffect, transform);
        // Dictionary.Add throws if the same point id is passed twice without OverTakenOnPoint
        // removing it first.
        _lines.Add(_follower.PassedId, effectObject);

        foreach (Transform child in effectObject.transform)
        {
            child.gameObject.SetActive(true);
        }

        // With PassedId 0 this reads index -1, so this is only valid once at least one point has
        // been passed.
        Vector3 previousPosition = _following.GetPosition(_follower.PassedId - 1);
        Vector2 movement = lastPosition - previousPosition;

        // Example: a segment 10 units long with a reference length of 5 scales the effect to 2
        // along x.
        float magnitude = movement.magnitude / _referenceLength;
        
        // warp the effect to the length of the previous point to this point by just scaling the x
        effectObject.transform.localScale = new Vector3(magnitude, 1, 1);

        // if the effect has particle systems on it then we have to manually extend their shape by magnitude
        if (effectObject.TryGetComponent<ParticleSystem>(out ParticleSystem system))
        {
            system.customData.SetVector(ParticleSystemCustomData.Custom1, 0, new ParticleSystem.MinMaxCurve(magnitude));
        }

        // The effect's local x axis is turned onto the segment, starting at the previous point, so
        // the x scale stretches it over the segment.
        effectObject.transform.SetPositionAndRotation(previousPosition, Quaternion.FromToRotation(Vector3.right, movement));

        float angle = effectObject.transform.eulerAngles.z;

        // if rotation goes above or below 180 then we have to sync that expressio between [-180, 180]
        while (angle > HALF_CIRCLE)
        {
            angle -= FULL_CIRCLE;
        }

        float otherAngle = effectObject.transform.eulerAngles.y;

        // if rotation goes above or below 180 then we have to sync that expressio between [-180, 180]
        while (otherAngle > HALF_CIRCLE)
        {
            otherAngle -= FULL_CIRCLE;
        }

        // in cases where left/right rotation reaches max either way which is 180/-180 when y component is flipped
        // to mirror the effect to it's opposite on the other side we simplify that to angle of just 180 default
        // and fix the rotation to look at the exact same future path
        if (Mathf.Approximately(Mathf.Abs(otherAngle), 180))
        {
            effectObject.transform.rotation = Quaternion.Euler(0, 0, 180);
            angle = 180;
        }

        float absoluteAngle = Mathf.Abs(angle);
        float inverse = 1;

        // if flipped, then the backwards line will have y value inverted
        if (absoluteAngle < QUARTER_CIRCLE)
        {
            // Children are offset on y to one side by a factor of 2 when facing right, collapsed
            // onto the line with 0 when facing left, and kept with 1 when exactly vertical.
            inverse = 2;
        }
        else if (absoluteAngle > QUARTER_CIRCLE)
        {
            inverse = 0;
        }

        foreach (Transform child in effectObject.transform)
        {
            Vector3 correctedPosition = child.localPosition;
            correctedPosition.y *= inverse;

            child.localPosition = correctedPosition;
        }
    }

    /// <summary>
    /// Removes the effect for a segment the chaser has reached; unknown ids are ignored.
    /// </summary>
    public void OverTakenOnPoint(int pointID)
    {
        if (_lines.ContainsKey(pointID))
        {
            Destroy(_lines[pointID]);
            _lines.Remove(pointID);
        }
    }
}
