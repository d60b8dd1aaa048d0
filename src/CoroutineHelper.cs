/*
 * Keeps this component's object alive across scene loads and does nothing else.
 */
using UnityEngine;

public class CoroutineHelper : MonoBehaviour
{
    private void Awake()
    {
        DontDestroyOnLoad(this);
    }
}
