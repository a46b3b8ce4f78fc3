/*
 * Implements the inventory contract over a single ItemSlot, keeping the held type in
 * singleItemType and a cached totalItemCount beside it. Queries compare against singleItemType and
 * return totalItemCount, zero or ItemType.None, with no list building or iteration. Adds go
 * through singleItemSlot and then resync the cached count with CalcItemListMetadata. Removals
 * instead subtract from totalItemCount directly. The slot must first be set by
 * InitializeFromSlots, CreateOrUpdateSingleAgentSlot or AddSlot, because most members use
 * singleItemSlot without a null check. CalcDynamicValues rebuilds the type and count from the slot
 * after setup.
 */
using System.Collections.Generic;
using UnityEngine;

// A special inventory implementation designed to completely avoid list allocations and iterations. A little more
//  code duplication for a *much* more efficient implementation in the most common vehicle inventory use case
public class SingleItemInventory : Inventory
{
    /// <summary>
    /// Type the queries report. Removals do not reset it, so it can still name a type after the
    /// count reaches zero; that is why the queries also test totalItemCount.
    /// </summary>
    public ItemType singleItemType;

    /// <summary>
    /// Null until a slot is attached. Every attach path points the slot's parentInventory back at
    /// this inventory.
    /// </summary>
    public ItemSlot singleItemSlot;

    /// <summary>
    /// Leaves singleItemSlot unset; a slot must be attached before capacity, add or clear calls.
    /// </summary>
    public SingleItemInventory(WorldEntity e)
    {
        parentEntity = e;
    }

    // Direct queries about an unspecified item 
    public override ItemType AnyItem()
    {
        // The count test is needed because singleItemType can keep a designated or former type
        // while the slot is empty.
        if (totalItemCount > 0)
        {
            return singleItemType;
        }

        return ItemType.None;
    }

    public override ItemType AnyItem(ItemType filter)
    {
        // The filter is matched with Item.MatchesFilterCache, so a broad filter can accept the
        // held type without being equal to it.
        if (totalItemCount > 0 && Item.MatchesFilterCache(singleItemType, filter))
        {
            return singleItemType;
        }

        return ItemType.None;
    }

    public override ItemType AnyItem(NavPathType filter)
    {
        if (totalItemCount > 0 && Item.MatchesPathFilter(singleItemType, filter))
        {
            return singleItemType;
        }

        return ItemType.None;
    }

    public override ItemType RandomItem(ItemType filter)
    {
        // With one type there is nothing to choose from, so this returns the held type only when
        // it matches the filter.
        return AnyItem(filter);
    }

    public override ItemType AnyItemInList(ICollection<ItemType> filter)
    {
        // An empty inventory gives None before the filter collection is even looked at.
        if (totalItemCount == 0)
        {
            return ItemType.None;
        }

        // A null or empty filter collection means any held item is acceptable.
        if (filter == null || filter.Count == 0)
        {
            return AnyItem();
        }

        // Returns the held type on the first filter entry that accepts it; with only one type, the
        // order of entries cannot change the result.
        foreach (var requestedItemType in filter)
        {
            if (Item.MatchesFilterCache(singleItemType, requestedItemType))
            {
                return singleItemType;
            }
        }

        return ItemType.None;
    }

    // Counting an itemType 
    public override int Count(ItemType itemType)
    {
        // Only the held type is counted; a type that is not held gives zero.
        if (itemType == singleItemType)
        {
            // After Clear the type is None and the count is 0, so Count(ItemType.None) then also
            // gives 0.
            return totalItemCount;
        }

        return 0;
    }

    public override int Count(ItemType itemType, SlotFilter slotFilter)
    {
        // The slot filter plays no part here, so this gives the same answer as Count(itemType).
        if (itemType == singleItemType)
        {
            return totalItemCount;
        }

        return 0;
    }

    public override int CountFilter(ItemType searchFilter)
    {
        // The count is not tested here, but totalItemCount is zero when empty, so the result is
        // still 0.
        if (Item.MatchesFilterCache(singleItemType, searchFilter))
        {
            return totalItemCount;
        }

        return 0;
    }

    public override int CountPackedFilterList(EntityFilterList filterList)
    {
        if (Item.MatchesPackageFilter(singleItemType, filterList))
        {
            return totalItemCount;
        }

        return 0;
    }

    public override int CountPackedFilter(ItemType searchFilter, FilterPackageSetting packageFilter)
    {
        if (Item.MatchesPackageFilter(singleItemType, searchFilter, packageFilter))
        {
            return totalItemCount;
        }

        return 0;
    }

    // Check item capacity/space available
    public override bool IsDefaultItemTarget(ItemType type)
    {
        // An item is a default target when the slot would take it as a deposit right now.
        return singleItemSlot.CanCurrentlyAccept(type, SlotFilter.Deposit);
    }

    public override bool HasSpaceForSingleItem(ItemType type, SlotFilter slotFilter)
    {
        return singleItemSlot.HasAnyCapacity(type, slotFilter);
    }

    public override bool HasSpaceForItem(ItemType type, int count, SlotFilter slotFilter)
    {
        // For example, with 5 free places a count of 5 passes and a count of 6 fails.
        return count <= singleItemSlot.RemainingItemCapacity(type, slotFilter);
    }

    public override bool HasAnyRemainingCapacity()
    {
        // Reads the slot's isFull flag rather than comparing counts here.
        return !singleItemSlot.isFull;
    }

    public override bool HasSpaceForAnyItemInList(List<ItemType> list, SlotFilter slotFilter)
    {
        // An empty list gives false. Any listed type with free room gives true.
        foreach (var itemType in list)
        {
            if (singleItemSlot.RemainingItemCapacity(itemType, slotFilter) > 0)
            {
                return true;
            }
        }

        return false;
    }

    // Adding items
    public override int TryAddItem(ItemType type, int minCount, int maxCount, SlotFilter slotFilter)
    {
        // A zero or negative maxCount adds nothing. minCount plays no part in this single-slot
        // version.
        if (maxCount <= 0)
        {
            return 0;
        }

        // Rejected types return 0 quietly; AddItem treats the same case as an error.
        if (!singleItemSlot.CanCurrentlyAccept(type, slotFilter))
        {
            return 0;
        }

        var addedAmount = singleItemSlot.TryAddItem(type, maxCount);
        if (addedAmount > 0)
        {
            // The type and count are only updated when something went in, so a failed add leaves
            // the previous type in place.
            singleItemType = type;
            CalcItemListMetadata();
        }

        return addedAmount;
    }

    /// <summary>
    /// Same flow as TryAddItem, except that a rejection or a zero-size add is logged as an error.
    /// </summary>
    public override int AddItem(ItemType type, int count, SlotFilter slotFilter)
    {
        if (count == 0)
        {
            return 0;
        }

        if (!singleItemSlot.CanCurrentlyAccept(type, slotFilter))
        {
            Debug.LogError("Unexpected error transferring item " + type);
            return 0;
        }

        var addedAmount = singleItemSlot.TryAddItem(type, count);
        if (addedAmount <= 0)
        {
            Debug.LogError("Unexpected error transferring item " + type);
            return 0;
        }

        singleItemType = type;
        CalcItemListMetadata();
        return addedAmount;
    }

    // Fills the server's estimate of how much is available to summarize inventory when requested
    public override void CalcItemListMetadata()
    {
        // There is no per-type list to rebuild, so the cached total is simply copied from the
        // slot.
        totalItemCount = singleItemSlot.itemCount;
    }

    // Completely empty storage, only used for loadouts 
    public override void ResetToDefault()
    {
        // Unlike the multi-slot inventory, the slot itself is kept; only its contents and the
        // cached type and count are cleared.
        Clear();
    }

    public override void Clear()
    {
        // Needs a slot to be attached, since singleItemSlot.Clear is called without a null check.
        singleItemType = ItemType.None;
        singleItemSlot.Clear();
        totalItemCount = 0;
    }

    // Removing items
    public override void RemoveItemFromSlot(ItemType type, int count, ItemSlot slot)
    {
        if (count == 0)
        {
            return;
        }

        // The slot and type arguments are not consulted. The count comes off the single slot and
        // off the cached total, with no clamping.
        singleItemSlot.RemoveItems(count);
        totalItemCount -= count;
    }

    public override void RemoveItemWithSlotFilter(ItemType type, int count, SlotFilter slotFilter)
    {
        if (count == 0)
        {
            return;
        }

        var removalAmount = 0;

        if (singleItemSlot.IsValidRemovalTarget(type, slotFilter))
        {
            // The amount is clamped to what the slot holds, unlike RemoveItemFromSlot.
            removalAmount = Mathf.Min(count, singleItemSlot.itemCount);
            singleItemSlot.RemoveItems(removalAmount);
        }

        // Nothing removed, either because the slot is not a valid source for this type and filter
        // or because it is empty: an error is logged and the total is left as it was.
        if (removalAmount <= 0)
        {
            Debug.LogError("Unexpected error removing " + count + " " + type + " with slot filter " + slotFilter);
            return;
        }

        // Subtracts removalAmount, not the requested count, so after clamping (10 asked, 4
        // removed) the total stays in step with the slot.
        totalItemCount -= removalAmount;
    }

    public override void InitializeFromSlots(List<ItemSlot> slotList)
    {
        foreach (var itemSlot in slotList)
        {
            // The passed-in slots are changed in place: a slot holding a count but no type is
            // emptied before the list is checked.
            if (itemSlot.itemCount > 0 && itemSlot.filledItemType == ItemType.None)
            {
                itemSlot.SetAsEmpty();
            }
        }

        // Any list that does not hold exactly one slot is logged and ignored, and the previously
        // attached slot, or null, stays.
        if (slotList.Count != 1)
        {
            Debug.LogError("Got unexpected slot list count");
            return;
        }

        // The slot returned by GetCopy is kept, not the list entry, and it is pointed at this
        // inventory.
        singleItemSlot = slotList[0].GetCopy();
        singleItemSlot.parentInventory = this;

        // Derives singleItemType and totalItemCount from the new slot's contents.
        CalcDynamicValues();
    }

    /// <summary>
    /// A slot already held is kept, emptied and set up again.
    /// </summary>
    public override void CreateOrUpdateSingleAgentSlot(ItemType designatedType, int capacity)
    {
        if (singleItemSlot == null)
        {
            // With no slot yet, a new WorkerTransport slot of the given type and capacity is
            // attached.
            AddSlot(new ItemSlot(SlotType.WorkerTransport, designatedType, capacity));
        }
        else
        {
            singleItemSlot.SetAsEmpty();
            singleItemSlot.Init(SlotType.WorkerTransport, designatedType, capacity);
        }

        // Resyncs type and count; after a reused slot is emptied this gives the designated type
        // with a count of 0.
        CalcDynamicValues();
    }

    public override void AddSlot(ItemSlot slot)
    {
        // Replaces any existing slot outright. Type and count are not recalculated here.
        singleItemSlot = slot;
        slot.parentInventory = this;
    }

    // Transfers (used for loading to and from vehicles)
    public override InventoryTransferResult TransferAllPossible(Inventory toInventory, ItemFilterCache filterCache,
        SlotFilter slotFilter)
    {
        // At most one operation is counted. slotFilter only tests the source slot, and the
        // destination is always filled through SlotFilter.Deposit.
        var numOperations = 0;
        var numTransfers = 0;
        var itemType = singleItemType;
        // A null filterCache accepts every type. A rejected type is reported as NotEnoughSpace,
        // not NoValidSlots.
        if (filterCache != null && !filterCache.IsAccepted(itemType))
        {
            return new InventoryTransferResult(ItemTransferResult.NotEnoughSpace);
        }

        if (!singleItemSlot.MatchesSlotFilter(slotFilter))
        {
            return new InventoryTransferResult(ItemTransferResult.NoValidSlots);
        }

        numOperations++;
        // Caps the transfer at the destination's free deposit room for the held type.
        var maxCapacity = toInventory.RemainingItemCapacity(itemType, SlotFilter.Deposit);
        var fullCount = 1;

        var result = Item.TryTransfer(itemType, fullCount, maxCapacity, this,
            toInventory, SlotFilter.Deposit);

        numTransfers += result.numTransfers;

        ItemTransferResult transferResult;

        // totalItemCount is read after the transfer, so an inventory that was already empty also
        // reports Success.
        if (totalItemCount == 0)
        {
            transferResult = ItemTransferResult.Success;
        }
        else if (numTransfers > 0)
        {
            transferResult = ItemTransferResult.Partial;
        }
        else
        {
            transferResult = ItemTransferResult.NotEnoughSpace;
        }

        return new InventoryTransferResult(numOperations, numTransfers, transferResult);
    }

    public override bool CanSupplyItem(ItemType itemType)
    {
        // The count check stops a type that is still designated but empty from being offered.
        return itemType == singleItemType && totalItemCount > 0;
    }

    // Financial Summaries
    public override ItemList ToItemList()
    {
        var response = new ItemList();
        // A new list is returned on each call, built from the cached type and count even when the
        // count is zero.
        response.AddItemCount(new ItemCount(singleItemType, totalItemCount));
        return response;
    }

    // Fills in/out designated inventory slots to limit, used in loadouts
    public override void FillDesignatedSlotsToCapacity()
    {
        var slot = singleItemSlot;
        if (slot.designatedItemType != ItemType.None)
        {
            // The gap is taken before the slot is refilled. For example, capacity 20 with 5 held
            // sets the slot to 20 and adds 15 to the total.
            var countToAdd = slot.itemCapacity - slot.itemCount;
            slot.InitializeContents(slot.designatedItemType, slot.itemCapacity);
            totalItemCount += countToAdd;
        }
    }

    public override void FillDesignatedSlotsToCapacityPercent(float percent)
    {
        var slot = singleItemSlot;
        if (slot.designatedItemType != ItemType.None)
        {
            // The amount is a share of the free room, not of the whole capacity.
            // InitializeContents receives that amount, and the total grows by the same amount.
            var desiredAmount = Mathf.RoundToInt((slot.itemCapacity - slot.itemCount) * percent);
            slot.InitializeContents(slot.designatedItemType, desiredAmount);
            totalItemCount += desiredAmount;
        }
    }

    protected override void CalcDynamicValues()
    {
        // Precedence is filled type, then designated type, then None. An empty slot designated for
        // a type therefore reports that type with a count of 0.
        if (singleItemSlot.filledItemType != ItemType.None)
        {
            singleItemType = singleItemSlot.filledItemType;
        }
        else if (singleItemSlot.designatedItemType != ItemType.None)
        {
            singleItemType = singleItemSlot.designatedItemType;
        }
        else
        {
            singleItemType = ItemType.None;
        }

        totalItemCount = singleItemSlot.itemCount;
    }

    public override void CalcUniqueOwnedItems(HashSet<ItemType> targetSet)
    {
        // The caller's set is cleared first, so it ends with either no entries or only the held
        // type.
        targetSet.Clear();
        if (singleItemType != ItemType.None && totalItemCount > 0)
        {
            targetSet.Add(singleItemType);
        }
    }

    // Can be one item, but we will return none if it's empty, to prevent search bar highlights on empty containers
    public ItemType UniqueDesignatedOrAvailableType()
    {
        // A filled type wins over a designated one. A slot that is empty but designated still
        // returns its designated type.
        if (singleItemSlot.filledItemType != ItemType.None)
        {
            return singleItemSlot.filledItemType;
        }

        if (singleItemSlot.designatedItemType != ItemType.None)
        {
            return singleItemSlot.designatedItemType;
        }

        return ItemType.None;
    }

    public override int RemainingItemCapacity(ItemType type, SlotFilter slotFilter)
    {
        return singleItemSlot.RemainingItemCapacity(type, slotFilter);
    }

    public override string ToString()
    {
        return new ItemCount(singleItemType, totalItemCount).ToString();
    }

    public override bool HasItemWithFilter(ItemType filter)
    {
        // A None filter counts as a match even when the inventory is empty.
        if (filter == ItemType.None)
        {
            return true;
        }

        return totalItemCount > 0 && Item.MatchesFilterCache(singleItemType, filter);
    }

    public override bool HasTransferCapacity(ItemFilterCache testCache, SlotFilter slotFilter)
    {
        // This is one of the few members that tolerates a missing slot, returning false.
        return singleItemSlot != null && singleItemSlot.HasTransferCapacity(testCache, slotFilter);
    }

    public override bool IsCompatibleType(ItemType type)
    {
        // Compatibility is judged by the slot's designated type only, whatever it currently holds.
        return Item.MatchesFilterCache(type, singleItemSlot.designatedItemType);
    }

    public override int TryDepositIntoPreferredSlot(ItemType depositType, int maxAmount)
    {
        // Adds straight through the slot; this method does not update singleItemType or
        // totalItemCount.
        if (singleItemSlot.CanCurrentlyAccept(depositType, SlotFilter.Deposit))
        {
            return singleItemSlot.TryAddItem(depositType, maxAmount);
        }

        return 0;
    }

    public override void TransferToPlayer()
    {
        // The shared refund list is cleared first so earlier contents are not added again. This
        // inventory's own contents are not removed here.
        GameManager.Instance.refundItemList.Clear();
        GameManager.Instance.refundItemList.AddItem(singleItemType, totalItemCount);
        GameManager.Instance.AddToShared(GameManager.Instance.refundItemList);
        Menu.Instance.backgroundStatusPanel.isStale = true;
    }

    public override ItemSlot PreferredSlotToTransferFrom(ItemType testItemType)
    {
        // A slot is offered only if it holds this exact type, is not empty, and is not an Input
        // slot.
        if (singleItemSlot.filledItemType == testItemType && singleItemSlot.itemCount > 0 &&
            singleItemSlot.baseSlotType != SlotType.Input)
        {
            return singleItemSlot;
        }

        return null;
    }

    public override void SetSlotCapacity(int capacity)
    {
        // Sets both capacities to the same value without checking the current item count against
        // it.
        singleItemSlot.rawCapacity = capacity;
        singleItemSlot.itemCapacity = capacity;
    }

    public override int SlotsOfType(SlotType itemSlotType)
    {
        // Returns 0 or 1, because there is only one slot.
        if (singleItemSlot.baseSlotType == itemSlotType)
        {
            return 1;
        }

        return 0;
    }

    public override bool MatchesFilter(ItemFilter testFilter)
    {
        // No slot means no match, even for the empty-inventory filter below.
        if (singleItemSlot == null)
        {
            return false;
        }

        if (singleItemSlot.filledItemType != ItemType.None &&
            Item.MatchesPackageFilter(singleItemSlot.filledItemType, testFilter))
        {
            return true;
        }

        if (singleItemSlot.designatedItemType != ItemType.None &&
            Item.MatchesPackageFilter(singleItemSlot.designatedItemType, testFilter))
        {
            return true;
        }

        // A filter of ItemType.Invalid matches an empty slot, whatever the slot is designated for.
        if (testFilter.itemType == ItemType.Invalid && singleItemSlot.itemCount == 0)
        {
            return true;
        }

        return false;
    }
}
