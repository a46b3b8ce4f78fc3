/*
 * Planting behavior built on drop-off: it carries seeds to free nodes. A kept target is reused
 * while its block still has no item source. Otherwise the closest plant node is searched for,
 * using a seed the agent carries. The last plant position is saved and loaded, and is updated each
 * time a repeating plant completes. A one-shot plant idles the agent instead of running base
 * completion.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlantItem : DropOffItem
{
    private Vector3 lastPlantPosition;

    public static PlantItem CreatePlantItem()
    {
        PlantItem b = ScriptableObject.CreateInstance<PlantItem>();
        b.moveItemTarget = new TargetData();
        b.type = BehaviorType.PlantItem;
        b.category = BehaviorCategory.Command;
        b.OnCreated();
        return b;
    }

    public override BehaviorData GetData()
    {
        BehaviorData d = base.GetData();
        // Always saved, even before anything has been planted.
        d.SetProperty("lastPlantPosition", PositionData.Write(lastPlantPosition));
        return d;
    }

    protected override void LoadFromData(BehaviorData data, ItemAgent agent)
    {
        base.LoadFromData(data, agent);
        data.TryGetVectorForProperty("lastPlantPosition", out lastPlantPosition);
    }

    public void ConfigurePlant(List<ItemType> seedTypes, Vector3 initialPlantPosition)
    {
        validItemTypes = new List<ItemType>();
        validItemTypes.AddRange(seedTypes);
        lastPlantPosition = initialPlantPosition;
    }


    private ItemType ItemToPlant()
    {
        // An empty seed list logs an error and yields ItemType.None for the target search.
        if (validItemTypes.Count < 1)
        {
            Debug.LogError("Plant behavior but no seed specified");
            return ItemType.None;
        }
        return itemAgent.inventory.AnyItemInList(validItemTypes);
    }

    private bool IsTargetAssignedAndValid(TargetData d)
    {
        if (!TargetData.IsAssigned(d))
        {
            return false;
        }

        if (d.nodeTarget == null)
        {
            Debug.LogError("No node target for plant item");
            return false;
        }

        Block block = d.nodeTarget.parentBlock;
        // A node with no block, or a block without an item source, is still free for planting.
        return block == null || block.itemSource == null;
    }

    protected override TargetData CalcTarget()
    {
        if (IsTargetAssignedAndValid(moveItemTarget))
        {
            return moveItemTarget;
        }
        
        // Searches from the agent's current node with the arguments 20 and false;
        // TryAlternateTarget repeats the search with true.
        return BuildingManager.ClosestPlantTargetNode(itemAgent, ItemToPlant(), itemAgent.occupiedNode, 20, false);
    }

    public override void TryAlternateTarget()
    {
        // The old target is cleared first, so a failed search leaves the target unassigned and the
        // failure branch runs.
        moveItemTarget.Clear();
        moveItemTarget.Load(BuildingManager.ClosestPlantTargetNode(itemAgent, ItemToPlant(), itemAgent.occupiedNode, 20, true));
        if (TargetData.IsAssigned(moveItemTarget))
        {
            OnFoundAlternateTarget();
        }
        else
        {
            OnAlternateTargetFailed();
        }
    }

    public override void OnReachedTarget()
    {
        if (moveItemTarget.nodeTarget == null)
        {
            Debug.LogWarning("!!! null node target on " + itemAgent);
        }
        else if (moveItemTarget.nodeTarget.parentBlock != null && moveItemTarget.nodeTarget.parentBlock.itemSource != null)
        {
            Invalidate(InvalidBehaviorReason.ItemTransferFailed);
            itemAgent.moveState = MoveState.PendingAssess;
        }
    }

    public override void OnCompleted()
    {
        // One-shot plants idle the agent and skip base completion, so neither the timer reset nor
        // the last plant position update happens.
        if (isOneShot)
        {
            Debug.Log("Idling worker after one-shot plant");
            itemAgent.SetAsIdle();
        }
        else
        {
            lastPlantPosition = itemAgent.transform.position;
            base.OnCompleted();
        }
    }
}
