/// <summary>
/// Sits on a conveyor beside a building and lifts matching items out of it onto the conveyor,
/// one at a time, whenever the conveyor node under it is free. The building behind it keeps it in
/// its grabber outputs, which calls AssignBuilding.
/// </summary>
public class Grabber : Structure
{
    public EntityFilterList itemFilter;
    public Building grabTargetBuilding;
    public NavData grabTargetNode;
    public bool isProductionBlockedStale;

    private bool isProductionBlocked;
    private ItemFilterCache filterCache;

    public override void AwakeEntity()
    {
        base.AwakeEntity();
        filterCache = new ItemFilterCache();
        itemFilter = new EntityFilterList(OnItemFilterChanged);
    }

    public override void OnItemFilterChanged()
    {
        filterCache.Clear();
        itemFilter.LoadAllMatchingItems(filterCache);
        base.OnItemFilterChanged();
    }

    /// <summary>
    /// The kind of path under the grabber, which decides which items it may put down.
    /// </summary>
    public NavPathType underlyingPathFilter
    {
        get
        {
            AgentPath path = cachedPath;
            return path != null ? path.pathFilter : NavPathType.None;
        }
    }

    public void AssignBuilding(Building b)
    {
        grabTargetBuilding = b;
        grabTargetNode = b?.TargetNavNode();
        isProductionBlockedStale = true;
    }

    /// <summary>
    /// Finds the building behind the grabber and joins its grabber outputs.
    /// </summary>
    public override void ScanConnections()
    {
        base.ScanConnections();
        Block behind = BlockManager.Instance.GetBlock(block.Position.Offset(GridData.Inverse(facingDir)));
        Building b = behind?.GetBuilding();
        if (b == grabTargetBuilding)
        {
            return;
        }
        grabTargetBuilding?.grabberOutputs.RemoveChild(this, true);
        b?.grabberOutputs.AddChild(this, true);
    }

    /// <summary>
    /// Ready when active, linked, and the node it puts items on is free.
    /// </summary>
    public bool CanProduce()
    {
        if (isProductionBlockedStale)
        {
            isProductionBlocked = grabTargetBuilding == null || cachedNavNode == null;
            isProductionBlockedStale = false;
        }
        return !isProductionBlocked && IsActive() && !cachedNavNode.isOccupied;
    }

    /// <summary>
    /// Puts one item of the type on the conveyor, when the filter allows it.
    /// </summary>
    public bool Produce(ItemType t)
    {
        if (!filterCache.IsAccepted(t))
        {
            return false;
        }
        return PhysicalItemMover.SpawnFromTarget(grabTargetBuilding, grabTargetNode, cachedNavNode, t) != null;
    }

    public override void RemoveFromGame(bool updateMetadata)
    {
        grabTargetBuilding?.grabberOutputs.RemoveChild(this, true);
        base.RemoveFromGame(updateMetadata);
    }

    public override void GetData(StructureData d)
    {
        base.GetData(d);
        d.SetEntityFilterList("itemFilter", itemFilter);
    }

    protected override void LoadFromData(StructureData data)
    {
        base.LoadFromData(data);
        if (data.HasProperty("itemFilter"))
        {
            data.GetEntityFilterList("itemFilter", itemFilter);
            OnItemFilterChanged();
        }
    }

    protected override void PasteData(StructureData data)
    {
        base.PasteData(data);
        if (data.HasProperty("itemFilter"))
        {
            data.GetEntityFilterList("itemFilter", itemFilter);
            OnItemFilterChanged();
        }
    }
}
