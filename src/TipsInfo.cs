/*
 * Sets the newspaper's current-objective text from the active questionnaire. The Lua variable
 * ObjectiveNumber (default 0) indexes into TipCurrentObjective.
 */
using I2.Loc;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.AddressableAssets;

public class TipsInfo : MonoBehaviour
{
    [SerializeField]
    private Questionnaire _questionnaire;

    [Header("Newspaper")]
    [SerializeField]
    private Localize _currentObjective;

    // Start is called before the first frame update
    void Start()
    {
        // The serialized reference is overwritten by a scene search.
        _questionnaire = FindObjectOfType<Questionnaire>();

        int objectiveNumber = DialogueLua.GetVariable("ObjectiveNumber", 0);
        _currentObjective.SetTerm(_questionnaire.Active.TipCurrentObjective[objectiveNumber].mTerm);
    }
}
