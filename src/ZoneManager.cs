/*
 * Finds resource zones on the tile grid and fills them with resources. CalcZones climbs a warped
 * Perlin noise field from every untested cell to its local peak and makes one MapZone per peak
 * that is high enough; TerrainManager's tested flags keep a peak from producing a second zone.
 * PostProcessInitialZones and PostProcessZones then ask ResourceBalancer for an item type for each
 * zone, grow it and assign resources, trying other types when the zone stays too small.
 * GetClosestNodes gathers a patch of cells around a point with a priority-ordered flood over the
 * same noise. CalcResourceGroups runs only after SetStale and rebuilds resourceZoneList by
 * flood-filling cached per-cell resource groups; it shares globalTestedCoords with
 * GetClosestNodes, and each of them clears that set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ZoneManager
{
    public readonly Dictionary<int, Coord> zoneOriginCache;
    public MapZone activeMapZone;
    public readonly List<MapZone> mapZones;
    /// <summary>
    /// Frontier for GetClosestNodes, keyed by each cell's noise value after the distance penalty.
    /// </summary>
    private readonly PriorityQueue<Coord> sortedHeights;
    /// <summary>
    /// Visited set shared by GetClosestNodes and CalcResourceGroups, which both clear it before
    /// use, so neither can rely on its contents after calling the other.
    /// </summary>
    private readonly HashSet<Coord> globalTestedCoords;
    /// <summary>
    /// Cells already looked at for the single resource zone currently being flood-filled; it is
    /// reset before each new zone starts.
    /// </summary>
    private readonly HashSet<Coord> zoneTestedCoords;
    private ItemList tempDistributionList = new ItemList();

    // Gen
    private ResourceGenData activeGenData;
    /// <summary>
    /// Inside originFadeEnd cells of the base origin the noise is forced to 0, and between the two
    /// radii it ramps linearly, so no peak can form right at the origin.
    /// </summary>
    private const float originFadeBegin = 12f;
    private const float originFadeEnd = 8f;
    /// <summary>
    /// A zone must end up with more than this many coords to receive resources.
    /// </summary>
    private int minPatchSize = 10;
    public float globalSpread = 1f;
    /// <summary>
    /// Near the origin, sample coordinates are multiplied by this, which gives the noise a higher
    /// frequency there.
    /// </summary>
    public float warpAmount = 2f;
    public int nearThreshold = 30;
    public int farThreshold = 100;
    private bool DebugNoiseGen;
    private bool RidgeWarp;
    private bool SkipWarp;
    public bool debugSkipTreeNoise;
    private Coord BaseOrigin => new Coord(0, 0);
    
    // Optional
    private bool DoNotAddResources;
    private bool DrawDebugLines;
    private bool DrawDebugText;
    private int DebugCount;
    private int MaxDebugDistance = 100;
    private ResourceBalancer resourceBalancer => ResourceBalancer.Instance;
    private int debugZoneProcessIndex;

    public List<MapZone> resourceZoneList;
    /// <summary>
    /// Static, so one SetStale call marks resource zones stale for every ZoneManager instance.
    /// </summary>
    private static bool areResourceZonesStale = false;

    public ZoneManager()
    {
        // Both sets use CoordEqualityComparer to match coords.
        this.globalTestedCoords = new HashSet<Coord>(new CoordEqualityComparer());
        this.zoneTestedCoords = new HashSet<Coord>(new CoordEqualityComparer());
        this.sortedHeights = new PriorityQueue<Coord>(10);
        this.mapZones = new List<MapZone>();
        this.resourceZoneList = new List<MapZone>();
        this.zoneOriginCache = new Dictionary<int, Coord>();
    }

    /// <summary>
    /// Resets the peak-finding state and the zone list. The per-cell tested flags kept by
    /// TerrainManager are not touched here.
    /// </summary>
    public void Clear()
    {
        this.activeMapZone = null;
        this.DebugCount = 0;
        this.globalTestedCoords.Clear();
        this.zoneTestedCoords.Clear();
        this.mapZones.Clear();
        this.zoneOriginCache.Clear();
    }

    public void CalcZones(TerrainContainer c)
    {
        Coord min = c.minGridPosCoord;
        Coord max = c.maxGridPosCoord;
        // WarpedNoise reads activeGenData, so it has to be loaded before any sampling.
        activeGenData = BlockManager.Instance.GlobalGenData();
        
        for (int x = min.x; x <= max.x; x++)
        {
            for (int z = min.z; z <= max.z; z++)
            {
                 Coord tryPos = new Coord(x, z);
                 if (DrawDebugLines && tryPos.Magnitude() < MaxDebugDistance)
                 {
                     byte noise = WarpedNoise(x, z);
                     Vector3 point1 = new Vector3(x, noise * 5f / 127f, z);
                     Vector3 point2 = new Vector3(x, WarpedNoise(x, z + 1) * 5f / 127f, z + 1);
                     if (noise > 0.7f)
                     {
                         Debug.DrawLine(point1, point2, Color.yellow, 1000f);
                     }
                     else
                     {
                         Debug.DrawLine(point1, point2, Color.black, 1000f);
                     }
                 }
                 // Cells already marked during an earlier climb are skipped, because they were
                 // either lower than a neighbour or are already part of a climb.
                 if (!TerrainManager.IsTestedForZone(tryPos))
                 {
                     this.AddHighestIntoActiveZone(tryPos, WarpedNoise(tryPos.x, tryPos.z));
                 }
            }
        }
    }
    /// <summary>
    /// Walks the coordinates of every zone not flagged invalid that lie inside BlockManager bounds,
    /// and computes each one's Manhattan distance from 0,0.
    /// </summary>
    public void DragDebugZones()
    {
        foreach (MapZone zone in mapZones)
        {
            if (zone.isInvalid)
            {
                continue;
            }

            foreach (Coord pos in zone.includedCoords)
            {
                if (BlockManager.Instance.InBounds(pos.x, pos.z))
                {
                    int yoffsetBasedonDistance = Mathf.Abs(pos.x) + Mathf.Abs(pos.z);
                }
            }

        }
    }

    /// <summary>
    /// Returns noise scaled to 0..127. RidgeWarp and SkipWarp return early and ignore the origin
    /// warp and fade; otherwise sampling is warped and faded by the distance from BlockManager's
    /// base origin.
    /// </summary>
    private byte WarpedNoise(int x, int z)
    {
        float s = activeGenData.scale;
        float xOffset = activeGenData.offsetX;
        float zOffset = activeGenData.offsetZ;
        
        if (RidgeWarp)
        {
            // Because the offsets are multiplied by s and the sum is divided by s again, the
            // sample point works out to x/s + offsetX.
            float sampleX2 = xOffset * s;
            float sampleZ2 = zOffset * s;
            
            float n2 = Mathf.PerlinNoise((x + sampleX2) / s, (z + sampleZ2) / s);

            float peak = 0.5f;
            // Folds the noise around 0.5 into a ridge. For example, 0.25 maps to 0.5, 0.5 maps to
            // 1, and 0.75 maps back to 0.5.
            if (n2 <= peak)
            {
                n2 = Mathf.InverseLerp(0f, peak, n2);
            }
            else
            {
                n2 = 1f - Mathf.InverseLerp(peak, 1f, n2);
            }
            return Convert.ToByte(Mathf.Clamp01(n2) * 127f);
        }

        if (SkipWarp)
        {
            float sampleX2 = xOffset * s;
            float sampleZ2 = zOffset * s;
            
           
            float n2 = Mathf.PerlinNoise((x + sampleX2) / s, (z + sampleZ2) / s);
            return Convert.ToByte(Mathf.Clamp01(n2) * 127f);
        }
        
        GridPos origin = BlockManager.Instance.baseOrigin;

        float dx = x - origin.x;
        float dz = z - origin.z;

        float dist;

        // If either axis is more than farThreshold from the origin, the distance is capped at
        // farThreshold without taking a square root. This gives t = 1, and the fade below does not
        // apply.
        if (Mathf.Abs(dx) > farThreshold || Mathf.Abs(dz) > farThreshold)
        {
            dist = farThreshold;
        }
        else
        {
            dist = Mathf.Sqrt(dx * dx + dz * dz);
        }

        // 0 at center, 1 at outer ring
        float t = Mathf.InverseLerp(nearThreshold, farThreshold, dist);

        // Warp strength
        float warpedX = Mathf.Lerp(x * this.warpAmount, x, t);
        // With nearThreshold 30, farThreshold 100 and warpAmount 2, a cell 65 away gets t = 0.5,
        // so its coordinates are scaled by 1.5. Within 30 they are doubled, and at 100 or beyond
        // they are left as they are.
        float warpedZ = Mathf.Lerp(z * this.warpAmount, z, t);

        float sampleX = xOffset * s;
        float sampleZ = zOffset * s;
        
        // Normal Gen
        float n = Mathf.PerlinNoise((warpedX + sampleX) / s, (warpedZ + sampleZ) / s);

        // Example: at distance 10, fade = (10 - 8) / 4 = 0.5, which halves the noise. At 8 or less
        // the noise becomes 0.
        if (dist < originFadeBegin)
        {
            float fade = Mathf.InverseLerp(originFadeEnd, originFadeBegin, dist);
            n = Mathf.Lerp(0f, n, fade);
        }

        // Convert.ToByte rounds to the nearest value, so the output range is 0..127.
        return Convert.ToByte(Mathf.Clamp01(n) * 127f);
    }

    /// <summary>
    /// Climbs uphill across a 5x5 neighbourhood, recursing toward the highest neighbour until a
    /// cell has none higher. That cell becomes a new zone if it is high enough.
    /// </summary>
    private void AddHighestIntoActiveZone(Coord testCoord, byte noiseValue)
    {
        DebugCount++;
        // A climb that reaches a cell marked by an earlier climb stops here, so a peak already
        // turned into a zone (or rejected) is never added twice.
        if (TerrainManager.IsTestedForZone(testCoord))
        {
            return;
        }
        // The cell is marked before any recursion happens, so a chain of ties cannot loop back to
        // it.
        TerrainManager.SetIsZoneTested(testCoord);
        
        bool higherNeighborFound = false;
        byte highestNoiseValue = noiseValue;
        Coord highestCoord = new Coord(0, 0);
        // Scans 24 neighbours, and each one needs a WarpedNoise call.
        for (int x = -2; x <= 2; x++)
        {
            for (int z = -2; z <= 2; z++)
            {
                if (x == 0 && z == 0)
                {
                    continue;
                }
                
                Coord neigborCoord = new Coord(testCoord.x + x, testCoord.z + z);
                byte neighborNoiseValue = this.WarpedNoise(neigborCoord.x, neigborCoord.z);
                bool higherFound = false;
                
                if (neighborNoiseValue > highestNoiseValue)
                {
                    higherFound = true;
                }
                else if (neighborNoiseValue == highestNoiseValue)
                {
                    // Deterministic tie-breaker: top-right wins
                    // Priority: larger x, then larger z
                    if (neigborCoord.x > testCoord.x)
                    {
                        // Ties are judged against testCoord's position, not the current best. In
                        // scan order (x from -2 to 2, then z), a later equal neighbour to the
                        // right, or in the same column and above, replaces the earlier one.
                        higherFound = true;
                    }
                    else if (neigborCoord.x == testCoord.x &&
                             neigborCoord.z > testCoord.z)
                    {
                        higherFound = true;
                    }
                }

                // highestCoord is only read when this flag is set, so its default of 0,0 never
                // gets used.
                if (higherFound)
                {
                    highestNoiseValue = neighborNoiseValue;
                    highestCoord = neigborCoord;
                    higherNeighborFound = true;
                }
                else if (neighborNoiseValue < noiseValue)
                {
                    // Neighbours lower than testCoord can never be a peak, so they are marked
                    // tested and CalcZones will not start a climb from them.
                    TerrainManager.SetIsZoneTested(neigborCoord);
                }
            }
        }
        
        
        if (!higherNeighborFound)
        {
            // Peaks below 32 out of 127 are dropped, and no zone is made for them.
            if (noiseValue < 32)
            {
                if (DrawDebugLines)
                {
                    Debug.DrawLine(testCoord.WorldVectorWithHeight(0), testCoord.WorldVectorWithHeight(10), Color.yellow, 1000f);
                }
                return;
            }
            // A new zone starts with just its peak cell. It grows later in PostProcessZone through
            // AddNearby.
            MapZone newZone = new MapZone();
            mapZones.Add(newZone);
            newZone.Add(testCoord, noiseValue);
            if (DrawDebugLines)
            {
                Debug.DrawLine(testCoord.WorldVectorWithHeight(0), testCoord.WorldVectorWithHeight(10), Color.red, 1000f);
            }
        }
        else
        {
            if (DrawDebugLines && testCoord.Magnitude() < MaxDebugDistance)
            {
                Debug.DrawLine(testCoord.WorldVectorWithHeight((noiseValue * 5f/127f) + 4), highestCoord.WorldVectorWithHeight((highestNoiseValue * 5f/127f) + 4), Color.white, 1000f);
            }   
            // Recursion depth equals the number of uphill steps from the starting cell to its
            // peak.
            AddHighestIntoActiveZone(highestCoord, highestNoiseValue);
        }
    }

    /// <summary>
    /// Gives an unfinalized zone a resource type and fills it. When a type leaves the zone too
    /// small, that type is removed from the balancer's probabilities and another is drawn.
    /// </summary>
    private void PostProcessZone(MapZone zone, bool testPriority)
    {
        activeGenData = BlockManager.Instance.GlobalGenData();
        // Maps with a chunk radius of 2 or less are flagged as small for the balancer.
        resourceBalancer.isSmallMap = BlockManager.Instance.maxChunkRadius <= 2;
        if (!zone.isFinalized)
        {
            // Zones that ConfirmOrigin marks invalid are finalized without being given resources.
            zone.ConfirmOrigin();
            if (zone.isInvalid)
            {
                zone.isFinalized = true;
                return;
            }

            TerrainType originType = TerrainManager.FixedTerrainTypeForGlobalCoord(zone.origin.x, zone.origin.z);
            resourceBalancer.LoadProbabilityCache(originType);
            int failSafe = 0;
            do
            {
                failSafe++;
                // After 50 draws the loop gives up and leaves isFinalized false, so a later
                // PostProcessZones pass can try this zone again.
                if (failSafe > 50)
                {
                    break;
                }

                zone.itemType = resourceBalancer.NextResourceForZone(zone, testPriority);

                // No more resources
                if (zone.itemType == ItemType.None)
                {
                    // Once the balancer returns None, no types are left, and the zone is closed as
                    // invalid.
                    zone.isFinalized = true;
                    zone.isInvalid = true;
                }
                else
                {
                    zone.isCropZone = zone.itemType.MatchesFilterCache(ItemType.FilterFarmOutput);
                    // Grows includedCoords, which is then checked against minPatchSize.
                    zone.AddNearby();

                    /// CASE: Valid Zone?
                    if (zone.includedCoords.Count > this.minPatchSize)
                    {
                        // Temporary debugging
                        if (zone.itemType == ItemType.Grain)
                        {
                            Debug.DrawLine(GridPos.Zero.WithWorldHeight(debugZoneProcessIndex + 1), zone.origin.WorldVectorWithHeight(1), Color.yellow, 20f);
                        }
                        else
                        {
                            Debug.DrawLine(GridPos.Zero.WithWorldHeight(debugZoneProcessIndex + 1), zone.origin.WorldVectorWithHeight(1), Color.blue, 20f);
                        }
                        
                        // ASSIGN RESOURCES
                        int density = 80;
                        // If the item type has no cached config, a density of 80 is used.
                        if (BlockManager.Instance.cachedResourceConfig.TryGetValue(zone.itemType, out ResourceGenData config))
                        {
                            density = config.density;
                        }
                        // The balancer records the number of resources actually assigned, which
                        // feeds into its later choices.
                        int count = BlockManager.Instance.AssignResources(zone.itemType, zone.includedCoords, density);
                        resourceBalancer.AddAssignment(zone.itemType, count);

                        zone.isFinalized = true;
                    }
                    else
                    {
                        // Only the current zone's probability cache loses this type; the next loop
                        // iteration draws again.
                        resourceBalancer.RemoveFromProbabilities(zone.itemType);
                    }
                }

            } while (!zone.isFinalized);
        }
    }

    public void PrintTested()
    {
        foreach (var test in globalTestedCoords)
        {
            if (Mathf.Abs(test.x) > 128 && Mathf.Abs(test.z) > 128)
            {
                continue;
            }
        }
    }
    

    
    public void PostProcessInitialZones()
    {
        debugZoneProcessIndex = 0;
        // Zones closest to the origin are processed first with priority testing enabled. ToList
        // takes a snapshot of the order before any processing starts.
        foreach (var zone in mapZones.OrderBy(x => x.distanceFromOrigin).ToList())
        {
            PostProcessZone(zone, true);
            debugZoneProcessIndex++;
        }
    }

    /// <summary>
    /// Skips zones that are already finalized, including those closed as invalid. This retries only
    /// zones that were left open.
    /// </summary>
    public void PostProcessZones()
    {
        foreach (var zone in mapZones)
        {
            if (zone.isFinalized)
            {
                continue;
            }
            PostProcessZone(zone, false);
        }
    }

    /// <summary>
    /// Adds up to round(patchSize × maxCountMultiplier) cells to targetList, expanding from origin
    /// through the 4-neighbours in the priority queue's order. Nothing is added if the item type
    /// has no cached config.
    /// </summary>
    public void GetClosestNodes(Coord origin, Coord offset, ItemType itemType, HashSet<Coord> targetList, float maxCountMultiplier)
    {
        if (!BlockManager.Instance.cachedResourceConfig.TryGetValue(itemType, out ResourceGenData itemInfo))
        {
            return;
        }
        int numToGet = Mathf.RoundToInt(itemInfo.patchSize * maxCountMultiplier);
        // Clearing this set also discards CalcResourceGroups' visited state.
        globalTestedCoords.Clear();
        sortedHeights.Clear();
        int found = 0;

        // 0 is a threat value - more neighbors lowers the value 
        int threatComparer = WarpedNoise(origin.x, origin.z);
        if (DebugNoiseGen)
        {
            threatComparer = 0;
        }
        // The origin gets its own noise value, or 0 in debug mode. It is still checked against the
        // same filters as every other cell.
        sortedHeights.Add(origin, threatComparer);
        globalTestedCoords.Add(origin);
        int sanityCheck = 0;
        while (sortedHeights.Count > 0)
        {
            if (sanityCheck > 1000) { return; }

            Coord next = sortedHeights.Dequeue();


            // A rejected cell is not expanded, so the search never passes through water, cliffs,
            // cells with an affinity, or incompatible terrain.
            if (next.IsUnderwaterOrCliff() ||
                TerrainManager.AffinityForGlobalCoord(next.x, next.z) != ItemType.None ||
                !Item.TerrainCompatibility(TerrainManager.DerivedResourceTerrainForLocalCoord(next.x, next.z), itemInfo))
            {
                continue;
            }
            targetList.Add(next);
			found++;
			// Since the count is checked right after an add, a multiplier that rounds to 0 still
			// yields one cell.
			if (found >= numToGet) break;
            

            /// ADD NEARBY
            for (int i = 0; i < 4; i++)
            {
                // Each cell is queued at most once because it is marked visited here, before being
                // scored.
                Coord testCoord = next.Offset(i);
                if (globalTestedCoords.Contains(testCoord))
                {
                    continue;
                }
                
                globalTestedCoords.Add(testCoord);
                // Sampling at the shifted position lets callers move the noise pattern without
                // moving the search area.
                byte testValue = WarpedNoise(testCoord.x + offset.x, testCoord.z + offset.z);
                
                float debugValue = testValue / 127.0f;
                if (DebugNoiseGen)
                {
                    debugValue *= -1;
                    debugValue += Mathf.Abs(testCoord.GridDistanceFrom(origin)) * -1;
                }

                int distance = testCoord.GridDistanceFrom(origin);
                if (distance > itemInfo.preferredPatchRadius)
                {
                    if (distance > itemInfo.maximumPatchRadius)
                    {
                        continue;
                    }
                    
                    // Each cell beyond the preferred radius costs 2 points, clamped so the byte
                    // cannot go below zero. Example: preferred 5, distance 8, value 60 gives 60 -
                    // 6 = 54.
                    int subtract = Mathf.Clamp((distance - itemInfo.preferredPatchRadius) * 2, 0, testValue);
                    testValue -= (byte)subtract;
                }

                sortedHeights.Add(testCoord, testValue);
                
            }
        }
    }
    
    public static void SetStale()
    {
        areResourceZonesStale = true;
    }

    /// <summary>
    /// Does nothing unless SetStale has been called since the last rebuild. The rebuild refreshes
    /// every container's cache but seeds zones only from purchased containers.
    /// </summary>
    public void CalcResourceGroups(ItemType filter)
    {
        if (!areResourceZonesStale)
        {
            return;
        }
        
        resourceZoneList.Clear();
        activeMapZone = null;
        globalTestedCoords.Clear();
        
        // All caches are refreshed first, so the flood fill can read neighbouring containers.
        foreach (var pair in TerrainManager.Instance.terrainDictionary)
        {
            TerrainContainer z = pair.Value;
            z.CacheResourceGroups();
        }
        
        // An on-demand approach of reverse analysis.
        foreach (var pair in TerrainManager.Instance.terrainDictionary)
        {
            TerrainContainer z = pair.Value;
            if (!z.isPurchased)
            {
                continue;
            }
            
            for (int x = 0; x < TerrainManager.terrainSize; x++)
            {
    
                for (int z2 = 0; z2 < TerrainManager.terrainSize; z2++)
                {
                    Coord global = new Coord(x + z.minGridPosCoord.x, z2 + z.minGridPosCoord.z);
                    if (globalTestedCoords.Contains(global))
                    {
                        continue;
                    }
        
                    ItemType itemType = z.resourceGroupCache[x, z2];
                    // Wood cells never start a zone and are not marked visited.
                    if (itemType == ItemType.Wood)
                    {
                        continue;
                    }                

                    // Empty cells and types outside the filter are marked visited so they are not
                    // examined again.
                    if (itemType == ItemType.None || !itemType.MatchesFilterCache(filter))
                    {
                        globalTestedCoords.Add(global);
                        continue;
                    }
                    zoneTestedCoords.Clear();
                    activeMapZone = new MapZone();
                    resourceZoneList.Add(activeMapZone);
                    activeMapZone.itemType = itemType;
                    activeMapZone.includedCoords.Add(global);
                    // The first unvisited cell that matches starts a new zone, and the flood fill
                    // adds every connected cell of the same type.
                    RecursiveAddToResourceZone(global);
                }
            }
        }
        
        int count = 0;
        foreach (MapZone zone in resourceZoneList)
        {
            // The origin is computed only after each zone's coords are complete.
            zone.CalcGeometricOrigin();
            count++;
        }

        // Cleared at the end, so calls made before the next SetStale return at once.
        areResourceZonesStale = false;
    }

    /// <summary>
    /// Flood-fills over a 5x5 neighbourhood, so same-type cells up to two apart join the zone even
    /// across a one-cell gap.
    /// </summary>
    public void RecursiveAddToResourceZone(Coord global)
    {
        globalTestedCoords.Add(global);
        zoneTestedCoords.Add(global);
        activeMapZone.includedCoords.Add(global);
        for (int x = -2; x <= 2; x++)
        {
            for (int z = -2; z <= 2; z++)
            {
                if (x == 0 && z == 0)
                {
                    continue;
                }

                Coord neighbor = new Coord(global.x + x, global.z + z);
                if (globalTestedCoords.Contains(neighbor) || zoneTestedCoords.Contains(neighbor))
                {
                    continue;
                }

                // Empty neighbours are marked in both sets, which keeps every later zone from
                // examining them again.
                ItemType itemType = TerrainManager.CachedResourceGroup(neighbor);
                if (itemType == ItemType.None)
                {
                    Debug.DrawLine(global.WorldVectorWithHeight(5), neighbor.WorldVectorWithHeight(6), Color.yellow, 1000f);
                    zoneTestedCoords.Add(neighbor);
                    globalTestedCoords.Add(neighbor);
                    continue;
                }

                // The recursion has no depth limit, so its depth can reach the zone's cell count.
                if (itemType == activeMapZone.itemType)
                {
                    Debug.DrawLine(global.WorldVectorWithHeight(5), neighbor.WorldVectorWithHeight(6), Color.green, 1000f);
                    RecursiveAddToResourceZone(neighbor);
                    continue;
                }
                
                // A different resource is marked only for this zone, so it can still seed or join
                // its own zone later.
                Debug.DrawLine(global.WorldVectorWithHeight(5), neighbor.WorldVectorWithHeight(6), Color.white, 1000f);
                zoneTestedCoords.Add(neighbor);
            }
        }
    }
    
}
