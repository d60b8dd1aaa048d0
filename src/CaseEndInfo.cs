/*
 * Fills the end-of-case newspaper once the active questionnaire is ready. It waits for the
 * questionnaire to initialize, asks the statistics tracker how correctly the case was solved,
 * picks headline terms from that result, and then sets the date, case number, title and victim
 * question terms. Headlines come from the condition-gated headline lists when both lists have
 * entries; otherwise they come from fixed max, mid and min terms chosen by the correctness value.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

public class CaseEndInfo : MonoBehaviour
{
    [SerializeField] private Questionnaire _questionnaire = null;
    [SerializeField] private StatisticsTracker _tracker = null;

    [Header("Newspaper")]
    [SerializeField] private Localize _date = null;
    [SerializeField] private Localize _headline = null;
    [SerializeField] private Localize _subHeadline = null;
    [SerializeField] private Localize _caseNumber = null;
    [SerializeField] private Localize _title = null;
    [SerializeField] private Localize _suspectQuestion = null;

    private IEnumerator Start()
    {
        // Active is read only after this wait, so every term set below depends on the
        // questionnaire having finished initializing.
        yield return _questionnaire.InitializationWait;
        yield return _tracker.AmountCorrectlyFound(SetHeadlines);

        _date.SetTerm(_questionnaire.Active.EndCaseDate.mTerm);
        _caseNumber.SetTerm(_questionnaire.Active.EndCaseCaseNumber.mTerm);
        _title.SetTerm(_questionnaire.Active.EndCaseTitle.mTerm);
        _suspectQuestion.SetTerm(_questionnaire.Active.EndCaseVictimQuestion.mTerm);
    }

    /// <summary>
    /// Receives the tracker's correctness result. The fixed terms are used whenever either headline
    /// list is empty, even if the other list has entries.
    /// </summary>
    private void SetHeadlines(int correct)
    {
        if (_questionnaire.Active.MainHeadlineInfo.Count == 0 || _questionnaire.Active.SubHeadlineInfo.Count == 0)
        {
            // Fallbacks in case endcase headlines / content info arrays are empty
            if (correct == StatisticsTracker.CORRECT)
            {
                _headline.SetTerm(_questionnaire.Active.EndCaseHeadlineMax.mTerm);
                _subHeadline.SetTerm(_questionnaire.Active.EndCaseSubHeadlineMax.mTerm);
            }
            else if (correct == StatisticsTracker.PARTIALLYCORRECT)
            {
                _headline.SetTerm(_questionnaire.Active.EndCaseHeadlineMid.mTerm);
                _subHeadline.SetTerm(_questionnaire.Active.EndCaseSubHeadlineMid.mTerm);
            }
            else
            {
                _headline.SetTerm(_questionnaire.Active.EndCaseHeadlineMin.mTerm);
                _subHeadline.SetTerm(_questionnaire.Active.EndCaseSubHeadlineMin.mTerm);
            }

            return;
        }

        SetContentHeadlines();
    }

    private void SetContentHeadlines()
    {
        // Takes the first entry, in list order, whose gate is true. If no gate is true, the
        // headline keeps whatever term it already had.
        foreach (HeadlineInfo info in _questionnaire.Active.MainHeadlineInfo)
        {
            if (info.BaseLogicGate.IsTrue())
            {
                _headline.SetTerm(info.Headline.mTerm);
                break;
            }
        }

        foreach (HeadlineInfo info in _questionnaire.Active.SubHeadlineInfo)
        {
            if (info.BaseLogicGate.IsTrue())
            {
                _subHeadline.SetTerm(info.Headline.mTerm);
                break;
            }
        }
    }
}
