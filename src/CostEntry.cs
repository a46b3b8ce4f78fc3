using System.Collections.Generic;

/// <summary>
/// One editable row of a cost list in the rules menus: an entity (usually an item) and a count.
/// Every edit is reported through onEntryChanged.
/// </summary>
public class CostEntry
{
    public delegate void OnEntryChanged();
    public OnEntryChanged onEntryChanged;

    public EntityId entityId;
    public int count;

    public CostEntry(EntityId entityId, int count)
    {
        this.entityId = entityId;
        this.count = count;
    }

    public CostEntry(ItemType itemType, int count)
        : this(EntityId.FromItem(itemType), count)
    {
    }

    public CostEntry(KeyValuePair<ItemType, int> itemCount)
        : this(itemCount.Key, itemCount.Value)
    {
    }

    /// <summary>
    /// The entry's item, or None when the entity is not an item.
    /// </summary>
    public ItemType itemType
    {
        get
        {
            ItemType t;
            entityId.TryAsItem(out t);
            return t;
        }
    }

    public void AssignCount(int nextCount)
    {
        count = nextCount;
        onEntryChanged?.Invoke();
    }

    public void AssignItem(EntityId nextEntity)
    {
        entityId = nextEntity;
        onEntryChanged?.Invoke();
    }
}
