/*
 * When its tutorial section is entered, destroys every MonoBehaviour in the configured list and
 * then itself, so this runs only once.
 */
using System.Collections.Generic;
using Peldedex.Logs;
using UnityEngine;

[RequireComponent(typeof(TutorialSection))]
public class DestroyScriptsOnTutorialEnter : MonoBehaviour
{
    [SerializeField] private List<MonoBehaviour> _scriptsToDestroy;
    [HideInInspector, SerializeField] private TutorialSection _linkedSection;

    private void Awake()
    {
        _linkedSection.OnSectionEntered += DestroyScripts;
    }
    
    private void OnDestroy()
    {
        _linkedSection.OnSectionEntered -= DestroyScripts;
    }

    private void DestroyScripts()
    {
        foreach (MonoBehaviour behaviour in _scriptsToDestroy)
        {
            // Null entries, such as unassigned or already destroyed references, are logged and
            // skipped rather than ending the loop.
            if (behaviour == null)
            {
                this.PostWarning("Found null behaviour when trying to destroy scripts on {0}", gameObject.name);
                continue;
            }
            
            Destroy(behaviour);
        }
        Destroy(this);
    }
}
