/*
 * Leaves the computer screen: it plays a walk sound, fades the screen in, hides the computer
 * background once FadeInDuration has elapsed, holds for _fadedDuration and fades back out.
 */
using DG.Tweening;
using UnityEngine;

public class EndComputerConversationTweenSequence : TransitionSequence
{
    [SerializeField]
    private float _fadedDuration = 1f;

    [SerializeField]
    private GameObject _computerBackground;

    [SerializeField]
    private CustomerSeatingFade _fadeScreen;

    [Header("Camera center and Sound Triggers")]
    [SerializeField]
    private AudioClipCollection _walkSfx;

    public override bool StartSequence()
    {
        if (!base.StartSequence())
        {
            return false;
        }

        // After the base check passes, a new paused sequence replaces _sequence and runs
        // ClearSequence on completion. The steps below go onto this new sequence, which starts
        // only at Play.
        _sequence = DOTween.Sequence();
        _sequence.Pause();
        _sequence.OnComplete(ClearSequence);

        AppendCallback(_sequence, PlayWalkSfx);
        AppendCallback(_sequence, _fadeScreen.DoFadeIn);
        AppendDelay(_sequence, _fadeScreen.FadeInDuration);
        AppendCallback(_sequence, HideComputerBackground);
        AppendDelay(_sequence, _fadedDuration);
        AppendCallback(_sequence, _fadeScreen.DoFadeOut);

        _sequence.Play();

        return true;
    }

    private void PlayWalkSfx()
    {
        SoundManager.Instance.PlaySoundEffect(_walkSfx.GetRandomizedClipSettings());
    }

    private void HideComputerBackground()
    {
        _computerBackground.SetActive(false);
    }
}
