/*
 * Turns pressing and holding a bound input action into a UIButton click. On press (started), the
 * progress image resets and a coroutine starts; it tweens the fill to 1 over _timeToHold seconds
 * and clicks after the same delay. Releasing (canceled) before then stops the coroutine and sets
 * the fill to full. The start is gated by the same loading-screen, input-overrider and tutorial
 * checks as a plain press trigger. The release is gated only by the loading-screen and overrider
 * checks.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

[RequireComponent(typeof(UIButton))]
public class UIHoldButtonInputTrigger : MonoBehaviour
{
    private delegate void ActivityChangeEvent(bool active);
    private event ActivityChangeEvent OnActivityChanged;

    [SerializeField] private InputActionReference _inputTrigger = null;
    [SerializeField] private SelectableInputOverrider _inputOverrider = null;
    [SerializeField] private bool _preventUsageWhenTutorialOpen;

    [SerializeField] private Image _skipProgressIndicator = null;

    /// <summary>
    /// Seconds used for both the fill tween and the wait before clicking.
    /// </summary>
    [SerializeField] private int _timeToHold = 3;
    [SerializeField] private bool _enableShortcutOnEnable = true;

    private InputAction _inputTriggerAction = null;
    private UIButton _button = null;
    private Coroutine _coroutineHold = null;

    private void Awake()
    {
        _button = GetComponent<UIButton>();
        _inputTriggerAction = _inputTrigger.action;
    }

    public void Enable()
    {
        EnableInputListener();
    }

    public void Disable()
    {
        DisableInputListener();
    }

    private void OnEnable()
    {
        if (_enableShortcutOnEnable)
            Enable();
    }

    private void OnDisable()
    {
        Disable();
    }

    private void DisableInputListener()
    {
        _inputTriggerAction.started -= StartButton;
        _inputTriggerAction.canceled -= EndButton;
        _inputTriggerAction.Disable();
        OnActivityChanged?.Invoke(false);
    }

    private void EnableInputListener()
    {
        _inputTriggerAction.started += StartButton;
        _inputTriggerAction.canceled += EndButton;
        _inputTriggerAction.Enable();
        OnActivityChanged?.Invoke(true);
    }

    private void StartButton(InputAction.CallbackContext context)
    {
        if (LoadingScreen.IsOpen)
            return;

        if (_inputOverrider != null && !_inputOverrider.CanUseSelectableInput)
            return;

        if (_preventUsageWhenTutorialOpen)
        {
            UIWindowStack tutorialStack = UICanvas.GetCanvasWindowStack(ECanvasType.Tutorial);

            if (tutorialStack != null && tutorialStack.TopWindow != null && tutorialStack.TopWindow.gameObject.activeSelf)
            {
                // Check for allow scrolling tutorial with INPUT
                if (!TryGetComponent(out GraphicRaycaster raycaster) || !raycaster.enabled)
                    return;
            }
        }

        if (_button.Interactable && _button.isActiveAndEnabled)
        {
            // Stops a fill tween still running from an earlier press before the fill resets to 0.
            _skipProgressIndicator.DOKill();
            _skipProgressIndicator.fillAmount = 0;
            // The handle is kept so EndButton can stop this particular hold.
            _coroutineHold = StartCoroutine(DelayedHold());
        }
    }
    private void EndButton(InputAction.CallbackContext context)
    {
        if (LoadingScreen.IsOpen)
            return;

        if (_inputOverrider != null && !_inputOverrider.CanUseSelectableInput)
            return;

        if (_button.Interactable && _button.isActiveAndEnabled)
        {
            // A null handle means no hold was started, for example when StartButton rejected the
            // press, so there is nothing to stop.
            if (_coroutineHold == null)
                return;

            _skipProgressIndicator.DOKill();
            _skipProgressIndicator.fillAmount = 1;
            StopCoroutine(_coroutineHold);
            _coroutineHold = null;
        }
    }

    private IEnumerator DelayedHold()
    {
        _skipProgressIndicator.DOFillAmount(1, _timeToHold);
        // Example: with _timeToHold at 3, the fill reaches 1 and the click fires three seconds
        // after the press unless it is released first.
        yield return new WaitForSeconds(_timeToHold);

        _button.Button.onClick?.Invoke();
    }

    private void OnDestroy()
    {
        _inputTriggerAction.started -= StartButton;
        _inputTriggerAction.canceled -= EndButton;
    }
}
