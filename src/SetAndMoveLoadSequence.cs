using System.Collections;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Sets the position of the gameobject and then moves it to a location, useful in a load sequence.
/// </summary>
public class SetAndMoveLoadSequence : MonoBehaviour, IHasLoadSequence
{
    /// <summary>
    /// Hard sets the position to this when the load starts
    /// </summary>
    [SerializeField]
    [Tooltip("Hard sets the position to this when the load starts")]
    private Vector3 _startPosition = Vector3.zero;
    [SerializeField]
    private float _duration = 2f;
    [SerializeField]
    private Vector3 _target = Vector3.zero;
    
    public IEnumerator Load()
    {
        // The object snaps to the start position, then tweens in world space. The step ends only
        // when the tween completes, after 2 seconds by default.
        transform.position = _startPosition;

        Tween moveTween = transform.DOMove(_target, _duration);

        yield return moveTween.WaitForCompletion();
    }
}
