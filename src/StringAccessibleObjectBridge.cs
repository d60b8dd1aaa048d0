/*
 * Maps string identifiers to scene objects through a serialized dictionary, so other components
 * can look up objects by name.
 */
using Peldedex.Logs;
using UnityEngine;

public class StringAccessibleObjectBridge : MonoBehaviour
{
    [SerializeField] private StringToGameObjectDictionary _bridgedObjects;
    public StringToGameObjectDictionary BridgedObjects => _bridgedObjects;

    public GameObject GetObjectByIdentifier(string identifier)
    {
        // An unknown identifier logs a warning and returns null instead of throwing.
        if (_bridgedObjects.ContainsKey(identifier))
        {
            return _bridgedObjects[identifier];
        }
        
        this.PostWarning("Attempted to get object by identifier {0} on bridge {1}, but identifier was not found in dictionary!", identifier, gameObject.name);
        return null;
    }
}
