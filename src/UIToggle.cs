/*
 * Wraps a Unity Toggle so that each value change is forwarded through the OnValueChange delegate.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(UIElement), typeof(Toggle))]
public class UIToggle : MonoBehaviour
{
    public delegate void ValueChangeEvent(bool value);

    public ValueChangeEvent OnValueChange;

    // cached
    protected Toggle _toggle;
    public Toggle Toggle => _toggle;

    public bool Interactable
    {
        get
        {
            // The Toggle is fetched lazily here, so Interactable works even before Awake has run.
            if (_toggle == null)
                _toggle = GetComponent<Toggle>();

            return _toggle.interactable;
        }
        set
        {
            if (_toggle == null)
                _toggle = GetComponent<Toggle>();

            _toggle.interactable = value;
        }
    }

    protected virtual void Awake()
    {
        _toggle = GetComponent<Toggle>();
        _toggle.onValueChanged.AddListener(ToggleValueChanged);
    }



    protected virtual void ToggleValueChanged(bool newValue)
    {
        OnValueChange?.Invoke(newValue);
    }

    public void ToggleToggleValue()
    {
        // Setting isOn fires onValueChanged, so flipping it here also raises OnValueChange. This
        // relies on Awake having cached the Toggle.
        _toggle.isOn = !_toggle.isOn;
    }
}
