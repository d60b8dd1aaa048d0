/*
 * Handles choosing a clue from the notebook: outside a conversation the clue goes to the selection
 * UI, during one a confirmation popup names the customer and the clue. Confirming notifies
 * listeners, steps back one UI window and moves the dialogue to the clue's node; cancelling
 * re-highlights the last clue and clears the selection.
 */
using I2.Loc;

using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;

public class NotebookClues : MonoBehaviour
{
    [SerializeField] private ClueUISelection _selection;
    [SerializeField] private UnityEvent _onClueGiven;
    [SerializeField] private PopUpData _giveCluePopup;
    private const string TAG_CLUE = "clue";
    private const string TAG_CUSTOMER = "customer";

    private LocalizedString _customerName = null;
    private Clue _selectedClue = null;

    public PopUpData GiveCluePopUp => _giveCluePopup;

    public delegate void ClueGivenEvent(Clue givenClue);
    public ClueGivenEvent OnClueGiven;

    public delegate void ClueCanceledEvent();
    public ClueCanceledEvent OnClueCanceled;

    private void OnEnable()
    {
        if (PixelCrushers.DialogueSystem.DialogueManager.isConversationActive)
        {
            DialogueStarter starter = FindObjectOfType<DialogueStarter>();

            // Cached here because OpenClueDialogue fills the popup's customer tag from it.
            _customerName = starter.CurrentCustomer.DisplayedName;
        }
        GetComponent<OpenPopUpButton>();
    }

    public void OpenClueDialogue(Clue selectedClue)
    {
        if(!PixelCrushers.DialogueSystem.DialogueManager.isConversationActive)
        {
            _selection.ShowClueUI(selectedClue);
        }
        else
        {
            _giveCluePopup.ResetTagCleanMessage();
            _giveCluePopup.ReplaceTag(TAG_CUSTOMER, _customerName);
            _giveCluePopup.ReplaceTag(TAG_CLUE, selectedClue.Name);

            _giveCluePopup.Create(new List<UnityAction> { null, CancelGivingClue}, GiveClue);

            _onClueGiven?.Invoke();
            // GiveClue acts on this field, and CancelGivingClue sets it back to null so a later
            // GiveClue does nothing.
            _selectedClue = selectedClue;
        }
    }

    public void GiveClue() 
    {
        if (_selectedClue != null)
        {
            OnClueGiven?.Invoke(_selectedClue);
            UIWindow.Back();
            DialogueStarter.GoToNode(_selectedClue);
        }
    }

    public void CancelGivingClue()
    {
        _selection.HighlightLastClue();
        _selectedClue = null;
        OnClueCanceled?.Invoke();
    }
}
