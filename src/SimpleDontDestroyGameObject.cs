/*
 * Keeps this GameObject alive across scene loads as soon as it awakens.
 */
using UnityEngine;

public class SimpleDontDestroyGameObject : MonoBehaviour
{
    void Awake()
    {
        DontDestroyOnLoad(this.gameObject);
    }
}
