/// <summary>
/// A path piece that joins several of its sides at once. includedPaths holds which sides or
/// segments are present; subclasses say how the bits map to the four cardinal sides.
///
/// A path dir names one segment through the block: 0 runs N-S, 1 runs E-W, and 2 to 5 are the
/// turns N-E, E-S, S-W and W-N, so turn k joins sides k - 2 and (k - 1) mod 4.
/// </summary>
public class MultiPathRoot : AgentPath
{
    public int includedPaths;

    /// <summary>
    /// The cardinal sides this piece opens onto, one bit per side.
    /// </summary>
    public virtual int IncludedCardinalDirs()
    {
        return includedPaths & 15;
    }

    public override bool HasPathFacing(MoveDir moveDir)
    {
        int dir = (int)moveDir;
        if (dir < 0 || dir >= 4)
            return false;

        return GameUtility.IsFlagSet(IncludedCardinalDirs(), dir);
    }

    /// <summary>
    /// An end piece, joined to at most one neighbour, is reshaped when a path is drawn onto it;
    /// a piece joined on two or more sides gets a segment appended instead.
    /// </summary>
    public bool ShouldUpdateEndpoint()
    {
        return numConnectedNeighbors < 2;
    }

    /// <summary>
    /// The path dir this end piece takes when a new path joins it from worldDir: a turn or a
    /// straight from its one connected side, or a straight along worldDir when it has none. -1
    /// when the new path would come in on the connected side itself.
    /// </summary>
    public int PathDirForAppendingNeighbor(int worldDir)
    {
        if (worldDir < 0 || worldDir >= 4)
            return -1;

        for (int i = 0; i < 4 && i < connectedNeighbors.Length; i++)
        {
            if (!connectedNeighbors[i])
                continue;

            if (i == worldDir)
                return -1;

            return PathDirForNeighborDirs(i, worldDir);
        }

        return worldDir % 2;
    }

    /// <summary>
    /// The path dir a build cursor takes to place another piece like this one, or -1 when it has
    /// no segment.
    /// </summary>
    public virtual int DerivedCursorPathDir()
    {
        int cardinalDirs = IncludedCardinalDirs();
        int first = -1;
        for (int i = 0; i < 4; i++)
        {
            if (!GameUtility.IsFlagSet(cardinalDirs, i))
                continue;

            if (first == -1)
            {
                first = i;
                continue;
            }

            return PathDirForNeighborDirs(first, i);
        }

        return first == -1 ? -1 : first % 2;
    }

    public static int DirForPath(int pathDir, bool first)
    {
        switch (pathDir)
        {
            case 0:
                return first ? 0 : 2;
            case 1:
                return first ? 1 : 3;
            case 2:
            case 3:
            case 4:
            case 5:
                return first ? pathDir - 2 : (pathDir - 1) % 4;
        }

        return -1;
    }

    /// <summary>
    /// The two cardinal side bits a path dir opens; 0 for -1 or any other unknown value.
    /// </summary>
    public static int IncludedCardinalDirsForPathDir(int pathDir)
    {
        int a = DirForPath(pathDir, true);
        int b = DirForPath(pathDir, false);
        if (a == -1 || b == -1)
            return 0;

        return (1 << a) | (1 << b);
    }

    /// <summary>
    /// The path dir joining two cardinal sides: a straight for opposite sides, a turn otherwise.
    /// -1 when the sides are the same or not cardinal.
    /// </summary>
    public static int PathDirForNeighborDirs(int dirA, int dirB)
    {
        if (dirA < 0 || dirA >= 4 || dirB < 0 || dirB >= 4 || dirA == dirB)
            return -1;

        if (GridData.Inverse(dirA) == dirB)
            return dirA % 2;

        int wanted = (1 << dirA) | (1 << dirB);
        for (int pathDir = 2; pathDir < 6; pathDir++)
        {
            if (IncludedCardinalDirsForPathDir(pathDir) == wanted)
                return pathDir;
        }

        return -1;
    }

    public override void GetData(StructureData d)
    {
        base.GetData(d);
        d.SetInt("includedPaths", includedPaths);
    }

    protected override void LoadFromData(StructureData data)
    {
        base.LoadFromData(data);
        if (data.TryGetInt("includedPaths", out var loadedPaths))
            includedPaths = loadedPaths;
    }

    protected override void PasteData(StructureData data)
    {
        base.PasteData(data);
        if (data.TryGetInt("includedPaths", out var pastedPaths) && pastedPaths != 0)
            includedPaths = pastedPaths;
    }

    protected static bool IsStraight(int cardinalDirs)
    {
        return cardinalDirs == 5 || cardinalDirs == 10;
    }

    protected static int CountDirs(int cardinalDirs)
    {
        int count = 0;
        for (int i = 0; i < 4; i++)
        {
            if (GameUtility.IsFlagSet(cardinalDirs, i))
                count++;
        }

        return count;
    }
}
