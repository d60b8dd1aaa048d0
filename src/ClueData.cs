/*
 * Groups a clue with its flags, presentation state and combination clues.
 */
using System.Collections.Generic;

public struct ClueData
{
    public Clue Clue;
    public bool IsCombined;
    public bool IsNew;
    public UnlockedClueSaver.ECluePresentationState CluePresentationState;
    public List<Clue> CombinationClues;
}
