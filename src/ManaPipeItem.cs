using UnityEngine;

/// <summary>
/// One unit of mana, water, steam or goods travelling through pipes. Pipe items are pooled by
/// AgentManager like physical movers, move at their pipe's speed, and leave the pipes at a
/// connector that hands them into its building.
/// </summary>
public class ManaPipeItem : AutoMover
{
    public SingleItemInventory singleItemInventory;

    /// <summary>
    /// The overlay layer of the node the item is on; it decides which overlay view shows it.
    /// </summary>
    public StructureOverlayLayer navigationLayer;

    /// <summary>
    /// The layer of the pipe itself, for an item whose node lies outside the overlay layers; such an
    /// item is shown while that layer is the inverted one.
    /// </summary>
    public StructureOverlayLayer inversionLayer;

    public ItemType carriedItem
    {
        get { return singleItemInventory.singleItemType; }
    }

    protected override void InitInventory()
    {
        singleItemInventory = new SingleItemInventory(this);
        inventory = singleItemInventory;
    }

    public void ApplyLayerFromNode()
    {
        if (occupiedNode == null)
        {
            navigationLayer = StructureOverlayLayer.None;
            inversionLayer = StructureOverlayLayer.None;
            return;
        }

        navigationLayer = GridPos.OverlayLayerForGridHeight(occupiedNode.position.y);
        AgentPath pipe = occupiedNode.pathStructure;
        inversionLayer = pipe != null ? Structure.OverlayLayerForStructure(pipe.type) : StructureOverlayLayer.None;
        RecalcSpeed();
        CalcCurrentVisibility();
    }

    /// <summary>
    /// Each kind of pipe has its own speed, set from research by CalcBeltSpeed.
    /// </summary>
    public override void RecalcSpeed()
    {
        StructureOverlayLayer layer = navigationLayer != StructureOverlayLayer.None ? navigationLayer : inversionLayer;
        switch (layer)
        {
            case StructureOverlayLayer.Omni:
                currentMoveSpeed = OmniPipeSpeed;
                break;
            case StructureOverlayLayer.Water:
                currentMoveSpeed = WaterPipeSpeed;
                break;
            case StructureOverlayLayer.Steam:
                currentMoveSpeed = SteamPipeSpeed;
                break;
            default:
                currentMoveSpeed = ManaPipeSpeed;
                break;
        }
    }

    protected override void RecalcMoveSpeedForTerrain()
    {
        RecalcSpeed();
    }

    /// <summary>
    /// An item standing on a connector that feeds a building is handed into the slots the connector
    /// delivers to. Returns true once it has been, which ends the item's trip.
    /// </summary>
    public bool TryInterruptFromOverlay()
    {
        PipeTransmitterStructure transmitter = occupiedNode?.overlayStructure as PipeTransmitterStructure;
        if (transmitter == null || !transmitter.IsActive() || transmitter.destinationBuilding == null)
        {
            return false;
        }
        return TryDepositInto(transmitter.destinationBuilding, transmitter.DepositFilter());
    }

    /// <summary>
    /// A delivered item leaves the pipes. One still holding its item goes on travelling.
    /// </summary>
    protected override void UpdateWhileAtTarget()
    {
        if (inventory.totalItemCount == 0)
        {
            RemoveFromGame(true);
        }
        else
        {
            QueuePathRecalc();
        }
    }

    /// <summary>
    /// The layers are not saved; they follow from the node the item was saved on.
    /// </summary>
    public override void LoadFromData(AgentData data)
    {
        base.LoadFromData(data);
        if (occupiedNode != null)
        {
            ApplyLayerFromNode();
        }
    }

    public override void ResetState()
    {
        navigationLayer = StructureOverlayLayer.None;
        inversionLayer = StructureOverlayLayer.None;
        base.ResetState();
    }

    public override void ReturnToPool()
    {
        PhysicalItemMover.ReturnMoverToPool(this);
    }
}
