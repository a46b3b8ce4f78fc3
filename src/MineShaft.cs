/// <summary>
/// A tunnel under the ground that joins deposits to a mine. Shafts next to each other form one
/// network, which the mine walks from its own edge.
/// </summary>
public class MineShaft : AgentPath
{
    /// <summary>
    /// Named after the deposit it reaches, when there is one.
    /// </summary>
    public override string Title()
    {
        if (block != null && block.itemSource != null)
        {
            return base.Title() + " (" + TextDisplay.LabelForItem(block.itemSource.item) + ")";
        }
        return base.Title();
    }

    /// <summary>
    /// Mines near a changed shaft work out their networks again.
    /// </summary>
    public override void QueueLinkablePositions()
    {
        base.QueueLinkablePositions();
        BuildingManager.Instance.FlagLinkableMinesWithStaleMineShaftNetwork(block.Position);
    }
}
