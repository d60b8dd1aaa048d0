/*
 * Runs a tooltip walk-through. The start input collects every object with UIElementShowTooltip or
 * SelectableShowTooltip, shows the blackout canvas and shows the first tooltip. The prev and next
 * inputs step through the list with wraparound, and the exit input hides the current tooltip. Each
 * shown tooltip is given a Canvas that is pushed to the front sorting layer. Handlers are swapped
 * between the start input and the other three, so only one set responds at a time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class TooltipMode : MonoBehaviour
{
    [SerializeField] private InputActionReference _startTooltipModeInput;
    [SerializeField] private InputActionReference _exitTooltipModeInput;
    [SerializeField] private InputActionReference _prevTooltipModeInput;
    [SerializeField] private InputActionReference _nextTooltipModeInput;
    [SerializeField] private UnityEvent _onTooltipModeEntered;
    [SerializeField] private UnityEvent _onTooltipModeExited;
    [SerializeField] private int _frontSentSortingOrder = 10;
    [SerializeField] private string _frontSentSortingLayer = "MiniGameOverlay";
    [SerializeField] private GameObject _blackoutCanvas;
    /// <summary>
    /// Rebuilt on each start: UI tooltips first, then selectable ones. An object carrying both
    /// components is added twice.
    /// </summary>
    List<GameObject> _toolTips = new List<GameObject>();
    /// <summary>
    /// Only canvases created here are kept, so hiding destroys these and leaves canvases the object
    /// already had.
    /// </summary>
    HashSet<Canvas> _addedCanvases = new HashSet<Canvas>();
    /// <summary>
    /// Index into _toolTips of the tooltip now shown.
    /// </summary>
    int _currentIndex = 0;

    private void Awake()
    {
        // Only the start action is enabled here; the other three are enabled on entering the mode.
        _startTooltipModeInput.action.performed += StartTooltipMode;
        _startTooltipModeInput.action.Enable();
    }

    private void OnDestroy()
    {
        // Removing a handler that was never attached does nothing, so this is fine in either mode.
        _startTooltipModeInput.action.performed -= StartTooltipMode;
        _exitTooltipModeInput.action.performed -= LeaveTooltipMode;
        _prevTooltipModeInput.action.performed -= PrevTooltip;
        _nextTooltipModeInput.action.performed -= NextToolTip;
    }

    private void StartTooltipMode(InputAction.CallbackContext obj)
    {
        _toolTips.Clear();
        _currentIndex = 0;
        var tt = new List<UIElementShowTooltip>(FindObjectsByType<UIElementShowTooltip>(FindObjectsSortMode.None));
        var ts = new List<SelectableShowTooltip>(FindObjectsByType<SelectableShowTooltip>(FindObjectsSortMode.None));
        foreach (var t in tt) {
            _toolTips.Add(t.gameObject);
        }
        foreach (var s in ts) {
            _toolTips.Add(s.gameObject);
        }
        // With no tooltips, the mode is not entered and the start handler stays attached.
        if (_toolTips.Count == 0) {
            return;
        }
        // Unhooked so a second start press inside the mode does not rebuild the list.
        _startTooltipModeInput.action.performed -= StartTooltipMode;
        _exitTooltipModeInput.action.performed += LeaveTooltipMode;
        _exitTooltipModeInput.action.Enable();
        _prevTooltipModeInput.action.performed += PrevTooltip;
        _prevTooltipModeInput.action.Enable();
        _nextTooltipModeInput.action.performed += NextToolTip;
        _nextTooltipModeInput.action.Enable();

        _blackoutCanvas.SetActive(true);

        _onTooltipModeEntered?.Invoke();
        ShowToolTip(_toolTips[0]);
    }

    private void LeaveTooltipMode(InputAction.CallbackContext obj)
    {
        // The three mode actions stay enabled; only their handlers are removed.
        _startTooltipModeInput.action.performed += StartTooltipMode;
        _exitTooltipModeInput.action.performed -= LeaveTooltipMode;
        _prevTooltipModeInput.action.performed -= PrevTooltip;
        _nextTooltipModeInput.action.performed -= NextToolTip;

        _blackoutCanvas.SetActive(false);

        _onTooltipModeExited?.Invoke();
        HideToolTip(_toolTips[_currentIndex]);
    }

    private void PrevTooltip(InputAction.CallbackContext obj)
    {
        HideToolTip(_toolTips[_currentIndex]);
        _currentIndex--;
        if (_currentIndex < 0)
        {
            _currentIndex = _toolTips.Count - 1;
        }
        ShowToolTip(_toolTips[_currentIndex]);
    }

    private void NextToolTip(InputAction.CallbackContext obj)
    {
        HideToolTip(_toolTips[_currentIndex]);
        _currentIndex++;
        if (_currentIndex >= _toolTips.Count)
        {
            // Example: with 3 tooltips, next from index 2 gives 3, which wraps to 0.
            _currentIndex = 0;
        }
        ShowToolTip(_toolTips[_currentIndex]);
    }

    private void ShowToolTip(GameObject tooltipObject)
    {
        if (!tooltipObject.TryGetComponent<Canvas>(out var canvas))
        {
            canvas = tooltipObject.AddComponent<Canvas>();
            _addedCanvases.Add(canvas);
        }
        SendCanvasToFront(canvas);
        
        if (tooltipObject.TryGetComponent<UIElementShowTooltip>(out var uiTooltip))
        {
            uiTooltip.ShowTooltip();
        }

        if (tooltipObject.TryGetComponent<SelectableShowTooltip>(out var selectableTooltip))
        {
            selectableTooltip.ShowTooltip(true);
        }
    }

    private void HideToolTip(GameObject tooltipObject)
    {
        // A canvas the object already had is not destroyed and keeps the sorting set by
        // SendCanvasToFront.
        if (tooltipObject.TryGetComponent<Canvas>(out var canvas) && _addedCanvases.Remove(canvas))
        {
            // Removed at once, so a Show in the same frame adds a fresh Canvas.
            DestroyImmediate(canvas);
        }

        if (tooltipObject.TryGetComponent<UIElementShowTooltip>(out var uiTooltip))
        {
            uiTooltip.HideTooltip();
        }

        if (tooltipObject.TryGetComponent<SelectableShowTooltip>(out var selectableTooltip))
        {
            selectableTooltip.ShowTooltip(false);
        }
    }

    private void SendCanvasToFront(Canvas canvas)
    {
        // overrideSorting lets this canvas use its own order and layer instead of its parent
        // canvas's.
        canvas.overrideSorting = true;
        canvas.sortingOrder = _frontSentSortingOrder;
        canvas.sortingLayerName = _frontSentSortingLayer;
        // The OR adds TexCoord1 to the canvas's shader channels and keeps any already set.
        canvas.additionalShaderChannels |= AdditionalCanvasShaderChannels.TexCoord1;
    }
}
