using UnityEngine;

//Quick&dirty script that resets clues by taking all clueobjects, placing them in the list,
//and resetting their state on the board
public class ResetClueButton : MonoBehaviour
{
    [SerializeField] private ClueListPopulator _clueListPopulator;
    [SerializeField] private PinConnector _pinConnector;
    [SerializeField] private GameObject _dropArea;

    public void ResetClues()
    {
        // Only clues parented under the drop area are reset; each is moved back into the list and
        // its pin disabled, so clues already in the list are untouched.
        var clueObjects = _dropArea.GetComponentsInChildren<ClueUI>();
        foreach (var clue in clueObjects)
        {
            _clueListPopulator.ReattachClueObject(clue.transform as RectTransform);
            _pinConnector.DisablePin(clue.transform as RectTransform);
        }
    }
}
