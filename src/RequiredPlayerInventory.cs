/// <summary>
/// Passes when the shared inventory holds at least a target count of one item type, counted with no
/// package filter; the item and count are saved under item and count.
/// </summary>
public class RequiredPlayerInventory : Requirement
{
    public ItemType itemType;

    public int count;

    public RequiredPlayerInventory(ItemType t, int count)
    {
        itemType = t;
        this.count = count;
    }

    public int CurrentCount()
    {
        return GameManager.Instance.sharedInventory.CountPackedFilter(itemType, FilterPackageSetting.None);
    }

    public override bool IsMet()
    {
        int count = CurrentCount();
        // The local count shadows the field, hence this.count for the target.
        return count >= this.count;
    }

    public override RequirementData GetData()
    {
        RequirementData d = new RequirementData(RequirementType.PlayerInventory);
        d.SetItem("item", itemType);
        d.SetInt("count", count);
        return d;
    }

    public static RequiredPlayerInventory FromData(RequirementData d)
    {
        return new RequiredPlayerInventory(d.GetItem("item"), d.GetInt("count"));
    }
}
