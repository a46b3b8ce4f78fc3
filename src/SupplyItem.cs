/*
 * Defines an agent behavior that supplies items to a target recorded in TargetData. The target is
 * saved into BehaviorData and restored on load. ShouldBeCurrent adds one condition: an agent with
 * a single item slot must be carrying nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;



public class SupplyItem : CompoundBehavior
{
    public TargetData supplyTarget;

    public List<ItemType> tempAssessItemSet;

    public static SupplyItem CreateSupplyItem()
    {
        // Built as a ScriptableObject; the target, type, category and scratch list are set before
        // OnCreated runs, so OnCreated sees a configured instance.
        SupplyItem result = ScriptableObject.CreateInstance<SupplyItem>();
        result.supplyTarget = new TargetData();
        result.type = BehaviorType.SupplyItem;
        result.category = BehaviorCategory.Command;
        result.tempAssessItemSet = new List<ItemType>();
        result.OnCreated();
        return result;
    }

    public override BehaviorData GetData()
    {
        BehaviorData result = base.GetData();
        // An unassigned target is left out of the saved data.
        if (TargetData.IsAssigned(supplyTarget))
        {
            result.targetData = supplyTarget.SerializedValue();
        }
        return result;
    }

    protected override void LoadFromData(BehaviorData data, ItemAgent agent)
    {
        base.LoadFromData(data, agent);
        supplyTarget.LoadTarget(data.targetData);
    }

    public override bool ShouldBeCurrent()
    {
        if (!base.ShouldBeCurrent())
        {
            return false;
        }
        // With exactly one item slot, the behavior is only current while the inventory is empty;
        // agents with other slot counts pass once the base check passes.
        if (itemAgent.slotInventory.itemSlotList.itemSlots.Count == 1)
        {
            return itemAgent.inventory.Count() == 0;
        }
        return true;
    }

    public void ConfigureSupply(TargetData inTarget)
    {
        // Stores whatever TargetData.GetCopy returns for the given target.
        supplyTarget = TargetData.GetCopy(inTarget);

        Debug.Log("Configuring supply of " + supplyTarget?.ToString());
    }
}
