using Peldedex;
using Peldedex.Logs;
using UnityEngine;

/// <summary>
/// Grid addressed from a bottom-left entry by following Right then Up links; positions run from 0
/// to the maximum inclusive on each axis.
/// </summary>
public class GameObjectSelectableGrid : MonoBehaviour
{
    [SerializeField]
    private Vector2Int _maxGridPosition = Vector2Int.zero;
    [SerializeField]
    private GameObjectSelectable _bottomLeftEntry;

    public Vector2Int GetPositionForSelectable(GameObjectSelectable selectable)
    {
        SelectableGridEntry gridEntry = selectable.GetComponent<SelectableGridEntry>();
        if (gridEntry != null)
        {
            return gridEntry.Position;
        }

		this.PostWarning("No grid entry found, this selectable might not be part of a grid");
		return Vector2Int.zero;
    }

    public Vector2Int GenerateRandomGridPosition()
    {
        return new Vector2Int()
        {
            x = Random.Range(0, _maxGridPosition.x + 1),
            y = Random.Range(0, _maxGridPosition.y + 1)
        };
    }

    /// <summary>
    /// Gets the next position, as in order of positions on the grid, meaning a bottom to top grid sort.
    /// This wraps back to 0 when it exceeds the maximum
    /// </summary>
    /// <param name="position">The current position</param>
    public Vector2Int GetNextPosition(Vector2Int position)
    {
        // Walks row by row; with a maximum of (2,1), (2,0) becomes (0,1) and (2,1) becomes (0,0).
        position.x++;

        if (position.x > _maxGridPosition.x)
        {
            position.x = 0;
            position.y++;

            if (position.y > _maxGridPosition.y)
                position.y = 0;
        }

        return position;
    }

    /// <summary>
    /// Gets the corresponding selectable with the provided grid locations.
    /// This method assumes that this grid is only 2 dimensional and the origin is at the bottom left.
    /// </summary>
    /// <param name="position">A reference to the position</param>
    /// <returns>The selectable at this position, or null if it couldn't be found</returns>
    public GameObjectSelectable GetSelectableForPosition(ref Vector2Int position)
    {
        return GetSelectableForPosition(ref position, (_maxGridPosition.x + 1) * (_maxGridPosition.y + 1));
    }

    private GameObjectSelectable GetSelectableForPosition(ref Vector2Int position, int remainingAttempts)
    {
		GameObjectSelectable currentSelectable = _bottomLeftEntry;

        for (int i = 0; i < position.x; i++)
		{
			currentSelectable = currentSelectable.GetSelectableInDirection(EDirection.Right);
			if (currentSelectable == null)
			{
                this.PostWarning("Unable to place clue on mind palace grid as the save data seems incorrect {0}", position);
                return null;
			}
		}

        for (int i = 0; i < position.y; i++)
		{
			currentSelectable = currentSelectable.GetSelectableInDirection(EDirection.Up);
			if (currentSelectable == null)
			{
                this.PostWarning("Unable to place clue on mind palace grid as the save data seems incorrect {0}", position);
                return null;
			}
		}

        if(currentSelectable.IsOccupied)
        {
            // This slot was occupied, get the next location, and search again
            if (remainingAttempts <= 1)
                return null;
            position = GetNextPosition(position);
            return GetSelectableForPosition(ref position, remainingAttempts - 1);
		}

		return currentSelectable;
	}
}
