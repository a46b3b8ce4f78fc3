/// <summary>
/// Passes once the game's production tally for one item type reaches a target count; it mirrors the
/// sales requirement but reads production counts instead.
/// </summary>
public class RequiredProductionCount : Requirement
{
    public ItemType itemType;

    public int count;

    public RequiredProductionCount(ItemType t, int count)
    {
        itemType = t;
        this.count = count;
    }

    public int CurrentCount()
    {
        return GameManager.Instance.itemProductionCounts.Count(itemType);
    }

    public override bool IsMet()
    {
        int count = CurrentCount();
        // The local count shadows the field, so this.count is the target; 10 produced against 10
        // passes.
        return count >= this.count;
    }

    public override RequirementData GetData()
    {
        RequirementData d = new RequirementData(RequirementType.ProductionCount);
        d.SetItem("item", itemType);
        d.SetInt("count", count);
        return d;
    }

    public static RequiredProductionCount FromData(RequirementData d)
    {
        return new RequiredProductionCount(d.GetItem("item"), d.GetInt("count"));
    }
}
