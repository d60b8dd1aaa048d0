/*
 * If a Dialogue System conversation is active, GoToMainMenu sets StopEvents on the scene's
 * customer event starter and stops all conversations; otherwise it does nothing.
 */
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using UnityEngine;

[RequireComponent(typeof(UIButton))]
public class MainMenuButton : MonoBehaviour
{
    [SerializeField] private CustomerEventStarter _eventStarter;

    private void Awake()
    {
        _eventStarter = FindObjectOfType<CustomerEventStarter>();
    }

    public void GoToMainMenu()
    {
        if (DialogueManager.Instance != null && DialogueManager.Instance.isConversationActive)
        {
            _eventStarter.StopEvents = true;
            DialogueManager.Instance.StopAllConversations();
        }
    }
}
