using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class HarvestItem : PickUpItem
{
    /// <summary>
    /// Search origin for the next resource, so harvesting cycles nearby sources.
    /// </summary>
    private GridPos lastHarvestPosition;

    // once an item source of this target AND specific item is established,
    // this behavior is specifically looking to harvest a target of the specific type
    // required if behaviorTarget is no longer valid

    public GridPos startPosition; // for debug

    public static HarvestItem CreateHarvestItem()
    {
        var ret  = ScriptableObject.CreateInstance<HarvestItem>();
        ret.moveItemTarget = new TargetData();
        ret.type = BehaviorType.HarvestItem;
        ret.category = BehaviorCategory.Command;
        ret.OnCreated();
        return ret;
    }

    public override BehaviorData GetData()
    {
        var d = base.GetData();
        d.SetProperty("lastHarvestPosition", GridPos.Write(lastHarvestPosition));
        d.SetProperty("startPosition", GridPos.Write(startPosition));
        return d;
    }

    protected override void LoadFromData(BehaviorData data, ItemAgent agent)
    {
        base.LoadFromData(data, agent);
        lastHarvestPosition = data.PosForProperty("lastHarvestPosition");
        startPosition = data.PosForProperty("startPosition");
    }

    public void ConfigureHarvest(ItemType targetResourceType, NavData initialHarvestNode)
    {
        if (targetResourceType == ItemType.None)
        {
            Debug.LogWarning("Configure harvest with no item type specified!");
        }
        // Replaces any previous types with exactly one, even ItemType.None after the warning.
        validItemTypes = new List<ItemType> {targetResourceType};
        isTargetReachedWhenAdjacent = true;
        if (initialHarvestNode == null)
        {
            Debug.LogError("Null harvest node, unable to configure harvest of " + targetResourceType);
            return;
        }

        // HARVEST
        var itemSource = initialHarvestNode.GetItemSource();
        if (itemSource != null)
        {
            moveItemTarget.LoadTarget(itemSource);
        }
        else
        {
            // just harvest from the "world source"
            moveItemTarget.LoadTarget(initialHarvestNode);
        }

        // Set after LoadTarget so loading cannot overwrite it.
        moveItemTarget.specifiedItem = targetResourceType;

        lastHarvestPosition = initialHarvestNode.position;
    }

    // this is used for auto harvest routes, where the target is a deposit, not a specific source, so the item needs to be found
    // then from the source
    public override void TryAlternateTarget()
    {
        if (IsValidItemsNullOrEmpty())
        {
            Debug.LogError("Tried to get alternate harvest source but no item specified");
            return;
        }
        
        
        // try each valid item type in turn
        foreach (var itemType in validItemTypes)
        {
            // specifically don't use a lastHarvestNode for automated navigation - that accounts for agents that have harvested a node and
            // want to find more of the same until they're out of range
            var n = BuildingManager.Instance.ClosestNaturalResource(itemAgent, itemType, itemAgent.occupiedNode,
                10, true);
            if (n != null)
            {
                // attempt to get an item source back from the node, used by auto path routes (where the deposit is specific, not the exact source)
                var itemSource = n.GetItemSource();
                if (itemSource != null)
                {
                    moveItemTarget.behaviorTarget = itemSource;
                    moveItemTarget.nodeTarget = n;
                    
                }
                else
                {
                    // base TargetData - world resource
                    moveItemTarget.Clear();
                    moveItemTarget.nodeTarget = n;
                }

                OnFoundAlternateTarget();
                return;
            }
        }

        // if a specific resource requested no source was found, or alternate ITEM types no nodes were found - end
        OnAlternateTargetFailed();
    }

    protected override TargetData CalcTarget()
    {
        startPosition = lastHarvestPosition;

        // stay pointed at the last target whether it be a specific node or an item source
        if (TargetData.IsAssigned(moveItemTarget))
        {
            return moveItemTarget;
        }

        // last ditch? no target specified, no valid items
        if (IsValidItemsNullOrEmpty())
        {
            Debug.LogError("Tried to get alternate harvest source but no item specified " + itemAgent.targetID);
            return null;
        }
        
        NavData pathFromNode = null;
        // First item type with a resource within range 20 of the last harvest spot wins; list
        // order sets priority.
        foreach (var itemType in validItemTypes)
        {
            // always calculate harvest from last harvest - cycle sources within range

            var start = NavManager.Instance.GetDataNearby(lastHarvestPosition);
            if (start == null)
            {
                // No nav data near the last harvest spot makes every type fail, so the loop stops.
                break;
            }

            pathFromNode = BuildingManager.Instance.ClosestNaturalResource(itemAgent, itemType, start, 20, false);
            if (pathFromNode != null)
            {
                break;
            }
        }

        if (pathFromNode == null)
        {
            // Nothing within range counts as permanent, unlike an ungrown source.
            Invalidate(InvalidBehaviorReason.PermanentlyRanOutOfHarvestTarget);
            return null;
        }

        // see if there's an item source on the node - if so, we can use that specifically instead of the node target
        var block = pathFromNode.parentBlock;
        if (block != null && block.itemSource != null)
        {
            return new TargetData(block.itemSource);
        }

        return new TargetData(pathFromNode);
    }

    public override void OnReachedTarget()
    {
        base.OnReachedTarget();
        // log the harvested item
        if (itemAgent != null && itemAgent.occupiedNode != null)
        {
            // Records the agent's node, not the target's, as the next search origin.
            lastHarvestPosition = itemAgent.occupiedNode.position;
        }

        var itemSource = moveItemTarget.GetItemSource();
        // Ungrown source clears the target and invalidates temporarily so another source can be
        // found.
        if (itemSource != null && !itemSource.IsGrown())
        {
            InvalidateFromEmptyItemSource();
        }
        else
        {
            // the item source can control animate effects etc it's just easier
            if (itemSource != null)
            {
                itemSource.AnimateHarvest();
            }
        }
    }

    public void InvalidateFromEmptyItemSource()
    {
        moveItemTarget.Clear();
        Invalidate(InvalidBehaviorReason.TemporarilyCanNotHarvestItem);
    }

    protected void OnTargetInvalidated()
    {
        // Target Invalidated used to be the dropping path but now we are checking it with IsValid
        moveItemTarget.Clear();

        // nothing else is going to happen with this behavior, we should just invalidate it. notice that
        // if we're CURRENTLY EXECUTING this behavior, we have already specified the node - so we can stay put sometimes
        if (this == itemAgent.currentBehavior)
        {
            itemAgent.moveState = MoveState.RecalculatingBehavior;
        }
    }
    protected override void CalculateTransferDuration()
    {
        // just a standard animation duration for harvesting - no need to do more math, we aren't doing a hauling animation
        transferTimeTarget = 2f;
        if (DebugCommands.debugFastWorkers)
        {
            transferTimeTarget = 0.1f;
        }
        
    }

    
}
