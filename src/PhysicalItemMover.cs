using System;
using UnityEngine;

/// <summary>
/// One item riding belts and chutes. Movers are pooled by AgentManager and drawn by the direct
/// renderer; a mover that hands its item into a building goes back to the pool.
/// </summary>
public class PhysicalItemMover : AutoMover
{
    public SingleItemInventory singleItemInventory;

    /// <summary>
    /// Set only when the item is shown by a scene object instead of the direct renderer; the mover
    /// then moves that object with itself.
    /// </summary>
    [NonSerialized] public PhysicalItemRender itemComponent;

    protected override void InitInventory()
    {
        singleItemInventory = new SingleItemInventory(this);
        inventory = singleItemInventory;
    }

    public ItemCount GetItemCount()
    {
        return new ItemCount(singleItemInventory.singleItemType, singleItemInventory.totalItemCount);
    }

    /// <summary>
    /// Puts one item on the path node the target stands for, moving in from originNode (or from the
    /// source when no origin is given). Returns null when the node is missing or taken.
    /// </summary>
    public static PhysicalItemMover SpawnFromTarget(BehaviorTarget source, NavData originNode, NavData targetNode, ItemType itemType)
    {
        if (targetNode == null || targetNode.isOccupied || itemType == ItemType.None)
        {
            return null;
        }

        PhysicalItemMover mover = AgentManager.Instance.SpawnConveyor(ItemType.PhysicalItemMover, targetNode, null) as PhysicalItemMover;
        if (mover == null)
        {
            return null;
        }

        mover.inventory.AddItem(itemType);
        AgentManager.Instance.SetAsActiveMover(mover);

        NavData from = originNode ?? source?.TargetNavNode();
        mover.InitializeFromOutput(from);
        // A node without a one-way direction leaves the mover heading away from where it came from.
        if (mover.moveDir == MoveDir.None && from != null)
        {
            mover.moveDir = targetNode.MovingDirFrom(from);
        }
        mover.RecalcSpeed();
        mover.OnInventoryChanged(InventoryChangeMode.Add);
        mover.CalcCurrentVisibility();
        mover.AttachToRenderer();
        return mover;
    }

    /// <summary>
    /// Re-reads the path under the mover, so a belt's new speed applies at once.
    /// </summary>
    public override void RecalcSpeed()
    {
        if (terrainNode == null)
        {
            return;
        }
        CacheTerrainNodeAttributes();
        RecalcMoveSpeedForTerrain();
    }

    /// <summary>
    /// Keeps the speed within what the path allows; on a belt that is the belt's own speed.
    /// </summary>
    protected override void RecalcMoveSpeedForTerrain()
    {
        if (currentMoveSpeed < terrainMinSpeedFlat)
        {
            currentMoveSpeed = terrainMinSpeedFlat;
        }
        if (currentMoveSpeed > terrainMaxSpeed)
        {
            currentMoveSpeed = terrainMaxSpeed;
        }
    }

    /// <summary>
    /// Slopes and friction change the speed each step before the move, so chutes speed items up.
    /// </summary>
    protected override void UpdateMove()
    {
        if (moveState == MoveState.Moving)
        {
            UpdateSpeedFromSlope(TimeManager.deltaGameTime);
        }
        base.UpdateMove();
    }

    /// <summary>
    /// The mover's trip ends once its item has been handed over.
    /// </summary>
    protected override bool TestReachBehaviorTarget()
    {
        return inventory.totalItemCount == 0;
    }

    protected override void OnReachedTarget()
    {
        RemoveFromGame(true);
    }

    protected override void UpdateWhileAtTarget()
    {
        if (inventory.totalItemCount == 0)
        {
            RemoveFromGame(true);
        }
    }

    public override void ReturnToPool()
    {
        ReturnMoverToPool(this);
    }

    /// <summary>
    /// While the whole game clears, AgentManager is walking its mover list and empties it after, so
    /// the mover only leaves its renderer.
    /// </summary>
    public static void ReturnMoverToPool(AutoMover mover)
    {
        if (GameManager.isClearing)
        {
            mover.RemoveFromRenderer();
            return;
        }
        AgentManager.Instance.TryReturnToPool(mover);
    }
}
