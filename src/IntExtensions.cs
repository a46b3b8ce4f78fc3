public static class IntExtensions
{
    /// <summary>
    /// Sets bit number index on the value in place, as GameUtility.SetFlag does.
    /// </summary>
    public static void SetFlag(ref this int flags, int index)
    {
        GameUtility.SetFlag(ref flags, index);
    }
}
