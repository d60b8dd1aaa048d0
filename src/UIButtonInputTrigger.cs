/*
 * Turns a bound input action into a UIButton click, so a key or gamepad button acts as a shortcut.
 * Listening starts in OnEnable when _enableShortcutOnEnable is set, and stops in OnDisable. While
 * this trigger listens, the optional _override trigger is silenced. Whenever it reports becoming
 * active again, this trigger disables it once more, and disabling or destroying this trigger
 * restores it. Presses are ignored while the loading screen is open or the overrider blocks
 * selectable input. If configured, they are also ignored while a tutorial window is on top.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

[RequireComponent(typeof(UIButton))]
public class UIButtonInputTrigger : MonoBehaviour
{
    private delegate void ActivityChangeEvent(bool active);
    private event ActivityChangeEvent OnActivityChanged;

    [SerializeField] private UIButtonInputTrigger _override = null;
    [SerializeField] private InputActionReference _inputTrigger = null;
    [SerializeField] private SelectableInputOverrider _inputOverrider = null;
    [SerializeField] private bool _preventUsageWhenTutorialOpen;

    [SerializeField] private bool _enableShortcutOnEnable = true;
    [SerializeField] private EInputActionMap _actionMap = EInputActionMap.Dialogue;

    [Header("Visual")]
    [SerializeField] private UIControllerButton _controllerButtonVisual = null;

    private InputAction _inputTriggerAction = null;
    private UIButton _button = null;

    private void Awake()
    {
        _button = GetComponent<UIButton>();
        _inputTriggerAction = _inputTrigger.action;
    }

    private void Start()
    {
        if (_controllerButtonVisual != null)
        {
            InputManager.SubscribeToEnableActionMap(UpdateVisual);
        }
    }

    public void Enable()
    {
        EnableInputListener();

        if (_override)
        {
            _override.OnActivityChanged += DisableOverride;
            _override.DisableInputListener();
        }
    }

    public void Disable()
    {
        DisableInputListener();

        if (_override)
        {
            _override.OnActivityChanged -= DisableOverride;
            _override.EnableInputListener();
        }
    }

    private void OnEnable()
    {
        if (_enableShortcutOnEnable)
        {
            Enable();
        }
    }

    private void OnDisable()
    {
        Disable();
    }

    /// <summary>
    /// Only becoming active matters; becoming inactive is already the wanted state for the
    /// override.
    /// </summary>
    private void DisableOverride(bool active)
    {
        if (active)
        {
            _override.DisableInputListener();
        }
    }

    private void DisableInputListener()
    {
        _inputTriggerAction.performed -= TriggerButton;
        _inputTriggerAction.Disable();
        OnActivityChanged?.Invoke(false);
    }

    private void EnableInputListener()
    {
        // Removing before adding keeps a single TriggerButton subscription when Enable runs more
        // than once, for example from OnEnable and then an explicit call.
        _inputTriggerAction.performed -= TriggerButton;
        _inputTriggerAction.performed += TriggerButton;
        _inputTriggerAction.Enable();
        OnActivityChanged?.Invoke(true);
    }

    private void TriggerButton(InputAction.CallbackContext context)
    {
        if (LoadingScreen.IsOpen)
            return;

        if (_inputOverrider != null && !_inputOverrider.CanUseSelectableInput)
            return;

        if (_preventUsageWhenTutorialOpen)
        {
            UIWindowStack tutorialStack = UICanvas.GetCanvasWindowStack(ECanvasType.Tutorial);

            // With a visible tutorial window on top, the press only goes through if this object
            // has an enabled GraphicRaycaster.
            if (tutorialStack != null && tutorialStack.TopWindow != null && tutorialStack.TopWindow.gameObject.activeSelf)
            {
                // Check for allow scrolling tutorial with INPUT
                if(!TryGetComponent(out GraphicRaycaster raycaster) || !raycaster.enabled)
                    return;
            }
        }

        // Interactable covers the button's own state, and isActiveAndEnabled covers a disabled
        // component or an inactive hierarchy.
        if (_button.Interactable && _button.isActiveAndEnabled)
        {
            _button.Button.onClick?.Invoke();
        }
    }

    private void OnDestroy()
    {
        _inputTriggerAction.performed -= TriggerButton;

        if (_override)
        {
            _override.OnActivityChanged -= DisableOverride;
            _override.EnableInputListener();
        }

        if (_controllerButtonVisual != null)
        {
            InputManager.UnsubscribeFromEnableActionMap(UpdateVisual);
        }
    }

    /// <summary>
    /// Shows or hides the controller-button visual only for the action map set in _actionMap.
    /// </summary>
    private void UpdateVisual(EInputActionMap actionMap, bool enable)
    {
        if(actionMap == _actionMap)
            _controllerButtonVisual.Enable(enable);
    }
}
