/*
 * Models one inventory slot that holds a count of a single item type. It tracks a designated type
 * (what the slot is set to accept), a filled type (what is actually inside), a raw capacity and an
 * adjusted capacity, and an active flag. Acceptance checks such as CanCurrentlyAccept,
 * HasAnyCapacity and RemainingItemCapacity come before TryAddItem, which does the actual addition.
 * In filter-conversion slots, each incoming item is scaled by Item.ConvertedFilterValue.
 * isFilterConversion changes only when CalcFilterConversion runs, which Init does. Changes are
 * reported through onChangedDelegate, the parent entity and the parent inventory's
 * onAddedDelegate.
 */
using System;
using UnityEngine;

public class ItemSlot
{
    [NonSerialized]
    public Inventory parentInventory;

    public SlotType baseSlotType;

    // The base item type this slot is designated to accept, or None if undesignated
    public ItemType designatedItemType;

    // Exact item type currently in the inventory. Set only when an item is actually
    // inside the slot. Should be set only by use of the TryAddItem or AddItem methods
    public ItemType filledItemType { get; private set; }

    /// <summary>
    /// In filter-conversion slots this counts converted units, not the items put in: with a
    /// multiplier of 2, adding 3 items raises it by 6.
    /// </summary>
    public int itemCount { get; private set; }

    public FilterPackageSetting slotPackageSetting;
    public int rawCapacity; // Capacity of slot before adjustments
    public int itemCapacity; // Amount that can fit into slot based on fill type

    public delegate void OnChanged();
    [NonSerialized]
    public OnChanged onChangedDelegate; // might be null

    public bool active;
    public int nextOutputIndex;
    [NonSerialized]
    public bool isFilterConversion; // True if spare capacity evenly filled by filter(e.g. input fuel); false if stack sized (ouput, default)
    // NOTE: should only be set by CalcFilterConversion

    public void Clear()
    {
        // Empties the slot, deactivates it and drops the package setting, but keeps the designated
        // type and both capacities, and fires no change delegates.
        itemCount = 0;
        nextOutputIndex = 0;
        active = false;
        filledItemType = ItemType.None;
        slotPackageSetting = FilterPackageSetting.None;
    }

    public ItemSlot GetCopy()
    {
        // parentInventory and onChangedDelegate are not copied, so the copy is detached:
        // IsDeleteable returns false for it and change notifications stop at the copy.
        return new ItemSlot
        {
            baseSlotType = this.baseSlotType,
            designatedItemType = this.designatedItemType,
            filledItemType = this.filledItemType,
            slotPackageSetting = this.slotPackageSetting,
            itemCount = this.itemCount,
            rawCapacity = this.rawCapacity,
            itemCapacity = this.itemCapacity,
            active = this.active,
            isFilterConversion = this.isFilterConversion,
            nextOutputIndex = this.nextOutputIndex
        };
    }

    public ItemSlot()
    {
    }

    public ItemSlot(SlotType slotType, ItemType itemType, int rawCapacity)
    {
        this.Init(slotType, itemType, rawCapacity);
    }

    public void Init(SlotType slotType, ItemType itemType, int capacity)
    {
        this.baseSlotType = slotType;
        this.designatedItemType = itemType;
        this.rawCapacity = capacity;
        // Both capacities start equal. SetFillTypeAndCapacity and Resize are the only code here
        // that changes itemCapacity later.
        this.itemCapacity = capacity;
        this.active = true;
        this.CalcFilterConversion();
    }

    public void CalcFilterConversion()
    {
        // Only Input and Fuel slots can convert, and only when the designated type is a conversion
        // filter. A Storage slot with the same designated type stays a normal stack slot.
        isFilterConversion = (baseSlotType == SlotType.Input || baseSlotType == SlotType.Fuel)
            && Item.IsConversionFilter(designatedItemType);
    }

    // NOTE: explictly not called automatically in CalcFilterConversion to avoid
    // validating all fuel slots when only one changes
    public void ValidateFilterConversion()
    {
        // Rewrites the filled type back to the designated filter and keeps the count. If itemCount
        // is 0, InitializeContents returns early and the mismatched filled type stays.
        if (isFilterConversion && filledItemType != ItemType.None && filledItemType != designatedItemType)
        {
            // Clean up this filter conversion, it's been assigned a preset
            this.InitializeContents(designatedItemType, itemCount);
        }
    }

    public bool IsDeleteable()
    {
        // A slot without a parent inventory is never deleteable.
        return parentInventory != null && parentInventory.isDeletionPrevented == false;
    }

    public bool IsFilterAssignable()
    {
        ItemType fixedFilter = GetParentFixedFilter();
        // A building, conveyor or structure with a fixed inventory filter blocks assignment unless
        // that fixed value is itself a filter.
        if (fixedFilter != ItemType.None && !Item.IsFilter(fixedFilter))
        {
            return false;
        }
        // Any slot in a storage inventory is assignable. Elsewhere only Storage and
        // WorkerTransport slots are.
        if (parentInventory != null && parentInventory.isStorage)
        {
            return true;
        }
        return baseSlotType == SlotType.Storage || baseSlotType == SlotType.WorkerTransport;
    }

    public bool IsSlotTypeAssignable()
    {
        if (parentInventory != null && parentInventory.isStorage)
            return true;
        else
            return false;
    }

    bool acceptsPackages
    {
        get
        {
            // we check packageSetting in CanCurrentlyAccept, so we can accept any FilterPackageSetting here
            return designatedItemType == ItemType.FilterPackage
                || baseSlotType == SlotType.Storage
                || baseSlotType == SlotType.WorkerTransport;
        }
    }

    public bool isFull
    {
        // Compares against itemCapacity, while remainingCapacity and the capacity maths in
        // TryAddItem use rawCapacity.
        get { return itemCount >= itemCapacity; }
    }

    // If a slot is disabled or set to deliver only, it cannot offer items as currently set
    public bool CanCurrentlyTransferOut()
    {
        if (!active || filledItemType == ItemType.None)
            return false;
        return MatchesSlotFilter(SlotFilter.Withdraw);
    }

    public bool CanCurrentlyProvide(ItemType searchType)
    {
        if (!active)
            return false;

        if (filledItemType != ItemType.None)
            return Item.MatchesFilterCache(filledItemType, searchType) && baseSlotType != SlotType.Input;
        else if (designatedItemType != ItemType.None && Item.MatchesFilterCache(designatedItemType, searchType))
        {
            // An empty Output slot designated for a matching type always reports it can provide.
            // An empty Storage slot needs a positive itemCount.
            if (baseSlotType == SlotType.Output)
                return true;
            else if (baseSlotType == SlotType.Storage)
            {
                return itemCount > 0;
            }
        }
        return false;
    }

    public bool IsPotentialTransferSource()
    {
        return active && filledItemType != ItemType.None && MatchesSlotFilter(SlotFilter.TrainCargoOutput);
    }

    public bool MatchesTransferFilterOut(ItemFilterCache filterCache)
    {
        // items and filters are handled the same in transfer. Internally, filters actually
        // place what amounts to an item in the slot.
        
        ItemType filledTypeForFilter = filledItemType;
        // A null cache means no restriction, so any content passes.
        return filterCache == null || filterCache.IsAccepted(filledTypeForFilter);
    }

    public bool MatchesSlotFilter(SlotFilter testFilter)
    {
        if (testFilter == SlotFilter.None)
            return true;

        // testFilter is treated as a set of flags, and the slot's type must be one of them
        // according to GameUtility.IsFlagSet.
        return GameUtility.IsFlagSet((int)testFilter, (int)this.baseSlotType);
    }

    /// <summary>
    /// The checks run in a fixed order: active, not full, slot filter, then the item's kind. Filter
    /// items return before any conversion maths.
    /// </summary>
    public bool CanCurrentlyAccept(ItemType testItemType, SlotFilter slotFilter)
    {
        if (!active)
        {
            LogInventorySlot("Slot not active, not accepting item");
            return false;
        }

        if (isFull)
        {
            LogInventorySlot("Slot is full, not accepting item");
            return false;
        }

        if (!MatchesSlotFilter(slotFilter))
        {
            LogInventorySlot("Slot filter mismatch, not accepting item");
            return false;
        }

        if (Item.IsFilter(testItemType))
        {
            // A filter item fits only in an undesignated slot or in one designated to exactly that
            // filter.
            return designatedItemType == testItemType || designatedItemType == ItemType.None;
        }

        if (isFilterConversion)
        {
            // Example: capacity 10, count 7, converted value 2 gives 9 and is accepted. At count 9
            // it gives 11 and is rejected unless GameManager.allowFilterOverflow is set.
            int convertedValue = Item.ConvertedFilterValue(testItemType, designatedItemType);
            if (convertedValue == 0)
            {
                LogInventorySlot("Slot converted value is 0, not accepting item");
                return false;
            }

            if (GameManager.allowFilterOverflow)
                return true;

            return itemCount + convertedValue <= itemCapacity;
        }

        // if slot is already filled, only allow testItemType that matches what's in it
        if (filledItemType != ItemType.None)
            return testItemType == filledItemType;

        // we've already checked for the FilterPackageSettingFilter, so check for designatedItemType directly on slots/conveyors
        // note that this also stops placing packages in a normal input slot (designated)
        if (Item.IsPackage(testItemType) && !acceptsPackages)
            return false;

        return Item.MatchesPackageFilter(testItemType, designatedItemType, slotPackageSetting);
    }

    public override string ToString()
    {
        return "Slot "+baseSlotType+" "+designatedItemType+"/"+filledItemType+" "+itemCount+"/"+rawCapacity;
    }

    public int remainingCapacity
    {
        get
        {
            // Goes negative if overflow or AddItemNoLimits pushed itemCount above rawCapacity.
            return rawCapacity - itemCount;
        }
    }

    public int MaxCapacityForItem(ItemType item)
    {
        // Currently the same raw capacity for every item type.
        return rawCapacity;
    }

    public void SetFillTypeAndCapacity(ItemType item)
    {
        // The filled type is set before the capacity check, so it changes even when the error path
        // returns early.
        filledItemType = item;
        if (rawCapacity == 0)
        {
            Debug.LogError("Raw capacity not specified: " + item);
            return;
        }

        itemCapacity = MaxCapacityForItem(item);
    }

    public float FillPercent()
    {
        // With itemCapacity 0 the float division gives infinity, or NaN when itemCount is also 0.
        return (float)itemCount / (float)itemCapacity;
    }

    public void ActivateChangeDelegates()
    {
        if (onChangedDelegate != null)
            onChangedDelegate();
        if (parentInventory != null)
            parentInventory.parentEntity.OnPropertyChanged();
    }

    public void Empty()
    {
        // Contents are cleared before listeners run, and the parent recomputes its metadata only
        // after they have seen the empty slot.
        SetAsEmpty();
        ActivateChangeDelegates();
        if (parentInventory != null)
            parentInventory.CalcItemListMetadata();
    }

    public void AddItemNoLimits(ItemType type, int itemsToTransfer)
    {
        // No capacity or acceptance check is made, so the count can exceed capacity. The parent's
        // add delegate fires only for a positive amount.
        itemCount += itemsToTransfer;
        if (filledItemType != type)
        {
            SetFillTypeAndCapacity(type);
        }
        if (itemsToTransfer > 0 && parentInventory?.onAddedDelegate != null)
            parentInventory.onAddedDelegate(new ItemCount(type, itemsToTransfer));
    }

    public int TryAddItem(ItemType type, int itemsToTransfer)
    {
        // THIS IS WHERE ITEMS ARE ACTUALLY PUT INTO SLOTS
        // RETURNS THE NUMBER OF ITEMS ADDED

        if (isFull)
        {
            return 0;
        }

        ItemType countAsType = type;
        int addCountMultiplier = 1;
        if (isFilterConversion)
        {
            // For filterConversions, the filter stored in the slot
            // will determine how full the slot is (designatedItemType)
            addCountMultiplier = Item.ConvertedFilterValue(type, designatedItemType);
            countAsType = designatedItemType;
            // This will fallback to 1 if not set.
            if (addCountMultiplier == 0)
            {
                Debug.LogError("! Unexpected 0 fuel value for item " + type);
                addCountMultiplier = 1;
            }
        }

        // Example: raw capacity 10, count 3, multiplier 2. 7/2 = 3 items fit, so a request for 5
        // moves 3 and the count becomes 9.
        int itemsThatFit = remainingCapacity / addCountMultiplier;
        if (itemsThatFit == 0 && GameManager.allowFilterOverflow && Item.IsFilter(designatedItemType))
        {
            // At count 9 the division gives 0, so one extra item is let in when overflow is
            // allowed for a filter-designated slot, and the count reaches 11.
            itemsThatFit = 1;
        }
        int transferred = Math.Min(itemsToTransfer, itemsThatFit);

        // The return value is in source items, but the count grows by the converted amount.
        itemCount += transferred * addCountMultiplier;

        if (filledItemType != countAsType)
        {
            // must precede ActivateChangeDelegates
            SetFillTypeAndCapacity(countAsType);
        }

        // Listeners receive the incoming item type, not the designated filter the slot counts it
        // as.
        if (transferred > 0 && parentInventory?.onAddedDelegate != null)
            parentInventory.onAddedDelegate(new ItemCount(type, transferred));

        return transferred;
    }

    public void AssignDesignatedType(EntityId entityId)
    {
        ItemType nextType;
        bool isItem = entityId.TryAsItem(out nextType);
        // Ids that are not items leave the slot unchanged and raise no notification.
        if (!isItem)
        {
            return;
        }
        designatedItemType = nextType;
        // Listeners run before slotPackageSetting is reset, so they still see the old package
        // setting.
        ActivateChangeDelegates();
        slotPackageSetting = FilterPackageSetting.None;
    }

    public void SetAsEmpty()
    {
        // NOTE: do not change activation or designatedItemType
        itemCount = 0;
        filledItemType = ItemType.None;
    }

    public void InitializeContents(ItemType t, int count)
    {
        // A count of zero or less leaves the slot as it is. It does not empty the slot.
        if (count <= 0)
        {
            return;
        }
        itemCount = count;
        filledItemType = t;
    }

    public void SwapFilledItemType(ItemType nextItem)
    {
        // Count and capacity are left alone. Only the label of the contents changes.
        filledItemType = nextItem;
    }

    public void RemoveItems(int count)
    {
        // The count is not clamped, so removing more than is held leaves a negative count.
        // Resetting through SetFillTypeAndCapacity also sets itemCapacity back to rawCapacity.
        itemCount -= count;
        // Make empty if count hits 0
        if (itemCount <= 0)
        {
            SetFillTypeAndCapacity(ItemType.None);
        }
    }

    public static bool IsSlotFilterInspectable(SlotType type)
    {
        // Only Resource slots are hidden. Every other value, listed or not, falls through to true.
        switch (type)
        {
            case SlotType.Resource:
                return false;
            case SlotType.Storage:
            case SlotType.Input:
            case SlotType.Output:
            case SlotType.Utility:
            case SlotType.WorkerTransport:
            case SlotType.Construction:
            case SlotType.WorkerTransportDedicated:
            default:
                return true;
        }
    }

    public bool HasAnyCapacity(ItemType type, SlotFilter slotFilter)
    {
        if (CanCurrentlyAccept(type, slotFilter))
        {
            if (isFilterConversion)
            {
                int quantity = Item.ConvertedFilterValue(type, designatedItemType);
                // Uses rawCapacity directly, matching remainingCapacity rather than itemCapacity.
                int capacity = rawCapacity - itemCount;

                if (quantity > 0 && capacity >= quantity) // return true only if capacity is at least the amount added. i.e. (Oil has an item count of 2 for a filter, if the current capacity is only 1 more it will return false)
                    return true;
            }
            else if (remainingCapacity > 0)
            {
                return true;
            }
        }
        return false;
    }

    public int RemainingItemCapacity(ItemType type, SlotFilter slotFilter)
    {
        int outItemCount = 0;
        if (CanCurrentlyAccept(type, slotFilter))
        {
            if (isFilterConversion)
            {
                int quantity = Item.ConvertedFilterValue(type, designatedItemType);
                int capacity = rawCapacity - itemCount;

                if (quantity > 0)
                    outItemCount += (capacity / quantity); // remainderCapacity / cost of 1 unit
                else
                {
                    Debug.LogError("Tried to test capacity on filter slot for non-filter item " + type);
                }
            }
            else
                outItemCount += remainingCapacity;
        }
        return outItemCount;
    }

    public bool IsValidRemovalTarget(ItemType testType, SlotFilter testSlotFilter)
    {
        // Needs an exact filled type. Filter matching is not applied here.
        return filledItemType == testType && itemCount > 0 && MatchesSlotFilter(testSlotFilter);
    }

    public void SetItemCount(int nextCount)
    {
        itemCount = nextCount;
    }

    public ItemType DerivedDisplayType()
    {
        // An empty slot shows what it is designated for.
        if (filledItemType != ItemType.None)
            return filledItemType;
        else
            return designatedItemType;
    }

    public ItemType GetParentFixedFilter()
    {
        if (parentInventory != null)
        {
            // The parent entity is tested as a Building, then an ItemConveyor, then a Structure,
            // and the first match supplies the fixed filter.
            Building b = parentInventory.parentEntity as Building;
            if (b != null)
            {
                return Crafting.GetCachedBuildingDef(b.type).fixedInventoryFilter;
            }

            ItemConveyor c = parentInventory.parentEntity as ItemConveyor;
            if (c != null)
            {
                return Crafting.GetCachedAgentDef(c.type).fixedInventoryFilter;
            }

            Structure s = parentInventory.parentEntity as Structure;
            if (s != null)
            {
                return Crafting.GetCachedStructureDef(s.type).fixedItemFilter;
            }
        }
        return ItemType.None;
    }

    /// <summary>
    /// With the Conditional attribute, calls and their string arguments are compiled in only when
    /// the symbol "UNITY_EDITORx" is defined.
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITORx")]
    void LogInventorySlot(string s)
    {
        Debug.Log("INVENTORY_SLOT: " + s);
    }

    public bool HasTransferCapacity(ItemFilterCache testCache, SlotFilter slotFilter)
    {
        // This will return true for an empty slot
        if (!active || !MatchesSlotFilter(slotFilter) || isFull)
        {
            return false;
        }
        if (filledItemType != ItemType.None)
        {
            if (testCache.IsAccepted(filledItemType))
            {
                return true;
            }
        } else if (designatedItemType != ItemType.None)
        {
            if (Item.IsFilter(designatedItemType))
            {
                // A filter designation is expanded recursively, and any accepted item or
                // sub-filter is enough.
                foreach (ItemType itemOrFilterType in Crafting.ItemsAndFiltersInRecursiveFilter(designatedItemType))
                {
                    if (testCache.IsAccepted(itemOrFilterType))
                    {
                        return true;
                    }
                }
            }
            else
            {
                if (testCache.IsAccepted(designatedItemType))
                {
                    return true;
                }
            }
        } else
        {
            // A slot that is neither filled nor designated accepts any transfer.
            return true;
        }

        return false;
    }

    public void Resize(int nextCapacity)
    {
        rawCapacity = nextCapacity;
        itemCapacity = nextCapacity;
        // Shrinking below the current count truncates the contents to the new capacity. Items
        // beyond it are dropped.
        if (itemCount > nextCapacity && filledItemType != ItemType.None)
        {
            InitializeContents(filledItemType, nextCapacity);
        }
    }

    public void TryInitializeFromList(ItemType sourceType, ItemList sourceItems)
    {
        if (sourceItems == null)
        {
            return;
        }
        // Existing contents are replaced, not added to, and only the amount that fits is taken out
        // of the list.
        int amountToMove = Mathf.Min(sourceItems.Count(sourceType), MaxCapacityForItem(sourceType));
        if (amountToMove > 0)
        {
            InitializeContents(sourceType, amountToMove);
            sourceItems.RemoveItem(sourceType, amountToMove);
        }
    }
}
