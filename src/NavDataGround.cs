/// <summary>
/// A node on open ground. Its metadata also records, per direction, the facing sub node of a
/// neighbouring road, so agents that use sub paths can step straight into a road lane.
/// </summary>
public class NavDataGround : NavData
{
    public NavDataGround(GridPos p) : base(p)
    {
    }

    public override void CreateMetadata()
    {
        navMetadata = new NavMetadataGround();
    }

    public override NavDataType DataType()
    {
        return NavDataType.Ground;
    }

    public override void CalcNavNeighbors()
    {
        base.CalcNavNeighbors();
        CalcSubNodeNeighbors();
    }

    /// <summary>
    /// Terrain rises and falls across a block, so a node on the terrain takes its edges from the
    /// terrain's sides.
    /// </summary>
    public override void CalcLocalMetadataNavHeights()
    {
        base.CalcLocalMetadataNavHeights();
        if (!BlockManager.IsTerrainPos(position))
            return;

        for (int i = 0; i < 4; i++)
        {
            navMetadata.SetGlobalNavEdge(i, TerrainManager.GlobalEdgeHeight(position.x, position.z, i));
        }
    }

    /// <summary>
    /// Beside a side with no node at the same height, the node a height step up or down is the
    /// neighbour when its facing edge meets this node's edge.
    /// </summary>
    public override NavData CalcAgentPathNeighbor(int dirInt)
    {
        var n = base.CalcAgentPathNeighbor(dirInt);
        if (n != null || dirInt >= 4)
            return n;

        var side = position.Offset(dirInt);
        for (int dy = 1; dy >= -1; dy -= 2)
        {
            var step = NavManager.GetNode(new GridPos(side.x, side.y + dy, side.z));
            if (step != null && IsNavigableHeightDifference(GetOrCreateLocalMetadata().GetGlobalNavEdge(dirInt), step.GetOrCreateLocalMetadata().GetGlobalNavEdge(GridData.Inverse(dirInt))))
                return step;
        }

        return null;
    }

    protected virtual void CalcSubNodeNeighbors()
    {
        if (!(navMetadata is NavMetadataGround g) || g.subNodeNeighbors == null)
            return;

        for (int i = 0; i < 4; i++)
        {
            g.subNodeNeighbors[i] = FacingSubNode(navMetadata.navNeighbors[i], i);
        }
    }

    /// <summary>
    /// The sub node of a road neighbour on the side that faces back toward a mover heading in
    /// dir, or null when the neighbour has no sub nodes.
    /// </summary>
    protected static NavData FacingSubNode(NavData neighbor, int dir)
    {
        var subNodes = neighbor?.SubNodes();
        if (subNodes == null)
            return null;

        return subNodes[GridData.Inverse(dir)];
    }
}
