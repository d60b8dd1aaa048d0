/*
 * Exposes its section's four events, for early entry, entry, leaving and completion, as inspector
 * UnityEvents. Each handler only forwards to its UnityEvent. The subscriptions are made in Awake
 * and removed in OnDestroy, so the events fire only while this component exists.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(TutorialSection))]
public class TutorialUnityEvent : MonoBehaviour
{
    [HideInInspector, SerializeField] private TutorialSection _linkedSection = null;

    /// <summary>
    /// The handlers use null-conditional calls, so an unassigned event is skipped.
    /// </summary>
    [SerializeField] private UnityEvent _sectionEnteredEarly = null;
    [SerializeField] private UnityEvent _sectionEntered = null;
    [SerializeField] private UnityEvent _sectionLeft = null;
    [SerializeField] private UnityEvent _sectionCompleted = null;

    private void Awake()
    {
        _linkedSection.OnSectionEarlyEntered += ThrowEarlyEvent;
        _linkedSection.OnSectionEntered += ThrowEnteredEvent;
        _linkedSection.OnSectionLeft += ThrowLeftEvent;
        _linkedSection.OnSectionCompleted += ThrowCompletedEvent;
    }

    private void OnDestroy()
    {
        _linkedSection.OnSectionEarlyEntered -= ThrowEarlyEvent;
        _linkedSection.OnSectionEntered -= ThrowEnteredEvent;
        _linkedSection.OnSectionLeft -= ThrowLeftEvent;
        _linkedSection.OnSectionCompleted -= ThrowCompletedEvent;
    }

    private void ThrowEarlyEvent()
    {
        _sectionEnteredEarly?.Invoke();
    }

    private void ThrowEnteredEvent()
    {
        _sectionEntered?.Invoke();
    }

    private void ThrowLeftEvent()
    {
        _sectionLeft?.Invoke();
    }

    private void ThrowCompletedEvent()
    {
        _sectionCompleted?.Invoke();
    }
}
