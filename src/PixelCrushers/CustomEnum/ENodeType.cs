namespace PixelCrushers.CustomEnum
{
    /// <summary>
    /// Tags the dialogue entries the game jumps to or reacts to (DialogueEntry.nodeType).
    /// ValueToAssignEnumWithPopUpInEditor is 0, so an entry nobody tagged is not mistaken for a
    /// special node. Serve and Leave are the buttons' names for the ServeDrink and LeaveEarly nodes
    /// (the ones the entry helper caches), so they share those values.
    /// </summary>
    public enum ENodeType
    {
        ValueToAssignEnumWithPopUpInEditor = 0,
        DrunkCustomer = 1,
        CheckTime = 2,
        ServeDrink = 3,
        LeaveEarly = 4,
        PresentClue = 5,
        MixDrink = 6,
        SubmitCase = 7,
        ReviewClues = 8,
        CalendarHub = 9,
        IntroMixing = 10,
        ReturnToAfterDrinkMixing = 11,
        Wasted = 12,
        Served = 13,
        StartConversationOnRetry = 14,

        Serve = ServeDrink,
        Leave = LeaveEarly,
    }
}
