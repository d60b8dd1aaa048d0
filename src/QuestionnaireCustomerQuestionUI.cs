/*
 * Represents one killer question row with a localized dropdown. Link sets the question, replaces
 * the dropdown's term list with the given killer name terms, and refreshes the options. Each
 * dropdown selection is forwarded through OnCustomerAnswerGiven.
 */
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
 
public class QuestionnaireCustomerQuestionUI : MonoBehaviour
{
    [SerializeField] private Localize _questionLoc;
 
    [SerializeField] private LocalizeDropdown _killerOptionsLoc;
    
    [SerializeField] private TMP_Dropdown _killerOptionsDropdown;

    public delegate void AnswerCustomerEvent(int optionId);

    public AnswerCustomerEvent OnCustomerAnswerGiven;

    public void Link(string localizeTerm, List<string> killerNames)
    {
        _questionLoc.SetTerm(localizeTerm);
        
        _killerOptionsDropdown.ClearOptions();
        
        _killerOptionsLoc._Terms.Clear();
        _killerOptionsLoc._Terms.AddRange(killerNames);
        _killerOptionsLoc.UpdateLocalizationTMPro();

        // The value passed on is the dropdown's option index, not a customer ID.
        _killerOptionsDropdown.onValueChanged.AddListener(SetNewKiller);
    }

    private void SetNewKiller(int optionId)
    {
        OnCustomerAnswerGiven?.Invoke(optionId);
    }
}
