/*
 * Fills a tooltip's serialized text fields with a list of strings, one per field by index. The two
 * counts must match exactly; otherwise a warning is posted and every field keeps its previous
 * text.
 */
using PixelCrushers.DialogueSystem;
using Peldedex.Logs;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class AdditionalTextFieldsTooltip : TooltipBase
{
    [SerializeField]
    private List<TMP_Text> _textFields;

    public void SetupText(List<string> textToFillFieldsWith)
    {
        if (_textFields.Count != textToFillFieldsWith.Count)
        {
            this.PostWarning($"Attempted to setup text on tooltip with additional string data, but text field and passed string count did not match! ({_textFields.Count} versus {textToFillFieldsWith.Count})");
            return;
        }

        for (int i = 0; i < textToFillFieldsWith.Count; i++)
        {
            _textFields[i].text = textToFillFieldsWith[i];
        }
    }
}
