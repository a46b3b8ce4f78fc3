/*
 * Represents one grid cell in the agent navigation graph. Each cell holds a position, a bit-packed
 * set of state flags, the block it belongs to and metadata that is created lazily: nav modifiers,
 * world position, the neighbor array and search data. LoadBlockAttributes copies block data and
 * decides whether metadata should be built up front. CalcLocalMetadata and CalcNavNeighbors then
 * derive modifiers, heights and neighbors, and the GetOrCreate helpers build them on first use.
 * Pathfinding reads walkability, direction rules and cost estimates from the cell and stores
 * per-search data that FlagForTempData registers for clearing. The cell also passes agent enter
 * and leave events to sensors and overlay structures, and can be written to and read back from
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class NavData
{
    /// <summary>
    /// Bit set holding every boolean state of the node; each property in the Flags region reads or
    /// writes exactly one of the constants below.
    /// </summary>
    private int flags;

    /// <summary>
    /// Each constant is a distinct power of two, so the states combine freely in flags without
    /// overlapping.
    /// </summary>
    private const int flagIsPipePath = 1;
    private const int flagIsSubNode = 2;
    private const int flagIsAltNode = 4;
    private const int flagInPreview = 8;
    private const int flagIsVisible = 16;
    private const int flagIsBuildingObstructed = 32;
    private const int flagOutOfBounds = 64;
    private const int flagQueuedForReAssess = 128;
    private const int flagPingStuckAgents = 256;
    private const int flagClearTempData = 512;
    private const int flagIsExcludedFromSearch = 1024;
    private const int flagInOpenList = 2048;
    private const int flagHasSensors = 4096;
    private const int flagPreloadMetadata = 8192;
    private const int flagIsWaterRoute = 16384;
    private const int flagIsFromPool = 32768;

    /// <summary>
    /// Plain field kept separate from flags; IsOccupiedRecursive returns it, and
    /// AllowsBuildingOutput and PingStuckAgents test it directly.
    /// </summary>
    public bool isOccupied;

    /// <summary>
    /// Null until GetOrCreateLocalMetadata, CalcOrCreateLocalMetadataIfNecessary or a deserialized
    /// pooled node creates it. Code that reads it directly (navNeighbors, SetNavModifier,
    /// CalcNavModifier, CreateNavNeighborArray) needs it to exist first.
    /// </summary>
    public NavMetadata navMetadata;
    public ItemConveyor occupyingAgent;
    /// <summary>
    /// Readonly grid key; sensors in BuildingManager are stored under this position, and
    /// deserialization looks nodes up by it.
    /// </summary>
    public readonly GridPos position;
    public NavPathType navPathType;
    public Block parentBlock;
    
    public NavData(GridPos p)
    {
        position = p;
    }
    
    /// <summary>
    /// Registers the node once per search in NavManager.modifiedNavPositions; the flag blocks
    /// duplicate entries until ClearTempSearchData clears it, after which the next call adds the
    /// node again.
    /// </summary>
    public void FlagForTempData()
    {
        if (flagForTempDataClear)
            return;
        
        NavManager.Instance.modifiedNavPositions.Add(this);
        flagForTempDataClear = true;
    }

    /// <summary>
    /// Undoes everything FlagForTempData and a search left behind: the open-list, excluded and
    /// clear-pending bits, plus the stored costs in searchData. The flagClearTempData bit must be
    /// cleared here so the node can be registered again in the next search.
    /// </summary>
    public virtual void ClearTempSearchData()
    {
        flags &= ~flagInOpenList;
        flags &= ~flagIsExcludedFromSearch;
        flags &= ~flagClearTempData;
        if (navMetadata?.searchData != null)
            navMetadata.searchData.Clear();
    }

    /// <summary>
    /// Detaches the node from its block and occupant and resets the metadata in place; the flags
    /// bit set is not touched.
    /// </summary>
    public void Reset()
    {
        parentBlock = null;
        occupyingAgent = null;
        navMetadata?.Reset();
    }

    [Conditional("UNITY_EDITORx")]
    public void UpdateDebugText()
    {
    }

    [Conditional("UNITY_EDITORx")]
    void ClearDebugText()
    {
    }

    [Conditional("UNITY_EDITORx")]
    public void RefreshDebugText()
    {
        TryGetDebugNode()?.Refresh();
    }

    /// <summary>
    /// Looks for the node to step back into when reversing. It tries the exact opposite direction
    /// first, then that direction rotated by +1 and then by -1, and accepts each only if both ends
    /// have a connected path. As a last resort it returns the plain opposite neighbor when that
    /// neighbor is potentially walkable for agentFilter, or null if none of these succeed.
    /// </summary>
    public NavData ReverseNode(MoveDir forwardMoveDir, ItemType agentFilter )
    {
        var testDir = GridData.InverseMove(forwardMoveDir);

        if (IsValidReverseNode(testDir, out var n1))
            return n1;
        
        var left = GridData.RotateMoveDir(testDir, 1);
        if (IsValidReverseNode(left, out var n2))
            return n2;
        
        var right = GridData.RotateMoveDir(testDir, -1);
        if (IsValidReverseNode(right, out var n3))
            return n3;
        
        var n = GetNeighbor(testDir);
        if (n != null && n.IsPotentiallyWalkable(agentFilter))
            return n;
        
        return null;
    }

    /// <summary>
    /// targetNode is always assigned, even when false is returned; callers only use it on true.
    /// Both this node and the target need a path structure, and the link must be marked connected
    /// from each side (dir here and its inverse on the target).
    /// </summary>
    bool IsValidReverseNode(MoveDir dir, out NavData targetNode)
    {
        targetNode = GetNeighbor(dir);
        
        var revDir = GridData.InverseMove(dir);

        if (!TryGetPathStructure(out var myPath))
            return false;

        if (targetNode != null && targetNode.TryGetPathStructure(out var target) )
        {
            if (myPath.connectedNeighbors[(int) dir] && 
                target.connectedNeighbors[(int) revDir])
            {
                return true;
            }
        }

        return false;
    }

    
    /// <summary>
    /// Guards against None and against indices past the neighbor array, which has 4 or 6 slots
    /// depending on CreateNavNeighborArray. Reading navNeighborsDynamic builds the metadata and the
    /// neighbors if they are missing.
    /// </summary>
    public NavData GetNeighbor(MoveDir moveDir)
    {
        if (moveDir == MoveDir.None)
            return null;

        if ((int) moveDir >= navNeighborsDynamic.Length)
            return null;
        
        return navNeighborsDynamic[(int) moveDir];
    }
    
    public bool isFixedOneWay => specifiedOneWayDirection != MoveDir.None;

    /// <summary>
    /// Rebuilds navModifier from zero, so values set by earlier calls do not carry over. For
    /// non-pipe nodes, a position below -0.125 gets only 16, and a blocked space above gets only
    /// 32. Both cases return before the path-type and block modifiers are added. Conveyor belts and
    /// chutes skip the check of the space above.
    /// </summary>
    void CalcNavModifier()
    {
        navMetadata.navModifier = 0;
        
        if (!isPipePath)
        {
            if (position.y < -.125f) //can't enter water
            {
                SetNavModifier(16);
                return;
            }

            if (navPathType != NavPathType.ConveyorBelt && navPathType != NavPathType.Chute)
            {
                // Any path structure in the block above, or a structure whose center is not
                // navigable, marks this node with 32 and stops.
                var up = BlockManager.Instance.GetBlock(position.Up);
                if (up != null)
                {
                    if (up.structure != null && !Structure.IsCenterNavigable(up.structure.type))
                    {
                        SetNavModifier(32);
                        return;
                    }

                    if (up.pathStructure != null)
                    {
                        SetNavModifier(32);
                        return;
                    }
                }
            }
        }
        
        // Combines the fixed mask for the path type with whatever the parent block currently adds,
        // then applies it in one SetNavModifier call.
        var baselineModifiers = NavModifiersForPathType(navPathType);
        if (parentBlock != null)
            baselineModifiers |= parentBlock.CurrentNavModifier();
            
        SetNavModifier(baselineModifiers);
    }
    
    /// <summary>
    /// Returns a fixed modifier mask per path type, and 0 for types not listed (for example
    /// Unwalkable and None). IsNavigationCompatible tests these same masks against per-agent
    /// values, so changing a value here changes which agents may use that path type.
    /// </summary>
    private static int NavModifiersForPathType(NavPathType t)
    {
        switch (t)
        {
            case NavPathType.Road:
                return 78208;
            case NavPathType.FootPath:
                return 77952;
            case NavPathType.StairSteps:
                return 12928;
            case NavPathType.Chute:
            case NavPathType.ConveyorBelt:
                return 1024;
            case NavPathType.ManaPipe:
            case NavPathType.WaterPower:
            case NavPathType.SteamPipe:
            case NavPathType.Omni:
                return 2048;
            case NavPathType.OceanShore:
                return 45056;
            case NavPathType.OceanSurface:
                return 32768;
            case NavPathType.Rail:
                return 94208;
            case NavPathType.TerrainGrass:
                return 94208;
            case NavPathType.Sky:
                return 65536;
        }

        return 0;
    }

    /// <summary>
    /// Copies obstruction and path type from the block and sets preloadMetadata: true when there is
    /// an overlay structure or when the path type is not one of the terrain, sky, ocean, unwalkable
    /// or none types. Later, CalcOrCreateLocalMetadataIfNecessary and the TestForInitial methods
    /// use this flag. An occupant that cannot travel on the new path type is removed and refunded
    /// right away. Metadata is not recalculated here.
    /// </summary>
    public virtual void LoadBlockAttributes(Block b, NavPathType precalculatedPathType)
    {
        parentBlock = b;
        
        if (b != null)
        {
            isBuildingObstructed = b.obstructingBuilding != null;
        }
        else
        {
            isBuildingObstructed = false;
        }
        
        navPathType = precalculatedPathType;

        if (b?.overlayStructure != null)
        {
            preloadMetadata = true;
        }
        else if (navPathType == NavPathType.TerrainGrass ||
                 navPathType == NavPathType.Sky ||
                 navPathType == NavPathType.OceanSurface ||
                 navPathType == NavPathType.OceanShore ||
                 navPathType == NavPathType.Unwalkable ||
                 navPathType == NavPathType.None
            )
        {
            preloadMetadata =false;
        }
        else
        {
            preloadMetadata = true;
        }


        isPipePath = NavManager.IsPipePathType(navPathType);

          
        if (occupyingAgent != null)
        {
            if (!IsNavigationCompatible(occupyingAgent.type, navPathType))
            {
                occupyingAgent.RemoveAndRefund();
            }
        }
    }
    
    /// <summary>
    /// Sets or clears bits on navModifier, which must already exist. When the game is not loading,
    /// setting any bit that shares a bit with 56 (8, 16 or 32, which includes the 16 and 32 used by
    /// CalcNavModifier) makes agents whose current path uses this node recalculate. Clearing bits
    /// never triggers that.
    /// </summary>
    public  void SetNavModifier(int modifierFlag, bool nextState = true)
    {
        if (nextState)
        {
            navMetadata.navModifier |= modifierFlag;
            
            
            if (!GameManager.isLoading && ((modifierFlag & 56) > 0))
                QueuePathRecalcIfInAgentPath();
        }
        else
        {
            navMetadata.navModifier &= ~modifierFlag;
        }
    }

    /// <summary>
    /// Order matters: modifiers come first, then the world vector (whose offset depends on the
    /// structure), heights, water sides and finally the one-way direction from the parent block, or
    /// None without one. Every step writes straight into navMetadata.
    /// </summary>
    public virtual void CalcLocalMetadata()
    {
        CalcNavModifier();
        
        navMetadata.worldVector = WorldVector();
        CalcLocalMetadataNavHeights();
        navMetadata.waterNavigability = WaterNavigability();
        
        if (parentBlock != null )
            navMetadata.specifiedOneWayDirection =  (MoveDir) parentBlock.CalcSpecifiedOneWayDirection();
        else
            navMetadata.specifiedOneWayDirection = MoveDir.None;
    }

    /// <summary>
    /// Center height is half the grid y, e.g. y = 3 gives 1.5; the same value is passed to
    /// SetGlobalNavEdges.
    /// </summary>
    public virtual void CalcLocalMetadataNavHeights()
    {
        navMetadata.pathNavCenter = position.y * .5f;
        navMetadata.SetGlobalNavEdges(navMetadata.pathNavCenter) ;
    }

    /// <summary>
    /// Reports any item the block's source defines, harvestable or not. Ocean tiles without such a
    /// source report Water.
    /// </summary>
    public ItemType potentialResourceItem
    {
        get
        {
            if (TryGetItemSource(out var source) && source.item != ItemType.None)
                return source.item;
            if (navPathType == NavPathType.OceanShore || navPathType == NavPathType.OceanSurface)
                return ItemType.Water;

            return ItemType.None;
        }
    }

    /// <summary>
    /// Same as potentialResourceItem except that the source must also be harvestable right now.
    /// </summary>
    public ItemType resourceItem
    {
        get
        {
            if (TryGetItemSource(out var source) && source.IsHarvestable() )
                return source.item;
            if (navPathType == NavPathType.OceanShore || navPathType == NavPathType.OceanSurface)
                return ItemType.Water;

            return ItemType.None;
        }
    }

    /// <summary>
    /// The base node only has its own occupant; the name and virtual method let overrides clear
    /// occupants of related nodes too.
    /// </summary>
    public virtual void ClearOccupyingAgentsRecursive()
    {
        if (occupyingAgent != null)
            occupyingAgent.RemoveAndRefund();
    }

    /// <summary>
    /// Raises each of the four terrain edge heights to at least -0.125, adds 4 and stores it. The
    /// center is the midpoint of the lowest and highest result. Example: edges 1, 2, -1, 0.5 become
    /// 5, 6, 3.875, 4.5, so the center is (6 + 3.875) / 2 = 4.9375.
    /// </summary>
    private void CalcSkyNavEdges()
    {
        var max = float.MinValue;
        var min = float.MaxValue;
        for (int i = 0; i < 4; i++)
        {
            var v = TerrainManager.GlobalEdgeHeight(position.x, position.z, i);
            v = Mathf.Max(v, -.125f);
            v += 4;
            navMetadata.SetGlobalNavEdge(i, v);
            if (v > max)
                max = v;
            if (v < min)
                min = v;
        }

        navMetadata.pathNavCenter = (max + min) * .5f;
    }
        
    /// <summary>
    /// Only ocean types get bits. Bit i is set when the block below has its lowest corner toward
    /// direction i at or under -0.125. Example: directions 0 and 2 qualify, so the result is 5.
    /// </summary>
    byte WaterNavigability()
    {
        byte result = 0;
        
        if (navPathType != NavPathType.OceanSurface && navPathType != NavPathType.OceanShore)
            return result;
        
        for (int i = 0; i < 4; i++)
        {
            var val = BlockManager.Instance.CombinedFillDataForPos(position.Down).MinCornerInDirection(i);
            if (val <= -.125f)
                GameUtility.SetFlag(ref result, i);
        }
        
        return result;
    }

    /// <summary>
    /// Tests the bit WaterNavigability set for this direction, creating metadata first if needed.
    /// </summary>
    public bool IsWaterNavigable(MoveDir moveDir)
    {
        int i = (int) moveDir;
        var m = GetOrCreateLocalMetadata();
        
        return (m.waterNavigability & 1 << i) > 0;
    }

    public MoveDir DefaultMoveDir()
    {
        if (TryGetPathStructure(out var path) )
        {
            return path.DefaultMoveDir(this);
        }

        return MoveDir.None;
    }
    
    /// <summary>
    /// Cleans up whatever depends on this node before it changes or goes away. It removes auto
    /// movers, makes agents routed through the node recalculate, and unlinks every sensor at this
    /// position before deleting its list from BuildingManager.
    /// </summary>
    public virtual void RemoveDependentData()
    {
        ClearAutoMovers();
        QueuePathRecalcIfInAgentPath();

        if (hasSensors)
        {
            if (BuildingManager.Instance.sensors.TryGetValue(position, out var sensors))
            {
                foreach (var s in sensors)
                {
                    s.linkedNode = null;
                }
                
                sensors.Clear();
                BuildingManager.Instance.sensors.Remove(position);
            }
            
            hasSensors = false;
        }
    }

    public virtual bool IsOccupiedRecursive()
    {
        return isOccupied;

    }

    public void QueueForReAssess()
    {
        flags |= flagQueuedForReAssess;
    }

    /// <summary>
    /// Only PhysicalItemMover and ManaPipeItem occupants are removed and refunded; any other agent
    /// stays.
    /// </summary>
    public virtual void ClearAutoMovers()
    {
        var agent = occupyingAgent;
        if (agent != null && 
            (agent.type==ItemType.PhysicalItemMover || 
            agent.type==ItemType.ManaPipeItem))
        {
            agent.RemoveAndRefund();
            return;
        }
    }

    /// <summary>
    /// Non-pipe nodes accept face directions 0 to 3 and 8 and reject 4 to 7 and anything above 8;
    /// pipe nodes accept every direction.
    /// </summary>
    public virtual bool IsCompatiblePathDir(int worldDir)
    {
        if (isPipePath)
        {
            return true;
        }

        if (worldDir == 8)
            return true;
        if (worldDir >= 4)
            return false;

        return true;
    }
    
    /// <summary>
    /// Decides whether the given corner borders grass. The node must not be above the column's
    /// maximum height. The corner's terrain grid height must equal the block's own corner height,
    /// rounded to half-unit steps and no lower than position.y (e.g. a corner height of 1.4 gives
    /// round(2.8) = 3). The diagonal neighbor's facing corner must be at the same height, both its
    /// block at that height and its top terrain block must allow grass borders, and its derived
    /// terrain must be Grass or DarkGrass.
    /// </summary>
    public bool IsGrassCorner(int cornerIndex)
    {
        //corner is on edge of terrain
        var c = position.AsCoord;

        var minMax = TerrainManager.MinMaxForGlobalCoord(c.x, c.z);
        if (position.y > minMax.Item2)
            return false;


        //corner is at matching height
        var cornerBlockHeight = TerrainManager.GridHeightForCorner(c, cornerIndex);
        var blockHeight = Mathf.Max(Mathf.RoundToInt(parentBlock.data.combinedFillData.GetGlobalCornerHeight(cornerIndex) / .5f), position.y);
        
        if (cornerBlockHeight != blockHeight)
            return false;
        
        //corner doesn't change terrain type (from same height neighbors)
        //this method of calculating heights/ terrain types was designed for nav checks.
        //it's probably accurate as possible for the check, but it isn't guaranteed to match the visual terrain
        
        var offsetC = GridData.OffsetForCorner(cornerIndex);
        var matchingHeightCorner = c.Offset(offsetC);
        
        var nextCHeight = TerrainManager.GridHeightForCorner(matchingHeightCorner, GridData.Inverse(cornerIndex) );
        if (cornerBlockHeight == nextCHeight)
        {
            if (!Block.AllowsGrassBorder(BlockManager.Instance.GetBlock(matchingHeightCorner.x, blockHeight, matchingHeightCorner.z)))
                return false;

            if (Block.AllowsGrassBorder(BlockManager.Instance.TopTerrainBlock(matchingHeightCorner.x, matchingHeightCorner.z)))
            {
                var light = TerrainManager.DerivedTerrainTypeForGlobalCoord(matchingHeightCorner.x, matchingHeightCorner.z);
                if (light == TerrainType.Grass || light == TerrainType.DarkGrass)
                    return true;
            }
        }
        
        return false;
    }

    /// <summary>
    /// Reads navNeighbors directly, so metadata and the neighbor array must already exist. The
    /// neighbor counts only if its block allows a grass border, it sits at its column's lowest
    /// block y, and its derived terrain is Grass or DarkGrass.
    /// </summary>
    public bool IsGrassNeighbor(int facingDir)
    {
        var n = navNeighbors[facingDir];
        
        if (n != null && Block.AllowsGrassBorder(n.parentBlock) && n.position.y == TerrainManager.MinBlockYForGlobalCoord(n.position.x, n.position.z))
        {
            var light = TerrainManager.DerivedTerrainTypeForGlobalCoord(n.position.x, n.position.z);
            if (light == TerrainType.Grass || light == TerrainType.DarkGrass)
                return true;
        }
        return false;
    }

    /// <summary>
    /// pathIndex is used both as the slot in the neighbor array and to look up the face direction.
    /// The neighbor is returned only if it has the same path type and that face direction passes
    /// IsCompatiblePathDir.
    /// </summary>
    public NavData MatchingPathNeighbor(int pathIndex)
    {
        var i = GridData.faceDirections[pathIndex];
        
        var n = navNeighborsDynamic[pathIndex];
        if ( n != null && n.navPathType == navPathType && IsCompatiblePathDir(i))
        {
            return n;
        }

        return null;
    }

    public virtual NavDataType DataType()
    {
        if (isPipePath)
            return NavDataType.Pipe;

        return NavDataType.Flat;
    }

    /// <summary>
    /// CalcNavModifier runs before GetOrCreateLocalMetadata here, so navMetadata must already exist
    /// when this is called. Each slot i is filled with the node in face direction
    /// faceDirections[i]. Pipes and conveyor belts then store the single direction their path
    /// structure allows; every other node stores None.
    /// </summary>
    public virtual void CalcNavNeighbors()
    {
        CalcNavModifier();
        var metadata = GetOrCreateLocalMetadata();
        if (metadata.navNeighbors == null)
            CreateNavNeighborArray();

        for (int i = 0; i < metadata.navNeighbors.Length; i++)
        {
            var d = GridData.faceDirections[i];
            var n = CalcAgentPathNeighbor(d);
            metadata.navNeighbors[i] = n;
        }
        
        if (TryGetPathStructure(out var pathStructure))
        {
            if (Structure.IsPipe(pathStructure.type) || navPathType == NavPathType.ConveyorBelt)
            {
                metadata.onlyViableNextMoveDir = pathStructure.GetSoloMoveDirection(this);
                return;
            }
        }
        
        metadata.onlyViableNextMoveDir = MoveDir.None;
    }

    /// <summary>
    /// Edges are connectable when they differ by less than 0.25; 1.0 and 1.2 pass, 1.0 and 1.25 do
    /// not.
    /// </summary>
    protected static bool IsNavigableHeightDifference(float edge1, float edge2)
    {
        return Mathf.Abs(edge1 - edge2) < .25f;
    }

    /// <summary>
    /// Checks run in order: a fixed one-way node forbids every other exit direction, chutes allow
    /// any remaining direction, pipe paths need a pipe facing that way, and everything else is
    /// open.
    /// </summary>
    public bool IsNavigableDirectionOut(MoveDir moveDirectionOut)
    {
        if (isFixedOneWay && moveDirectionOut != specifiedOneWayDirection)
            return false;

        //chutes are always fully connected, even though they have inlet / outlets (animations etc)
        if (navPathType == NavPathType.Chute)
            return true;

        if (pathStructure is PipePath p)
            return p.HasPathFacing(moveDirectionOut);

        return true;
    }
    
    /// <summary>
    /// The inlet is on the side opposite the movement, so moving in direction D needs an inlet
    /// facing InverseMove(D). Chutes, pipes and rails without a path structure skip the inlet test.
    /// A fixed one-way node rejects entry that moves against its one-way direction.
    /// </summary>
    public bool IsNavigableDirectionIn(MoveDir movementDirectionIntoNode)
    {
        var facing = GridData.InverseMove(movementDirectionIntoNode);
        if (navPathType == NavPathType.Chute || 
            isPipePath || 
            navPathType == NavPathType.Rail)
        {
            var pathStructure = this.pathStructure;
            if (pathStructure != null)
            {
                if (!pathStructure.HasPathInletFacing(facing))
                    return false;
            }
        }

        if (isFixedOneWay)
        {
            var oppositeDir = GridData.InverseMove(specifiedOneWayDirection);
            if (movementDirectionIntoNode == oppositeDir)
                return false;
        }

        return true;
    }
    
    /// <summary>
    /// Returns whatever node NavManager holds at the offset position, which may be null.
    /// </summary>
    public virtual NavData CalcAgentPathNeighbor(int dirInt)
    {
        var offset = position.Offset(dirInt);
        return NavManager.GetNode(in offset);
    }
    
    [Conditional("UNITY_EDITORx")]
    public virtual void RemoveDebugNode()
    {
    }

    /// <summary>
    /// Uses the same per-path-type mask as NavModifiersForPathType and tests a different value for
    /// each group of agent types. ItemType.None is compatible with every path type, and agent types
    /// not listed are compatible with none.
    /// </summary>
    protected static bool IsNavigationCompatible(ItemType agentType, NavPathType pathType)
    {
        var modifiers = NavModifiersForPathType(pathType);
        
        switch (agentType)
        {
            case ItemType.PhysicalItemMover:
                return GameUtility.IsShiftedFlagSet(modifiers, 1024);
            
            case ItemType.ManaPipeItem: //Mana Pipe Movers
                return GameUtility.IsShiftedFlagSet(modifiers, 2048);
            
            case ItemType.Worker:
                return GameUtility.IsShiftedFlagSet(modifiers, 4096);
            
            case ItemType.Wagon:
            case ItemType.Harvester:
            case ItemType.Caravan:
                return GameUtility.IsShiftedFlagSet(modifiers, 8192);
            
            case ItemType.RailCart:
            case ItemType.SteamTrainEngine:
            case ItemType.Boxcar:
            case ItemType.TankCar:
            case ItemType.HopperCar:
            case ItemType.RailCartWooden:
                return GameUtility.IsShiftedFlagSet(modifiers, 16384);
            
            case ItemType.FishingBoat:
            case ItemType.CargoBoat:
            case ItemType.Raft:
                return GameUtility.IsShiftedFlagSet(modifiers, 32768);
            
            case ItemType.Airship:
                return GameUtility.IsShiftedFlagSet(modifiers, 65536);
            
            case ItemType.None:
                return true;
            
            default:
                return false;
        }
    }

    public bool IsPotentiallyWalkable(ItemType agentType)
    {
        return GetWalkabilityPotential(agentType) == WalkabilityResultType.Walkable;
    }

    /// <summary>
    /// The order of checks decides which reason is reported. None and Airship are always walkable.
    /// Unwalkable path types fail unless the node is queued for reassessment. Then the 32 modifier
    /// (overhead), the 8 modifier (gate) and agent compatibility are checked. Metadata is created
    /// if missing.
    /// </summary>
    public virtual WalkabilityResultType GetWalkabilityPotential(ItemType agentType)
    {
        if (agentType == ItemType.None )
            return WalkabilityResultType.Walkable;
        
        if (agentType == ItemType.Airship)
            return WalkabilityResultType.Walkable;
        
        if (navPathType == NavPathType.Unwalkable && !isQueuedForReAssess)
            return WalkabilityResultType.UnwalkablePathType;
        
        var metadata = GetOrCreateLocalMetadata();
        
        if (GameUtility.IsShiftedFlagSet(metadata.navModifier, 32))
            return WalkabilityResultType.OverheadBlocked;
        
        if (GameUtility.IsShiftedFlagSet(metadata.navModifier, 8))
            return WalkabilityResultType.GateBlocked;
        
        if (!IsNavigationCompatible(agentType, navPathType))
            return WalkabilityResultType.NotCompatibleWithAgent;
        
        return WalkabilityResultType.Walkable;
    }
    
    /// <summary>
    /// Without an agent every step costs 1; otherwise the agent supplies the penalty for entering
    /// this node from dirInt.
    /// </summary>
    public virtual int MovementCost(ItemAgent agent, int dirInt)
    {
        if (agent == null)
            return 1;
        
        var penalty = agent.MovePenaltyForNode(this, dirInt);

        return penalty;
    }

    private bool ShouldApplyDirectionalPenalty(int start, int target, int test)
    {
        return (start < target && test < start || start > target && test > start );
    }

    /// <summary>
    /// Along one axis, a node beyond the start on the side away from the target gets
    /// NavManager.directionalPenalty; any other node gets 1. Example: start 2, target 10, node at 1
    /// is penalised, node at 5 costs 1. Equal start and target never penalise.
    /// </summary>
    private int DirectionalPenalty(int start, int target, int test)
    {
        if (start < target && test < start || start > target && test > start )
            return NavManager.directionalPenalty;
        
        return 1;
    }
    
    /// <summary>
    /// Only boats get a value: the squared straight-line distance in x and z, e.g. offsets 3 and 4
    /// give 25. Any null argument gives 0.
    /// </summary>
    public int SecondaryCostToTarget(NavData target, NavData start, ItemAgent agent)
    {
        if (target == null || start == null || agent == null)
            return 0;
        
        if (Item.IsBoat(agent.type))
        {
            var dx = target.position.x - position.x;
            var dz = target.position.z - position.z;
            return dx * dx + dz * dz;
        }
        
        return 0;
    }

    /// <summary>
    /// Writes the heuristic and priority into this node's search data, creating metadata, neighbors
    /// and search data if needed, so costFromStart must be set before this is called. Boats use the
    /// x and z distance and get an extra 50 on nodes not flagged as water routes. Other agents use
    /// distance plus directional penalties, scaled by the agent's guess penalty. Example: start
    /// (0,0), target (10,0), node (3,2) gives (1 + 7 + 1 + 2) × penalty = 11 × penalty.
    /// </summary>
    public void LoadCostAndPriority(GridPos targetPos, GridPos startPos, ItemAgent agent)
    {
        var sd = ConfirmedSearchData();
        
        if(agent != null && Item.IsBoat(agent.type))
        {
            var deltaX = Mathf.Abs(targetPos.x - position.x);
            var deltaZ = Mathf.Abs(targetPos.z - position.z);
            sd.costToGoal = deltaZ + deltaX;
            if ((flags & flagIsWaterRoute) > 0)
                sd.searchPriority = sd.costFromStart + sd.costToGoal;
            else
                sd.searchPriority = sd.costFromStart + sd.costToGoal + 50;

            return;
        }
        var dir = DirectionalPenalty(startPos.x, targetPos.x, position.x);
        var dirB = DirectionalPenalty(startPos.z, targetPos.z, position.z);
        
        var dx = Mathf.Abs(targetPos.x - position.x);
        var dz = Mathf.Abs(targetPos.z - position.z);
        

        var penalty = 1; 
        
        if (agent != null)
            penalty = agent.GuessPenaltyForNode(this);

        sd.costToGoal = (dir + dx + (dirB + dz)) * penalty;
        sd.searchPriority = sd.costFromStart + sd.costToGoal;

    }

    /// <summary>
    /// Same estimate as LoadCostAndPriority without the boat +50 and without storing anything. A
    /// null target or agent gives 1; start is read before the boat check, so it must not be null.
    /// </summary>
    public int GuessCostToTarget(NavData target, NavData start, ItemAgent agent)
    {
        if (target == null || agent == null)
            return 1;

        var startPos = start.position;
        var targetPos = target.position;
        var current = position;

        if (Item.IsBoat(agent.type))
        {
            var deltaX = Mathf.Abs(targetPos.x - current.x);
            var deltaZ = Mathf.Abs(targetPos.z - current.z);
            return deltaX + deltaZ;
        }

        var dir = DirectionalPenalty(startPos.x, targetPos.x, current.x);
        var dirB = DirectionalPenalty(startPos.z, targetPos.z, current.z);

        var dx = Mathf.Abs(targetPos.x - current.x);
        var dz = Mathf.Abs(targetPos.z - current.z);

        var penalty = agent.GuessPenaltyForNode(this);

        return (dir + dx + (dirB + dz)) * penalty;
    }
    
    /// <summary>
    /// Creates a NavData from a pool, while loading from save etc.
    /// </summary>
    public static NavData DeserializedNode(string nodeString)
    {
        // The first '/'-separated part decides the kind of node. If it contains '.', it is read as
        // a world vector and a pooled temporary node is returned at that vector. Otherwise it is
        // read as a grid position and the existing node is looked up. A missing node at y 1500
        // becomes a pooled node at height 10. Any other missing node logs an error and returns
        // null.
        if (nodeString != null)
        {
            var subStrings = nodeString.Split('/');
            if (subStrings.Length == 0)
            {
                Debug.LogError("Unable to parse node: " + nodeString);
                return null;
            }
            
            var firstString = subStrings[0];

            if (firstString.Contains('.'))
            {
                if (GridPos.TryReadVector(firstString, out var v))
                {
                    var newNode = NavManager.Instance.navNodePool.Get();
                    newNode.navMetadata.worldVector = v;
                    return newNode;
                }
            }
            else if (GridPos.TryReadPosition(firstString, out var p))
            {
                var baseNode = NavManager.Instance.GetData(p);

                if (baseNode == null)
                {
                    if (p.y == 1500) //generator turbine
                    {
                        var newNode = NavManager.Instance.navNodePool.Get();
                        newNode.navMetadata.worldVector = new Vector3(p.x, 10, p.z);
                        return newNode;
                    }

                    Debug.LogError("Unable to load nav at pos " + p);
                    return null;
                }

                // With exactly two parts, "alt" selects the alt node and any other text must be an
                // integer index into the sub nodes; failures log an error and return null.
                if (subStrings.Length == 2)
                {
                    if (subStrings[1] == "alt")
                    {
                        var alt = baseNode.AltNode();
                        if (alt == null)
                        {
                            Debug.LogError("Tried to load alt node but couldn't find it " + p);
                            return null;
                        }
                        
                        return alt;
                    }
                    else
                    {
                        var sub = baseNode.SubNodes();
                        if (sub == null)
                        {
                            Debug.LogError("Tried to load sub nodes but couldn't find them " + p);
                            return null;
                        }

                        if (int.TryParse(subStrings[1], out int index))
                        {
                            if (index >= sub.Length)
                            {
                                Debug.LogError("Sub node index " + index + " out of bounds of node " + baseNode.position);
                                return null;
                            }
                            
                            return sub[index];
                        }
                        else
                        {
                            Debug.LogError("Unable to parse subNode Index " + subStrings[1] + " on " + baseNode.position);
                           return null;
                        }
                    }
                }

                return baseNode;
            }
        }

        return null;
    }
    
    /// <summary>
    /// Pooled nodes write their world vector with one decimal in the invariant culture, so the text
    /// always contains '.', which is how DeserializedNode tells it from a grid position. Other
    /// nodes write only the grid position with no '/' suffix.
    /// </summary>
    public virtual string SerializedValue()
    {
        if (isFromPool)
        {
            var v = navMetadata.worldVector;
            return string.Format(CultureInfo.InvariantCulture, "{0:F1},{1:F1},{2:F1}", v.x, v.y, v.z);
        }
        return GridPos.Write(position);
    }

    /// <summary>
    /// A node at the zero position with metadata is shown with its world vector, so pooled
    /// temporary nodes can be told apart in logs.
    /// </summary>
    public override string ToString()
    {
        if (isAltNode)
            return "AltNav " + position;
        if (position.Equals(GridPos.Zero) && navMetadata != null)
        {
            var v = navMetadata.worldVector;
            return  $"TempNav {v}";
        }
        return "Nav "+ position;
    }

    /// <summary>
    /// Only the four horizontal slots are searched, using neighbors that are built if missing; -1
    /// means other is not a horizontal neighbor.
    /// </summary>
    public int DirTo(NavData other)
    {
        
        //use dynamic neighbors as this is a narrow purpose function (rails, chutes, raft)
        var dirs = navNeighborsDynamic;
        for (int i = 0; i < 4; i++)
        {
            if (dirs[i] == other)
                return i;
        }

        return -1;
    }

    /// <summary>
    /// Finds the direction from startNode to this node. For sub nodes, the start's sub-node
    /// neighbors are checked before its regular neighbors in each of the four horizontal slots.
    /// Slots 4 and 5, present only in six-slot arrays, map to Up and Down. Anything else gives
    /// None.
    /// </summary>
    public MoveDir MovingDirFrom(NavData startNode)
    {
        if (startNode == null)
        {
            Debug.LogWarning("null start node");
            return MoveDir.None;
        }

        var neighbors = startNode.GetOrCreateNavNeighbors();
        for (int i = 0; i < 4; i++)
        {
            if (isSubNode && startNode.TryGetSubNodeNeighbors(out var subNodes))
            {
                if (subNodes[i] == this)
                    return (MoveDir) i;
            }
            
            if (neighbors[i] == this)
                return (MoveDir) i;
        }

        if (neighbors.Length >= 5)
        {
            if (neighbors[4] == this)
                return MoveDir.Up;
            if (neighbors.Length >= 6 && neighbors[5] == this)
                return MoveDir.Down;
        }
        
        return MoveDir.None;
    }
    
    #region Flags
    /// <summary>
    /// Each property below reads or writes one bit of flags; the ones with private setters
    /// (reassess, bounds, obstruction, visibility) are changed only from inside this class.
    /// </summary>
    public bool excludeFromSearch
    {
        get => (flags & flagIsExcludedFromSearch) > 0;
        set
        {
            if (value)
                flags |=flagIsExcludedFromSearch;
            else
                flags &= ~flagIsExcludedFromSearch;
        }
    }
    public bool isWaterRoute
    {
        get => (flags & flagIsWaterRoute) > 0;
        set
        {
            if (value)
                flags |=flagIsWaterRoute;
            else
                flags &= ~flagIsWaterRoute;
        }
    }
    public bool isInOpenList
    {
        get => (flags & flagInOpenList) > 0;
        set
        {
            if (value)
                flags |= flagInOpenList;
            else
                flags &= ~flagInOpenList;
        }
    }
    public bool flagForTempDataClear
    {
        get => (flags & flagClearTempData) > 0;
        set
        {
            if (value)
                flags |= flagClearTempData;
            else
                flags &= ~flagClearTempData;
        }
    }
    public bool flagForPing
    {
        get => (flags & flagPingStuckAgents) > 0;
        set
        {
            if (value)
                flags |= flagPingStuckAgents;
            else
                flags &= ~flagPingStuckAgents;
        }
    }
    public bool isQueuedForReAssess
    {
        get => (flags & flagQueuedForReAssess) > 0;
        private set
        {
            if (value)
                flags |= flagQueuedForReAssess;
            else
                flags &= ~flagQueuedForReAssess;
        }
    }
    public bool preloadMetadata
    {
        get => (flags & flagPreloadMetadata) > 0;
        set
        {
            if (value)
                flags |= flagPreloadMetadata;
            else
                flags &= ~flagPreloadMetadata;
        }
    }
    public bool hasSensors
    {
        get => (flags & flagHasSensors) > 0;
        set
        {
            if (value)
                flags |= flagHasSensors;
            else
                flags &= ~flagHasSensors;
        }
    }
    public bool isFromPool
    {
        get => (flags & flagIsFromPool) > 0;
        set
        {
            if (value)
                flags |= flagIsFromPool;
            else
                flags &= ~flagIsFromPool;
        }
    }
    public bool isOutOfBounds
    {
        get => (flags & flagOutOfBounds) > 0;
        private set
        {
            if (value)
                flags |= flagOutOfBounds;
            else
                flags &= ~flagOutOfBounds;
        }
    }
    public bool isBuildingObstructed
    {
        get => (flags & flagIsBuildingObstructed) > 0;
        private set
        {
            if (value)
                flags |= flagIsBuildingObstructed;
            else
                flags &= ~flagIsBuildingObstructed;
        }
    }
    public bool isVisible 
    {
        get => (flags & flagIsVisible) > 0;
        private set
        {
            if (value)
                flags |= flagIsVisible;
            else
                flags &= ~flagIsVisible;
        }
    }
    public bool isInActivePreview
    {
        get => (flags & flagInPreview) > 0;
        set
        {
            if (value)
                flags |= flagInPreview;
            else
                flags &= ~flagInPreview;
        }
    } //includes refund preview
    public bool isPipePath
    {
        get => (flags & flagIsPipePath) > 0;
        set
        {
            if (value)
                flags |= flagIsPipePath;
            else
                flags &= ~flagIsPipePath;
        }
    }
    public bool isAltNode
    {
        get => (flags & flagIsAltNode) > 0;
        set
        {
            if (value)
                flags |= flagIsAltNode;
            else
                flags &= ~flagIsAltNode;
        }
    }
    public bool isSubNode
    {
        get => (flags & flagIsSubNode) > 0;
        set
        {
            if (value)
                flags |= flagIsSubNode;
            else
                flags &= ~flagIsSubNode;
        }
    }
    #endregion
    
    #region Derived Static

    /// <summary>
    /// Builds the world position from the grid position using the offset that navOffset chooses.
    /// </summary>
    public virtual  Vector3 WorldVector()
    {
        return BlockManager.CreateVectorForPos(position, navOffset);
    }
    /// <summary>
    /// Order of choice: the structure's own offset first, then water alignment for ocean tiles,
    /// then the terrain average for terrain nodes, otherwise no offset.
    /// </summary>
    public OffsetType navOffset
    {
        get
        {
            if (GetStructure() != null)
            {
                return Structure.GetNavOffset(GetStructure().type);
            }
            
            if (navPathType == NavPathType.OceanShore || navPathType == NavPathType.OceanSurface)
                return OffsetType.WaterAligned;

            if (IsTerrain())
                return OffsetType.TerrainAverage;

            return OffsetType.None;
        }
    }

    #endregion
    
    #region LocalMetadata

    /// <summary>
    /// Scans every agent, so the cost grows with the agent count. Only agents with a valid path
    /// through this node are asked to recalculate, and any of them whose current behavior targets
    /// this node also waits for reassessment.
    /// </summary>
    public void QueuePathRecalcIfInAgentPath()
    {
        foreach (var a in AgentManager.Instance.agents)
        {
            if (a.IsNodeInPath(this) && a.pathState == PathfindState.Valid)
            {
                a.QueuePathRecalc();
                if (null != a.currentBehavior && a.currentBehavior.targetNode == this)
                    a.moveState = MoveState.PendingAssess;
            }
        }
    }

    public bool TryGetItemSource(out ItemSource result)
    {
        result = parentBlock?.itemSource;
        return result != null;
    }

    public ItemSource GetItemSource()
    {
        return parentBlock?.itemSource;
    }

    public Structure GetOverlayStructure()
    {
        return parentBlock?.overlayStructure;
    }

    public bool TryGetObstructingBuilding(out Building result)
    {
        result = parentBlock?.obstructingBuilding;
        return result != null;
    }
    
    public bool TryGetPathStructure(out AgentPath result) 
    {
        result = parentBlock?.pathStructure;
        return result != null;
    }

    public AgentPath pathStructure => parentBlock?.pathStructure;
    public Structure overlayStructure => parentBlock?.overlayStructure;


    public Structure GetNavStructure()=> parentBlock?.GetNavStructure();

    public Building GetObstructingBuilding()
    {
        return parentBlock?.obstructingBuilding;
    }
    public Building GetBuilding()
    {
        return parentBlock?.building;
    }

    public Structure GetStructure()
    {
        return parentBlock?.structure;
    }
    
    #endregion
    
    #region HelpersWithNeighbors

    /// <summary>
    /// Sensors only react to agents without a parent mover, and inventory sensors also run an
    /// inventory check. An overlay structure that is not a sensor structure is told about the
    /// agent. A PrioritySorter overlay gets both that call and its own OnAgentEntered.
    /// </summary>
    public void OnAgentEntered(ItemConveyor agent)
    {
        if (hasSensors && agent!=null && agent.parentMover == null)
        {
            if (BuildingManager.Instance.sensors.TryGetValue(position, out var sensors))
            {
                foreach (var s in sensors)
                {
                    s.EvalForOnAgentEntered(agent);
                    if (s is InventorySensor inv)
                        inv.EvalForInventoryAssess(agent);
                }
            }
        }

        if (overlayStructure != null && !(overlayStructure is SensorStructure))
            overlayStructure.EvalForOnAgentEntered(agent);

        if (isInActivePreview && agent is ItemAgent)
        {
            CustomCursor.Instance.ScanForRefresh();
        }
        
        if (overlayStructure is PrioritySorter sorter)
        {
            sorter.OnAgentEntered(agent);
        }

    }
    
    /// <summary>
    /// Clearing reassessment is postponed until the node is empty. When this node or its sub-path
    /// parent is queued and nothing occupies it any more, both flags are cleared, metadata for the
    /// position is queued, and the leaving agent is marked as having triggered it. agent must not
    /// be null on that path.
    /// </summary>
    public void OnAgentLeft(ItemConveyor agent)
    {
        if (hasSensors)
        {
            if (BuildingManager.Instance.sensors.TryGetValue(position, out var sensors))
            {
                foreach (var s in sensors)
                {
                    if (s is AgentTrigger at)
                        at.EvalForOnAgentLeft(agent);
                }
            }
        }


        if (isInActivePreview && agent is ItemAgent)
        {
            CustomCursor.Instance.ScanForRefresh();
        }
        
        NavData parent = null;
        if (this is NavDataSubPath subNode)
            parent = subNode.parentNode;
        
        if (isQueuedForReAssess || (parent != null && parent.isQueuedForReAssess) )
        {

            if (!IsOccupiedRecursive())
            {
                isQueuedForReAssess = false;
                if (parent != null)
                    parent.isQueuedForReAssess = false;
                        
                BlockManager.Instance.TryQueueMetadata(position);

                agent.didMovementTriggerMetadataCalc = true;
            }
        }
    }

    /// <summary>
    /// A node counts as safe for idling only if it is not a sub node, has no sub nodes and has no
    /// access point at its position.
    /// </summary>
    public bool IsSafeIdleNode()
    {
        return !isSubNode && SubNodes() == null && NavManager.Instance.GetAccessPoint(position) == null;
    }
    
    #endregion
    
    #region BrowWith Agent
    public Vector3 AgentPosition()
    {
        return position.WorldVector;
    }
    
    public bool RequiresOutletForDirectionPush()
    {
        return navPathType == NavPathType.Rail || navPathType == NavPathType.Chute;
    }
    
    #endregion
    
    #region helpers

    public Vector3 DebugVector(float additional = 0f)
    {
        if (navPathType == NavPathType.Chute || navPathType == NavPathType.ConveyorBelt)
        {
            return position.WorldVector + new Vector3(0, .4f, 0);
        }
        
        if (navMetadata == null)
            return position.WorldVector + new Vector3(0, additional, 0);

        return navMetadata.worldVector + new Vector3(0, .25f + additional , 0);
    }
    
    /// <summary>
    /// A path that does not have exactly one matching neighbor is not a default dropoff, and
    /// neither is a node beside any building-obstructed horizontal neighbor. navNeighbors is read
    /// directly, so the neighbor array must exist.
    /// </summary>
    public bool IsDefaultAutoPathDropoff()
    {
        if (pathStructure != null && pathStructure.numMatchingNeighbors != 1)
            return false;
        
        //supress automatic resource drops at buildings that aren't compatible pickups or whatever
        for (int i = 0; i < 4; i++)
        {
            var n = navNeighbors[i];
            if (n != null && n.isBuildingObstructed)
                return false;
        }
        
        return true;
    }

    /// <summary>
    /// Checks this node's occupant, every sub node's occupant and the alt node's occupant; a single
    /// incompatible one fails the test.
    /// </summary>
    protected  virtual bool IsNavCompatibleForAllOccupyingAgents(NavPathType pathType)
    {
        if (occupyingAgent != null)
        {
            if (!IsNavigationCompatible(occupyingAgent.type, pathType))
            {
                return false;
            }
        }
    
        var subNodes = SubNodes();
        if (subNodes != null)
        {
            foreach (var subNode in subNodes)
            {
                var other = subNode.occupyingAgent;
                if (other != null)
                {
                    if (!IsNavigationCompatible(other.type, pathType))
                    {
                        return false;
                    }
                }
            }
        }
            
        var alt = AltNode();
        if (alt != null && alt.occupyingAgent != null)
        {
            if (!IsNavigationCompatible(alt.occupyingAgent.type, pathType))
            {
                return false;
            }
        }

        return true;

    }    
    
    
    /// <summary>
    /// Only an occupied node (including its sub nodes in overrides) can block building. A path that
    /// would be unwalkable reports UnevenTerrain, and a path some occupant cannot use reports
    /// Occupied. A default structure whose path type is neither None nor TerrainGrass also reports
    /// Occupied.
    /// </summary>
    public virtual  InvalidReason BuildStructureResult(StructureType structureType)
    {
        if (IsOccupiedRecursive())
        {
            var p = Structure.PathTypeForStructure(structureType);
            if (Structure.IsPath(structureType))
            {
                if (p == NavPathType.Unwalkable)
                {
                    return InvalidReason.UnevenTerrain;
                }

                if (!IsNavCompatibleForAllOccupyingAgents(p))
                {
                    return InvalidReason.Occupied;
                }
            }else if (Structure.IsDefaultStructure(structureType) && p != NavPathType.None && p != NavPathType.TerrainGrass)
            {
                return InvalidReason.Occupied;
            }
        }
        
        return InvalidReason.None;
    }



	/// <summary>
	/// CreateMetadata must come before CalcLocalMetadata, because the calculation writes into
	/// navMetadata directly.
	/// </summary>
	public NavMetadata GetOrCreateLocalMetadata()
	{
		if (navMetadata == null)
		{
            CreateMetadata();
			CalcLocalMetadata();
		}

		return navMetadata;
	}
    
    [Conditional("UNITY_EDITORx")]
    protected void LogNavCreation()
    {
    }

	/// <summary>
	/// Virtual so overrides can create another metadata type; GetOrCreateSubNodeNeighbors only
	/// returns an array when it is a NavMetadataGround.
	/// </summary>
	public virtual void CreateMetadata()
	{
		navMetadata = new NavMetadata();
	}

    public void OnBecameUnoccupied()
    {
        if (flagForPing)
            PingStuckAgents();
    }

    /// <summary>
    /// Resets the recalc cooldown of occupied neighbors whose agents are waiting for a path or for
    /// a node to clear, so they retry at once; then the ping flag is cleared.
    /// </summary>
    void PingStuckAgents()
    {
        foreach (var n in navNeighbors)
        {
            if (n != null && n.isOccupied)
            {
                if (n.occupyingAgent.moveState == MoveState.PendingPath || n.occupyingAgent.moveState == MoveState.WaitingForOccupiedNodeToClear)
                {
                    n.occupyingAgent.recalcCooldown = 0;
                }
            }
        }

        flagForPing = false;
    }
    
    void SetRenderPosition(Vector3 v)
    {
    }

    /// <summary>
    /// True for grass terrain or when the node sits at its column's lowest block y.
    /// </summary>
    public bool IsTerrain()
    {
        if (navPathType == NavPathType.TerrainGrass)
            return true;

        if (position.y == TerrainManager.MinBlockYForGlobalCoord(position.x, position.z))
            return true;
        
        return false;
    }

    /// <summary>
    /// Only rail nodes with a path structure are restricted; they need an outlet for the direction.
    /// </summary>
    public bool IsValidRailCartDirection(MoveDir testDir)
    {
        return navPathType != NavPathType.Rail || !TryGetPathStructure(out var p) || p.IsLocalPathOutletForMoveDir(testDir, testDir);
    }

    /// <summary>
    /// Visibility spreads to the occupant and every sub node.
    /// </summary>
    public void SetVisible(bool visibleState)
    {
        isVisible = visibleState;
            
        occupyingAgent?.SetVisible(visibleState);
        var subNodes = SubNodes();
        if (subNodes != null)
        {
            foreach (var subNode in subNodes)
            {
                subNode?.SetVisible(visibleState);
            }
        }
    }

    /// <summary>
    /// Interpolates the lead pair and the trailing pair separately and returns the point halfway
    /// between them.
    /// </summary>
    public static Vector3 PositionForSecondaryProgress( NavData next, NavData occupied, NavData secondaryOccupied, NavData last, MoveDir moveDir, float p, float nodeOffset)
    {
        var nodePosition1 = PositionForProgress(occupied, next, secondaryOccupied, moveDir, p, nodeOffset);
        var nodePosition2 = PositionForProgress(secondaryOccupied, secondaryOccupied, last, moveDir, p, nodeOffset);

        return Vector3.Lerp(nodePosition1, nodePosition2, .5f);
    }
    /// <summary>
    /// x and z are interpolated between last and next, e.g. 2 and 3 at p = 0.25 give 2.25. Height
    /// comes from the occupied node's center on water, from straight interpolation for pipes and
    /// vertical moves, from the last node's center at p ≤ 0 or with no direction, and otherwise
    /// from NavManager.NavHeightForProgress. If either end is missing, the occupied node's center
    /// is used.
    /// </summary>
    public static Vector3 PositionForProgress( NavData occupied, NavData nextPathNode, NavData lastPathNode, MoveDir moveDir, float p, float nodeOffset)
    {
        if (occupied == null)
        {
            Debug.LogError("Null occupied node should have been removed from game!");
            return Vector3.zero;
        }

        var metadata = occupied.GetOrCreateLocalMetadata();
        if (lastPathNode == null || nextPathNode == null)
        {
            var v = occupied.worldVector;
            return new Vector3(v.x, metadata.pathNavCenter + nodeOffset, v.z );
        }

        var vLast = lastPathNode.worldVector;
        var vNext = nextPathNode.worldVector;

        var xInterp = Mathf.Lerp(vLast.x, vNext.x, p);
        var zInterp = Mathf.Lerp(vLast.z, vNext.z, p);
        
        float height;
        if (occupied.navPathType == NavPathType.OceanSurface || occupied.navPathType == NavPathType.OceanShore)
        {
            height = metadata.pathNavCenter + nodeOffset;
        }
        else if (occupied.isPipePath || moveDir == MoveDir.Up || moveDir == MoveDir.Down )
        {
            height = Mathf.Lerp(lastPathNode.worldVector.y, nextPathNode.worldVector.y, p) + nodeOffset;
        }
        else if (p <= 0 || moveDir == MoveDir.None)
        {
            height = lastPathNode.GetOrCreateLocalMetadata().pathNavCenter + nodeOffset;
        }
        else
        {
            height =  NavManager.NavHeightForProgress(lastPathNode, nextPathNode, p, moveDir);
            height += nodeOffset;
        }

        return new Vector3(xInterp, height, zInterp);
    }

    /// <summary>
    /// Rotates the current direction by 0, 1, 2 and 3 steps (negative steps when reverse) and
    /// writes back the first valid rail direction. currentMoveDir is left unchanged when none of
    /// the four works.
    /// </summary>
    public bool ValidateRailCartMoveDir(ref MoveDir currentMoveDir, bool reverse)
    {
        var dirBegin = currentMoveDir;
        for (int i = 0; i < 4; i++)
        {
            var offset = reverse ? -i : i;
            var testDir = GridData.RotateMoveDir(dirBegin, offset);
            
            if (IsValidRailCartDirection(testDir))
            {
                currentMoveDir = testDir;
                return true;
            }
        }

        return false;
    }
    #endregion
    
    #region Simple
    /// <summary>
    /// Uses the same 1000 threshold that gives these nodes a four-slot neighbor array in
    /// CreateNavNeighborArray.
    /// </summary>
    public bool isSimpleNode => position.y >= 1000;
    #endregion
    
    /// <summary>
    /// A null container leaves visibility and bounds unchanged; only a Full container makes the
    /// node visible and in bounds.
    /// </summary>
    public void SetBoundsAndVisibility(TerrainContainer c)
    {
        if (c != null)
        {
            SetVisible(c.containerState == TerrainDisplayType.Full);
            isOutOfBounds = c.containerState != TerrainDisplayType.Full;
        }
        
        
    }
    
    /// <summary>
    /// Needs an empty conveyor belt or chute whose modifiers have none of the 56 bits. Without
    /// metadata the modifier test is skipped.
    /// </summary>
    public bool AllowsBuildingOutput()
    {
        if (isOccupied)
            return false;
        if (navMetadata != null && (navMetadata.navModifier & 56) > 0)
            return false;
        if (navPathType != NavPathType.ConveyorBelt && navPathType != NavPathType.Chute)
            return false;
        return true;
    }
    
    /// <summary>
    /// The list stays in BuildingManager even when empty; only hasSensors is cleared.
    /// RemoveDependentData removes the key.
    /// </summary>
    public void RemoveSensor(SensorStructure s)
    {
        if (BuildingManager.Instance.sensors.TryGetValue(position, out var sensors))
        {
            sensors.Remove(s);
            if (sensors.Count == 0)
                hasSensors = false;
        }
    }
    /// <summary>
    /// Creates the list for this position on first use and sets hasSensors so the enter and leave
    /// handlers consult it.
    /// </summary>
    public void AddSensor(SensorStructure s)
    {
        if (!BuildingManager.Instance.sensors.TryGetValue(position, out var sensors))
        {
            sensors = new List<SensorStructure>();
            BuildingManager.Instance.sensors[position] = sensors;
        }
        
        sensors.Add(s);

        hasSensors = true;
    }

    public virtual NavDataSubPath[] SubNodes()
	{
		return null;
	}

    public virtual NavData ParentNode()
    {
        return null;
    }
	
    public virtual NavData AltNode()
	{
		return null;
	}
    
    public NavData[] SubNodeNeighbors()
    {
        if (navMetadata is NavMetadataGround g)
            return g.subNodeNeighbors;
        
        return null;
    }
    
    public bool TryGetSubNodeNeighbors(out NavData[] result)
    {
        result = GetOrCreateSubNodeNeighbors();
        return result != null;
    }

    /// <summary>
    /// Returns null for metadata that is not ground metadata. Neighbors, which fill the sub-node
    /// array, are calculated first if missing.
    /// </summary>
    public NavData[] GetOrCreateSubNodeNeighbors()
    {
        var metadata = GetOrCreateLocalMetadata();
        if (metadata is NavMetadataGround g)
        {
            if (metadata.navNeighbors == null)
            {
                CreateNavNeighborArray();
                CalcNavNeighbors();
            }
            
            return g.subNodeNeighbors;
        }

        return null;
    }

    public NavData[] GetOrCreateNavNeighbors()
    {
        var metadata = GetOrCreateLocalMetadata();
        if (metadata.navNeighbors == null)
        {
            CreateNavNeighborArray();
            CalcNavNeighbors();
        }
       
        return metadata.navNeighbors;
    }
    
    /// <summary>
    /// Existing metadata is always recalculated; missing metadata is only created when
    /// preloadMetadata was set by LoadBlockAttributes.
    /// </summary>
    public void CalcOrCreateLocalMetadataIfNecessary()
    {
        if (navMetadata != null)
        {
            CalcLocalMetadata();
        }
        else if (preloadMetadata)
        {
            CreateMetadata();
            CalcLocalMetadata();
        }
    }

    /// <summary>
    /// Never creates metadata. It recalculates an existing neighbor array, or builds one only for
    /// preload nodes.
    /// </summary>
    public void CalcOrCreateMatchingNeighborsIfNecessary()
    {
        if (navMetadata == null)
            return;
        
        if (navMetadata.navNeighbors != null)
        {
            CalcNavNeighbors();
        }
        else if (preloadMetadata)
        {
            CreateNavNeighborArray();
            CalcNavNeighbors();
        }
    }

    public void TestForInitialLocalMetadata()
    {
        if (preloadMetadata)
        {
            GetOrCreateLocalMetadata();
        }
    }

    /// <summary>
    /// CreateNavNeighborArray writes into navMetadata, so TestForInitialLocalMetadata must run
    /// first; it creates metadata under the same preloadMetadata condition.
    /// </summary>
    public void TestForInitialNeighborData()
    {
        if (preloadMetadata)
        {
            CreateNavNeighborArray();
            CalcNavNeighbors();
        }
    }

    /// <summary>
    /// Simple nodes (y ≥ 1000) and ocean surface get four horizontal slots; all others get six,
    /// adding the Up and Down slots that MovingDirFrom checks.
    /// </summary>
    public virtual void CreateNavNeighborArray()
    {
        if (position.y >= 1000)
        {
            navMetadata.CreateNeighborMetadata(4);
            return;
        }

        if (navPathType == NavPathType.OceanSurface)
        {
            navMetadata.CreateNeighborMetadata(4);
            return;
        }
        
        navMetadata.CreateNeighborMetadata(6);
    }

    #region Derived from Metadata
    public Vector3 worldVector => GetOrCreateLocalMetadata().worldVector;
    /// <summary>
    /// Returns false instead of creating metadata when none exists.
    /// </summary>
    public bool HasModifier(int modifier)
    {
        if (navMetadata == null)
            return false;

        return GameUtility.IsShiftedFlagSet(navMetadata.navModifier, modifier);
    }

    /// <summary>
    /// navNeighborsDynamic builds metadata and neighbors on demand; navNeighbors reads the array as
    /// it is, so it needs existing metadata and may be null.
    /// </summary>
    public NavData[] navNeighborsDynamic => GetOrCreateNavNeighbors();
    public NavData[] navNeighbors => navMetadata.navNeighbors;
    public MoveDir onlyViableNextMoveDir => navMetadata?.onlyViableNextMoveDir ?? MoveDir.None;
    
    /// <summary>
    /// Makes sure metadata, neighbors and search data all exist before a search writes costs.
    /// </summary>
    public NavSearchData ConfirmedSearchData()
    {
        var metadata =GetOrCreateLocalMetadata();
        if (metadata.navNeighbors == null)
        {
            CreateNavNeighborArray();
            CalcNavNeighbors();
        }
        if (metadata.searchData == null)
            metadata.searchData = new NavSearchData();
        
        return metadata.searchData;
    }

    public NavDebug TryGetDebugNode()
    {
        return null;
    }
    
    #endregion
    
    #region Derived from Search Data

    /// <summary>
    /// Both search properties report 0 when no metadata or search data exists, without creating
    /// any.
    /// </summary>
    public int searchPriority
    {
        get
        {
            if (navMetadata == null)
                return 0;
            if (navMetadata.searchData == null)
                return 0;
            return navMetadata.searchData.searchPriority;
        }
    }
    
    public int costFromStart
    {
        get
        {
            if (navMetadata?.searchData == null)
                return 0;
            return navMetadata.searchData.costFromStart;
        }
    }
    #endregion
    
    /// <summary>
    /// Returns None without metadata, so isFixedOneWay is false for nodes whose metadata was never
    /// built.
    /// </summary>
    public MoveDir specifiedOneWayDirection => navMetadata?.specifiedOneWayDirection ?? MoveDir.None;
    public bool IsCompatibleWithFish() => navPathType == NavPathType.OceanSurface;
}
