/*
 * Shows one customer's talking sprite at a fixed seat position. Before SetupStartingVariables
 * runs, SetExpression and SetSpriteColor only store the starting values, which that call then
 * applies. CleanUpSeat unlinks the customer, clears the sprite and goes back to storing values.
 * Fade-out and fade-in tween the sprite's alpha over _fadeDuration, and color changes are ignored
 * from the start of a fade-out until a fade-in completes or the seat is cleaned up.
 */
using PixelCrushers.CustomEnum;
using Peldedex.Logs;
using DG.Tweening;
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class DialogueTalkingSeat : MonoBehaviour
{
    [SerializeField] private DialogueStarter _dialogueStarter = default;

    [SerializeField] private ETalkingSeatPosition _talkingPosition = default;
    public ETalkingSeatPosition TalkingPosistion { get { return _talkingPosition; } }

    [SerializeField] private float _fadeDuration = 0.5f;
    private SpriteRenderer _spriteRenderer;
    public SpriteRenderer SeatSpriteRenderer { get { return _spriteRenderer; } }

    private Color _startingColor = Color.white;
    private EExpression _startingExpresion = EExpression.Normal;

    private Customer _customer;
    public Customer LinkedCustomer { get { return _customer; } }
    private bool _hasDoneStartingSetup;
    private bool _doingFade;

    public Color StartingColor { get { return _startingColor; } }

    private void Awake()
    {
        _spriteRenderer = GetComponent<SpriteRenderer>();
    }

    public void SetupSeat(Customer customer)
    {
        _customer = customer;
    }

    public void SetupStartingVariables()
    {
        _hasDoneStartingSetup = true;
        SetSpriteColor(_startingColor);
        SetExpression(_startingExpresion);
    }

    public void CleanUpSeat()
    {
        _customer = null;
        _hasDoneStartingSetup = false;
        _doingFade = false;
        SetExpression(EExpression.None);
    }

    public void SetExpression(EExpression expression)
    {
        // None clears the sprite immediately, even before setup.
        if (expression == EExpression.None)
        {
            _spriteRenderer.sprite = null;
            
            if(!_hasDoneStartingSetup)
            {
                _startingExpresion = expression;
            }

            return;
        }

        if (!_hasDoneStartingSetup)
        {
            _startingExpresion = expression;
            return;
        }

        // The key must exist in TalkingSprites, but the sprite itself is read from
        // LoadedTalkingSprites.
        if (!_customer.TalkingSprites.ContainsKey(expression))
        {
            this.PostWarning($"Customer {_customer.TrueName} has not been setup to have expression {expression.ToString()}");
            return;
        }

        _spriteRenderer.sprite = _customer.LoadedTalkingSprites[expression];
    }

    public void SetSpriteColor(Color color)
    {
        if (_doingFade)
        {
            return;
        }

        if (!_hasDoneStartingSetup)
        {
            _startingColor = color;
            return;
        }

        _spriteRenderer.color = color;
    }

    public void SetExpressionFadeOut(EExpression expression)
    {
        // Fades the current sprite to alpha 0 and removes it when done. _doingFade stays true
        // afterwards, so SetSpriteColor is ignored until a fade-in completes.
        var fadeSpriteOut = DOTween.Sequence();
        var startingColor = _spriteRenderer.color;
        var modifiedColor = startingColor;
        modifiedColor.a = 0f;
        _doingFade = true;

        fadeSpriteOut.Append(_spriteRenderer.DOColor(modifiedColor, _fadeDuration));
        fadeSpriteOut.OnComplete(delegate
        {
            _spriteRenderer.sprite = null;
        });

        fadeSpriteOut.Play();
    }

    public void SetExpressionFadeIn(EExpression expression)
    {
        // Shows the new sprite at once with alpha 0, then tweens it to alpha 1 while keeping its
        // RGB values.
        var fadeSpriteIn = DOTween.Sequence();
        var startingColor = _spriteRenderer.color;
        var halfColor = startingColor;
        halfColor.a = 0f;
        _spriteRenderer.sprite = _customer.LoadedTalkingSprites[expression];
        _spriteRenderer.color = halfColor;
        var modifiedColor = halfColor; 
        modifiedColor.a = 1f;

        fadeSpriteIn.Append(_spriteRenderer.DOColor(modifiedColor, _fadeDuration));
        fadeSpriteIn.OnComplete(delegate
        {
            _doingFade = false;
        });

        fadeSpriteIn.Play();
    }
}
