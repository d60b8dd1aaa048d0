/*
 * Holds four optional direction input references for one selector group and subscribes
 * caller-supplied callbacks to their performed phase. SetupGroupCallbacks records each subscribed
 * action with its callback. RemoveGroupCallbacks then unsubscribes exactly those and clears the
 * record. The properties expose the actions, or null for unset references.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

[Serializable]
public class GroupInputActions
{
    [SerializeField] private InputActionReference _leftInput;
    [SerializeField] private InputActionReference _rightInput;
    [SerializeField] private InputActionReference _upInput;
    [SerializeField] private InputActionReference _downInput;
    
    private Dictionary<InputAction, Action<InputAction.CallbackContext>> _directionalInputCallbacks;

    public InputAction LeftInput => _leftInput ? _leftInput.action : null;
    public InputAction RightInput => _rightInput ? _rightInput.action : null;
    public InputAction UpInput => _upInput ? _upInput.action : null;
    public InputAction DownInput => _downInput ? _downInput.action : null;

    public void SetupGroupCallbacks(Action<InputAction.CallbackContext> leftCallback, 
        Action<InputAction.CallbackContext> rightCallback,
        Action<InputAction.CallbackContext> upCallback,
        Action<InputAction.CallbackContext> downCallback)
    {
        // The record is rebuilt on every setup.
        _directionalInputCallbacks = new Dictionary<InputAction, Action<InputAction.CallbackContext>>();
        AddCallback(_leftInput, leftCallback);
        AddCallback(_rightInput, rightCallback);
        AddCallback(_upInput, upCallback);
        AddCallback(_downInput, downCallback);
    }

    private void AddCallback(InputActionReference input, Action<InputAction.CallbackContext> callback)
    {
        // Unset directions are skipped and get no callback.
        if (input == null)
        {
            return;
        }
        
        input.action.performed += callback;
        // The reference converts implicitly to its InputAction, so the key is the action
        // subscribed above. Using one reference for two directions makes the second Add throw on
        // the duplicate key.
        _directionalInputCallbacks.Add(input, callback);
        input.action.Enable();
    }
    
    public void RemoveGroupCallbacks()
    {
        if (_directionalInputCallbacks is null)
        {
            return;
        }

        foreach (var actionCallback in _directionalInputCallbacks)
        {
            actionCallback.Key.performed -= actionCallback.Value;
        }
        // Unsubscribes only; the actions stay enabled.
        _directionalInputCallbacks.Clear();
    }
}
