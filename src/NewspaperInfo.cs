/*
 * Fills the intro newspaper from the active questionnaire. It sets the title, date and body text
 * terms and the cover sprite, and passes the case index to the cutscene button.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class NewspaperInfo : MonoBehaviour
{
    [SerializeField] private Questionnaire _questionnaire;

    [Header("Newspaper")]
    [SerializeField] private Localize _title;
    [SerializeField] private Localize _date;
    [SerializeField] private Localize _bodyText;
    [SerializeField] private Image _bodyImage;
    [SerializeField] private PlayCutsceneButton _playCutsceneButton;


    private void Start()
    {
        // Unlike CaseInfo, it reads Active without waiting for initialization, so the
        // questionnaire must already be ready when Start runs.
        _questionnaire = FindObjectOfType<Questionnaire>();

        _title.SetTerm(_questionnaire.Active.NewspaperTitle.mTerm);
        _date.SetTerm(_questionnaire.Active.NewspaperDate.mTerm);
        _bodyText.SetTerm(_questionnaire.Active.NewspaperBodyText.mTerm);
        _bodyImage.sprite = _questionnaire.Active.NewspaperCoverImage;

        _playCutsceneButton.SetCaseIndex(_questionnaire.CaseIndex);
    }
}
