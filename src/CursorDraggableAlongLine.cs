/*
 * Lets a held object slide only along a LineRenderer's polyline, working one segment at a time
 * from point _currentPassedId to the next. MoveTo projects the pointer onto the current segment's
 * line. It ignores the pointer when it is too far off that line, and otherwise places the object
 * at the clamped projection. Crossing the segment's end advances the index and raises events, and
 * reaching the last point raises the end event and can wrap back to the start. SetProgress,
 * AdvanceProgress and GetProgress convert between a 0..1 fraction of total arc length and this
 * index plus position, using the length cached by CalculateLength. All points are handled in 2D.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Peldedex.Logs;
using UnityEngine.InputSystem;

public class CursorDraggableAlongLine : CanHold
{
    public DraggableAlongLineEvent OnDragStarted;

    [SerializeField] private bool _restartWhenFinished = true;
    [SerializeField] private float _allowedMouseOffsetRange = 1f;

    [Space(5f)]
    [Header("Line Specific Settings")]
    [SerializeField] private LineRenderer _lineToFollow;

    [Space(5f)]
    [Header("Line Specific Events")]
    [SerializeField] private UnityEvent _reachedEndOfLine;
    [SerializeField] private UnityEvent<int> _passedPointId;
    [SerializeField] private UnityEvent _progressMade;

    int _currentPassedId = 0;
    float _length = -1f;

    bool _hasDragStarted;
    bool _thrownEndEvent;

    Vector2 _lineWorldPosition
    {
        get
        {
            // World-space points need no offset; local points are shifted by the line's transform
            // position only, so its rotation and scale are not applied.
            if (_lineToFollow.useWorldSpace) return Vector2.zero;
            else return _lineToFollow.transform.position;
        }
    }

    public float Progress => GetProgress();
    public int PassedId => _currentPassedId;

    public override void MoveTo(Vector2 worldPosition)
    {
        // At the last point there is no next point to form a segment, so when wrapping is off the
        // pointer is ignored once the line is finished.
        if (_currentPassedId >= _lineToFollow.positionCount - 1 && _restartWhenFinished == false)
        {
            return;
        }

        // Moves the pointer into the line's own frame so it can be compared with the raw point
        // positions.
        Vector2 deltaToMouse = worldPosition - _lineWorldPosition;
        Vector2 startToEndNode = _lineToFollow.GetPosition(_currentPassedId + 1) - _lineToFollow.GetPosition(_currentPassedId);

        // Fraction t along the current segment: 0 at the current point and 1 at the next one. For
        // a segment from (0,0) to (4,0) and a pointer at (2,1), t = (2·4)/16 = 0.5.
        float projection =
            (Vector2.Dot((deltaToMouse - (Vector2)_lineToFollow.GetPosition(_currentPassedId)), startToEndNode) /
            Vector2.Dot(startToEndNode, startToEndNode));

        // Distance is measured to the foot of the projection on the unbounded line; in the example
        // it is |(2,0)−(2,1)| = 1, which passes with the default range of 1 because the test is
        // strict.
        float distanceFromLine = (((Vector2)_lineToFollow.GetPosition(_currentPassedId) + (projection * startToEndNode)) - deltaToMouse).magnitude;
        if (distanceFromLine > _allowedMouseOffsetRange) return;

        // t is clamped inside, so a pointer beyond either end pins the object to that end of the
        // segment.
        Position = GetPositionBetweenNodes(projection, _currentPassedId);

        // The drag counts as started only once the pointer projects forward past the segment's
        // start.
        if (_hasDragStarted == false && projection > 0)
        {
            _hasDragStarted = true;
            OnDragStarted?.Invoke();
        }

        _progressMade?.Invoke();

        // At most one segment is advanced per call, even if the pointer projects well past the
        // next point.
        if (projection >= 1f)
        {
            //Passed to next point
            _currentPassedId++;
            _passedPointId?.Invoke(_currentPassedId);

            //Reached end of line
            if (_currentPassedId >= _lineToFollow.positionCount - 1)
            {
                // The flag keeps the end event from firing again while the index sits at the end;
                // with wrapping on, it is cleared right away, so the event fires once per lap.
                if (_thrownEndEvent == false)
                {
                    _reachedEndOfLine?.Invoke();
                    _thrownEndEvent = true;
                }
                
                if (_restartWhenFinished)
                {
                    _currentPassedId = 0;
                    _thrownEndEvent = false;
                }
            }
        }
    }

    /// <summary>
    /// Returns the point at the clamped fraction t along the segment, converted back to world space
    /// by adding the line offset; the start point is read from _currentPassedId.
    /// </summary>
    Vector2 GetPositionBetweenNodes(float t, int startId)
    {
        t = Mathf.Clamp01(t);

        Vector2 startToEndNode = _lineToFollow.GetPosition(startId + 1) - _lineToFollow.GetPosition(startId);

        return (Vector2)_lineToFollow.GetPosition(_currentPassedId) + (t * startToEndNode) + _lineWorldPosition;
    }

    /// <summary>
    /// A positive delta moves the object forward along the arc length; the progress event fires
    /// even when the clamp leaves the position unchanged.
    /// </summary>
    public void AdvanceProgress(float delta)
    {
        SetProgress(GetProgress() + delta);
        _progressMade?.Invoke();
    }

    /// <summary>
    /// Example: points (0,0), (3,0), (3,4) give a length of 7; progress 0.5 gives 3.5, which lies
    /// in segment 1 starting at distance 3, so t = 0.5/4 = 0.125 and the position is (3,0.5).
    /// </summary>
    public void SetProgress(float progress)
    {
        CalculateLength();
        progress = Mathf.Clamp01(progress);
        float traveledLength = progress * _length;

        int passedId = CalculatePassedId(traveledLength, out float distanceToId);
        // A traveled length equal to the full length (progress 1) ends no segment strictly beyond
        // it, so the lookup returns −1, a warning is logged and the position is left unchanged.
        if (passedId < 0)
        {
            this.PostWarning("Failed to calculate passed id for traveledLength {0}", traveledLength);
            return;
        }

        // The index only moves forward here, and the passed-point event fires only when it does.
        if (passedId > _currentPassedId)
        {
            _currentPassedId = passedId;
            _passedPointId?.Invoke(_currentPassedId);
        }

        float distanceTraveledPastId = traveledLength - distanceToId;
        float distanceToNextNode = Vector2.Distance(_lineToFollow.GetPosition(_currentPassedId), _lineToFollow.GetPosition(_currentPassedId + 1));
        float t = distanceTraveledPastId / distanceToNextNode;

        Position = GetPositionBetweenNodes(t, _currentPassedId);
    }

    /// <summary>
    /// Adds the arc length up to the current point to the projected part of the current segment,
    /// then divides by the total length.
    /// </summary>
    public float GetProgress()
    {
        CalculateLength();
        // Having no next segment counts as fully done.
        if (_currentPassedId >= _lineToFollow.positionCount - 1)
        {
            return 1f;
        }

        float lengthToCurrentId = CalculateLengthToId(_currentPassedId);
        float distanceToNextNode = Vector2.Distance(_lineToFollow.GetPosition(_currentPassedId), _lineToFollow.GetPosition(_currentPassedId + 1));

        Vector2 startToEndNode = _lineToFollow.GetPosition(_currentPassedId + 1) - _lineToFollow.GetPosition(_currentPassedId);
        float projection =
            (Vector2.Dot((Position - _lineWorldPosition - (Vector2)_lineToFollow.GetPosition(_currentPassedId)), startToEndNode) /
            Vector2.Dot(startToEndNode, startToEndNode));

        return (lengthToCurrentId + (projection * distanceToNextNode)) / _length;
    }

    /// <summary>
    /// Clears the drag and end flags and puts the object on the first point; an empty line leaves
    /// the position alone.
    /// </summary>
    public void ResetOnLine()
    {
        _hasDragStarted = false;
        _thrownEndEvent = false;

        _currentPassedId = 0;

        if (_lineToFollow.positionCount > 0)
        {
            Vector2 targetPosition = _lineToFollow.GetPosition(0);
            Position = _lineWorldPosition + targetPosition;
        }
    }

    /// <summary>
    /// Defers the base attach by one fixed update instead of running it immediately.
    /// </summary>
    public override void AttachIfGamepad()
    {
        StartCoroutine(DelayAttachUntilPositionReset());
    }

    IEnumerator DelayAttachUntilPositionReset()
    {

        yield return new WaitForFixedUpdate();
        base.AttachIfGamepad();
    }

    /// <summary>
    /// Sums the segment lengths from point 0 up to point id; an id of 0 gives 0.
    /// </summary>
    public float CalculateLengthToId(int id)
    {
        float totalDistance = 0f;
        for (int i = 1; i < id + 1; i++)
        {
            totalDistance += Vector2.Distance(_lineToFollow.GetPosition(i - 1), _lineToFollow.GetPosition(i));
        }

        return totalDistance;
    }

    /// <summary>
    /// The length is computed once and cached while positive, so moving the line's points later
    /// does not change it; a zero-length line is measured again on every call.
    /// </summary>
    public float CalculateLength()
    {
        if (_length > 0) return _length;

        _length = 0f;
        for (int i = 1; i < _lineToFollow.positionCount; i++)
        {
            _length += Vector2.Distance(_lineToFollow.GetPosition(i - 1), _lineToFollow.GetPosition(i));
        }

        return _length;
    }

    /// <summary>
    /// Walks the segments to find the one whose end lies strictly beyond distanceAlongLine. It
    /// returns that segment's start index and outputs the distance to that start, or −1 for both
    /// when no segment qualifies.
    /// </summary>
    private int CalculatePassedId(float distanceAlongLine, out float distanceToId)
    {
        float totalDistance = 0f;

        for (int i = 1; i < _lineToFollow.positionCount; i++)
        {
            float distanceToNextPoint = totalDistance + Vector2.Distance(_lineToFollow.GetPosition(i - 1), _lineToFollow.GetPosition(i));

            if (distanceToNextPoint > distanceAlongLine)
            {
                distanceToId = totalDistance;
                return i - 1;
            }
            else
            {
                totalDistance = distanceToNextPoint;
            }
        }
        
        distanceToId = -1f;
        return -1;
    }

    public delegate void DraggableAlongLineEvent();
}
