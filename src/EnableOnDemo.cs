/*
 * Deactivates its own GameObject as soon as it wakes.
 */
using UnityEngine;

public class EnableOnDemo : MonoBehaviour
{
    private void Awake()
    {
        gameObject.SetActive(false);
    }
}
