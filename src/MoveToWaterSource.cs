/*
 * One-shot command that sends an agent to a water node. The target node is set directly, without
 * TargetData, and the path search looks for water using the agent's harvest and walkability
 * filters. Being next to the water counts as arrival, and the behavior completes on arrival.
 */
using UnityEngine;

public class MoveToWaterSource : Behavior
{
    public static MoveToWaterSource CreateMoveToWaterSource()
    {
        MoveToWaterSource b = ScriptableObject.CreateInstance<MoveToWaterSource>();
        b.type = BehaviorType.MoveToWaterSource;
        b.category = BehaviorCategory.Command;
        b.isOneShot = true;
        b.isTargetReachedWhenAdjacent = true;
        b.OnCreated();
        return b;
    }

    public override Sprite Icon()
    {
        return IconManager.Instance.water;
    }

    public void AssignTarget(NavData t)
    {
        Debug.Log("Assign water move target " + t);
        targetNode = t;
        // Built from the override below, so the search condition always seeks water.
        navSearchCondition = PathSearchCondition();
    }

    public override NavSearchCondition PathSearchCondition()
    {
        NavSearchCondition c = base.PathSearchCondition();
        c.seekResourceType = ItemType.Water;
        // Uses the agent's harvest and walkability filters, so the path search only considers
        // water this agent can collect and reach.
        c.agentHarvestFilter = itemAgent.harvestableFilter;
        c.agentWalkabilityFilter = itemAgent.type;
        return c;
    }

    public override void OnReachedTarget()
    {
        OnCompleted();
    }
}
