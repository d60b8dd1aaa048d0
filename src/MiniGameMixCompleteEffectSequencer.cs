/*
 * Plays timed particle effects at the end of a mix using a DOTween sequence. The success path
 * waits, plays the completion effect, waits again and then plays the success effect. The failure
 * path waits, plays the starting failure effect and later swaps it for the looping one.
 * KillSequence stops the sequence and all four effects and hides them.
 */
using DG.Tweening;
using UnityEngine;

public class MiniGameMixCompleteEffectSequencer : MonoBehaviour
{
    [SerializeField]
    private ParticleSystem _completionEffect;

    [SerializeField]
    private float _delayBeforeCompletionEffect = 1f;
    
    [SerializeField]
    private float _delayAfterCompletionEffect = 1f;

    [SerializeField]
    private ParticleSystem _successfulEffect;

    [SerializeField]
    private ParticleSystem _failedEffectStart;
    
    [SerializeField]
    private float _delayBeforeFailedEffect = 1.1f;
    
    [SerializeField]
    private float _delayAfterFailedStart = 3.5f;

    [SerializeField]
    private ParticleSystem _failedEffectLoop;

    private Sequence _effectSequence;

    public void StartSequenceSuccess()
    {
        SetupSequenceStart();

        _effectSequence.AppendInterval(_delayBeforeCompletionEffect);
        AppendCompletionEffect();
        // Appended steps run one after another, so this fires only after the completion effect's
        // trailing interval.
        _effectSequence.AppendCallback(() =>
        {
            _successfulEffect.Play();
        });
    }

    private void AppendCompletionEffect()
    {
        _effectSequence.AppendCallback(() =>
        {
            _completionEffect.Play();
        });

        _effectSequence.AppendInterval(_delayAfterCompletionEffect);
    }

    public void StartSequenceFailed()
    {
        SetupSequenceStart();

        _effectSequence.AppendInterval(_delayBeforeFailedEffect);
        _effectSequence.AppendCallback(() =>
        {
            _failedEffectStart.Play();
        });
        
        _effectSequence.AppendInterval(_delayAfterFailedStart);
        // The start effect is stopped right before the loop plays, so the two failure effects do
        // not overlap.
        _effectSequence.AppendCallback(() =>
        {
            _failedEffectStart.Stop();
            _failedEffectLoop.Play();
        });
    }

    public void KillSequence()
    {
        // Until a sequence has been started, this does nothing and the effects are left as they
        // are.
        if (_effectSequence != null)
        {
            _effectSequence.Kill();

            _completionEffect.Stop();
            _completionEffect.gameObject.SetActive(false);

            _successfulEffect.Stop();
            _successfulEffect.gameObject.SetActive(false);

            _failedEffectStart.Stop();
            _failedEffectStart.gameObject.SetActive(false);

            _failedEffectLoop.Stop();
            _failedEffectLoop.gameObject.SetActive(false);
        }
    }

    private void SetupSequenceStart()
    {
        // DOTween sequences start playing on their own by default, so the start methods only build
        // the steps.
        _effectSequence = DOTween.Sequence();
    }
}
