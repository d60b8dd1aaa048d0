using System.Collections.Generic;
using UnityEngine;
using Peldedex.Logs;
using UnityEngine.Events;

/// <summary>
/// Pairs the drag and occupier components of one object. It is valid only when both exist, and a
/// null object gives an invalid, empty attachment.
/// </summary>
public struct SelectableSlotAttachment
{
    public bool Valid;
    public CursorDraggable Drag;
    public GameObjectSelectableOccupier Occupier;

    public SelectableSlotAttachment(GameObject occupierObject)
    {
        if (occupierObject == null)
        {
            Drag = null;
            Occupier = null;
            Valid = false;
            return;
        }

        Drag = occupierObject.GetComponent<CursorDraggable>();
        Occupier = occupierObject.GetComponent<GameObjectSelectableOccupier>();
        Valid = Drag != null && Occupier != null;
    }
}

/// <summary>
/// Fills its slots in list order with draggable occupiers released inside its 2D trigger.
/// </summary>
public class SelectableSlotAssigner : MonoBehaviour
{
    [SerializeField]
    private List<GameObjectSelectable> _slots = new List<GameObjectSelectable>();

    [SerializeField]
    private UnityEvent<GameObjectSelectableOccupier, GameObjectSelectable> _onSlotFilled;
    [SerializeField]
    private UnityEvent<GameObjectSelectableOccupier, GameObjectSelectable> _onSlotEmptied;
    public UnityEvent OnOccupierAccepted;
    public UnityEvent OnAcceptedOccupierLeft;

    private readonly List<GameObject> _acceptedAssignees = new List<GameObject>();

    private void Start()
    {
        foreach (var slot in _slots)
        {
            slot.OnOccupyChanged.AddListener(ThrowEmptiedEvent);
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        ListenToMouseDragRelease(collision.gameObject);
    }
    private void OnTriggerExit2D(Collider2D collision)
    {
        StopListenToMouseDragRelease(collision.gameObject);
    }

    public void ListenToMouseDragRelease(GameObject assignee)
    {
        // The object is rejected when it lacks either component or every slot is already occupied.
        if (!ValidateOccupier(assignee, out var attachment))
        {
            return;
        }

        var dragComponent = assignee.GetComponent<CursorDraggable>();
        // Pushed so that releasing the drag inside the trigger assigns a slot. The Pop on exit
        // must balance this push.
        dragComponent.OnDragStoppedStack.Push(AssignToNextSlot);
        _acceptedAssignees.Add(assignee);
        OnOccupierAccepted?.Invoke();
    }
    private void StopListenToMouseDragRelease(GameObject assignee)
    {
        // Only an occupier that was accepted on entry is popped, whatever the slots hold now.
        if (!_acceptedAssignees.Remove(assignee))
        {
            return;
        }
        var dragComponent = assignee.GetComponent<CursorDraggable>();
        // This pops the top entry, which is this assigner's only if nothing else pushed after
        // entry.
        dragComponent.OnDragStoppedStack.Pop();
        OnAcceptedOccupierLeft?.Invoke();
    }

    private void AssignToNextSlot(GameObject assignee)
    {
        bool success = false;
        // The first free slot in list order wins. With no free slot nothing connects and only a
        // warning is logged.
        foreach (GameObjectSelectable slot in _slots)
        {
            if (!slot.IsOccupied)
            {
                success = true;
                var occupier = assignee.GetComponent<GameObjectSelectableOccupier>();
                occupier.Connect(slot);
                _onSlotFilled?.Invoke(occupier, slot);
                break;
            }
        }
        if (!success)
        {
            this.PostWarning("We were unable to assign the occupier to a new slot, might cause unexpected behaviour");
        }
    }

    protected virtual bool ValidateOccupier(GameObject assignee, out SelectableSlotAttachment slotOccupier)
    {
        slotOccupier = new SelectableSlotAttachment(assignee);
        return slotOccupier.Valid && !IsFilled();
    }

    /// <summary>
    /// Pairs are not this assigner's exclusive reality, this group of objects is used by other components in the game. This function doesn't belong here really.
    /// </summary>
    public GameObjectSelectable GetFirstOccupiedSlot(out int id)
    {
        return GetNextOccupiedSlot(0, out id);
    }
    /// <summary>
    /// Pairs are not this assigner's exclusive reality, this group of objects is used by other components in the game. This function doesn't belong here really.
    /// </summary>
    public GameObjectSelectable GetNextOccupiedSlot(int startId, out int foundId)
    {
        int count = _slots.Count;
        // The scan includes startId, so pass foundId + 1 for the next one. For example, with slots
        // 1 and 3 occupied: 0 gives 1, 2 gives 3, and 4 gives null with -1.
        for (int i = startId; i < count; i++)
        {
            if (_slots[i].IsOccupied)
            {
                foundId = i;
                return _slots[i];
            }
        }
        foundId = -1;
        return null;
    }

    /// <summary>
    /// This assigner only assigns slots, it doesn't remove anything, any consequences of that are yours to manage. Listen to the event! We do that for you!
    /// </summary>
    /// <param name="added"></param>
    private void ThrowEmptiedEvent(bool added)
    {
        if (!added)
        {
            // Both arguments are null, so listeners learn only that some slot emptied, not which.
            _onSlotEmptied?.Invoke(null, null);
        }
    }

    public bool IsFilled()
    {
        foreach (GameObjectSelectable slot in _slots)
        {
            if (!slot.IsOccupied)
            {
                return false;
            }
        }
        // An empty slot list counts as filled, so no occupier is accepted.
        return true;
    }

    public void ClearSlots()
    {
        foreach (var slot in _slots)
        {
            if (slot.IsOccupied)
            {
                //the object that occupies the slot (not the slot itself)
                //if this is a mistake, review why this is necesary first.
                Destroy(slot.GetComponentInChildren<GameObjectSelectableOccupier>().gameObject);
                // Destroy only takes effect at the end of the frame, so the slot is freed here
                // directly. This also raises _onSlotEmptied through the listener.
                slot.Occupy(false);
            }
        }
    }
}
