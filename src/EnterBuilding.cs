/*
 * A one-shot command that sends the agent to the building held in targetBuilding, reports it as
 * the current target, saves it only once assigned, and calls OnReachedTarget on each update while
 * at the target.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class EnterBuilding : Behavior
{
    public TargetData targetBuilding;
    
    // houses don't have inputs but the user wants to send a kamibot to a certain house

    public static EnterBuilding CreateEnterBuilding()
    {
        var ret  = ScriptableObject.CreateInstance<EnterBuilding>();
        ret.targetBuilding = new TargetData();
        ret.type = BehaviorType.EnterBuilding;
        ret.category = BehaviorCategory.Command;
        ret.isOneShot = true;
        ret.OnCreated();
        return ret;
    }

    public override BehaviorData GetData()
    {
        var d = base.GetData();
        if (TargetData.IsAssigned(targetBuilding))
        {
            // An unassigned target is left out of the saved data, so loading then gets no
            // targetData for it.
            d.targetData = targetBuilding.SerializedValue();    
        }
        return d;
    }

    protected override void LoadFromData(BehaviorData data, ItemAgent agent)
    {
        base.LoadFromData(data, agent);
        targetBuilding.LoadTarget(data.targetData);
    }
    

    public override TargetData CurrentTarget()
    {
        return targetBuilding;
    }


    public override void UpdateWhileAtTarget()
    {
        OnReachedTarget();   
    }
}
