/*
 * Builds one row of the dialogue log. SetupDialogueLogEntry sets the localization terms for
 * speaker and message, picks a text colour, then hides both texts by zeroing alpha while keeping
 * the chosen colour as the fade target. WaitUntilMessageFilled lets a caller wait until the
 * localized message has been laid out with a height. DoFadeIn then animates both texts from
 * transparent to that stored colour, so setup must run first or the fade uses the default white
 * colours.
 */
using System.Collections;
using I2.Loc;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Represents a single logged dialogue entry
/// </summary>
public class DialogueLogEntry : MonoBehaviour
{
    /// <summary>
    /// Filled with the actor name after spaces are removed, e.g. "Old Man" gives
    /// "Characters/CHARACTER_OldMan"; used only when the customer loader finds no customer by that
    /// name.
    /// </summary>
    private const string CHARACTER_TERM = "Characters/CHARACTER_{0}";
    /// <summary>
    /// Placeholders are conversation ID, entry ID and the actor name as stored, spaces kept, e.g.
    /// conversation 3, entry 12.
    /// </summary>
    private const string MESSAGE_ENTRY_TERM = "Dialogue System/Conversation/{0}/Entry/{1}/{2}/Dialogue Text";
    /// <summary>
    /// Compared against actor names with spaces already removed.
    /// </summary>
    private const string PLAYER_NAME = "Player";
    private const string NARRATOR_NAME = "Narrator";

    //--------------------
    //  VARIABLES
    //--------------------
    #region Private Variables
    [SerializeField]
    private Localize _speaker;
    [SerializeField]
    private Localize _message;
    [SerializeField]
    private TMP_Text _speakerText;
    [SerializeField]
    private TMP_Text _messageText;

    [SerializeField]
    private Color _singleColour = Color.white;
    [SerializeField]
    private Color _playerColour = Color.blue;
    [SerializeField]
    private Color _narratorColour = Color.grey;

    [SerializeField]
    private float _fadeDuration = 1;

    private Color _startingColour = Color.white;
    private Color _endingColour = Color.white;
    #endregion

    //--------------------
    //  METHODS
    //--------------------
    #region Startup
    /// <summary>
    /// Sets up the dialogue log
    /// </summary>
    public void SetupDialogueLogEntry(DialogueEntry entry, CustomerLoader customerLoader, bool isMulti)
    {
        // Without a conversation model the texts keep their prefab terms and colours, and a later
        // fade lerps white to white.
        if (DialogueManager.ConversationModel == null)
        {
            return;
        }

        _message.SetTerm(GetEntryTerm(entry));
        // Stripping spaces lets the name match PLAYER_NAME or NARRATOR_NAME and serve as the
        // customer lookup ID.
        var rawCharacterName = DialogueManager.ConversationModel.GetCharacterInfo(entry.ActorID).Name.Replace(" ", "");
        _speaker.SetTerm(GetCharacterTerm(rawCharacterName, customerLoader, isMulti));
        SetSpeakerMessageColours(rawCharacterName, customerLoader, isMulti);
        // The colour just chosen becomes the fade target; the message text fades to the speaker's
        // colour too.
        _startingColour = _speakerText.color;
        _startingColour.a = 0;
        _endingColour = _speakerText.color;
        _speakerText.color = _startingColour;
        _messageText.color = _startingColour;
    }

    /// <summary>
    /// Waits for display of log to be filled in
    /// </summary>
    public IEnumerator WaitUntilMessageFilled()
    {
        RectTransform messageTransform = _message.transform as RectTransform;
        // The null check ends the wait if the object is destroyed meanwhile; a height above zero
        // means layout has sized the message.
        yield return new WaitUntil(() => messageTransform == null || messageTransform.sizeDelta.y > 0);
        yield return null;
    }
    #endregion

    /// <summary>
    /// Sets the speaker's name colour and the message colour
    /// </summary>
    private void SetSpeakerMessageColours(string actorName, CustomerLoader customerLoader, bool isMulti)
    {
        // Set based on mode
        if (SettingsManager.LightMode)
        {
            // Light mode overrides every speaker-specific colour.
            _speakerText.color = Color.black;
            _messageText.color = Color.black;
            return;
        }

        // Set to player colour
        if (actorName == PLAYER_NAME)
        {
            _speakerText.color = _playerColour;
            _messageText.color = _playerColour;
            return;
        }
        // Set to narrator colour
        else if (actorName == NARRATOR_NAME)
        {
            _speakerText.color = _narratorColour ;
            _messageText.color = _narratorColour ;
            return;
        }

        // Outside multi or eavesdrop conversations, every speaker other than player and narrator
        // shares one colour.
        if (!isMulti)
        {
            _speakerText.color = _singleColour;
            _messageText.color = _singleColour;
            return;
        }

        // Get customer dialogue colour
        Customer customer = customerLoader.GetCustomerFromNameID(actorName);
        // An unknown customer leaves the texts at their current colours.
        if (customer != null)
        {
            _speakerText.color = customer.DialogueLogColour;
            _messageText.color = customer.DialogueLogColour;
        }
    }

    /// <summary>
    /// Parses the character's name into a localization term
    /// </summary>
    private string GetCharacterTerm(string actorName, CustomerLoader customerLoader, bool isMulti)
    {
        if (DialogueManager.ConversationModel == null)
        {
            return "";
        }

        Customer customer = customerLoader.GetCustomerFromNameID(actorName);
        if (customer == null)
        {
            return string.Format(CHARACTER_TERM, actorName);
        }

        // Multi conversations show the customer's true name term, others the displayed name term.
        if (isMulti)
        {
            return customer.TrueName.mTerm;
        }
        else
        {
            return customer.DisplayedName.mTerm;
        }
    }

    /// <summary>
    /// Parses the entry's details into a localization term
    /// </summary>
    private string GetEntryTerm(DialogueEntry entry)
    {
        return string.Format(MESSAGE_ENTRY_TERM, entry.conversationID.ToString(), entry.id.ToString(), DialogueManager.ConversationModel.GetCharacterInfo(entry.ActorID).Name);
    }

    /// <summary>
    /// Performs a fade-in on the log entry texts
    /// </summary>
    public void DoFadeIn()
    {
        // Each call starts its own untracked coroutine.
        CoroutineAssistant.AssistCoroutine(FadeEntryIn());
    }

    /// <summary>
    /// Fades text from transparent to visible
    /// </summary>
    private IEnumerator FadeEntryIn()
    {
        var elapsedTime = 0f;

        while (elapsedTime < _fadeDuration)
        {
            elapsedTime += Time.deltaTime;
            // On the last frame the ratio can pass 1, but Color.Lerp clamps it, so the texts end
            // exactly at the ending colour.
            _speakerText.color = Color.Lerp(_startingColour, _endingColour, elapsedTime / _fadeDuration);
            _messageText.color = Color.Lerp(_startingColour, _endingColour, elapsedTime / _fadeDuration);
            yield return null;
        }
    }
}
