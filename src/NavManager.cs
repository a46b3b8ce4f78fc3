using System;
using System.Collections.Generic;
using UnityEngine;
using ProfilerMarker = Unity.Profiling.ProfilerMarker;
using UnityEngine.Pool;

public class NavManager : MonoBehaviour
{
    private static NavManager instance;
    public static NavManager Instance
    {
        get
        {
            return instance;
        }
    }

    public Queue<NavData> openQueue;
    public List<NavData> openList;
    public HashSet<NavData> modifiedNavPositions;
    public HashSet<NavData> nodesInActivePreview;
    public Dictionary<GridPos, NavData> navDataCache;
    public DictionarySet<GridPos, AccessPoint> accessPoints;
    public int safetyCount;

    public static int preferredTerrainCost = 6;
    public static int semiPreferredTerrainCost = 8;
    public static int nonPreferredTerrainCost = 10;
    public static int directionalPenalty = 2;

    private static int maxPathSearch = 2000;

    public bool useDebugText = false;
    public bool detailedDebug = false;
    public bool drawDebugOneWay = false;
    public bool logAgentNavigation = false;
    public bool drawNavTestLines = false;
    public bool drawNavDebugTiles = false;

    public Color debugColor;
    public DynamicPool<DebugTextMesh> debugTextMeshPool;

    public IObjectPool<NavData> navNodePool;

    public NavSearchConditionAny searchConditionAny;
    public NavSearchConditionMarketPath searchConditionMarketPath;
    public NavSearchConditionMarketPath searchConditionBase;
    public NavSearchConditionBuildingType searchConditionBuildingType;
    public NavSearchConditionHouseNeighbors searchConditionHouseNeighbors;
    public NavSearchCondition searchConditionPreviewPath;
    public NavSearchCondition searchConditionClosestResource;
    public NavSearchConditionConnectedWater searchConditionConnectedWater;
    public NavSearchConditionResourceLinks searchConditionResourceLinks;
    public NavSearchConditionPowerGear searchConditionPowerGear;
    public NavSearchConditionBoostableWorker searchConditionBoostableWorker;

    public HashSet<NavData> reusableNavResultSet;

    GameManager gm
    {
        get {
            return GameManager.Instance;
        }
    }
    BlockManager bm
    {
        get {
            return BlockManager.Instance;
        }
    }
    private void Awake()
    {
        instance = this;

        navDataCache = new Dictionary<GridPos, NavData>(32000, new GridPosEqualityComparer());
        accessPoints = new DictionarySet<GridPos, AccessPoint>(1000, new GridPosEqualityComparer());
        openList = new List<NavData>(maxPathSearch);
        openQueue = new Queue<NavData>();
        modifiedNavPositions = new HashSet<NavData>();
        nodesInActivePreview = new HashSet<NavData>();

        searchConditionAny = new NavSearchConditionAny();

        searchConditionClosestResource = new NavSearchCondition();

        searchConditionMarketPath = new NavSearchConditionMarketPath();
        searchConditionMarketPath.includeRadius = 1;
        searchConditionMarketPath.includeBlockDistance = 2;
        searchConditionMarketPath.maxSqrRadius = Data.MarketMaxBlockRadiusSqr;
        searchConditionMarketPath.maxPathCost = 0;
        searchConditionMarketPath.maxHeightDiff = 12;

        searchConditionBase = new NavSearchConditionMarketPath();
        searchConditionBase.includeRadius = 1;
        searchConditionBase.includeBlockDistance = 2;
        searchConditionBase.maxPathCost = Data.BaseMaxPathLength;
        searchConditionBase.maxHeightDiff = Data.BaseMaxHeightDiff;

        searchConditionPowerGear = new NavSearchConditionPowerGear();
        searchConditionPowerGear.maxPathCost = 4;

        searchConditionBoostableWorker = new NavSearchConditionBoostableWorker();
        searchConditionBoostableWorker.maxBlockRadius = 7;
        searchConditionBoostableWorker.searchSubNodes = true;

        searchConditionResourceLinks = new NavSearchConditionResourceLinks();

        searchConditionConnectedWater = new NavSearchConditionConnectedWater();
        searchConditionConnectedWater.maxBlockRadius = 8;
        searchConditionConnectedWater.maxPathCost = 16;
        searchConditionConnectedWater.testWalkabilityDirection = true;
        searchConditionConnectedWater.agentWalkabilityFilter = ItemType.None;

        searchConditionBuildingType = new NavSearchConditionBuildingType();

        searchConditionHouseNeighbors = new NavSearchConditionHouseNeighbors();
        searchConditionHouseNeighbors.includeRadius = 1;

        searchConditionPreviewPath = new NavSearchCondition();

        reusableNavResultSet = new HashSet<NavData>();

        navNodePool = new ObjectPool<NavData>(CreateNavNodeForPool, OnPooledNavNodeGet, OnPooledNavNodeReleased, null, defaultCapacity: 10, maxSize: 10000);
    }

    public static void AddActivePreview(GridPos p)
    {
        NavData n = GetNode(p);
        if (n != null) {
            n.isInActivePreview = true;
            instance.nodesInActivePreview.Add(n);
        }
    }

    public static void ClearActivePreviewNodes()
    {
        foreach (NavData n in instance.nodesInActivePreview) {
            n.isInActivePreview = false;
        }
        instance.nodesInActivePreview.Clear();
    }

    public void ClearAll()
    {
        accessPoints.Clear();
        navDataCache.Clear();
        modifiedNavPositions.Clear();
    }

    public NavData GetDataNearby(Vector3 vector)
    {
        GridPos p = new GridPos(Mathf.RoundToInt(vector.x), Mathf.RoundToInt(vector.y / 0.5f), Mathf.RoundToInt(vector.z));
        NavData data = GetData(p);
        if (data != null) {
            return data;
        }
        int minCheckY = Mathf.Max(TerrainManager.MinBlockYForGlobalCoord(p.x, p.z), p.y);

        int maxCheckY = BlockManager.maxY;
        BlockColumn blockColumn = BlockManager.Instance.GetBlockColumn(p.x, p.z);
        if (blockColumn != null) {
            maxCheckY = blockColumn.blockMaxY + 1;
        }

        for (int dy = minCheckY; dy < maxCheckY; dy++) {
            GridPos nextPos = new GridPos(p.x, dy, p.z);

            NavData nextData = GetData(nextPos);
            if (nextData != null) {
                return nextData;
            }
        }
        return null;
    }

    public NavSearchConditionResourceLinks MiningSearchCondition(GridPos origin)
    {
        searchConditionResourceLinks.origin = origin;
        searchConditionResourceLinks.requireLand = false;
        searchConditionResourceLinks.includeRadius = 0;
        searchConditionResourceLinks.maxSqrRadius = 0;
        searchConditionResourceLinks.maxPathCost = 0;
        searchConditionResourceLinks.maxBlockRadius = 4 * Building.AreaOfEffectRadius(BuildingType.Mine);
        searchConditionResourceLinks.walkableNavPathType = NavPathType.MineShaft;
        return searchConditionResourceLinks;
    }

    public NavData GetDataNearby(GridPos position)
    {
        NavData data = GetData(position);
        if (data != null) {
            return data;
        }

        int yPlatform = TerrainManager.MinBlockYForGlobalCoord(position.x, position.z);
        if (yPlatform != position.y) {
            data = GetData(new GridPos(position.x, yPlatform, position.z));
            if (data != null) {
                return data;
            } else {
                for (int dy = yPlatform + 1; dy < GameManager.maxWorldY; dy++) {
                    data = GetData(new GridPos(position.x, dy, position.z));
                    if (data != null) {
                        return data;
                    }
                }
            }
        }
        return null;
    }

    public static NavData GetNodeFromString(string s)
    {
        if (GridPos.TryReadPosition(s, out GridPos p)) {
            NavData node = Instance.GetData(p);
            if (node == null) {
                Debug.LogError($"Couldn't find node at position {p}");
            }
            return node;
        }
        Debug.LogError($"Couldn't read grid pos from string {s}");
        return null;
    }

    public bool TryGetData(GridPos position, out NavData d)
    {
        return navDataCache.TryGetValue(position, out d);
    }

    public static NavData GetNode(in GridPos position)
    {
        return instance.navDataCache.TryGetValue(position, out NavData data) ? data : null;
    }

    public NavData GetData(GridPos position)
    {
        return navDataCache.TryGetValue(position, out NavData data) ? data : null;
    }

    public AccessPoint GetAccessPoint(GridPos position)
    {
        HashSet<AccessPoint> list = accessPoints.GetList(position);
        if (list != null) {
            foreach (AccessPoint a in list) {
                return a;
            }
        }
        return null;
    }

    public void AddAccessPoint(AccessPoint a)
    {
        accessPoints.Add(a.worldPosition, a);
    }

    public void RemoveAccessPoint(AccessPoint a)
    {
        accessPoints.Remove(a.worldPosition, a);
    }

    private bool TryClearParentNode(GridPos p)
    {
        NavData d = GetData(p);
        if (d == null) {
            return true;
        } else if (d.IsOccupiedRecursive()) {
            d.QueueForReAssess();
            return false;
        }
        d.ClearOccupyingAgentsRecursive();
        ClearNavData(d);
        return true;
    }

    private void ClearNavData(NavData dataToRemove)
    {
        dataToRemove.RemoveDependentData();
        navDataCache.Remove(dataToRemove.position);
    }

    public void ScanAll()
    {
        foreach (KeyValuePair<Coord, TerrainContainer> pair in TerrainManager.Instance.terrainDictionary) {
            if (pair.Value.requiresNavigation) {
                pair.Value.ScanChunkNav();
            }
        }
        foreach (KeyValuePair<GridPos, Block> pair in BlockManager.Instance.blocks) {
            Block b = pair.Value;
            if (b.pathStructure != null && b.pathStructure.cachedNavNode == null) {
                Debug.LogWarning($"Needed specific nav data at {b.Position} for path {b.pathStructure}");
                UpdateLocalNavDataAtPosition(b.Position);
            }
        }
        foreach (KeyValuePair<GridPos, NavData> pair in navDataCache) {
            pair.Value.TestForInitialLocalMetadata();
        }

        foreach (KeyValuePair<GridPos, NavData> pair in navDataCache) {
            pair.Value.TestForInitialNeighborData();
        }

        // find access points from generated buildings
        foreach (KeyValuePair<BuildingType, HashSet<Building>> pair in BuildingManager.Instance.buildings.dictionary) {
            foreach (Building b in pair.Value) {
                if (b.accessPoints != null) {
                    foreach (AccessPoint a in b.accessPoints) {
                        a.RecalcNavLink();
                        AddAccessPoint(a);
                    }
                }
            }
        }
    }

    public void ScanInitialColumn(TerrainContainer c, int x, int z, List<int> heightsToScan)
    {
        foreach (int y in heightsToScan) {
            GridPos p = new GridPos(x, y, z);
            BlockManager.Blocks.TryGetValue(p, out Block b);

            NavPathTypeCalculator.p = p;
            NavPathTypeCalculator.block = b;
            NavPathType summaryNavPathType = NavPathTypeCalculator.GetSummaryNavPathTypePreserve();

            NavDataType ndt = ShouldHaveNavData(summaryNavPathType, y >= 1000);
            if (ndt != NavDataType.None) {
                NavData d = CreateNavDataForPosition(p, ndt);
                d.LoadBlockAttributes(b, summaryNavPathType);
                BlockManager.LinkNodeToBlock(b, d);
                d.SetBoundsAndVisibility(c);
            }
        }
    }
    
    // runtime adjustment
    public void UpdateLocalNavDataAtPosition(in GridPos p)
    {
        NavData data = null;
        NavDataType navDataType = ShouldHaveNavData(p);
        if (navDataType != NavDataType.None) {
            data = GetData(p);
            if (data == null) {
                data = CreateNavDataForPosition(p, navDataType);
            } else if (data.DataType() != navDataType) {
                if (!TryClearParentNode(p)) {
                } else {
                    data = CreateNavDataForPosition(p, navDataType);
                }
            }
        } else if (!TryClearParentNode(p)) {
            data = GetData(p);
        } else {
            return;
        }

        BlockManager.Blocks.TryGetValue(p, out Block block);

        NavPathType navPathType = NavPathTypeCalculator.GetSummaryNavPathType(p, block);
        bool previouslyPassable = data.navPathType != NavPathType.None && data.navPathType != NavPathType.Unwalkable;
        bool newlyUnpassable = previouslyPassable && navPathType == NavPathType.Unwalkable;
        data.LoadBlockAttributes(block, navPathType);
        data.CalcOrCreateLocalMetadataIfNecessary();
        if (newlyUnpassable) {
            data.QueuePathRecalcIfInAgentPath();
        }
        BlockManager.LinkNodeToBlock(block, data);

        if (data != null) {
            TerrainContainer c = TerrainManager.GetContainerForGlobalCoord(p.x, p.z);
            data.SetBoundsAndVisibility(c);
        }
    }

    public NavDataType ShouldHaveNavData(GridPos p)
    {
        if (!TerrainManager.TryGetContainerForGlobalCoord(p.x, p.z, out TerrainContainer c)) {
            return NavDataType.None;
        } else if (!c.requiresNavigation) {
            return NavDataType.None;
        }
        var summaryNavType = NavPathTypeCalculator.GetSummaryNavPathType(p);
        return ShouldHaveNavData(summaryNavType, p.y >= 1000);
    }

    public NavDataType ShouldHaveNavData(NavPathType summaryNavType, bool isOverlay)
    {
        if (summaryNavType == NavPathType.None) {
            return NavDataType.None;
        }
        if (summaryNavType == NavPathType.OceanSurface) {
            return NavDataType.Flat;
        }
        if (isOverlay) {
            if (summaryNavType == NavPathType.Sky) {
                return NavDataType.Sky;
            } else if (summaryNavType == NavPathType.Unwalkable) {
                return NavDataType.None;
            } else if (summaryNavType == NavPathType.MineShaft) {
                return NavDataType.Overlay;
            }
            return NavDataType.PipeOverlayParent;
        }
        if (summaryNavType == NavPathType.FootPath || summaryNavType == NavPathType.Road || summaryNavType == NavPathType.StairSteps) {
            return NavDataType.Road;
        } else if (IsPipePathType(summaryNavType)) {
            return NavDataType.Pipe;
        } else {
            return NavDataType.Ground;
        }
    }

    public static bool IsPipePathType(NavPathType t)
    {
        return t switch {
            NavPathType.None or NavPathType.TerrainGrass => false,
            NavPathType.ManaPipe or NavPathType.WaterPower or NavPathType.SteamPipe or NavPathType.Omni => true,
            _ => false,
        };
    }

    public NavData CreateNavDataForPosition(GridPos pos, NavDataType type)
    {
        NavData d;
        switch (type) {
            case NavDataType.Flat: {
                d = new NavData(pos);
                break;
            }
            case NavDataType.Sky: {
                d = new NavData(pos);
                break;
            }
            case NavDataType.Ground: {
                d = new NavDataGround(pos);
                break;
            }
            case NavDataType.Road: {
                d = new NavDataRoad(pos);
                break;
            }
            case NavDataType.Pipe: {
                d = new NavData(pos);
                break;
            }
            case NavDataType.PipeOverlayParent: {
                d = new NavDataPipeOverlayParent(pos);
                break;
            }
            case NavDataType.Overlay: {
                d = new NavDataOverlay(pos);
                break;
            }
            default: {
                return null;
            }
        }
        navDataCache[pos] = d;
        return d;
    }

    public void SetOccupied(NavData data, ItemConveyor occupyingAgent)
    {
        if (data == null) {
            return;
        }
        bool change = data.occupyingAgent != occupyingAgent;
        data.occupyingAgent = occupyingAgent;
        data.isOccupied = occupyingAgent != null;
        if (change) {
            if (data.isOccupied) {
                if (data.overlayStructure is Merger merger && !GameManager.isLoading) {
                    merger.AdvanceCounter();
                }
            } else {
                data.OnBecameUnoccupied();
            }
        }
    }

    readonly public List<float> heightSamples = new List<float>();

    public void PerformLoadNavPositionsWithCondition(NavSearchCondition searchCondition, HashSet<GridPos> resultSet)
    {
        // this is a variation on LoadNavPositionsWithCondition which runs a bit slower,
        // where we make sure the overrides are all being checked prior to the rest,
        // so that additional pathfinding doesn't dead end. (i.e mine triangle origins)

        openQueue.Clear();
        NavData n = GetData(searchCondition.origin);
        if (n != null) {
            openQueue.Enqueue(n);
        }
        foreach (GridPos t in searchCondition.overrideIsWalkablePositions) {
            NavData oWP = GetData(t);
            if (oWP != null) {
                openQueue.Enqueue(oWP);
                continue;
            }
            NavData oWPFlat = new NavData(t);
            float yHeight = t.worldY;
            NavMetadata m = oWPFlat.GetOrCreateLocalMetadata();
            m.SetGlobalNavEdges(yHeight);
            for (int i = 0; i < 4; i ++) {
                var neighborNode = oWPFlat.CalcAgentPathNeighbor(i);
                if (neighborNode != null && !openQueue.Contains(neighborNode)) {
                    Debug.DrawLine(oWPFlat.position.WorldVector, neighborNode.worldVector, Color.red, 2f);
                    openQueue.Enqueue(neighborNode);
                }
            }
        }
        LoadNavPositionsWithCondition(searchCondition, resultSet);
    }

    public void LoadTownPositions(GridPos origin, int includeCost, int maxSqrDistance, HashSet<GridPos> initialPositions, HashSet<GridPos> resultSet)
    {
        ClearAllTempSearchData();

        // Ensure all initialPositions starting points are added to the openQueue. These should all be connectors to the house markets.
        foreach (GridPos p in initialPositions) {
            NavData d = GetData(p);
            if (d != null && d.pathStructure != null && Structure.IsHouseMarketConnector(d.pathStructure.type)) {
                d.ConfirmedSearchData().costFromStart = 0;
                d.excludeFromSearch = true;
                d.isInOpenList = true;
                d.FlagForTempData();
                openQueue.Enqueue(d);
            }
        }

        if (openQueue.Count == 0) {
            return;
        }

        do {
            NavData n = openQueue.Dequeue();

            NavSearchData searchData = n.ConfirmedSearchData();
            n.isInOpenList = false;

            resultSet.Add(n.position);
            for (int i = 0; i < 4; i ++) {
                NavData neighbor = n.navNeighborsDynamic[i];
                if (neighbor == null || neighbor.excludeFromSearch) {
                    continue;
                }
                neighbor.GetOrCreateLocalMetadata();
                int cost = 1;
                int newCost = searchData.costFromStart + cost;
                if (newCost > includeCost) {
                    continue;
                    // exceeds range, so continueś
                }
                if (neighbor.costFromStart == 0) {
                    NavSearchData neighborSearchData = neighbor.ConfirmedSearchData();
                    neighborSearchData.costFromStart = newCost;
                    openQueue.Enqueue(neighbor);
                    neighbor.isInOpenList = true;
                    neighbor.FlagForTempData();
                } else {
                    NavSearchData neighborSearchData = neighbor.navMetadata.searchData;
                    if (newCost < neighborSearchData.costFromStart) {
                        neighborSearchData.costFromStart = newCost;
                        if (!neighbor.isInOpenList) {
                            openQueue.Enqueue(neighbor);
                            neighbor.isInOpenList = true;
                            neighbor.FlagForTempData();
                        }
                    }
                }
            }
        } while (openQueue.Count > 0);
    }

    public void LoadNavPositionsWithCondition(NavSearchCondition searchCondition, HashSet<GridPos> resultSet)
    {
        if (openQueue.Count == 0) {
            return;
        }

        ClearAllTempSearchData();

        do {
            NavData n = openQueue.Dequeue();

            NavSearchData searchData = n.ConfirmedSearchData();
            n.isInOpenList = false;
            
            if (searchCondition.MeetsRequirement(n)) {
                resultSet.Add(n.position);
            }
            for (int i = 0; i < 4; i ++) {
                NavData neighborAtDir = n.navNeighborsDynamic[i];
                if (neighborAtDir == null || neighborAtDir.excludeFromSearch) {
                    continue;
                }
                neighborAtDir.GetOrCreateLocalMetadata();
                if (searchCondition.testWalkabilityDirection) {
                    MoveDir md = (MoveDir)i;
                    if (!searchCondition.IsNavigableDirectionOut(n, md) || !searchCondition.IsNavigableDirectionIn(neighborAtDir, md)) {
                        continue;
                    }
                }
                int movementCost = 1;
                int newCost = searchData.costFromStart + movementCost;
                bool valid = searchCondition.IsValidWalkabilityResult(neighborAtDir);
                if (valid && searchCondition.maxPathCost > 0) {
                    if (newCost > searchCondition.maxPathCost) {
                        valid = false;
                    }
                }
                if (!valid) {
                    if (searchCondition.MeetsRequirement(neighborAtDir)) {
                        resultSet.Add(neighborAtDir.position);
                    }
                    neighborAtDir.excludeFromSearch = true;
                    neighborAtDir.FlagForTempData();
                } else if (neighborAtDir.costFromStart == 0) {
                    // origin nodes start with costFromStart 0
                    NavSearchData neighborSearchData = neighborAtDir.ConfirmedSearchData();
                    neighborSearchData.costFromStart = newCost;
                    openQueue.Enqueue(neighborAtDir);
                    neighborAtDir.isInOpenList = true;
                    neighborAtDir.FlagForTempData();
                } else if (searchCondition.maxPathCost != 0) {
                    NavSearchData neighborSearchData = neighborAtDir.navMetadata.searchData;
                    if (newCost < neighborSearchData.costFromStart) {
                        neighborSearchData.costFromStart = newCost;
                        if (!neighborAtDir.isInOpenList) {
                            openQueue.Enqueue(neighborAtDir);
                            neighborAtDir.isInOpenList = true;
                            neighborAtDir.FlagForTempData();
                        }
                    }
                }
            }
        } while (openQueue.Count > 0);
    }

    public void ClearAllTempSearchData()
    {
        foreach (NavData node in modifiedNavPositions) {
            node?.ClearTempSearchData();
        }
        openList.Clear();
        modifiedNavPositions.Clear();
    }
    
    public NavData ClosestNodeMatchingCondition(NavData startNode, NavSearchCondition searchCondition)
    {
        ClearAllTempSearchData();

        openList.Add(startNode);
        bool DEBUG_VISUALS_my_god = true;

        safetyCount = 0;
        do {
            safetyCount ++;
            if (safetyCount > maxPathSearch) {
                Debug.LogWarning("Exceeded safety count");
                return null;
            }
            NavData eval = openList[0];
            
            openList.Remove(eval);
            eval.isInOpenList = false;

            if (DEBUG_VISUALS_my_god) {
                Debug.DrawLine(eval.worldVector, eval.worldVector + Vector3.up, Color.cyan, 5f);
            }
            
            if (searchCondition.MeetsRequirement(eval)) {
                return eval;
            }

            if (searchCondition.searchSubNodes && eval is NavDataRoad road) {
                foreach (var subNode in road.subNodes) {
                    if (searchCondition.MeetsRequirement(subNode)) {
                        return subNode;
                    }
                }
            }

            for (int i = 0; i < 4; i ++) {
                NavData neighbor = eval.navNeighborsDynamic[i];
                if (neighbor == null) {
                    continue;
                }

                if (searchCondition.MeetsRequirement(neighbor)) {
                    if (DEBUG_VISUALS_my_god) {
                        DebugManager.DrawNodeConnection(eval, neighbor, Color.green, 5f);
                    }
                    return neighbor;
                }
                if (!searchCondition.IsNavigableDirectionOut(eval, (MoveDir)i)
                 || !searchCondition.IsNavigableDirectionIn(neighbor, (MoveDir)i))
                {
                    continue;
                }

                if (searchCondition.maxBlockDistance > 0 && neighbor.position.CoordDistance(startNode.position) > searchCondition.maxBlockDistance) {
                    neighbor.excludeFromSearch = true;
                    neighbor.FlagForTempData();
                    continue;
                }

                if (!searchCondition.IsValidWalkabilityResult(neighbor)) {
                    if (DEBUG_VISUALS_my_god) {
                        DebugManager.DrawNodeConnection(eval, neighbor, Color.magenta, 5f);
                    }
                    continue;
                }
                NavSearchData neighborSearchData = neighbor.ConfirmedSearchData();
                if (neighborSearchData.costFromStart <= 0) {

                    if (DEBUG_VISUALS_my_god) {
                        DebugManager.DrawNodeConnection(eval, neighbor, Color.yellow, 5f);
                    }

                    neighborSearchData.costFromStart = 1;
                    neighbor.isInOpenList = true;
                    neighbor.FlagForTempData();
                    openList.Add(neighbor);
                    continue;
                }
            }
        } while (openList.Count > 0);
        
        return null;
    }

    [System.Diagnostics.Conditional("DEBUG_LOAD_POSITIONS")]
    static void DebugDrawPartialConnection(Vector3 start, Vector3 end, Color color, float progress)
    {
        Debug.DrawLine(start, Vector3.Lerp(start, end, progress), color, 2f);
    }
    
    public PathErrorType NavPathWithCondition(NavData startNode, NavSearchCondition searchCondition, ItemAgent agent, List<NavData> targetList, bool clearOnlyOnSuccess = false)
    {
        using var p = CustomProfiling.Navigation.Auto();

        ClearAllTempSearchData();

        if (!clearOnlyOnSuccess) {
            targetList.Clear();
        }
        if (logAgentNavigation) {
            Debug.Log("Seeking path from " + startNode + " with condition " + searchCondition);
        }

        if (startNode == null) {
            Debug.LogError("no start node:" + agent + " " + searchCondition);
            return PathErrorType.NullStartNode;
        }
        NavData end = searchCondition.targetNode;
        if (startNode == end) {
            Debug.LogError("start node is end node!");
            return PathErrorType.ZeroPathLength;
        }
        if (agent != null) {
            foreach (NavData encounteredObstruction in agent.encounteredObstructions) {
                encounteredObstruction.excludeFromSearch = true;
                encounteredObstruction.FlagForTempData();
            }
        }
        if (end != null) {
            // May have been temporarily excluded by the last search, so confirm it again
            end.excludeFromSearch = false;
        }
        
        
        searchCondition.targetNode = end;
        if (searchCondition.MeetsRequirement(startNode)) {
            if (clearOnlyOnSuccess) {
                targetList.Clear();
            }
            targetList.Add(startNode);
            return PathErrorType.None;
        }

        bool searchFromStart = false;
        
        if (startNode.isBuildingObstructed) {
            Building conflicting = startNode.GetBuilding();
            if (conflicting != null) {
                searchCondition.overrideIsWalkablePositions?.Clear();
                Building.GetOccupyingPositions(conflicting.type, startNode.position, conflicting.facingDir, searchCondition.overrideIsWalkablePositions);
            }
        }

        bool success = false;
        NavData finalMatchingNode = null;

        NavSearchData startSearchData = startNode.ConfirmedSearchData();
        
        openList.Add(startNode);
        safetyCount = 0;
        
        do {
            safetyCount ++;
            if (safetyCount >= 10000) {
                return PathErrorType.SafetyCountExceeded;
            }
            
            NavData evalNode = LowestScoreNode(openList, searchFromStart);
            finalMatchingNode = evalNode;
            if (evalNode == null) {
                Debug.LogError("Null node to eval in NavPathWithCondition!");
                success = false;
                break;
            }

            openList.Remove(evalNode);
            evalNode.isInOpenList = false;
            
            if (searchCondition.MeetsRequirement(evalNode)) {
                success = true;
                break;
            }
            
            int subNodesEval = 4;

            if (agent != null && agent.type == ItemType.Airship) {
                subNodesEval = evalNode.navNeighborsDynamic.Length;
            }

            for (int i = 0; i < subNodesEval; i ++) {
                if (AssessPath(evalNode, i, agent, searchCondition, out NavData nodeToAdd)) {
                    success = true;
                    finalMatchingNode = nodeToAdd;
                    break;
                }
            }
            
        } while (openList.Count > 0 && !success);

        if (!success) {
            return PathErrorType.ZeroPathLength;
        }

        if (finalMatchingNode == null) {
            Debug.LogError("FINAL MATCHING NODE WAS NULL");
            return PathErrorType.ZeroPathLength;
        }

        if (clearOnlyOnSuccess) {
            targetList.Clear();
        }
        targetList.Insert(0, finalMatchingNode);
        if (finalMatchingNode.navMetadata?.searchData?.searchParent == null) {
            Debug.LogError("FINAL TARGET NODE DID NOT HAVE A SEARCH PARENT! PROBABLY SOURCE OF NULL PATH NODES");
        }
        do {
            if (finalMatchingNode == null) {
                break;
            }
            finalMatchingNode = finalMatchingNode.navMetadata?.searchData?.searchParent;
            if (finalMatchingNode == null) {
                Debug.LogError("INSERTING NULL NODE INTO PATH. cur length " + targetList.Count);
                Debug.Log("    was seeking from " + startNode + " via " + searchCondition);
                Debug.Log("    prev node, missing search parent: " + targetList[^1]);
            } else {
                targetList.Insert(0, finalMatchingNode);
            }
        } while (finalMatchingNode != startNode);

        if (agent != null && Item.IsBoat(agent.type)) {
            foreach (var node in targetList) {
                node.isWaterRoute = true;
            }
        }

        return PathErrorType.None;
    }

    public void CalculateAirshipRoute(Vector3 start, NavSearchCondition searchCondition, List<NavData> targetList, bool includeTakeoff)
    {
        float endHeight = 0;
        if (searchCondition.seekBuilding != null) {
            // For buildings, we want the slight elevation offset to target the mid-height of
            // the building, not just the takeoff height.
            endHeight = searchCondition.seekBuilding.def.airshipPickupHeight;
        }
        NavData seekNode = searchCondition.targetNode;
        if (seekNode == null) {
            return;
        }
        Vector3 end = seekNode.GetOrCreateLocalMetadata().worldVector;
        foreach (NavData node in targetList) {
            if (node.isFromPool) {
                navNodePool.Release(node);
            }
        }
        targetList.Clear();
        Debug.DrawLine(start, end, Color.cyan, 3);
        heightSamples.Clear();

        Vector2 path = new Vector2(end.x - start.x, end.z - start.z);
        int pathHeights = Mathf.CeilToInt(path.magnitude);
        Vector3 lastSampledPoint = Vector3.zero;
        heightSamples.Add(start.y);
        for (int t = 1; t <= pathHeights; t++) {
            float progress = (float)t / pathHeights;
            float lerpX = start.x + (end.x - start.x) * progress;
            float lerpZ = start.z + (end.z - start.z) * progress;
            int iX = Mathf.FloorToInt(lerpX);
            int iZ = Mathf.FloorToInt(lerpZ);
            float sampledHeight = TerrainManager.MaxBlockYForGlobalCoord(iX, iZ) * 0.5f;

            if (BlockManager.Instance.GetBlockColumn(iX, iZ) is { } column) {
                int columnMaxY = column.blockMaxY;
                float blockHeight = 0.5f * columnMaxY;
                if (blockHeight > sampledHeight) {
                    sampledHeight = blockHeight;
                }
            }
            heightSamples.Add(sampledHeight);
            Vector3 sampled = new Vector3(lerpX, sampledHeight, lerpZ);
            if (lastSampledPoint.sqrMagnitude > 0) {
                Debug.DrawLine(lastSampledPoint, sampled, Color.green, 5);
            }
            lastSampledPoint = sampled;
        }
        
        int totalSamples = heightSamples.Count;

        float smoothedHeight = 0f;
        float smoothedEndHeight = 0f;

        if (totalSamples > 0) {
            smoothedHeight = heightSamples[0];
            smoothedEndHeight = heightSamples[totalSamples - 1];
        }

        smoothedEndHeight += endHeight;

        float minAscentRate = 0.5f;

        float previousSampleHeight = 0;

        float upSwooshAscentRate = minAscentRate;

        for (int i = 0; i < totalSamples; i ++) {
            float currentSampleHeight = heightSamples[i];
            
            if (i >= 2) {
                // Up-swoosh taking off, should never be below the average of the height from takeoff and the current height
                int trailCount = i - 1;
                float avgSmoothedHeight = (currentSampleHeight - smoothedHeight) / i;

                float minSmoothedAr = Mathf.Max(avgSmoothedHeight, minAscentRate);

                for (int k = 1; k < trailCount; k++) {
                    int iToFirst = i - k;
                    float hOfComp = heightSamples[iToFirst];
                    float avgComputedHeight = currentSampleHeight - (k * minSmoothedAr);
                    if (hOfComp >= avgComputedHeight) {
                        break;
                    }
                    heightSamples[iToFirst] = avgComputedHeight;
                }
            }
            

            int i2 = totalSamples - 1 - i;
            if (i > 0 && i2 > 0 && currentSampleHeight < previousSampleHeight) {
                // Comparing backwards from end to the approaching height, the average is calculated by taking the difference
                // between the current height and the end height, and dividing it by the number of samples when comparing backwards.
                
                // avg up-height needed from target to landing. end (0) -> start (+)
                float avgComputedAscentRate = (currentSampleHeight - smoothedEndHeight) / i2;
                float minSmoothedAr = Mathf.Max(avgComputedAscentRate, minAscentRate);
                float testHeight = previousSampleHeight - minSmoothedAr;
                if (testHeight < smoothedEndHeight) {
                    testHeight = smoothedEndHeight;
                }
                if (currentSampleHeight < testHeight) {
                    heightSamples[i] = testHeight;
                    currentSampleHeight = testHeight;
                }
            }
            
            previousSampleHeight = currentSampleHeight;
        }
        
        for (int i = 0; i <= pathHeights; i ++) {
            float progress = (float)i / pathHeights;
            float sampledHeight = heightSamples[i];
            float lerpX = start.x + (end.x - start.x) * progress;
            float lerpZ = start.z + (end.z - start.z) * progress;
            if (includeTakeoff) {
                float takeoffHeight = 1.5f;
                if (progress < 0.15f) {
                    takeoffHeight = Mathf.Lerp(0f, takeoffHeight, progress / 0.10f);
                } else if (progress > 0.85f) {
                    takeoffHeight = Mathf.Lerp(takeoffHeight, 0, (progress - 0.90f) / 0.10f);
                }
                sampledHeight += takeoffHeight;
            }

            if (i == pathHeights) {
                targetList.Add(seekNode);
            } else {    
                NavData sampledNavData = navNodePool.Get();
                sampledNavData.navMetadata.worldVector = new Vector3(lerpX, sampledHeight, lerpZ);
                targetList.Add(sampledNavData);
            }
        }
    }

    float safetyHeight => 2;

    private bool AssessPath(NavData nodeToEval, int worldDir, ItemAgent agent, NavSearchCondition searchCondition, out NavData finalNode)
    {
        finalNode = null;
        int index = worldDir;

        NavData neighborNavDataForDir = null;
        if (agent != null && agent.useSubPaths && nodeToEval.TryGetSubNodeNeighbors(out NavData[] subNodeNeighbors))
        {
            neighborNavDataForDir = subNodeNeighbors[index];
            
            // Try starting from the main node if nothing was found for the sub node
            if (neighborNavDataForDir == null && agent.occupiedNode != null && !agent.occupiedNode.isSubNode) {
                NavDataSubPath[] sn = nodeToEval.SubNodes();
                if (sn != null) {
                    neighborNavDataForDir = sn[index];
                }
            }
        }
        if (neighborNavDataForDir == null) {
            neighborNavDataForDir = nodeToEval.navNeighborsDynamic[index];
            if (neighborNavDataForDir == null) {
                return false;
            }
        }

        // terrain directionality
        if (neighborNavDataForDir.excludeFromSearch || neighborNavDataForDir.isOutOfBounds) {
            return false;
        }

        if (searchCondition.MeetsRequirement(neighborNavDataForDir)) {
            neighborNavDataForDir.ConfirmedSearchData().searchParent = nodeToEval;
            neighborNavDataForDir.FlagForTempData();
            finalNode = neighborNavDataForDir;
            return true;
        }
        neighborNavDataForDir.GetOrCreateLocalMetadata();


        MoveDir moveDir = (MoveDir)index;
        if (!searchCondition.IsNavigableDirectionOut(nodeToEval, moveDir)) {
            if (drawNavTestLines) {
                Debug.DrawLine(nodeToEval.DebugVector(0f), neighborNavDataForDir.DebugVector(0), Color.blue, 5f);
            }
            return false;
        }
        if (!searchCondition.IsNavigableDirectionIn(neighborNavDataForDir, moveDir)) {
            return false;
        }
        if (neighborNavDataForDir.isOccupied && neighborNavDataForDir != searchCondition.targetNode) {
            if (searchCondition.excludeOccupied) {
                return false;
            }
            if (neighborNavDataForDir.occupyingAgent.moveState == MoveState.Parked && neighborNavDataForDir != searchCondition.targetNode) {
                return false;
            }
        }
        if (searchCondition.WalkabilityResult(neighborNavDataForDir) == WalkabilityResultType.Walkable) {
            if (neighborNavDataForDir.excludeFromSearch) {
                return false;
            }
            int cost = neighborNavDataForDir.MovementCost(agent, index);
            int newCost = nodeToEval.costFromStart + cost;
            NavSearchData neighborSearchData = neighborNavDataForDir.ConfirmedSearchData();
            if (neighborNavDataForDir.costFromStart == 0) {
                neighborSearchData.costFromStart = newCost;

                // Note, we don't want to run LoadCostAndPriority for FlatNavData because it doesn't inherit the same height logic
                // Just treat it like a regular node for pathfinding
                if (searchCondition.targetNode != null) {
                    neighborNavDataForDir.LoadCostAndPriority(searchCondition.targetNode.position, searchCondition.origin, agent);
                } else {
                    // No target node condition set. Base heuristics on cost only
                    neighborSearchData.costToGoal = 0;
                    neighborSearchData.searchPriority = neighborSearchData.costFromStart;
                }
                neighborSearchData.searchParent = nodeToEval;
                if (useDebugText) {
                    neighborNavDataForDir.RefreshDebugText();
                }
                openList.Add(neighborNavDataForDir);
                neighborNavDataForDir.isInOpenList = true;                
                neighborNavDataForDir.FlagForTempData();
            } else if (newCost < neighborSearchData.costFromStart) {
                neighborSearchData.costFromStart = newCost;
                neighborSearchData.searchPriority = neighborSearchData.costFromStart + neighborSearchData.costToGoal;
                neighborSearchData.searchParent = nodeToEval;
                if (useDebugText) {
                    neighborNavDataForDir.RefreshDebugText();
                }
                if (!neighborNavDataForDir.isInOpenList) {
                    openList.Add(neighborNavDataForDir);
                    neighborNavDataForDir.isInOpenList = true;
                    neighborNavDataForDir.FlagForTempData();
                }
            }
        } else {
            neighborNavDataForDir.excludeFromSearch = true;
            neighborNavDataForDir.FlagForTempData();
            if (detailedDebug) {
                Debug.Log("   is NOT valid:");
                Debug.Log("     potentially walkable:" + neighborNavDataForDir.GetWalkabilityPotential(agent.type));
            }
        }
        return false;
    }

    [System.Diagnostics.ConditionalAttribute("UNITY_EDITORx")]
    private void DrawDebugLine(Vector3 a, Vector3 b, Color c)
    {
        if (drawNavTestLines) {
            Debug.DrawLine(a, b, c, 5);
        }
    }

    [System.Diagnostics.ConditionalAttribute("UNITY_EDITORx")]
    private void Log(string s)
    {
#if UNITY_EDITOR
        if (detailedDebug) {
            Debug.Log(s);
        }
#endif
    }

    public static NavData TargetResourceNodeInPath(List<NavData> path, ItemType seekItemType)
    {
        NavData targetNode = null;
        if (path == null || path.Count == 0) {
            return null;
        }
        for (int i = path.Count - 1; i >= 0; i--) {
            NavData node = path[i];
            if (node.resourceItem == 0 || !(Item.MatchesFilterCache(node.resourceItem, seekItemType))) {
                return targetNode;
            }
            targetNode = node;
        }
        if (path.Count > 0) {
            return path[^1];
        }
        return null;
    }

    private NavData LowestScoreNode(List<NavData> testList, bool searchFromStart)
    {
        int lowestScore = int.MaxValue;
        NavData lowestScoreNode = null;

        // Instead of searching from the start, searching from the end biases the search towards the goal,
        // improving overall search efficiency. On the opposite end, find the highest search priority.
        // If costs are equal, use the alternative search to break the tie (from the start cost first)

        if (searchFromStart) {
            for (int i = 0; i < testList.Count; i ++) {
                NavData searchNode = testList[i];

                if (searchNode.searchPriority < lowestScore) {
                    lowestScore = searchNode.searchPriority;
                    lowestScoreNode = searchNode;
                }
            }
        } else {
            // begin at the end where the goal node is to bias the search towards the goal.
            // This also adjusts for searching for mere "resources" rather than searching for a specific node.
            int last = testList.Count;
            if (last == 0) { 
                return testList[0]; 
            }
            for (int i = last - 1; i >= 0; i --) {
                NavData searchNode = testList[i];

                if (searchNode.searchPriority < lowestScore) {
                    lowestScore = searchNode.searchPriority;
                    lowestScoreNode = searchNode;
                }
            }
        }
        return lowestScoreNode;
    }

    public static float NavHeightForProgress(NavData lastPathNode, NavData nextPathNode, float progressToNextNodePosition, MoveDir moveDir)
    {
        NavMetadata lastPathHeights = lastPathNode.GetOrCreateLocalMetadata();
        NavMetadata nextPathMetadata = nextPathNode.GetOrCreateLocalMetadata();
        float lastHeight = lastPathHeights.pathNavCenter;
        float lastEdgeHeight = lastPathHeights.GetGlobalNavEdge((int)moveDir);
        float nextHeight = nextPathMetadata.pathNavCenter;
    
        if (nextHeight > lastHeight) {
            float distanceToFirst = lastEdgeHeight - lastHeight;
            float distanceToSecond = nextHeight - lastEdgeHeight;
            if (distanceToFirst < distanceToSecond) {
                if (distanceToFirst < 0.01f) {
                    if (progressToNextNodePosition <= 0.25f) {
                        float t = (progressToNextNodePosition * 4f);
                        return Mathf.Lerp(lastHeight, lastEdgeHeight, t);
                    } else {
                        float t = (progressToNextNodePosition - 0.25f) * 1.33f;
                        return Mathf.Lerp(lastEdgeHeight, nextHeight, t);
                    }
                }
                return Mathf.Lerp(lastHeight, nextHeight, progressToNextNodePosition);
            }
        } else if (nextHeight < lastHeight) {
            float distanceToFirst = lastEdgeHeight - lastHeight;
            float distanceToSecond = nextHeight - lastEdgeHeight;
            if (distanceToFirst < distanceToSecond) {
                if (distanceToSecond < 0.01f) {
                    if (progressToNextNodePosition <= 0.75f) {
                        float t = (progressToNextNodePosition * 1.33f);
                        return Mathf.Lerp(lastHeight, lastEdgeHeight, t);
                    } else {
                        float t = (progressToNextNodePosition - 0.75f) * 4f;
                        return Mathf.Lerp(lastEdgeHeight, nextHeight, t);
                    }
                }
                return Mathf.Lerp(lastHeight, nextHeight, progressToNextNodePosition);
            }
        }
        if (progressToNextNodePosition <= 0.5f) {
            return Mathf.Lerp(lastHeight, lastEdgeHeight, progressToNextNodePosition * 2);
        } else {
            float t = Mathf.InverseLerp(0.5f, 1f, progressToNextNodePosition);
            return Mathf.Lerp(lastEdgeHeight, nextHeight, t);
        }
    }

    public HashSet<NavData> debugActiveTempNavNodes = new HashSet<NavData>(); 

    [System.Diagnostics.ConditionalAttribute("UNITY_EDITORx")]
    private static void ClearLog(NavData source)
    {
    }

    [System.Diagnostics.ConditionalAttribute("UNITY_EDITORx")]
    private static void Log(NavData source, string text)
    {
    }

    public NavData CreateNavNodeForPool()
    {
        NavData n = new NavData(GridPos.Zero);
        n.CreateMetadata();
        n.SetVisible(true);
        n.isFromPool = true;
        return n;
    }

    public void OnPooledNavNodeGet(NavData node)
    {
    }

    public void OnPooledNavNodeReleased(NavData node)
    {
        node.Reset();
    }
}
