/// <summary>
/// A road or foot path node. It holds four sub nodes, one a quarter block toward each side, so
/// agents can keep to lanes and pass one another on the same tile.
/// </summary>
public class NavDataRoad : NavDataGround
{
    public readonly NavDataSubPath[] subNodes;

    public NavDataRoad(GridPos p) : base(p)
    {
        subNodes = new NavDataSubPath[4];
        for (int i = 0; i < subNodes.Length; i++)
        {
            subNodes[i] = new NavDataSubPath(this, i);
        }
    }

    public override NavDataSubPath[] SubNodes()
    {
        return subNodes;
    }

    public override NavDataType DataType()
    {
        return NavDataType.Road;
    }

    public override void LoadBlockAttributes(Block b, NavPathType precalculatedPathType)
    {
        base.LoadBlockAttributes(b, precalculatedPathType);

        foreach (var subNode in subNodes)
        {
            subNode.LoadBlockAttributes(b, precalculatedPathType);
        }
    }

    public override void CalcLocalMetadata()
    {
        base.CalcLocalMetadata();

        // Sub nodes follow their parent, so those already in use are recalculated with it.
        foreach (var subNode in subNodes)
        {
            if (subNode.navMetadata != null)
                subNode.CalcLocalMetadata();
        }
    }

    public override void CalcNavNeighbors()
    {
        base.CalcNavNeighbors();

        foreach (var subNode in subNodes)
        {
            if (subNode.navMetadata?.navNeighbors != null)
                subNode.CalcNavNeighbors();
        }
    }

    /// <summary>
    /// From its centre a road node steps into its own lane on each side.
    /// </summary>
    protected override void CalcSubNodeNeighbors()
    {
        if (!(navMetadata is NavMetadataGround g) || g.subNodeNeighbors == null)
            return;

        for (int i = 0; i < 4; i++)
        {
            g.subNodeNeighbors[i] = subNodes[i];
        }
    }

    public override bool IsOccupiedRecursive()
    {
        if (isOccupied)
            return true;

        foreach (var subNode in subNodes)
        {
            if (subNode.isOccupied)
                return true;
        }

        return false;
    }

    public override void ClearOccupyingAgentsRecursive()
    {
        base.ClearOccupyingAgentsRecursive();

        foreach (var subNode in subNodes)
        {
            subNode.ClearOccupyingAgentsRecursive();
        }
    }

    public override void RemoveDependentData()
    {
        base.RemoveDependentData();

        foreach (var subNode in subNodes)
        {
            subNode.RemoveDependentData();
        }
    }
}
