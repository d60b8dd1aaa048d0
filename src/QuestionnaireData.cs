/*
 * ScriptableObject holding one case's authored data: the per-suspect responses, the victim, the
 * intro and case newspaper terms, the clue total, the detective used for the end sequence, and the
 * end-of-case newspaper terms. Private serialized fields are exposed through read-only properties,
 * and the components here read them through the Questionnaire's Active data. End headlines come
 * from the two HeadlineInfo lists when both have entries, with the max, mid and min terms as
 * fallbacks chosen by the tracker's correctness result.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.AddressableAssets;

[CreateAssetMenu(menuName = "ScriptableObject/Case/Questionnaire")]
public class QuestionnaireData : ScriptableObject
{
    /// <summary>
    /// A collection of responses for each suspect who could be the killer.
    /// </summary>
    public List<KillerBasedQuestionnaireResponses> Questions = new List<KillerBasedQuestionnaireResponses>();

    /// <summary>
    ///  The customer id of the victim.
    /// </summary>
    [Customer]
    public int VictimCustomerId = -1;

    ////////////////////
    // NEWSPAPER
    ////////////////////

    public Sprite NewspaperCoverImage => _notebookVisual;
    /// <summary>
    /// Backs NewspaperCoverImage, which NewspaperInfo assigns as the intro newspaper's cover
    /// sprite.
    /// </summary>
    [SerializeField] private Sprite _notebookVisual;
    
    [SerializeField] private List<LocalizedString> _tipCurrentObjective = new List<LocalizedString>();
    public List<LocalizedString> TipCurrentObjective => _tipCurrentObjective;
    
    /// <summary>
    /// Read by NewspaperInfo for the intro newspaper title, alongside the body text and date terms
    /// below.
    /// </summary>
    [SerializeField] private LocalizedString _newspaperTitle = null;
    public LocalizedString NewspaperTitle => _newspaperTitle;
    
    [SerializeField] private LocalizedString _newspaperBodyText = null;
    public LocalizedString NewspaperBodyText => _newspaperBodyText;
    
    [SerializeField] private LocalizedString _newspaperDate = null;
    public LocalizedString NewspaperDate => _newspaperDate;

    /// <summary>
    /// CaseInfo reads this term and the three case terms below for the case newspaper.
    /// </summary>
    [SerializeField] private LocalizedString _caseDate = null;
    public LocalizedString CaseDate => _caseDate;
    
    [SerializeField] private LocalizedString _caseVictimName = null;
    public LocalizedString CaseVictimName => _caseVictimName;
    
    [SerializeField] private LocalizedString _caseCharge = null;
    public LocalizedString CaseCharge => _caseCharge;

    [SerializeField] private LocalizedString _caseDistrict = null;
    public LocalizedString CaseDistrict => _caseDistrict;

    ////////////////////
    // AMOUNT OF CLUES
    ////////////////////
    /// <summary>
    /// The total amount of clues the player can find for this specific case, without taking multiple killers into account.
    /// </summary>
    public float AmountOfClues => _amountOfClues;
    /// <summary>
    /// Stored as a float but compared for exact equality with the found-clue count in StatisticsUI.
    /// The find-all-clues achievement fires only when the two match, for example 12 found against
    /// 12.
    /// </summary>
    [SerializeField] private float _amountOfClues;

    /// <summary>
    /// Use this detective's conversation for the end case sequence seen when submitting a case.
    /// </summary>
    [SerializeField, Customer] private int _detectiveID;
    public int DetectiveID => _detectiveID;

    ////////////////////
    // CASE COMPLETION
    ////////////////////
    
    [SerializeField] private LocalizedString _endCaseDate = null;
    /// <summary>
    /// Shown as the end newspaper date by CaseEndInfo.
    /// </summary>
    public LocalizedString EndCaseDate => _endCaseDate;

    /// <summary>
    /// CaseEndInfo shows the first entry whose logic gate is true, so list order sets priority; the
    /// same holds for the sub-headline list.
    /// </summary>
    [SerializeField] private List<HeadlineInfo> _mainHeadlineInfo = new List<HeadlineInfo>();
    public List<HeadlineInfo> MainHeadlineInfo => _mainHeadlineInfo;
    [SerializeField] private List<HeadlineInfo> _subHeadlineInfo = new List<HeadlineInfo>();
    public List<HeadlineInfo> SubHeadlineInfo => _subHeadlineInfo;
    
    // Fallbacks in case endcase headlines / info arrays are empty

    [SerializeField] private LocalizedString _endCaseHeadlineMax = null;
    /// <summary>
    /// These are used only when either headline list is empty: Max for a correct solve, Mid for
    /// partially correct, and Min for anything else, for headline and sub-headline alike.
    /// </summary>
    public LocalizedString EndCaseHeadlineMax => _endCaseHeadlineMax;
    [SerializeField] private LocalizedString _endCaseHeadlineMid = null;
    public LocalizedString EndCaseHeadlineMid => _endCaseHeadlineMid;
    [SerializeField] private LocalizedString _endCaseHeadlineMin = null;
    public LocalizedString EndCaseHeadlineMin => _endCaseHeadlineMin;
    [SerializeField] private LocalizedString _endCaseSubHeadlineMax = null;
    public LocalizedString EndCaseSubHeadlineMax => _endCaseSubHeadlineMax;
    [SerializeField] private LocalizedString _endCaseSubHeadlineMid = null;
    public LocalizedString EndCaseSubHeadlineMid => _endCaseSubHeadlineMid;
    [SerializeField] private LocalizedString _endCaseSubHeadlineMin = null;
    public LocalizedString EndCaseSubHeadlineMin => _endCaseSubHeadlineMin;
    /// <summary>
    /// The case number, title and victim question terms are set on the end newspaper regardless of
    /// the solve result.
    /// </summary>
    [SerializeField] private LocalizedString _endCaseCaseNumber = null;
    public LocalizedString EndCaseCaseNumber => _endCaseCaseNumber;
    [SerializeField] private LocalizedString _endCaseTitle = null;
    public LocalizedString EndCaseTitle => _endCaseTitle;
    [SerializeField] private LocalizedString _endCaseVictimQuestion = null;
    public LocalizedString EndCaseVictimQuestion => _endCaseVictimQuestion;
}
