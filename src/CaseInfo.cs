/*
 * Fills the opening case newspaper with the active questionnaire's date, victim name, charge and
 * district terms, after looking up the scene's Questionnaire and waiting for it to initialize.
 */
using System.Collections;
using I2.Loc;
using UnityEngine;

public class CaseInfo : MonoBehaviour
{
    [SerializeField] private Questionnaire _questionnaire = null;

    [Header("Newspaper")]
    [SerializeField] private Localize _date = null;
    [SerializeField] private Localize _victimName = null;
    [SerializeField] private Localize _charge = null;
    [SerializeField] private Localize _district = null;

    private IEnumerator Start()
    {
        // The serialized reference is replaced by the first Questionnaire found in the scene.
        _questionnaire = FindObjectOfType<Questionnaire>();
        yield return _questionnaire.InitializationWait;

        _date.SetTerm(_questionnaire.Active.CaseDate.mTerm);
        _victimName.SetTerm(_questionnaire.Active.CaseVictimName.mTerm);
        _charge.SetTerm(_questionnaire.Active.CaseCharge.mTerm);
        _district.SetTerm(_questionnaire.Active.CaseDistrict.mTerm);
    }
}
