/*
 * Relays the C# events of the linked MiniGameSetup to UnityEvents that can be wired in the
 * Inspector: player start, point hit, and game finished with its success flag.
 */
using UnityEngine;
using UnityEngine.Events;

public class MiniGameEvents : MonoBehaviour
{
    [SerializeField]
    private MiniGameSetup _miniGame;
    
    [Tooltip("When the player starts dragging its cursor draggable")]
    public UnityEvent OnPlayerStart;

    [Tooltip("When the player hits an ingredient on the path")]
    public UnityEvent OnPointHit;

    [Tooltip("When the minigame finishes either by the player reaching the end or the chaser catching the player")]
    public UnityEvent<bool> OnComplete;

    private void Start()
    {
        Link(_miniGame);
    }

    /// <summary>
    /// This runs once from Start, and nothing here unsubscribes these handlers.
    /// </summary>
    private void Link(MiniGameSetup setup)
    {
        setup.OnPlayerStart += ThrowPlayerStartEvent;
        setup.OnPointHit += ThrowPointHitEvent;
        setup.OnGameFinished += ThrowCompleteEvent;
    }

    private void ThrowPlayerStartEvent()
    {
        OnPlayerStart?.Invoke();
    }

    private void ThrowPointHitEvent()
    {
        OnPointHit?.Invoke();
    }

    private void ThrowCompleteEvent(bool gameSuccess)
    {
        // The flag is passed on unchanged from the setup's finished event.
        OnComplete?.Invoke(gameSuccess);
    }
}
