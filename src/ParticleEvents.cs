/*
 * Watches a particle system and raises OnParticleSystemDied once, after the system has first been
 * alive and then stops being alive. If no system is assigned, it uses the one on the same
 * GameObject.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class ParticleEvents : MonoBehaviour
{
    [SerializeField] private ParticleSystem _linkedSystem = null;

    /// <summary>
    /// Event called when the linked <see cref="ParticleSystem"/> dies and isn't looping anymore.
    /// </summary>
    public UnityAction<ParticleEvents> OnParticleSystemDied { get; set; } = null;

    private void Awake()
    {
        if (_linkedSystem == null)
        {
            _linkedSystem = GetComponent<ParticleSystem>();
        }
        
        StartCoroutine(WaitUntilSystemDied());
    }

    private IEnumerator WaitUntilSystemDied()
    {
        // Waiting for the system to be alive first means one that has not started by Awake is not
        // reported dead at once.
        yield return new WaitUntil(() => _linkedSystem.IsAlive());
        yield return new WaitWhile(() => _linkedSystem.IsAlive());

        OnParticleSystemDied?.Invoke(this);
    }

    public ParticleSystem GetLinkedSystem()
    {
        return _linkedSystem;
    }
}
