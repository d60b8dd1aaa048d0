namespace PixelCrushers.CustomEnum
{
    /// <summary>
    /// Identifies a single-step achievement event (SingleAchievementEvent.Trigger); Lua's
    /// UnlockAchievement passes it by number.
    /// </summary>
    public enum ESingleAchievement
    {
        MEET_CUSTOMER = 0,
        FindClue = 1,
        ClueFound = 2,
        FindAllClues = 3,
        MiniGame = 4,
        UnlockedAchievement = 5,
        NoCocktailRecipeFound = 6,
        EavesdropFound = 7,
        FavouriteCocktailFound = 8,
        AccusationFullCorrectFound = 9,
    }
}
