/*
 * Gives every attached entry of a UIGrid explicit navigation links to the nearest attached entry
 * up, down, left and right. The whole grid is rebuilt on Awake and on every attachment event. With
 * a gamepad active and _selectFirstAttachment set, the first Selectable attachment is selected
 * once. FindAttachedEntryInDirection finds each neighbor by walking past empty cells and probing
 * sideways, and SetNavigation writes each link.
 */
using UnityEngine;
using UnityEngine.UI;
using Peldedex.Logs;
using UnityEngine.EventSystems;

[RequireComponent(typeof(UIGrid))]
public class UIGridNavigation : MonoBehaviour
{
    private UIGrid _grid;
    /// <summary>
    /// When this is off, nothing is selected automatically and only the links are built.
    /// </summary>
    [SerializeField] private bool _selectFirstAttachment = true;
    /// <summary>
    /// This is never reset, so rebuilds auto-select at most once; OnEnable selects slot 0 whatever
    /// its value.
    /// </summary>
    private bool _selectedFirst = false;

    private void Awake()
    {
        _grid = GetComponent<UIGrid>();
        _grid.OnGridEntryAttached += UpdateEntireGrid;

        // Builds links for entries that were attached before the subscription above.
        UpdateEntireGrid();
    }

    private void OnEnable()
    {
        if (_selectFirstAttachment && InputDeviceManager.ActiveDeviceType == EDeviceType.Gamepad)
        {
            // Only slot 0 is considered here; if it holds no attachment, nothing is selected.
            Transform firstAttachedTransform = _grid.GetTransformForId(0);
            GridEntry firstAttachedEntry = firstAttachedTransform.GetComponent<GridEntry>();

            if (firstAttachedEntry.Attached == true)
            {
                // Setting the flag stops the next grid update from selecting again after the slot-0
                // attachment is selected here.
                _selectedFirst = true;
                EventSystem.current.SetSelectedGameObject(firstAttachedEntry.Attachment.gameObject);
            }
        }
    }

    private void OnDestroy()
    {
        _grid.OnGridEntryAttached -= UpdateEntireGrid;
    }

    private void UpdateEntireGrid()
    {
        // Every slot is visited, so one attachment relinks all entries, including neighbors whose
        // nearest entry may now be the new one.
        for (int i = 0; i < _grid.Size; ++i)
        {
            Transform gotTransform = _grid.GetTransformForId(i);
            GridEntry entry = gotTransform.GetComponent<GridEntry>();

            if (entry.Attached == true)
            {
                UpdateNavigationForEntry(entry, entry.Attachment.transform, _grid.GetPositionForTransform(gotTransform));
            }
        }
    }

    /// <summary>
    /// Matches the attachment event's signature; its arguments are ignored and the full grid is
    /// rebuilt.
    /// </summary>
    private void UpdateEntireGrid(GridEntry entry, Transform attachee, Vector2Int gridPosition)
    {
        UpdateEntireGrid();
    }

    /// <summary>
    /// Sets up directional navigation based on grid location
    /// </summary>
    private void UpdateNavigationForEntry(GridEntry entry, Transform attachee, Vector2Int gridPosition)
    {
        Selectable attacheeSelectable = attachee.GetComponent<Selectable>();
        // An entry whose attachment has no Selectable gets no links and is never auto-selected.
        if (attacheeSelectable == null)
        {
            return;
        }

        // The first Selectable attachment reached in slot order during a rebuild is the one
        // selected.
        if (_selectFirstAttachment && _selectedFirst == false && InputDeviceManager.ActiveDeviceType == EDeviceType.Gamepad)
        {
            EventSystem.current.SetSelectedGameObject(attachee.gameObject);
            _selectedFirst = true;
        }

        // Navigation is a struct, so it is copied, changed and assigned back; the mode is set to
        // Explicit before any links are set.
        Navigation attacheeNavigation = attacheeSelectable.navigation;
        attacheeNavigation.mode = Navigation.Mode.Explicit;
        attacheeSelectable.navigation = attacheeNavigation;

        // Get up, down, left, right

        GridEntry upEntry = FindAttachedEntryInDirection(gridPosition, EDirection.Up);
        GridEntry downEntry = FindAttachedEntryInDirection(gridPosition, EDirection.Down);
        GridEntry leftEntry = FindAttachedEntryInDirection(gridPosition, EDirection.Left);
        GridEntry rightEntry = FindAttachedEntryInDirection(gridPosition, EDirection.Right);

        // Setup up
        if (upEntry != null)
        {
            // A neighbor without a Selectable, or a direction with no neighbor, is not written and
            // keeps whatever target the navigation already had.
            Selectable upSelectable = upEntry.Attachment.GetComponent<Selectable>();
            if (upSelectable != null)
            {
                SetNavigation(attacheeSelectable, upSelectable, EDirection.Up);
            }
        }

        // setup down
        if (downEntry != null)
        {
            Selectable downSelectable = downEntry.Attachment.GetComponent<Selectable>();
            if (downSelectable != null)
            {
                SetNavigation(attacheeSelectable, downSelectable, EDirection.Down);
            }
        }

        // setup left
        if (leftEntry != null)
        {
            Selectable leftSelectable = leftEntry.Attachment.GetComponent<Selectable>();
            if (leftSelectable != null)
            {
                SetNavigation(attacheeSelectable, leftSelectable, EDirection.Left);
            }
        }

        // setup right
        if (rightEntry != null)
        {
            Selectable rightSelectable = rightEntry.Attachment.GetComponent<Selectable>();
            if (rightSelectable != null)
            {
                SetNavigation(attacheeSelectable, rightSelectable, EDirection.Right);
            }
        }
    }

    /// <summary>
    /// Returns if an attached grid entry in a specific direction. Moves to next position if there is no attached entry
    /// </summary>
    private GridEntry FindAttachedEntryInDirection(Vector2Int gridPosition, EDirection direction, bool sideways = false)
    {
        Vector2Int toGet = UIGrid.GetGridSpaceDirectionVector(direction);
        GridEntry gotEntry = _grid.GetAttachedEntryInDirection(gridPosition, toGet);

        if (gotEntry == null)
        {
            // Failed to go to direction because we are at the end
            return null;
        }
        if (gotEntry.Attached == true)
        {
            return gotEntry;
        }
        else
        {
            // Move one over if we are not attached

            Vector2Int secondBestPosition = gridPosition + toGet;

            // In sideways mode, the search only keeps going straight along this direction until it
            // finds an attached entry or leaves the grid.
            if (sideways == true)
            {
                return FindAttachedEntryInDirection(secondBestPosition, direction, true);
            }
            else
            {
                // From the empty cell one step ahead, the search probes both perpendicular
                // directions: Left and Right when moving vertically, Up and Down when moving
                // horizontally.
                EDirection sideDirection1 = EDirection.None;
                EDirection sideDirection2 = EDirection.None;

                switch (direction)
                {
                    case EDirection.Up:
                    case EDirection.Down:
                        sideDirection1 = EDirection.Left;
                        sideDirection2 = EDirection.Right;
                        break;
                    case EDirection.Left:
                    case EDirection.Right:
                        sideDirection1 = EDirection.Up;
                        sideDirection2 = EDirection.Down;
                        break;
                }

                GridEntry sidewaysEntry1 = FindAttachedEntryInDirection(secondBestPosition, sideDirection1, true);
                GridEntry sidewaysEntry2 = FindAttachedEntryInDirection(secondBestPosition, sideDirection2, true);

                // If only one side finds an entry, that entry wins. If neither side does, the
                // search moves one more cell ahead and probes sideways again from there.
                if (sidewaysEntry1 != null && sidewaysEntry2 == null) return sidewaysEntry1;
                if (sidewaysEntry1 == null && sidewaysEntry2 != null) return sidewaysEntry2;
                if (sidewaysEntry1 == null && sidewaysEntry2 == null) return FindAttachedEntryInDirection(secondBestPosition, direction, false);

                // When both sides find an entry, the one with the smaller perpendicular offset
                // from this call's starting cell wins, and a tie goes to sidewaysEntry1 (Left or
                // Up).
                Vector2Int a = _grid.GetPositionForTransform(sidewaysEntry1.transform);
                Vector2Int b = _grid.GetPositionForTransform(sidewaysEntry2.transform);

                Vector2Int aDir = a - gridPosition;
                Vector2Int bDir = b - gridPosition;

                bool vertical = direction == EDirection.Up || direction == EDirection.Down;
                float aDot = vertical ? aDir.x : aDir.y;
                float bDot = vertical ? bDir.x : bDir.y;

                // Example, moving Up from column 2: a Left hit in column 1 gives aDot -1 and a
                // Right hit in column 5 gives bDot 3. Since |-1| > |3| is false, the Left entry is
                // returned.
                if (Mathf.Abs(aDot) > Mathf.Abs(bDot))
                {
                    return sidewaysEntry2;
                }
                else
                {
                    return sidewaysEntry1;
                }
            }
        }
    }

    /// <summary>
    /// Writes one direction's target on first. Only the link from first to second is set here;
    /// links out of second come from second's own pass.
    /// </summary>
    private void SetNavigation(Selectable first, Selectable second, EDirection direction)
    {
        Navigation attacheeNavigation = first.navigation;

        switch (direction)
        {
            case EDirection.Up:
                attacheeNavigation.selectOnUp = second;
                break;
            case EDirection.Down:
                attacheeNavigation.selectOnDown = second;
                break;
            case EDirection.Left:
                attacheeNavigation.selectOnLeft = second;
                break;
            case EDirection.Right:
                attacheeNavigation.selectOnRight = second;
                break;
        };

        first.navigation = attacheeNavigation;
    }
}
