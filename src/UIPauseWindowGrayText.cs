/*
 * Greys out a list of texts and later restores them. The restore colour for every text is the
 * colour the first text had at Awake.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class UIPauseWindowGrayText : MonoBehaviour
{
    [SerializeField] Color _newColour = Color.gray;

    [SerializeField] List<TMP_Text> _textToGray = new List<TMP_Text>();

    Color _startingColour = Color.white;

    void Awake()
    {
        // With an empty list the restore colour stays white. Texts that started in different
        // colours all return to the first text's colour.
        if (_textToGray.Count > 0)
            _startingColour = _textToGray[0].color;
    }



    public void ChangeColour(bool enabled)
    {
        foreach (TMP_Text text in _textToGray)
        {
            if (enabled)
                text.color = _startingColour;
            else
                text.color = _newColour;
        }
    }
}
