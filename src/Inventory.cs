using System.Collections.Generic;

/// <summary>
/// What every inventory offers. SlotInventory keeps any number of type-constrained slots;
/// SingleItemInventory is the allocation-free one-slot case used by vehicles and resources.
/// </summary>
public abstract class Inventory
{
    public WorldEntity parentEntity;

    /// <summary>
    /// Sum of all slot counts, kept in step by each subclass.
    /// </summary>
    public int totalItemCount;

    public bool isStorage;
    public bool usesSharedInventory;
    public bool isExpandable;
    public bool forceSlotUniqueness;
    public bool acceptsOnlySellable;
    public bool isOutputOnly;
    public bool isDeletionPrevented;
    public bool drawAsGrid;

    /// <summary>
    /// Capacity of each slot an expandable inventory adds for itself.
    /// </summary>
    public int expandableSlotCapacity;

    protected HashSet<ItemType> reusableUniqueItemSet;

    public delegate void OnChanged(Inventory inventory);
    public OnChanged onChangedDelegate;

    public delegate void OnAdded(ItemCount added);
    public OnAdded onAddedDelegate;

    //
    // Direct item queries
    //
    public abstract ItemType AnyItem();
    public abstract ItemType AnyItem(ItemType filter);
    public abstract ItemType AnyItem(NavPathType filter);
    public abstract ItemType RandomItem(ItemType filter);
    public abstract ItemType AnyItemInList(ICollection<ItemType> filter);
    public abstract bool CanSupplyItem(ItemType itemType);
    public abstract bool HasItemWithFilter(ItemType filter);
    public abstract bool IsCompatibleType(ItemType type);
    public abstract bool MatchesFilter(ItemFilter testFilter);

    public bool HasItemInList(List<ItemType> filter)
    {
        return AnyItemInList(filter) != ItemType.None;
    }

    //
    // Counting
    //
    public int Count()
    {
        return totalItemCount;
    }

    public abstract int Count(ItemType itemType);
    public abstract int Count(ItemType itemType, SlotFilter slotFilter);
    public abstract int CountFilter(ItemType searchFilter);
    public abstract int CountPackedFilterList(EntityFilterList filterList);
    public abstract int CountPackedFilter(ItemType searchFilter, FilterPackageSetting packageFilter);
    public abstract int SlotsOfType(SlotType itemSlotType);
    public abstract void CalcUniqueOwnedItems(HashSet<ItemType> targetSet);

    /// <summary>
    /// Items held that match any filter in the list; an empty list counts everything.
    /// </summary>
    public int CountList(List<ItemType> filter)
    {
        if (filter == null || filter.Count == 0)
        {
            return totalItemCount;
        }
        HashSet<ItemType> owned = GameUtility.GetFreshItemHashSet();
        CalcUniqueOwnedItems(owned);
        int count = 0;
        foreach (ItemType t in owned)
        {
            foreach (ItemType f in filter)
            {
                if (Item.MatchesFilterCache(t, f))
                {
                    count += Count(t);
                    break;
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Enough items matching the type or filter.
    /// </summary>
    public bool CanAfford(ItemType testItem, int count)
    {
        return CountFilter(testItem) >= count;
    }

    //
    // Checking for capacity
    //
    public abstract bool IsDefaultItemTarget(ItemType type);
    public abstract bool HasSpaceForSingleItem(ItemType type, SlotFilter slotFilter);
    public abstract bool HasSpaceForItem(ItemType type, int count, SlotFilter slotFilter);
    public abstract bool HasAnyRemainingCapacity();
    public abstract bool HasSpaceForAnyItemInList(List<ItemType> list, SlotFilter slotFilter);
    public abstract int RemainingItemCapacity(ItemType type, SlotFilter slotFilter);
    public abstract bool HasTransferCapacity(ItemFilterCache testCache, SlotFilter slotFilter);

    public virtual bool HasMinimumSpaceForItem(ItemType type, int minimumCount, SlotFilter slotFilter)
    {
        return HasSpaceForItem(type, minimumCount, slotFilter);
    }

    public bool HasSpaceForSingleItem(ItemType type)
    {
        return HasSpaceForSingleItem(type, SlotFilter.None);
    }

    public bool HasSpaceForItem(ItemType type, int count)
    {
        return HasSpaceForItem(type, count, SlotFilter.None);
    }

    public int RemainingItemCapacity(ItemType type)
    {
        return RemainingItemCapacity(type, SlotFilter.None);
    }

    /// <summary>
    /// Room for a recipe output. Outputs that Building.OnCrafted does not put in slots (currencies,
    /// research, upgrades, units, non-physical utilities) always fit, and so do filters.
    /// </summary>
    public bool HasSpaceForProductionOutput(ItemType type, int count)
    {
        if (Item.IsCurrency(type) || Item.IsResearch(type) || Item.IsUpgrade(type) || Item.IsFilter(type)
            || Item.IsWorkerUnit(type) || (Item.IsUtility(type) && !Item.IsPhysicalUtility(type)))
        {
            return true;
        }
        return RemainingItemCapacity(type, SlotFilter.None) >= count;
    }

    //
    // Adding items
    //
    public abstract int TryAddItem(ItemType type, int minCount, int maxCount, SlotFilter slotFilter);
    public abstract int AddItem(ItemType type, int count, SlotFilter slotFilter);
    public abstract int TryDepositIntoPreferredSlot(ItemType depositType, int maxAmount);

    public int AddItem(ItemType type, int count = 1)
    {
        return AddItem(type, count, SlotFilter.None);
    }

    /// <summary>
    /// SlotInventory adds past its limits; here the items are added as AddItem adds them.
    /// </summary>
    public virtual void AddItemNoLimits(ItemType type, int count)
    {
        AddItem(type, count, SlotFilter.None);
    }

    /// <summary>
    /// Adds every entry; whatever does not fit is lost.
    /// </summary>
    public void Add(ItemList list, SlotFilter slotFilter)
    {
        foreach (KeyValuePair<ItemType, int> entry in list.items)
        {
            if (entry.Value > 0)
            {
                AddItem(entry.Key, entry.Value, slotFilter);
            }
        }
    }

    /// <summary>
    /// Adds as much of each entry as there is room for.
    /// </summary>
    public void TryAddList(ItemList list)
    {
        foreach (KeyValuePair<ItemType, int> entry in list.items)
        {
            int count = System.Math.Min(entry.Value, RemainingItemCapacity(entry.Key, SlotFilter.None));
            if (count > 0)
            {
                AddItem(entry.Key, count, SlotFilter.None);
            }
        }
    }

    //
    // Removing items
    //
    public abstract void ResetToDefault();
    public abstract void Clear();
    public abstract void RemoveItemFromSlot(ItemType type, int count, ItemSlot slot);
    public abstract void RemoveItemWithSlotFilter(ItemType type, int count, SlotFilter slotFilter);

    public void RemoveItem(ItemType type, int count)
    {
        RemoveItemWithSlotFilter(type, count, SlotFilter.None);
    }

    //
    // Slots
    //
    public abstract void InitializeFromSlots(List<ItemSlot> slotList);
    public abstract void AddSlot(ItemSlot slot);
    public abstract ItemSlot PreferredSlotToTransferFrom(ItemType testItemType);
    public abstract void SetSlotCapacity(int capacity);
    public abstract void FillDesignatedSlotsToCapacity();
    public abstract void FillDesignatedSlotsToCapacityPercent(float percent);

    public void CreateStorageSlots(int numSlots, int slotCapacity)
    {
        for (int i = 0; i < numSlots; i++)
        {
            AddSlot(new ItemSlot(SlotType.Storage, ItemType.None, slotCapacity));
        }
    }

    public void CreateAgentSlot(ItemType designatedType, int capacity, SlotType slotType = SlotType.WorkerTransport)
    {
        AddSlot(new ItemSlot(slotType, designatedType, capacity));
    }

    /// <summary>
    /// Leaves exactly one empty carrying slot of this type and capacity.
    /// </summary>
    public virtual void CreateOrUpdateSingleAgentSlot(ItemType designatedType, int capacity)
    {
        ResetToDefault();
        AddSlot(new ItemSlot(SlotType.WorkerTransport, designatedType, capacity));
    }

    //
    // Transfers
    //
    public abstract InventoryTransferResult TransferAllPossible(Inventory toInventory, ItemFilterCache filterCache,
        SlotFilter slotFilter);

    /// <summary>
    /// TransferAllPossible limited to maxAmount items; inventories without slot rules ignore the
    /// limit.
    /// </summary>
    public virtual InventoryTransferResult TransferAllPossibleSlots(Inventory toInventory, ItemFilterCache filterCache,
        SlotFilter slotFilter, int maxAmount)
    {
        return TransferAllPossible(toInventory, filterCache, slotFilter);
    }

    public abstract void TransferToPlayer();

    //
    // Summaries
    //
    public abstract ItemList ToItemList();
    public abstract void CalcItemListMetadata();
    protected abstract void CalcDynamicValues();

    public void NotifyChangeDelegates()
    {
        onChangedDelegate?.Invoke(this);
    }
}
