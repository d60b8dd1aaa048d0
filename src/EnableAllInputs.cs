/*
 * Turns every input on or off through InputManager.
 */
using UnityEngine;

public class EnableAllInputs : MonoBehaviour
{
    public void EnableAll(bool enable)
    {
        InputManager.EnableAll(enable);
    }
}
