/*
 * Opens the notebook's clue dialogue for the linked clue. An opened flag makes repeat presses do
 * nothing until the notebook reports a cancel.
 */
using UnityEngine;
using Peldedex.Logs;

[RequireComponent(typeof(UIButton))]
public class GiveClueButton : MonoBehaviour
{
    [SerializeField]
    private NotebookClues _notebookClues;

    private Clue _clue;

    private bool _opened;

    private void OnDestroy()
    {
        // Removing a handler that was never added does nothing, so this is fine even if no popup
        // opened.
        _notebookClues.OnClueCanceled -= CanceledClue;
    }

    public void OpenPresentPopup()
    {
        if (_opened)
        {
            return;
        }

        if (_clue == null)
        {
            this.PostWarning("Should not be able to press this button if no clue is linked");
            return;
        }

        _opened = true;
        _notebookClues.OnClueCanceled += CanceledClue;
        _notebookClues.OpenClueDialogue(_clue);
    }

    private void CanceledClue()
    {
        _opened = false;
        // The handler unsubscribes itself, so each open adds exactly one subscription.
        _notebookClues.OnClueCanceled -= CanceledClue;
    }

    /// <summary>
    /// Used for UnityEvents.
    /// </summary>
    public void LinkClue(Clue clue)
    {
        _clue = clue;
    }
}
