/*
 * Shows a shared tooltip with this element's text, anchor and offset on hover, and asks it to
 * close on unhover. _claimedTooltip records that this element opened it, so disabling or
 * destroying the element closes it only in that case.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(UIElement))]
public class UIElementShowTooltip : MonoBehaviour
{
    [SerializeField] LocalizedString _title = null;
    [SerializeField] LocalizedString _message = null;
    [SerializeField] protected TooltipBase _tooltip = null;
    [SerializeField] private TooltipBase.ETooltipAnchor _tooltipAnchor = TooltipBase.ETooltipAnchor.LeftTop;
    [SerializeField] private Vector2 _tooltipPositionOffset = Vector2.zero;

    private bool _claimedTooltip = false;

    virtual protected void Start()
    {
        if (_tooltip == null)
        {
            // The true argument lets the search include inactive objects.
            _tooltip = FindObjectOfType<BasicTooltip>(true);
        }

        UIElement uiElement = GetComponent<UIElement>();
        uiElement.OnHover.AddListener(ShowTooltip);
        uiElement.OnUnhover.AddListener(HideTooltip);
    }

    virtual public void ShowTooltip()
    {
        if (LoadingScreen.IsOpen)
        {
            return;
        }

        if (_tooltip == null)
        {
            _tooltip = FindObjectOfType<BasicTooltip>(true);
        }

        _claimedTooltip = true;
        // The position is passed as a screen point, so Open adds the offset after scaling.
        _tooltip.Open(_title, _message, _tooltipAnchor, transform.position, _tooltipPositionOffset);
    }

    public void HideTooltip()
    {
        _claimedTooltip = false;
        _tooltip.WantToClose();
    }

    private void OnDisable()
    {
        if (_claimedTooltip && _tooltip != null)
        {
            HideTooltip();
        }
    }

    private void OnDestroy()
    {
        if (_claimedTooltip && _tooltip != null)
        {
            HideTooltip();
        }
    }

    /// <summary>
    /// Takes effect at the next ShowTooltip, which reads the message at that time.
    /// </summary>
    public void SetMessage(LocalizedString newMessage)
    {
        _message = newMessage;
    }
}
