/*
 * Fills the intoxication tooltip's text fields from the customer's thresholds before showing it.
 * When no tooltip is assigned, it finds an AdditionalTextFieldsTooltip in the scene, inactive ones
 * included.
 */
using UnityEngine;

public class ShowIntoxicationTooltip : UIElementShowTooltip
{
    [SerializeField]
    private DialogueCustomerDetails _customerDetails;

    protected override void Start()
    {
        if (_tooltip == null)
        {
            _tooltip = GameObject.FindObjectOfType<AdditionalTextFieldsTooltip>(true) as AdditionalTextFieldsTooltip;
        }
        base.Start();
    }

    public override void ShowTooltip()
    {
        (_tooltip as AdditionalTextFieldsTooltip).SetupText(_customerDetails.GetIntoxicationThresholds());
        base.ShowTooltip();
    }
}
