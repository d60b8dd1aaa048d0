/*
 * Runs its load steps in list order, waiting for each step's Load coroutine before starting the
 * next, between a before-load event and a load-completed event. Start runs it when _fireOnStart is
 * set, and Load can start it again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class LoadSequencer : MonoBehaviour
{
    [SerializeField]
    [RequireInterface(typeof(IHasLoadSequence))]
    private List<Object> _loadSequences;
    [SerializeField]
    private UnityEvent _onBeforeLoad;
    [SerializeField]
    private UnityEvent _onLoadCompleted;

    [SerializeField]
    private bool _fireOnStart = true;

    private IEnumerator Start()
    {
        if (_fireOnStart)
        {
            yield return LoadSequence();
        }
    }

    public void Load()
    {
        StartCoroutine(LoadSequence());
    }

    protected virtual IEnumerator LoadSequence()
    {
        _onBeforeLoad?.Invoke();
        
        // The foreach casts each entry, so every entry in the list must implement
        // IHasLoadSequence.
        foreach (IHasLoadSequence sequence in _loadSequences)
        {
            yield return sequence.Load();
        }
        
        _onLoadCompleted?.Invoke();
    }
}
