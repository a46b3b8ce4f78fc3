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
