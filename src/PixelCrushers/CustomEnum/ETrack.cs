namespace PixelCrushers.CustomEnum
{
    /// <summary>
    /// Music track key for MusicPlayer; Lua's ChangeMusic passes it by number.
    /// </summary>
    public enum ETrack
    {
        Menu = 0,
        Cafe = 1,
        AMBIENCE = 2,
    }
}
