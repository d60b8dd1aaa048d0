using UnityEngine;

/// <summary>
/// Positions the clue entries under a drop area in a fixed grid, row-major, and saves where they are.
/// </summary>
public class GridClueButton : MonoBehaviour
{
    [SerializeField] private GameObject    _dropArea;
    [SerializeField] private Vector2 _startingPosition = new Vector2(-425, 225);
    [SerializeField] private float   _widthChange      = 150;
    [SerializeField] private float   _heightChange     = -150;
    [SerializeField] private int     _amountInRow      = 6;
    
    public void ForceClueInGrid()
    {
        var index = 0;
        // The drop area's attach event saves each clue's new board position, as a drop does.
        UIDropArea dropArea = _dropArea.GetComponent<UIDropArea>();

        foreach (ClueUI clueEntry in _dropArea.GetComponentsInChildren<ClueUI>())
        {
            // Example with the defaults: index 7 is column 7 % 6 = 1 and row 7 / 6 = 1, giving
            // (-425 + 150, 225 - 150) = (-275, 75). Integer division already floors, so RoundToInt
            // does not change the row.
            clueEntry.transform.localPosition = new Vector2(
                _startingPosition.x + _widthChange * (index % _amountInRow),
                _startingPosition.y + _heightChange * Mathf.RoundToInt(index / _amountInRow));
            dropArea.OnAttached.Invoke(clueEntry.transform as RectTransform);

            index++;
        }
    }
}
