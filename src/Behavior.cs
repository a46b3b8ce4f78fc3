using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Base for one worker task; targeting, invalidation, completion and save/load are shared here and
/// refined by subclasses.
/// </summary>
[Serializable]
public class Behavior : ScriptableObject
{
    public BehaviorType type;
    public BehaviorCategory category;
    [NonSerialized] public ItemAgent itemAgent;
    public InvalidBehaviorReason invalidReason;
    public String status;

    public bool isOneShot;
    public bool requireUnobstructedPath;
    public bool isTemporarilyAssignedPendingFinalize;

    public NavData targetNode;
    public NavSearchCondition navSearchCondition;
    public bool isTargetReachedWhenAdjacent;

    /// <summary>
    /// Not serialized, so after a load it starts at zero until the next WaitForInventoryChange
    /// invalidation records it.
    /// </summary>
    [NonSerialized] protected int lastTargetStateVersion;
    public bool debug;
    public bool holdUntilComplete;
    
    protected void OnCreated()
    {
        
    }

    public virtual Sprite Icon()
    {
        return null;
    }

    public virtual bool IsIconFullAlpha(int index)
    {
        return true;
    }
    
    public bool isInvalid => invalidReason != InvalidBehaviorReason.None;

    /// <summary>
    /// Always records the reason; the recalc, waiting alerts and index bump happen only when this
    /// is the agent's current behavior.
    /// </summary>
    protected void Invalidate(InvalidBehaviorReason reason)
    {
        invalidReason = reason;
        if (this == itemAgent.currentBehavior)
        {

            if (this is DropOffItem m && !m.moveItemTarget.isSpecified)
            {
                // this means there's agent carrying an x item, but
                // it wants to move to like an enemy something.
                // this can happen if an input is full and a house is close, for example
                // so we need to figure out a different behavior since it's not valid;
                // this only applies to old target carry or houses right now
                m.moveItemTarget.Clear();
                itemAgent.moveState = MoveState.PendingAssess;
            }
            
            // Recalc is queued after a short delay and the command index advances so the agent
            // moves on instead of retrying this one at once.
            itemAgent.QueueBehaviorRecalc(0.1f);
            itemAgent.commandBehaviorIndex++;

            if (reason == InvalidBehaviorReason.WaitForInventoryChange)
            {
                var target = CurrentTarget();
                if (target.behaviorTarget != null)
                {
                    // Remembers the target's state version so a later change on that target can be
                    // detected.
                    lastTargetStateVersion = target.behaviorTarget.stateVersion;
                }

                // this is now just useful for debugging - because the behavior that was invalidated isn't necessarily the
                // one we will want to wait for
                // if we know it's a PickUpItem or DropOffItem, and it's invalid, we want to wait for a change indicator
                if (this is PickUpItem pu)
                {
                    ItemType specificItemNeeded = ItemType.None;
                    // Only a single valid item type becomes the specific item in the alert;
                    // multiple or none report ItemType.None.
                    if (pu.validItemTypes.Count == 1)
                    {
                        specificItemNeeded = pu.validItemTypes[0];
                    }

                    
                    itemAgent.SetWaitingForBuilding(EntityAlertType.AgentWaitingForPickup, specificItemNeeded);
                }
                else if (this is DropOffItem dp)
                {
                    var specificItemNeeded = ItemType.None;
                    // dropoff needs are ignored for nonspecific right now
                    itemAgent.SetWaitingForBuilding(EntityAlertType.AgentWaitingForDropoff, specificItemNeeded);
                }
            }
        }
    }
    
    public virtual void AssessTarget()
    {
        FinalizeTarget();
    }

    public virtual void UpdateWhileAtTarget()
    {
            
    }

    public virtual void OnReachedTarget()
    {
            
    }


    public virtual Vector3 TargetWorldVector()
    {
        return Vector3.zero;
    }
        
    public virtual TargetData CurrentTarget()
    {
        return null;
    }

        
    /// <summary>
    /// Returns null and invalidates when the target has no nav node; logs an error when no target
    /// is assigned.
    /// </summary>
    protected NavData TargetNavNode()
    {
        var target = CurrentTarget();
        if (TargetData.IsAssigned(target))
        {
            // HACK overriding airship behavior target
            if (itemAgent is Airship)
            {
// we want to reach target on reach building
                if (target.behaviorTarget is Building b)
                {
                    // Top block layer of the building, e.g. position y 4 with blockHeight 3 gives
                    // y 6.
                    int y = b.block.Position.y + b.def.blockHeight - 1;
                    if (NavManager.Instance.TryGetData(b.block.Position.WithGridHeight(y), out targetNode))
                    {
                        return targetNode;
                    }

                    Invalidate(InvalidBehaviorReason.InvalidTargetNode);
                    return null;
                }
            }
            
            var result = target.TargetNavNode();
            if ( result== null)
            {
                Invalidate(InvalidBehaviorReason.InvalidTargetNode);
                return null;
            }

            return result;
        }
            
        Debug.LogError("No current target. Utilizing default target position on " + this);

        return null;
    }

    public virtual void PerformAdditionalLoadConfiguration()
    {
            
    }

    // this target is no longer valid for whatever reason
    public virtual void OnTargetRemoved(WorldEntity target)
    {
        if (IsTargeting(target))
        {
            ClearInvalidTarget(target);
        }
    }
        
    /// <summary>
    /// Null target returns quietly without queuing a reassess; otherwise the behavior is always
    /// invalidated and the agent queued.
    /// </summary>
    public void ClearInvalidTarget(WorldEntity newlyInvalidTarget)
    {
        var target = CurrentTarget();
        if (target == null)
        {
            return;
        }

        if (target.isSpecified)
        {
            if (target.structure == newlyInvalidTarget)
            {
                if (target.structure is Chute)
                {
                    // Chute positions are recorded before the structure reference is cleared,
                    // since the node target still holds the position.
                    BlockManager.Instance.newlyInvalidChutes.Add(target.nodeTarget.position);
                }

                target.structure = null;
            }

            if (target.behaviorTarget == newlyInvalidTarget)
            {
                target.behaviorTarget = null;
            }

            Invalidate(InvalidBehaviorReason.MissingTarget);
        }
        else
        {
            // unspecified is just position and not tied to the world/invalidation
            Invalidate(InvalidBehaviorReason.MissingTarget);
            // Cleared after Invalidate because Invalidate may read CurrentTarget for the state
            // version.
            target.Clear();
        }
        
        BlockManager.Instance.agentReassessQueue.Add(itemAgent);
    }

    public virtual void ValidateCurrentTarget()
    {
            
    }

    public virtual bool ShouldBeCurrent()
    {
        return itemAgent != null;
    }

    // this behavior should be temporarily suspended in favor of something higher priority (but not invalid, just this isn't it, right now)
    public virtual bool IsTemporarilyInvalid()
    {
        return false;
    }
        
    // this should always happen immediately AFTER the CurrentTarget is identified and set. It calculates moutput products that need to be calculated AFTER we've already
    // decided what the target is
    public virtual void FinalizeTarget()
    {
        targetNode = TargetNavNode();
        navSearchCondition = PathSearchCondition();
        itemAgent.QueuePathRecalc();
        itemAgent.RecalculateTargetTransforms();
    }

    // this is to test if the existing target is still valid, or if this behavior needs invalidation before it's worked on any further
    public virtual void TestTargetState()
    {
            
    }
        
    public virtual bool IsTargeting(WorldEntity testTarget)
    {
        return TargetData.IsTargeting(CurrentTarget(), testTarget);
    }
        
    public virtual bool IsTargetingNode(NavData testTarget)
    {
        if (testTarget != null)
        {
            return CurrentTarget()?.nodeTarget == testTarget;
        }
            
        return false;
    }
        
    /// <summary>
    /// If this was current, the removal hook runs before currentBehavior is nulled so it still sees
    /// itself as current.
    /// </summary>
    public virtual void RemoveFromAgent()
    {
        
        itemAgent.commandBehaviors.Remove(this);

        // update the agent's current behavior and overview.
        if (this == itemAgent.currentBehavior)
        {
            itemAgent.currentBehavior.OnRemovedFromCurrent();
            itemAgent.currentBehavior = null;
            itemAgent.isOverviewCached = false;
            itemAgent.OnCurrentBehaviorChanged();
        }

        // command behaviors are stateful. default behaviors get rebuilt regularly. destroy command behaviors when removed.
        if (category == BehaviorCategory.Command)
        {
            // Only command behaviors are destroyed; default ones stay in defaultBehaviors.
            BehaviorDestroy(this);
        }

        itemAgent.isOverviewCached = false;
    }

    public virtual void OnRemovedFromCurrent()
    {
        
    }
        
    public virtual void OnCompleted()
    {
        if (isOneShot)
        {
            RemoveFromAgent();
        }

        // if we finish the behavior, we should recalculate immediately afterwards
        itemAgent.moveState = MoveState.RecalculatingBehavior;
            
        itemAgent.commandBehaviorIndex++;
    }

    /// <summary>
    /// One condition object is reused per behavior, so callers holding an earlier result see it
    /// change on the next call.
    /// </summary>
    NavSearchCondition cachedSearchCondition;
    public virtual NavSearchCondition PathSearchCondition()
    {

        if (cachedSearchCondition == null)
        {
            cachedSearchCondition = new NavSearchCondition();
        }
        else
        {
            cachedSearchCondition.Reset();
        }
            
        var ret = cachedSearchCondition;
        ret.targetNode = targetNode;
        ret.agentWalkabilityFilter = itemAgent.type;
        ret.excludeOccupied = requireUnobstructedPath;

        // Assumes CurrentTarget is non-null here; a null target throws.
        if (CurrentTarget().behaviorTarget is Building b)
        {
            ret.seekBuilding = b;
        }

        return ret;
    }
        
    public virtual BehaviorData GetData()
    {
        var d = new BehaviorData();
        d.type = type;
        d.category = category;
            
        if (itemAgent.currentBehavior == this)
        {
            // Stored as the string "1"; absence means not current.
            d.isCurrent = "1";
        }
        
        if (holdUntilComplete)
        {
            d.SetBool("holdUntilComplete",true);
        }
        
        return d;
    }


    // returns true for any invalid configuration that requires the user to make a change to what they're specifying,
    // as opposed to something that the user can freely accept in another situation
    public bool IsPermanentlyInvalid()
    {
        switch (invalidReason)
        {
            case InvalidBehaviorReason.None:
            case InvalidBehaviorReason.MissingTarget:
            case InvalidBehaviorReason.WaitForInventoryChange:
            case InvalidBehaviorReason.InventoryFullAndWontChange:
            case InvalidBehaviorReason.TemporarilyCanNotHarvestItem:
                return false;
            
            case InvalidBehaviorReason.IncompatibleItemType:
            case InvalidBehaviorReason.ShouldNotBeCurrent:
            case InvalidBehaviorReason.PermanentInventoryError:
            case InvalidBehaviorReason.PermanentFailure:
            case InvalidBehaviorReason.PermanentlyRanOutOfHarvestTarget:
            return true;
        }

        return false;
    }

    // necessary because we want data classes to be able to spin up the appropriate typed class
    public void PerformLoadFromData(BehaviorData d, ItemAgent agent)
    {
        LoadFromData(d, agent);
            
    }
    /// <summary>
    /// Category decides which agent list the behavior joins; other categories are added to neither.
    /// </summary>
    protected virtual void LoadFromData(BehaviorData d, ItemAgent agent)
    {
        category = d.category;
        if (d.category == BehaviorCategory.Command)
        {
            agent.commandBehaviors.Add(this);
        }
        else if (d.category == BehaviorCategory.Default)
        {
            agent.defaultBehaviors.Add(this);
        }

        holdUntilComplete = d.GetBool("holdUntilComplete");
    }
        
    public override string ToString()
    {
        if (isInvalid)
        {
            return type + " (" + invalidReason + ")";
        }
        else
        {
            return type.ToString();
        }
            
    }

    public virtual void TryAlternateTarget()
    {
        OnAlternateTargetFailed();
    }

    protected void OnFoundAlternateTarget()
    {
        FinalizeTarget();
        // Later paths must avoid occupied nodes, which is what made the original target
        // unreachable.
        requireUnobstructedPath = true;
    }

    protected void OnAlternateTargetFailed()
    {
        // if impossible to find alternate target, they're stuck, DO NOT simply attempt a recalc, which would frequently result in bouncing around the tile
        if (itemAgent.nextPathNode != null && !itemAgent.nextPathNode.IsPotentiallyWalkable(itemAgent.type))
        {
            Debug.LogWarning(itemAgent + " PERMANENTLY unable to advance to " + itemAgent.nextPathNode);
            itemAgent.SetAsIdle();
            return;
        }
        // means they are probably waiting for their next occupied node to open
        itemAgent.moveState = MoveState.WaitingForOccupiedNodeToClear;
        if (itemAgent.nextPathNode != null && itemAgent.pathState == PathfindState.Error)
        {
            // A path error is reset so the agent resumes its existing path once the node clears.
            itemAgent.pathState = PathfindState.Valid;
        }
            
        // Short cooldown keeps the agent from recalculating every frame while it waits.
        itemAgent.recalcCooldown = 0.2f;
    }

    public virtual void ReplaceTargetNode(NavData oldNode, NavData newNode)
    {
        
    }

    public static void BehaviorDestroy(Behavior b)
    {
        Object.Destroy(b);
    }

    public virtual string DebugText()
    {
        return null;
    }
}
