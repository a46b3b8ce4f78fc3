using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A minecart, train engine or train car on rails. The head of a train moves and its cars follow
/// (see ItemConveyor). Engines burn water and fuel to move; minecarts roll and can be pushed. A
/// head that reaches an active rail stop with a linked building stops there to load or unload.
/// </summary>
public class RailCart : AutoMover, ITargetable
{
    public int targetID { get; set; }

    public SlotInventory slotInventory
    {
        get { return (SlotInventory)inventory; }
    }

    [NonSerialized] public int inventorySlotSize;

    public PropertyItem<string> assignedName;
    public PropertyItem<string> signalTag;

    /// <summary>
    /// The signal tag split into its comma-separated tags, matched by filters and gates.
    /// </summary>
    public List<string> signalTagCache;

    /// <summary>
    /// When set, a car also accepts what the filter of its train's engine allows.
    /// </summary>
    public PropertyItem<bool> includeParentFilter;

    /// <summary>
    /// Engines only: water and fuel, each refilled by one item from its fuel slot when empty.
    /// </summary>
    public Dictionary<ItemType, ProgressValueFuel> fuelProgressValues;

    /// <summary>
    /// True while the player holds the forward button.
    /// </summary>
    [NonSerialized] public bool isManuallyPushing;

    /// <summary>
    /// A two-tile unit placed on one tile takes the tile behind as its second tile on its next
    /// step.
    /// </summary>
    [NonSerialized] public bool queueSecondaryNodeCalculation;

    [NonSerialized] public RailStop currentRailStop;

    /// <summary>
    /// Share of a tank burnt per second of running: one water lasts 20 seconds, one fuel 40.
    /// </summary>
    const float WaterBurnRate = 1f / 20f;
    const float FuelBurnRate = 1f / 40f;

    /// <summary>
    /// Speed an engine gains per second while it has water and fuel.
    /// </summary>
    const float EngineAcceleration = 1f;

    /// <summary>
    /// Lowest speed of a cart the player is pushing.
    /// </summary>
    const float ManualPushSpeed = 1f;

    /// <summary>
    /// Time between two load or unload steps at a rail stop.
    /// </summary>
    const float TransferInterval = 0.5f;

    float engineSpeed;
    bool isPowered;
    float transferCooldown;
    ParticleStateManager particleStateManager;

    public override void AwakeEntity()
    {
        base.AwakeEntity();
        itemFilter = new EntityFilterList(OnItemFilterChanged, false);
        itemFilterCache = new ItemFilterCache();
        assignedName = new PropertyItem<string>(OnPropertyChanged);
        signalTag = new PropertyItem<string>(OnSignalTagChanged);
        signalTagCache = new List<string>();
        includeParentFilter = new PropertyItem<bool>(OnPropertyChanged);
        includeParentFilter.InitializeValue(true);

        if (IsTrainEngine(type))
        {
            fuelProgressValues = new Dictionary<ItemType, ProgressValueFuel>(GameUtility.SharedEqualityComparer);
            fuelProgressValues[ItemType.Water] = new ProgressValueFuel(ItemType.Water, WaterBurnRate);
            fuelProgressValues[ItemType.FilterFuel] = new ProgressValueFuel(ItemType.FilterFuel, FuelBurnRate);
        }

        if (null != entityComponent)
        {
            ParticleSystem particles = entityComponent.GetComponentInChildren<ParticleSystem>(true);
            if (null != particles)
            {
                particleStateManager = new ParticleStateManager(particles);
            }
        }
        ApplyGravityRule();
    }

    protected override void LoadDef(AgentDefinition def)
    {
        base.LoadDef(def);
        inventorySlotSize = def.inventorySlotSize;
        engineSpeed = def.defaultSpeed;
    }

    public static bool IsMinecart(ItemType t) => t == ItemType.RailCart || t == ItemType.RailCartWooden;

    public override string Title()
    {
        if (!string.IsNullOrEmpty(assignedName.value))
        {
            return assignedName.value;
        }
        return base.Title();
    }

    public override PropertyItem<string> AssignedNameProperty()
    {
        return assignedName;
    }

    /// <summary>
    /// The Configuration tab holds the cart's rail controls, inventory and signal tag.
    /// </summary>
    public override bool ShouldShowTab(ActionTabType tabType)
    {
        return tabType == ActionTabType.Configuration || base.ShouldShowTab(tabType);
    }

    void OnSignalTagChanged()
    {
        UpdateSignalTagCache();
        OnPropertyChanged();
    }

    void UpdateSignalTagCache()
    {
        LogicStructure.ReadSignalTags(signalTag.value, signalTagCache);
    }

    /// <summary>
    /// Minecarts roll with the slope only while the gravity rule is on; engines and cars never do.
    /// </summary>
    public void ApplyGravityRule()
    {
        ignoreSlope = !(IsMinecart(type) && IsRuleOn(CreateGameProperty.MinecartsUseGravity));
    }

    /// <summary>
    /// Before a game's rules exist, each rule reads as its default.
    /// </summary>
    static bool IsRuleOn(CreateGameProperty property)
    {
        if (GameManager.Instance == null || GameManager.Instance.ruleSet == null)
        {
            return RuleSet.DefaultGlobalBool(property);
        }
        return GameManager.Instance.ruleSet.DerivedGlobalBool(property);
    }

    /// <summary>
    /// With the minecart inventory rule off, minecarts carry anything their own filter allows,
    /// not only the goods of their kind.
    /// </summary>
    public override void CalcAcceptedGoodsCache()
    {
        if (itemFilterCache != null && IsMinecart(type) && !IsRuleOn(CreateGameProperty.MinecartInventoryRestricted))
        {
            itemFilterCache.Clear();
            EntityFilterList overrideFilter = GetParentOverrideFilter();
            if (includeParentFilter.value && overrideFilter != null)
            {
                itemFilterCache.CopyFrom(ItemFilterCache.TempMergedCache(itemFilter, overrideFilter));
            }
            else
            {
                itemFilter.LoadAllMatchingItems(itemFilterCache);
            }
            return;
        }
        base.CalcAcceptedGoodsCache();
    }

    /// <summary>
    /// Engine smoke shows while the engine is powered and moving.
    /// </summary>
    public void CalcParticleState()
    {
        particleStateManager?.CalcParticleState(isPowered && moveState == MoveState.Moving && currentMoveSpeed > 0f);
    }

    public void OnGoButtonPressed()
    {
        if (parentMover != null)
        {
            // Cars follow their engine and are never started on their own.
            return;
        }
        // A unit started on a stop that serves it, and not already waiting there, is served first
        // (an engine placed at a fuel loader fills its tanks there); one waiting at a stop leaves.
        RailStop stop = occupiedNode?.overlayStructure as RailStop;
        if (currentRailStop == null && stop != null && ShouldStopAt(stop))
        {
            OnFullyArrivedAtOccupiedNode();
            return;
        }
        currentRailStop = null;
        if (currentMoveSpeed < ManualPushSpeed && !IsTrainEngine(type))
        {
            currentMoveSpeed = ManualPushSpeed;
        }
        RunAutomatically();
    }

    public override bool IsRotatable()
    {
        return parentMover == null && childMover == null;
    }

    /// <summary>
    /// Turns a single cart around. Partway between tiles it reverses along its track; on a tile it
    /// just faces the other way.
    /// </summary>
    public override void Rotate(bool reverse)
    {
        if (!IsRotatable() || moveDir == MoveDir.None)
        {
            return;
        }

        NavData behind = secondaryPreviousNode ?? lastPathNode;
        if (progressToNextNodePosition > 0f && behind != null && behind != nextPathNode)
        {
            ReversePath();
            currentMoveSpeed = Mathf.Abs(currentMoveSpeed);
        }
        else
        {
            moveDir = GridData.InverseMove(moveDir);
            lastMoveDir = MoveDir.None;
            queuedMoveDir = MoveDir.None;
            MoveToCurrentPositionAndRotation();
        }
        UpdateDisplay();
    }

    /// <summary>
    /// Runs before the cart moves each step: two-tile setup, engine fuel, pushing, smoke.
    /// </summary>
    public void UpdateRailCartSimulation()
    {
        if (UseSecondaryOccupied(type) && secondaryOccupyingNode == null && occupiedNode != null)
        {
            queueSecondaryNodeCalculation = true;
        }

        if (parentMover != null)
        {
            return;
        }

        if (fuelProgressValues != null)
        {
            UpdateEngine();
        }
        else if (isManuallyPushing)
        {
            if (moveState == MoveState.Idle)
            {
                OnGoButtonPressed();
            }
            else if (currentMoveSpeed < ManualPushSpeed)
            {
                currentMoveSpeed = ManualPushSpeed;
            }
        }

        CalcParticleState();
    }

    void UpdateEngine()
    {
        bool wasPowered = isPowered;
        isPowered = false;
        if (moveState != MoveState.Idle && moveState != MoveState.ReachedTarget)
        {
            isPowered = true;
            foreach (ProgressValueFuel fuel in fuelProgressValues.Values)
            {
                if (TryConsumeFuelItem(fuel))
                {
                    OnInventoryChanged(InventoryChangeMode.Remove);
                }
                if (!fuel.Burn(TimeManager.deltaGameTime))
                {
                    isPowered = false;
                }
            }
        }

        if (isPowered)
        {
            currentMoveSpeed = Mathf.MoveTowards(currentMoveSpeed, engineSpeed, EngineAcceleration * TimeManager.deltaGameTime);
        }
        if (wasPowered != isPowered)
        {
            UpdateDisplay();
        }
    }

    /// <summary>
    /// Speed stays within what the track allows.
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

    protected override void UpdateMove()
    {
        if (moveState == MoveState.Moving && parentMover == null)
        {
            if (ignoreSlope)
            {
                ApplyCoastFriction();
            }
            else
            {
                UpdateSpeedFromSlope(TimeManager.deltaGameTime);
            }
        }
        base.UpdateMove();
    }

    /// <summary>
    /// An engine without power coasts to a stop instead of being held at a minimum speed.
    /// </summary>
    protected override void ApplyCoastFriction()
    {
        if (fuelProgressValues != null)
        {
            if (!isPowered && currentMoveSpeed > 0f)
            {
                currentMoveSpeed = Mathf.Max(0f, currentMoveSpeed + TimeManager.deltaGameTime * terrainSpeedDeltaFlat);
            }
            return;
        }
        base.ApplyCoastFriction();
    }

    public void TryAssignSecondaryOccupying()
    {
        NavData behind = lastPathNode;
        if (behind == null || behind == occupiedNode || (behind.isOccupied && behind.occupyingAgent != this))
        {
            // Tried again on the next step.
            queueSecondaryNodeCalculation = true;
            return;
        }
        TransitionToSecondaryOccupied(behind);
        secondaryPreviousNode = behind;
    }

    //---------------------------
    // Rail stops
    //---------------------------
    protected override void OnFullyArrivedAtOccupiedNode()
    {
        RailStop stop = occupiedNode?.overlayStructure as RailStop;
        if (parentMover == null && stop != null && ShouldStopAt(stop))
        {
            StopMovementAtEndOfPath();
            moveState = MoveState.ReachedTarget;
            currentRailStop = stop;
            transferCooldown = TransferInterval;
            ClearTransferStatusRecursive();
            return;
        }
        base.OnFullyArrivedAtOccupiedNode();
    }

    bool ShouldStopAt(RailStop stop)
    {
        if (!stop.IsActive() || stop.loadTargetBuilding == null)
        {
            return false;
        }
        if (!MeetsAgentTypeFilter(stop.agentFilter))
        {
            return false;
        }
        return IsTrainEngine(type) ? stop.transfersTrainCargo.value || stop.transfersTrainFuel.value : stop.transfersMinecartCargo.value;
    }

    /// <summary>
    /// Loads or unloads one step at a time, then leaves once nothing more moves, or, when the stop
    /// holds trains, once the train is empty (unloading) or full (loading).
    /// </summary>
    protected override void UpdateWhileAtTarget()
    {
        RailStop stop = currentRailStop;
        if (stop == null || stop.isBeingRemoved || stop.loadTargetBuilding == null)
        {
            Depart();
            return;
        }

        transferCooldown -= TimeManager.deltaGameTime;
        if (transferCooldown > 0f)
        {
            return;
        }
        transferCooldown = TransferInterval;

        Building building = stop.loadTargetBuilding;
        bool hold = stop.holdUntilComplete.value;
        bool isTrain = IsTrainEngine(type);
        bool transfersCargo = isTrain ? stop.transfersTrainCargo.value : stop.transfersMinecartCargo.value;
        int numTransfers = 0;

        if (stop.accessType.value == AccessType.In)
        {
            if (transfersCargo)
            {
                numTransfers += TransferSlotsOutRecursive(building.inventory, building.GetFilterCache(), int.MaxValue, hold).numTransfers;
            }
            if (numTransfers > 0)
            {
                ProcessQueue.QueueInventoryChange(building, InventoryChangeMode.Add);
            }
            else if (!hold || !HasTransferItemsRecursive(building.GetFilterCache()))
            {
                Depart();
            }
        }
        else
        {
            if (isTrain && stop.transfersTrainFuel.value)
            {
                numTransfers += LoadFuelFrom(building);
            }
            if (transfersCargo)
            {
                numTransfers += TransferSlotsInRecursive(building.inventory, stop, int.MaxValue, hold).numTransfers;
            }
            if (numTransfers > 0)
            {
                ProcessQueue.QueueInventoryChange(building, InventoryChangeMode.Remove);
            }
            else if (!hold || !HasTransferCapacityRecursive(stop))
            {
                Depart();
            }
        }
    }

    /// <summary>
    /// Tops up the engine's water and fuel slots from the building; returns how many items moved.
    /// </summary>
    int LoadFuelFrom(Building building)
    {
        int numTransfers = 0;
        foreach (ItemType fuelType in fuelProgressValues.Keys)
        {
            ItemType available = building.inventory.AnyItem(fuelType);
            if (available == ItemType.None)
            {
                continue;
            }
            int space = inventory.RemainingItemCapacity(available, SlotFilter.FuelOnly);
            if (space <= 0)
            {
                continue;
            }
            numTransfers += Item.TryTransfer(available, 1, space, building.inventory, inventory, SlotFilter.FuelOnly).numTransfers;
        }
        if (numTransfers > 0)
        {
            OnInventoryChanged(InventoryChangeMode.Add);
        }
        return numTransfers;
    }

    void Depart()
    {
        currentRailStop = null;
        ClearTransferStatusRecursive();
        RunAutomatically();
    }

    //---------------------------
    // Save / Load
    //---------------------------
    public override AgentData GetData()
    {
        AgentData data = base.GetData();
        if (!string.IsNullOrEmpty(assignedName.value))
        {
            data.SetProperty("name", assignedName.value);
        }
        if (!string.IsNullOrEmpty(signalTag.value))
        {
            data.SetProperty("signalTag", signalTag.value);
        }
        data.SetBool("includeParentFilter", includeParentFilter.value);
        if (fuelProgressValues != null)
        {
            data.SetFloat("trainWater", fuelProgressValues[ItemType.Water].currentValue);
            data.SetFloat("trainFuel", fuelProgressValues[ItemType.FilterFuel].currentValue);
        }
        return data;
    }

    public override void LoadFromData(AgentData data)
    {
        base.LoadFromData(data);
        if (data.TryGetString("name", out string savedName))
        {
            assignedName.InitializeValue(savedName);
        }
        if (data.TryGetString("signalTag", out string savedTag))
        {
            signalTag.InitializeValue(savedTag);
            UpdateSignalTagCache();
        }
        if (data.TryGetBool("includeParentFilter", out bool include))
        {
            includeParentFilter.InitializeValue(include);
        }
        if (fuelProgressValues != null)
        {
            fuelProgressValues[ItemType.Water].InitializeValue(data.GetFloat("trainWater"));
            fuelProgressValues[ItemType.FilterFuel].InitializeValue(data.GetFloat("trainFuel"));
        }
    }

    public override void FinalizeLoadFromData()
    {
        base.FinalizeLoadFromData();
        ApplyGravityRule();
        CalcParticleState();
    }

    public override void ResetState()
    {
        isManuallyPushing = false;
        queueSecondaryNodeCalculation = false;
        currentRailStop = null;
        isPowered = false;
        base.ResetState();
    }

    public override void RemoveFromGame(bool updateMetadata)
    {
        // While the whole game clears, AgentManager walks its cart set and empties it after.
        if (!GameManager.isClearing)
        {
            AgentManager.Instance.railCarts.Remove(this);
            Menu.OnConditionStateChanged();
        }
        currentRailStop = null;
        base.RemoveFromGame(updateMetadata);
    }
}
