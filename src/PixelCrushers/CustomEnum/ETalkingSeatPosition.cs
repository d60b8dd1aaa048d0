namespace PixelCrushers.CustomEnum
{
    /// <summary>
    /// Seats on the dialogue screen. A single conversation has one talking seat, which the files
    /// call MainSeat (Lua expressions), CENTER (start sequence) and FIRST (end sequence); all three
    /// are the same value, 0, which is also the default. Multi-conversation seats come from the
    /// customer's MultiConvoCustomers keys, and Lua picks a seat by number.
    /// </summary>
    public enum ETalkingSeatPosition
    {
        MainSeat = 0,
        CENTER = MainSeat,
        FIRST = MainSeat,
    }
}
