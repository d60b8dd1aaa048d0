/*
 * Forwards Steam overlay open and close notifications to two inspector events. Start waits until
 * SteamManager is initialized before creating the callback, and OnDestroy unregisters it.
 */
using Peldedex.Logs;
using System.Collections;
using Steamworks;
using UnityEngine;
using UnityEngine.Events;

public class SteamOverlay : MonoBehaviour
{
    [SerializeField] private UnityEvent _enabledOverlay = null;
    [SerializeField] private UnityEvent _disabledOverlay = null;

    //create event handler
    private Callback<GameOverlayActivated_t> _overlayActivated;

    private IEnumerator Start() {
        yield return new WaitUntil(() => SteamManager.Initialized);
        _overlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);
    }

    private void OnDestroy() {
        _overlayActivated?.Unregister();
        _overlayActivated = null;
    }

    private void OnGameOverlayActivated(GameOverlayActivated_t pCallback) {
        // A nonzero m_bActive means the overlay has just opened; zero means it closed.
        if (pCallback.m_bActive != 0) {
            _enabledOverlay?.Invoke();
        } else {
            _disabledOverlay?.Invoke();
        }
    }
}
