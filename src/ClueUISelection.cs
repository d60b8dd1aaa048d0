/*
 * Opens, switches and closes a single shared ClueUI detail panel. It responds to grid and list
 * highlights, list selections, notebook tab changes and two input actions. The highlighted clue is
 * remembered so the override action can open it, and with a non-mouse device a new highlight also
 * swaps the content of an open panel. Showing the clue already displayed closes the panel instead.
 * Opening a clue clears its new indicator in both the grid and the list.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class ClueUISelection : MonoBehaviour
{
    public delegate void InputOverrideExecuted();
    
    /// <summary>
    /// Raised when the override action opens a clue while the mouse is the active device.
    /// </summary>
    public InputOverrideExecuted OnInputOverridePressed;
    
    [SerializeField] private ClueGridPopulator    _clueGrid;
    [SerializeField] private ClueListPopulator    _clueList;
    [SerializeField] private ClueUI               _clueUI;
    [SerializeField] private Notebook             _notebook;
    [SerializeField] private ClueDataCreator      _clueDataCreator;
    [SerializeField] private InputActionReference _inputOverride;
    [SerializeField] private InputActionReference _hideInput;

    public ClueUI ClueToolTip
    {
        get { return _clueUI; }
    }
    
    /// <summary>
    /// Last clue reported by a grid or list highlight. HideClueUI clears it.
    /// </summary>
    private Clue _highlightedClue;

    private void Awake()
    {
        if (_notebook != null)
        {
            _notebook.OnActiveTabChange += HideClueUI;
        }

        if (_clueDataCreator == null)
        {
            // Falls back to a scene search when none is assigned in the inspector.
            _clueDataCreator = FindObjectOfType<ClueDataCreator>();
        }

        // Highlights are tracked only when an override action is assigned.
        if (_inputOverride != null)
        {
            if (_clueGrid != null)
            {
                _clueGrid.OnClueHighlighted += ListenToInput;
            }
            
            if (_clueList != null)
            {
                _clueList.OnClueHighlighted += ListenToInput;
            }

            _inputOverride.action.performed += ShowClueUI;
            _inputOverride.action.Enable();
        }

        if (_hideInput != null)
        {
            _hideInput.action.performed += TryHideClueUI;
            _hideInput.action.Enable();
        }
        
        if (_clueList != null)
        {
            // A list selection opens the panel directly.
            _clueList.OnClueSelected += ShowClueUI;
        }
    }

    private void HideClueUI(ENotebookTab _, ENotebookTab __)
    {
        HideClueUI();
    }

    public void HideClueUI()
    {
        _highlightedClue = null;
        _clueUI.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        if (_inputOverride != null)
        {
            _inputOverride.action.performed -= ShowClueUI;
        }

        if (_clueGrid != null)
        {
            _clueGrid.OnClueSelected    -= ShowClueUI;
            _clueGrid.OnClueHighlighted -= ListenToInput;
        }
        
        if (_clueList != null)
        {
            _clueList.OnClueSelected    -= ShowClueUI;
            _clueList.OnClueHighlighted -= ListenToInput;
        }

        if (_notebook != null)
        {
            _notebook.OnActiveTabChange -= HideClueUI;
        }

        if (_hideInput != null)
        {
            _hideInput.action.performed -= TryHideClueUI;
            _hideInput.action.Disable();
        }
    }

    private void ListenToInput(Clue highlightedClue)
    {
        _highlightedClue = highlightedClue;
        // Mouse users open clues with the override action, while other devices follow the
        // highlight.
        if (InputDeviceManager.ActiveDeviceType == EDeviceType.Mouse)
        {
            return;
        }
        // Only refreshes a panel that is already open, so moving a gamepad highlight never opens
        // it. The call here cannot toggle the panel off, because the panel is not showing this
        // clue.
        if (_clueUI.gameObject.activeSelf && !_clueUI.IsShowingClue(highlightedClue))
        {
            ShowClueUI(_highlightedClue);
        }
        
    }

    private void ShowClueUI(InputAction.CallbackContext context)
    {
        if (_highlightedClue != null)
        {
            ShowClueUI(_highlightedClue);
            if (InputDeviceManager.ActiveDeviceType == EDeviceType.Mouse)
            {
                OnInputOverridePressed?.Invoke();
            }
        }
    }

    public void ShowClueUI(Clue selectedClue)
    {
        // Choosing the clue already displayed toggles the panel off.
        if (_clueUI.IsShowingClue(selectedClue))
        {
            HideClueUI();
            return;
        }

        if (selectedClue != null)
        {
            MarkClueAsFound(selectedClue);
            _clueUI.Setup(_clueDataCreator.GetClue(selectedClue));
        }
    }
    
    private void TryHideClueUI(InputAction.CallbackContext context)
    {
        // Hides the panel only when no clue is highlighted, so the hide input does nothing while
        // an entry has focus.
        if (_clueDataCreator.isActiveAndEnabled && _highlightedClue == null)
        {
            HideClueUI();
        }
    }

    public void HighlightLastClue()
    {
        if (_clueGrid != null)
        {
            _clueGrid.SetLastClueAsSelected();
        }
    }

    private void MarkClueAsFound(Clue selectedClue)
    {
        if (_clueGrid != null)
        {
            // The same clue can have an entry in both the grid and the list, so each one is
            // cleared.
            ClueUI clueUI = _clueGrid.GetClueUIFromID(selectedClue.Id);
            if (clueUI != null)
            {
                clueUI.SetNewIndicator(false);
            }
        }
        if (_clueList != null)
        {
            ClueUI clueUI = _clueList.GetClueUIFromID(selectedClue.Id);
            if (clueUI != null)
            {
                clueUI.SetNewIndicator(false);
            }
        }
    }
}
