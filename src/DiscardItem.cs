using UnityEngine;

/// <summary>
/// Not one-shot; it stays until the agent holds no matching items.
/// </summary>
public class DiscardItem : DropOffItem
{ 
    public static DiscardItem CreateDiscardItem()
    {
        var ret  = ScriptableObject.CreateInstance<DiscardItem>();
        ret.moveItemTarget = new TargetData();
        ret.type = BehaviorType.DiscardItem;
        ret.category = BehaviorCategory.Command;
        ret.OnCreated();
        return ret;
    }
    

    public override void OnCompleted()
    {
        // discard doesn't require the inventory to be empty, whereas all other method call this one if there are
        // items - we wand OUT of this method (to RemoveFromAgent) if there are no items left
        if (!ShouldBeCurrent())
        {
            RemoveFromAgent();
        }
        itemAgent.moveState = MoveState.RecalculatingBehavior;
    }
}
