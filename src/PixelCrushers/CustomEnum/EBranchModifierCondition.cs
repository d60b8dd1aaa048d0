namespace PixelCrushers.CustomEnum
{
    /// <summary>
    /// Conditions shown on a response button (DialogueEntry.branchModifierConditions). Compared by
    /// order: every value below Unvisited is expected to have an icon; Unvisited only marks the
    /// response as new.
    /// </summary>
    public enum EBranchModifierCondition
    {
        Sold = 0,
        Angry = 1,
        NotAngry = 2,
        TierOne = 3,
        TierTwo = 4,
        TierThree = 5,
        NotTierThree = 6,
        Sober = 7,
        Tipsy = 8,
        Drunk = 9,
        Unvisited = 10,
    }
}
