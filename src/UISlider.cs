/*
 * Wraps a Unity Slider so that each value change updates an optional text readout and is then
 * forwarded through the OnValueChange delegate.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

[RequireComponent(typeof(UIElement), typeof(Slider))]
public class UISlider : MonoBehaviour
{
    public delegate void ValueChangeEvent(float value);

    public ValueChangeEvent OnValueChange;

    [Header("Text")]
    [SerializeField] TMP_Text _percentage;
    [SerializeField] float _valueMultiplier = 100;

    // cached
    protected Slider _slider;
    public Slider Slider => _slider;



    protected virtual void Awake()
    {
        _slider = GetComponent<Slider>();
        // The listener is added in Awake. The readout therefore stays blank until the first change
        // or a Regenerate call.
        _slider.onValueChanged.AddListener(SliderValueChanged);
    }



    protected void SetValueRepresentation(float value)
    {
        if (_percentage == null)
            return;

        // The value is scaled and then rounded by "f0". For example, 0.756 × 100 = 75.6 is shown
        // as "76".
        _percentage.text = (value * _valueMultiplier).ToString("f0");
    }



    protected virtual void SliderValueChanged(float newValue)
    {
        SetValueRepresentation(newValue);

        OnValueChange?.Invoke(newValue);
    }



    /// <summary>
    /// Refreshes only the text from the current value and does not raise OnValueChange.
    /// </summary>
    public void Regenerate()
    {
        SetValueRepresentation(_slider.value);
    }
}
