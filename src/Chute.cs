/// <summary>
/// A slide that workers drop items into; the items roll along it on their own. The flow direction
/// is learned from the first item that leaves it.
/// </summary>
public class Chute : AgentPath
{
    /// <summary>
    /// The direction items left the chute in; None until one has.
    /// </summary>
    public MoveDir derivedMoveDir = MoveDir.None;

    /// <summary>
    /// A worker may drop items here while the chute's node is free and it leads somewhere.
    /// </summary>
    public bool IsValidDropoff()
    {
        if (isBeingRemoved || cachedNavNode == null || cachedNavNode.isOccupied)
        {
            return false;
        }
        return numConnectedNeighbors > 0 || SpawnMoveDirection() != MoveDir.None;
    }

    /// <summary>
    /// The direction a dropped item starts moving in: the learned flow, or else the chute's only
    /// outlet.
    /// </summary>
    public MoveDir SpawnMoveDirection()
    {
        if (derivedMoveDir != MoveDir.None)
        {
            return derivedMoveDir;
        }
        return GetSoloMoveDirection(cachedNavNode);
    }

    /// <summary>
    /// A changed chute layout may flow another way, so the learned direction is forgotten.
    /// </summary>
    public override void ScanConnections()
    {
        base.ScanConnections();
        derivedMoveDir = MoveDir.None;
    }
}
