/*
 * Holds the candidate ending cutscenes and returns, in list order, each one whose root gate is set
 * and evaluates true. Entries with no gate are skipped without the warning ShouldPlay would log.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObject/Cutscenes/Ending Cutscene Data Collection")]
public class EndingCutsceneDataCollection : ScriptableObject
{
    [SerializeField]
    private List<EndingCutsceneData> _possibleCutscenes;

    public bool AreAnyCutscenesSet => _possibleCutscenes != null && _possibleCutscenes.Count > 0;

    public List<EndingCutsceneData> GetAppropriateCutscenes()
    {
        var appropriateGates = new List<EndingCutsceneData>();

        foreach (var possibleCutscene in _possibleCutscenes)
        {
            if (possibleCutscene.BaseLogicGate != null && possibleCutscene.BaseLogicGate.IsTrue())
            {
                appropriateGates.Add(possibleCutscene);
            }
        }

        return appropriateGates;
    }
}
