/*
 * Wraps one inner behavior, calculatedBehavior, and forwards target queries, target checks and
 * at-target updates to it, so the agent drives the wrapper while the inner behavior does the work.
 * Finalizing copies the inner node, search condition and adjacency flag up before the path recalc
 * is queued. Save and load nest the inner data in subBehavior, and a null inner behavior makes
 * forwarding calls return null or false, or do nothing.
 */
using UnityEngine;

public class CompoundBehavior : Behavior
{
    public Behavior calculatedBehavior;

    public override BehaviorData GetData()
    {
        var data = base.GetData();
        if (null != calculatedBehavior)
        {
            data.subBehavior = calculatedBehavior.GetData();
        }

        return data;
    }

    protected override void LoadFromData(BehaviorData data, ItemAgent agent)
    {
        base.LoadFromData(data, agent);
        if (data.subBehavior != null)
        {
            // Rebuilds the inner behavior from its nested data; when no subBehavior was saved,
            // calculatedBehavior keeps its prior value.
            calculatedBehavior = data.subBehavior.NewComponentFromData(agent);
        }
    }

    public override void FinalizeTarget()
    {
        if (null == calculatedBehavior)
        {
            Debug.LogWarning("null calculated behavior on " + itemAgent);
            return;
        }

        // The inner behavior is finalized first so the fields copied below reflect its fresh
        // target, and clearing invalidReason and lastTargetStateVersion marks the wrapper valid
        // again.
        calculatedBehavior.FinalizeTarget();
        invalidReason = InvalidBehaviorReason.None;
        lastTargetStateVersion = 0;
        targetNode = calculatedBehavior.targetNode;
        navSearchCondition = calculatedBehavior.navSearchCondition;
        isTargetReachedWhenAdjacent = calculatedBehavior.isTargetReachedWhenAdjacent;
        itemAgent.QueuePathRecalc();
        itemAgent.RecalculateTargetTransforms();
    }

    public override TargetData CurrentTarget()
    {
        if (null == calculatedBehavior)
        {
            Debug.LogWarning("! null calculated behavior! on " + itemAgent);
            return null;
        }
        return calculatedBehavior.CurrentTarget();
    }

    public override void TestTargetState()
    {
        if (null != calculatedBehavior)
        {
            calculatedBehavior.TestTargetState();
        }
    }

    public override void UpdateWhileAtTarget()
    {
        if (null != calculatedBehavior)
        {
            calculatedBehavior.UpdateWhileAtTarget();

            // Copies an inner failure onto the wrapper, since Invalidate only queues an agent
            // recalc when the wrapper is the agent's current behavior.
            if (calculatedBehavior.isInvalid)
            {
                Invalidate(calculatedBehavior.invalidReason);
            }
        }
    }

    public override void OnTargetRemoved(WorldEntity target)
    {
        if (null != calculatedBehavior)
        {
            calculatedBehavior.OnTargetRemoved(target);
        }
    }

    public override void ValidateCurrentTarget()
    {
        if (null != calculatedBehavior)
        {
            calculatedBehavior.ValidateCurrentTarget();
        }
    }

    public override bool IsTargeting(WorldEntity testTarget)
    {
        return null != calculatedBehavior && calculatedBehavior.IsTargeting(testTarget);
    }

    public override bool IsTargetingNode(NavData testTarget)
    {
        return null != calculatedBehavior && calculatedBehavior.IsTargetingNode(testTarget);
    }

    public override void RemoveFromAgent()
    {
        if (null != calculatedBehavior)
        {
            // The inner behavior is destroyed before base removal, which destroys this wrapper
            // only when it is a command.
            BehaviorDestroy(calculatedBehavior);
            calculatedBehavior = null;
        }
        base.RemoveFromAgent();
    }
}
