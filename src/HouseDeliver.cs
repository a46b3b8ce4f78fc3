using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

// this is special because the user doesn't assign a house that it must go to, it's "iffy" at the creation and then
// decided upon at dropoff
public class HouseDeliver : DropOffItem
{
    // house dropoff is mostly the same as dropoff item, we just need to make a decision if this dropoff point is the
    // right one before we forward to deliver all. this is the initial house assignment decision.
    public BehaviorTarget initialHouseTarget;

    // cache this as a member variable to avoid garbage collection
    private HashSet<ItemType> evaluatedItems;

    public static HouseDeliver CreateHouseDeliver()
    {
        var ret  = ScriptableObject.CreateInstance<HouseDeliver>();
        ret.moveItemTarget = new TargetData();
        ret.type = BehaviorType.HouseDeliver;
        ret.category = BehaviorCategory.Command;
        ret.evaluatedItems = GameUtility.ItemHashSet();
        ret.OnCreated();
        return ret;
    }

    public override BehaviorData GetData()
    {
        var d = base.GetData();
        // target, items
        var targetableHouseTarget = initialHouseTarget as ITargetable;
        if (targetableHouseTarget != null)
        {
            d.SetProperty("initialHouseTarget", targetableHouseTarget.targetID.ToString());
        }

        return d;
    }

    protected override void LoadFromData(BehaviorData data, ItemAgent agent)
    {
        base.LoadFromData(data, agent);
        initialHouseTarget = data.BehaviorTargetForProperty("initialHouseTarget");
    }

    public void AssignHouseDeliverTarget(TargetData destinationTargetData, List<ItemType> items)
    {
        moveItemTarget.Load(destinationTargetData);
        initialHouseTarget = destinationTargetData.behaviorTarget;
        validItemTypes = new List<ItemType>();
        validItemTypes.AddRange(items);
    }


    // never reset target just because we're missing an item from list
    private bool IsDropoffStillValid(BehaviorTarget t)
    {
        if (IsValidItemsNullOrEmpty())
        {
            // early out if any item still works
            return true;
        }

        foreach (var itemType in validItemTypes)
        {
            if (itemAgent.inventory.CountFilter(itemType) > 0)
            {
                return true;
            }
        }

        return false;
    }

    public override void AssessTarget()
    {
        // we want to reevaluate the target if we delivered an item and house deliver is assessed again by the new target

        // has a network already been chosen by house dropoff? then we're done, The end.
        if (moveItemTarget != null)
        {
            // if the building is a house while we're assessing,
            // it's ok to go to a randomized house, just unspecify the target,
            //for "additional house deliver" updates
            if (!moveItemTarget.isSpecified
                && moveItemTarget.behaviorTarget is House)
            {
                moveItemTarget.Clear();
            }
            else if (moveItemTarget.behaviorTarget != null && !moveItemTarget.isSpecified &&
                     !IsDropoffStillValid(moveItemTarget.behaviorTarget))
            {
                // "is unspecifed"
                moveItemTarget.Clear();
            }
        }

        base.AssessTarget();
    }

    public override void OnCompleted()
    {
        // item deliver returns rather than doing any completion
        if (itemAgent.inventory.HasItemWithFilter(ItemType.FilterSellable))
        {
            itemAgent.moveState = MoveState.PendingAssess;
            return;
        }

        base.OnCompleted();
    }

    /// <summary>
    /// Symbol is not a standard define, so calls are compiled out unless it is defined.
    /// </summary>
    [Conditional("UNITY_EDITORx")]
    void LogDelivery(string s)
    {
        Debug.Log("Delivery: " + s);
    }
    /// <summary>
    /// Picks among the start house's neighbors in three passes: zero happiness, then zero supply,
    /// then lowest stock with distance tie-break.
    /// </summary>
    private TargetData BestHouseDropoffInTargetedNetwork()
    {
        // Cleared every call; the set is never filled here.
        evaluatedItems.Clear();
        
        if (initialHouseTarget == null || !(initialHouseTarget is House))
        {
            return null;
        }

        var startHouse = initialHouseTarget as House;
        var neighbors = startHouse.GetNeighbors();
        
        House bestNeighborHouse = null;
        
        
        // best house is going to be the house with the lowest number of the particular item in the current inventory - that is, the house with the least supply, which has CLOSENESS as a tie breaker
        // before we test how many their are - having 0 of an item at a nearby house (can't satisfy a recipe) is important, so be a tie breaker by inserting an artificial 
        // recipe check in and hitting that first
        foreach (var kvp in itemAgent.slotInventory.itemList.items)
        {
            if (kvp.Value > 0)
            {
                var itemType = kvp.Key;
                
                // for now, only houses can be supplied
                foreach (var n in neighbors)
                {
                    //HOUSE
                    var currentSupply = n.itemConsumer.GetSupplyValue(itemType);
                    // totally empty for this item
                    if (currentSupply != null && currentSupply.happinessValue <= 0f)
                    {
                        // First match wins, so inventory order and neighbor order decide among
                        // several starved houses.
                        return new TargetData(n);
                    }
                }
            }
        }
        
        foreach (var kvp in itemAgent.slotInventory.itemList.items)
        {
            if (kvp.Value > 0)
            {
                var itemType = kvp.Key;
                
                // for now, only houses can be supplied
                foreach (var n in neighbors)
                {
                    //HOUSE
                    var currentSupply = n.itemConsumer.GetSupplyValue(itemType);
                    // any empty for this item
                    if (currentSupply!=null && currentSupply.currentValue <= 0f)
                    {
                        return new TargetData(n);
                    }
                }
            }
        }
        
        foreach (var kvp in itemAgent.slotInventory.itemList.items)
        {
            // Reset per item type; the first carried type with any neighbor decides the result.
            int bestCount = Int32.MaxValue;
            int bestDistance = Int32.MaxValue;

            if (kvp.Value > 0)
            {
                var itemType = kvp.Key;
                
                // for now, only houses can be supplied
                foreach (var n in neighbors)
                {
                    //HOUSE
                    var currentHousePri = n.inventory.Count(itemType);
                    if (currentHousePri < bestCount)
                    {
                        bestNeighborHouse = n;
                        bestCount = n.inventory.Count(itemType);
                        // Distance to the start house, not to the agent, breaks ties; e.g. counts
                        // 2 and 2 at distances 3 and 1 choose the second.
                        bestDistance = n.block.Position.CoordDistance(startHouse.block.Position);
                    }
                    else if (currentHousePri == bestCount)
                    {
                        var newDist = n.block.Position.CoordDistance(startHouse.block.Position);
                        if (newDist < bestDistance)
                        {
                            bestNeighborHouse = n;
                            bestDistance = newDist;
                        }
                    }
                }
                
                if (bestNeighborHouse != null)
                {
                    return new TargetData(bestNeighborHouse);
                }
            }
        }



        return null;
    }

    
    // using delivery, send to house
    protected override TargetData CalcTarget()
    {


        ItemType bestItemType;
        if (IsValidItemsNullOrEmpty())
        {
            bestItemType = itemAgent.inventory.AnyItem();
        }
        else
        {
            bestItemType = itemAgent.inventory.AnyItemInList(validItemTypes);
        }


        if (bestItemType == ItemType.None)
        {
            // Processing continues with None, which then fails the sellable check and yields no
            // target.
            UnityEngine.Debug.LogError("ERROR - COULDN'T CALCULATE A VALID TARGET TYPE FOR DROPOFF");
        }

        // check houses for undersupply or equal supplies
        
        if (Item.IsSellableAtHouse(bestItemType))
        {
            var bestNeighborHouse = BestHouseDropoffInTargetedNetwork();
            if (bestNeighborHouse != null)
            {
                return bestNeighborHouse;
            }
        }

        // Other items a house takes, such as its upgrade's, go to the house the player chose.
        return base.CalcTarget();
    }
}
