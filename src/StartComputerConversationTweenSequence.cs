using System.Collections;
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using UnityEngine;

/// <summary>
/// Start a conversation with specializations for the behaviour of starting a computer conversation tween sequence
/// </summary>
public class StartComputerConversationTweenSequence : TransitionSequence
{
    [SerializeField]
    private GameObject _computerBackground;
    
    [SerializeField]
    private float _fadedDuration = 1f;
    
    [SerializeField]
    private CustomerSeatingFade _fadeScreen;

    [Header("Camera center and Sound Triggers")]
    [SerializeField]
    private CameraController _cameraController;

    [SerializeField]
    private AudioClipCollection _walkSfx;

    /// <summary>
    /// Sequence played for when player clicks to go to computer.
    /// </summary>
    private Sequence _barSeatSequence;

    /// <summary>
    /// Call this method for when we press the computer and want
    /// to play the tween sequence first before starting the conversation on the computer
    /// </summary>
    /// <param name="startConversationCallback">Start conversation callback here</param>
    public void StartSequence(TweenCallback startConversationCallback)
    {
        // A sequence still playing blocks a second click, so the walk sound and fade cannot stack
        // up; the field is cleared on completion, and a killed sequence no longer blocks.
        if (_barSeatSequence != null && _barSeatSequence.IsActive())
        {
            return;
        }

        _barSeatSequence = DOTween.Sequence();

        // Paused at creation so every step is appended before anything runs; OnComplete resets the
        // guard for the next use.
        _barSeatSequence.Pause().OnComplete(ClearBarSeatSequence);
        
        //append tween calls here
        if (_cameraController != null)
        {
            AppendCallback(_barSeatSequence, _cameraController.DisableCameraMove);
            AppendCallback(_barSeatSequence, _cameraController.CenterCameraView);
        }
        
        AppendCallback(_barSeatSequence, PlayWalkSfx);

        // The background is shown only after waiting the fade-in duration, so the swap happens
        // while the screen is covered.
        AppendCallback(_barSeatSequence, _fadeScreen.DoFadeIn);
        AppendDelay(_barSeatSequence, _fadeScreen.FadeInDuration);
        
        AppendCallback(_barSeatSequence, ShowComputerBackground);

        _barSeatSequence.Play();

        // The conversation starts right away, in parallel with the tween, not after it finishes.
        StartShortSequence(startConversationCallback);            
    }

    /// <summary>
    /// Starts the short version of the tween sequence
    /// </summary>
    /// <param name="startConversationCallback">Start conversation callback here</param>
    public void StartShortSequence(TweenCallback startConversationCallback)
    {
        // The handler is subscribed before the conversation starts, so the first entry's state
        // change is not missed.
        ConversationController.OnNewConversationState += GetNewConversationState;

        startConversationCallback.Invoke();
    }

    /// <summary>
    /// Check the current dialogue state here
    /// </summary>
    /// <param name="conversationState">Current conversation state</param>
    private void GetNewConversationState(ConversationState conversationState)
    {
        // Entries with empty text are skipped; only the first entry with text begins the
        // unsubscribe countdown.
        if (string.IsNullOrEmpty(conversationState.subtitle.dialogueEntry.DialogueText))
        {
            return;
        }

        StartCoroutine(EndOfNewConversationState());
    }

    /// <summary>
    /// End the conversation state
    /// </summary>
    private IEnumerator EndOfNewConversationState()
    {
        // The handler stays subscribed for the whole delay, so each text entry seen in that window
        // starts another coroutine.
        yield return new WaitForSeconds(_fadedDuration);
        
        ConversationController.OnNewConversationState -= GetNewConversationState;
    }

    /// <summary>
    /// Play the walking SFX
    /// </summary>
    private void PlayWalkSfx()
    {
        SoundManager.Instance.PlaySoundEffect(_walkSfx.GetRandomizedClipSettings());
    }

    /// <summary>
    /// Clear out the bar seat sequence variable
    /// </summary>
    private void ClearBarSeatSequence()
    {
        _barSeatSequence = null;
    }

    private void ShowComputerBackground()
    {
        _computerBackground.SetActive(true);
    }
}
