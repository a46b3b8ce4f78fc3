/// <summary>
/// Metadata of ground and road nodes. Besides the plain neighbours it keeps, per direction, the
/// road sub node an agent using sub paths steps into.
/// </summary>
public class NavMetadataGround : NavMetadata
{
    public NavData[] subNodeNeighbors;

    public override void CreateNeighborMetadata(int numNeighbors)
    {
        base.CreateNeighborMetadata(numNeighbors);
        subNodeNeighbors = new NavData[4];
    }

    public override void Reset()
    {
        base.Reset();
        subNodeNeighbors = null;
    }
}
