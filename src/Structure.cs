/*
 * Represents a structure attached to one block of the world, along with many static per-type
 * queries that read the structure definitions held by Data and Crafting. When a structure is
 * created, LoadDef assigns its type and wires up the properties its subclass needs. A loaded
 * structure then gets LoadFromData and FinalizeLoadFromData, while a placed one goes through
 * PerformCreateFromCursor, and GetData writes the same keys back out for saving. Deletion goes
 * from DeleteFromCursor through RemoveAndRefund to RemoveFromGame, which clears whichever block
 * slot this category occupies. Rendering is kept as a list of instance handles or render sources
 * in pathRenders.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using TMPro;
using UnityEngine;
using Action = System.Action;
using Component = UnityEngine.Component;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

/**
 * An object that is attached to a tile at a particular Z level.
 */
public class Structure : WorldEntity, ITargetable
{
    [NonSerialized]
    public StructureType type;
    [NonSerialized]
    public StructureDef def;
    /// <summary>
    /// The block this structure sits in; RemoveFromGame clears one of its three slots
    /// (overlayStructure, pathStructure or structure), depending on the type's category.
    /// </summary>
    public Block block;
    /// <summary>
    /// Nav node at this structure's position; cachedPath, PhysicalItemToCollect and
    /// DeleteFromCursor all read it and treat null as no node.
    /// </summary>
    public NavData cachedNavNode;
    [NonSerialized]
    public int facingDir;
    public LogicStructure logicStructure;
    /// <summary>
    /// Persisted under the "flagClickAlert" key; while set, GetCurrentEntityAlertState reports a
    /// click alert unless the block is an overlay.
    /// </summary>
    public bool clickAlertFlag;
    /// <summary>
    /// Derived from the block's height by CalcOverlayLayer rather than from the type, so it is only
    /// valid after block is assigned.
    /// </summary>
    [NonSerialized]
    public StructureOverlayLayer overlayLayer;

    GameManager gm { get { return GameManager.Instance; } }


    #region LIFECYCLE

    public int targetID { get; set; }

    public override void AwakeEntity()
    {
        base.AwakeEntity();
    }

    /// <summary>
    /// Path structure registered on the cached nav node, or null when there is no node.
    /// </summary>
    public AgentPath cachedPath { get { return cachedNavNode?.pathStructure; } }

    public void CalcOverlayLayer()
    {
        this.overlayLayer = GridPos.OverlayLayerForGridHeight(block.Position.y);
    }

    public override bool IsActive()
    {
        // A structure with no logic, or logic without an activeState, always counts as active;
        // otherwise the active state's value decides.
        return logicStructure?.activeState == null || logicStructure.activeState.value;
    }

    public virtual void UpdateSimulation()
    {

    }

    /// <summary>
    /// Converts the integer facingDir into a MoveDir using GridPos.
    /// </summary>
    public MoveDir facingMoveDir => GridPos.MoveDirForGlobalDir(facingDir);

    /// <summary>
    /// Full-block navigation always allows paths in the same block. Unwalkable centers allow them
    /// only when the fill is a partial or steep ramp, so a flat unwalkable structure returns false.
    /// </summary>
    public static bool CanSupportPathsInSameBlock(StructureType type)
    {
        NavPathType p = PathTypeForStructure(type);
        if (p == NavPathType.FullBlock) return true;

        if (p == NavPathType.Unwalkable)
        {
            var fill = FillStateForStructure(type);
            return fill == GroundFillState.PartialRamp || fill == GroundFillState.SteepRamp;
        }
        return false;
    }

    /// <summary>
    /// Maps each networked structure type to the overlay layer where it is shown; any type not
    /// listed falls back to None.
    /// </summary>
    public static StructureOverlayLayer OverlayLayerForStructure(StructureType type)
    {
        switch (type)
        {
            case StructureType.ManaPipe:
            case StructureType.ManaConsumer:
            case StructureType.ManaProducer:
            case StructureType.ManaDiffuser:
            case StructureType.ManaInfuser:
            case StructureType.FireConsumer:
            case StructureType.WaterConsumer:
            case StructureType.EarthConsumer:
            case StructureType.AirConsumer:
            case StructureType.Resistor:
                return StructureOverlayLayer.Mana;
            case StructureType.OmniPipe:
            case StructureType.OmniConnector:
                return StructureOverlayLayer.Omni;
            case StructureType.WaterPipe:
            case StructureType.WaterConnector:
                return StructureOverlayLayer.Water;
            case StructureType.SteamPipe:
            case StructureType.SteamConnector:
                return StructureOverlayLayer.Steam;
            case StructureType.MineShaft:
                return StructureOverlayLayer.Mining;
            default:
                return StructureOverlayLayer.None;
        }
    }

    /// <summary>
    /// Rails, fences and chutes take a cursor whose path direction the player specifies;
    /// PlacementType relies on this for path types.
    /// </summary>
    public static bool UsesSpecifiedPathDirCursor(StructureType type)
    {
        if (IsRail(type)) return true;
        if (IsFence(type)) return true;
        if (type == StructureType.Chute) return true;
        return false;
    }

    /// <summary>
    /// True for paths, fences, planters and pipes, which are placed by dragging across several
    /// tiles.
    /// </summary>
    public static bool UsesDraggablePathCursor(StructureType type)
    {
        return IsPath(type) || IsFence(type) || IsPlanter(type) || IsPipe(type);
    }

    /**
     * Setup this structure given saved data.
     */
    public void PerformLoadFromData(StructureData data)
    {
        this.LoadFromData(data);
    }

    /// <summary>
    /// Restores the logic state first, then a saved label if this subclass implements
    /// ILabelStructure, then the click alert flag; subclasses override this to read their own keys.
    /// </summary>
    protected virtual void LoadFromData(StructureData data)
    {
        // logic
        logicStructure?.LoadFromData(data);

        // labels
        if (data.TryGetString("label", out var savedText))
            (this as ILabelStructure)?.InitializeLabel(savedText);

        this.clickAlertFlag = data.GetBool("flagClickAlert");
    }

    /**
     * Apply imported data to an existing structure.
     */
    public void PerformPasteData(StructureData data)
    {
        // Logic data is pasted before the subclass's PasteData runs. Unlike a load, pasting leaves
        // clickAlertFlag untouched and refreshes the display at the end.
        logicStructure?.PasteData(data);
        this.PasteData(data);

        // labels
        if (data.TryGetString("label", out var savedText))
            (this as ILabelStructure)?.InitializeLabel(savedText);

        UpdateDisplay();
    }

    protected virtual void PasteData(StructureData data)
    {

    }

    /**
     * Called after the structure and the data have been completely finished being loaded.
     * All post-link stuff goes in here
     */
    public static void FinalizeLogicTargetId(Structure s)
    {
        // Registers the structure with TargetManager only when it has logic and its targetID still
        // equals Int32.MaxValue; any other ID is left unchanged.
        if (s?.logicStructure != null && s.targetID == Int32.MaxValue)
        {
            TargetManager.Add(s);
        }
    }

    public virtual void FinalizeLoadFromData()
    {
        // Neighbor metadata is calculated before logic is finalized and before the display
        // refreshes, so both see the current links.
        CalcNeighborMetadata();
        logicStructure?.FinalizeLoadFromData();

        this.UpdateDisplay();
    }

    protected void InitLogic()
    {
        // Convenience overload that attaches a plain LogicStructure.
        InitLogic(new LogicStructure());
    }

    protected void InitLogic(LogicStructure s)
    {
        // Sets the back-reference so the logic object knows which entity owns it.
        this.logicStructure = s;
        this.logicStructure.entity = this;
    }

    /**
     * Called by StructureManager.
     * If an object has this data, callbacks happen here.
     **/
    public void LoadDef(StructureType typeToAssign)
    {
        // The type is assigned first because every type check below reads the field rather than
        // the parameter.
        type = typeToAssign;

        // When no definition exists for the type, def keeps whatever value it had before.
        if (Crafting.structureDefinitions.TryGetValue(type, out var def))
        {
            this.def = def;
        }

        // Object lights start enabled or disabled according to the player's preference.
        var lightComponent = this.entityComponent as LightComponent;
        if (lightComponent != null && lightComponent.attachedLight != null)
        {
            lightComponent.attachedLight.enabled = Preferences.IsShowingObjectLights;
        }

        // Each rail stop option becomes a PropertyItem that reports changes through
        // OnPropertyChanged.
        if (this is RailStop railStop)
        {
            railStop.holdUntilComplete = new PropertyItem<bool>(OnPropertyChanged);
            railStop.transfersTrainFuel = new PropertyItem<bool>(OnPropertyChanged);
            railStop.transfersTrainCargo = new PropertyItem<bool>(OnPropertyChanged);
            railStop.transfersMinecartCargo = new PropertyItem<bool>(OnPropertyChanged);
        }

        // A powered rail tracks rotational power as a single ProgressValue. The value is stored
        // both in the progressValues dictionary and in rotationalPowerProgress, and its flip
        // events go to OnProgressValueFlipped.
        if (this is PoweredRail rail)
        {
            rail.progressValues = new Dictionary<ItemType, ProgressValue>();
            var val = new ProgressValue(ItemType.UtilityRotationalPower);
            rail.progressValues[ItemType.UtilityRotationalPower] = val;
            val.onValueFlippedDelegate += OnProgressValueFlipped;
            rail.rotationalPowerProgress = val;
        }

        (this as ILabelStructure)?.CreateProperty(OnPropertyChanged);

        // Path logic structures get an empty tag cache and a signal tag filter property that
        // notifies OnSignalTagChanged.
        if (this is PathLogicStructure pathLogic)
        {
            pathLogic.signalTagFilter = new PropertyItem<string>(pathLogic.OnSignalTagChanged);
            pathLogic.signalTagCache = new List<string>();
        }

        // Pipe transmitters get an item filter whose changes run OnItemFilterChanged, which also
        // clears the click flag.
        if (this is PipeTransmitterStructure transmitter)
        {
            transmitter.itemFilter = new EntityFilterList(OnItemFilterChanged);
            transmitter.itemFilterCache = new ItemFilterCache();
        }

        if (this is LogicBlockEntity blockEntity)
        {
            // Only the stop, loader, unloader, transfer, sensor and trigger types listed here
            // receive a signal tag filter; other logic block entities skip it.
            if
            (
                type == StructureType.TrainStop ||
                type == StructureType.RailStop ||
                type == StructureType.MinecartUnloader ||
                type == StructureType.TrainUnloader ||
                type == StructureType.FuelLoader ||
                type == StructureType.RailTransfer ||
                type == StructureType.RailUnloader ||
                type == StructureType.InventorySensor ||
                type == StructureType.AgentTrigger
            )
            {
                blockEntity.signalTagFilter = new PropertyItem<string>(blockEntity.OnSignalTagChanged);
                blockEntity.signalTagCache = new List<string>();
            }

            // These branches replace logicStructure outright with a processor suited to the type,
            // so any logic assigned earlier is discarded.
            if (type == StructureType.LogicFunctionIf)
            {
                logicStructure = new LogicProcessorIf(this);
            }
            else if (type == StructureType.LogicFunctionInverter)
            {
                // The inverter processor and its Not icon are applied only when the entity really
                // is a LogicGate.
                if (this is LogicGate gate)
                {
                    logicStructure = new LogicProcessorInverter(this);
                    gate.logicBlockComponent.typeSprite.sprite = IconManager.SpriteForLogic(LogicGateType.Not);
                }
            }
            else if (type == StructureType.LogicGate)
            {
                // Changes to the gate type on the processor update the gate's display through
                // UpdateLogicTypeDisplay.
                if (this is LogicGate gate)
                {
                    var processor = new LogicProcessorBooleanFunctions(this);
                    logicStructure = processor;
                    processor.logicGateType.onChangedDelegate += gate.UpdateLogicTypeDisplay;
                }
            }
        }

        // Agent paths take their filter from the cached structure definition for this type.
        if (this is AgentPath path)
        {
            path.pathFilter = Crafting.GetCachedStructureDef(type).pathFilter;
        }

        (this as ConveyorBelt)?.ConfigureBeltFromType();
    }


    protected virtual void OnProgressValueFlipped(ProgressValue v)
    {

    }

    public override void OnItemFilterChanged()
    {
        // Any change to the item filter clears the click alert before the base handling runs.
        SetClickFlag(false);
        base.OnItemFilterChanged();
    }

    public virtual void ConfigureDisplay()
    {
    }

    /** Only called when we're saving this type of structure. */
    public virtual void GetData(StructureData d)
    {
        // The target ID, facing and type are written unconditionally; the keys below are optional.
        d.targetID = targetID;
        d.facingDir = facingDir;
        d.structureType = type;

        // The flag is written only when set, so data for unflagged structures carries no
        // "flagClickAlert" key.
        if (clickAlertFlag)
            d.SetBool("flagClickAlert", clickAlertFlag);

        // Logic state is saved next, and then a label, which is stored only when it is not empty.
        logicStructure?.GetData(d);

        // label
        if (this is ILabelStructure s && s.TryGetNonEmptyLabel(out var savedText))
            d.SetProperty("label", savedText);
    }
    #endregion


    #region PATHS

    public static bool IsNonDirectionalPipe(StructureType t)
    {
        return false;
    }

    public override void SetVisible(bool visibilityState)
    {
        // Showing the structure rebuilds its path renders, while hiding it clears them;
        // UpdatePathRenders adds nothing while pathRenders already holds entries.
        base.SetVisible(visibilityState);

        if (visibilityState)
        {
            UpdatePathRenders();
        }
        else
        {
            ClearPathRenders();
        }
    }

    /// <summary>
    /// Decides whether placement may ignore the foundation below. A non-terrain layer ignores it
    /// while the menu is in an overlay state, overlay-category types always ignore it, and
    /// everything else, including types with no definition, falls back to CanBePlacedMidair.
    /// </summary>
    public static bool IgnoreCurrentFoundation(StructureType type)
    {
        if (Crafting.structureDefinitions.TryGetValue(type, out var def))
        {
            if (def.pathTypeLayer != StructureOverlayLayer.Terrain)
            {
                if (Menu.Instance.IsInOverlayState())
                    return true;
            }

            if (def.category == StructureCategory.Overlay)
                return true;
        }
        return Structure.CanBePlacedMidair(type);
    }

    /// <summary>
    /// Reads the fill state from the default definition for the type.
    /// </summary>
    public static GroundFillState FillStateForStructure(StructureType type)
    {
        return Data.GetStructureDefDefault(type).fillState;
    }

    /// <summary>
    /// Rails, chutes, planters, pipes, log bridges and fences draw their path pieces from prefabs.
    /// </summary>
    public static bool UsesPrefabPathRenders(StructureType type)
    {
        return IsRail(type) || type == StructureType.Chute || IsPlanter(type) || IsPipe(type) || type == StructureType.LogBridge || IsFence(type);
    }

    public static bool IsBridge(StructureType type)
    {
        return type == StructureType.LogBridge;
    }

    /// <summary>
    /// Types whose support model is Fence or Wall count as fences; a type with no default
    /// definition is not one.
    /// </summary>
    public static bool IsFence(StructureType type)
    {
        return Data.Instance.defaultStructureDefs.TryGetValue(type, out var scriptableStructureDef) && 
            (scriptableStructureDef.supportStructureModel == SupportStructureModel.Fence || 
            scriptableStructureDef.supportStructureModel == SupportStructureModel.Wall);
    }

    /// <summary>
    /// Only the four pipe types are pipes; connectors are not included.
    /// </summary>
    public static bool IsPipe(StructureType type)
    {
        switch (type)
        {
            case StructureType.ManaPipe:
            case StructureType.OmniPipe:
            case StructureType.SteamPipe:
            case StructureType.WaterPipe:
                return true;
        }

        return false;
    }

    /// <summary>
    /// The typeToAssign parameter is passed in because type actually gets assigned later on
    /// </summary>
    public void PerformCreateFromCursor(StructureType typeToAssign)
    {
        OnCreatedFromCursor(typeToAssign);
        // Order matters here: the structure links to its neighbours (as a load does for every
        // overlay), link positions are queued, terrain effects are applied, and only then is the
        // display updated.
        ScanConnections();
        QueueLinkablePositions();
        OnWorldPositionChanged();
        UpdateDisplay();
    }
    /// <summary>
    /// Flags the house–market road network and the static highlights as stale when this type
    /// extends market range through its center or its top.
    /// </summary>
    protected virtual void OnCreatedFromCursor(StructureType typeToAssign)
    {
        // including roads and foot paths
        if (IsHouseMarketConnector(type))
        {
            BlockManager.Instance.isHouseMarketRoadNetworkPotentiallyStale = true;
            TileHighlightManager.Instance.areStaticHighlightsStale = true;
        }
    }

    /// <summary>
    /// Navigation type for the structure's center, read straight from the default definitions by
    /// indexer.
    /// </summary>
    public static NavPathType PathTypeForStructure(StructureType structure)
    {
        return Data.Instance.defaultStructureDefs[structure].navTypeForCenter;
    }

    /// <summary>
    /// Navigation type for the top surface, which LocalNavEdgeHeightForWorldDir checks for fully
    /// filled structures.
    /// </summary>
    public static NavPathType PathTypeForStructureTop(StructureType structure)
    {
        return Data.Instance.defaultStructureDefs[structure].navTypeForTop;
    }

    public static bool IsCenterNavigable(StructureType structure)
    {
        return PathTypeForStructure(structure) != NavPathType.Unwalkable;
    }

    /// <summary>
    /// Only mine shafts are offset to the terrain average; every other type gets no placement
    /// offset.
    /// </summary>
    public static OffsetType GetPlacementOffset(StructureType t)
    {
        if (t == StructureType.MineShaft) return OffsetType.TerrainAverage;
        return OffsetType.None;
    }

    /**
     * When true, the structure will spawn elevated off the ground
     */
    public static OffsetType GetNavOffset(StructureType type)
    {
        // Full ramps and stairs are offset by a whole block, their half variants by half a block,
        // and all other types not at all.
        switch (type)
        {
            case StructureType.Stairs:
            case StructureType.SupportRamp:
            case StructureType.RoadRamp:
                return OffsetType.BlockMax;
            case StructureType.HalfStairs:
            case StructureType.HalfSupportRamp:
            case StructureType.RoadRampHalf:
                return OffsetType.BlockHalf;
            default:
                return OffsetType.None;
        }
    }
    #endregion

    /**
        * Call this function on the object that you want to destruct
        * Prefer using a queue to call this function instead of immediately calling it
        */
    public override void RemoveFromGame(bool updateMetadata)
    {
        // Logic is removed before the block references are cleared.
        logicStructure?.RemoveNonEntityFromGame();

        // The overlay category is checked first, so an overlay that is also a path or pipe clears
        // overlayStructure and not pathStructure.
        if (IsOverlay(type))
        {
            block.overlayStructure = null;
        }
        else if (IsPath(type) || IsPipe(type))
        {
            block.pathStructure = null;
        }
        else
        {
            block.structure = null;
        }

        // While the whole game is being cleared, the building manager is skipped, and so is the
        // omni planter's item source.
        if (!GameManager.isClearing)
        {
            BuildingManager.Instance.RemoveStructure(this);

            if (type == StructureType.OmniPlanter)
            {
                block.itemSource?.RemoveFromGame(updateMetadata);
            }
        }

        // Metadata updates are optional so that batch removals can skip them.
        if (updateMetadata)
        {

            // including roads and footpaths
            if (IsHouseMarketConnector(type))
            {
                TileHighlightManager.Instance.areStaticHighlightsStale = true;
            }
            // Water pipes and connectors: whatever draws water through them links again.
            BlockManager.Instance.areAnyWaterLinksStale |= OverlayLayerForStructure(type) == StructureOverlayLayer.Water;

            // The position is captured before OnComponentRemoved is called on the block, and the
            // chute branch below uses it to look up an access point.
            var pos = block.Position;
            block.OnComponentRemoved();

            // Removing a chute queues an alert for the building that owns the access point at the
            // same position, if there is one.
            if (type == StructureType.Chute)
            {
                AccessPoint p = NavManager.Instance.GetAccessPoint(pos);
                if (p?.parentBuilding != null)
                {
                    BlockManager.Instance.entityAlertQueue.Add(p.parentBuilding);
                }
            }
        }

        // Base removal runs before the GameObject is destroyed.
        base.RemoveFromGame(updateMetadata);
        Destroy(this.gameObject);
    }

    /**
     * Returns the height of the local NavData edge for the structure
     * depending on its rotation and the given world direction we are checking
     */
    public static float LocalNavEdgeHeightForWorldDir(int worldDir, StructureType structureType, int facingDir, GroundFillState structureFill)
    {
        // Directions are made local to the structure's facing, so a ramp's high side turns with
        // it.
        int localDir = GridData.LocalDirFromGlobalFacing(worldDir, facingDir);

        // A full block with a walkable top returns 0.5 in every direction. A full block with an
        // unwalkable top matches neither ramp case and returns 0.
        if (structureFill == GroundFillState.Full)
        {
            if (PathTypeForStructureTop(structureType) != NavPathType.Unwalkable)
            {
                return 0.5f;
            }
        }

        // On a steep ramp, local directions 0, 4 and 7 return 0, directions 2, 5 and 6 return 1,
        // and the rest return 0.5. For example, localDir 5 gives 1 and localDir 1 gives 0.5.
        if (structureFill == GroundFillState.SteepRamp)
        {
            switch (localDir)
            {
                case 0:
                case 4:
                case 7:
                    return 0f;
                case 2:
                case 5:
                case 6:
                    return 1f;
                default:
                    return 0.5f;
            }
        }

        // A partial ramp follows the same direction groups at half the height: 0, then 0.5,
        // otherwise 0.25. For example, localDir 3 gives 0.25.
        if (structureFill == GroundFillState.PartialRamp)
        {
            switch (localDir)
            {
                case 0:
                case 4:
                case 7:
                    return 0f;
                case 2:
                case 5:
                case 6:
                    return 0.5f;
                default:
                    return 0.25f;
            }
        }

        // Any other fill state is flat.
        return 0f;
    }
    
    public float NavEdgeHeightForWorldDir(int dirInt)
    {
        // Uses the definition's fill state, so def must already be loaded.
        return LocalNavEdgeHeightForWorldDir(dirInt, type, facingDir, def.fillState);
    }

    public override void OnDoubleClick()
    {
        // Double-clicking a LabelStructure that has a label opens the text input panel on the
        // label's value and commits changes through ChangeValue.
        if (this is LabelStructure s && s.TryGetLabel(out var prop))
        {
            Menu.Instance.textInputPanel.ShowProperty(prop.value, prop.ChangeValue, "Label");
        }
    }

    /// <summary>
    /// Rails, chutes and conveyor belts count as multi-path structures.
    /// </summary>
    public static bool IsMultiPath(StructureType type)
    {
        return IsRail(type) || type == StructureType.Chute || IsConveyorBelt(type);
    }

    public static StructureCategory GetCategory(StructureType type)
    {
        return Data.GetStructureDefDefault(type).category;
    }

    /** 
     * Paths go on the block surface and can connect with neighbors.
     * Examples: Footpath, Roads, Rails, Chutes, Pipes, Agent Traps
     */
    public static bool IsPath(StructureType type) => Data.GetStructureDefDefault(type).category == StructureCategory.Path;

    /**
     * Default is structures that go directly onto the block surface and can be interacted with. 
     */
    public static bool IsDefaultStructure(StructureType type) => Data.GetStructureDefDefault(type).category == StructureCategory.None;

    /**
     * Overlays use Z-levels greater than 1 and can be put below blocks
     * Examples: Buildings, Planters
     */
    public static bool IsOverlay(StructureType type) => Data.GetStructureDefDefault(type).category == StructureCategory.Overlay;

    public override string Title()
    {
        return TextDisplay.GetLabel(type);
    }

    /// <summary>
    /// Filters are tested in order (farm seeds, then tree seeds, then mana seeds), so the first
    /// match decides; a seed matching none returns None.
    /// </summary>
    public static StructureType SeedAcceptingStructure(ItemType type)
    {
        switch (type)
        {
            case var t when Item.MatchesFilterCache(t, ItemType.FilterFarmSeeds):
                return StructureType.FarmTile;
            case var t when Item.MatchesFilterCache(t, ItemType.FilterTreeSeeds):
                return StructureType.TreePlanter;
            case var t when Item.MatchesFilterCache(t, ItemType.FilterManaSeeds):
                return StructureType.ManaCollector;
            default:
                return StructureType.None;
        }
    }

    /**
     * Does this block have ground beneath it?
     */
    public static bool HasBaseAnchor(StructureType type) => Crafting.GetCachedStructureDef(type).hasBaseAnchor; 

    /// <summary>
    /// Structural blocks are those listed in the BlockStructural display category; if that category
    /// is missing, the result is false.
    /// </summary>
    public static bool IsStructuralBlock(StructureType type)
    {
        if (Data.Instance.defaultDisplayCategories.TryGetValue(BuildCategoryType.BlockStructural, out var cat))
        {
            return cat.Contains(EntityId.FromStructure(type));
        }

        return false;
    }

    /// <summary>
    /// True when any internal anchor point is below 4. A null list, an empty list, or a list whose
    /// values are all 4 or more returns false.
    /// </summary>
    public static bool HasLateralAnchor(StructureType type)
    {
        var v = Crafting.GetCachedStructureDef(type).internalAnchorPoints;
        if (v == null) return false;
        for (int i = 0; i < v.Count; i++)
        {
            if (v[i] < 4)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Every type except the mana producer and the mana diffuser can be built.
    /// </summary>
    public static bool IsBuildable(StructureType type)
    {
        return type != StructureType.ManaProducer && type != StructureType.ManaDiffuser;
    }

    public static bool IsEnabled(StructureType t)
    {
        var d = Crafting.GetCachedStructureDef(t);
        return d.enabled;
    }

    /// <summary>
    /// Logic, planters, mine shafts, transmitters, labels, overlays and powered rails are the
    /// primary highlight targets.
    /// </summary>
    public override bool IsPrimaryHighlightObject()
    {
        return logicStructure != null ||
        this is FarmTile ||
        this is TreePlanter ||
        this is MineShaft ||
        this is PipeTransmitterStructure ||
        this.type == StructureType.OmniPlanter ||
        this is ILabelStructure ||
        block.isOverlay ||
        this is PoweredRail;
    }

    /// <summary>
    /// Only foot paths connect across slopes.
    /// </summary>
    public static bool CanPathConnectOnSlopes(StructureType testType)
    {
        switch (testType)
        {
            case StructureType.FootPath:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Gives the structure automatically paired with a path: a pipe gets its connector or consumer,
    /// and chutes and belts get a grabber. Every other type returns None.
    /// </summary>
    public static StructureType PathAutoOverlayStructure(StructureType type)
    {
        switch (type)
        {
            case StructureType.WaterPipe:
                return StructureType.WaterConnector;
            case StructureType.SteamPipe:
                return StructureType.SteamConnector;
            case StructureType.ManaPipe:
                return StructureType.ManaConsumer;
            case StructureType.OmniPipe:
                return StructureType.OmniConnector;
            case StructureType.Chute:
            case StructureType.ConveyorBelt:
            case StructureType.ConveyorBeltCloth:
            case StructureType.ConveyorBeltMagic:
            case StructureType.ConveyorBeltWooden:
                return StructureType.Grabber;
            default:
                return StructureType.None;
        }
    }

    /// <summary>
    /// False when the cached definition has no scriptable base definition or when its external
    /// anchor pattern is None.
    /// </summary>
    public static bool HasExternalAnchors(StructureType type)
    {
        var def = Crafting.GetCachedStructureDef(type).baseScriptableDef;
        return def != null && def.externalAnchorPattern != AnchorPattern.None;
    }

    public static bool RequiresFoundation(StructureType type)
    {
        // Pipe connectors never need a foundation, whatever their definition says.
        if (type.IsPipeConnector()) return false;

        return Crafting.GetCachedStructureDef(type).requiresFoundationSupport;
    }

    public static bool CanBePlacedMidair(StructureType type)
    {
        // None is never placeable, even though it would otherwise reach the foundation check.
        if (type == StructureType.None)
            return false;

        return !RequiresFoundation(type);
    }

    /// <summary>
    /// Decides whether the remove cursor may delete an existing structure. A None cursor matches
    /// everything, and foot paths and roads are removed only by their own type.
    /// </summary>
    public static bool IsBlockRemoveFilterCompatible(StructureType cursorType, StructureType existingType)
    {
        if (cursorType == StructureType.None)
            return true;

        if (existingType == StructureType.FootPath || existingType == StructureType.Road)
        {
            return cursorType == existingType;
        }

        return IsDeleteCompatible(cursorType, existingType);
    }

    public static bool IsDeleteCompatible(StructureType cursorType, StructureType existingType)
    {
        // Same types always match. Otherwise both types must share an equivalence layer other than
        // None; for example, two types on the same non-None layer match even when the types
        // differ.
        if (cursorType == existingType)
            return true;

        var cursorLayer = Data.GetStructureDefDefault(cursorType).equivalenceLayer;
        var existingLayer = Data.GetStructureDefDefault(existingType).equivalenceLayer;
        return cursorLayer == existingLayer && cursorLayer != StructureEquivalenceLayer.None;
    }

    public static bool IsRail(StructureType s)
    {
        return PathTypeForStructure(s) == NavPathType.Rail;
    }

    public static bool IsConveyorBelt(StructureType s)
    {
        return PathTypeForStructure(s) == NavPathType.ConveyorBelt;
    }

    public static bool IsDirectionAgnostic(StructureType type) => Data.GetStructureDefDefault(type).isDirectionAgnostic;

    /**
     * BottomEdge is at the lowest Y coordinate.
     * TopEdge is at the highest Y coordinate.
     */
    public float GlobalEdgeMin(int edgeDir)
    {
        // Block Y is halved to get world height. For example, y = 4 gives 2.0, and with edge
        // heights of 0 and 1 the result is 2.0.
        float centerValue = block.Position.y * 0.5f;
        int dirA = edgeDir + 4;
        // The two directions checked are the edge direction and its neighbor one step back, both
        // shifted by 4 before the lookup; the lower of the two heights wins.
        int dirB = GridData.Rotate(edgeDir, -1) + 4;
        return centerValue + Mathf.Min(NavEdgeHeightForWorldDir(dirA), NavEdgeHeightForWorldDir(dirB));
    }

    public virtual void OnPlayerSelected()
    {

    }

    public virtual MoveDir DefaultMoveDir(NavData originNode)
    {
        return MoveDir.None;
    }

    /// <summary>
    /// Chutes and the conveyor belt types carry physical items.
    /// </summary>
    public static bool IsPhysicalItemPathStructure(StructureType type)
    {
        switch (type)
        {
            case StructureType.Chute:
            case StructureType.ConveyorBelt:
            case StructureType.ConveyorBeltCloth:
            case StructureType.ConveyorBeltMagic:
            case StructureType.ConveyorBeltWooden:
                return true;
            default:
                return false;
        }
    }

    /** Returns a reference to the mover at this spot. */
    public PhysicalItemMover PhysicalItemToCollect()
    {
        // Returns null unless the node exists and is occupied by an agent whose type is
        // PhysicalItemMover; only then is the cast made.
        if (cachedNavNode == null || 
            cachedNavNode.occupyingAgent == null ||
            cachedNavNode.occupyingAgent.type != ItemType.PhysicalItemMover)
        {
            return null;
        }

        return (PhysicalItemMover)cachedNavNode.occupyingAgent;
    }

    /// <summary>
    /// Only agent paths have a filter; every other structure reports None.
    /// </summary>
    public ItemType PathFilter()
    {
        if (this is AgentPath p)
        {
            return Item.ItemFilterForPathFilter(p.pathFilter);
        }

        return ItemType.None;
    }

    /// <summary>
    /// Chutes, splitters and most conveyor belts can override an outlet; the wooden belt is not on
    /// the list.
    /// </summary>
    public static bool CanOverrideOutlet(StructureType type)
    {
        switch (type)
        {
            case StructureType.Chute:
            case StructureType.ConveyorBelt:
            case StructureType.Splitter:
            case StructureType.ConveyorBeltCloth:
            case StructureType.ConveyorBeltMagic:
                return true;
        }

        return false;
    }

    /// <summary>
    /// The outline is rotated together with the render so that the two stay aligned.
    /// </summary>
    public void ApplyFacingDirToRender()
    {
        UpdateRenderRotation(facingDir);
        OutlineManager.UpdateOutlineRotation(this);
    }

    public override void Rotate(bool reverse)
    {
        // Each turn moves facingDir one step, backward when reversed, and then refreshes the local
        // nav data. Direction-agnostic types keep their facing.
        if (!IsDirectionAgnostic(type))
        {
            int dirDelta = reverse ? -1 : 1;
            facingDir = GridData.Rotate(facingDir, dirDelta);
            ApplyFacingDirToRender();
            NavManager.Instance.UpdateLocalNavDataAtPosition(block.Position);
        }

        // The alert queue, the neighbor metadata and the nav update queue are processed even when
        // no rotation happened.
        BlockManager.Instance.entityAlertQueue.Add(this);
        CalcNeighborMetadata();
        BlockManager.Instance.ProcessNavUpdateQueue();
    }

    [Conditional("UNITY_EDITORx")]
    public void AddEditorLog()
    {   }

    [Conditional("UNITY_EDITORx")]
    public void Log(string s)
    {
    }

    public virtual void RemoveNeighborPathsFacingThis()
    {
        
    }

    public virtual void CalcNeighborPathConnections()
    {   }

    
    /// <summary>
    /// Creates one instance handle per mesh instancer cached for this type. Each handle is placed
    /// at the block position and rotated by facingDir.
    /// </summary>
    public virtual void UpdatePathRenders()
    {
        var key = new StructureCacheKey(type);
        var meshInstancers = RenderManager.Instance.MeshInstancersForCacheKey(key);
        // Types with no cached instancers draw nothing here.
        if (meshInstancers == null) 
            return;

        // The list is created lazily with capacity for one handle per instancer.
        if (pathRenders == null) 
            pathRenders = new List<object>(meshInstancers.Count);

        // If the list already holds entries, nothing more is added, so repeated calls cannot
        // duplicate the renders.
        if (pathRenders.Count > 0)
            return;

        for (int i = 0; i < meshInstancers.Count; i++)
        {
            InstanceHandle instanceSetup = new InstanceHandle();

            instanceSetup.AddData(
                meshInstancers[i],
                this.block.Position.WorldVector,
                GridData.RadiansForDir(facingDir));

            pathRenders.Add(instanceSetup);
        }
    }

    /** Entity should run this every time links are changed. */
    public virtual void CalcNeighborMetadata()
    {   }   

    public override void DeleteFromCursor()
    {
        // An item still on the node, whether a mana pipe item or a physical item mover, is removed
        // and refunded before the structure itself goes.
        if (cachedNavNode != null)
        {
            if ((cachedNavNode.occupyingAgent is ManaPipeItem) || (cachedNavNode.occupyingAgent is PhysicalItemMover))
            {
                cachedNavNode.occupyingAgent.RemoveAndRefund();
            }
        }

        base.DeleteFromCursor();

        // Neighboring paths that point at this structure are removed after the base deletion and
        // before the refund.
        RemoveNeighborPathsFacingThis();

        // Deleting a rail also removes and refunds a rail stop sitting in the same block's overlay
        // slot.
        if (IsRail(type) && block.overlayStructure is RailStop)
        {
            block.overlayStructure.RemoveAndRefund(true);
        }

        RemoveAndRefund(true);
    }

    // Maybe this should be moved to block.cs and accept only a block as the argument
    public void RemoveAndRefund(bool updateMetadata)
    {
        // The removal sound is queued even in creative mode.
        SoundManager.QueueRemoveSound(type);

        // The shared refund list is cleared so that costs left from an earlier refund are not paid
        // twice.
        GameManager.Instance.refundItemList.Clear();

        // Only outside creative mode is the structure's cost added to shared storage and the
        // status panel marked stale.
        if (!GameManager.Instance.creativeMode)
        {
            var cost = Crafting.GetCachedStructureCost(type);
            GameManager.Instance.refundItemList.AddList(cost);
            GameManager.Instance.AddToShared(GameManager.Instance.refundItemList);
            Menu.Instance.backgroundStatusPanel.isStale = true;
        }

        RemoveFromGame(updateMetadata);
    }

    public static bool HasInternalAnchorInLocalDir(StructureType type, int localDir)
    {
        return Crafting.GetCachedStructureDef(type).internalAnchorPoints.Contains(localDir);
    }

    /// <summary>
    /// Converts the global direction into the structure's local frame before checking its internal
    /// anchor points.
    /// </summary>
    public static bool HasInternalAnchorInGlobalDir(StructureType type, int globalDir, int facingDir)
    {
        int localDir = GridData.LocalDirFromGlobalFacing(globalDir, facingDir);
        return HasInternalAnchorInLocalDir(type, localDir); 
    }

    public static bool HasExternalAnchorInLocalDir(StructureType type, int localDir)
    {
        return Crafting.GetCachedStructureDef(type).externalAnchorPoints.Contains(localDir);
    }

    /// <summary>
    /// Uses the same conversion as the internal version, but checks the external anchor points
    /// instead.
    /// </summary>
    public static bool HasExternalAnchorInGlobalDir(StructureType type, int globalDir, int facingDir)
    {
        int localDir = GridData.LocalDirFromGlobalFacing(globalDir, facingDir);
        return HasExternalAnchorInLocalDir(type, localDir); 
    }
        
    public override void ClearAllEntityLinks()
    {
        base.ClearAllEntityLinks();

        // Detaches this structure from every linked building and then empties the list. The
        // dictionary entry itself is kept.
        if (BuildingManager.Instance.structureLinkedBuildings.TryGetValue(this, out var list))
        {
            foreach (var b in list)
            {
                b.linkedStructures.RemoveChild(this, false);
            }
            list.Clear();
        }
    }

    public override bool IsRotatable()
    {
        return !IsDirectionAgnostic(type);
    }

    public override int TargetFacingDirection()
    {
        return facingDir;
    }

    public override bool IsDeletable()
    {
        return true;
    }

    /**
     * Scan up, down, left, and right for neighboring transferables lovers.
     */
    public virtual void ScanConnections()
    {
    }

    /// <summary>
    /// A type is a house–market connector when either its center or its top navigation type extends
    /// market range; a type with no definition is not one.
    /// </summary>
    public static bool IsHouseMarketConnector(StructureType t)
    {
        return Data.Instance.defaultStructureDefs.TryGetValue(t, out var def) && 
            (def.navTypeForCenter.ExtendsMarketRange() || def.navTypeForTop.ExtendsMarketRange());
    }

    public override void HighlightAllEntityLinks(PreviewDuration duration)
    {
        base.HighlightAllEntityLinks(duration);

        // Besides the base links, every building recorded as linked to this structure is
        // highlighted.
        if (BuildingManager.Instance.structureLinkedBuildings.TryGetValue(this, out var list))
        {
            foreach (var b in list)
            {
                TileHighlightManager.HighlightExistingLink(b, duration);
            }
        }
    }

    public virtual void CalcLinkageMetadata()
    {   }

    public void OnWorldPositionChanged()
    {
        // Terrain is edited only when the structure sits at the lowest block Y for its column.
        if (block.Position.y == TerrainManager.MinBlockYForGlobalCoord(block.Position.x, block.Position.z))
        {
            // Grass on detail layer 1 is cleared when the block does not allow it.
            if (!block.AllowsGrass())
            {
                TerrainManager.ClearDetailFromLayer(1, block.Position);
            }

            // The terrain texture is overwritten only when the definition names a texture other
            // than None.
            var terrainToAdd = Data.GetStructureDefDefault(type).terrainTextureOverwrite;
            if (terrainToAdd != TerrainType.None)
            {
                TerrainManager.SetTerrainTexture(terrainToAdd, block.Position);
            }
        }
    }

    public static EntityId ToId(StructureType s) => new EntityId((int)s, EntityType.Structure);

    /** Logic transmission source function. */
    public override LogicStructure GetLogicStructure()
    {
        return logicStructure;
    }

    /// <summary>
    /// Every change reruns the alert calculation so the indicator stays in step with the flag.
    /// </summary>
    public void SetClickFlag(bool value)
    {
        clickAlertFlag = value;
        CalcEntityAlertState();
    }

    protected override EntityAlertType GetCurrentEntityAlertState()
    {
        // Overlay blocks never show an alert, even when flagged; a click alert takes precedence
        // over the base state.
        if (block.isOverlay)
        {
            return EntityAlertType.None;
        }

        if (clickAlertFlag)
        {
            return EntityAlertType.ClickAlert;
        }

        return base.GetCurrentEntityAlertState();
    }

    public static bool IsCompatibleWithTerrain(StructureType t, TerrainType terrainType)
    {
        // planters need dirt or sand to work
        if ((t == StructureType.FarmTile || t == StructureType.TreePlanter) &&
            !TerrainManager.IsTerrainPlantable(terrainType))
        {
            return false;
        }

        return true;
    }

    public override void QueueLinkablePositions()
    {
        base.QueueLinkablePositions();

        // A new farm tile or tree planter queues the nearby farms or foresters for linking.
        if (type == StructureType.FarmTile)
        {
            BuildingManager.Instance.AddLinkableBuildingsToMetadataQueue(BuildingType.Farm, block.Position);
        }
        else if (type == StructureType.TreePlanter)
        {
            BuildingManager.Instance.AddLinkableBuildingsToMetadataQueue(BuildingType.Forester, block.Position);
        }
    }

    public static bool CanConnectToWater(StructureType t)
    {
        return t == StructureType.FarmTile;
    }

    public static bool IsPlanterOrMineShaft(StructureType t)
    {
        return IsPlanter(t) || t == StructureType.MineShaft;
    }

    public static bool IsPlanter(StructureType t)
    {
        switch (t)
        {
            case StructureType.FarmTile:
            case StructureType.TreePlanter:
            case StructureType.OmniPlanter:
                return true;
        }

        return false;
    }

    public static bool RequiresTerrain(StructureType t)
    {
        return Data.Instance.defaultStructureDefs.TryGetValue(t, out var scriptableStructureDef) && scriptableStructureDef.requiresTerrainBase;
    }

    /// <summary>
    /// The checks run in order: with no item or no structure the result is DefaultValid, mine
    /// shafts and the item's related plant structure append, items that can be replaced
    /// automatically are replaced, and anything else blocks.
    /// </summary>
    public static StructureLayerResult LayerResultForStructureOnResource(StructureType t, ItemType item)
    {
        if (item == ItemType.None || t == StructureType.None)
            return StructureLayerResult.DefaultValid;
        if (t == StructureType.MineShaft) return StructureLayerResult.Append;
        if (t == Item.RelatedPlantStructure(item))
            return StructureLayerResult.Append;
        if (Item.CanBeAutomaticallyReplaced(item))
            return StructureLayerResult.Replace;
        return StructureLayerResult.Block;
    }


    public static StructureType SupportStructure(SupportStructureMaterial material, SupportStructureModel model)
    {
        // Looks up the structure for a material and model pair, returning None when the pair has
        // no entry.
        if (Data.Instance.supportStructures.TryGetValue((material, model), out var val)) 
            return val;

        return StructureType.None;
    }

    public void RemoveItemSources()
    {
        // The item source is removed only when this structure would replace it.
        if (block.itemSource != null && LayerResultForStructureOnResource(this.type, block.itemSource.item) == StructureLayerResult.Replace)
        {
            block.itemSource.RemoveFromGame(false);
        }
    }

    public static PathPlacementType PlacementType(StructureType type)
    {
        // Roads, foot paths and mine shafts are checked before the path rules, so they always use
        // flexible tiles.
        if (type == StructureType.Road || type == StructureType.FootPath || type == StructureType.MineShaft)
        {
            return PathPlacementType.FlexibleTile;
        }

        // Connectors are checked before pipes because IsPipe does not cover them.
        if (type.IsPipeConnector()) return PathPlacementType.Connector;
        if (Structure.IsPipe(type)) return PathPlacementType.Pipe;

        if (IsPath(type))
        {
            // Paths with a player-specified direction become multi-direction auto paths, conveyor
            // belts single-direction auto paths, and any other path a single-direction block.
            if (UsesSpecifiedPathDirCursor(type)) 
                return PathPlacementType.MultiDirectionAutoPath;
            if (IsConveyorBelt(type)) 
                return PathPlacementType.SingleDirectionAutoPath;

            return PathPlacementType.SingleDirectionBlock;
        }

        if (IsFence(type))
            return PathPlacementType.MultiDirectionBlock;

        if (IsDirectionAgnostic(type))
            return PathPlacementType.NonDirectionalBlock;

        return PathPlacementType.SingleDirectionBlock;
    }

    /// <summary>
    /// Mana consumers, steam connectors and omni connectors can supply a boost.
    /// </summary>
    public static bool CanConnectorSupplyBoost(StructureType t)
    {
        switch (t)
        {
            case StructureType.ManaConsumer:
            case StructureType.SteamConnector:
            case StructureType.OmniConnector:
                return true;
        }

        return false;
    }

    public static bool CanConnectorSupplyFuel(StructureType t)
    {
        return false;
    }

    public override bool ShouldShowActionButtonPanel()
    {     
        // The action panel appears for connectors, logic, labels, planters, mine shafts, and any
        // block that holds an item source.
        return type.IsPipeConnector() || 
            this.logicStructure != null || 
            this is ILabelStructure || 
            IsPlanter(type) || 
            type == StructureType.MineShaft || 
            block.itemSource != null;
    }

    public static bool UsesCollider(StructureType t)
    {
        // Planters never get a collider, and this check comes before the pipe and path rules.
        switch (t)
        {
            case StructureType.FarmTile:
            case StructureType.OmniPlanter:
            case StructureType.TreePlanter:
                return false;
        }

        // Pipes and powered rails keep a collider even though they are path types; other paths do
        // not get one.
        if (IsPipe(t)) return true;
        if (t == StructureType.RailPowered) return true;
        if (IsPath(t)) return false;

        return true;
    }

    public NavPathType navPathTypeCenter => PathTypeForStructure(type);

    public virtual void EvalForOnAgentEntered(ItemConveyor agent)
    {
        // Only active logic reacts when an agent enters.
        if (this.logicStructure != null && this.logicStructure.isActive)
        {
            // Conditions are evaluated once, and the result goes out as 1 or 0 to every
            // OnAgentEntered link.
            bool b = MatchesConditions(agent);
            foreach (var transmission in this.logicStructure.linkedStructures)
            {
                if (transmission.outputFunction == LogicOutputFunction.OnAgentEntered)
                {
                    // Links without a cached target are skipped, so they neither receive a message
                    // nor get an animation.
                    if (transmission.cachedTarget != null)
                    {
                        LogicManager.Push(
                            new LogicMessage(transmission.cachedTarget, transmission.messageType, b ? 1f : 0f)
                        );
                        this.logicStructure.AnimateTransmissionTo(transmission.cachedTarget);
                    }
                }
            }
        }
    }

    /// <summary>
    /// By default every agent matches, so the base class always sends 1.
    /// </summary>
    protected virtual bool MatchesConditions(ItemConveyor agent)
    {
        return true;
    }

    public override bool ShouldShowTab(ActionTabType tabType)
    {
        // Logic tabs need logic, configuration also appears for connectors and labels, and the
        // yield tab additionally needs an item source.
        switch (tabType)
        {
            case ActionTabType.Configuration:
                return logicStructure != null || type.IsPipeConnector() || this is LabelStructure;
            case ActionTabType.LogicConnectionsInbound:
                return logicStructure != null;
            case ActionTabType.LogicConnectionsOutbound:
                return logicStructure != null;
            case ActionTabType.Farming: 
                return IsPlanterOrMineShaft(type);
            case ActionTabType.Yield: 
                return IsPlanterOrMineShaft(type) && block.itemSource != null;
            default:
                return base.ShouldShowTab(tabType);

        }
    }

    public override bool CanPotentiallyBeMoved()
    {
        return true;
    }

    public override ActionTabType DefaultActionTabType()
    {
        // Message boards and sign posts open on their configuration tab.
        if (type == StructureType.MessageBoard || type == StructureType.SignPost)
        {
            return ActionTabType.Configuration;
        }
        return base.DefaultActionTabType();
    }

    protected void AddMeshInstancer(MeshInstancer instancer, int pathFacingDir)
    {
        // A null instancer is ignored. Otherwise pathRenders must already exist before this is
        // called.
        if (instancer == null) return;

        InstanceHandle instanceSetup = new InstanceHandle();

        instanceSetup.AddData(
            instancer,
            block.Position.WorldVector,
            GridData.RadiansForDir(pathFacingDir));

        pathRenders.Add(instanceSetup);
    }

    protected void AddDirectRenderer(DirectRenderer r, Vector3 worldPos, Quaternion rotation)
    {
        // The source is added to pathRenders, registered with the renderer at scale 1, and its
        // render data is then updated.
        var source = new ResourceRenderSource
        {
            renderer = r,
            scale = 1.0f,
            renderPosition = worldPos,
            rotation = rotation
        };

        pathRenders.Add(source);

        source.renderer.AddRenderSource(source);
        source.UpdateRenderData();
    }

    public override Vector3 ArrowTargetPosition()
    {
        // Without a block, both position queries fall back to the base implementation.
        if (block != null) return block.Position.WorldVector;
        return base.ArrowTargetPosition();
    }

    public override Vector3 InstancePosition()
    {
        if (block != null) return block.Position.WorldVector;
        return base.InstancePosition();
    }

    public static StructureCursorType GetCursorType(StructureType t)
    {
        // Pipes are checked first, so they get the pipe cursor even when they can be placed
        // midair.
        if (IsPipe(t))
        {
            return StructureCursorType.Pipe;
        }

        if (CanBePlacedMidair(t))
        {
            return StructureCursorType.Block;
        }

        return StructureCursorType.Default;
    }
}
