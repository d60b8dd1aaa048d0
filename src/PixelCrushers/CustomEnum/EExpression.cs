namespace PixelCrushers.CustomEnum
{
    /// <summary>
    /// Key for a customer's talking sprites; Lua passes it by number. None is 0 and clears the
    /// talking seat's sprite.
    /// </summary>
    public enum EExpression
    {
        None = 0,
        Normal = 1,
    }
}
