/*
 * Represents one clue question row. Link sets the question term, shows the assigned clue's name or
 * an empty-answer term, and hooks the select button so that pressing it raises OnQuestionSelected
 * with this row and its question term. Answer later replaces the shown answer.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class QuestionnaireClueQuestionUI : MonoBehaviour
{
    [SerializeField] private Localize _questionLoc;
    [SerializeField] private UIButton _select;
    [SerializeField] private Localize _answerField;
    [SerializeField] private LocalizedString _emptyAnswer;
    
    public delegate void QuestionSelectedEvent(QuestionnaireClueQuestionUI clueQuestion, string questionTerm);

    public QuestionSelectedEvent OnQuestionSelected;
    
    public void Link(string localizeTerm, Clue assignedAnswer)
    {
        _questionLoc.SetTerm(localizeTerm);

        if (assignedAnswer)
            Answer(assignedAnswer);
        else
            _answerField.SetTerm(_emptyAnswer.mTerm);
        
        _select.OnPressed += ThrowSelectionEvent;
    }
    
    private void ThrowSelectionEvent(UIButton button)
    {
        // Passes the term currently on the question Localize, which is the one Link set.
        OnQuestionSelected?.Invoke(this, _questionLoc.mTerm);
    }

    public void Answer(Clue clue)
    {
        _answerField.SetTerm(clue.Name.mTerm);
    }
}
