/*
 * Provides the shared base for world entities that agents target, built on an inventory that is
 * created when the entity wakes. Inventory changes are gathered as flags by QueueInventoryChange
 * and flushed by TriggerInventoryChange. The flush runs through ProcessInventoryChange, which
 * notifies listeners, refreshes the menu and bumps stateVersion. Removal either returns the object
 * to a pool or destroys its GameObject, after optionally telling onRemovedDelegate subscribers.
 * Most item, filter and affordability queries are virtual defaults for subclasses to override,
 * while the booster and fuel helpers consume one item each to refill a progress value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;


public class BehaviorTarget : WorldEntity
{
    /// <summary>
    /// Created by InitInventory during AwakeEntity, so it is only usable after the entity has
    /// woken; subclasses may swap in another inventory type by overriding InitInventory.
    /// </summary>
    public Inventory inventory;

    [NonSerialized]
    public int queuedInventoryChange = 0;

    [NonSerialized]
    public bool isAdjacentTransferAllowed;

    [NonSerialized]
    public bool isPooled;

    [NonSerialized]
    public int stateVersion;

    public DataLog dataLog;

    public delegate void OnRemoved(BehaviorTarget target);
    /// <summary>
    /// Invoked from RemoveFromGame only when updateMetadata is true, so bulk removals with false
    /// skip subscribers.
    /// </summary>
    public OnRemoved onRemovedDelegate;

    public virtual GridPos TargetPos()
    {
        // The base version has no position to report; it logs an error and returns GridPos.Zero,
        // so subclasses used as targets are expected to override it.
        Debug.LogError("No override for targetPos");
        return GridPos.Zero;
    }

    public virtual NavData TargetNavNode()
    {
        // Looks up navigation data for the block nearest this transform's world position.
        NavData node = NavManager.Instance.GetData(BlockManager.ClosestBlockPos(transform.position));
        return node;
    }

    public override void AwakeEntity()
    {
        base.AwakeEntity();
        // Runs after base wake-up so the inventory exists before any later code reads it.
        InitInventory();
    }

    protected virtual void InitInventory()
    {
        inventory = new SlotInventory(this);
    }

    public virtual Vector3 CubeHighlightSize()
    {
        // Default highlight is a 5 by 5 by 5 cube; subclasses override for other footprints.
        return new Vector3(5, 5, 5);
    }

    public virtual void CalcInventoryMetadata()
    {
        // stub - subclasses will implement
    }

    public virtual void ProcessInventoryChange(InventoryChangeMode pendingInventoryChange)
    {
        // Clears the bits of the mode being processed from the queue when anything is queued. A
        // direct call therefore removes its own mode from any pending batch.
        if (queuedInventoryChange > 0)
        {
            GameUtility.SetFlag(ref queuedInventoryChange, (int)pendingInventoryChange, false);
        }

        // The order here is notify inventory listeners, then refresh the menu's state display,
        // then bump stateVersion.
        inventory.NotifyChangeDelegates();
        Menu.Instance.TestForStateDisplayChange(this, true);
        ++stateVersion;
    }

    public void QueueInventoryChange(InventoryChangeMode changeMode)
    {
        GameUtility.SetFlag(ref queuedInventoryChange, (int)changeMode, true);
    }

    public bool DidQueueRemove()
    {
        // Lets callers see, before the flush, whether any queued change included a removal.
        return GameUtility.IsFlagSet(queuedInventoryChange, (int)InventoryChangeMode.Remove);
    }

    public void TriggerInventoryChange()
    {
        // The whole accumulated flag value is cast to a single InventoryChangeMode, so several
        // queued modes are processed in one call. The queue is zeroed afterward so the next batch
        // starts empty.
        OnInventoryChanged((InventoryChangeMode) queuedInventoryChange);
        queuedInventoryChange = 0;
    }

    public void OnInventoryChanged(InventoryChangeMode changeMode)
    {
        ProcessInventoryChange(changeMode);
    }

    public bool IsSpawnNodeValid(NavData node, ItemType agentType)
    {
        // A spawn node must exist, be unoccupied and be potentially walkable for the given agent
        // type; a null node yields false rather than an exception.
        bool result = node != null && !node.isOccupied && node.IsPotentiallyWalkable(agentType);
        return result;
    }

    public override void RemoveFromGame(bool updateMetadata)
    {
        // Set first so code reached from the later calls can see the entity is going away.
        isBeingRemoved = true;

        // While the whole game is being cleared, the per-target deregistration with
        // BuildingManager is skipped.
        if (!GameManager.isClearing)
        {
            BuildingManager.Instance.RemoveBehaviorTarget(this);
        }

        if (updateMetadata)
        {
            this.onRemovedDelegate?.Invoke(this);
        }
        base.RemoveFromGame(updateMetadata);

        // A pooled target is handed back through ReturnToPool, and the GameObject is destroyed
        // only when the target is not pooled.
        if (this.isPooled)
        {
            ReturnToPool();
        }
        else if (null != gameObject)
        {
            GameObject.Destroy(gameObject);
        }
    }

    public virtual void ReturnToPool()
    {
        // stub - implement for poolable behaviorTargets
    }

    public virtual bool ShouldSuggestAsDropoff(ItemType t)
    {
        return false;
    }

    public virtual bool ProvidesItem(ItemType t)
    {
        return false;
    }

    public virtual ItemFilterCache GetFilterCache()
    {
        return null;
    }

    public virtual HashSet<ItemType> ItemsRequested()
    {
        // By default an entity requests exactly what it accepts; the base ItemsAccepted returns
        // null.
        return ItemsAccepted();
    }

    public virtual HashSet<ItemType> ItemsAccepted()
    {
        return null;
    }

    public virtual HashSet<ItemType> ItemsExcluded()
    {
        return null;
    }

    public virtual void LoadPriorityItems(List<ItemType> target)
    {
        // The loop iterates the requested set directly, so ItemsRequested must return a non-null
        // set for any target this is called on.
        foreach (ItemType type in this.ItemsRequested())
        {
            target.Add(type);
        }
    }

    public void ShowAffinityGainAlert()
    {
        // Pulls a pooled alert and formats it before attaching it to follow this entity. The icon
        // and text are set after UpdateDisplay, so they are the last values written.
        var temporaryAlert = Menu.Instance.temporaryAlertPool.PooledObject();
        temporaryAlert.FormatForCoinGain();
        temporaryAlert.LoadFollowStateFromEntity(this);
        temporaryAlert.UpdateDisplay();
        temporaryAlert.iconImage.sprite = IconManager.Instance.affinity;
        temporaryAlert.label.text = "+";
    }

    public void ShowCurrencyGainAlert(ItemType currencyType, int numGold)
    {
        var temporaryAlert = Menu.Instance.temporaryAlertPool.PooledObject();
        temporaryAlert.FormatForCoinGain();
        temporaryAlert.LoadFollowStateFromEntity(this);
        temporaryAlert.UpdateDisplay();
        temporaryAlert.iconImage.sprite = IconManager.SpriteForItem(currencyType);
        // Writes the amount as a localized number instead of the plain "+" used for affinity.
        TextDisplay.SetLocalizedNumber(temporaryAlert.label, numGold);
    }

    public virtual void AssessValidityOnMetadataChange()
    {
        // stub
    }

    [System.Diagnostics.Conditional("UNITY_EDITORx")]
    public void Log(string s, bool print = false)
    {
    }

    [System.Diagnostics.Conditional("UNITY_EDITORx")]
    public void ClearLog()
    {
        dataLog.Clear();
    }

    public virtual void OnRepositioned()
    {
        // Scans every agent; any whose current behavior targets this entity is flagged
        // PendingAssess so it re-evaluates its movement toward the new position.
        foreach (ItemAgent agent in AgentManager.Instance.agents)
        {
            if (null != agent.currentBehavior && agent.currentBehavior.IsTargeting(this))
            {
                agent.moveState = MoveState.PendingAssess;
            }
        }
    }

    public override bool IsPrimaryHighlightObject()
    {
        return true;
    }

    public void TransferInventoryToPlayer()
    {
        this.inventory.TransferToPlayer();
        // Marks the background status panel stale so it redraws with the changed totals.
        Menu.Instance.backgroundStatusPanel.isStale = true;
    }

    public virtual void ResetState()
    {
        // Undoes the removal flag set by RemoveFromGame and resets the visual component's
        // rotation.
        isBeingRemoved = false;

        if (null != entityComponent)
        {
            entityComponent.transform.rotation = Quaternion.identity;
        }
    }

    public virtual bool CanAffordNaturalResource(ItemType testItem, int count)
    {
        return false;
    }

    public bool CanAfford(ItemType testItem, int count)
    {
        // This is for cases such as fabrication station requiring a certain amount of utility to craft
        // a fabrication block (gold)
        if (Item.IsUtility(testItem) && !Item.IsPhysicalUtility(testItem))
        {
            if (this is Building building)
            {
                return building.HasUtilityInput(new ItemCount(testItem, count));
            }
        }

        return inventory.CanAfford(testItem, count);
    }

    protected bool TryConsumeBoosterItem(ProgressValueBooster boostProgress)
    {
        if (null == boostProgress)
        {
            return false;
        }

        // Refills only when the progress value is used up (zero or below) and a booster-slot copy
        // of the consumed item exists.
        if (boostProgress.currentValue <= 0f
            && 0 < this.inventory.Count(boostProgress.consumedItem, SlotFilter.BoosterOnly))
        {
            // With no output item the consumption always proceeds. Otherwise the output slot needs
            // room for one item first, so nothing is removed when the output has nowhere to go.
            if (ItemType.None == boostProgress.outputItem
                || this.inventory.HasSpaceForSingleItem(boostProgress.outputItem, SlotFilter.OutputOnly))
            {
                this.inventory.RemoveItemWithSlotFilter(boostProgress.consumedItem, 1, SlotFilter.BoosterOnly);

                if (ItemType.None != boostProgress.outputItem)
                {
                    this.inventory.AddItem(boostProgress.outputItem, 1, SlotFilter.OutputOnly);
                    // The change is only queued here; listeners hear about it when
                    // TriggerInventoryChange runs.
                    QueueInventoryChange(InventoryChangeMode.AddAndRemove);
                }
                else
                {
                    QueueInventoryChange(InventoryChangeMode.Remove);
                }

                // Each consumed item adds exactly 1 to the progress value.
                boostProgress.ModifyValue(1f);

                return true;
            }
        }

        return false;
    }

    protected bool TryConsumeFuelItem(ProgressValue fuelProgress)
    {
        if (null == fuelProgress)
        {
            return false;
        }

        // Unlike the booster path, fuel consumption removes one item without queueing an inventory
        // change.
        if (fuelProgress.currentValue <= 0f)
        {
            // The fuel item is the progress value's own type, looked up only in fuel slots.
            ItemType fuelType = fuelProgress.progressType;

            if (0 < this.inventory.Count(fuelType, SlotFilter.FuelOnly))
            {
                this.inventory.RemoveItemWithSlotFilter(fuelType, 1, SlotFilter.FuelOnly);
                fuelProgress.ModifyValue(1f);
                return true;
            }
        }

        return false;
    }

    public override bool ShouldShowTab(ActionTabType tabType)
    {
        switch (tabType)
        {
            case ActionTabType.Misc:
                return true;
            case ActionTabType.Inventory:
                // The inventory tab shows only when an inventory exists; the misc tab always
                // shows, and other tabs defer to the base.
                return this.inventory != null;
            default:
                return base.ShouldShowTab(tabType);
        }
    }
}
