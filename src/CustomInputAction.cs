/*
 * Serializable pair of an action map and an action, both as enums, naming one input action that
 * InputManager resolves, enables or disables.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;

[System.Serializable]
public struct CustomInputAction
{
    public EInputActionMap ActionMap;
    public EInputAction InputActionEnum;

    /// <summary>
    /// Lazily cached on first lookup; since this is a struct, each copy keeps its own cache.
    /// </summary>
    InputActionReference _inputActionReference;
    public InputActionReference GetActionReference()
    {
        if (_inputActionReference == null)
        {
            _inputActionReference = InputManager.GetActionReference(ActionMap, InputActionEnum);
        }

        return _inputActionReference;
    }

    public void Enable(bool enable)
    {
        InputManager.EnableInputAction(enable, ActionMap, InputActionEnum);
    }

    public bool IsValid()
    {
        // Both enums must be set; either one left at Invalid makes the whole action invalid.
        if (ActionMap == EInputActionMap.Invalid || InputActionEnum == EInputAction.Invalid)
        {
            return false;
        }

        return true;
    }
}
