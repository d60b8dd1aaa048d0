/*
 * Models one navigable slot in a directional UI, with links to neighbours in four directions,
 * occupied and interactable flags, and UnityEvents that report state. Start sets the initial
 * occupation, either its own or the group parent's (in which case it keeps following the parent),
 * then registers a first-in-group slot with the selector and builds the direction lookup.
 * SelectDirection walks the neighbour links to find the next occupied slot. Select, Deselect and
 * Interact pick which event to raise from the current flags.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class GameObjectSelectable : MonoBehaviour
{
	[HeaderAttribute("Group Settings")]
	[SerializeField]
	[SelectorGroupAttribute]
	private string _groupId = string.Empty;
	[SerializeField]
	private GameObjectSelectable _groupParent;
    [SerializeField]
    private bool _followParentOccupation;
    [SerializeField]
	private bool _firstSelectedInGroup;
	[SerializeField]
	private bool _firstSelectedGroup;

    [SerializeField]
    private GameObjectSelector _gameObjectSelector;

    public string GroupId { get { return _groupId; } }
    public GameObjectSelectable GroupParent { get { return _groupParent; } }

	/// <summary>
	/// Filled once in Start from the four serialized neighbour fields and empty until then, which
	/// is why GetSelectableInDirection can fall back to those fields.
	/// </summary>
	private Dictionary<EDirection, GameObjectSelectable> _selectableInDirections = new Dictionary<EDirection, GameObjectSelectable>();
    [HeaderAttribute("Navigation")]
	[SerializeField]
	private GameObjectSelectable _left;
    [SerializeField]
    private GameObjectSelectable _right;
	[SerializeField]
	private GameObjectSelectable _up;
	[SerializeField]
	private GameObjectSelectable _down;

    [SpaceAttribute(5)]
    [SerializeField]
    private bool _lockBypass;
    public bool LockBypass { get { return _lockBypass; } }

    [HeaderAttribute("Occupation")]
	[SerializeField]
	private bool _isOccupied;
    public bool IsOccupied { get { return _isOccupied; } }
    [SerializeField]
    private bool _isInteractable = true;
	public bool IsInteractable { get { return _isInteractable; } }

	[SpaceAttribute(5)]
    [HeaderAttribute("Events")]
    public UnityEvent<bool> OnSelectionChanged;
    public UnityEvent<bool> OnSelectionChangedNonInteractable;
    public UnityEvent<bool> OnSelectionWhileUnoccupiedChanged;
    public UnityEvent<bool> OnOccupyChanged;
    public UnityEvent<bool> OnInteractableChanged;
    public UnityEvent OnInteract;

    private void Start()
    {
        // When following the parent, this slot takes the parent's current occupation and then
        // tracks every later change through the parent's OnOccupyChanged, which the parent's
        // Occupy raises.
        if(_followParentOccupation)
        {
            _groupParent.OnOccupyChanged.AddListener(Occupy);
            Occupy(_groupParent._isOccupied);
        }
        else
        {
			Occupy(_isOccupied);
		}

        if(_firstSelectedInGroup)
        {
            _gameObjectSelector.Register(_groupId, _firstSelectedGroup, this);
        }

        BuildSelectableNavigationDictionary();
    }

    private void OnDestroy()
    {
        if(_groupParent)
        {
            _groupParent.OnOccupyChanged.RemoveListener(Occupy);
		}
    }

    private void BuildSelectableNavigationDictionary()
    {
        _selectableInDirections.Add(EDirection.Left, _left);
        _selectableInDirections.Add(EDirection.Right, _right);
        _selectableInDirections.Add(EDirection.Up, _up);
        _selectableInDirections.Add(EDirection.Down, _down);
    }

	/// <summary>
	/// Exactly one event fires per call. An unoccupied slot raises
	/// OnSelectionWhileUnoccupiedChanged whatever its interactability; otherwise the interactable
	/// flag picks between the other two events.
	/// </summary>
	public void Select()
	{
        if (!_isOccupied)
        {
			OnSelectionWhileUnoccupiedChanged?.Invoke(true);
			return;
		}

        if (_isInteractable)
        {
            OnSelectionChanged?.Invoke(true);
            return;
		}
        
        OnSelectionChangedNonInteractable?.Invoke(true);
    }

    /// <summary>
    /// Mirrors Select with false. Passing force makes an unoccupied slot skip the unoccupied event
    /// and raise one of the occupied-slot events instead.
    /// </summary>
    public void Deselect(bool force = false)
    {
        if (!_isOccupied && !force)
        {
            OnSelectionWhileUnoccupiedChanged?.Invoke(false);
            return;
        }

        if (_isInteractable)
        {
			OnSelectionChanged?.Invoke(false);
			return;
		}

		OnSelectionChangedNonInteractable?.Invoke(false);
	}

	/// <summary>
	/// Finds the nearest occupied slot in a direction. A missing neighbour ends the search with a
	/// null Result. An occupied neighbour, or any neighbour when ignoreOccupied is set, is returned
	/// directly. A sideways search keeps stepping the same way, adding one to Depth per step.
	/// Otherwise the unoccupied neighbour is probed perpendicularly both ways, and if both probes
	/// fail the search continues past it at the same depth.
	/// </summary>
	public DirectionSelectableResult SelectDirection(EDirection direction, bool ignoreOccupied, bool isSideways = false, int currentDepth = 0)
	{
		if(_selectableInDirections[direction] == null)
		{
			return new DirectionSelectableResult(currentDepth, null);
		}

		if (_selectableInDirections[direction]._isOccupied || ignoreOccupied)
		{
			return new DirectionSelectableResult(currentDepth, _selectableInDirections[direction]);
		}

		if(isSideways)
		{
			return _selectableInDirections[direction].SelectDirection(direction, ignoreOccupied, true, currentDepth + 1);
		}

		DirectionSelectableResult leftOrUpResult = new DirectionSelectableResult();
		DirectionSelectableResult rightOrDownResult = new DirectionSelectableResult();

        // Example: moving Right onto an empty slot walks that slot's Up and Down chains, and an
        // occupied slot directly above it comes back with depth currentDepth + 1.
        switch (direction)
        {
			case EDirection.Right:
			case EDirection.Left:
				leftOrUpResult = _selectableInDirections[direction].SelectDirection(EDirection.Up, ignoreOccupied, true, currentDepth + 1);
				rightOrDownResult = _selectableInDirections[direction].SelectDirection(EDirection.Down, ignoreOccupied, true, currentDepth + 1);
				break;
			case EDirection.Up:
			case EDirection.Down:
				leftOrUpResult = _selectableInDirections[direction].SelectDirection(EDirection.Left, ignoreOccupied, true, currentDepth + 1);
				rightOrDownResult = _selectableInDirections[direction].SelectDirection(EDirection.Right, ignoreOccupied, true, currentDepth + 1);
				break;
		}

		if (leftOrUpResult.Result == null && rightOrDownResult.Result == null)
        {
            return _selectableInDirections[direction].SelectDirection(direction, ignoreOccupied, false, currentDepth);
        }
        else if (leftOrUpResult.Result != null && rightOrDownResult.Result == null)
        {
			return leftOrUpResult;
		}
        else if (rightOrDownResult.Result != null && leftOrUpResult.Result == null)
        {
			return rightOrDownResult;
		}
        else
        {
            // When both probes hit, the shallower result wins, and on equal depth the up or left
            // one is kept. For example, up at depth 2 and down at depth 1 returns the down result.
            return leftOrUpResult.Depth > rightOrDownResult.Depth ? rightOrDownResult : leftOrUpResult;
        }
	}

    /// <summary>
    /// Raises OnOccupyChanged on every call, even when the value is unchanged, so following
    /// children are updated each time.
    /// </summary>
    public void Occupy(bool occupation)
    {
        _isOccupied = occupation;
        OnOccupyChanged?.Invoke(occupation);
	}

    /// <summary>
    /// Only occupation gates interaction; the interactable flag is not checked here.
    /// </summary>
    public void Interact()
    {
        if (!_isOccupied)
            return;

		OnInteract?.Invoke();
	}

    /// <summary>
    /// Unlike Occupy, this returns early on an unchanged value, so OnInteractableChanged fires only
    /// on real changes.
    /// </summary>
    public void SetInteractable(bool interactable)
    {
        if (_isInteractable == interactable)
            return;

		_isInteractable = interactable;
		OnInteractableChanged?.Invoke(interactable);
	}

    /// <summary>
    /// Before Start has built the lookup, the serialized neighbour fields are read directly, so
    /// callers still get neighbours at that point.
    /// </summary>
    public GameObjectSelectable GetSelectableInDirection(EDirection dir)
    {
        if(_selectableInDirections.ContainsKey(dir))
        {
            return _selectableInDirections[dir];
        }

        switch(dir)
        {
            case EDirection.Right:
				return _right;
			case EDirection.Left:
				return _left;
			case EDirection.Up:
				return _up;
			case EDirection.Down:
				return _down;
		}

        return null;
    }

    /// <summary>
    /// Pairs a found slot with the number of sideways steps taken to reach it; a null Result means
    /// nothing was found.
    /// </summary>
    public struct DirectionSelectableResult
    {
        public int Depth;
        public GameObjectSelectable Result;

        public DirectionSelectableResult(int depth, GameObjectSelectable result)
        {
            Depth = depth;
            Result = result;
        }
    }
}
