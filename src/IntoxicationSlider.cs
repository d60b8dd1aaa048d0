/*
 * Places three marker lines on a UI slider at a customer's alcohol thresholds, each as a fraction
 * of the slider's max value.
 */
using UnityEngine;

/// <summary>
/// A component to link a customer's alcohol thresholds
/// </summary>
public class IntoxicationSlider : MonoBehaviour
{
	[SerializeField]
	private UISlider _intoxicationSlider;
	[SerializeField]
	private RectTransform _tipsyLine;
	[SerializeField]
	private RectTransform _drunkLine;
	[SerializeField]
	private RectTransform _wastedLine;
	
	public void LinkCustomer(Customer customer)
	{
		float maxValue = _intoxicationSlider.Slider.maxValue;
		
		//Tipsy
		_tipsyLine.anchorMin = new Vector2(customer.AlcoholSoberThreshold / maxValue, _tipsyLine.anchorMin.y);
		// Min and max anchor x are set equal so the line sits at one point; e.g. a threshold of 30
		// on a max of 100 gives x 0.3, with the y anchors left unchanged.
		_tipsyLine.anchorMax = new Vector2(customer.AlcoholSoberThreshold / maxValue, _tipsyLine.anchorMax.y);
		//Drunk
		_drunkLine.anchorMin = new Vector2(customer.AlcoholTipsyThreshold / maxValue, _drunkLine.anchorMin.y);
		_drunkLine.anchorMax = new Vector2(customer.AlcoholTipsyThreshold / maxValue, _drunkLine.anchorMax.y);
		//Wasted
		_wastedLine.anchorMin = new Vector2(customer.AlcoholDrunkThreshold / maxValue, _wastedLine.anchorMin.y);
		_wastedLine.anchorMax = new Vector2(customer.AlcoholDrunkThreshold / maxValue, _wastedLine.anchorMax.y);
	}
}
