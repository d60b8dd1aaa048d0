/*
 * Maps a two-level child hierarchy under the layout group (rows, then entries) to (column, row)
 * positions and ids, and attaches objects to entries. Position x is the entry's sibling index and
 * y is its row's sibling index; ids run row by row, so id = y * columns + x. Attaching sets the
 * GridEntry's attachment and raises both the entry's event and the grid's event. The lookup and
 * conversion methods are virtual, so a collection of grids can remap them.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIGrid : MonoBehaviour
{
	public delegate void GridEntryUpdateEvent(GridEntry entry, Transform attached, Vector2Int gridPosition);
	public GridEntryUpdateEvent OnGridEntryAttached;
	
	[SerializeField] protected int _rowCount;
	[SerializeField] protected int _columnCount;
	
	[Header("Prefabs")]
	[SerializeField] private GameObject _gridEntryPrefab;
	[SerializeField] private GameObject _emptyAttachment;
	
	[Header("Layout")]
	[SerializeField] private VerticalLayoutGroup _parentLayoutGroup;
	[SerializeField] private int _horizontalSpacing;
	
	public int RowCount => _rowCount;
	public int ColumnCount => _columnCount;
	/// <summary>
	/// Cell count, rows times columns; the populators use it as their page size.
	/// </summary>
	public int Size => _rowCount * _columnCount;

	protected Transform _gridTransform => _parentLayoutGroup.transform;
	

	public virtual GameObject CreateEmptyAttachmentOnGridEntry(GridEntry entry)
	{
		if (_emptyAttachment != null)
		{
			return Instantiate(_emptyAttachment, entry.transform);
		}

		return null;
	}

	/// <summary>
	/// Without shouldBeFree, returns a random cell. With it, steps forward row by row from the
	/// random cell, wrapping to (0,0) after the last cell, and returns (-1,-1) once back at the
	/// start. Example in a 2x3 grid: if the start (2,0) is taken, (0,1) is tried next.
	/// </summary>
	public virtual Vector2Int GetRandomGridPosition(bool shouldBeFree)
	{
		int row = Random.Range(0, _rowCount);
		int column = Random.Range(0, _columnCount);

		int iterableRow = row;
		int iterableColumn = column;
		Transform gridEntry = _gridTransform.GetChild(row).GetChild(column);

		if (shouldBeFree)
		{
			GridEntry entryScript = gridEntry.GetComponent<GridEntry>();
			while (entryScript.Attached)
			{
				iterableColumn++;
				if (iterableColumn >= _columnCount)
				{
					iterableColumn = 0;
					iterableRow++;
					if (iterableRow >= _rowCount)
					{
						iterableRow = 0;
					}
				}
				gridEntry = _gridTransform.GetChild(iterableRow).GetChild(iterableColumn);

				if (iterableColumn == column && iterableRow == row)
				{
					return -Vector2Int.one;
				}
				entryScript = gridEntry.GetComponent<GridEntry>();
			}
		}
		
		return new Vector2Int(iterableColumn, iterableRow);
	}

	/// <summary>
	/// Returns the first free entry in hierarchy order, rows first; returns (-1,-1) when every
	/// entry is attached.
	/// </summary>
	public virtual Vector2Int GetNextGridPosition()
	{
		foreach (Transform child in _gridTransform)
		{
			foreach (Transform gridEntry in child)
			{
				GridEntry entryScript = gridEntry.GetComponent<GridEntry>();
				if (!entryScript.Attached)
				{
					return GetPositionForTransform(gridEntry);
				}
			}
		}
		
		return -Vector2Int.one;
	}
	
	public virtual Vector2Int GetPositionForTransform(Transform gridEntry)
	{
		var column = gridEntry.GetSiblingIndex();
		var row = gridEntry.parent.GetSiblingIndex();
		
		return new Vector2Int(column, row);
	}
	
	public virtual Transform GetTransformForPosition(Vector2Int gridPosition)
	{
		return _gridTransform.GetChild(gridPosition.y).GetChild(gridPosition.x);
	}

	public virtual Transform GetTransformForId(int id)
	{
		// Example with 3 columns: id 7 is (1, 2).
		var position = new Vector2Int(id % _columnCount, id / _columnCount);
		return GetTransformForPosition(position);
	}
	
	public void DetachFromPosition(Transform toDetach, Vector2Int gridPosition)
	{
		Transform gridEntry = GetTransformForPosition(gridPosition);
		
		toDetach.SetParent(null);
		gridEntry.GetComponent<GridEntry>().OnAttach?.Invoke(null);
	}
	
	public void AttachToPosition(Transform toAttach, Vector2Int gridPosition)
	{
		Transform gridEntry = GetTransformForPosition(gridPosition);
		
		GridEntry entry = gridEntry.GetComponent<GridEntry>();
		// Reparents without keeping world position, so the object takes the entry's layout;
		// AttachToEntry then records it.
		toAttach.SetParent(gridEntry, false);

		AttachToEntry(toAttach, entry);
	}
	
	/// <summary>
	/// Does not reparent; attachments made by CreateEmptyAttachmentOnGridEntry are already children
	/// of the entry.
	/// </summary>
	public void AttachToEntry(Transform toAttach, GridEntry entry)
	{
		entry.Attachment = toAttach.gameObject;
		entry.OnAttach?.Invoke(toAttach);
		OnGridEntryAttached?.Invoke(entry, toAttach, GetPositionForTransform(entry.transform));
	}

	/// <summary>
	/// Returns the neighbouring entry whether or not it has an attachment, or null when the step
	/// leaves the grid.
	/// </summary>
	public virtual GridEntry GetAttachedEntryInDirection(Vector2Int startPosition, Vector2Int direction)
	{
		var potentialFinalPosition = startPosition + direction;
		
		if (potentialFinalPosition.x < 0 || potentialFinalPosition.y < 0 || potentialFinalPosition.x >= ColumnCount || potentialFinalPosition.y >= RowCount)
		{
			return null;
		}

		var finalPositionTransform = GetTransformForPosition(potentialFinalPosition);
		GridEntry entry = finalPositionTransform.GetComponent<GridEntry>();
		return entry;
	}

	public static Vector2Int GetGridSpaceDirectionVector(EDirection direction)
	{
		//Direction is inverted on the grid
		Vector2Int gridDirection = Vector2Int.zero;
		
		// None, or any other value, gives (0,0).
		switch (direction)
		{
			case EDirection.Up:
				gridDirection = Vector2Int.down;
				break;
			case EDirection.Down:
				gridDirection = Vector2Int.up;
				break;
			case EDirection.Left:
				gridDirection = Vector2Int.left;
				break;
			case EDirection.Right:
				gridDirection = Vector2Int.right;
				break;
		}

		return gridDirection;
	}
}
