/*
 * Opens the clue board behind a screen fade. The selector is locked and the scene selectables
 * released as the first step, so nothing can be picked during the transition. The screen then
 * fades in, and after FadeInDuration the mind palace, background, back button and prompts are
 * activated while the screen is covered. The fade-out starts after _fadedDuration.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class StartClueBoardTweenSequence : TransitionSequence
{
    [SerializeField]
    private float _fadedDuration = 1f;

    [SerializeField]
    private GameObject _mindPalace;
    [SerializeField]
    private GameObject _clueboardBackground;
    [SerializeField]
    private GameObject _backButton;
    [SerializeField]
    private GameObject _gamepadPrompts;
    [SerializeField]
    private CustomerSeatingFade _fadeScreen;

    [SerializeField]
    private GameObjectSelector _gameobjectSelector;
    [SerializeField]
    private List<GameObjectSelectable> _sceneSelectables = new List<GameObjectSelectable>();

    public void BeginSequence()
    {
        // Stops every running tween without completing it before starting. The result of
        // StartSequence is ignored.
        DOTween.KillAll(false);
        StartSequence();
    }

    public override bool StartSequence()
    {
        if (!base.StartSequence())
        {
            return false;
        }

        AppendCallback(_sequence, DisableSelectables);
        AppendCallback(_sequence, _fadeScreen.DoFadeIn);
        AppendDelay(_sequence, _fadeScreen.FadeInDuration);
        AppendCallback(_sequence, EnableMindPalace);
        AppendDelay(_sequence, _fadedDuration);
        AppendCallback(_sequence, _fadeScreen.DoFadeOut);

        _sequence.Play();

        return true;
    }

    private void DisableSelectables()
    {
        _gameobjectSelector.Lock(true);

        foreach (GameObjectSelectable gameObjectSelectable in _sceneSelectables)
        {
            // Calls Occupy(false) on each listed selectable; an empty list only locks the
            // selector.
            gameObjectSelectable.Occupy(false);
        }
    }

    private void EnableMindPalace()
    {
        _mindPalace.SetActive(true);
        _clueboardBackground.SetActive(true);
        _backButton.SetActive(true);
        _gamepadPrompts.SetActive(true);
    }
}
