/*
 * Keeps a scrollbar and a slider in step by mapping the scrollbar's 0 to 1 value onto the slider's
 * range and back.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollbarSlider : MonoBehaviour
{

    [SerializeField]
    private Scrollbar _scrollbar;

    [SerializeField]
    private Slider _slider;

    private void Awake()
    {
        _scrollbar.onValueChanged.AddListener(OnScrollbarChanged);
        _slider.onValueChanged.AddListener(OnSliderChanged);
        // Pushing the scrollbar's value through once makes the slider match it at startup.
        OnScrollbarChanged(_scrollbar.value);
    }

    private void OnDestroy()
    {
        _scrollbar.onValueChanged.RemoveListener(OnScrollbarChanged);
        _slider.onValueChanged.RemoveListener(OnSliderChanged);
    }

    private void OnSliderChanged(float value)
    {
        // Normalises into the 0 to 1 range, so with a range of 10 to 30 a value of 15 gives 0.25.
        // The epsilon check stops the two listeners from echoing each other endlessly.
        value = (value - _slider.minValue) / (_slider.maxValue - _slider.minValue);
        if (Mathf.Abs(_scrollbar.value - value) > Mathf.Epsilon)
        {
            _scrollbar.value = value;
        }
    }

    private void OnScrollbarChanged(float value)
    {
        // Inverse mapping: 0.25 on a range of 10 to 30 gives 15. This equals the slider's current
        // value, so the echo stops here.
        value = (value * (_slider.maxValue - _slider.minValue)) + _slider.minValue;
        if (Mathf.Abs(_slider.value - value) > Mathf.Epsilon)
        {
          
            _slider.value = value;
        }
    }

}
