/*
 * Base item-transfer behavior for agents that carry items between targets. A target is set through
 * AssignTarget or loading, then confirmed by AssessTarget and FinalizeTarget. FinalizeTarget sets
 * up pathing, the transfer duration and the adjacency rule. Once the agent is at the target,
 * UpdateWhileAtTarget adds up scaled game time until the duration is reached. It then calls
 * OnTransferTimerComplete, which subclasses override to pick up or drop off. The transfer helpers
 * move items under a per-call cap, then complete the behavior, reset the timer for another round,
 * or map the failure to an invalid reason.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MoveItem : Behavior
{
    /// <summary>
    /// Item filter for the transfer; null or empty means no item-type restriction in
    /// ShouldTransferItem.
    /// </summary>
    public List<ItemType> validItemTypes;

    public TargetData moveItemTarget;
    public BehaviorTarget excludeTarget;

    /// <summary>
    /// Game time spent at the target on the current transfer; it is reset to zero after each
    /// completed or repeated transfer.
    /// </summary>
    [SerializeField] private float transferTimeElapsed;
    protected float transferTimeTarget;

    /// <summary>
    /// Reused between TryTransfer calls so no new list is allocated each time.
    /// </summary>
    private List<ItemCount> itemTypesToTransfer;

    private static bool debugTransfer = false;

    public override BehaviorData GetData()
    {
        BehaviorData d = base.GetData();
        if (HasValidItemsAssigned())
        {
            // Saved as a copy so later changes to the live list do not affect the saved data.
            d.SetItemList("validItems", new List<ItemType>(validItemTypes));
        }
        if (TargetData.IsAssigned(moveItemTarget))
        {
            d.targetData = moveItemTarget.SerializedValue();
        }
        if (excludeTarget is ITargetable target)
        {
            // Only the target's ID is saved; loading resolves it back into a target.
            d.SetProperty("excludeTarget", target.targetID.ToString());
        }
        // Omitted when zero, so a transfer that has not started writes no timer entry.
        if (transferTimeElapsed > 0)
        {
            d.SetProperty("transferTimeElapsed", transferTimeElapsed.ToString());
        }
        return d;
    }

    protected bool HasValidItemsAssigned()
    {
        return validItemTypes != null && validItemTypes.Count > 0;
    }

    protected bool IsValidItemsNullOrEmpty()
    {
        return validItemTypes == null || validItemTypes.Count == 0;
    }

    protected override void LoadFromData(BehaviorData data, ItemAgent agent)
    {
        base.LoadFromData(data, agent);
        validItemTypes = data.ItemListForProperty("validItems");
        moveItemTarget.LoadTarget(data.targetData);
        excludeTarget = data.BehaviorTargetForProperty("excludeTarget");
        transferTimeElapsed = data.GetFloat("transferTimeElapsed");
        // The duration is not saved, so it is recomputed after loading.
        CalculateTransferDuration();
    }

    protected virtual void CalculateTransferDuration()
    {
        // Seconds of scaled game time spent at the target per transfer; debug fast workers use 0.1
        // instead.
        transferTimeTarget = 0.5f;
        if (DebugCommands.debugFastWorkers)
        {
            transferTimeTarget = 0.1f;
        }
    }

    public virtual bool HasTargetItem()
    {
        return itemAgent.inventory.HasItemInList(validItemTypes);
    }

    public override Sprite Icon()
    {
        if (IsValidItemsNullOrEmpty()) return null;
        // Returns on the first element, so the icon is always the first valid item type.
        foreach (var itemType in validItemTypes)
        {
            return IconManager.SpriteForItem(itemType);
        }
        return null;
    }

    public override bool IsIconFullAlpha(int index)
    {
        // An index past the list gives a dimmed icon instead of an out-of-range error.
        if (validItemTypes == null || validItemTypes.Count <= index) return false;
        return itemAgent.inventory.CountFilter(validItemTypes[index]) > 0;
    }

    private void AssessTransferTimer()
    {
        // An already-invalid behavior does not keep its timer running or retry the transfer.
        if (isInvalid) return;
        if (!TargetData.IsAssigned(moveItemTarget))
        {
            Invalidate(InvalidBehaviorReason.MissingTarget);
            // Resetting the timer here means a later target starts a full transfer wait.
            transferTimeElapsed = 0;
            return;
        }

        // The timer is not reset here. If the transfer handler returns without completing or
        // resetting, the handler runs again on the next update.
        if (transferTimeElapsed >= transferTimeTarget)
        {
            OnTransferTimerComplete();
        }
    }

    public override void ValidateCurrentTarget()
    {
    }

    public override void AssessTarget()
    {
        moveItemTarget.Load(CalcTarget());

        if (!TargetData.IsAssigned(moveItemTarget))
        {
            // Keeps the more specific reason that the harvest target ran out permanently, instead
            // of replacing it with a generic missing-target reason.
            if (invalidReason != InvalidBehaviorReason.PermanentlyRanOutOfHarvestTarget)
            {
                Invalidate(InvalidBehaviorReason.MissingTarget);
            }
            return;
        }

        FinalizeTarget();
    }

    public override void FinalizeTarget()
    {
        if (!TargetData.IsAssigned(moveItemTarget))
        {
            Invalidate(InvalidBehaviorReason.MissingTarget);
            return;
        }
        // Navigation node and search condition must be set before the path is queued below, since
        // the path search uses them.
        targetNode = TargetNavNode();
        navSearchCondition = PathSearchCondition();

        CalculateTransferDuration();
        CalcAdjacentTargeting();
        // A successful finalize clears any earlier invalid reason.
        invalidReason = InvalidBehaviorReason.None;
        // Recording the target's current version lets TestTargetState reassess the target only
        // after it changes.
        lastTargetStateVersion = moveItemTarget.behaviorTarget != null ? moveItemTarget.behaviorTarget.stateVersion : 0;
        // If the agent is already at the node, or had already reached its target, no new path is
        // requested and the target counts as reached at once.
        if (itemAgent.occupiedNode == targetNode || itemAgent.moveState == MoveState.ReachedTarget)
        {
            itemAgent.pathState = PathfindState.Valid;
            itemAgent.moveState = MoveState.ReachedTarget;
        }
        else
        {
            itemAgent.QueuePathRecalc();
        }
        // Target transforms are recomputed whether or not a path was queued.
        itemAgent.RecalculateTargetTransforms();
    }

    private void CalcAdjacentTargeting()
    {
        // Airships must be at the target node itself; adjacency never counts for them.
        if (itemAgent != null && itemAgent.type == ItemType.Airship)
        {
            isTargetReachedWhenAdjacent = false;
            return;
        }

        moveItemTarget.TargetNavNode();

        // A target building that blocks its own nav node can only be reached from beside it.
        if (moveItemTarget.behaviorTarget != null && moveItemTarget.TargetNavNode() != null && moveItemTarget.TargetNavNode().GetObstructingBuilding() == moveItemTarget.behaviorTarget)
        {
            isTargetReachedWhenAdjacent = true;
            return;
        }

        if (this.moveItemTarget.behaviorTarget != null)
        {
            this.isTargetReachedWhenAdjacent = this.moveItemTarget.behaviorTarget.isAdjacentTransferAllowed;
        }
        else if (this.moveItemTarget.structure != null)
        {
            // Non-farm structures are reached from an adjacent node.
            if (this.moveItemTarget.structure.type == StructureType.FarmTile)
            {
                // Farms have an adjacentness of 2
                this.isTargetReachedWhenAdjacent = false;
            }
            else
            {
                this.isTargetReachedWhenAdjacent = true;
            }
        }
        else if (this.moveItemTarget.nodeTarget != null && !this.moveItemTarget.nodeTarget.IsPotentiallyWalkable(itemAgent.type))
        {
            this.isTargetReachedWhenAdjacent = true;
        }
    }

    protected virtual TargetData CalcTarget()
    {
        // The base version keeps the assigned target; subclasses override this to search for one.
        return this.moveItemTarget;
    }

    public override TargetData CurrentTarget()
    {
        return this.moveItemTarget;
    }

    public override void TestTargetState()
    {
        // Reassesses only when the target's state version has gone up since FinalizeTarget
        // recorded it, so an unchanged target costs no new search.
        if (moveItemTarget != null && moveItemTarget.behaviorTarget != null && moveItemTarget.behaviorTarget.stateVersion > lastTargetStateVersion)
        {
            AssessTarget();
        }
    }

    public void AssignTarget(TargetData genericTarget, BehaviorTarget excludeTarget, List<ItemType> items)
    {
        this.excludeTarget = excludeTarget;
        moveItemTarget.Load(genericTarget);
        // Items are copied so the caller's list can change without changing this behavior's
        // filter.
        validItemTypes = new List<ItemType>();
        validItemTypes.AddRange(items);
    }

    public override void UpdateWhileAtTarget()
    {
        var transferGameTime = TimeManager.deltaGameTime;

        // No progress is made while an animation is playing, so the transfer waits for it.
        if (itemAgent != null && itemAgent.IsWaitingForAnimation()) return;

        if (itemAgent != null && itemAgent.speedMultiplier > 0.0f)
        {
            // Picking up items does not decrement the boost charge
            itemAgent.DecreaseBoostCharge(transferGameTime * -0.05f);
            // Example: with a multiplier of 2 and a delta of 0.1, each update adds 0.2. A 0.5
            // target is then reached on the third update (0.6).
            transferGameTime *= itemAgent.speedMultiplier;
        }

        transferTimeElapsed += transferGameTime;
        AssessTransferTimer();
    }

    public override void OnReachedTarget()
    {
        if (itemAgent is Airship airship)
        {
            airship.OnReachedTransferDestination();
        }
    }

    protected virtual void OnTransferTimerComplete()
    {
    }

    protected void TryDropOffToCalculatedTarget()
    {
        if (moveItemTarget.structure != null)
        {
            if (Structure.IsPhysicalItemPathStructure(moveItemTarget.structure.type))
            {
                // An occupied path node returns without invalidating. Because the timer stays at
                // or above its target, the drop-off is retried on each update until the node frees
                // up.
                if (moveItemTarget.nodeTarget.isOccupied) return;
                var structure = moveItemTarget.structure;
                var itemType = ItemType.None;
                if (structure.type == StructureType.Chute)
                {
                    // Chutes take only an item that passes their path filter; belts take any
                    // carried item.
                    itemType = itemAgent.inventory.AnyItem(structure.PathFilter());
                }
                else if (structure.type.IsBelt())
                {
                    itemType = itemAgent.inventory.AnyItem();
                }

                if (itemType == ItemType.None)
                {
                    Invalidate(InvalidBehaviorReason.ItemTransferFailed);
                    return;
                }
                // Exactly one item is dropped per transfer, as a physical mover placed on the path
                // node.
                PhysicalItemMover.SpawnFromTarget(itemAgent, itemAgent.occupiedNode, moveItemTarget.nodeTarget, itemType);
                try
                {
                    itemAgent.inventory.RemoveItemWithSlotFilter(itemType, 1, SlotFilter.Withdraw);
                    itemAgent.OnInventoryChanged(InventoryChangeMode.Remove);
                }
                catch (Exception e)
                {
                    // Inventory errors are only logged, so the behavior still completes below
                    // after the mover was spawned.
                    Debug.LogError("EXCEPTION MODIFYING INVENTORY: " + e);
                    Debug.LogError("Had just produced " + itemType + " from " + itemAgent);
                }
                OnCompleted();
            }
            else
            {
                // Logs only: the behavior is not invalidated and the timer is not reset.
                Debug.LogError("TRIED TRANSFERRING TO INVALID STRUCTURE");
            }
        }
        else if (moveItemTarget.behaviorTarget != null)
        {
            // Drop-offs go from the agent into the target, filtered by what the target accepts and
            // capped by MaxDropOffTransfer.
            TryTransfer(itemAgent, moveItemTarget.behaviorTarget, moveItemTarget.behaviorTarget.GetFilterCache(),
                        MaxDropOffTransfer(moveItemTarget.behaviorTarget));
        }
        else
        {
            Invalidate(InvalidBehaviorReason.MissingTarget);
        }
    }

    private int MaxDropOffTransfer(BehaviorTarget destinationTarget)
    {
        return MaxTransfer(destinationTarget);
    }

    protected int MaxPickUpTransfer(BehaviorTarget sourceTarget)
    {
        return MaxTransfer(sourceTarget);
    }

    private int MaxTransfer(BehaviorTarget other)
    {
        // Airships move at most 25 items per transfer with an airship dock and 2 with anything
        // else. All other agents have no cap.
        if (itemAgent?.type == ItemType.Airship)
        {
            if (other is Building building && building.type == BuildingType.AirshipDock)
            {
                return 25;
            }
            return 2;
        }
        return int.MaxValue;
    }

    protected void TransferAllPossible(BehaviorTarget fromTarget, ItemAgent toTarget)
    {
        // Moves items into the agent's deposit slots, limited by the agent's filter; the result
        // code decides between completing and failing.
        InventoryTransferResult result = fromTarget.inventory.TransferAllPossible(toTarget.inventory, toTarget.itemFilterCache, SlotFilter.Deposit);
        if (result.resultCode == ItemTransferResult.Success)
        {
            fromTarget.OnInventoryChanged(InventoryChangeMode.Remove);
            toTarget.OnInventoryChanged(InventoryChangeMode.Add);
            OnCompleted();
        }
        else
        {
            OnTransferFailed(result);
        }
    }

    private void OnTransferFailed(InventoryTransferResult result)
    {
        switch (result.resultCode)
        {
            case ItemTransferResult.InsufficientSourceItem:
                // A source with no usable items makes the behavior wait for an inventory change,
                // not fail outright.
                Invalidate(InvalidBehaviorReason.WaitForInventoryChange);
                break;
            case ItemTransferResult.NotEnoughSpace:
                if (this is DropOffItem && this.moveItemTarget.behaviorTarget is Building building)
                {
                    OnDropoffFailedToBuilding(building);
                }
                else if (this is PickUpItem)
                {
                    // A full pickup agent counts as a failed transfer, while other behaviors wait
                    // for an inventory change.
                    Invalidate(InvalidBehaviorReason.ItemTransferFailed);
                }
                else
                {
                    Invalidate(InvalidBehaviorReason.WaitForInventoryChange);
                }
                break;
            case ItemTransferResult.NoItemSpecified:
            case ItemTransferResult.IncompatibleType:
                if (this is DropOffItem && this.moveItemTarget.behaviorTarget is Building building2)
                {
                    OnDropoffFailedToBuilding(building2);
                }
                else
                {
                    Invalidate(InvalidBehaviorReason.PermanentInventoryError);
                }
                break;
            // Partial results are only logged; the behavior is neither completed nor invalidated
            // here.
            case ItemTransferResult.Partial:
                Debug.Log("Partial");
                break;
            default:
                Invalidate(InvalidBehaviorReason.ItemTransferFailed);
                break;
        }
    }

    private void OnDropoffFailedToBuilding(Building targetBuilding)
    {
        // If the building could take none of the agent's items, the agent tries a discard and the
        // behavior becomes permanently invalid. If it could take some, it only waits.
        if (!targetBuilding.PotentiallyAcceptsAnyItemFromInventory(itemAgent.inventory))
        {
            // Inventory discard is triggered only for failed drop-offs across the whole filter, not specific partial options
            itemAgent.TestInsertDiscard();
            Invalidate(InvalidBehaviorReason.PermanentInventoryError);
        }
        else
        {
            // Typically invalidate as InventoryChange to avoid spamming updates at the dropoff location
            Invalidate(InvalidBehaviorReason.WaitForInventoryChange);
        }
    }

    public override void OnCompleted()
    {
        // Resetting the timer makes the next transfer of a repeating behavior wait the full
        // duration.
        transferTimeElapsed = 0;
        if (itemAgent is Airship airship)
        {
            airship.OnCompletedTransfer();
        }
        base.OnCompleted();
    }

    protected virtual bool ShouldTransferItem(ItemType testItem)
    {
        // Items that are not default physical items are never transferred.
        if (!Item.IsDefaultPhysicalItem(testItem))
        {
            return false;
        }

        // Filter by validItems if assigned
        if (HasValidItemsAssigned())
        {
            foreach (ItemType validItem in validItemTypes)
            {
                // Matching uses the filter cache, so an entry in validItemTypes can match more
                // than one exact type.
                if (Item.MatchesFilterCache(testItem, validItem))
                {
                    return true;
                }
            }
            return false;
        }

        return true;
    }

    protected void TryTransfer(BehaviorTarget fromTarget, BehaviorTarget toTarget, ItemFilterCache destinationFilterCache, int maxTransferAmount)
    {
        // The list is reused across calls: created once, then cleared.
        if (itemTypesToTransfer == null)
        {
            itemTypesToTransfer = new List<ItemCount>();
        }
        else
        {
            itemTypesToTransfer.Clear();
        }

        if (fromTarget.inventory is SlotInventory slotInventory)
        {
            foreach (var itemType in slotInventory.UniqueDesignatedOrAvailableTypes()) // Either designated types which are stored in the inventory ie (GetFilter), or generally available item types
            {
                if (ShouldTransferItem(itemType) && destinationFilterCache.IsAccepted(itemType))
                {
                    // Remembers how many of each type the destination holds now; the sort below
                    // uses this count.
                    int preTransferCount = toTarget.inventory.Count(itemType);
                    itemTypesToTransfer.Add(new ItemCount(itemType, preTransferCount));
                }
            }
        }
        else if (fromTarget.inventory is SingleItemInventory oneItemInventory)
        {
            var itemType = oneItemInventory.UniqueDesignatedOrAvailableType();
            if (ShouldTransferItem(itemType) && destinationFilterCache.IsAccepted(itemType))
            {
                int preTransferCount = toTarget.inventory.Count(itemType);
                itemTypesToTransfer.Add(new ItemCount(itemType, preTransferCount));
            }
        }

        // If the fromTarget is unable to give us any items from this inventory, transfer the results of the behavior
        if (itemTypesToTransfer.Count == 0 && !holdUntilComplete)
        {
            OnTransferFailed(new InventoryTransferResult(0, 0, ItemTransferResult.InsufficientSourceItem));
            return;
        }

        if (itemTypesToTransfer.Count > 1)
        {
            // Sorted ascending by the destination's count, so the types it holds least of are
            // moved first.
            itemTypesToTransfer.Sort(CompareItemCounts);
        }

        // Harvest Item has special rules
        if (this is HarvestItem harvestItem && fromTarget.inventory.totalItemCount == 0)
        {
            harvestItem.InvalidateFromEmptyItemSource();
            return;
        }

        // Perform the transfer
        int successfulTransactions = 0;
        int totalSuccessfulTransfers = 0;
        bool quotaTransferCappedOut = false;
        bool loopTransfer;
        // Passes repeat while any deposit succeeds, so slots that refill or several slots of one
        // type are drained until nothing more moves or the cap is used up.
        do
        {
            loopTransfer = false;
            foreach (var itemCount in itemTypesToTransfer)
            {
                ItemSlot preferredOriginSlot = fromTarget.inventory.PreferredSlotToTransferFrom(itemCount.itemType);
                // Types the source can no longer give are skipped, which lets the loop end once
                // all origin slots run dry.
                if (preferredOriginSlot == null) continue;

                if (maxTransferAmount <= 0)
                {
                    // Example: an airship at a non-dock target has a cap of 2, and a source slot
                    // holds 5 wood. min(5, 2) = 2 are deposited and the cap drops to 0. The next
                    // pass that finds an origin slot then stops and marks the cap as used up.
                    quotaTransferCappedOut = true;
                    break;
                }

                // Counts deposit attempts, whether or not the destination took anything.
                successfulTransactions++;
                int maxPossibleTransfer = Mathf.Min(preferredOriginSlot.itemCount, maxTransferAmount); // the quota maximum
                int amountDeposited = toTarget.inventory.TryDepositIntoPreferredSlot(itemCount.itemType, maxPossibleTransfer);
                if (amountDeposited > 0)
                {
                    // Items leave the source slot only after the destination took them, and only
                    // as many as it took.
                    preferredOriginSlot.RemoveItems(amountDeposited);
                    loopTransfer = true;
                    totalSuccessfulTransfers += amountDeposited;
                    maxTransferAmount -= amountDeposited;
                }
            }
        } while (loopTransfer); // This will repeat if we have successful transfers happening

        // Checking for successful transactions
        if (totalSuccessfulTransfers > 0)
        {
            itemAgent.SetWaitingForBuilding(EntityAlertType.None);
            // Item list metadata is refreshed on both sides before listeners are told about the
            // change.
            fromTarget.inventory.CalcItemListMetadata();
            toTarget.inventory.CalcItemListMetadata();

            fromTarget.OnInventoryChanged(InventoryChangeMode.Remove);
            toTarget.OnInventoryChanged(InventoryChangeMode.Add);
            if (quotaTransferCappedOut)
            {
                // The cap stopped the transfer, so the behavior stays active and moves another
                // batch after the next full wait.
                transferTimeElapsed = 0;
                return;
            }

            // Non-repeating transfers behave the same whether or not you have completed everything, because we were able to move at least one item
            if (holdUntilComplete && ShouldBeCurrent())
            {
                // Behaviors that hold until complete keep running while still current; otherwise
                // one successful batch completes the behavior.
                transferTimeElapsed = 0;
            }
            else
            {
                OnCompleted();
            }
        }
        else
        {
            // No transfers occurred -- the behavior should continue to transfer if there's something left to do
            // and the itemTypesToTransfer wasn't empty.
            if (holdUntilComplete && ShouldBeCurrent())
            {
                transferTimeElapsed = 0;
            }
            else if (successfulTransactions > 0)
            {
                // Types were tried but nothing fit, which is treated as a full destination; if no
                // type had a source slot, the source counts as empty.
                OnTransferFailed(new InventoryTransferResult(successfulTransactions, totalSuccessfulTransfers, ItemTransferResult.NotEnoughSpace));
            }
            else
            {
                OnTransferFailed(new InventoryTransferResult(successfulTransactions, totalSuccessfulTransfers, ItemTransferResult.InsufficientSourceItem));
            }
        }
    }

    public override void ReplaceTargetNode(NavData oldNode, NavData newNode)
    {
        if (oldNode != null && newNode != null && moveItemTarget != null)
        {
            if (moveItemTarget.nodeTarget == oldNode)
            {
                moveItemTarget.nodeTarget = newNode;
                // The target's structure is replaced only if the new node has a path structure;
                // otherwise the old one stays.
                if (newNode.TryGetPathStructure(out AgentPath p))
                {
                    moveItemTarget.structure = p;
                }
                // Only the active behavior refinalizes at once, so pathing and adjacency follow
                // the new node.
                if (this == itemAgent.currentBehavior)
                {
                    FinalizeTarget();
                }
            }
        }
    }

    public override string DebugText()
    {
        return Item.PrintedItemList(validItemTypes);
    }

    private static int CompareItemCounts(ItemCount a, ItemCount b)
    {
        // Ascending by the destination's item count, as used by the sort in TryTransfer.
        return a.count.CompareTo(b.count);
    }
}
