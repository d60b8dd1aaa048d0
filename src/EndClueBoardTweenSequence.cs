/*
 * Leaves the clue board behind a screen fade and then hands input back to the scene. The screen
 * fades in, and only after its FadeInDuration has passed are the mind palace, background, back
 * button and gamepad prompts deactivated, so the swap happens while the screen is covered. The
 * screen then stays covered for _fadedDuration before fading out, and the selector and scene
 * selectables are released.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class EndClueBoardTweenSequence : TransitionSequence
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
        // KillAll(false) stops every running tween without completing it, so no earlier transition
        // keeps animating over this one. The bool returned by StartSequence is dropped.
        DOTween.KillAll(false);
        StartSequence();
    }

    public override bool StartSequence()
    {
        if (!base.StartSequence())
        {
            return false;
        }

        AppendCallback(_sequence, _fadeScreen.DoFadeIn);
        AppendDelay(_sequence, _fadeScreen.FadeInDuration);
        AppendCallback(_sequence, EnableMindPalace);
        AppendDelay(_sequence, _fadedDuration);
        AppendCallback(_sequence, _fadeScreen.DoFadeOut);
        // Appended with no delay after DoFadeOut, so selectables are released without waiting for
        // the fade-out to finish.
        AppendCallback(_sequence, EnableSelectables);

        _sequence.Play();

        return true;
    }

    private void EnableSelectables()
    {
        _gameobjectSelector.Lock(false);

        // Calls Occupy(true) on each listed selectable; an empty list only unlocks the selector.
        foreach (GameObjectSelectable gameObjectSelectable in _sceneSelectables)
        {
            gameObjectSelectable.Occupy(true);
        }
    }

    private void EnableMindPalace()
    {
        _mindPalace.SetActive(false);
        _clueboardBackground.SetActive(false);
        _backButton.SetActive(false);
        _gamepadPrompts.SetActive(false);
    }
}
