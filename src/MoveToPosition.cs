/*
 * One-shot command that walks an agent to a grid node and then idles it. The factory builds a
 * fresh target and marks the behavior as a one-shot command. Only the node position and the
 * requireItem flag are saved, and loading assigns the node again. The behavior stays current only
 * while a target is assigned and, if requireItem is set, while the agent carries something.
 * Reaching the target clears the navigation data, idles the agent and completes.
 */
using UnityEngine;

public class MoveToPosition : Behavior
{
    public bool requireItem;
    public TargetData moveTarget;

    public static MoveToPosition CreateMoveToPosition()
    {
        MoveToPosition b = ScriptableObject.CreateInstance<MoveToPosition>();
        b.moveTarget = new TargetData();
        b.type = BehaviorType.MoveToPosition;
        b.category = BehaviorCategory.Command;
        b.isOneShot = true;
        // Called last, after type, category and one-shot flag are set.
        b.OnCreated();
        return b;
    }

    public override BehaviorData GetData()
    {
        BehaviorData d = base.GetData();
        NavData moveNode = moveTarget.TargetNavNode();
        if (moveNode != null)
        {
            // Only the node position is saved, also while the move waits in the queue; loading
            // resolves it back into a node and assigns it again.
            d.SetProperty("targetNode", GridPos.Write(moveNode.position));
        }
        d.SetBool("requireItem", requireItem);
        return d;
    }

    protected override void LoadFromData(BehaviorData data, ItemAgent agent)
    {
        base.LoadFromData(data, agent);
        NavData targetPos = data.GetNode("targetNode");
        AssignTarget(targetPos);
        requireItem = data.GetBool("requireItem");
    }

    public override Sprite Icon()
    {
        return IconManager.Instance.move;
    }

    public override Vector3 TargetWorldVector()
    {
        if (targetNode != null)
        {
            // Uses the live navigation node once one is set, and the base target vector otherwise.
            return targetNode.position.WorldVector;
        }
        return base.TargetWorldVector();
    }

    public override TargetData CurrentTarget()
    {
        return moveTarget;
    }

    public void AssignTarget(NavData t)
    {
        moveTarget.LoadTarget(t);
    }

    public override bool ShouldBeCurrent()
    {
        if (base.ShouldBeCurrent())
        {
            // With requireItem set, an agent that carries nothing stops being current, and so does
            // an unassigned target.
            if (requireItem && itemAgent.inventory.totalItemCount == 0) return false;
            return TargetData.IsAssigned(moveTarget);
        }
        return false;
    }

    public override void OnRemovedFromCurrent()
    {
        base.OnRemovedFromCurrent();
        // Navigation state is dropped so a move that was replaced does not keep an old path
        // target.
        targetNode = null;
        navSearchCondition = null;
    }

    public override void OnReachedTarget()
    {
        targetNode = null;
        navSearchCondition = null;
        // The agent is idled before completion, since the command ends once the position is
        // reached.
        itemAgent.SetAsIdle();
        OnCompleted();
    }
}
