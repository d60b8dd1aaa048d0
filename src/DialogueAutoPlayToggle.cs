using PixelCrushers;
using PixelCrushers.DialogueSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Continues the dialogue by itself after a pause once the typewriter finishes, but only while the
/// toggle is on.
/// </summary>
[RequireComponent(typeof(UIToggle))]
public class DialogueAutoPlayToggle : MonoBehaviour
{
    [SerializeField]
    private float _autoPlayWaitTime = 2;
    [SerializeField]
    private Animator _animator;

    private UIToggle _toggle;
    private bool _finishedTypewriting = false;
    private Coroutine _delayedContinueCoroutine;

    private const string ANIMATOR_FLIP = "Flip";

    private void Awake()
    {
        _toggle = GetComponent<UIToggle>();
        _toggle.OnValueChange += ToggleChanged;
    }

    private void Start()
    {
        // Runs when a subtitle is finished by any means, so a manual continue also cancels the
        // pending auto-continue.
        DialogueManager.conversationView.FinishedSubtitleHandler += ContinueSubtitles;
    }

    private void OnEnable()
    {
        if (_animator == null)
        {
            _animator = GetComponent<Animator>();
        }
        // Replays the flip animation when re-enabled already on, keeping the visual in step with
        // the toggle state.
        if (_toggle.Toggle.isOn)
        {
            _animator.SetTrigger(ANIMATOR_FLIP);
        }
    }

    private void OnDestroy()
    {
        if (DialogueManager.conversationView != null)
        {
            DialogueManager.conversationView.FinishedSubtitleHandler -= ContinueSubtitles;
        }
    }

    /// <summary>
    /// The reference is not cleared here, so a later stop may target a coroutine that has already
    /// ended.
    /// </summary>
    private void ContinueSubtitles(System.Object sender, EventArgs e)
    {
        if (_delayedContinueCoroutine != null)
        {
            StopCoroutine(_delayedContinueCoroutine);
        }
    }

    private void ToggleChanged(bool value)
    {
        //  if finished typewriting and turned on auto play it should auto play immediately.
        if (value &&
            _finishedTypewriting)
        {
            FinishedTypewriting();
            return;
        }

        //  if turned off auto play stop it from continuing.
        if (!value)
        {
            ContinueSubtitles(null, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Attached from subtitle panel. Called when the UI Typewriter animation starts.
    /// </summary>
    public void StartedTypewriting()
    {
        // Stop delayed conversation from last dialogue.
        if (_delayedContinueCoroutine != null)
        {
            StopCoroutine(_delayedContinueCoroutine);
        }
        _finishedTypewriting = false;
    }

    /// <summary>
    /// Attached from subtitle panel. Called when the UI Typewriter animation has finished making the text visible.
    /// </summary>
    public void FinishedTypewriting()
    {
        _finishedTypewriting = true;
        if (_toggle.Toggle.isOn)
        {
            // Only the newest handle is kept; StartedTypewriting stops it before the next line
            // begins.
            _delayedContinueCoroutine = StartCoroutine(DelayedContinue());
        }
    }

    public IEnumerator DelayedContinue()
    {
        yield return new WaitForSeconds(_autoPlayWaitTime);

        //  in case player turned of auto play in the middle of the delay.
        if (!_finishedTypewriting)
        {
            yield break;
        }

        // if the tutorial window is active wait until it close.
        UIWindowStack tutorialStack = UICanvas.GetCanvasWindowStack(ECanvasType.Tutorial);
        // Restarting the coroutine repeats the full wait time, so the line advances at least one
        // wait interval after the tutorial closes.
        if (tutorialStack != null &&
            tutorialStack.TopWindow != null &&
            tutorialStack.TopWindow.isActiveAndEnabled)
        {
            _delayedContinueCoroutine = StartCoroutine(DelayedContinue());
            yield break;
        }

        // Stops quietly if the conversation view was torn down during the wait.
        if (DialogueManager.conversationView == null)
        {
            _delayedContinueCoroutine = null;
            yield break;
        }

        DialogueManager.conversationView.HandleContinueButtonClick();

        _delayedContinueCoroutine = null;
    }
}
