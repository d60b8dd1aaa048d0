/*
 * Animates the loading screen with DOTween. Opening fades a black layer in and then the art layer;
 * closing fades the art out and then the black layer. The progress bar fill is tweened toward each
 * reported value. Only one sequence is kept in _managedSequence, and starting either animation
 * kills the running one, so the two never fade the same groups at once.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(LoadingScreen))]
public class LoadingScreenPolish : MonoBehaviour
{
    [SerializeField] 
    private CanvasGroup _artGroup;
    [SerializeField]
    private CanvasGroup _blackedOutGroup;
    [SerializeField] 
    private Image _progressFillImage;

    [SerializeField] 
    private float _fadeInBlack = 0.5f;
    [SerializeField]
    private float _fadeInColour = 0.5f;
    [SerializeField]
    private float _fadeOutBlack = 0.5f;
    [SerializeField]
    private float _fadeOutColour = 0.5f;

    [SerializeField] private float _progressFillDuration = 1f;

    private Sequence _managedSequence;
    
    public void StartOpeningAnimation()
    {
        if (_managedSequence != null)
        {
            _managedSequence.Kill();
            _managedSequence = null;
        }

        _blackedOutGroup.alpha = 0;
        _artGroup.alpha = 0;

        _managedSequence = DOTween.Sequence();
        
        // Music stops as the first step of the sequence, before any fade begins.
        _managedSequence.AppendCallback(SoundManager.Instance.StopMusic);
        
        _managedSequence.Append(_blackedOutGroup.DOFade(1, _fadeInBlack));
        _managedSequence.Append(_artGroup.DOFade(1, _fadeInColour));
        
        _managedSequence.Play();
    }

    public void StartClosingAnimation()
    {
        if (_managedSequence != null)
        {
            _managedSequence.Kill();
            _managedSequence = null;
        }

        _managedSequence = DOTween.Sequence();

        _managedSequence.Append(_artGroup.DOFade(0, _fadeOutColour));
        _managedSequence.Append(_blackedOutGroup.DOFade(0, _fadeOutBlack));
        
        _managedSequence.Play();
    }

    public void UpdateProgress(float progress)
    {
        // Killing earlier fill tweens lets each new value take over from the current fill, easing
        // to it over _progressFillDuration.
        _progressFillImage.DOKill();
        _progressFillImage.DOFillAmount(progress, _progressFillDuration);
    }

    public void ResetProgress()
    {
        _progressFillImage.fillAmount = 0f;
    }
}
