/*
 * Shows one suspect entry: the profile plus three clue slots for motive, evidence and defense. The
 * slots are indexed by the constants from KillerBasedQuestionnaireResponses, so clue array
 * positions and UI array positions match.
 */
using UnityEngine;

public class CaseSuspect : MonoBehaviour
{
    [SerializeField] private ClueUI[] _clues = null;
    [SerializeField] private ProfileUI _profileUI = null;
    [SerializeField] private GameObject _defenceStamp = null;

    public void Setup(Customer suspect, ClueData[] clues)
    {
        _profileUI.Setup(suspect, null, null);

        const int motiveArrayIndex = KillerBasedQuestionnaireResponses.MOTIVE_CLUE_ID;
        SetupClue(motiveArrayIndex, clues[motiveArrayIndex]);
        
        const int evidenceArrayIndex = KillerBasedQuestionnaireResponses.EVIDENCE_CLUE_ID;
        SetupClue(evidenceArrayIndex, clues[evidenceArrayIndex]);
        
        const int defenseArrayIndex = KillerBasedQuestionnaireResponses.DEFENSE_CLUE_ID;
        SetupClue(defenseArrayIndex, clues[defenseArrayIndex], true);
    }

    /// <summary>
    /// A clue whose Clue is null hides its slot, and for the defense slot it also hides the defence
    /// stamp. Otherwise the stamp is switched on and the slot is filled.
    /// </summary>
    public void SetupClue(int arrayIndex, ClueData clue, bool defenceClue = false)
    {
        if(clue.Clue == null)
        {
            _clues[arrayIndex].gameObject.SetActive(false);
            if(defenceClue)
            {
                _defenceStamp.SetActive(false);
            }
            return;
        }

        _defenceStamp.SetActive(true);
        _clues[arrayIndex].Setup(clue);
    }
}
