/*
 * A single notebook page that registers with its Notebook and turns left/right cycling input into
 * tab switches. It counts as enabled when it has no linked object or that object is active in the
 * hierarchy, which Notebook.OpenTab checks to skip it.
 */
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class NotebookTab : MonoBehaviour
{
    [SerializeField] private Notebook _notebook;
    [SerializeField] private GameObject _linkedTab;
    [SerializeField] private ENotebookTab _tab;

    [Header("Input")]
    [SerializeField] private InputSelectableGroupCycle _groupedInputCycle;
    [SerializeField] private ENotebookTab _leftTab;
    [SerializeField] private ENotebookTab _rightTab;

    private UIWindowStack _stack;
    private UIWindowStack _tutorialStack;

    public delegate void OpenEvent();
    public OpenEvent OnOpen;

    public bool IsLinkedTabEnabled => _linkedTab == null || _linkedTab.activeInHierarchy;

    public ENotebookTab LeftTab => _leftTab;
    public ENotebookTab RightTab => _rightTab;

    private void Awake()
    {
        // Registration can deactivate this object straight away when this tab is not the
        // notebook's active one.
        _notebook.RegisterTab(_tab, this);

        _stack = UICanvas.GetCanvasWindowStack(ECanvasType.Main);
        _tutorialStack = UICanvas.GetCanvasWindowStack(ECanvasType.Tutorial);
    }

    private void OnEnable()
    {
        OnOpen?.Invoke();

        // Subscribed only while enabled, so only the visible tab reacts to cycling input.
        _groupedInputCycle.OnCycleLeft += GoTabLeft;
        _groupedInputCycle.OnCycleRight += GoTabRight;
    }

    private void OnDisable()
    {
        _groupedInputCycle.OnCycleLeft -= GoTabLeft;
        _groupedInputCycle.OnCycleRight -= GoTabRight;
    }

    private void GoTabLeft() 
    {
        _notebook.OpenTab(_leftTab, true);
    }

    private void GoTabRight()
    {
        // cycleRight keeps a skipped tab redirecting further right instead of falling back to the
        // left neighbour.
        _notebook.OpenTab(_rightTab, true, true);
    }

    public void Open() 
    {
        _notebook.OpenTab(_tab);
    }

    public void Close() 
    {
        _notebook.CloseTab(_tab);
    }
}
