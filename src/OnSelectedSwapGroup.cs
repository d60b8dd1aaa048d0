using UnityEngine;

/// <summary>
/// component on a game object with a selector that swaps its active group when selected.
/// </summary>
[RequireComponent(typeof(GameObjectSelectable))]
public class OnSelectedSwapGroup : MonoBehaviour
{
    [SerializeField] private GameObjectSelector _gameObjectSelector;
    /// <summary>
    /// The id is picked from a dropdown of selector groups.
    /// </summary>
    [SerializeField, SelectorGroup] private string _groupId = string.Empty;

    void Awake()
    {
        GetComponent<GameObjectSelectable>().OnSelectionChanged.AddListener(SwapActiveGroup);
    }

    /// <summary>
    /// Only selection switches the group. Deselection leaves whichever group is active in place.
    /// </summary>
    private void SwapActiveGroup(bool selected)
    {
        if (selected == false)
        {
            return;
        }
        _gameObjectSelector.SetGroupActive(_groupId);
    }
}
