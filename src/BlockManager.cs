using System;
using System.Collections.Generic;
using UnityEngine;

using Random = UnityEngine.Random;

/// <summary>
/// The block grid: every block by position, the columns that hold them, the queues of positions
/// whose metadata must be recalculated, the map generation state (seed, settings, resource data)
/// and the creation of blocks and the entities in them. A plain object made by Init.
/// </summary>
public class BlockManager
{
    static private BlockManager instance;

    public static BlockManager Instance { get { return instance; } }

    /// <summary>
    /// Grid rows at or above this are not part of a column's height; overlay rows start at 1000.
    /// </summary>
    public static int maxY = 192;

    /// <summary>
    /// Version of the generation rules a map was made with; saves keep it.
    /// </summary>
    public const int CurrentMapGenLogicVersion = 2;

    public readonly Dictionary<GridPos, Block> blocks = new Dictionary<GridPos, Block>();
    public readonly Dictionary<Coord, BlockColumn> blockColumns = new Dictionary<Coord, BlockColumn>();

    /// <summary>
    /// Packed terrain-plus-structure corner heights by position (see HeightCorners).
    /// </summary>
    public static readonly Dictionary<GridPos, int> combinedCornerHeightCache = new Dictionary<GridPos, int>();

    public static Dictionary<GridPos, Block> Blocks { get { return instance.blocks; } }

    // Map generation
    public readonly Dictionary<ItemType, ResourceGenData> cachedResourceConfig = new Dictionary<ItemType, ResourceGenData>(GameUtility.SharedEqualityComparer);
    public MapGenSettings cachedMapGenSettings;
    public readonly Dictionary<Coord, int> biomeIndexCache = new Dictionary<Coord, int>();
    public int randomSeed;
    public int maxChunkRadius = 4;
    public int mapGenLogicVersion = CurrentMapGenLogicVersion;
    public GridPos baseOrigin;
    public readonly Dictionary<Coord, HiddenBuilding> hiddenBuildings = new Dictionary<Coord, HiddenBuilding>();
    private ResourceGenData globalGenData;
    private static readonly float[] fillCorners = new float[4];
    private static System.Random terrainRandom = new System.Random(0);

    // Queues
    private readonly HashSet<GridPos> metadataQueue = new HashSet<GridPos>();
    private readonly List<GridPos> metadataProcessList = new List<GridPos>();
    private readonly HashSet<Building> metadataRelinkBuildings = new HashSet<Building>();
    public readonly HashSet<GridPos> modifiedPositionQueue = new HashSet<GridPos>();
    public readonly HashSet<GridPos> newlyInvalidChutes = new HashSet<GridPos>();
    public readonly HashSet<WorldEntity> entityAlertQueue = new HashSet<WorldEntity>();
    public readonly HashSet<ItemAgent> agentReassessQueue = new HashSet<ItemAgent>();
    public readonly HashSet<ItemConveyor> agentMappingQueue = new HashSet<ItemConveyor>();

    // Stale flags read by ProcessMetadataQueue
    public bool areAnyMineShaftLinksStale;
    public bool areAnyWaterLinksStale;
    public bool isHouseMarketRoadNetworkPotentiallyStale;
    public bool isHouseMarketRoadNetworkActuallyStale;
    public bool isHouseConsumptionStale;

    private DynamicPool<PooledParticleSystem> speedBoostTrailPool;

    /// <summary>
    /// Made on first use, once the prefab manager exists.
    /// </summary>
    public DynamicPool<PooledParticleSystem> speedBoostTrailParticlePool
    {
        get
        {
            if (speedBoostTrailPool == null && PrefabManager.Instance != null)
            {
                speedBoostTrailPool = new DynamicPool<PooledParticleSystem>(PrefabManager.Instance.speedBoostTrail, 4, PrefabManager.Instance.transform);
            }
            return speedBoostTrailPool;
        }
    }
    private DynamicPool<LogicTransmissionEffect> zapEffectPool;

    public static void Init()
    {
        instance = new BlockManager();
        combinedCornerHeightCache.Clear();
    }

    //
    // Blocks
    //

    public Block GetBlock(GridPos p)
    {
        blocks.TryGetValue(p, out Block b);
        return b;
    }

    public Block GetBlock(int x, int y, int z)
    {
        return GetBlock(new GridPos(x, y, z));
    }

    public static bool TryGetBlock(GridPos p, out Block b)
    {
        return instance.blocks.TryGetValue(p, out b);
    }

    public BlockColumn GetBlockColumn(int x, int z)
    {
        blockColumns.TryGetValue(new Coord(x, z), out BlockColumn column);
        return column;
    }

    public Block CreateEmptyBlock(GridPos p)
    {
        if (blocks.TryGetValue(p, out Block existing))
        {
            return existing;
        }
        Block b = new Block();
        b.Position = p;
        blocks[p] = b;
        Coord c = p.AsCoord;
        if (!blockColumns.TryGetValue(c, out BlockColumn column))
        {
            column = new BlockColumn();
            blockColumns[c] = column;
        }
        column.Register(b, p.y);
        return b;
    }

    /// <summary>
    /// Removes the block from the grid; with removeComponents its entities leave the game first.
    /// </summary>
    public void DestroyBlock(Block b, bool removeComponents)
    {
        if (b == null)
        {
            return;
        }
        if (removeComponents)
        {
            b.RemoveAttachedComponents();
        }
        blocks.Remove(b.Position);
        Coord c = b.Position.AsCoord;
        if (blockColumns.TryGetValue(c, out BlockColumn column))
        {
            column.Remove(b.Position.y);
            if (column.blocks.Count == 0)
            {
                blockColumns.Remove(c);
            }
        }
        combinedCornerHeightCache.Remove(b.Position);
        combinedCornerHeightCache.Remove(b.Position.Up);
    }

    /// <summary>
    /// Every block and entity leaves the game and the chunks are destroyed; generation settings
    /// stay.
    /// </summary>
    public void ClearGridData()
    {
        List<Block> all = new List<Block>(blocks.Values);
        foreach (Block b in all)
        {
            b.RemoveAttachedComponents();
        }
        blocks.Clear();
        blockColumns.Clear();
        combinedCornerHeightCache.Clear();
        metadataQueue.Clear();
        modifiedPositionQueue.Clear();
        newlyInvalidChutes.Clear();
        entityAlertQueue.Clear();
        agentReassessQueue.Clear();
        agentMappingQueue.Clear();
        hiddenBuildings.Clear();
        biomeIndexCache.Clear();
        baseOrigin = GridPos.Zero;
        mapGenLogicVersion = CurrentMapGenLogicVersion;
        areAnyMineShaftLinksStale = false;
        areAnyWaterLinksStale = false;
        isHouseMarketRoadNetworkPotentiallyStale = false;
        isHouseMarketRoadNetworkActuallyStale = false;
        isHouseConsumptionStale = false;
        if (TerrainManager.Instance != null)
        {
            TerrainManager.Instance.Clear();
        }
    }

    public bool InBounds(int x, int z)
    {
        return IsChunkInBounds(TerrainManager.ChunkCoordForGlobal(x, z));
    }

    /// <summary>
    /// A bounded map spans chunks -maxChunkRadius to maxChunkRadius - 1 on each axis.
    /// </summary>
    public bool IsChunkInBounds(Coord chunk)
    {
        if (cachedMapGenSettings != null && cachedMapGenSettings.sizeLimit == MapSizeType.Infinite)
        {
            return true;
        }
        return chunk.x >= -maxChunkRadius && chunk.x < maxChunkRadius && chunk.z >= -maxChunkRadius && chunk.z < maxChunkRadius;
    }

    public static int MaxChunkRadiusForMapSizeType(MapSizeType t)
    {
        switch (t)
        {
            case MapSizeType.ExtremeSmall:
                return 1;
            case MapSizeType.Small:
                return 2;
            case MapSizeType.Medium:
                return 3;
            case MapSizeType.Large:
                return 4;
            case MapSizeType.ExtremeLarge:
                return 6;
            case MapSizeType.Infinite:
                return 8;
            default:
                return 3;
        }
    }

    public static MapSizeType MapSizeTypeForMaxChunkRadius(int radius)
    {
        foreach (MapSizeType t in new[] { MapSizeType.ExtremeSmall, MapSizeType.Small, MapSizeType.Medium, MapSizeType.Large, MapSizeType.ExtremeLarge, MapSizeType.Infinite })
        {
            if (MaxChunkRadiusForMapSizeType(t) >= radius)
            {
                return t;
            }
        }
        return MapSizeType.Infinite;
    }

    //
    // Positions
    //

    public static GridPos ClosestBlockPos(Vector3 v)
    {
        return new GridPos(Mathf.RoundToInt(v.x), Mathf.FloorToInt(v.y * 2f + 0.01f), Mathf.RoundToInt(v.z));
    }

    /// <summary>
    /// The block resting on the terrain of that column.
    /// </summary>
    public static GridPos GetTerrainPos(int x, int z)
    {
        return new GridPos(x, TerrainManager.MinBlockYForGlobalCoord(x, z), z);
    }

    public static bool IsTerrainPos(GridPos p)
    {
        return !p.isOverlay && p.y == TerrainManager.MinBlockYForGlobalCoord(p.x, p.z);
    }

    public Block TopTerrainBlock(int x, int z)
    {
        return GetBlock(GetTerrainPos(x, z));
    }

    public static Vector3 CreateVectorForPos(GridPos p)
    {
        return CreateVectorForPos(p, OffsetType.None);
    }

    /// <summary>
    /// World point of a block for the given placement: its base, its middle, its top, the mean of
    /// the terrain corners under it, or the water surface when the block is under water.
    /// </summary>
    public static Vector3 CreateVectorForPos(GridPos p, OffsetType offsetType)
    {
        Vector3 v = p.WorldVector;
        switch (offsetType)
        {
            case OffsetType.BlockHalf:
                v.y += 0.25f;
                break;
            case OffsetType.BlockMax:
                v.y += 0.5f;
                break;
            case OffsetType.TerrainAverage:
            case OffsetType.TerrainFloat:
            {
                float sum = 0f;
                Coord c = p.AsCoord;
                for (int k = 0; k < 4; k++)
                {
                    sum += TerrainManager.GridHeightForCorner(c, k) * 0.5f;
                }
                float terrainHeight = sum / 4f;
                v.y = offsetType == OffsetType.TerrainFloat ? Mathf.Max(terrainHeight, Data.seaLevel * 0.5f) : terrainHeight;
                break;
            }
            case OffsetType.WaterAligned:
                if (IsUnderwater(p))
                {
                    v.y = Mathf.Max(v.y, Data.seaLevel * 0.5f);
                }
                break;
            case OffsetType.BlockAverage:
            {
                GroundFillData fill = instance.CombinedFillDataForPos(p);
                float sum = 0f;
                for (int k = 0; k < 4; k++)
                {
                    sum += fill.GetGlobalCornerHeight(k);
                }
                v.y = Mathf.Max(v.y, sum / 4f);
                break;
            }
        }
        return v;
    }

    /// <summary>
    /// Ground below sea level.
    /// </summary>
    public static bool IsUnderwater(GridPos p)
    {
        return TerrainManager.MinBlockYForGlobalCoord(p.x, p.z) < Data.seaLevel;
    }

    /// <summary>
    /// A cell in open water: ground below the sea and the cell not above its surface.
    /// </summary>
    public static bool IsWater(GridPos p)
    {
        return !p.isOverlay && IsUnderwater(p) && p.y <= Data.seaLevel;
    }

    public bool IsWaterSupplier(GridPos p)
    {
        if (IsWater(p))
        {
            return true;
        }
        Block b = GetBlock(p);
        return b != null && b.structure != null
            && (b.structure.type == StructureType.WaterDuct || b.structure.type == StructureType.SpringStone);
    }

    /// <summary>
    /// The cell or one of its four sides, at its level or one below, holds water.
    /// </summary>
    public bool IsWaterAdjacent(GridPos p)
    {
        if (IsWaterSupplier(p))
        {
            return true;
        }
        for (int i = 0; i < 4; i++)
        {
            GridPos n = p.Offset(i);
            if (IsWaterSupplier(n) || IsWaterSupplier(n.Down))
            {
                return true;
            }
        }
        return false;
    }

    public bool IsWaterAdjacent(GridPos p, BuildingType buildingType, int facingDir)
    {
        foreach (GridPos foundationPos in new List<GridPos>(Building.FoundationPositions(buildingType, p, facingDir)))
        {
            if (IsWaterAdjacent(foundationPos))
            {
                return true;
            }
        }
        return false;
    }

    //
    // Fill data
    //

    /// <summary>
    /// Terrain plus the structures in the block and the one below.
    /// </summary>
    public GroundFillData CombinedFillDataForPos(GridPos p)
    {
        Block b = GetBlock(p);
        if (b != null)
        {
            return b.GetOrCreateCombinedFillData();
        }
        float[] corners = fillCorners;
        TerrainManager.LoadCornersForPos(p.x, p.z, corners);
        Block below = GetBlock(p.Down);
        if (below != null && below.structure != null)
        {
            float baseHeight = p.Down.y * 0.5f;
            for (int i = 0; i < 4; i++)
            {
                float h = below.structure.NavEdgeHeightForWorldDir(i + 4) + baseHeight;
                if (h > corners[i])
                {
                    corners[i] = h;
                }
            }
        }
        return FillCalculator.FillDataForCorners(corners, p.y * 0.5f);
    }

    /// <summary>
    /// The ground a structure placed in the block would stand on.
    /// </summary>
    public GroundFillData FoundationDataForPos(GridPos p)
    {
        return CombinedFillDataForPos(p);
    }

    //
    // Metadata queues
    //

    public void TryQueueMetadata(GridPos p)
    {
        metadataQueue.Add(p);
    }

    /// <summary>
    /// Queues the position and forgets its cached corner code, so the next read recalculates it.
    /// </summary>
    public void ForceQueueMetadata(GridPos p)
    {
        combinedCornerHeightCache.Remove(p);
        metadataQueue.Add(p);
    }

    public void QueueMetadataForBuilding(Building b)
    {
        HashSet<GridPos> positions = GameUtility.GetFreshGridPosSet();
        Building.GetOccupyingPositions(b.type, b.block.Position, b.facingDir, positions);
        positions.Add(b.block.Position);
        foreach (GridPos p in positions)
        {
            ForceQueueMetadata(p);
            for (int i = 0; i < 4; i++)
            {
                TryQueueMetadata(p.Offset(i));
            }
        }
    }

    /// <summary>
    /// Recalculates every queued block and its nav data, then the networks the changes marked
    /// stale and the entity alerts.
    /// </summary>
    public void ProcessMetadataQueue()
    {
        int guard = 0;
        while (metadataQueue.Count > 0 && guard++ < 8)
        {
            metadataProcessList.Clear();
            metadataProcessList.AddRange(metadataQueue);
            metadataQueue.Clear();
            foreach (GridPos p in metadataProcessList)
            {
                combinedCornerHeightCache.Remove(p);
                Block b = GetBlock(p);
                b?.CalcLocalMetadata();
            }
            foreach (GridPos p in metadataProcessList)
            {
                NavManager.Instance.UpdateLocalNavDataAtPosition(p);
            }
            foreach (GridPos p in metadataProcessList)
            {
                RecalcNavNeighborsAround(p);
            }
            metadataRelinkBuildings.Clear();
            foreach (GridPos p in metadataProcessList)
            {
                Block b = GetBlock(p);
                b?.CalcPathConnectionsAndDisplay();
                // A building with a changed block in or beside its footprint (such as a pipe or
                // connector built or removed next to it) links its nearby positions again, once.
                for (int i = -1; i < 4; i++)
                {
                    Building occupant = GetBlock(i < 0 ? p : p.Offset(i))?.obstructingBuilding;
                    if (occupant != null && !occupant.isBeingRemoved)
                    {
                        metadataRelinkBuildings.Add(occupant);
                    }
                }
            }
            foreach (Building building in metadataRelinkBuildings)
            {
                building.CalcAllLinkedPositions();
                // Houses, markets and bases then need their road links redone.
                if (building is House || building is Market || building is Base)
                {
                    isHouseMarketRoadNetworkActuallyStale = true;
                }
            }
        }
        ProcessNavUpdateQueue();
        ProcessStaleNetworks();
    }

    /// <summary>
    /// A node made anew at a position (a path built on the ground) is linked by the nodes beside
    /// it, those above and below it and those a height step away, instead of the node it replaced.
    /// </summary>
    void RecalcNavNeighborsAround(GridPos p)
    {
        NavData node = NavManager.GetNode(p);
        node?.CalcOrCreateMatchingNeighborsIfNecessary();
        foreach (int dir in GridData.faceDirections)
        {
            NavManager.GetNode(p.Offset(dir))?.CalcOrCreateMatchingNeighborsIfNecessary();
        }
        if (node?.navMetadata?.navNeighbors != null)
        {
            foreach (NavData neighbor in node.navMetadata.navNeighbors)
            {
                neighbor?.CalcOrCreateMatchingNeighborsIfNecessary();
            }
        }
    }

    /// <summary>
    /// Nav data for positions changed outside the metadata pass.
    /// </summary>
    public void ProcessNavUpdateQueue()
    {
        if (modifiedPositionQueue.Count > 0)
        {
            List<GridPos> positions = new List<GridPos>(modifiedPositionQueue);
            modifiedPositionQueue.Clear();
            foreach (GridPos p in positions)
            {
                NavManager.Instance.UpdateLocalNavDataAtPosition(p);
            }
        }
        if (newlyInvalidChutes.Count > 0)
        {
            List<GridPos> chutes = new List<GridPos>(newlyInvalidChutes);
            newlyInvalidChutes.Clear();
            foreach (GridPos p in chutes)
            {
                TryQueueMetadata(p);
                NavManager.Instance.UpdateLocalNavDataAtPosition(p);
            }
        }
        if (agentReassessQueue.Count > 0)
        {
            List<ItemAgent> agents = new List<ItemAgent>(agentReassessQueue);
            agentReassessQueue.Clear();
            foreach (ItemAgent agent in agents)
            {
                agent.QueueBehaviorRecalc(0f);
            }
        }
    }

    private void ProcessStaleNetworks()
    {
        if (GameManager.isLoading)
        {
            return;
        }
        if (areAnyMineShaftLinksStale)
        {
            BuildingManager.ScanStaleMiningNetworks(false);
        }
        if (areAnyWaterLinksStale)
        {
            // A water pipe or connector was built or removed: whatever draws water links again.
            areAnyWaterLinksStale = false;
            foreach (HashSet<Building> group in BuildingManager.Instance.buildings.dictionary.Values)
            {
                foreach (Building b in group)
                {
                    if (Building.CanConnectToWater(b.type) && !b.isBeingRemoved)
                    {
                        b.CalcAllLinkedPositions();
                        entityAlertQueue.Add(b);
                    }
                }
            }
        }
        if (isHouseMarketRoadNetworkPotentiallyStale)
        {
            // A road was built or removed: every reach along roads may have changed with it.
            MarkHouseMarketReachStale();
        }
        if (isHouseMarketRoadNetworkPotentiallyStale || isHouseMarketRoadNetworkActuallyStale)
        {
            BuildingManager.CalcAllHouseMarketLinks(isHouseMarketRoadNetworkActuallyStale);
            isHouseMarketRoadNetworkPotentiallyStale = false;
            isHouseMarketRoadNetworkActuallyStale = false;
            isHouseConsumptionStale = true;
        }
        if (isHouseConsumptionStale)
        {
            BuildingManager.ScanHouseConsumption();
        }
        if (entityAlertQueue.Count > 0)
        {
            List<WorldEntity> entities = new List<WorldEntity>(entityAlertQueue);
            entityAlertQueue.Clear();
            foreach (WorldEntity e in entities)
            {
                if (!e.isBeingRemoved)
                {
                    e.CalcEntityAlertState();
                }
            }
        }
    }

    void MarkHouseMarketReachStale()
    {
        foreach (Base b in BuildingManager.Instance.cachedBases)
        {
            b.isCachedNetworkStale = true;
        }
        foreach (Market m in BuildingManager.Instance.cachedMarkets)
        {
            m.isCachedNetworkStale = true;
        }
        foreach (House h in BuildingManager.Instance.cachedHouses)
        {
            h.isCachedNetworkStale = true;
        }
        isHouseMarketRoadNetworkActuallyStale = true;
    }

    /// <summary>
    /// Conveyors whose node may have been replaced move onto the node that now holds their place.
    /// </summary>
    public void ProcessAgentMappingQueue()
    {
        if (agentMappingQueue.Count == 0)
        {
            return;
        }
        List<ItemConveyor> conveyors = new List<ItemConveyor>(agentMappingQueue);
        agentMappingQueue.Clear();
        foreach (ItemConveyor conveyor in conveyors)
        {
            NavData alt = conveyor.occupiedNode?.AltNode();
            if (alt != null)
            {
                conveyor.TransitionToOccupiedNode(alt);
            }
        }
    }

    /// <summary>
    /// After a map is made or loaded: every block's metadata, then all nav data.
    /// </summary>
    public void CalculateAllMetadataAndMeshes()
    {
        combinedCornerHeightCache.Clear();
        foreach (KeyValuePair<Coord, BlockColumn> kv in blockColumns)
        {
            kv.Value.CalcColumnMetadata();
        }
        foreach (KeyValuePair<GridPos, Block> kv in blocks)
        {
            kv.Value.CalcLocalMetadata();
        }
        NavManager.Instance.ScanAll();
        foreach (KeyValuePair<GridPos, Block> kv in blocks)
        {
            kv.Value.CalcPathConnectionsAndDisplay();
        }
        metadataQueue.Clear();
    }

    public static void LinkNodeToBlock(Block b, NavData d)
    {
        if (d == null)
        {
            return;
        }
        d.parentBlock = b;
        if (b == null)
        {
            return;
        }
        if (b.pathStructure != null)
        {
            b.pathStructure.cachedNavNode = d;
        }
        if (b.structure != null)
        {
            b.structure.cachedNavNode = d;
        }
        if (b.overlayStructure != null)
        {
            b.overlayStructure.cachedNavNode = d;
        }
    }

    /// <summary>
    /// Chute end points are rescanned once blocks are restored.
    /// </summary>
    public void ScanAllChutes()
    {
        HashSet<Structure> chutes = BuildingManager.Instance.structures.GetList(StructureType.Chute);
        if (chutes == null)
        {
            return;
        }
        foreach (Structure s in chutes)
        {
            s.ScanConnections();
        }
    }

    public void ScanAllOverlayConnections()
    {
        foreach (KeyValuePair<GridPos, Block> kv in blocks)
        {
            Structure overlay = kv.Value.overlayStructure;
            if (overlay != null)
            {
                overlay.ScanConnections();
                overlay.CalcNeighborPathConnections();
            }
        }
    }

    //
    // Buildings
    //

    public static Building HighestBuilding(GridPos p)
    {
        BlockColumn column = instance.GetBlockColumn(p.x, p.z);
        if (column == null)
        {
            return null;
        }
        Building result = null;
        int bestY = int.MinValue;
        foreach (KeyValuePair<int, Block> kv in column.blocks)
        {
            Building b = kv.Value.GetBuilding();
            if (b != null && kv.Key > bestY && kv.Key < 1000)
            {
                bestY = kv.Key;
                result = b;
            }
        }
        return result;
    }

    /// <summary>
    /// With requireOrigin only the block a building stands on counts; otherwise any cell it covers.
    /// </summary>
    public Building TryGetBuilding(GridPos p, bool requireOrigin)
    {
        Block b = GetBlock(p);
        if (b == null)
        {
            return null;
        }
        return requireOrigin ? b.building : b.GetBuilding();
    }

    /// <summary>
    /// Terrain that rules out a building tile: open water for buildings that cannot float, and
    /// terrain that is not owned.
    /// </summary>
    public static InvalidReason BuildResultTerrainTest(BuildingType buildingType, GridPos p)
    {
        if (!TerrainManager.HasPurchased(p.x, p.z))
        {
            return InvalidReason.TerrainNotPurchasedYet;
        }
        if (IsWater(p) && !Building.CanFloatOnWater(buildingType))
        {
            return InvalidReason.TargetBlockedByWater;
        }
        if (p.y < TerrainManager.MinBlockYForGlobalCoord(p.x, p.z))
        {
            return InvalidReason.UndergroundTerrain;
        }
        return InvalidReason.None;
    }

    public Building CreateBuilding(BuildingType type, GridPos p, int facingDir, int targetID)
    {
        Block block = CreateEmptyBlock(p);
        Building building = NewBuildingForType(type);
        GameObject prefab = Building.PrefabForBuilding(type);
        GameObject buildingObject = prefab != null
            ? UnityEngine.Object.Instantiate(prefab, p.WorldVector, GridData.RotationForDir(facingDir))
            : new GameObject(type.ToString());
        buildingObject.transform.position = p.WorldVector;
        buildingObject.transform.rotation = GridData.RotationForDir(facingDir);
        LinkEntity(buildingObject, building);
        building.block = block;
        building.facingDir = facingDir;
        building.AwakeEntity();
        building.LoadDef(type);
        block.building = building;
        building.LoadObstructingPositions();
        building.CalcAccessPoints();
        TargetManager.Add(building, targetID);
        BuildingManager.Instance.AddBuilding(building);
        QueueMetadataForBuilding(building);
        return building;
    }

    public Building CreateBuildingFromCursor(BuildingType type, GridPos p, int facingDir)
    {
        Building building = CreateBuilding(type, p, facingDir, TargetManager.GetNextID());
        // A loaded building restores its slots from its data; a new one gets its type's fixed slots.
        building.LoadFixedItemSlots();
        building.PerformCreateFromCursor(type);
        // Placed whole, not as a construction site: the player has it now (counts, the first base's
        // workers and starting goods), as a pasted building does. Its ground is walkable first, so
        // the first base's workers find their places.
        ProcessMetadataQueue();
        GameManager.Instance.OnPlayerCreatedBuilding(building);
        return building;
    }

    /// <summary>
    /// The class each building type is made as.
    /// </summary>
    private static Building NewBuildingForType(BuildingType type)
    {
        switch (type)
        {
            case BuildingType.Base:
                return new Base();
            case BuildingType.Mine:
                return new Mine();
            case BuildingType.Incinerator:
                return new Incinerator();
            case BuildingType.OmniTemple:
                return new OmniTemple();
            case BuildingType.PowerGear:
                return new PowerGear();
        }
        if (Building.IsHouse(type))
        {
            return new House();
        }
        if (Crafting.marketTypes.Contains(type))
        {
            return new Market();
        }
        return new Building();
    }

    /// <summary>
    /// Places the starting base at the nearest spot to the base origin where it is valid.
    /// </summary>
    public void SpawnInitialBase()
    {
        Coord origin = baseOrigin.AsCoord;
        foreach (Coord offset in GameUtility.ExpandingCoordList(0, 24))
        {
            int x = origin.x + offset.x;
            int z = origin.z + offset.z;
            GridPos p = GetTerrainPos(x, z);
            if (BlockValidator.CalcValidityBuilding(BuildingType.Base, p, 0) == InvalidReason.None)
            {
                baseOrigin = p;
                Building b = CreateBuildingFromCursor(BuildingType.Base, p, 0);
                ProcessMetadataQueue();
                PlayTargetingParticles(b, 0f);
                return;
            }
        }
        Debug.LogWarning("No valid position found for the initial base near " + origin);
    }

    //
    // Structures
    //

    public Structure CreateStructure(StructureType type, GridPos p, int facingDir, int targetID)
    {
        Block block = CreateEmptyBlock(p);
        Structure structure = NewStructureForType(type);
        GameObject prefab = null;
        if (Data.Instance.defaultStructureDefs.TryGetValue(type, out ScriptableStructureDef def))
        {
            prefab = def.prefab;
        }
        GameObject structureObject = prefab != null
            ? UnityEngine.Object.Instantiate(prefab, p.WorldVector, GridData.RotationForDir(facingDir))
            : new GameObject(type.ToString());
        structureObject.transform.position = p.WorldVector;
        structureObject.transform.rotation = GridData.RotationForDir(facingDir);
        LinkEntity(structureObject, structure);
        structure.block = block;
        structure.facingDir = facingDir;
        structure.AwakeEntity();
        structure.LoadDef(type);
        structure.CalcOverlayLayer();
        switch (Structure.GetCategory(type))
        {
            case StructureCategory.Overlay:
                block.overlayStructure = structure;
                break;
            case StructureCategory.Path or StructureCategory.Pipe when structure is AgentPath path:
                block.pathStructure = path;
                break;
            default:
                block.structure = structure;
                break;
        }
        // int.MaxValue asks for a fresh id.
        if (targetID == int.MaxValue)
        {
            TargetManager.Add(structure);
        }
        else
        {
            TargetManager.Add(structure, targetID);
        }
        BuildingManager.Instance.AddStructure(structure);
        areAnyWaterLinksStale |= Structure.OverlayLayerForStructure(type) == StructureOverlayLayer.Water;
        ForceQueueMetadata(p);
        ForceQueueMetadata(p.Up);
        for (int i = 0; i < 4; i++)
        {
            TryQueueMetadata(p.Offset(i));
        }
        return structure;
    }

    /// <summary>
    /// The class each structure type is made as: planters, paths of each kind, pipes and their
    /// connectors, logic blocks, sensors, conveyor pieces and signs; plain Structure otherwise.
    /// </summary>
    private static Structure NewStructureForType(StructureType type)
    {
        switch (type)
        {
            case StructureType.FarmTile:
                return new FarmTile();
            case StructureType.TreePlanter:
                return new TreePlanter();
            case StructureType.MineShaft:
                return new MineShaft();
            case StructureType.PathGate:
                return new PathGate();
            case StructureType.Grabber:
                return new Grabber();
            case StructureType.Chute:
                return new Chute();
            case StructureType.RailPowered:
                return new PoweredRail();
            case StructureType.ManaPipe:
                return new ManaPipe();
            case StructureType.SteamPipe:
                return new SteamPipe();
            case StructureType.ManaConsumer:
                return new ManaTransmitterStructure();
            case StructureType.LogicGate:
            case StructureType.LogicFunctionInverter:
                return new LogicGate();
            case StructureType.LogicLamp:
                return new LogicLamp();
            case StructureType.LogicFunctionCounter:
                return new LogicFunctionCounter();
            case StructureType.LogicFunctionGate:
                return new LogicFunctionGate();
            case StructureType.LogicFunctionMath:
                return new LogicFunctionMath();
            case StructureType.LogicFunctionNumber:
                return new LogicFunctionNumber();
            case StructureType.LogicFunctionTimer:
                return new LogicFunctionTimer();
            case StructureType.LogicFunctionIf:
            case StructureType.LogicFunctionSet:
            case StructureType.LogicFunctionDelta:
            case StructureType.LogicFunctionPusher:
            case StructureType.PlayerToggleSensor:
                return new LogicBlockEntity();
            case StructureType.InventorySensor:
                return new InventorySensor();
            case StructureType.AgentTrigger:
                return new AgentTrigger();
            case StructureType.WaterSensor:
                return new SensorStructure();
            case StructureType.Splitter:
                return new Splitter();
            case StructureType.Merger:
                return new Merger();
            case StructureType.PrioritySorter:
                return new PrioritySorter();
            case StructureType.Sorter:
            case StructureType.Pusher:
            case StructureType.Filter:
            case StructureType.Blocker:
                return new PathLogicStructure();
            case StructureType.SignPost:
            case StructureType.MessageBoard:
                return new LabelStructure();
        }
        if (type.IsRailStop())
        {
            return new RailStop();
        }
        if (type.IsRail())
        {
            return new Rail();
        }
        if (type.IsPipeConnector())
        {
            return new PipeTransmitterStructure();
        }
        if (Structure.IsPipe(type))
        {
            return new PipePath();
        }
        if (Structure.IsConveyorBelt(type))
        {
            return new ConveyorBelt();
        }
        if (Structure.IsFence(type))
        {
            return new MultiPathCardinal();
        }
        if (Structure.IsPath(type))
        {
            return new AgentPath();
        }
        return new Structure();
    }

    /// <summary>
    /// A structure the cursor adds next to its main one; the existing one of the same type is
    /// kept.
    /// </summary>
    public Structure CreateSecondaryStructure(StructureType type, GridPos p, int facingDir)
    {
        Block b = GetBlock(p);
        if (b != null)
        {
            Structure existing = b.GetStructure(Structure.GetCategory(type));
            if (existing != null)
            {
                return existing.type == type ? existing : null;
            }
        }
        Structure s = CreateStructure(type, p, facingDir, int.MaxValue);
        s.PerformCreateFromCursor(type);
        return s;
    }

    /// <summary>
    /// Places, replaces or updates the structure a planner item describes, by its layer result. An
    /// update takes the item's facing and path segments; an append adds its segments to the
    /// existing ones.
    /// </summary>
    public Structure CreateStructureFromCursor(PathPlannerItem item)
    {
        Block b = GetBlock(item.position);
        Structure existing = b?.GetStructure(Structure.GetCategory(item.type));
        switch (item.layerResult)
        {
            case StructureLayerResult.Block:
            case StructureLayerResult.Ignore:
                return existing;
            case StructureLayerResult.Update:
            case StructureLayerResult.Append:
                if (existing != null && existing.type == item.type)
                {
                    bool isAppend = item.layerResult == StructureLayerResult.Append;
                    bool hasPaths = ApplyPlannerPaths(existing, item, isAppend);
                    if (!isAppend && !hasPaths)
                    {
                        existing.facingDir = item.facingDir;
                    }
                    ForceQueueMetadata(item.position);
                    existing.UpdatePathRenders();
                    return existing;
                }
                break;
            case StructureLayerResult.Replace:
                if (existing != null)
                {
                    existing.RemoveFromGame(true);
                }
                break;
        }
        Structure s = CreateStructure(item.type, item.position, item.facingDir, int.MaxValue);
        ApplyPlannerPaths(s, item, false);
        s.PerformCreateFromCursor(item.type);
        return s;
    }

    /// <summary>
    /// Gives path pieces the item's segment bits; false for structures without segments or an item
    /// without bits.
    /// </summary>
    private static bool ApplyPlannerPaths(Structure s, PathPlannerItem item, bool isAppend)
    {
        if (item.includedPaths == 0)
        {
            return false;
        }
        if (s is MultiPathRoot multiPath)
        {
            multiPath.includedPaths = isAppend ? multiPath.includedPaths | item.includedPaths : item.includedPaths;
            return true;
        }
        if (s is PipePath pipe)
        {
            pipe.includedPaths = isAppend ? pipe.includedPaths | item.includedPaths : item.includedPaths;
            return true;
        }
        return false;
    }

    public void CreateStructurePathFromCursor(List<PathPlannerItem> items)
    {
        foreach (PathPlannerItem item in items)
        {
            if (item.invalidReason != InvalidReason.None)
            {
                continue;
            }
            CreateStructureFromCursor(item);
            GameManager.Instance.tutorialManager.OnCreatedStructure(item.type);
        }
        ProcessMetadataQueue();
        ProcessAgentMappingQueue();
    }

    /// <summary>
    /// Moves a structure to another block, clearing its old slot.
    /// </summary>
    public void MoveStructureToBlock(Structure s, GridPos p)
    {
        Block oldBlock = s.block;
        StructureCategory category = Structure.GetCategory(s.type);
        if (oldBlock != null)
        {
            if (oldBlock.structure == s)
            {
                oldBlock.structure = null;
            }
            if (oldBlock.overlayStructure == s)
            {
                oldBlock.overlayStructure = null;
            }
            if (oldBlock.pathStructure == s)
            {
                oldBlock.pathStructure = null;
            }
            ForceQueueMetadata(oldBlock.Position);
            if (oldBlock.IsEmpty())
            {
                DestroyBlock(oldBlock, false);
            }
        }
        Block newBlock = CreateEmptyBlock(p);
        s.block = newBlock;
        if (category == StructureCategory.Overlay || p.isOverlay)
        {
            newBlock.overlayStructure = s;
        }
        else if ((category == StructureCategory.Path || category == StructureCategory.Pipe) && s is AgentPath path)
        {
            newBlock.pathStructure = path;
        }
        else
        {
            newBlock.structure = s;
        }
        s.CalcOverlayLayer();
        if (s.gameObject != null)
        {
            s.transform.position = p.WorldVector;
        }
        ForceQueueMetadata(p);
    }

    /// <summary>
    /// After terrain under a structure was reshaped, a structure left floating or buried is moved
    /// onto the new ground of its column.
    /// </summary>
    public void TestRepositionTerrainStructure(GridPos p)
    {
        int terrainY = TerrainManager.MinBlockYForGlobalCoord(p.x, p.z);
        if (p.y == terrainY)
        {
            return;
        }
        Block b = GetBlock(p);
        if (b == null || b.structure == null || b.building != null || b.obstructingBuilding != null)
        {
            return;
        }
        GridPos target = p.WithGridHeight(terrainY);
        Block targetBlock = GetBlock(target);
        if (targetBlock != null && targetBlock.HasAnyGameEntity())
        {
            return;
        }
        MoveStructureToBlock(b.structure, target);
        b.structure?.OnWorldPositionChanged();
    }

    /// <summary>
    /// The building in front of a structure that it would feed or take from.
    /// </summary>
    public WorldEntity LinkedBuildingForStructure(StructureType type, GridPos p, int dir)
    {
        if (dir < 0 || dir > 3)
        {
            return null;
        }
        Block b = GetBlock(p.Offset(dir));
        return b?.GetBuilding();
    }

    /// <summary>
    /// A support under the low end of a chute or belt that steps down heightDif grid levels, when
    /// nothing holds that end up yet.
    /// </summary>
    public AdditionalStructure CalcAutoConnector(StructureType type, GridPos p, int dir, bool requireEmpty, int heightDif)
    {
        if (dir < 0 || dir > 3)
        {
            return null;
        }
        GridPos connectorPos = p.Offset(dir);
        if (heightDif > 0)
        {
            connectorPos = connectorPos.WithGridHeight(p.y - heightDif);
        }
        if (!TerrainManager.HasPurchased(connectorPos.x, connectorPos.z))
        {
            return null;
        }
        Block existing = GetBlock(connectorPos);
        if (requireEmpty && existing != null && existing.HasAnyGameEntity())
        {
            return null;
        }
        GroundFillData fill = CombinedFillDataForPos(connectorPos);
        if (Block.IsBaseFillState(fill.fillState) || connectorPos.y <= TerrainManager.MinBlockYForGlobalCoord(connectorPos.x, connectorPos.z))
        {
            return null;
        }
        StructureType supportType = heightDif == 1 ? StructureType.SupportHalf : StructureType.Support;
        return new AdditionalStructure(supportType, connectorPos.Down, dir);
    }

    /// <summary>
    /// The access type of a building entrance at the position, with its facing; None and -1 when
    /// there is none.
    /// </summary>
    public AccessType DefaultAccessForPos(StructureType type, GridPos p, out int direction)
    {
        AccessPoint access = NavManager.Instance.GetAccessPoint(p);
        if (access != null)
        {
            direction = access.worldFacingDir;
            return access.accessType;
        }
        direction = -1;
        return AccessType.None;
    }

    //
    // Item sources and farming
    //

    /// <summary>
    /// targetID int.MaxValue asks for a fresh id.
    /// </summary>
    public ItemSource CreateItemSource(ItemType item, GridPos p, bool isGrown, int targetID)
    {
        Block block = CreateEmptyBlock(p);
        ItemSource source;
        if (item == ItemType.Fish)
        {
            source = new ItemSourceFish(item);
            // Fish refill each frame through BuildingManager, which drops them again on removal.
            BuildingManager.Instance.fishItemSources.Add((ItemSourceFish)source);
        }
        else if (p.isOverlay)
        {
            source = new ItemSourceUnderground(item);
        }
        else
        {
            source = new ItemSource();
        }
        GameObject sourceObject = new GameObject(item.ToString());
        sourceObject.transform.position = p.WorldVector;
        LinkEntity(sourceObject, source);
        source.item = item;
        source.block = block;
        source.AwakeEntity();
        source.growProgress = isGrown ? 1f : 0f;
        block.itemSource = source;
        source.ConfigureForPosition();
        if (targetID == int.MaxValue)
        {
            TargetManager.Add(source);
        }
        else
        {
            TargetManager.Add(source, targetID);
        }
        if (isGrown)
        {
            source.CompleteGrowth();
        }
        else
        {
            source.CalcGrowthState();
        }
        if (!GameManager.isLoading)
        {
            source.CreateRandomRender();
        }
        TryQueueMetadata(p);
        return source;
    }

    public ItemSource CreateFullyGrownItemSource(ItemType item, GridPos p)
    {
        return CreateItemSource(item, p, true, int.MaxValue);
    }

    public ItemSource CreateUngrownItemSource(ItemType item, GridPos p)
    {
        return CreateItemSource(item, p, false, int.MaxValue);
    }

    /// <summary>
    /// An ore under the terrain, on the mining layer of its column.
    /// </summary>
    public ItemSource CreateMiningResource(ItemType item, GridPos p)
    {
        GridPos miningPos = p.isOverlay ? p : p.OverlayLayerPos(StructureOverlayLayer.Mining);
        TerrainContainer container = TerrainManager.GetContainerForGlobalCoord(p.x, p.z);
        if (container != null)
        {
            container.miningMap[container.GetLocalCoord(p.AsCoord)] = item;
        }
        return CreateItemSource(item, miningPos, true, int.MaxValue);
    }

    /// <summary>
    /// What a resource of the given type would yield at the position, with every bonus the spot
    /// gives.
    /// </summary>
    public FarmingAssessment GetFarmAssessment(ItemType item, GridPos p)
    {
        FarmingAssessment a = new FarmingAssessment();
        a.itemType = item;
        a.isUnderground = p.isOverlay;
        Block b = GetBlock(p);
        Structure s = b?.structure;
        FarmTile farmTile = s as FarmTile;
        a.farmTile = farmTile != null;
        a.treePlanter = s != null && s.type == StructureType.TreePlanter;
        a.water = farmTile != null ? farmTile.waterState || farmTile.isWaterAdjacent : IsWaterAdjacent(p);
        a.fertilizer = farmTile != null && farmTile.fertilizerState;
        a.pickaxe = b != null && b.itemSource is ItemSourceUnderground underground && underground.pickaxeState;
        a.terrainType = TerrainManager.DerivedResourceTerrainForLocalCoord(p.x, p.z);
        a.terrainCompatibility = a.isUnderground || Item.IsTerrainCompatibile(a.terrainType, item);
        (ItemType affinityItem, int affinityValue) = TerrainManager.AffinityProgressForGlobalCoord(p.x, p.z);
        a.affinityItem = affinityItem;
        a.affinityValue = affinityValue;
        // Affinity growth is per mille.
        a.affinityPercent = Mathf.Clamp01(affinityValue / 1000f);
        a.CalcMetadata();
        return a;
    }

    /// <summary>
    /// Water and fertilizer go onto farm tiles, a pickaxe into the block's deposit, with or
    /// without a structure on it.
    /// </summary>
    public static bool TryApplyFarmingAction(Block block, FarmingAction action)
    {
        bool applied = false;
        if (action == FarmingAction.ApplyPickaxe)
        {
            if (block.itemSource is ItemSourceUnderground underground && underground.pickaxeSlot != null && !underground.pickaxeState)
            {
                underground.ApplyPickaxe();
                applied = true;
            }
        }
        else if (block.structure is FarmTile farmTile)
        {
            applied = farmTile.ApplyFarmingAction(action);
        }
        if (applied)
        {
            instance.TryQueueMetadata(block.Position);
        }
        return applied;
    }

    //
    // Map generation
    //

    public static int GetRandomTerrainSeed()
    {
        return terrainRandom.Next(0, int.MaxValue);
    }

    /// <summary>
    /// Seeds the terrain random source; 0 picks a fresh seed.
    /// </summary>
    public void InitializeRandomSeed(int seed)
    {
        if (seed == 0)
        {
            seed = Random.Range(1, int.MaxValue);
        }
        randomSeed = seed;
        terrainRandom = new System.Random(seed);
    }

    /// <summary>
    /// Forgets the settings and generation data of the last map.
    /// </summary>
    public void ClearTerrainGeneratorProperties()
    {
        cachedMapGenSettings = null;
        cachedResourceConfig.Clear();
        biomeIndexCache.Clear();
        globalGenData = null;
    }

    /// <summary>
    /// Takes a copy of the game's map settings for generation, so later menu edits do not change
    /// the map being made.
    /// </summary>
    public void ApplyTerrainGeneratorParameters()
    {
        MapGenSettings source = GameManager.Instance.mapGenSettings;
        MapGenSettings copy = new MapGenSettings(source.id);
        copy.LoadFromData(source);
        copy.primaryBiomeIndex = source.primaryBiomeIndex;
        copy.CacheCalculations();
        cachedMapGenSettings = copy;
    }

    /// <summary>
    /// Seeds the biomes from the chosen seed and builds every chunk of the map as a blank preview.
    /// </summary>
    public void RandomizeAndBuildTerrain(MapGenSettings settings)
    {
        InitializeRandomSeed(GameManager.Instance.specifiedRandomSeed);
        GameManager.Instance.specifiedRandomSeed = randomSeed;
        if (settings.primaryBiome?.genFunction != null)
        {
            settings.primaryBiome.genFunction.InitializeFromMasterSeed();
        }
        foreach (Biome biome in settings.availableBiomes)
        {
            biome.genFunction?.InitializeFromMasterSeed();
        }
        settings.CacheCalculations();
        maxChunkRadius = MaxChunkRadiusForMapSizeType(settings.sizeLimit);
        mapGenLogicVersion = CurrentMapGenLogicVersion;
        ApplyTerrainGeneratorParameters();
        baseOrigin = GridPos.Zero;

        int buildRadius = settings.sizeLimit == MapSizeType.Infinite ? 4 : maxChunkRadius;
        // With temples on, the four temples wait each in a chunk of its own quarter of the map. The
        // four chunks around the origin, where the base starts, are left clear.
        List<Coord> templeChunks = new List<Coord>();
        if (settings.spawnTemples == SpawnTempleSetting.On)
        {
            for (int i = 0; i < 4; i++)
            {
                int x = terrainRandom.Next(1, buildRadius);
                int z = terrainRandom.Next(1, buildRadius);
                templeChunks.Add(new Coord(i % 2 == 0 ? x : -1 - x, i < 2 ? z : -1 - z));
            }
        }
        int size = TerrainManager.terrainSize;
        for (int x = -buildRadius; x < buildRadius; x++)
        {
            for (int z = -buildRadius; z < buildRadius; z++)
            {
                TerrainContainer container = TerrainManager.Instance.Create(new Coord(x, z), true);
                container.GenerateHeightmap(cachedMapGenSettings);
                container.AssignState(TerrainDisplayType.PreviewBlank);
                // A chunk holds its temple, or a trading post at the chance set per chunk, hidden
                // until the chunk is owned.
                Coord column = container.GetGlobalCoord(terrainRandom.Next(size / 4, size * 3 / 4), terrainRandom.Next(size / 4, size * 3 / 4));
                int temple = templeChunks.IndexOf(container.coord);
                if (temple >= 0)
                {
                    hiddenBuildings[column] = new HiddenBuilding(BuildingType.FireTemple + temple);
                }
                else if ((x < -1 || x > 0 || z < -1 || z > 0) && terrainRandom.Next(0, 100) < settings.tradingPostProbabilityPerChunk)
                {
                    hiddenBuildings[column] = new HiddenBuilding(BuildingType.TradingPost);
                }
            }
        }
        baseOrigin = GetTerrainPos(0, 0);
    }

    /// <summary>
    /// Hidden buildings on owned chunks are placed, each at the nearest valid spot to its column
    /// (as far as the initial base looks), with the recipes they were given or their defaults.
    /// They belong to no player: trading posts are locked, temples as GameManager.areTemplesLocked
    /// says. One with no valid spot is dropped.
    /// </summary>
    public void RevealHiddenBuildings()
    {
        foreach (KeyValuePair<Coord, HiddenBuilding> kv in new List<KeyValuePair<Coord, HiddenBuilding>>(hiddenBuildings))
        {
            if (!TerrainManager.HasPurchased(kv.Key.x, kv.Key.z))
            {
                continue;
            }
            hiddenBuildings.Remove(kv.Key);
            foreach (Coord offset in GameUtility.ExpandingCoordList(0, 24))
            {
                GridPos p = GetTerrainPos(kv.Key.x + offset.x, kv.Key.z + offset.z);
                if (BlockValidator.CalcValidityBuilding(kv.Value.type, p, 0) != InvalidReason.None)
                {
                    continue;
                }
                Building b = CreateBuilding(kv.Value.type, p, 0, TargetManager.GetNextID());
                b.LoadFixedItemSlots();
                b.isLocked = kv.Value.type == BuildingType.TradingPost || GameManager.areTemplesLocked;
                if (kv.Value.initialRecipes == null)
                {
                    b.SelectDefaultRecipes();
                }
                else
                {
                    foreach (RecipeType recipe in kv.Value.initialRecipes)
                    {
                        b.SetActiveRecipe(recipe, true);
                    }
                }
                ProcessMetadataQueue();
                break;
            }
        }
    }

    /// <summary>
    /// Regenerates every chunk from the cached settings after the biome editor changed them; the
    /// edited biome, put as primary, is shown alone over the whole map.
    /// </summary>
    public void RebuildSingleBiome()
    {
        cachedMapGenSettings.availableBiomes.Clear();
        cachedMapGenSettings.CacheCalculations();
        foreach (KeyValuePair<Coord, TerrainContainer> kv in TerrainManager.Instance.terrainDictionary)
        {
            kv.Value.GenerateHeightmap(cachedMapGenSettings);
            kv.Value.CalculateProceduralGrass();
        }
        combinedCornerHeightCache.Clear();
    }

    /// <summary>
    /// Items with a default definition but no generation data get it, with offsets from the seed.
    /// </summary>
    public void AddMissingGenData()
    {
        if (Data.Instance.resourceConfigurations == null || Data.Instance.resourceConfigurations.Count == 0)
        {
            return;
        }
        System.Random seeded = RepeatableRandom.SeededInstance(randomSeed);
        foreach (KeyValuePair<ItemType, ResourceGenDef> kv in Data.Instance.resourceConfigurations[0].resourceGenRecords)
        {
            if (cachedResourceConfig.ContainsKey(kv.Key))
            {
                continue;
            }
            ResourceGenData genData = new ResourceGenData(kv.Value);
            genData.RandomizeOffset(seeded);
            genData.version = 2;
            cachedResourceConfig[kv.Key] = genData;
        }
    }

    /// <summary>
    /// Derived flags on every generation record, and the zone noise settings drawn from the seed.
    /// </summary>
    public void LoadGenDataReferences()
    {
        foreach (KeyValuePair<ItemType, ResourceGenData> kv in cachedResourceConfig)
        {
            kv.Value.itemType = kv.Key;
            kv.Value.CalcDerivedFlags();
        }
        globalGenData = null;
    }

    /// <summary>
    /// Noise settings zones share; offsets follow the map seed.
    /// </summary>
    public ResourceGenData GlobalGenData()
    {
        if (globalGenData == null)
        {
            globalGenData = new ResourceGenData();
            globalGenData.itemType = ItemType.None;
            globalGenData.scale = 12f;
            globalGenData.secondaryScale = 40f;
            globalGenData.RandomizeOffset(RepeatableRandom.SeededInstance(randomSeed));
        }
        return globalGenData;
    }

    /// <summary>
    /// Forgets generated resources, zones and the item sources made from them.
    /// </summary>
    public void ClearResourceZoneData()
    {
        TerrainManager tm = TerrainManager.Instance;
        tm.zoneManager.Clear();
        // What the balancer assigned belongs to the zones cleared here.
        ResourceBalancer.Instance.Clear();
        ZoneManager.SetStale();
        foreach (KeyValuePair<Coord, TerrainContainer> kv in tm.terrainDictionary)
        {
            TerrainContainer c = kv.Value;
            c.resourceMap.Clear();
            c.miningMap.Clear();
            c.affinityMap.Clear();
            c.affinityGrowthMap.Clear();
            c.testedMap.Clear();
            c.hasFullResourceMap = false;
        }
        List<ItemSource> sources = new List<ItemSource>();
        foreach (KeyValuePair<GridPos, Block> kv in blocks)
        {
            if (kv.Value.itemSource != null)
            {
                sources.Add(kv.Value.itemSource);
            }
        }
        foreach (ItemSource source in sources)
        {
            source.RemoveFromGame(false);
            if (source.block != null && source.block.IsEmpty())
            {
                DestroyBlock(source.block, false);
            }
        }
        globalGenData = null;
    }

    /// <summary>
    /// A zone origin must be on owned-or-previewed terrain that is neither under water nor a cliff,
    /// and away from the starting base.
    /// </summary>
    public bool IsValidZoneOrigin(Coord c)
    {
        if (!InBounds(c.x, c.z) || !TerrainManager.TryGetContainerForGlobalCoord(c, out TerrainContainer _))
        {
            return false;
        }
        if (c.IsUnderwaterOrCliff())
        {
            return false;
        }
        if (cachedMapGenSettings != null && cachedMapGenSettings.generateMapWithBaseRegion)
        {
            Coord b = baseOrigin.AsCoord;
            if (Mathf.Abs(c.x - b.x) < 6 && Mathf.Abs(c.z - b.z) < 6)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Maps the zone's coords to the item; density is the percentage of suitable coords that get
    /// it, picked by white noise so the same seed gives the same layout. Returns how many were
    /// mapped.
    /// </summary>
    public int AssignResources(ItemType item, HashSet<Coord> coords, int density)
    {
        cachedResourceConfig.TryGetValue(item, out ResourceGenData genData);
        int count = 0;
        float threshold = Mathf.Clamp01(density / 100f);
        foreach (Coord c in coords)
        {
            if (!TerrainManager.TryGetContainerForGlobalCoord(c, out TerrainContainer container))
            {
                continue;
            }
            TerrainType terrain = TerrainManager.DerivedResourceTerrainForLocalCoord(c.x, c.z);
            bool compatible = genData != null ? Item.TerrainCompatibility(terrain, genData) : Item.IsTerrainCompatibile(terrain, item);
            if (!compatible)
            {
                continue;
            }
            TerrainManager.SetAffinity(c.x, c.z, item);
            float noise = GameUtility.WhiteNoiseFloatNormalized(c.x + randomSeed % 9973, c.z);
            Coord local = container.GetLocalCoord(c);
            if (noise > threshold || container.resourceMap.ContainsKey(local))
            {
                continue;
            }
            container.resourceMap[local] = item;
            count++;
        }
        return count;
    }

    /// <summary>
    /// Trees from the wood noise layer on dry land, and fish from the fish layer in open water,
    /// wherever no zone put a resource.
    /// </summary>
    public void AddNoiseLayerResources(TerrainContainer container)
    {
        ResourceGenCache cache = new ResourceGenCache();
        int size = TerrainManager.terrainSize;
        foreach (ItemType item in new[] { ItemType.Wood, ItemType.Fish })
        {
            if (!cachedResourceConfig.TryGetValue(item, out ResourceGenData genData) || genData.scale <= 0f)
            {
                continue;
            }
            if (item == ItemType.Wood && TerrainManager.Instance.zoneManager.debugSkipTreeNoise)
            {
                continue;
            }
            cache.Load(item, genData);
            cache.scale = genData.scale;
            cache.secondaryScale = genData.secondaryScale > 0f ? genData.secondaryScale : genData.scale;
            for (int x = 0; x < size; x++)
            {
                for (int z = 0; z < size; z++)
                {
                    Coord local = new Coord(x, z);
                    if (container.resourceMap.ContainsKey(local))
                    {
                        continue;
                    }
                    Coord global = container.GetGlobalCoord(x, z);
                    TerrainType terrain = TerrainManager.DerivedResourceTerrainForLocalCoord(global.x, global.z);
                    if (!Item.TerrainCompatibility(terrain, genData))
                    {
                        continue;
                    }
                    cache.x = global.x;
                    cache.z = global.z;
                    if (cache.GetNoiseFloat() < genData.threshold)
                    {
                        continue;
                    }
                    if (genData.secondaryThreshold > 0f && cache.GetSecondaryNoiseFloat() < genData.secondaryThreshold)
                    {
                        continue;
                    }
                    container.resourceMap[local] = item;
                }
            }
        }
    }

    //
    // Effects
    //

    private static void LinkEntity(GameObject target, WorldEntity entity)
    {
        EntityComponent component = target.GetComponent<EntityComponent>();
        if (component == null)
        {
            component = target.AddComponent<EntityComponent>();
        }
        component.LinkToWorldEntity(entity);
    }

    private static void PlayBurstAt(Vector3 position, float duration)
    {
        if (PrefabManager.Instance == null || PrefabManager.Instance.targetingBurstEffect == null)
        {
            return;
        }
        GameObject burst = UnityEngine.Object.Instantiate(PrefabManager.Instance.targetingBurstEffect, position, Quaternion.identity);
        UnityEngine.Object.Destroy(burst, Mathf.Max(duration, 0f) + 1f);
    }

    public void PlayTargetingParticles(GridPos p)
    {
        PlayBurstAt(p.WorldVector, 0f);
    }

    public void PlayTargetingParticles(WorldEntity entity)
    {
        PlayTargetingParticles(entity, 0f);
    }

    public void PlayTargetingParticles(WorldEntity entity, float delay)
    {
        if (entity == null || entity.gameObject == null)
        {
            return;
        }
        PlayBurstAt(entity.ArrowTargetPosition(), delay);
    }

    public void PlayJoinedNetworkParticles(Building b)
    {
        if (b == null || b.gameObject == null || PrefabManager.Instance == null || PrefabManager.Instance.squareBurstEffect == null)
        {
            return;
        }
        GameObject burst = UnityEngine.Object.Instantiate(PrefabManager.Instance.squareBurstEffect, b.transform.position, Quaternion.identity);
        UnityEngine.Object.Destroy(burst, 2f);
    }

    public void AnimateZapParticles(Vector3 from, Vector3 to, float duration)
    {
        AnimateZapParticles(from, to, duration, 1f, true);
    }

    /// <summary>
    /// Draws numBeams bolts from one point to the other, spread over duration.
    /// </summary>
    public void AnimateZapParticles(Vector3 from, Vector3 to, float duration, float numBeams, bool useLogicColor)
    {
        if (PrefabManager.Instance == null || PrefabManager.Instance.logicTransmissionEffect == null)
        {
            return;
        }
        if (zapEffectPool == null)
        {
            zapEffectPool = new DynamicPool<LogicTransmissionEffect>(PrefabManager.Instance.logicTransmissionEffect, 4, TerrainManager.Instance != null ? TerrainManager.Instance.transform : null);
        }
        Color color = useLogicColor ? Color.cyan : Color.white;
        int beams = Mathf.Max(1, Mathf.RoundToInt(numBeams));
        for (int i = 0; i < beams; i++)
        {
            LogicTransmissionEffect effect = zapEffectPool.PooledObject();
            effect.sourcePool = zapEffectPool;
            effect.AnimateFrom(from, to, color);
        }
    }
}
