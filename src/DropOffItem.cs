using System.Linq;
using UnityEngine;

public class DropOffItem : MoveItem
{
    public bool isPotentialAutoPathDropoff;
    
    public static DropOffItem CreateDropOffItem()
    {
        var ret  = ScriptableObject.CreateInstance<DropOffItem>();
        ret.moveItemTarget = new TargetData();
        ret.type = BehaviorType.DropOffItem;
        ret.category = BehaviorCategory.Command;
        ret.OnCreated();
        return ret;
    }

    public override BehaviorData GetData()
    {
        var d = base.GetData();
        d.SetBool("isPotentialAutoPathDropoff",isPotentialAutoPathDropoff);
        return d;
    }

    protected override void LoadFromData(BehaviorData data, ItemAgent agent)
    {
        base.LoadFromData(data, agent);
        isPotentialAutoPathDropoff = data.GetBool("isPotentialAutoPathDropoff");
    }
    
    
    public override bool ShouldBeCurrent()
    {
        if (!base.ShouldBeCurrent())
        {
            return false;
        }
        // With no item filter, any carried item keeps the dropoff current.
        if (IsValidItemsNullOrEmpty())
        {
            return itemAgent.inventory.totalItemCount > 0;
        }

        return itemAgent.inventory.CountList(validItemTypes) > 0;
    }

    /// <summary>
    /// An unspecified target stays only if some carried valid item type is still suggested for
    /// dropoff there.
    /// </summary>
    private bool IsDropoffStillValid(BehaviorTarget t)
    {
        if (IsValidItemsNullOrEmpty())
        {
            return true;
        }
        
        foreach (var itemType in validItemTypes)
        {
            if (itemAgent.inventory.CountFilter(itemType) > 0
                && t.ShouldSuggestAsDropoff(itemType))
            {
                return true;
            }
        }

        return false;
    }

    public override void AssessTarget()
    {

        
        // has a network already been chosen by house dropoff? then we're done, The end.
        // if the building is a house, just unspecify the target,
        // it's definitely not specific
        // is a building
        if (moveItemTarget != null 
            && moveItemTarget.behaviorTarget != null 
            && !moveItemTarget.isSpecified
            && moveItemTarget.behaviorTarget is House
            )
        {
            // Unspecified house targets are always dropped so CalcTarget can choose afresh.
            moveItemTarget.Clear();
        }
        // is unspecifed
        else if (moveItemTarget != null 
                 && moveItemTarget.behaviorTarget != null 
                 && !moveItemTarget.isSpecified 
                 && !IsDropoffStillValid(moveItemTarget.behaviorTarget)
                 )
        {
            moveItemTarget.Clear();
        }



        base.AssessTarget();
        
        if (moveItemTarget.structure != null)
        {
            // validItemTypes will be a single item when we assign it to pick up items at a fixed location, i.e. supply
            // a certain item to a build site, so we need to check validItemTypes (which can be multiple)
            var t = moveItemTarget.structure.PathFilter();
            // A structure path filter the agent carries none of makes this dropoff impossible.
            if (t != ItemType.None && itemAgent.inventory.CountFilter(t)==0)
            {
                Invalidate(InvalidBehaviorReason.IncompatibleItemType);
                return;
            }
            
        }
    }

    // using delivery, send to house
    protected override TargetData CalcTarget()
    {
        if (moveItemTarget != null && moveItemTarget.isSpecified)
        {
            return moveItemTarget;
        }

        return null;
    }

    protected override void OnTransferTimerComplete()
    {
        TryDropOffToCalculatedTarget();
    }
    

    public override void OnCompleted()
    {
        // "discard item" now also derives from dropoff, just to get the target functionality, but it's not automatic, it's discard
        bool removeBehavior = true;
        // Delivery to a structure with items left and no invalidation keeps the behavior for
        // another drop.
        if (invalidReason == InvalidBehaviorReason.None && moveItemTarget.structure != null && itemAgent.inventory.totalItemCount>0)
        {
            removeBehavior = false;
        }

        if (removeBehavior)
        {
            base.OnCompleted();    
        }
        
    }

    public override string ToString()
    {
        return type + " (" + Data.PrintedList(validItemTypes) + ")";
    }
}
