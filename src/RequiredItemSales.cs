/// <summary>
/// Passes once the game's sales tally for one item type reaches a target count; the item and target
/// round-trip through GetData and FromData under the keys item and count.
/// </summary>
public class RequiredItemSales : Requirement
{
    public ItemType itemType;

    public int count;

    public RequiredItemSales(ItemType t, int count)
    {
        itemType = t;
        this.count = count;
    }

    public int CurrentCount()
    {
        return GameManager.Instance.itemSaleCounts.Count(itemType);
    }

    public override bool IsMet()
    {
        // Inclusive: 10 sold against a count of 10 passes.
        return CurrentCount() >= count;
    }

    public override RequirementData GetData()
    {
        RequirementData d = new RequirementData(RequirementType.SellCount);
        d.SetItem("item", itemType);
        d.SetInt("count", count);
        return d;
    }

    public static RequiredItemSales FromData(RequirementData d)
    {
        return new RequiredItemSales(d.GetItem("item"), d.GetInt("count"));
    }
}
