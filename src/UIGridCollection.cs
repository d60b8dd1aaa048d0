/*
 * Presents several UIGrids as one grid by offsetting positions for each sub-grid in list order. Up
 * or Down places the sub-grids side by side and adds their column counts; Left or Right stacks
 * them and adds their row counts. The other dimension comes from the first grid. Ids fill each
 * sub-grid completely before moving on to the next.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIGridCollection : UIGrid
{
	[SerializeField] private EDirection _direction = EDirection.None;
	[SerializeField] private List<UIGrid> _grids = new List<UIGrid>();

	/// <summary>
	/// Example: two grids of 2 rows by 3 columns with Left give 4 rows by 3 columns, a Size of 12.
	/// </summary>
	private void Awake()
	{
		_rowCount = _grids[0].RowCount;
		_columnCount = _grids[0].ColumnCount;
		
		for (int i = 1; i < _grids.Count; i++)
		{
			switch (_direction)
			{
				case EDirection.Up:
				case EDirection.Down:
					_columnCount += _grids[i].ColumnCount;
					break;
				case EDirection.Left: 
				case EDirection.Right:
					_rowCount += _grids[i].RowCount;
					break;
			}
		}
	}

	public override Vector2Int GetRandomGridPosition(bool shouldBeFree)
	{
		// Tries a random sub-grid first, then the following ones with wrap-around; returns (-1,-1)
		// when none can give a cell.
		int gridIndex = Random.Range(0, _grids.Count);

		int activeIndex = gridIndex;
		Vector2Int centralPoint = _grids[gridIndex].GetRandomGridPosition(shouldBeFree);

		while (centralPoint.x < 0 || centralPoint.y < 0)
		{
			activeIndex++;
			if (activeIndex >= _grids.Count)
			{
				activeIndex = 0;
			}

			if (activeIndex == gridIndex)
			{
				return -Vector2Int.one;
			}
			centralPoint = _grids[activeIndex].GetRandomGridPosition(shouldBeFree);
		}
		
		Vector2Int offset = Vector2Int.zero;
		// Offsets the local cell by the extents of the sub-grids that come before the one that
		// answered.
		for (int i = 0; i < activeIndex; i++)
		{
			switch (_direction)
			{
				case EDirection.Up:
				case EDirection.Down:
					offset.x += _grids[i].ColumnCount;
					break;
				case EDirection.Left: 
				case EDirection.Right:
					offset.y += _grids[i].RowCount;
					break;
			}
		}

		return offset + centralPoint;
	}

	public override Vector2Int GetPositionForTransform(Transform gridEntry)
	{
		var centralPoint = base.GetPositionForTransform(gridEntry);
		// Expects the sub-grid's UIGrid two levels above the entry, on its layout group object.
		var gridReferenced = gridEntry.parent.parent.GetComponent<UIGrid>();
		
		foreach (var grid in _grids)
		{
			if (grid == gridReferenced)
			{
				break;
			}

			switch (_direction)
			{
				case EDirection.Up:
				case EDirection.Down:
					centralPoint.x += grid.ColumnCount;
					break;
				case EDirection.Left: 
				case EDirection.Right:
					centralPoint.y += grid.RowCount;
					break;
			}
		}
		
		return centralPoint;
	}
	public override Transform GetTransformForPosition(Vector2Int gridPosition)
	{
		// Example with two stacked 2-row grids: (1,3) is past the first grid's rows and becomes
		// (1,1) in the second. A position that fits no sub-grid gives null.
		foreach (UIGrid grid in _grids)
		{
			if (grid.RowCount <= gridPosition.y)
			{
				gridPosition.y -= grid.RowCount;
			} 
			else if (grid.ColumnCount <= gridPosition.x)
			{
				gridPosition.x -= grid.ColumnCount;
			}
			else
			{
				return grid.GetTransformForPosition(gridPosition);
			}
		}

		return null;
	}
	
	public override Transform GetTransformForId(int id)
	{
		// Example with sizes 6 and 6: id 8 is id 2 of the second grid; ids past the total give
		// null.
		int index = 0;
		foreach (UIGrid grid in _grids)
		{
			if (id < index + grid.Size)
			{
				return grid.GetTransformForId(id - index);
			}
			index += grid.Size;
		}

		return null;
	}

	public override Vector2Int GetNextGridPosition()
	{
		Vector2Int offset = Vector2Int.zero;
		foreach (UIGrid grid in _grids)
		{
			Vector2Int position = grid.GetNextGridPosition();
			// A negative x means the sub-grid is full, so its extent is added to the offset before
			// the next sub-grid is tried.
			if (position.x < 0)
			{
				switch (_direction)
				{
					case EDirection.Up:
					case EDirection.Down:
						offset.x += grid.ColumnCount;
						break;
					case EDirection.Left: 
					case EDirection.Right:
						offset.y += grid.RowCount;
						break;
				}
			}
			else
			{
				return offset + position;
			}
		}

		return -Vector2Int.one;
	}
}
