/*
 * Button that switches an existing notebook to one tab, optionally showing a visual only while
 * that tab is the active one.
 */
using UnityEngine;

// Tab to open, no notebook
[RequireComponent(typeof(UIButton))]
public class OpenNotebookTabButton : MonoBehaviour
{
    [SerializeField] private ENotebookTab _tabToOpen;
    [SerializeField] private Notebook _notebook;
    [SerializeField] private GameObject _activeVisual;

    private UIButton _button;

    private void Start()
    {
        _button = GetComponent<UIButton>();

        _button.OnPressed += OpenTab;

        if (_activeVisual != null) 
        {
            _notebook.OnActiveTabChange += ChangeVisual;
        }
    }

    private void ChangeVisual(ENotebookTab oldTab, ENotebookTab newTab)
    {
        // Hides the visual for every other tab, so only the matching button's visual stays on.
        _activeVisual.SetActive(newTab == _tabToOpen);
    }

    private void OpenTab(UIButton button)
    {
        _notebook.OpenTab(_tabToOpen);
    }
}
