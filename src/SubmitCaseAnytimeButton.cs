/*
 * Lets the player submit the case early. On Awake the button is made non-interactable if a
 * dialogue conversation is running or the calendar reports a deadline day. Pressing it creates an
 * object carrying SubmitCaseSequence that persists across scene loads.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

[RequireComponent(typeof(OpenPopUpButton), typeof(UIButton))]
public class SubmitCaseAnytimeButton : MonoBehaviour
{
    private UIButton _button;
    private CalendarSaver _calendarSaver;
    
    private void Awake()
    {
        _button = GetComponent<UIButton>();

        // Checked only once, on Awake, so a conversation that starts later does not disable the
        // button here.
        if (DialogueManager.instance != null && DialogueManager.instance.IsConversationActive)
        {
            SetButtonInteractable(false);
        }

        _calendarSaver = FindObjectOfType<CalendarSaver>();
        
        if(_calendarSaver != null && _calendarSaver.AllCalendarData.IsDeadlineDay)
        {
            SetButtonInteractable(false);
        }
    }

    private void SetButtonInteractable(bool interact)
    {
        _button.Interactable = interact;
    }

    public void SubmitCase()
    {
        GameObject submitCaseObject = new GameObject("Submit Case Pressed - Sequence Manager");
        submitCaseObject.AddComponent<SubmitCaseSequence>();
        DontDestroyOnLoad(submitCaseObject);
    }
}
