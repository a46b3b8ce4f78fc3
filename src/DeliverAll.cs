/*
 * A one-shot command that carries the agent's items to an assigned target: it stays current only
 * while the inventory holds something, and when the transfer timer completes it drops off to the
 * calculated target.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class DeliverAll : MoveItem
{
    public static DeliverAll CreateDeliverAll()
    {
        var ret  = ScriptableObject.CreateInstance<DeliverAll>();
        ret.moveItemTarget = new TargetData();
        ret.type = BehaviorType.DeliverAll;
        ret.category = BehaviorCategory.Command;
        ret.isOneShot = true;
        ret.OnCreated();
        return ret;
    }

    public override bool ShouldBeCurrent()
    {
        if (!base.ShouldBeCurrent())
        {
            return false;
        }
        return itemAgent.inventory.Count() > 0;
    }

    // just like pick up item and harvestitem, we can force a target
    public void AssignTarget(TargetData deliveryTarget)
    {
        // Loads the delivery target into moveItemTarget, then runs the additional load
        // configuration hook.
        moveItemTarget.CopyFrom(deliveryTarget);

        PerformAdditionalLoadConfiguration();
    }

    protected override void OnTransferTimerComplete()
    {
        TryDropOffToCalculatedTarget();
    }
}
