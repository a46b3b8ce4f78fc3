using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Owns the terrain chunks and answers height, texture, affinity and purchase questions by global
/// column. Heights are in grid steps (half units); column (x, z) lives in chunk
/// (floor(x / terrainSize), floor(z / terrainSize)).
/// </summary>
public class TerrainManager : MonoBehaviour
{
    static private TerrainManager instance;

    public static TerrainManager Instance { get { return instance; } }

    /// <summary>
    /// Columns along one side of a chunk.
    /// </summary>
    public static int terrainSize = 32;

    /// <summary>
    /// Stored height bytes count grid steps above -64, so world heights from -32 to 95.5 fit.
    /// </summary>
    public const int HeightByteOffset = 64;

    /// <summary>
    /// World units per biome cell when several biomes share a map.
    /// </summary>
    public float biomeScale = 96f;

    public readonly Dictionary<Coord, TerrainContainer> terrainDictionary = new Dictionary<Coord, TerrainContainer>();
    public readonly Dictionary<Coord, TerrainChunkData> chunkDataCache = new Dictionary<Coord, TerrainChunkData>();
    public readonly HashSet<Coord> purchasedCoords = new HashSet<Coord>();
    public int chunksPurchased;

    public ZoneManager zoneManager;

    public bool isGrassEnabled = true;
    public bool logicPlaneState;
    public bool areShadowsEnabled = true;
    public bool isHighRes;

    public WaterPlane waterPlane;

    private readonly HashSet<TerrainContainer> modifiedContainers = new HashSet<TerrainContainer>();

    private static readonly List<BiomeMixture> biomeMixtures = new List<BiomeMixture>();
    private static readonly BiomeProcessResult biomeInput = new BiomeProcessResult();

    void Awake()
    {
        instance = this;
        zoneManager = new ZoneManager();
    }

    //
    // Chunks
    //

    public TerrainContainer Create(Coord chunkCoord, bool isTemporary)
    {
        if (terrainDictionary.TryGetValue(chunkCoord, out TerrainContainer existing))
        {
            existing.isTemporary = isTemporary;
            return existing;
        }
        GameObject chunkObject = new GameObject("Terrain " + chunkCoord.x + "," + chunkCoord.z);
        chunkObject.transform.SetParent(transform, false);
        // The cursor tells terrain hits by this tag.
        chunkObject.tag = "Terrain";
        chunkObject.transform.position = new Vector3(chunkCoord.x * terrainSize, 0f, chunkCoord.z * terrainSize);
        chunkObject.AddComponent<TerrainChunk>();
        Terrain terrain = chunkObject.AddComponent<Terrain>();
        terrain.terrainData = new TerrainData();
        TerrainContainer container = new TerrainContainer(chunkCoord, isTemporary, terrain);
        terrainDictionary[chunkCoord] = container;
        ApplyRenderSettings(container);
        return container;
    }

    public TerrainContainer TerrainForCoord(Coord chunkCoord)
    {
        terrainDictionary.TryGetValue(chunkCoord, out TerrainContainer container);
        return container;
    }

    /// <summary>
    /// Destroys every chunk object and forgets all chunk and zone data; purchases are kept.
    /// </summary>
    public void Clear()
    {
        foreach (KeyValuePair<Coord, TerrainContainer> kv in terrainDictionary)
        {
            if (kv.Value.terrain != null)
            {
                Destroy(kv.Value.terrain.gameObject);
            }
        }
        terrainDictionary.Clear();
        chunkDataCache.Clear();
        modifiedContainers.Clear();
        zoneManager.Clear();
    }

    public static int ChunkIndexForGlobal(int v)
    {
        return v >= 0 ? v / terrainSize : -((-v - 1) / terrainSize) - 1;
    }

    public static Coord ChunkCoordForGlobal(int x, int z)
    {
        return new Coord(ChunkIndexForGlobal(x), ChunkIndexForGlobal(z));
    }

    public static TerrainContainer GetContainerForGlobalCoord(int x, int z)
    {
        if (instance == null)
        {
            return null;
        }
        instance.terrainDictionary.TryGetValue(ChunkCoordForGlobal(x, z), out TerrainContainer container);
        return container;
    }

    public static bool TryGetContainerForGlobalCoord(int x, int z, out TerrainContainer container)
    {
        container = GetContainerForGlobalCoord(x, z);
        return container != null;
    }

    public static bool TryGetContainerForGlobalCoord(Coord c, out TerrainContainer container)
    {
        return TryGetContainerForGlobalCoord(c.x, c.z, out container);
    }

    public static TerrainContainer ChunkAtWorldPos(GridPos p)
    {
        return GetContainerForGlobalCoord(p.x, p.z);
    }

    /// <summary>
    /// The column lies in an owned chunk.
    /// </summary>
    public static bool HasPurchased(int x, int z)
    {
        if (!TryGetContainerForGlobalCoord(x, z, out TerrainContainer container))
        {
            return false;
        }
        return container.isPurchased;
    }

    /// <summary>
    /// The purchased columns of the square of the given radius around a position, row by row in x.
    /// </summary>
    public static IEnumerable<Coord> PurchasedCoordsInSquare(GridPos center, int radius)
    {
        for (int i = -radius; i <= radius; i++)
        {
            for (int j = -radius; j <= radius; j++)
            {
                int x = center.x + i;
                int z = center.z + j;
                if (HasPurchased(x, z))
                {
                    yield return new Coord(x, z);
                }
            }
        }
    }

    //
    // Heights
    //

    /// <summary>
    /// Columns outside every chunk read as flat ground at height 0.
    /// </summary>
    public static int GridHeightForCorner(Coord c, int cornerIndex)
    {
        if (!TryGetContainerForGlobalCoord(c, out TerrainContainer container))
        {
            return 0;
        }
        return container.GridHeightForCorner(container.GetLocalCoord(c), cornerIndex);
    }

    public static (int, int) MinMaxForGlobalCoord(int x, int z)
    {
        if (!TryGetContainerForGlobalCoord(x, z, out TerrainContainer container))
        {
            return (0, 0);
        }
        return container.MinMaxForGlobalCoord(x, z);
    }

    public static int MinBlockYForGlobalCoord(int x, int z)
    {
        return MinMaxForGlobalCoord(x, z).Item1;
    }

    public static int MaxBlockYForGlobalCoord(int x, int z)
    {
        return MinMaxForGlobalCoord(x, z).Item2;
    }

    /// <summary>
    /// The average corner height, rounded to a whole grid step.
    /// </summary>
    public static int QuantizedBlockY(int x, int z)
    {
        Coord c = new Coord(x, z);
        int sum = 0;
        for (int k = 0; k < 4; k++)
        {
            sum += GridHeightForCorner(c, k);
        }
        return Mathf.RoundToInt(sum / 4f);
    }

    /// <summary>
    /// Steps between each corner and gridY, added up.
    /// </summary>
    public static int AbsDiffFromGridHeight(int x, int z, int gridY)
    {
        Coord c = new Coord(x, z);
        int total = 0;
        for (int k = 0; k < 4; k++)
        {
            total += Mathf.Abs(GridHeightForCorner(c, k) - gridY);
        }
        return total;
    }

    /// <summary>
    /// Steps needed to raise the corners below gridY up to it.
    /// </summary>
    public static int AmountToFillToGridHeight(Coord c, int gridY)
    {
        int total = 0;
        for (int k = 0; k < 4; k++)
        {
            total += Mathf.Max(0, gridY - GridHeightForCorner(c, k));
        }
        return total;
    }

    /// <summary>
    /// Steps needed to lower the corners above gridY down to it.
    /// </summary>
    public static int AmountToClampToGridHeight(Coord c, int gridY)
    {
        int total = 0;
        for (int k = 0; k < 4; k++)
        {
            total += Mathf.Max(0, GridHeightForCorner(c, k) - gridY);
        }
        return total;
    }

    /// <summary>
    /// World heights of the four corners (0 NE, 1 SE, 2 SW, 3 NW).
    /// </summary>
    public static void LoadCornersForPos(int x, int z, float[] corners)
    {
        Coord c = new Coord(x, z);
        for (int k = 0; k < 4; k++)
        {
            corners[k] = GridHeightForCorner(c, k) * 0.5f;
        }
    }

    /// <summary>
    /// World height of the middle of side dir (0 N to 3 W): the mean of its two corners.
    /// </summary>
    public static float GlobalEdgeHeight(int x, int z, int dir)
    {
        Coord c = new Coord(x, z);
        int side = ((dir % 4) + 4) % 4;
        return (GridHeightForCorner(c, side) + GridHeightForCorner(c, (side + 3) % 4)) * 0.25f;
    }

    /// <summary>
    /// Writes the corner's point in every chunk that holds it, since chunk edges share points, and
    /// derives again the heights of the columns around it.
    /// </summary>
    public static void SetHeightmapForGlobalCorner(Coord c, int cornerIndex, int gridHeight)
    {
        if (instance == null)
        {
            return;
        }
        int pointX = c.x + TerrainContainer.PointOffsetX(cornerIndex);
        int pointZ = c.z + TerrainContainer.PointOffsetZ(cornerIndex);
        for (int dx = -1; dx <= 0; dx++)
        {
            for (int dz = -1; dz <= 0; dz++)
            {
                Coord chunk = ChunkCoordForGlobal(pointX + dx, pointZ + dz);
                if (instance.terrainDictionary.TryGetValue(chunk, out TerrainContainer container) && container.ContainsPoint(pointX, pointZ))
                {
                    container.SetPointHeight(pointX - container.minGridPosCoord.x, pointZ - container.minGridPosCoord.z, gridHeight);
                    instance.modifiedContainers.Add(container);
                }
            }
        }
        CalcMetadataForGlobalCoord(c);
    }

    public static bool TrySetCornersToGridHeight(int x, int z, int gridHeight)
    {
        Coord c = new Coord(x, z);
        if (!TryGetContainerForGlobalCoord(c, out TerrainContainer _))
        {
            return false;
        }
        bool changed = false;
        for (int k = 0; k < 4; k++)
        {
            if (GridHeightForCorner(c, k) != gridHeight)
            {
                SetHeightmapForGlobalCorner(c, k, gridHeight);
                changed = true;
            }
        }
        return changed;
    }

    /// <summary>
    /// Raises only the corners below gridHeight.
    /// </summary>
    public static bool TryFillToGridHeight(Coord c, int gridHeight)
    {
        if (!TryGetContainerForGlobalCoord(c, out TerrainContainer _))
        {
            return false;
        }
        bool changed = false;
        for (int k = 0; k < 4; k++)
        {
            if (GridHeightForCorner(c, k) < gridHeight)
            {
                SetHeightmapForGlobalCorner(c, k, gridHeight);
                changed = true;
            }
        }
        return changed;
    }

    /// <summary>
    /// Lowers only the corners above gridHeight.
    /// </summary>
    public static bool TryClampToGlobalHeight(Coord c, int gridHeight)
    {
        if (!TryGetContainerForGlobalCoord(c, out TerrainContainer _))
        {
            return false;
        }
        bool changed = false;
        for (int k = 0; k < 4; k++)
        {
            if (GridHeightForCorner(c, k) > gridHeight)
            {
                SetHeightmapForGlobalCorner(c, k, gridHeight);
                changed = true;
            }
        }
        return changed;
    }

    /// <summary>
    /// Side dir (0 N to 3 W) has the corners dir and dir + 3.
    /// </summary>
    public static bool TryRaiseHeightForCornersOnSide(Coord c, int side, int gridHeight)
    {
        if (!TryGetContainerForGlobalCoord(c, out TerrainContainer container))
        {
            return false;
        }
        Coord local = container.GetLocalCoord(c);
        bool a = container.TryRaiseCorner(local, side, gridHeight);
        bool b = container.TryRaiseCorner(local, (side + 3) % 4, gridHeight);
        return a || b;
    }

    public static bool TryLowerCornersOnSide(Coord c, int side, int gridHeight)
    {
        if (!TryGetContainerForGlobalCoord(c, out TerrainContainer container))
        {
            return false;
        }
        Coord local = container.GetLocalCoord(c);
        bool a = container.TryLowerCorner(local, side, gridHeight);
        bool b = container.TryLowerCorner(local, (side + 3) % 4, gridHeight);
        return a || b;
    }

    public static bool TryChangeCornersOnSide(Coord c, int side, int gridHeight)
    {
        if (!TryGetContainerForGlobalCoord(c, out TerrainContainer container))
        {
            return false;
        }
        Coord local = container.GetLocalCoord(c);
        bool a = container.TryChangeCorner(local, side, gridHeight);
        bool b = container.TryChangeCorner(local, (side + 3) % 4, gridHeight);
        return a || b;
    }

    /// <summary>
    /// Recalculates the derived heights of the column and its eight neighbours, which share its
    /// corner points.
    /// </summary>
    public static void CalcMetadataForGlobalCoord(Coord c)
    {
        for (int dx = -1; dx <= 1; dx++)
        {
            for (int dz = -1; dz <= 1; dz++)
            {
                Coord n = new Coord(c.x + dx, c.z + dz);
                if (TryGetContainerForGlobalCoord(n, out TerrainContainer container))
                {
                    container.CalcMetadataForCoord(container.GetLocalCoord(n));
                }
            }
        }
    }

    /// <summary>
    /// Queues block metadata on the column and its neighbours across the heights that may have
    /// changed, and forgets their cached corner codes.
    /// </summary>
    public static void QueueMetadataForHeightChange(int x, int z, int gridHeight)
    {
        BlockManager bm = BlockManager.Instance;
        for (int dx = -1; dx <= 1; dx++)
        {
            for (int dz = -1; dz <= 1; dz++)
            {
                int cx = x + dx;
                int cz = z + dz;
                (int min, int max) = MinMaxForGlobalCoord(cx, cz);
                int low = Mathf.Min(min, gridHeight) - 2;
                int high = Mathf.Max(max, gridHeight) + 2;
                for (int y = low; y <= high; y++)
                {
                    GridPos p = new GridPos(cx, y, cz);
                    BlockManager.combinedCornerHeightCache.Remove(p);
                    bm.ForceQueueMetadata(p);
                }
            }
        }
    }

    public static void ApplyHeightsToMeshPlusAdjacent(int x, int z)
    {
        if (instance == null)
        {
            return;
        }
        for (int dx = -1; dx <= 1; dx++)
        {
            for (int dz = -1; dz <= 1; dz++)
            {
                if (TryGetContainerForGlobalCoord(x + dx, z + dz, out TerrainContainer container))
                {
                    instance.modifiedContainers.Add(container);
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds every chunk whose heights changed since the last call.
    /// </summary>
    public static void ApplyTerrainModification()
    {
        if (instance == null)
        {
            return;
        }
        foreach (TerrainContainer container in instance.modifiedContainers)
        {
            container.ApplyHeightmapToMesh();
        }
        instance.modifiedContainers.Clear();
    }

    //
    // Textures and detail
    //

    public static TerrainType TerrainTypeForPattern(TerrainGenPattern pattern)
    {
        switch (pattern)
        {
            case TerrainGenPattern.Grass:
                return TerrainType.Grass;
            case TerrainGenPattern.Sand:
                return TerrainType.Sand;
            case TerrainGenPattern.DarkGrass:
                return TerrainType.DarkGrass;
            case TerrainGenPattern.Rock:
            case TerrainGenPattern.Mountains:
                return TerrainType.Rock;
            case TerrainGenPattern.Beach:
            case TerrainGenPattern.TropicalShore:
                return TerrainType.BeachSand;
            default:
                return TerrainType.None;
        }
    }

    public static TerrainType FixedTerrainTypeForGlobalCoord(int x, int z)
    {
        if (!TryGetContainerForGlobalCoord(x, z, out TerrainContainer container))
        {
            return TerrainType.None;
        }
        Coord local = container.GetLocalCoord(new Coord(x, z));
        return container.FixedTerrainTypeForLocal(local.x, local.z);
    }

    public static TerrainType DerivedTerrainTypeForGlobalCoord(int x, int z)
    {
        if (!TryGetContainerForGlobalCoord(x, z, out TerrainContainer container))
        {
            return TerrainType.None;
        }
        Coord local = container.GetLocalCoord(new Coord(x, z));
        return container.DerivedTerrainTypeForLocal(local.x, local.z);
    }

    /// <summary>
    /// The terrain a resource would stand on at the global column: water where the ground is below
    /// sea level, otherwise the derived texture.
    /// </summary>
    public static TerrainType DerivedResourceTerrainForLocalCoord(int x, int z)
    {
        if (!TryGetContainerForGlobalCoord(x, z, out TerrainContainer _))
        {
            return TerrainType.None;
        }
        if (MinBlockYForGlobalCoord(x, z) < Data.seaLevel)
        {
            return TerrainType.Water;
        }
        return DerivedTerrainTypeForGlobalCoord(x, z);
    }

    /// <summary>
    /// Planters need soil or sand.
    /// </summary>
    public static bool IsTerrainPlantable(TerrainType t)
    {
        return t == TerrainType.Grass || t == TerrainType.DarkGrass || t == TerrainType.Sand || t == TerrainType.BeachSand;
    }

    public static void SetTerrainTexture(TerrainType t, GridPos p)
    {
        if (!TryGetContainerForGlobalCoord(p.x, p.z, out TerrainContainer container))
        {
            return;
        }
        Coord local = container.GetLocalCoord(p.AsCoord);
        container.terrainTypeArray[local.x, local.z] = t == TerrainType.None ? (byte)0 : (byte)((int)t + 1);
    }

    /// <summary>
    /// Clears the grass drawn on that column; layer is a LayerType value.
    /// </summary>
    public static void ClearDetailFromLayer(int layer, GridPos p)
    {
        if (layer != (int)LayerType.FoundationsAndBaseMarkings)
        {
            return;
        }
        if (!TryGetContainerForGlobalCoord(p.x, p.z, out TerrainContainer container))
        {
            return;
        }
        Coord local = container.GetLocalCoord(p.AsCoord);
        if (container.grassAmountArray[local.x, local.z] != 0)
        {
            container.ClearDetail(local.x, local.z);
            container.DrawGrassFromStoredArray();
        }
    }

    public static void DrawPurchasedGrassFromStoredArray()
    {
        if (instance == null)
        {
            return;
        }
        foreach (KeyValuePair<Coord, TerrainContainer> kv in instance.terrainDictionary)
        {
            if (kv.Value.isPurchased)
            {
                kv.Value.DrawGrassFromStoredArray();
            }
        }
    }

    public static void DrawAllProceduralTerrainTextures()
    {
        if (instance == null)
        {
            return;
        }
        foreach (KeyValuePair<Coord, TerrainContainer> kv in instance.terrainDictionary)
        {
            kv.Value.DrawProceduralTerrainTextures();
        }
    }

    //
    // Affinity and resources
    //

    public static ItemType AffinityForGlobalCoord(int x, int z)
    {
        if (TryGetContainerForGlobalCoord(x, z, out TerrainContainer container)
            && container.affinityMap.TryGetValue(container.GetLocalCoord(new Coord(x, z)), out ItemType item))
        {
            return item;
        }
        return ItemType.None;
    }

    /// <summary>
    /// The affinity item and its growth in per mille.
    /// </summary>
    public static (ItemType, int) AffinityProgressForGlobalCoord(int x, int z)
    {
        if (!TryGetContainerForGlobalCoord(x, z, out TerrainContainer container))
        {
            return (ItemType.None, 0);
        }
        Coord local = container.GetLocalCoord(new Coord(x, z));
        container.affinityMap.TryGetValue(local, out ItemType item);
        container.affinityGrowthMap.TryGetValue(local, out int growth);
        return (item, growth);
    }

    /// <summary>
    /// A new affinity item starts its growth again.
    /// </summary>
    public static void SetAffinity(int x, int z, ItemType item)
    {
        if (!TryGetContainerForGlobalCoord(x, z, out TerrainContainer container))
        {
            return;
        }
        Coord local = container.GetLocalCoord(new Coord(x, z));
        if (item == ItemType.None)
        {
            container.affinityMap.Remove(local);
            container.affinityGrowthMap.Remove(local);
            return;
        }
        if (!container.affinityMap.TryGetValue(local, out ItemType previous) || previous != item)
        {
            container.affinityGrowthMap.Remove(local);
        }
        container.affinityMap[local] = item;
    }

    public static void SetAffinityGrowth(int x, int z, int value)
    {
        if (TryGetContainerForGlobalCoord(x, z, out TerrainContainer container))
        {
            container.affinityGrowthMap[container.GetLocalCoord(new Coord(x, z))] = value;
        }
    }

    public static void ResetAffinityProgress(int x, int z)
    {
        if (TryGetContainerForGlobalCoord(x, z, out TerrainContainer container))
        {
            container.affinityGrowthMap.Remove(container.GetLocalCoord(new Coord(x, z)));
        }
    }

    public static ItemType CachedResourceGroup(Coord c)
    {
        if (!TryGetContainerForGlobalCoord(c, out TerrainContainer container))
        {
            return ItemType.None;
        }
        Coord local = container.GetLocalCoord(c);
        return container.resourceGroupCache[local.x, local.z];
    }

    public static bool IsTestedForZone(Coord c)
    {
        if (!TryGetContainerForGlobalCoord(c, out TerrainContainer container))
        {
            // Outside the map nothing can join a zone.
            return true;
        }
        return container.testedMap.Contains(container.GetLocalCoord(c));
    }

    public static void SetIsZoneTested(Coord c)
    {
        if (TryGetContainerForGlobalCoord(c, out TerrainContainer container))
        {
            container.testedMap.Add(container.GetLocalCoord(c));
        }
    }

    /// <summary>
    /// Finds zones and noise resources for every chunk still without a resource map, from the
    /// centre out, settles the zones, then places the mapped resources.
    /// </summary>
    public void GenerateAllResourcesAndZones()
    {
        List<TerrainContainer> containers = new List<TerrainContainer>();
        foreach (Coord c in OrderedChunkCoords())
        {
            TerrainContainer container = terrainDictionary[c];
            if (!container.hasFullResourceMap)
            {
                containers.Add(container);
            }
        }
        GenerateResources(containers, true);
    }

    /// <summary>
    /// Initial generation settles every zone nearest the origin first; later chunks only settle
    /// the zones still open.
    /// </summary>
    private void GenerateResources(List<TerrainContainer> containers, bool isInitial)
    {
        if (containers.Count == 0)
        {
            return;
        }
        foreach (TerrainContainer container in containers)
        {
            zoneManager.CalcZones(container);
            BlockManager.Instance.AddNoiseLayerResources(container);
        }
        if (isInitial)
        {
            zoneManager.PostProcessInitialZones();
        }
        else
        {
            zoneManager.PostProcessZones();
        }
        foreach (TerrainContainer container in containers)
        {
            container.hasFullResourceMap = true;
            container.LoadOrGenerateTerrainEntities();
        }
    }

    private List<Coord> OrderedChunkCoords()
    {
        List<Coord> ordered = new List<Coord>(terrainDictionary.Keys);
        ordered.Sort((a, b) =>
        {
            int da = Mathf.Max(Mathf.Abs(a.x), Mathf.Abs(a.z));
            int db = Mathf.Max(Mathf.Abs(b.x), Mathf.Abs(b.z));
            if (da != db)
            {
                return da.CompareTo(db);
            }
            return a.x != b.x ? a.x.CompareTo(b.x) : a.z.CompareTo(b.z);
        });
        return ordered;
    }

    //
    // States and purchases
    //

    public void AssignAllContainerStates(TerrainDisplayType state)
    {
        foreach (KeyValuePair<Coord, TerrainContainer> kv in terrainDictionary)
        {
            kv.Value.AssignState(state);
        }
    }

    /// <summary>
    /// Chunks still without resources get them, then owned chunks become full terrain and the rest
    /// temporary previews.
    /// </summary>
    public void FinalizePreviewTerrain()
    {
        if (purchasedCoords.Count == 0)
        {
            SetDefaultPurchaseState();
        }
        List<TerrainContainer> ungenerated = new List<TerrainContainer>();
        foreach (KeyValuePair<Coord, TerrainContainer> kv in terrainDictionary)
        {
            if (!kv.Value.hasFullResourceMap)
            {
                ungenerated.Add(kv.Value);
            }
        }
        if (ungenerated.Count > 0)
        {
            GenerateAllResourcesAndZones();
            foreach (TerrainContainer container in ungenerated)
            {
                container.CalculateProceduralGrass();
                container.DrawProceduralTerrainTextures();
            }
        }
        foreach (KeyValuePair<Coord, TerrainContainer> kv in terrainDictionary)
        {
            TerrainContainer container = kv.Value;
            container.AssignState(container.isPurchased ? TerrainDisplayType.Full : TerrainDisplayType.TemporaryPreview);
        }
    }

    /// <summary>
    /// The four chunks around the map origin.
    /// </summary>
    public void SetDefaultPurchaseState()
    {
        purchasedCoords.Clear();
        for (int x = -1; x <= 0; x++)
        {
            for (int z = -1; z <= 0; z++)
            {
                purchasedCoords.Add(new Coord(x, z));
            }
        }
    }

    /// <summary>
    /// Shows every unowned chunk beside an owned one as a preview, making it first when it does not
    /// exist yet and lies inside the map.
    /// </summary>
    public void DisplayUnpurchasedTerrain()
    {
        BlockManager bm = BlockManager.Instance;
        List<Coord> toCreate = new List<Coord>();
        foreach (Coord owned in purchasedCoords)
        {
            for (int i = 0; i < 8; i++)
            {
                Coord n = owned.Offset(i);
                if (!terrainDictionary.ContainsKey(n) && !toCreate.Contains(n) && bm.IsChunkInBounds(n))
                {
                    toCreate.Add(n);
                }
            }
        }
        List<TerrainContainer> created = new List<TerrainContainer>();
        foreach (Coord c in toCreate)
        {
            TerrainContainer container = Create(c, true);
            if (bm.cachedMapGenSettings != null)
            {
                container.GenerateHeightmap(bm.cachedMapGenSettings);
            }
            created.Add(container);
        }
        GenerateResources(created, false);
        foreach (TerrainContainer container in created)
        {
            container.CalculateProceduralGrass();
            container.DrawProceduralTerrainTextures();
        }
        foreach (KeyValuePair<Coord, TerrainContainer> kv in terrainDictionary)
        {
            TerrainContainer container = kv.Value;
            if (!container.isPurchased && container.containerState != TerrainDisplayType.TemporaryPreview)
            {
                container.AssignState(TerrainDisplayType.TemporaryPreview);
            }
        }
    }

    public static void SetWaterPlaneState(bool state)
    {
        if (instance == null)
        {
            return;
        }
        if (instance.waterPlane == null && state && PrefabManager.Instance != null && PrefabManager.Instance.waterPlanePrefab != null)
        {
            GameObject waterObject = Instantiate(PrefabManager.Instance.waterPlanePrefab, instance.transform);
            instance.waterPlane = waterObject.GetComponent<WaterPlane>();
            if (instance.waterPlane == null)
            {
                instance.waterPlane = waterObject.AddComponent<WaterPlane>();
            }
        }
        if (instance.waterPlane != null)
        {
            instance.waterPlane.gameObject.SetActive(state);
        }
    }

    //
    // Render settings
    //

    public void SetShadows(bool state)
    {
        areShadowsEnabled = state;
        foreach (KeyValuePair<Coord, TerrainContainer> kv in terrainDictionary)
        {
            ApplyRenderSettings(kv.Value);
        }
    }

    public void SetHighRes(bool state)
    {
        isHighRes = state;
        foreach (KeyValuePair<Coord, TerrainContainer> kv in terrainDictionary)
        {
            ApplyRenderSettings(kv.Value);
        }
    }

    private void ApplyRenderSettings(TerrainContainer container)
    {
        if (container.terrain == null)
        {
            return;
        }
        container.terrain.shadowCastingMode = areShadowsEnabled ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
        container.terrain.heightmapPixelError = isHighRes ? 1f : 5f;
    }

    //
    // Generation
    //

    /// <summary>
    /// Height (world units) and ground pattern the map's biomes give a point. The primary biome
    /// covers the start, one chunk around the origin, and blends over the next chunk into the
    /// available biomes, which share the rest of the map; with no available biomes it covers the
    /// whole map, and with no primary the available biomes do. They share it in large noise
    /// cells, each biome's weight being its own noise value raised to the fourth power, so one
    /// biome dominates away from the borders and heights blend across them.
    /// </summary>
    public static TerrainGenPattern SampleBiomes(MapGenSettings settings, float x, float z, out float height)
    {
        return SampleBiomes(settings, x, z, out height, out int _);
    }

    /// <summary>
    /// biomeIndex is the dominant biome's index in availableBiomes, or -1 for the primary biome or
    /// none.
    /// </summary>
    public static TerrainGenPattern SampleBiomes(MapGenSettings settings, float x, float z, out float height, out int biomeIndex)
    {
        height = 0f;
        biomeIndex = -1;
        if (settings == null)
        {
            return TerrainGenPattern.None;
        }
        float primaryShare = 0f;
        if (settings.primaryBiome != null && settings.primaryBiome.genFunction != null)
        {
            primaryShare = settings.availableBiomes == null || settings.availableBiomes.Count == 0 ? 1f : 1f - Mathf.InverseLerp(terrainSize, terrainSize * 2, Mathf.Sqrt(x * x + z * z));
        }
        TerrainGenPattern pattern = primaryShare < 1f ? SampleAvailableBiomes(settings, x, z, out height, out biomeIndex) : TerrainGenPattern.None;
        if (primaryShare > 0f)
        {
            TerrainGenPattern primaryPattern = ProcessBiome(settings.primaryBiome, x, z, out float primaryHeight);
            height = Mathf.Lerp(height, primaryHeight, primaryShare);
            if (primaryShare >= 0.5f)
            {
                biomeIndex = -1;
                pattern = primaryPattern;
            }
        }
        return pattern;
    }

    private static TerrainGenPattern SampleAvailableBiomes(MapGenSettings settings, float x, float z, out float height, out int biomeIndex)
    {
        height = 0f;
        biomeIndex = -1;
        List<Biome> biomes = settings.availableBiomes;
        if (biomes == null || biomes.Count == 0)
        {
            return TerrainGenPattern.None;
        }
        if (biomes.Count == 1)
        {
            biomeIndex = 0;
            return ProcessBiome(biomes[0], x, z, out height);
        }

        float scale = instance != null ? instance.biomeScale : 96f;
        while (biomeMixtures.Count < biomes.Count)
        {
            biomeMixtures.Add(new BiomeMixture());
        }
        float total = 0f;
        int dominant = 0;
        float dominantAmount = float.MinValue;
        for (int i = 0; i < biomes.Count; i++)
        {
            BiomeMixture mixture = biomeMixtures[i];
            mixture.Clear();
            mixture.biomeIndex = i;
            float offset = 1000f + i * 173.3f;
            float n = Mathf.PerlinNoise(x / scale + offset, z / scale + offset * 0.5f);
            mixture.rawAmount = n * n * n * n;
            total += mixture.rawAmount;
            if (mixture.rawAmount > dominantAmount)
            {
                dominantAmount = mixture.rawAmount;
                dominant = i;
            }
        }
        biomeIndex = dominant;
        TerrainGenPattern pattern = TerrainGenPattern.None;
        for (int i = 0; i < biomes.Count; i++)
        {
            BiomeMixture mixture = biomeMixtures[i];
            mixture.normalizedAmount = total > 0f ? mixture.rawAmount / total : 1f / biomes.Count;
            if (mixture.normalizedAmount < 0.01f && i != dominant)
            {
                continue;
            }
            TerrainGenPattern biomePattern = ProcessBiome(biomes[i], x, z, out float biomeHeight);
            mixture.rawHeight = biomeHeight;
            height += biomeHeight * mixture.normalizedAmount;
            if (i == dominant)
            {
                pattern = biomePattern;
            }
        }
        return pattern;
    }

    private static TerrainGenPattern ProcessBiome(Biome biome, float x, float z, out float height)
    {
        height = 0f;
        if (biome == null || biome.genFunction == null)
        {
            return TerrainGenPattern.None;
        }
        biomeInput.Clear();
        biomeInput.x = x;
        biomeInput.z = z;
        biomeInput.terrainGenPattern = biome.legacyOverrideTerrain;
        biome.genFunction.Process(x, z, biomeInput);
        height = biome.genFunction.processResult.height;
        return biome.genFunction.processResult.terrainGenPattern;
    }

    /// <summary>
    /// Flattens the ground near the origin to one unit above the sea when asked, and sinks the last
    /// chunk-width of a bounded map below the sea when lowerSeaEdges is set.
    /// </summary>
    public static int ApplyMapEdgeRules(MapGenSettings settings, int x, int z, int gridHeight)
    {
        if (settings.flattenOrigin)
        {
            float d = Mathf.Max(Mathf.Abs(x), Mathf.Abs(z));
            if (d <= 8f)
            {
                gridHeight = 2;
            }
            else if (d < 16f)
            {
                gridHeight = Mathf.RoundToInt(Mathf.Lerp(2f, gridHeight, Mathf.InverseLerp(8f, 16f, d)));
            }
        }
        if (settings.lowerSeaEdges && BlockManager.Instance != null)
        {
            int radius = BlockManager.Instance.maxChunkRadius;
            if (radius > 0 && settings.sizeLimit != MapSizeType.Infinite)
            {
                int half = radius * terrainSize;
                int edgeDistance = Mathf.Min(Mathf.Min(x + half, half - x), Mathf.Min(z + half, half - z));
                int band = terrainSize / 2;
                if (edgeDistance < band)
                {
                    int seaFloor = -4;
                    float t = Mathf.InverseLerp(0f, band, edgeDistance);
                    gridHeight = Mathf.Min(gridHeight, Mathf.RoundToInt(Mathf.Lerp(seaFloor, gridHeight, t)));
                }
            }
        }
        return gridHeight;
    }
}
