/*
 * Pick-up behavior on top of the shared item-transfer flow. It is loaded with an explicit target
 * and item filter, and never searches for a target of its own. It stays current only while the
 * agent has room for a valid item. When the transfer timer fires, it takes from one of three
 * places, checked in order: a physical item on a belt or chute path, a water node, or a target's
 * inventory. A target's designated pickup items further limit what may be taken.
 */
using System.Collections.Generic;
using UnityEngine;

public class PickUpItem : MoveItem
{
    public bool completeWhenFull;

    private HashSet<ItemType> searchItemCache;

    public static PickUpItem CreatePickUpItem()
    {
        PickUpItem b = ScriptableObject.CreateInstance<PickUpItem>();
        b.moveItemTarget = new TargetData();
        b.type = BehaviorType.PickUpItem;
        b.category = BehaviorCategory.Command;
        b.searchItemCache = GameUtility.ItemHashSet();
        b.OnCreated();
        return b;
    }

    public void LoadFromTarget(TargetData cursorTarget, ItemType validItem)
    {
        moveItemTarget.Load(cursorTarget);
        validItemTypes = new List<ItemType>{validItem};
        // Runs any extra configuration after target and items are set.
        PerformAdditionalLoadConfiguration();
    }

    public void LoadFromTarget(TargetData cursorTarget, IEnumerable<ItemType> validItems)
    {
        moveItemTarget.Load(cursorTarget);
        validItemTypes = new List<ItemType>();
        // Items are copied into a new list so the caller's collection can change without affecting
        // this behavior.
        validItemTypes.AddRange(validItems);
        PerformAdditionalLoadConfiguration();
    }

    public override bool ShouldBeCurrent()
    {
        if (base.ShouldBeCurrent())
        {
            // Besides the base checks, the agent must have room for at least one valid item type.
            return HasSpaceForAnyValidItem();
        }
        return false;
    }

    protected bool HasSpaceForAnyValidItem()
    {
        if (IsValidItemsNullOrEmpty())
        {
            // With no item filter, any free capacity is enough.
            return itemAgent.inventory.HasAnyRemainingCapacity();
        }
        foreach (var itemType in validItemTypes)
        {
            if (itemAgent.inventory.HasSpaceForSingleItem(itemType))
            {
                return true;
            }
        }
        return false;
    }

    protected override TargetData CalcTarget()
    {
        // If we are loading this from the save file, we will already have an assigned target -- don't override it
        if (moveItemTarget != null && moveItemTarget.isSpecified)
        {
            return moveItemTarget;
        }
        // Returning null leaves the target unassigned, so AssessTarget invalidates the behavior
        // with a missing-target reason.
        return null;
    }

    public override bool IsTemporarilyInvalid()
    {
        // Never treated as temporarily invalid.
        return false;
    }

    protected override void OnTransferTimerComplete()
    {
        TryPickUpFromCalculatedTarget();
    }

    private void TryPickUpFromCalculatedTarget()
    {
        // This targetStructure could be a wall or chute, neither extend BehaviorTarget

        if (moveItemTarget.structure != null)
        {
            if (Structure.IsPhysicalItemPathStructure(moveItemTarget.structure.type))
            {
                PhysicalItemMover mover = moveItemTarget.structure.PhysicalItemToCollect();
                if (mover != null)
                {
                    ItemCount itemCount = mover.GetItemCount();
                    // The whole item count on the path must fit. Otherwise nothing happens and no
                    // invalidation occurs, so the pickup is retried on each update while the timer
                    // stays past its target.
                    if (itemAgent.inventory.IsCompatibleType(itemCount.itemType) &&
                        itemAgent.inventory.HasSpaceForItem(itemCount.itemType, itemCount.count))
                    {
                        TransferAllPossible(mover, itemAgent);
                        return;
                    }
                }
            }
        }
        else
        {
            if (moveItemTarget.nodeTarget != null && moveItemTarget.nodeTarget.resourceItem == ItemType.Water)
            {
                // A water node gives exactly one water per transfer, added without checking space,
                // and completes the behavior.
                itemAgent.inventory.AddItem(ItemType.Water);
                itemAgent.OnInventoryChanged(InventoryChangeMode.Add);
                OnCompleted();
                return;
            }
            
            if (moveItemTarget.behaviorTarget != null)
            {
                // Pulls from the target into the agent, limited by the agent's filter cache and by
                // the airship cap in MaxPickUpTransfer.
                TryTransfer(moveItemTarget.behaviorTarget, itemAgent, itemAgent.itemFilterCache, MaxPickUpTransfer(moveItemTarget.behaviorTarget));
            }
            else
            {
                if (!moveItemTarget.isSpecified) // We're likely doing a site supply pickup, and need to clear the target
                {
                    moveItemTarget.Clear();
                }
                // A target with neither a structure, water nor a behavior target is permanently
                // invalid.
                Invalidate(InvalidBehaviorReason.PermanentInventoryError);
            }
        }
    }

    protected override bool ShouldTransferItem(ItemType testItem)
    {
        if (!base.ShouldTransferItem(testItem))
        {
            return false;
        }

        // If we are moving to/from a working building target, we can only transfer items from its designated options
        HashSet<ItemType> availableItems = moveItemTarget.ItemsAvailableForPickup();
        // A null or empty pickup set places no limit; otherwise the item must match one of its
        // entries.
        if (availableItems != null && availableItems.Count > 0 && !Item.MatchesFilterSet(testItem, availableItems))
        {
            return false;
        }

        return true;
    }

    public override string ToString()
    {
        return type + " (" + Data.PrintedList(validItemTypes) + ")";
    }
}
