using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Saved state of one agent behavior. The type picks the behavior class that is rebuilt on load;
/// each class writes and reads its own properties.
/// </summary>
[Serializable]
public class BehaviorData : PropertyList
{
    public BehaviorType type;
    public BehaviorCategory category;

    /// <summary>
    /// "1" when the behavior was the agent's current one; null otherwise.
    /// </summary>
    public string isCurrent;
    public TargetSavedData targetData;

    /// <summary>
    /// The computed behavior of a compound behavior, saved nested.
    /// </summary>
    public BehaviorData subBehavior;

    /// <summary>
    /// Property keys that hold the target id of an entity, as written by the behaviors.
    /// </summary>
    static readonly string[] targetIdKeys = { "excludeTarget", "initialHouseTarget" };

    /// <summary>
    /// Rebuilds the behavior into the agent's lists; one saved as current becomes current again and
    /// retargets from where the agent stands.
    /// </summary>
    public void LoadBehaviorForAgent(ItemAgent agent)
    {
        Behavior behavior = NewComponentFromData(agent);
        if (behavior == null)
        {
            return;
        }

        if (isCurrent == "1" && agent.currentBehavior == null)
        {
            agent.currentBehavior = behavior;
            agent.OnCurrentBehaviorChanged();
            behavior.FinalizeTarget();
        }
    }

    /// <summary>
    /// Returns null, with an error, for a type that has no behavior class.
    /// </summary>
    public Behavior NewComponentFromData(ItemAgent agent)
    {
        Behavior behavior = CreateBehaviorOfType(type);
        if (behavior == null)
        {
            Debug.LogError("No behavior class to load " + type + " for " + agent);
            return null;
        }

        behavior.itemAgent = agent;
        behavior.PerformLoadFromData(this, agent);
        return behavior;
    }

    static Behavior CreateBehaviorOfType(BehaviorType behaviorType)
    {
        switch (behaviorType)
        {
            case BehaviorType.MoveToPosition:
                return MoveToPosition.CreateMoveToPosition();
            case BehaviorType.MoveToWaterSource:
                return MoveToWaterSource.CreateMoveToWaterSource();
            case BehaviorType.DeliverAll:
                return DeliverAll.CreateDeliverAll();
            case BehaviorType.PickUpItem:
                return PickUpItem.CreatePickUpItem();
            case BehaviorType.DropOffItem:
                return DropOffItem.CreateDropOffItem();
            case BehaviorType.HarvestItem:
                return HarvestItem.CreateHarvestItem();
            case BehaviorType.SupplyItem:
                return SupplyItem.CreateSupplyItem();
            case BehaviorType.EnterBuilding:
                return EnterBuilding.CreateEnterBuilding();
            case BehaviorType.PlantItem:
                return PlantItem.CreatePlantItem();
            case BehaviorType.DiscardItem:
                return DiscardItem.CreateDiscardItem();
            case BehaviorType.HouseDeliver:
                return HouseDeliver.CreateHouseDeliver();
            default:
                return null;
        }
    }

    /// <summary>
    /// Points entity targets at the ids of their pasted copies. Ids with no entry in the map are
    /// kept.
    /// </summary>
    public void SwapTargets(Dictionary<int, int> targetIdMigrationMap)
    {
        if (targetData != null && targetIdMigrationMap.TryGetValue(targetData.targetID, out int newTargetId))
        {
            targetData.targetID = newTargetId;
        }

        foreach (string key in targetIdKeys)
        {
            if (TryGetTargetId(key, out int oldId) && targetIdMigrationMap.TryGetValue(oldId, out int newId))
            {
                SetProperty(key, newId.ToString());
            }
        }

        subBehavior?.SwapTargets(targetIdMigrationMap);
    }
}
