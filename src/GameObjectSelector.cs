/*
 * Keeps one current selectable per group id and tracks which group is active. Selection moves with
 * direction input, group-specific direction inputs and toggle inputs, and interact input is
 * forwarded to the active selectable. Register fills _currentGroupedSelection. _activeSelection
 * holds the active group id, empty when none, and _previousSelection remembers the last non-empty
 * one. Every selection change passes through ChangeActiveSelection, which deselects the old entry,
 * stores the new one and raises OnActiveSelectionChanged. A lock is set while a main-canvas window
 * is open and kept if a conversation is running when the last window closes. It blocks changes
 * except for selectables with LockBypass.
 */
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using Peldedex.Logs;
using UnityEngine;
using UnityEngine.InputSystem;

public class GameObjectSelector : MonoBehaviour
{
    public ActiveSelectionChangedEvent OnActiveSelectionChanged;
    
    [Header("Input Actions")]
    [SerializeField] private InputActionReference _interactInputAction;
    [SerializeField] private InputActionReference _moveInputAction;
    [Space(5)]
    [SerializeField] private SelectorGroupIdToInputOverrideDictionary _overrideInputActions;
    [SerializeField] private List<ToggleGroupInputActions> _toggleGroupInputActions;
    
    /// <summary>
    /// Maps group id to that group's current selectable. The value is replaced as selection moves
    /// within a group, so returning to a group restores its last pick.
    /// </summary>
    private Dictionary<string, GameObjectSelectable> _currentGroupedSelection = new Dictionary<string, GameObjectSelectable>();
    
    private string _activeSelection = string.Empty;
    private string _previousSelection = string.Empty;
    
    private bool _locked = false;
    private bool _ignoreOccupied;

    public GameObjectSelectable ActiveSelection => string.IsNullOrEmpty(_activeSelection) ? null : _currentGroupedSelection[_activeSelection];
    
    public void Register(string groupId, bool firstSelectedGroup, GameObjectSelectable selectable)
    {
        // A repeat registration keeps the first selectable and logs a warning, even when
        // firstSelectedGroup is set.
        if (_currentGroupedSelection.ContainsKey(groupId))
        {
            this.PostWarning("Group {0} was already registered", groupId);
            return;
        }
        
        _currentGroupedSelection.Add(groupId, selectable);
        
        if (firstSelectedGroup)
        {
            // Goes through the lock check, so while locked the group is stored but not selected
            // unless the selectable has LockBypass.
            ChangeActiveSelection(selectable);
        }
    }

    private void Start()
    {
        var uiWindowStack = UICanvas.GetCanvasWindowStack(ECanvasType.Main);
        uiWindowStack.OnWindowOpened += LockWhenWindowOpen;
        uiWindowStack.OnLastWindowClosed += UnlockWhenNoWindowOpen;

        LinkInputAction(_interactInputAction.action, InteractWithActiveSelectable);

        if (_moveInputAction != null && _moveInputAction.action != null)
        {
            _moveInputAction.action.performed += HandleMoveInput;
            _moveInputAction.action.Enable();
        }

        // Each override group gets four direction callbacks that first switch to that group. The
        // foreach variable is fresh per iteration, so each lambda captures its own key.
        foreach (var groupInputAction in _overrideInputActions)
        {
            groupInputAction.Value.SetupGroupCallbacks((context) =>
            {
                ActivateGroupAndMoveInDirection((string) groupInputAction.Key, EDirection.Left);
            }, (context) =>
            {
                ActivateGroupAndMoveInDirection((string) groupInputAction.Key, EDirection.Right);
            }, (context) =>
            {
                ActivateGroupAndMoveInDirection((string) groupInputAction.Key, EDirection.Up);
            }, (context) =>
            {
                ActivateGroupAndMoveInDirection((string) groupInputAction.Key, EDirection.Down);
            });
        }

        foreach (var toggleGroupInputAction in _toggleGroupInputActions)
        {
            toggleGroupInputAction.LinkActionCallback((context) =>
            {
                // GetNextActiveGroup returns null when the active group is not in that toggle
                // list, and SetGroupActive ignores null, so the toggle then does nothing.
                SetGroupActive(toggleGroupInputAction.GetNextActiveGroup(_activeSelection));
            });
        }
    }

    private void HandleMoveInput(InputAction.CallbackContext context)
    {
        // Both axes are handled in one callback. A diagonal of (0.7, -0.7) moves Right and then
        // Down, and a zero component moves nothing on that axis.
        var movementDirection = context.ReadValue<Vector2>();

        if (movementDirection.x > 0)
        {
            OnRightInput(context);
        }
        else if (movementDirection.x < 0)
        {
            OnLeftInput(context);
        }

        if (movementDirection.y > 0)
        {
            OnUpInput(context);
        }
        else if (movementDirection.y < 0)
        {
            OnDownInput(context);
        }
    }

    private void LinkInputAction(InputAction action, System.Action<InputAction.CallbackContext> callback)
    {
        if (action != null)
        {
            action.performed += callback;
            action.Enable();
        }
    }

    private void OnDestroy()
    {
        var uiWindowStack = UICanvas.GetCanvasWindowStack(ECanvasType.Main);
        if (uiWindowStack != null)
        {
            uiWindowStack.OnWindowOpened -= LockWhenWindowOpen;
            uiWindowStack.OnLastWindowClosed -= UnlockWhenNoWindowOpen;
        }

        // Unlinking removes the callback but leaves the action enabled.
        UnlinkInputAction(_interactInputAction.action, InteractWithActiveSelectable);

        if (_moveInputAction != null && _moveInputAction.action != null)
        {
            _moveInputAction.action.performed -= HandleMoveInput;
        }

        foreach (var groupInputAction in _overrideInputActions)
        {
            groupInputAction.Value.RemoveGroupCallbacks();
        }

        foreach (var toggleGroupInputAction in _toggleGroupInputActions)
        {
            toggleGroupInputAction.RemoveInputCallback();
        }
    }

    private void UnlinkInputAction(InputAction action, System.Action<InputAction.CallbackContext> callback)
    {
        if (action != null)
        {
            action.performed -= callback;
        }
    }
    
    private void OnLeftInput(InputAction.CallbackContext a)
    {
        ChangeSelectionInDirection(EDirection.Left);
    }

    private void OnRightInput(InputAction.CallbackContext a)
    {
        ChangeSelectionInDirection(EDirection.Right);
    }

    private void OnUpInput(InputAction.CallbackContext a)
    {
        ChangeSelectionInDirection(EDirection.Up);
    }

    private void OnDownInput(InputAction.CallbackContext a)
    {
        ChangeSelectionInDirection(EDirection.Down);
    }

    /// <summary>
    /// A failed swap (locked or unknown group) stops here. After a failed move, SetGroupActive
    /// reselects the group's current selectable once more.
    /// </summary>
    private void ActivateGroupAndMoveInDirection(string groupId, EDirection direction)
    {
        if(!SwapToActiveGroup(groupId))
        {
            return;
        }
        
        if (!ChangeSelectionInDirection(direction))
        {
            SetGroupActive(groupId);
        }
    }

    private bool ChangeSelectionInDirection(EDirection direction)
    {
        if (CheckLock(null))
        {
            return false;
        }

        // With no active group, movement resumes from the last non-empty group.
        if (string.IsNullOrEmpty(_activeSelection))
        {
            _activeSelection = _previousSelection;
        }
        
        // Blocks on Result to get the neighbour synchronously.
        var newlySelected = _currentGroupedSelection[_activeSelection].SelectDirection(direction, _ignoreOccupied, false, 0).Result;
        if (newlySelected == null)
        {
            // No neighbour in that direction: the group's current selectable is selected again, so
            // it stays highlighted after the fallback above.
            ChangeActiveSelection(_currentGroupedSelection[_activeSelection]);
            this.PostWarning("No movement possible in that direction");
            return false;
        }
        
        ChangeActiveSelection(newlySelected);
        return true;
    }

    /// <summary>
    /// Order matters. DeselectPrevious saves the old group into _previousSelection and empties
    /// _activeSelection, so the next SetPreviousSelection gets an empty string and changes nothing.
    /// Example: active "A" holding a1, then b2 of group "B" is chosen. a1 is deselected, previous
    /// becomes "A", active becomes "B", "B" maps to b2, and the event receives (a1, b2).
    /// </summary>
    private void ChangeActiveSelection(GameObjectSelectable newSelected)
    {
        if (CheckLock(newSelected))
        {
            return;
        }
        
        //Store start Group Reference
        var previousActive = DeselectPrevious();
        
        //Replace references to new Parent
        if (newSelected.GroupParent != null)
        {
            // A child selection also points its parent's group entry at the parent.
            _currentGroupedSelection[newSelected.GroupParent.GroupId] = newSelected.GroupParent;
        }

        SetPreviousSelection(_activeSelection);
        _activeSelection = newSelected.GroupId;
        
        SelectNewActive(previousActive, newSelected);
    }

    private void SelectNewActive(GameObjectSelectable previousActive, GameObjectSelectable newSelected)
    {
        _currentGroupedSelection[_activeSelection] = newSelected;
        newSelected.Select();

        OnActiveSelectionChanged?.Invoke(previousActive, _currentGroupedSelection[_activeSelection]);
    }

    /// <summary>
    /// Leaves no active group, but the previous group stays remembered for later movement.
    /// </summary>
    public GameObjectSelectable DeselectPrevious()
    {
        GameObjectSelectable previousActive = null;
        if (!string.IsNullOrEmpty(_activeSelection) && _currentGroupedSelection.ContainsKey(_activeSelection))
        {
            previousActive = _currentGroupedSelection[_activeSelection];
            previousActive.Deselect(true);
        }

        SetPreviousSelection(_activeSelection);
        _activeSelection = string.Empty;
        return previousActive;
    }

    /// <summary>
    /// Sets the active id without selecting anything or raising the event, so the caller must
    /// follow with a selection.
    /// </summary>
    private bool SwapToActiveGroup(string groupId)
    {
        if (CheckLock(null))
        {
            return false;
        }

        if (!_currentGroupedSelection.ContainsKey(groupId))
        {
            return false;
        }

        DeselectPrevious();
        SetPreviousSelection(_activeSelection);
        _activeSelection = groupId;
        return true;
    }

    public void SetGroupActive(string groupId)
    {
        if (CheckLock(null))
        {
            return;
        }

        if (string.IsNullOrEmpty(groupId))
        {
            return;
        }
        
        // The id must be registered; the indexer throws KeyNotFoundException otherwise.
        ChangeActiveSelection(_currentGroupedSelection[groupId]);
    }

    public void SetSelected(GameObjectSelectable selected)
    {
        if (CheckLock(selected))
        {
            return;
        }

        // Picking the selectable that is already current calls Select again, with no deselect and
        // no event.
        if (selected.GroupId == _activeSelection && _currentGroupedSelection[_activeSelection] == selected)
        {
            selected.Select();
            return;
        }
        
        ChangeActiveSelection(selected);
    }

    private void InteractWithActiveSelectable(InputAction.CallbackContext callbackContext)
    {
        // Passes null to the lock check, so no selectable can bypass the lock for interaction.
        if (string.IsNullOrEmpty(_activeSelection) || CheckLock(null))
        {
            return;
        }
     
        _currentGroupedSelection[_activeSelection].Interact();
    }

    /// <summary>
    /// Empty values are ignored, so once any group has been active this always holds a real id.
    /// </summary>
    private void SetPreviousSelection(string value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            _previousSelection = value;
        }
    }

    private void LockWhenWindowOpen(UIWindow openedWindow)
    {
        Lock(true);
    }

    private void UnlockWhenNoWindowOpen(UIWindow closedWindow)
    {
        // Stays locked while a conversation runs. With no DialogueManager instance it unlocks.
        var conversationActive = DialogueManager.Instance ? DialogueManager.Instance.IsConversationActive : false;
        Lock(conversationActive);
    }

    public void Lock(bool locked)
    {
        _locked = locked;
    }

    /// <summary>
    /// Returns true only when locked and the selectable is null or lacks LockBypass.
    /// </summary>
    public bool CheckLock(GameObjectSelectable executingSelectable)
    {
        if (_locked)
        {
            if (executingSelectable != null && executingSelectable.LockBypass)
            {
                return false;    
            }
            
            return true;
        }

        return false;
    }

    public void SetIgnoreOccupied(bool ignore)
    {
        _ignoreOccupied = ignore;
    }

    public delegate void ActiveSelectionChangedEvent(GameObjectSelectable previousActiveSelectable, GameObjectSelectable newActiveSelectable);
}
