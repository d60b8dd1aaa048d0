using System;
using I2.Loc;
using UnityEngine;

[Serializable]
public class KillerBasedQuestionnaireResponses 
{
    public bool HiddenWhenNotMet;

    /// <summary>
    /// The clue ids double as array indexes: GetClues and CaseSuspect both rely on motive, evidence
    /// and defence sitting at 0, 1 and 2.
    /// </summary>
    public const int CLUE_COUNT = 3;
    public const int MOTIVE_CLUE_ID = 0;
    public const int EVIDENCE_CLUE_ID = 1;
    public const int DEFENSE_CLUE_ID = 2;

    /// <summary>
    ///  The customer id of the potential killer.
    /// </summary>
    [Customer] public int KillerCustomerId = -1;

    public string KillerNameTerm = string.Empty;

    [Clue] public int MotiveClueId = -1;
    [Clue] public int EvidenceClueId = -1;
    [Clue] public int DefenseClueId = -1;

    /// <summary> If set false this case is never the killer thus no 'how' should be asked. </summary>
    public bool IsKiller;

    /// <summary>
    /// Returns exactly CLUE_COUNT entries in motive, evidence, defence order; an id of -1 is passed
    /// to GetClue like any other id.
    /// </summary>
    public Clue[] GetClues(UnlockedClues unlockedClues)
    {
        return new Clue[] { unlockedClues.GetClue(MotiveClueId), unlockedClues.GetClue(EvidenceClueId), unlockedClues.GetClue(DefenseClueId) };
    }
}
