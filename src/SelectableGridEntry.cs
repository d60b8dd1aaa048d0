using UnityEngine;

/// <summary>
/// Holds a grid position, for an aber named object selector to do selections with in grids. Needs a GameObjectSelectbale to also be parented correctly, but the grid entry will be preferred when setting positions.
/// </summary>
[RequireComponent(typeof(GameObjectSelectable))]
public class SelectableGridEntry : MonoBehaviour
{
    /// <summary>
    /// The position of this selectable in the grid. Crusial to be positive.
    /// </summary>
    [SerializeField] private Vector2Int _gridPosition = Vector2Int.zero;

    /// <summary>
    /// This is read-only at runtime. The position comes only from the serialized field.
    /// </summary>
    public Vector2Int Position
    {
        get
        {
            return _gridPosition;
        }
    }
}
