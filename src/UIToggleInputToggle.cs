/*
 * Flips a UIToggle each time a bound input action is performed, as long as the toggle is
 * interactable and active. It uses the same override scheme as the button trigger. While this one
 * listens, the _override instance's handler is removed and kept off whenever it reports becoming
 * active. The handler is restored when this one is disabled or destroyed. Here the listener
 * methods only add or remove the performed handler. The action itself is enabled in Enable and
 * left enabled by Disable.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

[RequireComponent(typeof(UIToggle))]
public class UIToggleInputToggle : MonoBehaviour
{
    private delegate void ActivityChangeEvent(bool active);
    private event ActivityChangeEvent OnActivityChanged;

    [SerializeField] private UIToggleInputToggle _override = null;
    [SerializeField] private InputActionReference _inputTrigger = null;

    [SerializeField] private bool _enableShortcutOnEnable = true;

    private InputAction _inputTriggerAction = null;
    private UIToggle _toggle = null;

    private void Awake()
    {
        _toggle = GetComponent<UIToggle>();
        _inputTriggerAction = _inputTrigger.action;
    }

    public void Enable()
    {
        _inputTriggerAction.Enable();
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
    /// Called when the override reports its own activity; only becoming active needs undoing.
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
        OnActivityChanged?.Invoke(false);
    }

    private void EnableInputListener()
    {
        // Removing then adding keeps a single TriggerButton subscription when Enable is called
        // more than once.
        _inputTriggerAction.performed -= TriggerButton;
        _inputTriggerAction.performed += TriggerButton;
        OnActivityChanged?.Invoke(true);
    }

    private void TriggerButton(InputAction.CallbackContext context)
    {
        if (_toggle.Interactable && _toggle.isActiveAndEnabled)
        {
            _toggle.ToggleToggleValue();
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
    }
}
