namespace PixelCrushers.CustomEnum
{
    /// <summary>
    /// Identifies a tutorial sequence. No code names a segment: each TutorialSequence is given its
    /// number in the inspector and Lua's tutorial calls pass it by number.
    /// </summary>
    public enum ETutorialSegment
    {
    }
}
