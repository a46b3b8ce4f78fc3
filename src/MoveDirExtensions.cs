public static class MoveDirExtensions
{
    /// <summary>
    /// The opposite direction; None stays None.
    /// </summary>
    public static MoveDir Inverse(this MoveDir dir)
    {
        return GridData.InverseMove(dir);
    }

    /// <summary>
    /// The grid direction of the move: N to W are 0 to 3, up 8, down 9, None -1.
    /// </summary>
    public static int ToWorldDir(this MoveDir dir)
    {
        return GridPos.GlobalDirForMoveDir(dir);
    }
}
