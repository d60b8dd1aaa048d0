/*
 * Enables or disables each configured custom input action in turn.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnableSpecificInput : MonoBehaviour
{
    /// <summary>
    /// Each entry is handed to InputManager through its own Enable call.
    /// </summary>
    [SerializeField] List<CustomInputAction> _specificInputAction = new List<CustomInputAction>();

    public void EnableInputActions(bool enable)
    {
        foreach(CustomInputAction inputAction in _specificInputAction)
        {
            inputAction.Enable(enable);
        }
    }
}
