/*
 * A window that shows a reward's icon, localized title and description, exposes its move tween to
 * the spawner, and runs its click callback at most once.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using UnityEngine.Events;

public class UIRewardPopUp : UIWindow
{
    [Header("Display Information")]
    [SerializeField]
    private Localize    _title;

    [SerializeField]
    private Localize    _description;
    
    [SerializeField]
    private Image       _icon;

    [Header("Interaction")]
    [SerializeField]
    private Button      _clickableButton;

    [Header("Visual Flair")]
    [SerializeField]
    private TweenMove   _moveTween;

    private UnityAction _clickCallback;
    private bool _clicked;

    private void Awake()
    {
        if(_clickableButton != null)
        {
            _clickableButton.onClick.AddListener(InvokeCallback);
        }
    }

    public void SetupContents(Sprite icon, LocalizedString title, LocalizedString description, UnityAction callback)
    {
        _icon.sprite = icon;
        // Only the term of each LocalizedString is passed on to the Localize components.
        _title.SetTerm(title.mTerm);
        _description.SetTerm(description.mTerm);

        _clickCallback = callback;
    }

    public bool     IsStillMoving()
    {
        return _moveTween.IsMoving();
    }

    public void     PerformMovement()
    {
        _moveTween.StartMovement();
    }

    /// <summary>
    /// _clicked is set before invoking, so repeated clicks are ignored even when the callback was
    /// null.
    /// </summary>
    private void    InvokeCallback()
    {
        if (_clicked)
            return;

        _clicked = true;
        _clickCallback?.Invoke();
    }
}
