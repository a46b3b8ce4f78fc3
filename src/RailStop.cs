/// <summary>
/// A stop on a rail beside a building. Carts that match its filters stop there to load from or
/// unload into the building, and may wait until that is complete.
/// </summary>
public class RailStop : LogicBlockEntity
{
    public PropertyItem<AccessType> accessType;
    public EntityFilterList agentFilter;
    public EntityFilterList itemFilter;
    /// <summary>
    /// The four toggles below are created by Structure.LoadDef.
    /// </summary>
    public PropertyItem<bool> holdUntilComplete;
    public PropertyItem<bool> transfersTrainFuel;
    public PropertyItem<bool> transfersTrainCargo;
    public PropertyItem<bool> transfersMinecartCargo;

    public Building loadTargetBuilding;
    public NavData loadTargetNode;

    public override void AwakeEntity()
    {
        base.AwakeEntity();
        accessType = new PropertyItem<AccessType>(AccessType.Out);
        accessType.onChangedDelegate += OnPropertyChanged;
        agentFilter = new EntityFilterList(OnItemFilterChanged);
        itemFilter = new EntityFilterList(OnItemFilterChanged);
    }

    /// <summary>
    /// The item filter of a cart merged with the stop's own.
    /// </summary>
    public static ItemFilterCache TempMergedCache(ItemFilterCache cartCache, RailStop stop)
    {
        ItemFilterCache stopCache = GameUtility.reusableItemCacheB;
        stopCache.Clear();
        stop.itemFilter.LoadAllMatchingItems(stopCache);
        return ItemFilterCache.TempMergedCache(cartCache, stopCache);
    }

    public void AssignBuilding(Building b)
    {
        loadTargetBuilding = b;
        loadTargetNode = b?.TargetNavNode();
    }

    /// <summary>
    /// Links to the building beside the stop, looking first behind its facing and then to the
    /// other sides.
    /// </summary>
    public override void ScanConnections()
    {
        base.ScanConnections();
        Building found = null;
        int start = GridData.Inverse(facingDir);
        for (int i = 0; i < 4 && found == null; i++)
        {
            Block side = BlockManager.Instance.GetBlock(block.Position.Offset((start + i) % 4));
            found = side?.GetBuilding();
        }
        if (found == loadTargetBuilding)
        {
            return;
        }
        loadTargetBuilding?.railStopLinks.RemoveChild(this, true);
        found?.railStopLinks.AddChild(this, true);
    }

    /// <summary>
    /// A stop built from the cursor starts with the settings of its kind.
    /// </summary>
    protected override void OnCreatedFromCursor(StructureType typeToAssign)
    {
        base.OnCreatedFromCursor(typeToAssign);
        ConsolidateRailStopFromPreset(typeToAssign);
    }

    public override void RemoveFromGame(bool updateMetadata)
    {
        loadTargetBuilding?.railStopLinks.RemoveChild(this, true);
        base.RemoveFromGame(updateMetadata);
    }

    /// <summary>
    /// Sets access and toggles as the given kind of stop had them, from when each kind was a
    /// separate piece.
    /// </summary>
    public void ConsolidateRailStopFromPreset(StructureType preset)
    {
        bool unload = preset == StructureType.MinecartUnloader || preset == StructureType.TrainUnloader || preset == StructureType.RailUnloader;
        accessType.InitializeValue(unload ? AccessType.In : (preset == StructureType.RailTransfer ? AccessType.InOut : AccessType.Out));

        bool minecarts = preset == StructureType.RailStop || preset == StructureType.MinecartUnloader
            || preset == StructureType.RailTransfer || preset == StructureType.RailUnloader;
        bool trains = preset == StructureType.TrainStop || preset == StructureType.TrainUnloader
            || preset == StructureType.RailTransfer || preset == StructureType.RailUnloader;

        transfersMinecartCargo.InitializeValue(minecarts);
        transfersTrainCargo.InitializeValue(trains);
        transfersTrainFuel.InitializeValue(preset == StructureType.FuelLoader);
        holdUntilComplete.InitializeValue(true);
        OnPropertyChanged();
    }

    public override void GetData(StructureData d)
    {
        base.GetData(d);
        d.SetInt("access", (int)accessType.value);
        d.SetEntityFilterList("agentFilter", agentFilter);
        d.SetEntityFilterList("itemFilter", itemFilter);
        d.SetBool("hold", holdUntilComplete);
        d.SetBool("trainFuel", transfersTrainFuel);
        d.SetBool("trainCargo", transfersTrainCargo);
        d.SetBool("minecartCargo", transfersMinecartCargo);
    }

    protected override void LoadFromData(StructureData data)
    {
        base.LoadFromData(data);
        LoadSettings(data);
    }

    protected override void PasteData(StructureData data)
    {
        base.PasteData(data);
        LoadSettings(data);
    }

    void LoadSettings(StructureData data)
    {
        if (data.TryGetInt("access", out int access))
        {
            accessType.InitializeValue((AccessType)access);
        }
        if (data.HasProperty("agentFilter"))
        {
            data.GetEntityFilterList("agentFilter", agentFilter);
        }
        if (data.HasProperty("itemFilter"))
        {
            data.GetEntityFilterList("itemFilter", itemFilter);
        }
        data.InitBool("hold", holdUntilComplete);
        data.InitBool("trainFuel", transfersTrainFuel);
        data.InitBool("trainCargo", transfersTrainCargo);
        data.InitBool("minecartCargo", transfersMinecartCargo);
    }
}
