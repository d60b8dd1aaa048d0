using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ClueCombinationData
{
    /// <summary>
    /// Every id in this list must be present for a combination to give its result clue.
    /// </summary>
    [Clue]
    public List<int> ClueIds = new List<int>();

    [Clue]
    public int ResultingClue = -1;
}

[CreateAssetMenu(menuName = "ScriptableObject/Clues/CombinationContainer")]
public class ClueCombinationContainer : ScriptableObject
{
    public List<ClueCombinationData> ClueCombinations = new List<ClueCombinationData>();

    /// <summary>
    /// Validates if the clueIdCombination has a valid combination
    /// </summary>
    /// <param name="clueIdCombination"></param>
    /// <param name="partialMatch"></param>
    /// <returns> resulting Id of combination if a match has been found </returns>
    /// <returns> returns -1 if no match was found</returns>
    public int ValidateCombination(List<int> clueIdCombination, out bool partialMatch)
    {
        bool foundPartial = false;
        foreach (var combination in ClueCombinations)
        {
            bool fullMatch = true;
            int correctMatches = 0;
            foreach (var combinationId in combination.ClueIds)
            {
                if (!clueIdCombination.Contains(combinationId))
                {
                    // The other ids still count, in any order; a match count of 1 or less does not count as partial.
                    fullMatch = false;
                    continue;
                }
                correctMatches++;
            }

            if (fullMatch)
            {
                partialMatch = true;
                return combination.ResultingClue;
            }
            else if (correctMatches > 1)
            {
                foundPartial = true;
            }
        }

        partialMatch = foundPartial;
        return -1;
    }

    /// <summary>
    /// Gives the ingredient list of the first combination that yields clueId; the caller gets a
    /// reference to the stored list, not a copy.
    /// </summary>
    public bool IsCombined(int clueId, out List<int> usedClues)
    {
        foreach (var combination in ClueCombinations)
        {
            if (combination.ResultingClue == clueId)
            {
                usedClues = combination.ClueIds;
                return true;
            }
        }

        usedClues = null;
        return false;
    }
}
