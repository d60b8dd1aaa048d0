using DG.Tweening;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Sequence of tweens to animate specified behaviour for all aspects of the mini-game. Beginning, end and middle.
/// </summary>
public class MiniGameSequencing : MonoBehaviour
{
    [Header("Necessary References")]
    [SerializeField] private MiniGameSetup _miniGame = null;
    [SerializeField] private MiniGameUI _ui = null;

    [Header("Mini Game Interactables")]
    [SerializeField] private float _interactablesFadeInDuration = 0.5f;
    [SerializeField] private float _shakerFadeInDuration = 0.5f;
    [SerializeField] private float _shakerFadeOutDuration = 0.5f;
    [SerializeField] private float _shakeLength = 3f;
    [SerializeField] private int _shakerTotalShakes = 50;

    [Header("Background UI")]
    [SerializeField] private ObjectDuration<CanvasGroup> _entireMiniGameCanvasFadeOut = null;
    [SerializeField] private ObjectDuration<CanvasGroup> _backgroundCanvas = null;
    [SerializeField] private CanvasGroup _completeAndDrinkBackgroundCanvas = null;
    [SerializeField] CanvasGroup _drinkNameTop = null;
    [SerializeField] private Image _emptyNameReplacement = null;
    [SerializeField] private Button _skipButton = null;
    [SerializeField] private LineRenderer[] _lineRenderers = null;
    [SerializeField] private SpriteRenderer _playerSprite = null;
    [SerializeField] private SpriteRenderer _chaserSprite = null;

    [Header("Complete UI")]
    [SerializeField] private ObjectDuration<CanvasGroup> _completeCanvas = null;

    [Header("Shaker")]
    [SerializeField] private MiniGameShaker _shaker = null;

    [Header("Shaker - Position Reset")]
    [SerializeField] private Vector3 _shakerCenter = new Vector3(0, -7.5f, 0);
    [SerializeField] private float _shakerCenterMoveDuration = 0.5f;

    [Header("Shaker - Open")]
    [SerializeField] private float _shakerTopMoveDuration = 0.5f;
    [SerializeField] private float _endFadeOutDuration = 0.5f;

    [Header("Shaker - Shake Animation")]
    [SerializeField] private float _shakerShakeDelay = 0.0f;
    [SerializeField] private Animator _pourAnimator = null;
    [SerializeField] private ParticleSystem _pourParticles = null;
    private const string POUR_TRIGGER = "Pour";

    [Header("Shaker - Pour")]
    [SerializeField] private Vector3 _shakerTargetPourRotation = Vector3.zero;
    [SerializeField] private float _shakerPourRotationDuration = 0.5f;

    [Header("Drink - Background UI")]
    [SerializeField] private CanvasGroup _drinkCompletionCanvas = null;
    [SerializeField] private CanvasGroup _drinkFailedCanvas = null;

    [Header("Drink - Appear")]
    [SerializeField] private float _drinkTargetY = -7.5f;
    [SerializeField] private float _drinkAppearMoveDuration = 1.0f;

    [Header("Drink - End Placement")]
    [SerializeField] private Vector2 _drinkWorldSpaceTarget = new Vector2(9, -13);
    [SerializeField] private float _drinkScale = 0.6f;
    [SerializeField] private float _drinkScaleMoveDuration = 0.5f;

    [SerializeField] private float _endDelay = 1f;

    [Header("Events")]
    [SerializeField] private UnityEvent _onSuccessSequenceStarted = null;
    [SerializeField] private UnityEvent _onFailureSequenceStarted = null;
    [SerializeField] private UnityEvent _onStartShaking = null;
    [SerializeField] private UnityEvent _onShakerOpened = null;
    [SerializeField] private UnityEvent _onPourStarted = null;
    [SerializeField] private UnityEvent _onPourFinished = null;
    [SerializeField] private UnityEvent _onPresentationSuccess = null;
    [SerializeField] private UnityEvent _onPresentationFailure = null;
    [SerializeField] private UnityEvent _onStartMovingDrink = null;
    [SerializeField] private UnityEvent _onFinishedStartSetup = null;

    private Sequence _startMiniGameSequence;
    private Sequence _endMiniGameSequence;

    private DrinkSlot _drinkSlot;

    /// <summary>
    /// Invisible from the start to allow separate fade-ins.
    /// Also, in testing, setting the material alpha of a LineRenderer affects the line width alpha, which isn't intended.
    /// </summary>
    private void Awake()
    {
        // Every line material starts fully transparent so the start sequence can fade it in; the
        // colour is set on the material rather than through the line's own colour or width
        // gradient.
        foreach (var renderer in _lineRenderers)
        {
            renderer.material.SetColor("_Color", Color.clear);
        }
        _drinkSlot = FindObjectOfType<DrinkSlot>();
    }

    /// <summary>
    /// Main Method. This is the beginning of the mini game where all assets begin fading in/being visible.
    /// </summary>
    public void StartMiniGameSequence()
    {
        // The handler is added again on every start, so repeated starts leave several copies of it
        // on the event.
        _miniGame.OnPlayerStart += DisableCancel;

        // Listener setup happens right away so the player can cancel during the fade-in; the
        // callback later in the sequence runs the same setup again.
        EnableReturnToMenu();

        _startMiniGameSequence = DOTween.Sequence();
        // The background fades first, then all line renderers, stars, player and chaser fade
        // together after it.
        _startMiniGameSequence.Append(_backgroundCanvas.Object.DOFade(1.0f, _backgroundCanvas.Duration));
        FadeMiniGameInteractable(1f, _interactablesFadeInDuration, _startMiniGameSequence);

        _startMiniGameSequence.AppendCallback(EnableReturnToMenu);
        // This adds a wait equal to the background fade time before setup is reported as finished.
        _startMiniGameSequence.AppendInterval(_backgroundCanvas.Duration);
        _startMiniGameSequence.AppendCallback(FinishedStartSetup);

        _startMiniGameSequence.Play();
    }

    private void EnableReturnToMenu()
    {
        // Removing before adding keeps exactly one cancel listener when this runs more than once.
        _skipButton.onClick.RemoveListener(CancelMiniGame);
        _skipButton.onClick.AddListener(CancelMiniGame);
        if (_skipButton.TryGetComponent(out UIButtonInputTrigger button))
        {
            button.Enable();
        }
    }

    private void FinishedStartSetup()
    {
        _onFinishedStartSetup?.Invoke();
    }

    private void DisableCancel()
    {
        // Killing the start sequence stops its later callbacks, so cancel is not enabled again and
        // the finished-setup event is not raised after play has begun.
        _startMiniGameSequence?.Kill(); // In case the player has already pressed a button.
        // This removes every listener on the skip button, including any added elsewhere, and not
        // only the cancel one.
        _skipButton.onClick.RemoveAllListeners();
    }

    /// <summary>
    /// Hide all the necessary props and close the mini game finally.
    /// </summary>
    private void CancelMiniGame()
    {
        Sequence sequence = DOTween.Sequence();
        // The reverse of the start order: interactables fade out first, then the background, and
        // only then is the cancel passed on.
        FadeMiniGameInteractable(0, _interactablesFadeInDuration, sequence);

        sequence.Append(_backgroundCanvas.Object.DOFade(0, _backgroundCanvas.Duration));
        // The setup only forwards the cancel while no round is active, so a cancel that lands
        // mid-round does nothing.
        sequence.AppendCallback(_miniGame.CancelMiniGame);

        sequence.Play();
    }

    /// <summary>
    /// Required for various transitions. Notably on the start and on close where some elements need to disappear at a different pace.
    /// </summary>
    /// <param name="fadeTarget"></param>
    /// <param name="fadeDuration"></param>
    /// <param name="sequenceToAppend"></param>
    private void FadeMiniGameInteractable(float fadeTarget, float fadeDuration, Sequence sequenceToAppend)
    {
        // The first line renderer starts a new step and everything else joins it, so all elements
        // fade at the same time. This needs at least one line renderer.
        sequenceToAppend.Append(FadeLineRenderer(_lineRenderers[0], fadeTarget, fadeDuration));
        for (int i = 1; i < _lineRenderers.Length; i++)
        {
            sequenceToAppend.Join(FadeLineRenderer(_lineRenderers[i], fadeTarget, fadeDuration));
        }

        foreach (Star star in _ui.GetAllStars())
        {
            sequenceToAppend.Join(FadeMultipleSpriteRenderers(star, fadeTarget, fadeDuration));
        }

        sequenceToAppend.Join(_playerSprite.DOFade(fadeTarget, fadeDuration));
        sequenceToAppend.Join(_chaserSprite.DOFade(fadeTarget, fadeDuration));
    }

    /// <summary>
    /// This is the complex part of the mini-game animation.
    /// It is a long sequence of animations that animates various things moving away and then morphing into the completed drink.
    /// </summary>
    /// <param name="success"></param>
    public void FinishMiniGameSequence(bool success)
    {
        _endMiniGameSequence = DOTween.Sequence();

        if (success)
        {
            _onSuccessSequenceStarted?.Invoke();
            _endMiniGameSequence.Append(_completeCanvas.Object.DOFade(1f, _completeCanvas.Duration));
        }
        else
        {
            // On failure the ruined drink visual is set at once, before the sequence runs, so it
            // is already in place when the drink appears.
            _drinkSlot.ShowRuinedVisual(); 
            _onFailureSequenceStarted?.Invoke();
        }
        FadeMiniGameInteractable(0f, _endFadeOutDuration, _endMiniGameSequence);


        // Shaking
        _endMiniGameSequence.Append(FadeMultipleSpriteRenderers(_shaker, 1f, _shakerFadeInDuration));
        _endMiniGameSequence.AppendCallback(() =>
        {
            _onStartShaking?.Invoke();
        });
        // Five shakes per orientation change; with 50 total shakes this gives 10 groups, each
        // tween lasting 3 / 50 = 0.06 s.
        _endMiniGameSequence.Append(_shaker.ShakeForTime(_shakerShakeDelay, _shakeLength, 5, _shakerTotalShakes));

        // Shaker moving to center
        _endMiniGameSequence.Append(_shaker.transform.DORotate(Vector3.zero, _shakerCenterMoveDuration));
        _endMiniGameSequence.Join(_shaker.transform.DOMove(_shakerCenter, _shakerCenterMoveDuration));

        // Removing top
        var shakerTop = _shaker.GetTop();
        _endMiniGameSequence.AppendCallback(() =>
        {
            _onShakerOpened?.Invoke();
        });
        // The top rises to local Y 6 and fades out at the same time.
        _endMiniGameSequence.Append(shakerTop.transform.DOLocalMoveY(6, _shakerTopMoveDuration));
        _endMiniGameSequence.Join(shakerTop.DOFade(0.0f, _shakerTopMoveDuration));
        _endMiniGameSequence.AppendCallback(() =>
        {
            // Once the top is faded, it is detached from the shaker so the pour rotation does not
            // turn it as well.
            shakerTop.transform.SetParent(null);
        });

        if(_pourAnimator != null)
        {
            _endMiniGameSequence.AppendCallback(() =>
            {
                _pourAnimator.SetTrigger(POUR_TRIGGER);
            });
        }

        // Pour Drink
        _endMiniGameSequence.Append(_shaker.transform.DORotate(_shakerTargetPourRotation, _shakerPourRotationDuration));
        _endMiniGameSequence.AppendCallback(() =>
        {
            _onPourStarted?.Invoke();
        });

        if (_pourParticles != null)
        {
            _endMiniGameSequence.AppendCallback(() =>
            {
                _pourParticles.Play();
            });
        }

        // A fixed 2 s pause lets the pour play before the shaker body fades.
        _endMiniGameSequence.AppendInterval(2);
        // Only the body fades here; the top, at element 0, has already faded.
        _endMiniGameSequence.Append(DOTween.To(_shaker.GetAlphaNonTop, _shaker.SetAlphaNonTop, 0f, _shakerFadeOutDuration));
        _endMiniGameSequence.AppendCallback(() =>
        {
            _onPourFinished?.Invoke();
        });

        // Drink Appear

        _drinkSlot.SetMixingPosition(); // Now that the player - Chaser distance is fixed.

        _endMiniGameSequence.Append(_drinkSlot.transform.DOMoveY(_drinkTargetY, _drinkAppearMoveDuration));
        _endMiniGameSequence.Join(_drinkSlot.Sprite.DOFade(1f, _drinkAppearMoveDuration));
        if (success)
        {
            _endMiniGameSequence.Join(_drinkCompletionCanvas.DOFade(1f, _drinkAppearMoveDuration));
        }
        else
        {
            _endMiniGameSequence.Join(_drinkFailedCanvas.DOFade(1f, _drinkAppearMoveDuration));
        }
        _endMiniGameSequence.Join(_completeAndDrinkBackgroundCanvas.DOFade(0, _drinkAppearMoveDuration));
        _endMiniGameSequence.Join(_drinkNameTop.DOFade(0, _drinkAppearMoveDuration));
        _endMiniGameSequence.Join(_emptyNameReplacement.DOFade(1, _drinkAppearMoveDuration));

        // Listeners are removed once the presentation is shown, so a skip press can no longer
        // trigger a second completion.
        _endMiniGameSequence.AppendCallback(() =>
        {
            _skipButton.onClick.RemoveAllListeners();

            if (success)
            {
                _onPresentationSuccess?.Invoke();
            }
            else
            {
                _onPresentationFailure?.Invoke();
            }
        });

        // The end delay gives time to show the result before the drink moves to its final spot.
        _endMiniGameSequence.AppendInterval(_endDelay);
        _endMiniGameSequence.AppendCallback(() =>
        {
            CompleteMiniGame();
        });
        _endMiniGameSequence.Play();

        // Skipability

        _skipButton.onClick.AddListener(SkipToEnd);
        if (_skipButton.TryGetComponent(out UIButtonInputTrigger button))
        {
            button.Enable();
        }
    }

    /// <summary>
    /// Jumps the ending sequence to its end and then closes the mini-game.
    /// </summary>
    public void SkipToEnd()
    {
        if (_endMiniGameSequence != null)
        {
            // The sequence jumps to its end without running its internal callbacks, so
            // CompleteMiniGame is called only once, here. The skip listener is removed and the
            // sequence cleared so a further press does nothing.
            Sequence endSequence = _endMiniGameSequence;
            _endMiniGameSequence = null;
            _skipButton.onClick.RemoveListener(SkipToEnd);
            endSequence.Complete(false);
            CompleteMiniGame();
        }
    }

    /// <summary>
    /// Wrapper for the Unity Events raised from input.
    /// </summary>
    /// <param name="context"></param>
    public void CompleteMiniGame(InputAction.CallbackContext context)
    {
        CompleteMiniGame();
    }

    /// <summary>
    /// Hide everything in the mini-game besides the background. Then start closing with a call to MiniGame.
    /// </summary>
    public void CompleteMiniGame()
    {
        Sequence sequence = DOTween.Sequence();
        // The mini-game canvas fades out first; after that the drink scales and moves to its world
        // position together, and only then does the setup finish.
        sequence.Append(_entireMiniGameCanvasFadeOut.Object.DOFade(0, _entireMiniGameCanvasFadeOut.Duration));
        sequence.Append(_drinkSlot.transform.DOScale(_drinkScale, _drinkScaleMoveDuration));
        sequence.Join(_drinkSlot.transform.DOMove(_drinkWorldSpaceTarget, _drinkScaleMoveDuration));
        sequence.AppendCallback(_miniGame.EndMiniGame);

        // This event fires as soon as the closing sequence starts, not when the drink actually
        // starts moving.
        _onStartMovingDrink?.Invoke();

        sequence.Play();
    }

    private Tween FadeLineRenderer(LineRenderer line, float targetAlpha, float duration)
    {
        return line.material.DOFade(targetAlpha, duration);
    }
    private Tween FadeMultipleSpriteRenderers(IHaveMultipleFadeableSpriteRenderers owner, float targetAlpha, float duration)
    {
        return DOTween.To(owner.GetAlpha, owner.SetAlpha, targetAlpha, duration);
    }
}
