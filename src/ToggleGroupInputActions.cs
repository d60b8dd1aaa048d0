/*
 * Cycles through an ordered list of group ids on one toggle input. It returns the id after the
 * given one and wraps to the start. The callback given to LinkActionCallback is stored so that
 * RemoveInputCallback can unsubscribe it, and removal also disables the action.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

[Serializable]
public class ToggleGroupInputActions
{
    [SerializeField] [SelectorGroup] private List<string> _groups = new List<string>();
    
    [SerializeField] private InputActionReference _toggleInput;
    private int _activeIndex = 0;
    private Action<InputAction.CallbackContext> _inputCallback;
    
    public string ActiveGroup => _groups[_activeIndex];
    public InputAction Input => _toggleInput ? _toggleInput.action : null;

    /// <summary>
    /// Example: groups [A, B, C] and current C. The index goes 2 to 3, wraps to 0 and A is
    /// returned. An id not in the list returns null and leaves _activeIndex unchanged. For
    /// duplicate ids, IndexOf uses the first match.
    /// </summary>
    public string GetNextActiveGroup(string currentActiveGroup)
    {
        if (!_groups.Contains(currentActiveGroup))
        {
            return null;
        }

        var currentIndex = _groups.IndexOf(currentActiveGroup);
        currentIndex++;
        if (currentIndex >= _groups.Count)
        {
            currentIndex = 0;
        }

        _activeIndex = currentIndex;

        return ActiveGroup;
    }

    public void LinkActionCallback(Action<InputAction.CallbackContext> callback)
    {
        Input.performed += callback;
        _inputCallback = callback;
        Input.Enable();
    }
    
    public void RemoveInputCallback()
    {
        // Unlike GroupInputActions, this also disables the action.
        Input.performed -= _inputCallback;
        _inputCallback = null;
        Input.Disable();
    }
}
