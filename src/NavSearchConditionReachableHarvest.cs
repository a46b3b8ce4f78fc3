/// <summary>
/// Searches toward a harvest target and stops at the first reachable node holding the same item,
/// so an agent that cannot stand on the target still finds a spot of the same resource.
/// </summary>
public class NavSearchConditionReachableHarvest : NavSearchCondition
{
    public ItemType harvestItemType = ItemType.None;

    public override void Reset()
    {
        base.Reset();
        harvestItemType = ItemType.None;
    }

    public override bool MeetsRequirement(NavData n)
    {
        if (n == null)
            return false;

        if (n == targetNode)
            return true;

        if (harvestItemType == ItemType.None)
            return false;

        var item = n.resourceItem;
        return item != ItemType.None && Item.MatchesFilterCache(item, harvestItemType);
    }
}
