/*
 * Keeps a single scene-wide registry of every building and structure, grouped by type, and drives
 * their per-frame simulation. Awake publishes the instance and creates the collections; the static
 * helpers dereference that instance, so they only work after Awake has run.
 * AddBuilding/AddStructure and their Remove counterparts keep the type sets, the side sets and the
 * cached house, market and base lists in step. CalcAllHouseMarketLinks is the entry point for town
 * recalculation: it refreshes stale influence, resets networks, builds each base's borders,
 * settles contested positions, links markets to houses and then refreshes specialties and
 * production modifiers. Mine staleness is raised by the flag helpers, and ScanStaleMiningNetworks
 * later clears the shared BlockManager flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BuildingManager : MonoBehaviour
{
    /// <summary>
    /// Set only in Awake. Static members read it directly, so calling them before Awake throws a
    /// NullReferenceException.
    /// </summary>
    static private BuildingManager instance = null;

    /// <summary>
    /// Each building type maps to a HashSet of buildings through the dictionary member. Callers
    /// here null-check GetList, because a type may have no set.
    /// </summary>
    public DictionarySet<BuildingType, Building> buildings;
    public DictionarySet<StructureType, Structure> structures;
    /// <summary>
    /// Holds only structures whose def.needsSimulationStep was true when added. RemoveStructure
    /// checks the same flag, so the flag must not change while the structure is registered, or the
    /// entry stays behind.
    /// </summary>
    public HashSet<Structure> simulatedStructures = new HashSet<Structure>();
    /// <summary>
    /// Logic components of registered structures. They are added and removed together with their
    /// owning structure.
    /// </summary>
    public HashSet<LogicStructure> logicStructures;
    public HashSet<ItemSource> undergroundItemSources;    // Sources placed on the underground, that do not generate visual powerups

    /// <summary>
    /// Used only when more than one base exists, to record which base won each contested position.
    /// ClearAll is the only place here that empties it.
    /// </summary>
    public Dictionary<GridPos, Base> townAssignments;   // Cached result of town influence calcs
    /// <summary>
    /// Keyed by position through GridPosEqualityComparer; this class only creates and clears it.
    /// </summary>
    public Dictionary<GridPos, List<SensorStructure>> sensors;

    /// <summary>
    /// Re-entrancy guard for CheckForExternalRecipeActivation.
    /// </summary>
    bool isRunningExternalActivationChecks = false;

    /// <summary>
    /// Ids collected here are removed from animatingItemSources after the animation pass, because
    /// removing entries from a Dictionary while enumerating it throws.
    /// </summary>
    public List<int> animationCompleteItemSources;      // Temporary array, flush every update loop
    public Dictionary<int, ItemSource> animatingItemSources; // keyed by targetID
    public List<int> growCompleteItemSources;         // Temporary array, flush every update loop
    /// <summary>
    /// Private, so entries only come and go through SetGrowing, RemoveItemSource and the completion
    /// list.
    /// </summary>
    Dictionary<int, ItemSource> growingItemSources; // keyed by targetID
    public List<ItemSourceFish> fishItemSources;

    [NonSerialized] public List<Market> cachedMarkets;    // All markets in the game world, at a base class level
    [NonSerialized] public List<Base> cachedBases;    // All bases in the game world
    [NonSerialized] public List<House> cachedHouses;    // All houses in the game world
    /// <summary>
    /// Rebuilt from scratch on each CalcTownBordersV2 run.
    /// </summary>
    [NonSerialized] public List<House> soloHouses;    // Houses that set their own borders
    /// <summary>
    /// Filled and emptied by OnBuildingLinkStructureModified. A list can become empty while its key
    /// stays. FlagLinkableNearbyMinesWithStaleResources reads it to reach mines from a shaft.
    /// </summary>
    readonly public Dictionary<Structure, List<Building>> structureLinkedBuildings = new Dictionary<Structure, List<Building>>(100);

    /// <summary>
    /// Shared scratch list for ClosestPlantTargetNode, reused across calls instead of allocating a
    /// new list for every search.
    /// </summary>
    static List<NavData> tempNavList = new List<NavData>(50);

    /// <summary>
    /// Returns null until Awake has run. A later Awake replaces the value.
    /// </summary>
    public static BuildingManager Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// Assigning instance first means a second manager silently takes over the static reference.
    /// simulatedStructures is already initialized at its declaration and is replaced here with a
    /// fresh set.
    /// </summary>
    void Awake()
    {
        Debug.Log("Building Manager Awake");
        instance = this;

        animatingItemSources = new Dictionary<int, ItemSource>(100);
        animationCompleteItemSources = new List<int>(20);
        fishItemSources = new List<ItemSourceFish>();
        buildings = new DictionarySet<BuildingType, Building>(new BuildingEqualityComparer());
        // Houses() hands out the lodge set, so it is there before the first lodge is built.
        buildings.dictionary[BuildingType.Lodge] = new HashSet<Building>();
        cachedBases = new List<Base>();
        cachedHouses = new List<House>();
        cachedMarkets = new List<Market>();
        growingItemSources = new Dictionary<int, ItemSource>(100);
        growCompleteItemSources = new List<int>(20);
        logicStructures = new HashSet<LogicStructure>();
        simulatedStructures = new HashSet<Structure>();
        sensors = new Dictionary<GridPos, List<SensorStructure>>(new GridPosEqualityComparer());
        soloHouses = new List<House>();
        structures = new DictionarySet<StructureType, Structure>(new StructureEqualityComparer());
        townAssignments = new Dictionary<GridPos, Base>(new GridPosEqualityComparer());
        undergroundItemSources = new HashSet<ItemSource>();
    }

    /// <summary>
    /// Runs once per update. Buildings get the game-time delta, structures step without it, and
    /// then animating sources, growing sources and fish run in that order. Each completion list is
    /// applied and cleared right after its pass, so ids queued during this update leave their
    /// dictionary before the next one.
    /// </summary>
    public void UpdateBuildingSimulations()
    {
        foreach (HashSet<Building> buildingGroup in buildings.dictionary.Values)
        {
            foreach (Building building in buildingGroup)
            {
                building.UpdateSimulation( TimeManager.deltaGameTime);
            }
        }
        foreach(Structure structure in simulatedStructures)
        {
            structure.UpdateSimulation();
        }
        foreach (var entry in animatingItemSources)
        {
            entry.Value.UpdateAnimation( TimeManager.deltaGameTime);
        }
        // Removal is deferred until the enumeration above has finished. A targetID with no entry
        // is ignored by Dictionary.Remove.
        foreach (int targetID in animationCompleteItemSources)
        {            
            animatingItemSources.Remove(targetID);
        }
        animationCompleteItemSources.Clear();

        foreach (ItemSource source in growingItemSources.Values)
        {
            source.UpdateGrowth(TimeManager.deltaGameTime);
        }
        foreach (int targetID in growCompleteItemSources)
        {            
            growingItemSources.Remove(targetID);
        }
        growCompleteItemSources.Clear();

        foreach(ItemSourceFish fish in fishItemSources)
        {
            fish.UpdateRegeneration();
        }
    }

    /// <summary>
    /// Empties every registry so a new world can be loaded.
    /// </summary>
    public void ClearAll()
    {
        fishItemSources.Clear();
        animatingItemSources.Clear();
        animationCompleteItemSources.Clear();
        buildings.Clear();
        // buildings.Clear drops the Lodge set, so it is put back to keep Houses() returning a set
        // rather than whatever GetList gives for a missing type.
        buildings.dictionary[BuildingType.Lodge] = new HashSet<Building>();
        cachedBases.Clear();
        cachedHouses.Clear();
        cachedMarkets.Clear();
        growingItemSources.Clear();
        growCompleteItemSources.Clear();
        logicStructures.Clear();
        sensors.Clear();
        soloHouses.Clear();
        structures.Clear();
        townAssignments.Clear();
        undergroundItemSources.Clear();

		structureLinkedBuildings.Clear();
        simulatedStructures.Clear();
    }

    /// <summary>
    /// Returns the live Lodge set, not a copy, so callers see later adds and removes. Its elements
    /// are typed as Building.
    /// </summary>
    static public HashSet<Building> Houses()
    {
        return instance.buildings.GetList(BuildingType.Lodge);
    }

    /// <summary>
    /// An OmniTemple counts only once hasFinishedBuilding is true, whether or not it is NPC. Every
    /// other building counts only if it is not NPC. Example: an unfinished player temple, a
    /// finished NPC temple and an NPC hut give a count of 1.
    /// </summary>
    public int NumPlayerCompletedBuildingsOfType(BuildingType type)
    {
        int foundBuildings = 0;

        HashSet<Building> buildingsOfType = buildings.GetList(type);
        if (buildingsOfType != null)
        {
            foreach (var building in buildingsOfType)
            {
                var temple = building as OmniTemple;
                if (temple != null)
                {
                    if (!temple.hasFinishedBuilding)
                    {
                        continue;
                    }
                }
                else
				if (building.isNPC)
				{
					continue;
				}
                foundBuildings++;
            }
        }

        return foundBuildings;
    }

    /// <summary>
    /// Adds BlockManager's hidden buildings of this type to the non-NPC registered ones. Hidden
    /// entries are counted without an NPC check, and temples are not checked for completion here.
    /// </summary>
    public int NumBuildingsOfType(BuildingType type)
    {
        var count = 0;

        foreach(var hidden in BlockManager.Instance.hiddenBuildings)
        {
            if (hidden.Value.type == type)
            {
                count++;
            }
        }

        var buildingsOfType = buildings.GetList(type);
        if (buildingsOfType != null)
        {
            foreach(var building in buildingsOfType)
            {
                if (building.isNPC)
                {
                    continue;
                }
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Detaches a source from every per-frame collection so it is no longer updated. List.Remove
    /// drops only the first matching id, and a null source is ignored.
    /// </summary>
    public void RemoveItemSource(ItemSource source)
    {
        if (source == null)
        {
            return;
        }

        var fishSource = source as ItemSourceFish;
        if (fishSource != null)
        {
            fishItemSources.Remove(fishSource);
        }

        animatingItemSources.Remove(source.targetID);
        // Also dropped from the pending completion lists, which would otherwise still hold its id.
        animationCompleteItemSources.Remove(source.targetID);
        growingItemSources.Remove(source.targetID);
        growCompleteItemSources.Remove(source.targetID);
        undergroundItemSources.Remove(source);
    }

    /// <summary>
    /// isInGrowArray stops a repeated true call from re-registering. A false call always clears the
    /// flag and removes the entry, even if it was never added.
    /// </summary>
    public void SetGrowing(ItemSource source, bool nextState)
    {
        if (source == null)
        {
            return;
        }

        if (nextState)
        {
            if (!source.isInGrowArray)
            {
                source.isInGrowArray = true;
                growingItemSources[source.targetID] = source;
            }
        }
        else
        {
            source.isInGrowArray = false;
            growingItemSources.Remove(source.targetID);
        }
    }

    /// <summary>
    /// The structure goes into its type set. Its logic component and the simulation set are added
    /// only when they apply.
    /// </summary>
    public void AddStructure(Structure s)
    {
        structures.Add(s.type, s);
        if (s.logicStructure != null)
        {
            logicStructures.Add(s.logicStructure);
        }
        if (s.def.needsSimulationStep)
        {
            simulatedStructures.Add(s);
        }
    }

    /// <summary>
    /// The early returns put each building in at most one cached list, testing House, then Market,
    /// then Base. A class deriving from two of these would only be cached as the first match.
    /// </summary>
    public void AddBuilding(Building b)
    {
        buildings.Add(b.type, b);

        var h = b as House;
        if (h != null)
        {
            cachedHouses.Add(h);
            return;
        }
        var market = b as Market;
        if (market != null)
        {
            cachedMarkets.Add(market);
            return;
        }
        var townCenter = b as Base;
        if (townCenter != null)
        {
            cachedBases.Add(townCenter);
        }
    }

    /// <summary>
    /// Mirrors AddBuilding with the same test order, so the building must still have the same type
    /// and class it had when added.
    /// </summary>
    public void RemoveBuilding(Building b)
    {
        buildings.Remove(b.type, b);

        var h = b as House;
        if (h != null)
        {
            cachedHouses.Remove(h);
            return;
        }
        var market = b as Market;
        if (market != null)
        {
            cachedMarkets.Remove(market);
            return;
        }
        var townCenter = b as Base;
        if (townCenter != null)
        {
            cachedBases.Remove(townCenter);
        }
    }

    /// <summary>
    /// Path structures are also dropped from AgentManager's targets. The simulation set is cleaned
    /// only if needsSimulationStep is still true.
    /// </summary>
    public void RemoveStructure(Structure s)
    {        
        structures.Remove(s.type, s);
        if (s.def.needsSimulationStep)
        {
            simulatedStructures.Remove(s);
        }

        if (Structure.IsPath(s.type))
        {
            AgentManager.RemoveTarget(s);
        }

        if (s.logicStructure != null)
        {
            logicStructures.Remove(s.logicStructure);
        }
    }

    /// <summary>
    /// AutoMover targets are left alone. Every other target is deregistered from AgentManager.
    /// </summary>
    public void RemoveBehaviorTarget(BehaviorTarget b)
    {
        if (b as AutoMover != null)
        {
            return;
        }
        AgentManager.RemoveTarget(b);
    }

    // Sets all visible overlays of a particular category to visible/invisible state
    static public void TestOverlayVisbility(StructureType t, StructureOverlayLayer layerToProcess, bool visibilityState)
    {
        HashSet<Structure> structuresOfType = instance.structures.GetList(t);
        if (structuresOfType != null)
        {
            foreach (var s in structuresOfType)
            {
                if (s.overlayLayer != layerToProcess)
                {
                    continue;
                }
                if (null == s.entityComponent)
                {
                    continue;
                }
                s.gameObject.SetActive(visibilityState);
            }
        }
    }

    // Returns the closest nav node holding a natural resource that matches the search filter
    public NavData ClosestNaturalResource(ItemAgent agent, ItemType searchFilter, NavData startNode, int maxBlockDistance, bool requireUnobstructed, Building excludeBuilding=null)
    {
        if (startNode == null)
        {
            return null;
        }

        // The condition object is shared through NavManager, so every field is overwritten on each
        // call before searching.
        NavSearchCondition condition = NavManager.Instance.searchConditionClosestResource;
        condition.seekResourceType = searchFilter;
        condition.agentHarvestFilter = agent.harvestableFilter;
        condition.agentWalkabilityFilter = agent.type;
        condition.excludeOccupied = requireUnobstructed;
        condition.origin = startNode.position;
        condition.maxBlockDistance = maxBlockDistance;
        // With no building to exclude, the override set is emptied. Otherwise the excluded
        // building's foundation tiles, from its type, position and facing, are added to it.
        if (excludeBuilding == null)
        {
            condition.overrideIsWalkablePositions.Clear();
        }
        else
        {
            foreach (GridPos coord in Building.FoundationPositions(excludeBuilding.type, excludeBuilding.block.Position, excludeBuilding.facingDir))
            {
                condition.overrideIsWalkablePositions.Add(coord);
            }
        }

        return NavManager.Instance.ClosestNodeMatchingCondition(startNode, condition);
    }

    /// <summary>
    /// Works in two stages. First it finds the nearest building that provides the item, optionally
    /// requiring current stock, that is strictly closer than maxDistance. Then, if harvesting
    /// applies, it looks for a natural resource within that bound. A resource that is found is
    /// returned ahead of the building. Example: maxDistance 20, with a provider at 8, limits the
    /// resource search to 8.
    /// </summary>
    static public TargetData ClosestTargetProviding(ItemType itemType, ItemAgent agent, GridPos pos, BehaviorTarget excludeTarget, bool includeResources, bool requireCurrentInventory, int maxDistance)
    {
        BehaviorTarget closestProvider = null;
        // Starts at maxDistance, so a provider exactly maxDistance away is rejected by the strict
        // comparison below.
        int closestDistance = maxDistance;

        foreach (var buildingPair in instance.buildings.dictionary)
        {
            foreach (var building in buildingPair.Value)
            {
                if (building != null)
                {
                    if (building == excludeTarget)
                    {
                        continue;
                    }
                    if (building.ProvidesItem(itemType))
                    {
                        if ((!requireCurrentInventory) || building.inventory.HasItemWithFilter(itemType))
                        {
                            // Building distance uses CoordDistance to the building's target
                            // position, while the resource search below is bounded in nav block
                            // distance.
                            int distance = pos.CoordDistance(building.TargetPos());

                            if (distance < closestDistance)
                            {
                                closestProvider = building;

                                closestDistance = distance;
                            }
                        }
                    }
                }
            }
        }

        // Resources are searched only for a caller that wants them, an agent with a valid harvest
        // filter, and an item in the natural-resource filters.
        if (includeResources && (agent != null) && (agent.harvestableFilter != ItemType.Invalid) && Crafting.naturalResourceFilters.Contains(itemType))
        {
            NavData initialNode = NavManager.Instance.GetData(pos);    // Test out island locations here too
            if (initialNode != null)
            {
                int maxBlockDistance = Item.MaxResourceSearchDistance(itemType);
                if (closestProvider != null)
                {
                    // Once a building has been found, its distance replaces the item's default
                    // search range, so any resource accepted lies within that bound.
                    maxBlockDistance = closestDistance;
                }

                // Only a Building can be excluded from the nav search. Other excluded targets only
                // affect the building scan.
                Building excludeBuilding = null;
                Building excludeStructure = excludeTarget as Building;
				if (excludeStructure != null)
				{
					excludeBuilding = excludeStructure;
				}

                NavData resourceNode = instance.ClosestNaturalResource(agent, itemType, initialNode, maxBlockDistance, false, excludeBuilding);
                if (resourceNode != null)
                {
                    // A node whose block carries an item source is targeted through that source.
                    // Otherwise the bare node is the target.
                    if ((resourceNode.parentBlock != null) && (resourceNode.parentBlock.itemSource != null))
                    {
                        return new TargetData(resourceNode.parentBlock.itemSource);
                    }
                    else
                    {
                        return new TargetData(resourceNode);
                    }
                }
            }
        }

        if (closestProvider != null)
        {
            return new TargetData(closestProvider);
        }

        return null;
    }

    /// <summary>
    /// Paths from startNode to the nearest structure that accepts this seed, using a fresh
    /// condition rather than the shared one. Returns null on any path error or an empty path.
    /// startNode is used without a null check.
    /// </summary>
    static public TargetData ClosestPlantTargetNode(ItemAgent agent, ItemType seedToPlant, NavData startNode, int maxBlockDistance, bool requireUnobstructed)
    {
        StructureType seedableStructure = Structure.SeedAcceptingStructure(seedToPlant);

        NavSearchCondition condition = new NavSearchCondition();
        condition.seekStructureType = seedableStructure;
        condition.excludeOccupied = requireUnobstructed;
        condition.origin = startNode.position;
        condition.maxBlockDistance = maxBlockDistance;

        if ((PathErrorType.None == NavManager.Instance.NavPathWithCondition(startNode, condition, agent, tempNavList)) && (tempNavList.Count > 0))
        {
            // The 0th node is the target item location. The last location is the plant node
            var lastNavData = tempNavList[tempNavList.Count - 1];
            TargetData data = new TargetData(lastNavData);
            data.specifiedItem = seedToPlant;
            data.structure = lastNavData.GetStructure();
            return data;
        }

        return null;
    }

    /// <summary>
    /// Rebuilds the highlight set from the cursor's carried items. A building position is added
    /// once if it would take any of them, and chutes that report a valid dropoff are added only
    /// when at least one carried item is rollable.
    /// </summary>
    static public void CalcValidDropoffTargets()
    {
        var transferItems = CustomCursor.Instance.transferItemTypes;

        var validDropoffTargets = TileHighlightManager.Instance.validDropoffTargets;
        validDropoffTargets.Clear();
        foreach (var buildingPair in instance.buildings.dictionary)
        {
            foreach (var building in buildingPair.Value)
            {
                foreach (var itemType in transferItems)
                {
                    if (building.ShouldSuggestAsDropoff(itemType))
                    {
                        validDropoffTargets.Add(building.block.Position);
                        // One matching item is enough, so the remaining items are not tested for
                        // this building.
                        break;
                    }
                }
            }
        }

        var anyRollables = false;
        foreach (var itemType in transferItems)
        {
            if (Item.MatchesFilterCache(itemType, ItemType.FilterRollable))
            {
                anyRollables = true;
                break;
            }
        }        
        if (anyRollables)
        {
            var chutes = instance.structures.GetList(StructureType.Chute);
            if (chutes != null)
            {
                foreach (Chute c in chutes)
                {
                    if (c.IsValidDropoff())
                    {
                        validDropoffTargets.Add(c.block.Position);
                    }
                }
            }
        }
    }

    // Flags all mines linked to this spot by the given radius. Marks that the assigned shaft network is stale and requires recalculation
    public void FlagLinkableNearbyMinesWithStaleResources(GridPos pos, bool alsoFlagMineShaftNetwork)
    {
        var radius = 1;        
        for (int x = -radius; x <= radius; x += 1)
        {
            for (int z = -radius; z <= radius; z += 1)
            {
                var testPos = new GridPos(pos.x + x, 1300, pos.z + z);
                var pathBlock = BlockManager.Instance.GetBlock(testPos);
                if (pathBlock != null)
                {
                    var shaft = pathBlock.pathStructure as MineShaft;
                    if (shaft != null)
                    {
                        List<Building> linickedBuildings;
                        if (this.structureLinkedBuildings.TryGetValue(shaft, out linickedBuildings))
                        {
                            foreach (var b in linickedBuildings)
                            {
                                var mine = b as Mine;
                                if (mine != null)
                                {
                                    mine.isResourceNetworkStale = true;
                                    if (alsoFlagMineShaftNetwork)
                                    {
                                        mine.isMineShaftNetworkStale = true;
                                    }
                                    BlockManager.Instance.areAnyMineShaftLinksStale = true;
                                }
                            }
                        }
                    }
                }

                var blockAtTestPos = BlockManager.Instance.TopTerrainBlock(pos.x + x, pos.z + z);
                if (blockAtTestPos != null)
                {
                    var building = blockAtTestPos.obstructingBuilding as Mine;
                    if (building != null)
                    {
                        building.isResourceNetworkStale = true;
                        if (alsoFlagMineShaftNetwork)
                        {
                            building.isMineShaftNetworkStale = true;
                        }
                        BlockManager.Instance.areAnyMineShaftLinksStale = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same scan, but the shaft network is also marked stale.
    /// </summary>
    public void FlagLinkableMinesWithStaleMineShaftNetwork(GridPos pos)
    {
        FlagLinkableNearbyMinesWithStaleResources(pos, true);
    }

    /// <summary>
    /// Decides which nearby buildings must refresh after a resource change at pos. Mine outputs
    /// also mark nearby mines stale, and the mine queue runs only when pos.y is below 1000.
    /// Buildings whose potential resource links include this type are queued within their area of
    /// effect. Earth-shrine rechargeables queue shrines within 7.
    /// </summary>
    public void AddLinkableBuildingsToMetadataQueue(ItemType resourceType, GridPos pos)
    {
        if (Item.MatchesFilterCache(resourceType, ItemType.FilterMineOutput))
        {
            if (pos.y < 1000)
            {
                Instance.AddLinkableBuildingsToMetadataQueue(BuildingType.Mine, 6, pos);
            }
            FlagLinkableNearbyMinesWithStaleResources(pos, false);
        }

        foreach(var pair in Crafting.buildingPotentialResourceLinks)
        {
            if ((pair.Value != null) && pair.Value.Contains(resourceType))
            {
                var areaOfEffect = Building.AreaOfEffectRadius(pair.Key);
                Instance.AddLinkableBuildingsToMetadataQueue(pair.Key, areaOfEffect, pos);
            }
        }

        if (Item.MatchesFilterCache(resourceType, ItemType.FilterEarthShrineRechargeable))
        {
            Instance.AddLinkableBuildingsToMetadataQueue(BuildingType.EarthShrine, 7, pos);
        }
    }

    /// <summary>
    /// The range test is a square on x and z only, and a radius of 0 or less matches every building
    /// of the type. Example: radius 6 around (10,10) includes a building at (16,4) and excludes one
    /// at (17,10). Queued mines are also flagged resource-stale.
    /// </summary>
    public void AddLinkableBuildingsToMetadataQueue(BuildingType type, int maxRadiusInclusive, GridPos origin)
    {
        var buildingsOfType = this.buildings.GetList(type);
        if (buildingsOfType == null)
        {
            return;
        }
        foreach (Building b in buildingsOfType)
        {
            if ((maxRadiusInclusive <= 0) || ((Mathf.Abs(b.block.Position.x - origin.x) <= maxRadiusInclusive) && (Mathf.Abs(b.block.Position.z - origin.z) <= maxRadiusInclusive))) 
            {
                BlockManager.Instance.TryQueueMetadata(b.block.Position);
                var mine = b as Mine;
                if (mine != null)
                {
                    mine.isResourceNetworkStale = true;
                    BlockManager.Instance.areAnyMineShaftLinksStale = true;
                }
            }
        }
    }

    // Scans all current houses and updates their house consumption state (efficiency, max foods, etc)
    static public void ScanHouseConsumption()
    {
        // Relies on house-market links that CalcAllHouseMarketLinks has already built. Each
        // building listed under a market type that is a Market pushes its valid items to its
        // linked houses, and then the shared stale flag is cleared.
        foreach (BuildingType marketType in Crafting.marketTypes)
        {
            var markets = instance.buildings.GetList(marketType);
            if (markets != null)
            {
                foreach (Building b in markets)
                {
                    var market = b as Market;
                    if (market != null)
                    {
                        market.TryGiveAllValidItemsToLinkedHouses(true);
                    }
                }
            }
        }

        BlockManager.Instance.isHouseConsumptionStale = false;
    }

    /// <summary>
    /// The foreach casts each entry to Mine, so a non-Mine in the Mine set would throw.
    /// forceRecalcAll marks every mine shaft-stale. Mines with either flag recompute links and
    /// alert state. The shared BlockManager flag is cleared afterwards whether or not any mine was
    /// stale.
    /// </summary>
    static public void ScanStaleMiningNetworks(bool forceRecalcAll)
    {
        var mines = instance.buildings.GetList(BuildingType.Mine);
        if (mines != null)
        {
            foreach (Mine mine in mines)
            {
                if (forceRecalcAll)
                {
                    mine.isMineShaftNetworkStale = true;
                }

                if (mine.isMineShaftNetworkStale || mine.isResourceNetworkStale)
                {
                    mine.CalcAllLinkedPositions();
                    mine.CalcEntityAlertState();
                }
            }
        }
        BlockManager.Instance.areAnyMineShaftLinksStale = false;
    }

    /// <summary>
    /// Only buildings whose cached network is stale recompute their linked positions. Each one is
    /// then queued for an alert refresh.
    /// </summary>
    private static void RecalcInfluenceIfStale(BuildingType t)
    {
        var hs = instance.buildings.GetList(t);
        if (hs != null)
        {
            foreach (Building b in hs)
            {
                if (b.isCachedNetworkStale)
                {
                    b.CalcAllLinkedPositions();
                    BlockManager.Instance.entityAlertQueue.Add(b);
                }
            }
        }
    }

    // Clears all data, recalcs town borders, houses, consumptions, etc
    static void CalcTownBordersV2()
    {
        List<Base> bases = Instance.cachedBases;
        List<Market> markets = Instance.cachedMarkets;
        List<House> housesInTowns = Instance.cachedHouses;
        
        List<House> soloHouses = Instance.soloHouses;
        soloHouses.Clear();

        // Reset all links, etc
        foreach (Base b in bases)
        {
            HouseNetwork.InitBaseNetwork(b);
        }

        foreach (Base b in bases)
        {
            // First determine what this base's main town borders are                                    
            b.townRoadPositions.UnionWith(b.cachedInfluenceNetwork);
            // Bases without a cached footprint get no markets or houses joined here.
            if (b.cachedFootprint != null)
            {
                foreach (Market market in markets)
                {
                    // A market or house joins a base when its footprint touches the base's road positions.
                    if (GridPos.IsSetInSet(b.townRoadPositions, market.cachedFootprint))
                    {
                        // A market touching several bases' roads is offered to each of them.
                        // AddToNetworkIfCloser decides which network keeps it.
                        b.townNetwork.AddToNetworkIfCloser(market);
                    }
                }

                foreach (House house in housesInTowns)
                {
                    if (GridPos.IsSetInSet(b.townRoadPositions, house.cachedFootprint))
                    {
                        b.townNetwork.AddToNetworkIfCloser(house);
                    }
                }
            }
        }

        foreach (House h in housesInTowns)
        {
            // Some houses don't propagate; instead they alter their town borders. This is NOT delivery area.
            if (h.HasBordersIndependentOfTown())
            {
                soloHouses.Add(h);
            }
        }

        foreach (Base b in bases)
        {
            // Each base loads its positions from a radius and a squared influence limit that both
            // depend on its upgrade count.
            int townRadius = Base.TownRadiusForNumUpgrades(b.primaryUpgradeCount);
            int maxInfluenceRadiusSqr = Base.MaxInfluenceRadiusSqr(b.primaryUpgradeCount);
            NavManager.Instance.LoadTownPositions(b.block.Position, townRadius, maxInfluenceRadiusSqr, b.townRoadPositions, b.rawTownPositions);

            // Houses in the town network extend its borders
            foreach (House h in b.townNetwork.houses)
            {
                b.rawTownPositions.UnionWith(h.cachedTownBorderEffect);
            }
        }

        // Now handle individual town ownership
        if (bases.Count == 1)
        {
            // Only a single town center, it simply owns all spots
            foreach (Base b in bases)
            {
                b.actualTownPositions.UnionWith(b.rawTownPositions);
            }
        }
        else if (bases.Count > 1)
        {
            Dictionary<GridPos, Base> assignments = Instance.townAssignments;
            // Counts positions processed across all bases. While it is 0 the first position is
            // assigned without a lookup.
            int foundPositions = 0;

            // Starting with nearest town center, assign positions until taken by that town
            foreach (Base b in bases)
            {
                foreach (GridPos g in b.rawTownPositions)
                {
                    Base currentOwner;
                    if (foundPositions == 0)
                    {
                        assignments[g] = b;
                    }
                    else
                    {
                        if (!assignments.TryGetValue(g, out currentOwner))
                        {
                            assignments[g] = b;
                        }
                        else
                        {
                            // Assignment exists.
                            int distance = g.BlockDistance(b.block.Position);
                            int currentDistance = g.BlockDistance(currentOwner.block.Position);

                            // The strict comparison keeps the earlier base on ties. Example: a
                            // position 4 from the current owner and 4 from this base stays with
                            // the owner; at 3 from this base it moves here.
                            if (distance < currentDistance)
                            {
                                assignments[g] = b;
                            }
                        }
                    }
                    foundPositions += 1;
                }
            }

            // Each base receives exactly the positions it won.
            foreach (var assignment in assignments)
            {
                assignment.Value.actualTownPositions.Add(assignment.Key);
            }
        }                

        // Initialize all links        
        foreach (var buildingPair in Instance.buildings.dictionary)
        {
            // Only production town buildings search for a parent town network.
            if (buildingPair.Key.IsProductionTownBuilding())
            {
                foreach (Building building in buildingPair.Value)
                {
                    HouseNetwork.CalcParentTownNetworkForSingleBuilding(building);
                }
            }
        }

        // use house linkages to briefly connect everything        
        foreach (Market market in markets)
        {
            if (market.parentBaseBuilding != null)
            {
                foreach (House h in market.parentBaseBuilding.townNetwork.houses)
                {
                    if (market.linkedHouses.Contains(h))
                    {
                        // Duplicate links are logged and skipped, so each pair appears once in
                        // each direction.
                        Debug.LogError("UNEXPECTED, ALREADY HAD LINK");
                    }
                    else
                    {
                        market.linkedHouses.Add(h);
                        h.linkedMarkets.Add(market);
                    }
                }
            }

            foreach (House house in housesInTowns)
            {
                if (market.linkedHouses.Contains(house))
                {
                    continue;
                }

                if (GridPos.IsSetInSet(market.cachedInfluenceNetwork, house.cachedFootprint))
                {
                    market.linkedHouses.Add(house);
                    house.linkedMarkets.Add(market);

                    // If this market is part of a base network, make it attempt to supply its neighbors too
                    if (market.parentBaseBuilding != null)
                    {
                        foreach (Market b in market.parentBaseBuilding.townNetwork.markets)
                        {
                            if (!b.linkedHouses.Contains(house))
                            {
                                b.linkedHouses.Add(house);
                                house.linkedMarkets.Add(b);
                            }
                        }
                    }
                }
            }
        }
        // Specialties and modifiers are refreshed only after all links exist, and the tutorial
        // check runs last.
        UpdateAllTownNetworkMetadata();
        TutorialManager.Instance.TestConnectedMarketToHouse();
    }

    /// <summary>
    /// Three passes over the buildings: reset every specialty to None, let each base's network
    /// assign specialties, then recompute production modifiers so they see the new specialties.
    /// Market alert states follow.
    /// </summary>
    static void UpdateAllTownNetworkMetadata()
    {
        foreach (var buildingPair in Instance.buildings.dictionary)
        {
            foreach (Building building in buildingPair.Value)
            {
                building.cachedTownSpecialty = TownSpecialty.None;
            }
        }
        foreach(Base b in instance.cachedBases)
        {
            b.townNetwork.UpdateCachedSpecialties();
        }
        foreach (var buildingPair in Instance.buildings.dictionary)
        {
            foreach (Building building in buildingPair.Value)
            {
                building.CalcStaticProductionModifier();
            }
        }
        foreach(Market m in instance.cachedMarkets)
        {
            m.CalcEntityAlertState();
        }
    }

    /// <summary>
    /// Creative mode returns before touching anything, leaving the active levels as they are.
    /// Otherwise a base's active level is the highest consecutive level whose linked-house
    /// requirement is met. Example: requested 3 with requirements 0, 5 and 10 and 7 linked house
    /// levels gives active level 2. Levels past the cost table neither raise the level nor stop the
    /// loop.
    /// </summary>
    static public void ConfirmValidBaseLevels()
    {
        if (GameManager.Instance.creativeMode)
        {
            return;
        }

        List<ItemList> upgradeCosts;
        if (!Crafting.upgradeLevels.TryGetValue(RecipeType.UpgradeBase, out upgradeCosts))
        {
            return;
        }

        foreach (var b in instance.cachedBases)
        {
            b.primaryUpgradeCountActive = 0;
            var requestedLevel = b.primaryUpgradeCount;
            if (requestedLevel == 0)
            {
                continue;
            }

            for (var checkLevel = 1; checkLevel <= requestedLevel; checkLevel += 1)
            {
                var useIndex = checkLevel - 1;
                if (useIndex < upgradeCosts.Count)
                {
                    var itemCost = upgradeCosts[useIndex];
                    var requiredHouseLinks = itemCost.Count(ItemType.UtilityLinkedHouseUpgrades);
                    if (b.linkedHouseLevels < requiredHouseLinks)
                    {
                        break;
                    }
                    b.primaryUpgradeCountActive = checkLevel;
                }
            }
        }
    }

    /// <summary>
    /// A specialty that is no longer Available is reset to None, loses its confirmation and
    /// refreshes alerts. A None specialty that is still unconfirmed only refreshes alerts.
    /// </summary>
    static public void ConfirmValidSpecialties()
    {
        foreach (var b in instance.cachedBases)
        {
            if (b.townSpecialty == null)
            {
                continue;
            }

            if (b.townSpecialty.value != TownSpecialty.None)
            {              
                var specialtyStatus = b.GetSpecialtyAvailability(b.townSpecialty.value);
                if (specialtyStatus != BuildObjectAvailability.Available)
                {
                    b.townSpecialty.SetFromObject(TownSpecialty.None);
                    b.hasConfirmedSpecialty = false;
                    b.CalcEntityAlertState();
                }
            }
            else
            {
                if (!b.hasConfirmedSpecialty)
                {
                    b.CalcEntityAlertState();
                }
            }
        }
    }

    /// <summary>
    /// Stale influence is refreshed first when asked, covering bases only if bases may join
    /// markets, then market types and lodges. Networks are then reset and borders rebuilt.
    /// </summary>
    static public void CalcAllHouseMarketLinks(bool recalcLinkedPositions)
    {
        if (recalcLinkedPositions)
        {
            if (GameManager.allowBasesToJoinMarkets)
            {
                RecalcInfluenceIfStale(BuildingType.Base);
            }
            foreach (BuildingType t in Crafting.marketTypes)
            {
                RecalcInfluenceIfStale(t);
            }
            RecalcInfluenceIfStale(BuildingType.Lodge);
        }

        HouseNetwork.ResetNetworks();
        CalcTownBordersV2();
    }

    /// <summary>
    /// Unlike the radius overload, this uses the type's own area of effect with IsInRadius and
    /// queues whole buildings rather than positions.
    /// </summary>
    public void AddLinkableBuildingsToMetadataQueue(BuildingType type, GridPos origin)
    {
        var buildings = this.buildings.GetList(type);
        if (buildings == null)
        {
            return;
        }
        var areaOfEffectRadius = Building.AreaOfEffectRadius(type);
        foreach (Building b in buildings)
        {
            if (b.block.Position.IsInRadius(origin, areaOfEffectRadius))
            {
                BlockManager.Instance.QueueMetadataForBuilding(b);
            }
        }
    }

    /// <summary>
    /// The guard makes nested calls during the scan return at once. Each building type needing
    /// currency rescans for the shared-input-starved state.
    /// </summary>
    public void CheckForExternalRecipeActivation()
    {
        if (isRunningExternalActivationChecks)
        {
            return;
        }

        isRunningExternalActivationChecks = true;

        foreach (BuildingType t in Crafting.buildingsThatRequireCurrency)
        {
            HashSet<Building> buildings;
            if (TryGetBuildingsOfType(t, out buildings))
            {
                foreach (Building st in buildings)
                {
                    st.ScanForRecipeState(ProductionState.SharedInputStarved);
                }
            }
        }
        isRunningExternalActivationChecks = false;
    }

    /// <summary>
    /// Applies the pause flag to the given booster element on every building whose progress value
    /// for it is a coin booster.
    /// </summary>
    static public void SetCoinBoosterState(ItemType boosterType, bool isPaused)
    {
        foreach (var buildingPair in Instance.buildings.dictionary)
        {
            foreach (var building in buildingPair.Value)
            {
                var coinBooster = building.ProgressValueForElement(boosterType) as ProgressValueCoinBooster;
                if (coinBooster != null)
                {
                    coinBooster.isPaused = isPaused;
                }
            }
        }
    }

    static public void ScanAllBuildingsForState(ProductionState testState)
    {
        foreach (var buildingPair in Instance.buildings.dictionary)
        {
            foreach (var building in buildingPair.Value)
            {
                building.ScanForRecipeState(testState);
            }
        }
    }

    /// <summary>
    /// Only ConveyorBelt instances are reconfigured. Other structures under the same type are
    /// skipped.
    /// </summary>
    static public void RecalcBeltType(StructureType beltType)
    {
        var allBelts = instance.structures.GetList(beltType);
        if (allBelts != null)
        {
            foreach (var structure in allBelts)
            {
                if (structure as ConveyorBelt != null)
                {
                    ((ConveyorBelt)structure).ConfigureBeltFromType();
                }
            }
        }
    }

    /// <summary>
    /// The out set is the live registry set, not a copy.
    /// </summary>
    static public bool TryGetBuildingsOfType(BuildingType t, out HashSet<Building> result)
    {
        var buildingsOfType = instance.buildings.GetList(t);
        if (buildingsOfType != null)
        {
            result = buildingsOfType;
            return true;
        }
        result = null;
        return false;
    }

    static public void SetAllHouseNeighborsStale()
    {
        HashSet<Building> houses;
        if (TryGetBuildingsOfType(BuildingType.Lodge, out houses))
        {
            foreach (Building b in houses)
            {
                var h = b as House;
                if (h != null)
                {
                    h.isNeighborHouseNetworkStale = true;
                }
            }
        }
    }

    /// <summary>
    /// Leaves things alone if a base is already primary. Otherwise it flags the base with the
    /// lowest targetID; for ids 12, 5 and 9 it picks 5. With no bases it does nothing.
    /// </summary>
    static public void ConfirmPrimaryStorageBase()
    {
        Base result;
        if (TryGetPrimaryStorageBase(out result))
        {
            return;    // Found a primary storage base
        }

        // When it is checked and found to be not set, select the oldest one (lowest instance ID)
        var lowestID = Int32.MaxValue;
        Base oldestBase = null;
        HashSet<Building> bases;
        if (TryGetBuildingsOfType(BuildingType.Base, out bases))
        {
            foreach (Building b in bases)
            {
                var baseObj = b as Base;
                if (baseObj == null)
                {
                    continue;
                }
                
                if (b.targetID < lowestID)
                {
                    oldestBase = baseObj;
                    lowestID = b.targetID;
                }
            }
        }

        if (oldestBase != null)
        {
            Debug.Log("Assigning primary storage base as " + oldestBase);
            oldestBase.isPrimaryStorage = true;
        }
    }

    /// <summary>
    /// Every other base is unflagged, and a null argument unflags all of them.
    /// </summary>
    public static void ClearPrimaryStorageBaseExcept(Base primaryStorageBase)
    {
        HashSet<Building> bases;
        if (!TryGetBuildingsOfType(BuildingType.Base, out bases))
        {
            return;
        }
        foreach (Building b in bases)
        {
            var baseObj = b as Base;
            if (baseObj == null)
            {
                continue;
            }

            if (b != primaryStorageBase)
            {
                baseObj.isPrimaryStorage = false;
            }
        }
    }

    // Returns true if there is a previously assigned primary storage base
    static public bool TryGetPrimaryStorageBase(out Base result)
    {
        // With several flagged bases, the one returned depends on set enumeration order.
        HashSet<Building> bases;
        if (TryGetBuildingsOfType(BuildingType.Base, out bases))
        {
            foreach (Building b in bases)
            {
                var baseObj = b as Base;
                if (baseObj == null)
                {
                    continue;
                }

                if (baseObj.isPrimaryStorage)
                {
                    result = baseObj;
                    return true;
                }
            }
        }
        result = null;
        return false;
    }

	// Returns true if any base exists, preferring the primary storage base
	static public bool TryGetAnyBase(out Base result)
	{
        HashSet<Building> bases;
        if (TryGetBuildingsOfType(BuildingType.Base, out bases))
        {
			if (TryGetPrimaryStorageBase(out result))
			{
				return true;
			}
			// The fallback is whichever Base the set enumerates first, which is not a defined
			// order.
			foreach (Building b in bases)
			{
				var baseObj = b as Base;
				if (baseObj != null)
				{
					result = baseObj;
					return true;
				}
			}
		}
		result = null;
		return false;
	}

    /// <summary>
    /// A true state appends the building, so repeated calls add duplicates, and each false call
    /// removes only one. Keys are created on demand and never removed here.
    /// </summary>
    public void OnBuildingLinkStructureModified(Building building, Structure modifiedStructure, bool nextState)
    {
        if (nextState)
        {
            List<Building> buildings;
            if (!structureLinkedBuildings.TryGetValue(modifiedStructure, out buildings))
            {
                buildings = new List<Building>();
                structureLinkedBuildings[modifiedStructure] = buildings;
            }
            buildings.Add(building);
        }
        else
        {
            List<Building> buildings;
            if (structureLinkedBuildings.TryGetValue(modifiedStructure, out buildings))
            {
                buildings.Remove(building);
            }
        }
    }
}
