/*
 * Opens a pop-up whose buttons run the confirm and decline UnityEvents. When bypass is set, it
 * runs confirm at once without opening anything.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class OpenPopUpButton : MonoBehaviour
{
    [SerializeField] private PopUpData _popUpData;
    [SerializeField] private UnityEvent _onConfirm = null;
    [SerializeField] private UnityEvent _onDecline = null;

    private bool _bypassOpeningAndConfirm = false;

    public virtual void OpenPopUp()
    {
        if (_bypassOpeningAndConfirm)
        {
            Confirm();
            return;
        }

        // This order must match the pop-up data's button strings: the first button confirms and
        // the second declines.
        _popUpData.Create(new List<UnityAction>() { Confirm, Decline }, null, null, Vector2.zero, true);
    }

    protected void Decline()
    {
        _onDecline?.Invoke();
    }

    protected void Confirm()
    {
        _onConfirm?.Invoke();
    }

    public void SetBypassOpening(bool bypass)
    {
        _bypassOpeningAndConfirm = bypass;
    }
}
