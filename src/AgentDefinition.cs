/// <summary>
/// The definition of one kind of unit (workers, carts, boats): its cost, speed, inventory slot
/// size, the items it may carry and the resources it may harvest.
/// </summary>
[System.Serializable]
public class AgentDefinition
{
    public ItemType type;
    public bool enabled = true;
    public ItemList cost;
    public float defaultSpeed = 1f;
    public int inventorySlotSize = 1;
    public ItemType fixedInventoryFilter;
    // Invalid means the unit harvests nothing.
    public ItemType harvestableFilter = ItemType.Invalid;

    [System.NonSerialized]
    public ItemFilterCache derivedFixedFilterCache;

    public AgentDefinition()
    {
        cost = new ItemList();
        derivedFixedFilterCache = new ItemFilterCache();
    }

    public AgentDefinition(ItemType type) : this()
    {
        this.type = type;
    }

    public void CalcDerivedFilterCache()
    {
        if (derivedFixedFilterCache == null)
        {
            derivedFixedFilterCache = new ItemFilterCache();
        }
        Crafting.LoadFixedFilterCache(fixedInventoryFilter, derivedFixedFilterCache);
    }

    public AgentDefinition GetCopy()
    {
        AgentDefinition copy = (AgentDefinition)MemberwiseClone();
        copy.cost = new ItemList();
        copy.cost.AddList(cost);
        copy.derivedFixedFilterCache = new ItemFilterCache();
        copy.CalcDerivedFilterCache();
        return copy;
    }
}
