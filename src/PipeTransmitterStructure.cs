using System.Collections.Generic;

/// <summary>
/// A connector joining a pipe to the building under it. Items leave the building into the pipe
/// through its outlets and enter the building from the pipe through its inlets; which slots they
/// come from and go to is set by the transfer toggles, either by hand or from the access type.
/// </summary>
public class PipeTransmitterStructure : Structure
{
    /// <summary>
    /// Sends a logic pulse each time an item leaves through the connector.
    /// </summary>
    public class ConnectorLogic : LogicStructure
    {
        public ConnectorLogic(Structure entity) : base(entity)
        {
        }

        public void TriggerOutput()
        {
            SendOutput(1f);
        }
    }

    /// <summary>
    /// Both are created by Structure.LoadDef.
    /// </summary>
    public EntityFilterList itemFilter;
    public ItemFilterCache itemFilterCache;

    public PropertyItem<AccessType> accessType;
    public PropertyItem<bool> autoConfig;
    public PropertyItem<ConnectorOverflowBehavior> overflowBehavior;

    // Pipe into building.
    public PropertyItem<bool> transfersIntoInput;
    public PropertyItem<bool> transfersIntoStorage;
    public PropertyItem<bool> transfersIntoBoost;
    public PropertyItem<bool> transfersIntoFuel;
    public PropertyItem<bool> transfersIntoOutput;
    // Building into pipe.
    public PropertyItem<bool> transfersOutFromInput;
    public PropertyItem<bool> transfersOutFromStorage;
    public PropertyItem<bool> transfersOutFromOutput;

    public Building linkedBuilding;
    /// <summary>
    /// Another connector of the same kind on the same building; items may pass through the
    /// building to it.
    /// </summary>
    public PipeTransmitterStructure pairedConnector;
    public ConnectorLogic connectorLogicProcessor;

    public override void AwakeEntity()
    {
        base.AwakeEntity();
        accessType = new PropertyItem<AccessType>(AccessType.InOut);
        autoConfig = new PropertyItem<bool>(true);
        overflowBehavior = new PropertyItem<ConnectorOverflowBehavior>(ConnectorOverflowBehavior.None);
        transfersIntoInput = new PropertyItem<bool>(true);
        transfersIntoStorage = new PropertyItem<bool>(true);
        transfersIntoBoost = new PropertyItem<bool>(true);
        transfersIntoFuel = new PropertyItem<bool>(true);
        transfersIntoOutput = new PropertyItem<bool>(false);
        transfersOutFromInput = new PropertyItem<bool>(false);
        transfersOutFromStorage = new PropertyItem<bool>(true);
        transfersOutFromOutput = new PropertyItem<bool>(true);

        accessType.onChangedDelegate += OnAccessTypeChanged;
        autoConfig.onChangedDelegate += OnAutoConfigChanged;
        foreach (PropertyItem<bool> toggle in TransferToggles())
        {
            toggle.onChangedDelegate += OnPropertyChanged;
        }
        overflowBehavior.onChangedDelegate += OnPropertyChanged;

        connectorLogicProcessor = new ConnectorLogic(this);
        InitLogic(connectorLogicProcessor);
    }

    IEnumerable<PropertyItem<bool>> TransferToggles()
    {
        yield return transfersIntoInput;
        yield return transfersIntoStorage;
        yield return transfersIntoBoost;
        yield return transfersIntoFuel;
        yield return transfersIntoOutput;
        yield return transfersOutFromInput;
        yield return transfersOutFromStorage;
        yield return transfersOutFromOutput;
    }

    void OnAccessTypeChanged()
    {
        ApplyAccessType(accessType.value, false);
        OnPropertyChanged();
    }

    void OnAutoConfigChanged()
    {
        if (autoConfig.value)
        {
            AutoConfigure();
        }
        OnPropertyChanged();
    }

    public Building sourceBuilding
    {
        get { return AnyTransferOut() ? linkedBuilding : null; }
    }

    public Building destinationBuilding
    {
        get { return AnyTransferIn() ? linkedBuilding : null; }
    }

    bool AnyTransferIn()
    {
        return transfersIntoInput.value || transfersIntoStorage.value || transfersIntoBoost.value || transfersIntoFuel.value || transfersIntoOutput.value;
    }

    bool AnyTransferOut()
    {
        return transfersOutFromInput.value || transfersOutFromStorage.value || transfersOutFromOutput.value;
    }

    /// <summary>
    /// The slots of the building a pipe item may be handed into, as the transfer toggles say.
    /// </summary>
    public SlotFilter DepositFilter()
    {
        return SlotFilter.WorkerTransport
            | (transfersIntoInput.value ? SlotFilter.InputOnly : SlotFilter.None)
            | (transfersIntoStorage.value ? SlotFilter.StorageOnly : SlotFilter.None)
            | (transfersIntoBoost.value ? SlotFilter.BoosterOnly : SlotFilter.None)
            | (transfersIntoFuel.value ? SlotFilter.FuelOnly : SlotFilter.None)
            | (transfersIntoOutput.value ? SlotFilter.OutputOnly : SlotFilter.None);
    }

    #region PIPE CONNECTIONS

    /// <summary>
    /// Whether a connected pipe feeds into the connector.
    /// </summary>
    public bool HasAnyInlets()
    {
        return HasAnyPipeFacing(true);
    }

    /// <summary>
    /// Whether a connected pipe takes items away from the connector.
    /// </summary>
    public bool HasAnyOutlets()
    {
        return HasAnyPipeFacing(false);
    }

    bool HasAnyPipeFacing(bool inlet)
    {
        AgentPath path = cachedPath;
        if (path == null || cachedNavNode == null)
        {
            return false;
        }
        foreach (MoveDir dir in GridData.moveDirections)
        {
            if (cachedNavNode.GetNeighbor(dir) == null)
            {
                continue;
            }
            if (inlet ? path.HasPathInletFacing(dir) : path.HasPathOutletFacing(dir))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A free pipe node next to the connector that an item may leave towards, with the direction
    /// to move in. Success (the default value) when one is found.
    /// </summary>
    public TransmissionResult TryGetAdjacentOutputNode(out NavData node, out MoveDir moveDir)
    {
        node = null;
        moveDir = MoveDir.None;
        AgentPath path = cachedPath;
        if (path == null || cachedNavNode == null)
        {
            return TransmissionResult.NoPairedConnector;
        }
        foreach (MoveDir dir in GridData.moveDirections)
        {
            NavData neighbor = cachedNavNode.GetNeighbor(dir);
            if (neighbor != null && !neighbor.isOccupied && neighbor.isPipePath && path.HasPathOutletFacing(dir))
            {
                node = neighbor;
                moveDir = dir;
                return TransmissionResult.Success;
            }
        }
        return TransmissionResult.CanNotTransmit;
    }

    #endregion

    #region LINKING

    /// <summary>
    /// Finds the building under the connector, joins its connector set, and picks a partner
    /// connector on the same building.
    /// </summary>
    public override void ScanConnections()
    {
        base.ScanConnections();

        Building found = null;
        Block terrainBlock = BlockManager.Instance.TopTerrainBlock(block.Position.x, block.Position.z);
        if (terrainBlock != null)
        {
            found = terrainBlock.GetBuilding();
        }

        if (found != linkedBuilding)
        {
            UnlinkFromBuilding();
            linkedBuilding = found;
            linkedBuilding?.PipeConnectors(type)?.AddChild(this, false);
        }

        pairedConnector = null;
        EntityLinkSet<Building, PipeTransmitterStructure> siblings = linkedBuilding?.PipeConnectors(type);
        if (siblings != null)
        {
            foreach (PipeTransmitterStructure other in siblings.childEntities)
            {
                if (other != this && other.HasAnyOutlets())
                {
                    pairedConnector = other;
                    break;
                }
            }
        }

        if (autoConfig.value)
        {
            AutoConfigure();
        }
    }

    void UnlinkFromBuilding()
    {
        if (linkedBuilding != null)
        {
            linkedBuilding.PipeConnectors(type)?.RemoveChild(this, false);
            linkedBuilding = null;
        }
    }

    public override void RemoveFromGame(bool updateMetadata)
    {
        UnlinkFromBuilding();
        base.RemoveFromGame(updateMetadata);
    }

    #endregion

    #region ACCESS

    public bool IsAutoConfig()
    {
        return autoConfig.value;
    }

    public bool IsOutputOnly()
    {
        return AnyTransferOut() && !AnyTransferIn();
    }

    /// <summary>
    /// Picks the access from the pipes joined to the connector: in and out, in only or out only.
    /// Unset overflow becomes Hold for mana consumers on buildings that ask for it, else Bypass.
    /// </summary>
    public void AutoConfigure()
    {
        autoConfig.InitializeValue(true);

        bool inlets = HasAnyInlets();
        bool outlets = HasAnyOutlets();
        AccessType derived = AccessType.InOut;
        if (inlets && !outlets)
        {
            derived = AccessType.In;
        }
        else if (outlets && !inlets)
        {
            derived = AccessType.Out;
        }
        accessType.InitializeValue(derived);
        ApplyAccessType(derived, false);

        if (overflowBehavior.value == ConnectorOverflowBehavior.None)
        {
            bool hold = linkedBuilding != null && type == StructureType.ManaConsumer && outlets && linkedBuilding.ShouldDefaultConnectorsToHold();
            overflowBehavior.InitializeValue(hold ? ConnectorOverflowBehavior.Hold : ConnectorOverflowBehavior.Bypass);
        }
    }

    /// <summary>
    /// Sets the access type and the transfer toggles that follow from it. A supplier connector in
    /// PowerIn mode also delivers fuel.
    /// </summary>
    public void ConfigureAccessFromFlags(AccessType access, bool isSupplier)
    {
        accessType.InitializeValue(access);
        ApplyAccessType(access, isSupplier);
        OnPropertyChanged();
    }

    void ApplyAccessType(AccessType access, bool isSupplier)
    {
        bool storage = linkedBuilding != null && linkedBuilding.inventory.isStorage;
        switch (access)
        {
            case AccessType.Custom:
                // Custom keeps whatever toggles the player set.
                return;
            case AccessType.None:
                SetTransfers(false, false, false, false, false, false, false, false);
                break;
            case AccessType.PowerIn:
                SetTransfers(false, false, true, isSupplier, false, false, false, false);
                break;
            case AccessType.Fuel:
                SetTransfers(false, false, false, true, false, false, false, false);
                break;
            case AccessType.In:
                SetTransfers(true, storage, true, true, false, false, false, false);
                break;
            case AccessType.Out:
                SetTransfers(false, false, false, false, false, false, storage, true);
                break;
            default:
                SetTransfers(true, storage, true, true, false, false, storage, true);
                break;
        }
    }

    void SetTransfers(bool intoInput, bool intoStorage, bool intoBoost, bool intoFuel, bool intoOutput, bool outFromInput, bool outFromStorage, bool outFromOutput)
    {
        transfersIntoInput.InitializeValue(intoInput);
        transfersIntoStorage.InitializeValue(intoStorage);
        transfersIntoBoost.InitializeValue(intoBoost);
        transfersIntoFuel.InitializeValue(intoFuel);
        transfersIntoOutput.InitializeValue(intoOutput);
        transfersOutFromInput.InitializeValue(outFromInput);
        transfersOutFromStorage.InitializeValue(outFromStorage);
        transfersOutFromOutput.InitializeValue(outFromOutput);
    }

    /// <summary>
    /// The access type the toggles amount to, for copying to other connectors.
    /// </summary>
    public AccessType DerivedAccessType()
    {
        if (accessType.value == AccessType.Custom || accessType.value == AccessType.PowerIn)
        {
            return accessType.value;
        }
        bool into = AnyTransferIn();
        bool outOf = AnyTransferOut();
        if (into && outOf)
        {
            return AccessType.InOut;
        }
        if (into)
        {
            return AccessType.In;
        }
        if (outOf)
        {
            return AccessType.Out;
        }
        return AccessType.None;
    }

    #endregion

    #region TRANSMISSION

    /// <summary>
    /// Whether the linked building may push its default outputs through this connector.
    /// </summary>
    public bool CanOutputDefaults()
    {
        return IsActive() && linkedBuilding != null && transfersOutFromOutput.value && HasAnyOutlets();
    }

    public bool CanTransmitFromSource(Building source)
    {
        return source != null && source == linkedBuilding && AnyTransferOut();
    }

    /// <summary>
    /// An empty filter lets everything through.
    /// </summary>
    public virtual bool CanTransmitItem(ItemType t)
    {
        if (itemFilter == null || itemFilter.IsEmpty)
        {
            return true;
        }
        return itemFilterCache.IsAccepted(t);
    }

    public override void OnItemFilterChanged()
    {
        if (itemFilterCache != null && itemFilter != null)
        {
            itemFilterCache.Clear();
            itemFilter.LoadAllMatchingItems(itemFilterCache);
        }
        base.OnItemFilterChanged();
    }

    /// <summary>
    /// Puts one item into the pipe at the given node, moving on in the given direction.
    /// </summary>
    public void Produce(ItemType t, NavData initialOccupiedNode, NavData originNode, MoveDir initialMoveDir)
    {
        if (initialOccupiedNode == null || initialOccupiedNode.isOccupied)
        {
            return;
        }
        ManaPipeItem item = AgentManager.Instance.SpawnConveyor(ItemType.ManaPipeItem, initialOccupiedNode, null) as ManaPipeItem;
        if (item == null)
        {
            return;
        }
        item.inventory.AddItem(t);
        AgentManager.Instance.SetAsActiveMover(item);
        item.InitializeFromOutput(originNode);
        if (initialMoveDir != MoveDir.None)
        {
            item.moveDir = initialMoveDir;
        }
        item.ApplyLayerFromNode();
        item.OnInventoryChanged(InventoryChangeMode.Add);
        item.AttachToRenderer();
        connectorLogicProcessor?.TriggerOutput();
    }

    #endregion

    #region SAVE

    public override void GetData(StructureData d)
    {
        base.GetData(d);
        d.SetInt("access", (int)accessType.value);
        d.SetBool("autoConfig", autoConfig.value);
        d.SetInt("overflow", (int)overflowBehavior.value);
        int flags = 0;
        int bit = 0;
        foreach (PropertyItem<bool> toggle in TransferToggles())
        {
            if (toggle.value)
            {
                flags |= 1 << bit;
            }
            bit++;
        }
        d.SetInt("transfers", flags);
        d.SetEntityFilterList("itemFilter", itemFilter);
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
        if (data.TryGetBool("autoConfig", out bool auto))
        {
            autoConfig.InitializeValue(auto);
        }
        if (data.TryGetInt("overflow", out int overflow))
        {
            overflowBehavior.InitializeValue((ConnectorOverflowBehavior)overflow);
        }
        if (data.TryGetInt("transfers", out int flags))
        {
            int bit = 0;
            foreach (PropertyItem<bool> toggle in TransferToggles())
            {
                toggle.InitializeValue((flags & (1 << bit)) != 0);
                bit++;
            }
        }
        if (data.HasProperty("itemFilter"))
        {
            data.GetEntityFilterList("itemFilter", itemFilter);
        }
    }

    #endregion
}
