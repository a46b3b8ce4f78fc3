/*
 * Implements the inventory contract over a list of type-constrained ItemSlots held by
 * itemSlotList, plus an aggregated per-type ItemList and the cached totalItemCount. Slot-level
 * work such as capacity checks, adds, removals and priority choices is delegated to itemSlotList,
 * while per-type counts and filters read itemList. The general add paths rebuild itemList and the
 * total from every slot through CalcItemListMetadata. Recipe, removal and fill paths instead
 * adjust itemList and totalItemCount in step by hand, so any new mutation must keep slots, list
 * and total in agreement. InitializeFromSlots builds the slots from templates and ends with
 * CalcDynamicValues. The transfer methods drive Item.TryTransfer per slot or per type and classify
 * the outcome from what remains.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Inventory occupying a certain number of type-constrained item slots.
/// The actual core logic for how inventories work
/// </summary>
public class SlotInventory : Inventory
{
    // Derived data maintained as items change.
    public readonly ItemList itemList;

    /// <summary>
    /// Created with this inventory as its owner and never replaced. Only its contents change.
    /// </summary>
    public readonly ItemSlotList itemSlotList;

    public SlotInventory(WorldEntity e)
    {
        itemList = new ItemList();
        itemSlotList = new ItemSlotList(this);
        parentEntity = e;
    }

    //
    // Direct item queries
    //

    public override ItemType AnyItem()
    {
        // A None filter means any held item.
        return itemSlotList.UnspecifiedItemInInventory(ItemType.None);
    }

    public override ItemType AnyItem(ItemType filter)
    {
        return itemSlotList.UnspecifiedItemInInventory(filter);
    }

    public override ItemType AnyItem(NavPathType filter)
    {
        return itemSlotList.UnspecifiedItemInInventory(filter);
    }

    // Return one valid item at random from this filter, or none if there are no matches
    public override ItemType RandomItem(ItemType filter)
    {
        // Collects every type with a positive count that the filter accepts into a reusable list
        // from GameUtility.
        var freshList = GameUtility.GetFreshItemTypeList();

        foreach (var kvp in itemList.items)
        {
            if (kvp.Value > 0 && Item.MatchesFilterCache(kvp.Key, filter))
            {
                freshList.Add(kvp.Key);
            }
        }

        if (freshList.Count == 0)
        {
            return ItemType.None;
        }

        // A single match is returned without drawing a random number.
        if (freshList.Count == 1)
        {
            return freshList[0];
        }


        // The integer overload of Random.Range excludes the upper bound, so with 3 matches the
        // index is 0, 1 or 2.
        return freshList[Random.Range(0, freshList.Count)];
    }

    public override ItemType AnyItemInList(ICollection<ItemType> filter)
    {
        if (filter == null || filter.Count == 0)
        {
            return AnyItem();
        }

        // The outer loop runs over held types, so the result follows itemList's order, not the
        // filter's. The first held type that any filter entry accepts wins.
        foreach (var kvp in itemList.items)
        {
            foreach (var requestedItemType in filter)
            {
                if (kvp.Value > 0 && Item.MatchesFilterCache(kvp.Key, requestedItemType))
                {
                    return kvp.Key;
                }
            }
        }

        return ItemType.None;
    }


    //
    // Counting
    public override int Count(ItemType itemType)
    {
        return itemList.Count(itemType);
    }

    public override int Count(ItemType itemType, SlotFilter slotFilter)
    {
        // Unlike Count(itemType), this walks the slots and sums only active slots whose filled
        // type equals itemType exactly and that pass the slot filter.
        var answer = 0;
        foreach (var itemSlot in itemSlotList.itemSlots)
        {
            if (itemSlot.filledItemType == itemType && itemSlot.MatchesSlotFilter(slotFilter) && itemSlot.active)
            {
                answer += itemSlot.itemCount;
            }
        }

        return answer;
    }

    public override int CountFilter(ItemType searchFilter)
    {
        return itemList.CountFilter(searchFilter);
    }

    public override int CountPackedFilterList(EntityFilterList filterList)
    {
        return itemList.CountPackedFilterList(filterList);
    }

    public override int CountPackedFilter(ItemType searchFilter, FilterPackageSetting packageFilter)
    {
        return itemList.CountPackedFilter(searchFilter, packageFilter);
    }

    //
    // Checking for capacity 
    //
    public override bool IsDefaultItemTarget(ItemType type)
    {
        return itemSlotList.IsDefaultItemTarget(type);
    }

    public override bool HasSpaceForSingleItem(ItemType type, SlotFilter slotFilter)
    {
        return itemSlotList.HasAnyCapacity(type, slotFilter);
    }

    public override bool HasSpaceForItem(ItemType type, int count, SlotFilter slotFilter)
    {
        // For example, a remaining capacity of 5 accepts a count of 5 and rejects a count of 6.
        return count <= itemSlotList.RemainingItemCapacity(type, slotFilter);
    }

    public override bool HasMinimumSpaceForItem(ItemType type, int minimumCount, SlotFilter slotFilter)
    {
        // Shortcut to simpler calculation to avoid unnecessary iteration
        if (forceSlotUniqueness || isExpandable)
        {
            return HasSpaceForItem(type, minimumCount, slotFilter);
        }

        // Otherwise we will use a less optimized calculation to choke out early, this is a big tradeoff vs added allocations tho, likely increases gen0
        var found = 0;
        // Free room is summed slot by slot and the loop stops as soon as the minimum is reached.
        // For example, a minimum of 10 with free room 4, 3 and 5 gives 4, 7, then 12, and returns
        // true on the third slot.
        foreach (var itemSlot in itemSlotList.itemSlots)
        {
            found += itemSlot.RemainingItemCapacity(type, slotFilter);
            if (found >= minimumCount)
            {
                return true;
            }
        }

        return false;
    }

    public override bool HasAnyRemainingCapacity()
    {
        // True as soon as any slot is not full, whatever type it would accept.
        foreach (var itemSlot in itemSlotList.itemSlots)
        {
            if (!itemSlot.isFull)
            {
                return true;
            }
        }

        return false;
    }

    public HashSet<ItemType> UniqueDesignatedOrAvailableTypes()
    {
        // Returns the shared reusableUniqueItemSet, which the next call clears and refills, so
        // callers must not keep it across calls.
        if (reusableUniqueItemSet == null)
        {
            reusableUniqueItemSet = GameUtility.ItemHashSet();
        }
        else
        {
            reusableUniqueItemSet.Clear();
        }

        foreach (var itemSlot in itemSlotList.itemSlots)
        {
            var foundItem = itemSlot.filledItemType;

            // Each slot reports its filled type, or its designated type when it is empty. Slots
            // with neither add nothing.
            if (foundItem == ItemType.None)
            {
                foundItem = itemSlot.designatedItemType;
            }

            if (foundItem != ItemType.None)
            {
                reusableUniqueItemSet.Add(foundItem);
            }
        }

        return reusableUniqueItemSet;
    }

    public override bool HasSpaceForAnyItemInList(List<ItemType> list, SlotFilter slotFilter)
    {
        // An empty list gives false.
        foreach (var itemType in list)
        {
            if (itemSlotList.RemainingItemCapacity(itemType, slotFilter) > 0)
            {
                return true;
            }
        }

        return false;
    }

    //
    // Adding items 
    //
    public override int TryAddItem(ItemType type, int minCount, int maxCount, SlotFilter slotFilter)
    {
        // A zero or negative maxCount adds nothing.
        if (maxCount <= 0)
        {
            return 0;
        }

        // Check for minimum quantity that can be added
        if (minCount > 1 && !HasMinimumSpaceForItem(type, minCount, slotFilter))
        {
            // A minCount of 0 or 1 skips this check, and the add then takes whatever fits up to
            // maxCount.
            return 0;
        }

        // May add fewer than maxCount; the number actually added is returned.
        var numSuccessfullyAdded = itemSlotList.AddItem(type, maxCount, slotFilter);

        // Rebuilt from every slot, as AddItem does.
        CalcItemListMetadata();

        return numSuccessfullyAdded;
    }

    public override int AddItem(ItemType type, int count, SlotFilter slotFilter)
    {
        if (count == 0)
        {
            return 0;
        }

        // Unlike TryAddItem, there is no minimum check, so a partial add is possible. Only a count
        // of exactly 0 returns early.
        var numSuccessfullyAdded = itemSlotList.AddItem(type, count, slotFilter);

        CalcItemListMetadata();

        return numSuccessfullyAdded;
    }

    // For nested inventories, disregard all capacity and uniqueness limitations
    public override void AddItemNoLimits(ItemType type, int count)
    {
        if (count <= 0)
        {
            return;
        }

        // Picks a target slot with no slot filter. If none is found, nothing is added, but the
        // metadata is still rebuilt.
        var addTarget = itemSlotList.PrioritySlotToAddItem(type, SlotFilter.None, false);

        addTarget?.AddItemNoLimits(type, count);

        CalcItemListMetadata();
    }

    // Only needed when loading from save, balance eliminates clearing/adding?
    public override void CalcItemListMetadata()
    {
        // Rebuilds from scratch, with each slot's filled type and count added, empty slots
        // included. For example, slots holding A×3, A×2 and B×4 give A 5, B 4 and a total of 9.
        totalItemCount = 0;
        itemList.Clear();
        foreach (var itemSlot in itemSlotList.itemSlots)
        {
            itemList.AddItem(itemSlot.filledItemType, itemSlot.itemCount);
            totalItemCount += itemSlot.itemCount;
        }
    }

    // Removing items 
    //
    public override void ResetToDefault()
    {
        // After Clear empties the slots, the slots themselves are removed, leaving no slots until
        // InitializeFromSlots or AddSlot adds some.
        Clear();
        itemSlotList.itemSlots.Clear();
    }

    // Removing items easy, will empty all slots (depositable and undepositable), perhaps not desirable this will case issues with vehicle inventory
    public override void Clear()
    {
        // The slots are kept and emptied, and the list and total are zeroed to match.
        itemList.Clear();
        itemSlotList.EmptySlots();
        totalItemCount = 0;
    }

    /// <summary>
    /// For example, if 10 are asked for and the input slots give 6, the remaining 4 are then asked
    /// from withdraw slots. The return is the total removed across both passes.
    /// </summary>
    public int RemoveRecipeIngredient(ItemType itemType, int count)
    {
        var removeAmount = 0;

        // Select deposit slot target first
        removeAmount += RemoveRecipeIngredient(itemType, count, SlotFilter.InputOnly);

        // If we didn't get the full amount, choose storage slot targets
        if (removeAmount >= count)
        {
            return removeAmount;
        }

        count -= removeAmount;
        removeAmount += RemoveRecipeIngredient(itemType, count, SlotFilter.Withdraw);

        return removeAmount;
    }

    public int RemoveRecipeIngredient(ItemType itemType, int count, SlotFilter slotFilter)
    {
        // itemList and the total are reduced only by what the slots actually gave up, so they stay
        // in step with the slots.
        var itemsRemoved = itemSlotList.RemoveItem(itemType, count, slotFilter);

        if (itemsRemoved > 0)
        {
            itemList.RemoveItem(itemType, itemsRemoved);
            totalItemCount -= itemsRemoved;
        }

        return itemsRemoved;
    }

    /// <summary>
    /// Same two-pass order as removal. For example, 10 to add with 7 fitting the first pass leaves
    /// 3 for the withdraw pass.
    /// </summary>
    public int AddRecipeOutput(ItemType itemType, int count)
    {
        var addAmount = 0;

        // Select deposit slot target first
        addAmount += AddRecipeOutput(itemType, count, SlotFilter.InputOnly);

        // If we didn't get the full amount, choose withdraw slot targets
        if (addAmount >= count)
        {
            return addAmount;
        }

        count -= addAmount;
        addAmount += AddRecipeOutput(itemType, count, SlotFilter.Withdraw);

        return addAmount;
    }

    public int AddRecipeOutput(ItemType itemType, int count, SlotFilter slotFilter)
    {
        // As with removal, only the amount the slots accepted is added to itemList and the total.
        var itemsAdded = itemSlotList.AddItem(itemType, count, slotFilter);

        if (itemsAdded > 0)
        {
            itemList.AddItem(itemType, itemsAdded);
            totalItemCount += itemsAdded;
        }

        return itemsAdded;
    }

    public override void RemoveItemFromSlot(ItemType type, int count, ItemSlot slot)
    {
        if (count == 0)
        {
            return;
        }

        // The slot passed in is expected to belong to this inventory. The list, the slot and the
        // total all drop by count with no clamping.
        itemList.RemoveItem(type, count);
        slot.RemoveItems(count);
        totalItemCount -= count;
    }


    public override void RemoveItemWithSlotFilter(ItemType type, int count, SlotFilter slotFilter)
    {
        if (count == 0)
        {
            return;
        }

        // Unlike RemoveRecipeIngredient, itemList and the total drop by the requested count, not
        // by the amount itemSlotList.RemoveItem reports.
        itemList.RemoveItem(type, count);
        itemSlotList.RemoveItem(type, count, slotFilter);
        totalItemCount -= count;
    }

    // Creates item list from slot list
    public override void InitializeFromSlots(List<ItemSlot> slotList)
    {
        // Any existing slots and counts are discarded before the templates are copied in.
        itemSlotList.itemSlots.Clear();
        itemList.Clear();

        foreach (var itemSlot in slotList)
        {
            // The template slots themselves are changed here: a count held under the None type is
            // emptied before copying.
            if (itemSlot.itemCount > 0 && itemSlot.filledItemType == ItemType.None)
            {
                Debug.Log("Clearing count of 'none' item from slot");
                itemSlot.SetAsEmpty();
            }
        }

        foreach (var templateSlot in slotList)
        {
            var itemSlot = templateSlot.GetCopy();

            itemSlotList.itemSlots.Add(itemSlot);
            itemSlot.parentInventory = this;
            // itemList is built while copying, and CalcDynamicValues then sums it into
            // totalItemCount.
            itemList.AddItem(itemSlot.filledItemType, itemSlot.itemCount);
        }

        CalcDynamicValues();
    }

    public override void AddSlot(ItemSlot slot)
    {
        // The slot is appended as given. itemList and the total are not updated, so contents
        // already in the slot are not counted until CalcItemListMetadata runs.
        itemSlotList.itemSlots.Add(slot);
        slot.parentInventory = this;
    }

    //
    // Special transfer operations you can do with an inventory
    // Transfer all items that will fit in the toInventory also filters by things like NavPathTypes (for forklifts)
    //
    // This is basically just a transferall but filtered by slot type
    public override InventoryTransferResult TransferAllPossibleSlots(Inventory toInventory, ItemFilterCache filterCache,
        SlotFilter slotFilter, int maxAmount)
    {
        // Source slots are picked with IsPotentialTransferSource and MatchesTransferFilterOut.
        // slotFilter applies only to how the destination receives items, and numOperations counts
        // slots that passed the filter.
        var numOperations = 0;
        var numTransfers = 0;
        var anyCompatibleSlot = false;
        var transferMax = maxAmount;

        foreach (var itemSlot in itemSlotList.itemSlots)
        {
            if (itemSlot.IsPotentialTransferSource())
            {
                var itemType = itemSlot.filledItemType;
                // At this point, we only filter by the source slot type
                anyCompatibleSlot = true;
                if (itemSlot.MatchesTransferFilterOut(filterCache))
                {
                    numOperations++;
                    // Withdraw up to max amounts out of this slot
                    var fullCount = 1;
                    var result = Item.TryTransfer(itemType, fullCount, transferMax, itemSlot,
                        toInventory, slotFilter);

                    numTransfers += result.numTransfers;

                    // Make sure we break if we reached the max amount
                    if (maxAmount < int.MaxValue)
                    {
                        // Only this slot's transfers are subtracted; int.MaxValue
                        // means no limit, so nothing is subtracted.
                        transferMax -= result.numTransfers;
                    }

                    // For example, with maxAmount 10, a first slot moving 6 leaves 4, and a second
                    // moving 4 brings it to 0 and ends the loop.
                    if (transferMax <= 0)
                    {
                        break;
                    }
                }

                // Otherwise this type is not accepted, do nothing with it but select next
            }
        }

        if (numTransfers > 0)
        {
            // The destination's list and total are rebuilt only when something actually moved.
            toInventory.CalcItemListMetadata();
        }


        ItemTransferResult transferResult;

        // Full transfer case
        if (totalItemCount == 0)
        {
            transferResult = ItemTransferResult.Success;
        }
        // Partial transfer case
        else if (numTransfers > 0)
        {
            transferResult = ItemTransferResult.Partial;
        }
        // Destination full case
        else if (anyCompatibleSlot)
        {
            // anyCompatibleSlot is set before the filterCache test, so source slots that were all
            // rejected by the filter also land here rather than in NoValidSlots.
            transferResult = ItemTransferResult.NotEnoughSpace;
        }
        // Failsafe case (no valid slots)
        else
        {
            transferResult = ItemTransferResult.NoValidSlots;
        }

        return new InventoryTransferResult(numOperations, numTransfers, transferResult);
    }

    public override InventoryTransferResult TransferAllPossible(Inventory toInventory, ItemFilterCache filterCache,
        SlotFilter slotFilter)
    {
        var numOperations = 0;
        var numTransfers = 0;
        // Loops over a copy of the per-type counts, because transferring out of this inventory can
        // change itemList.items during the loop.
        var itemListDupe = GameUtility.GetFreshItemDictionary();
        foreach (var kvp in itemList.items)
        {
            itemListDupe[kvp.Key] = kvp.Value;
        }

        var thereIsManyCapacity = false;

        foreach (var kvp in itemListDupe)
        {
            var itemType = kvp.Key;
            // A null filterCache accepts every type.
            if (filterCache == null || filterCache.IsAccepted(itemType))
            {
                var maxCapacity = toInventory.RemainingItemCapacity(itemType, slotFilter);
                var fullCount = 1;

                var result = Item.TryTransfer(itemType, fullCount, maxCapacity, this, toInventory,
                    slotFilter);

                numTransfers += result.numTransfers;

                // numTransfers is the running total over all types so far, compared against this
                // type's capacity. For example, 30 moved so far against a capacity of 50 sets the
                // flag.
                if (numTransfers < maxCapacity)
                {
                    thereIsManyCapacity = true;
                }
            }
        }

        ItemTransferResult transferResult;

        // Full transfer case
        if (totalItemCount == 0)
        {
            transferResult = ItemTransferResult.Success;
        }
        // Partial transfer case
        else if (numTransfers > 0)
        {
            transferResult = ItemTransferResult.Partial;
        }
        else
        {
            transferResult = ItemTransferResult.NotEnoughSpace;
        }

        return new InventoryTransferResult(numOperations, numTransfers, transferResult, thereIsManyCapacity);
    }


    public override bool CanSupplyItem(ItemType itemType)
    {
        // Decided by the slots, not by itemList.
        return itemSlotList.CanSupplyItem(itemType);
    }

    //
    // Financial summaries
    public override ItemList ToItemList()
    {
        // A new list is filled from itemList, so changes to the result do not touch this
        // inventory.
        var response = new ItemList();
        foreach (var kvp in itemList.items)
        {
            response.AddItemCount(new ItemCount(kvp.Key, kvp.Value));
        }

        return response;
    }

    //
    // Fill in/out designated inventory slots to limit, used in loadouts
    public override void FillDesignatedSlotsToCapacity()
    {
        foreach (var itemSlot in itemSlotList.itemSlots)
        {
            if (itemSlot.designatedItemType != ItemType.None)
            {
                // The gap is taken before the slot is refilled. For example, capacity 20 with 5
                // held fills the slot to 20 and adds 15 to both the total and itemList.
                var countToAdd = itemSlot.itemCapacity - itemSlot.itemCount;
                itemSlot.InitializeContents(itemSlot.designatedItemType, itemSlot.itemCapacity);
                totalItemCount += countToAdd;
                itemList.AddItem(itemSlot.designatedItemType, countToAdd);
            }
        }
    }

    public void FillDesignatedSlotsToCapacity(SlotType slotTypeFilter)
    {
        foreach (var itemSlot in itemSlotList.itemSlots)
        {
            if (itemSlot.designatedItemType != ItemType.None)
            {
                // SlotType.None fills every designated slot; any other value limits the fill to
                // slots of that base type.
                if (slotTypeFilter == SlotType.None || itemSlot.baseSlotType == slotTypeFilter)
                {
                    var countToAdd = itemSlot.itemCapacity - itemSlot.itemCount;
                    itemSlot.InitializeContents(itemSlot.designatedItemType, itemSlot.itemCapacity);
                    totalItemCount += countToAdd;
                    itemList.AddItem(itemSlot.designatedItemType, countToAdd);
                }
            }
        }
    }

    public override void FillDesignatedSlotsToCapacityPercent(float percent)
    {
        foreach (var itemSlot in itemSlotList.itemSlots)
        {
            if (itemSlot.designatedItemType != ItemType.None)
            {
                // Percent of the free room, e.g. capacity 20, 5 held, 0.5 gives 8; the slot goes
                // to 13 and the total and itemList go up by 8.
                var desiredAmount = Mathf.RoundToInt((itemSlot.itemCapacity - itemSlot.itemCount) * percent);
                itemSlot.InitializeContents(itemSlot.designatedItemType, itemSlot.itemCount + desiredAmount);
                totalItemCount += desiredAmount;
                itemList.AddItem(itemSlot.designatedItemType, desiredAmount);
            }
        }
    }

    protected override void CalcDynamicValues()
    {
        // Sums itemList rather than the slots, so itemList must already be current when this runs.
        totalItemCount = 0;
        foreach (var kvp in itemList.items)
        {
            totalItemCount += kvp.Value;
        }
    }

    public override void CalcUniqueOwnedItems(HashSet<ItemType> targetSet)
    {
        // The caller's set is cleared first and then holds every type with a positive count.
        targetSet.Clear();
        foreach (var kvp in itemList.items)
        {
            if (kvp.Value > 0)
            {
                targetSet.Add(kvp.Key);
            }
        }
    }

    public override string ToString()
    {
        return itemList.ToString();
    }

    public override int RemainingItemCapacity(ItemType type, SlotFilter slotFilter)
    {
        return itemSlotList.RemainingItemCapacity(type, slotFilter);
    }

    public override bool HasItemWithFilter(ItemType filter)
    {
        if (filter == ItemType.None)
        {
            // A None filter counts as a match even for an empty inventory.
            return true;
        }

        foreach (var kvp in itemList.items)
        {
            // The item is only of interest if there is a nonzero amount 
            if (kvp.Value > 0 && Item.MatchesFilterCache(kvp.Key, filter))
            {
                return true;
            }
        }

        return false;
    }

    public override bool HasTransferCapacity(ItemFilterCache testCache, SlotFilter slotFilter)
    {
        foreach (var itemSlot in itemSlotList.itemSlots)
        {
            // True as soon as any one slot reports transfer capacity for the filter.
            if (itemSlot.HasTransferCapacity(testCache, slotFilter))
            {
                return true;
            }
        }

        return false;
    }

    public override bool IsCompatibleType(ItemType type)
    {
        foreach (var itemSlot in itemSlotList.itemSlots)
        {
            // Only designated types are tested; what a slot currently holds does not matter here.
            if (Item.MatchesFilterCache(type, itemSlot.designatedItemType))
            {
                return true;
            }
        }

        return false;
    }

    // Add a new slot so we can keep expanding the inventory post-creation
    public void ExpandStorage(int numSlots, int slotCapacity)
    {
        // The first numSlots slots are raised to slotCapacity but never lowered, and missing slots
        // are appended as untyped Storage slots. For example, 2 slots of 10 with ExpandStorage(3,
        // 20) raises both to 20 and adds one new slot of 20.
        for (var i = 0; i < numSlots; i++)
        {
            if (i < itemSlotList.itemSlots.Count)
            {
                var storageSlot = itemSlotList.itemSlots[i];
                if (storageSlot.rawCapacity < slotCapacity)
                {
                    storageSlot.rawCapacity = slotCapacity;
                    storageSlot.itemCapacity = slotCapacity;
                }
            }
            else
            {
                var newSlot = new ItemSlot(SlotType.Storage, ItemType.None, slotCapacity);
                AddSlot(newSlot);
            }
        }

        // Repacks the contents across the resized slot set.
        CondenseStorage();
    }

    public void CondenseStorage()
    {
        // The buffer must be filled before Clear, which empties itemList. The items are then
        // re-added with no slot filter, so they are redistributed over the current slots.
        var bufferList = new ItemList();
        bufferList.AddList(itemList);
        Clear();
        Add(bufferList, SlotFilter.None);
    }

    public override int TryDepositIntoPreferredSlot(ItemType depositType, int maxAmount)
    {
        // Adds straight into the chosen slot; this method does not update itemList or the total.
        var slot = itemSlotList.PrioritySlotToAddItem(depositType, SlotFilter.Deposit, true);

        if (slot == null)
        {
            return 0;
        }

        return slot.TryAddItem(depositType, maxAmount);
    }

    public override void TransferToPlayer()
    {
        // The shared refund list is cleared before the whole itemList is copied in. This inventory
        // is not emptied here.
        GameManager.Instance.refundItemList.Clear();
        GameManager.Instance.refundItemList.AddList(itemList);
        GameManager.Instance.AddToShared(GameManager.Instance.refundItemList);
        Menu.Instance.backgroundStatusPanel.isStale = true;
    }

    public override ItemSlot PreferredSlotToTransferFrom(ItemType testItemType)
    {
        // Picks the non-Input slot with the smallest nonzero count of the type. For example,
        // counts 7, 3 and 5 choose the slot with 3; on a tie the strict comparison keeps the
        // first.
        var targetCount = int.MaxValue;

        ItemSlot answer = null;

        foreach (var itemSlot in itemSlotList.itemSlots)
        {
            if (itemSlot.filledItemType == testItemType && itemSlot.itemCount != 0 &&
                itemSlot.baseSlotType != SlotType.Input && itemSlot.itemCount < targetCount)
            {
                answer = itemSlot;
                targetCount = itemSlot.itemCount;
            }
        }

        return answer;
    }

    public override void SetSlotCapacity(int capacity)
    {
        // Every slot gets the same raw and effective capacity, regardless of how much it currently
        // holds.
        foreach (var itemSlot in itemSlotList.itemSlots)
        {
            itemSlot.rawCapacity = capacity;
            itemSlot.itemCapacity = capacity;
        }
    }

    public override int SlotsOfType(SlotType itemSlotType)
    {
        var count = 0;
        foreach (var itemSlot in itemSlotList.itemSlots)
        {
            if (itemSlot.baseSlotType == itemSlotType)
            {
                count++;
            }
        }

        return count;
    }

    public override bool MatchesFilter(ItemFilter testFilter)
    {
        foreach (var itemSlot in itemSlotList.itemSlots)
        {
            // Each slot can match on its filled type or, failing that, on its designated type.
            if (itemSlot.filledItemType != ItemType.None &&
                Item.MatchesPackageFilter(itemSlot.filledItemType, testFilter))
            {
                return true;
            }

            if (itemSlot.designatedItemType != ItemType.None &&
                Item.MatchesPackageFilter(itemSlot.designatedItemType, testFilter))
            {
                return true;
            }
        }

        // A filter of ItemType.Invalid matches an inventory that holds nothing.
        if (testFilter.itemType == ItemType.Invalid && totalItemCount == 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Calls to this method are compiled only when the UNITY_EDITORx symbol is defined; otherwise
    /// the calls are removed.
    /// </summary>
    [Conditional("UNITY_EDITORx")]
    private void LogInventory(string s)
    {
        Debug.Log("INVENTORY: " + s);
    }
}
