using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One terrain chunk of terrainSize by terrainSize columns. Heights are kept per corner point,
/// terrainSize + 1 a side, as bytes of grid steps (half units) above TerrainManager's height
/// offset; point [i, j] sits at global (minGridPosCoord.x + i, minGridPosCoord.z + j). Column
/// (x, z) has its corners 0 NE (x + 1, z + 1), 1 SE (x + 1, z), 2 SW (x, z) and 3 NW (x, z + 1).
/// Resource, mining, affinity and tested maps are keyed by local coord, as the save packs them.
/// </summary>
public class TerrainContainer
{
    public readonly Coord coord;
    public readonly Coord minGridPosCoord;
    public readonly Coord maxGridPosCoord;

    public Terrain terrain;

    public byte[,] heightmapCondensed;

    /// <summary>
    /// Lowest and highest corner of each column in grid steps, derived by FinalizeHeightmapData.
    /// </summary>
    public int[,] minHeights;
    public int[,] maxHeights;

    /// <summary>
    /// Painted terrain per column, stored as TerrainType + 1 so 0 means none; kept below 16 for the
    /// save format.
    /// </summary>
    public byte[,] terrainTypeArray;

    /// <summary>
    /// Terrain the biome gave each column.
    /// </summary>
    public TerrainType[,] baselineTextureArray;

    public int[,] grassAmountArray;

    public ItemType[,] resourceGroupCache;

    public Dictionary<Coord, ItemType> resourceMap;
    public Dictionary<Coord, ItemType> miningMap;
    public Dictionary<Coord, ItemType> affinityMap;
    public Dictionary<Coord, int> affinityGrowthMap;
    public HashSet<Coord> testedMap;

    public bool hasFullResourceMap;
    public bool isTemporary;
    public bool requiresNavigation;
    public bool areEntitiesVisible = true;
    public TerrainDisplayType containerState;

    public const int MaxGrassAmount = 15;

    public TerrainContainer(Coord coord, bool isTemporary, Terrain terrain)
    {
        int size = TerrainManager.terrainSize;
        this.coord = coord;
        this.isTemporary = isTemporary;
        this.terrain = terrain;
        minGridPosCoord = new Coord(coord.x * size, coord.z * size);
        maxGridPosCoord = new Coord(minGridPosCoord.x + size - 1, minGridPosCoord.z + size - 1);
        heightmapCondensed = new byte[size + 1, size + 1];
        minHeights = new int[size, size];
        maxHeights = new int[size, size];
        terrainTypeArray = new byte[size, size];
        baselineTextureArray = new TerrainType[size, size];
        grassAmountArray = new int[size, size];
        resourceGroupCache = new ItemType[size, size];
        resourceMap = new Dictionary<Coord, ItemType>();
        miningMap = new Dictionary<Coord, ItemType>();
        affinityMap = new Dictionary<Coord, ItemType>();
        affinityGrowthMap = new Dictionary<Coord, int>();
        testedMap = new HashSet<Coord>();
        if (terrain != null)
        {
            if (terrain.terrainData == null)
            {
                terrain.terrainData = new TerrainData();
            }
            terrain.terrainData.SetDetailResolution(size, 8);
        }
        for (int x = 0; x < size; x++)
        {
            for (int z = 0; z < size; z++)
            {
                baselineTextureArray[x, z] = TerrainType.None;
            }
        }
        containerState = TerrainDisplayType.None;
    }

    /// <summary>
    /// Ownership lives in TerrainManager.purchasedCoords, so loads and purchases need not touch
    /// each chunk.
    /// </summary>
    public bool isPurchased
    {
        get { return TerrainManager.Instance != null && TerrainManager.Instance.purchasedCoords.Contains(coord); }
    }

    public bool isPurchaseable
    {
        get
        {
            // A chunk can be bought when it is not owned yet and touches an owned chunk on a side.
            if (isPurchased || !GameManager.Instance.allowTerrainPurchases)
            {
                return false;
            }
            for (int i = 0; i < 4; i++)
            {
                Coord neighbor = coord.Offset(i);
                if (TerrainManager.Instance.terrainDictionary.TryGetValue(neighbor, out TerrainContainer c) && c.isPurchased)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public Coord GetLocalCoord(Coord global)
    {
        return new Coord(global.x - minGridPosCoord.x, global.z - minGridPosCoord.z);
    }

    public Coord GetGlobalCoord(int localX, int localZ)
    {
        return new Coord(minGridPosCoord.x + localX, minGridPosCoord.z + localZ);
    }

    public bool ContainsGlobal(int x, int z)
    {
        return x >= minGridPosCoord.x && x <= maxGridPosCoord.x && z >= minGridPosCoord.z && z <= maxGridPosCoord.z;
    }

    public bool ContainsPoint(int pointX, int pointZ)
    {
        return pointX >= minGridPosCoord.x && pointX <= maxGridPosCoord.x + 1 && pointZ >= minGridPosCoord.z && pointZ <= maxGridPosCoord.z + 1;
    }

    //
    // Heights
    //

    public static int PointOffsetX(int cornerIndex)
    {
        int c = ((cornerIndex % 4) + 4) % 4;
        return (c == 0 || c == 1) ? 1 : 0;
    }

    public static int PointOffsetZ(int cornerIndex)
    {
        int c = ((cornerIndex % 4) + 4) % 4;
        return (c == 0 || c == 3) ? 1 : 0;
    }

    public int GetPointHeight(int i, int j)
    {
        return heightmapCondensed[i, j] - TerrainManager.HeightByteOffset;
    }

    public void SetPointHeight(int i, int j, int gridHeight)
    {
        heightmapCondensed[i, j] = (byte)Mathf.Clamp(gridHeight + TerrainManager.HeightByteOffset, 0, 255);
    }

    /// <summary>
    /// Grid height of a corner of a local column.
    /// </summary>
    public int GridHeightForCorner(Coord local, int cornerIndex)
    {
        return GetPointHeight(local.x + PointOffsetX(cornerIndex), local.z + PointOffsetZ(cornerIndex));
    }

    public (int, int) MinMaxForGlobalCoord(int x, int z)
    {
        Coord local = GetLocalCoord(new Coord(x, z));
        return (minHeights[local.x, local.z], maxHeights[local.x, local.z]);
    }

    /// <summary>
    /// Derives the per-column minimum and maximum from the corner heights.
    /// </summary>
    public void FinalizeHeightmapData()
    {
        int size = TerrainManager.terrainSize;
        for (int x = 0; x < size; x++)
        {
            for (int z = 0; z < size; z++)
            {
                CalcMinMaxForLocal(x, z);
            }
        }
        if (!isBaselineCalculated)
        {
            ApplyBiomeDefaultToBaselineTextureArray();
        }
    }

    private bool isBaselineCalculated;

    private void CalcMinMaxForLocal(int x, int z)
    {
        int min = int.MaxValue;
        int max = int.MinValue;
        for (int k = 0; k < 4; k++)
        {
            int h = GetPointHeight(x + PointOffsetX(k), z + PointOffsetZ(k));
            min = Mathf.Min(min, h);
            max = Mathf.Max(max, h);
        }
        minHeights[x, z] = min;
        maxHeights[x, z] = max;
    }

    public void CalcMetadataForCoord(Coord local)
    {
        if (local.x < 0 || local.z < 0 || local.x >= TerrainManager.terrainSize || local.z >= TerrainManager.terrainSize)
        {
            return;
        }
        CalcMinMaxForLocal(local.x, local.z);
    }

    /// <summary>
    /// Raises only: a corner already at or above gridHeight is left as it is.
    /// </summary>
    public bool TryRaiseCorner(Coord local, int cornerIndex, int gridHeight)
    {
        if (GridHeightForCorner(local, cornerIndex) >= gridHeight)
        {
            return false;
        }
        TerrainManager.SetHeightmapForGlobalCorner(GetGlobalCoord(local.x, local.z), cornerIndex, gridHeight);
        return true;
    }

    public bool TryLowerCorner(Coord local, int cornerIndex, int gridHeight)
    {
        if (GridHeightForCorner(local, cornerIndex) <= gridHeight)
        {
            return false;
        }
        TerrainManager.SetHeightmapForGlobalCorner(GetGlobalCoord(local.x, local.z), cornerIndex, gridHeight);
        return true;
    }

    public bool TryChangeCorner(Coord local, int cornerIndex, int gridHeight)
    {
        if (GridHeightForCorner(local, cornerIndex) == gridHeight)
        {
            return false;
        }
        TerrainManager.SetHeightmapForGlobalCorner(GetGlobalCoord(local.x, local.z), cornerIndex, gridHeight);
        return true;
    }

    /// <summary>
    /// No mesh is drawn here; the column's derived heights are brought up to date.
    /// </summary>
    public void ApplyHeightmapToTexture(int localX, int localZ)
    {
        CalcMetadataForCoord(new Coord(localX, localZ));
    }

    public void ApplyHeightmapToMesh()
    {
        FinalizeHeightmapData();
    }

    /// <summary>
    /// Samples the biomes at every corner point and stores the heights.
    /// </summary>
    public void GenerateHeightmap(MapGenSettings settings)
    {
        int size = TerrainManager.terrainSize;
        for (int i = 0; i <= size; i++)
        {
            for (int j = 0; j <= size; j++)
            {
                int gx = minGridPosCoord.x + i;
                int gz = minGridPosCoord.z + j;
                TerrainManager.SampleBiomes(settings, gx, gz, out float height);
                int gridHeight = Mathf.RoundToInt(height * 2f);
                gridHeight = TerrainManager.ApplyMapEdgeRules(settings, gx, gz, gridHeight);
                SetPointHeight(i, j, gridHeight);
            }
        }
        isBaselineCalculated = false;
        FinalizeHeightmapData();
    }

    /// <summary>
    /// Each column takes the ground pattern the biomes give its centre, and its dominant biome is
    /// noted in BlockManager.biomeIndexCache. Columns below sea level are shore sand; others
    /// without a pattern are rock on steep sides and grass elsewhere.
    /// </summary>
    public void ApplyBiomeDefaultToBaselineTextureArray()
    {
        int size = TerrainManager.terrainSize;
        BlockManager bm = BlockManager.Instance;
        MapGenSettings settings = bm?.cachedMapGenSettings;
        for (int x = 0; x < size; x++)
        {
            for (int z = 0; z < size; z++)
            {
                TerrainType t = TerrainType.None;
                if (settings != null)
                {
                    TerrainGenPattern pattern = TerrainManager.SampleBiomes(settings, minGridPosCoord.x + x + 0.5f, minGridPosCoord.z + z + 0.5f, out float _, out int biomeIndex);
                    t = TerrainManager.TerrainTypeForPattern(pattern);
                    bm.biomeIndexCache[GetGlobalCoord(x, z)] = biomeIndex;
                }
                int min = minHeights[x, z];
                int max = maxHeights[x, z];
                if (min < Data.seaLevel)
                {
                    t = TerrainType.BeachSand;
                }
                else if (t == TerrainType.None)
                {
                    t = max - min > 2 ? TerrainType.Rock : TerrainType.Grass;
                }
                baselineTextureArray[x, z] = t;
            }
        }
        isBaselineCalculated = true;
    }

    public TerrainType FixedTerrainTypeForLocal(int x, int z)
    {
        return baselineTextureArray[x, z];
    }

    /// <summary>
    /// Painted terrain wins over the biome's.
    /// </summary>
    public TerrainType DerivedTerrainTypeForLocal(int x, int z)
    {
        byte painted = terrainTypeArray[x, z];
        if (painted > 0)
        {
            return (TerrainType)(painted - 1);
        }
        return baselineTextureArray[x, z];
    }

    //
    // State
    //

    public void AssignState(TerrainDisplayType state)
    {
        containerState = state;
        isTemporary = state == TerrainDisplayType.TemporaryPreview
            || state == TerrainDisplayType.PreviewBlank
            || state == TerrainDisplayType.PreviewWithDummyResources;
        requiresNavigation = state == TerrainDisplayType.Full || state == TerrainDisplayType.TemporaryPreview;
        if (terrain != null)
        {
            terrain.enabled = state != TerrainDisplayType.Hidden && state != TerrainDisplayType.None;
        }
        SetEntityVisibility(state != TerrainDisplayType.Hidden);
    }

    /// <summary>
    /// Shows or hides every block entity standing on this chunk.
    /// </summary>
    public void SetEntityVisibility(bool visibilityState)
    {
        areEntitiesVisible = visibilityState;
        BlockManager bm = BlockManager.Instance;
        for (int x = minGridPosCoord.x; x <= maxGridPosCoord.x; x++)
        {
            for (int z = minGridPosCoord.z; z <= maxGridPosCoord.z; z++)
            {
                BlockColumn column = bm.GetBlockColumn(x, z);
                if (column == null)
                {
                    continue;
                }
                foreach (KeyValuePair<int, Block> kv in column.blocks)
                {
                    kv.Value.SetVisible(visibilityState);
                }
            }
        }
    }

    //
    // Resources
    //

    /// <summary>
    /// Places an item source on the terrain for every mapped resource cell that has none yet. Cells
    /// under water only take fish, and dry cells never do.
    /// </summary>
    public void LoadOrGenerateTerrainEntities()
    {
        BlockManager bm = BlockManager.Instance;
        List<KeyValuePair<Coord, ItemType>> entries = new List<KeyValuePair<Coord, ItemType>>(resourceMap);
        foreach (KeyValuePair<Coord, ItemType> kv in entries)
        {
            Coord c = GetGlobalCoord(kv.Key.x, kv.Key.z);
            ItemType item = kv.Value;
            if (item == ItemType.None)
            {
                continue;
            }
            GridPos pos = BlockManager.GetTerrainPos(c.x, c.z);
            bool isUnderwater = BlockManager.IsUnderwater(pos);
            if (isUnderwater != (item == ItemType.Fish))
            {
                continue;
            }
            if (isUnderwater)
            {
                // Fish live at the water surface.
                pos = pos.WithGridHeight(Data.seaLevel);
            }
            Block existing = bm.GetBlock(pos);
            if (existing != null && existing.HasAnyGameEntity())
            {
                continue;
            }
            bm.CreateFullyGrownItemSource(item, pos);
        }
        if (!areEntitiesVisible)
        {
            SetEntityVisibility(false);
        }
    }

    /// <summary>
    /// Notes the resource type of each column's top item source, for grouping into zones.
    /// </summary>
    public void CacheResourceGroups()
    {
        int size = TerrainManager.terrainSize;
        for (int x = 0; x < size; x++)
        {
            for (int z = 0; z < size; z++)
            {
                Coord global = GetGlobalCoord(x, z);
                ItemType itemType = ItemType.None;
                Block top = BlockManager.Instance.TopTerrainBlock(global.x, global.z);
                if (top != null && top.itemSource != null)
                {
                    itemType = top.itemSource.item;
                }
                else if (resourceMap.TryGetValue(new Coord(x, z), out ItemType mapped))
                {
                    itemType = mapped;
                }
                resourceGroupCache[x, z] = itemType;
            }
        }
    }

    //
    // Grass and textures
    //

    /// <summary>
    /// Grass grows on flat grass columns away from water and resources; slopes get less.
    /// </summary>
    public void CalculateProceduralGrass()
    {
        int size = TerrainManager.terrainSize;
        for (int x = 0; x < size; x++)
        {
            for (int z = 0; z < size; z++)
            {
                int amount = 0;
                TerrainType t = DerivedTerrainTypeForLocal(x, z);
                int min = minHeights[x, z];
                int max = maxHeights[x, z];
                if ((t == TerrainType.Grass || t == TerrainType.DarkGrass) && min >= Data.seaLevel && max - min <= 2)
                {
                    Coord global = GetGlobalCoord(x, z);
                    float noise = Mathf.PerlinNoise(global.x * 0.13f + 0.5f, global.z * 0.13f + 0.5f);
                    amount = Mathf.RoundToInt(noise * MaxGrassAmount);
                    if (max != min)
                    {
                        amount /= 2;
                    }
                    if (resourceMap.ContainsKey(new Coord(x, z)))
                    {
                        amount = Mathf.Min(amount, 4);
                    }
                }
                grassAmountArray[x, z] = amount;
            }
        }
        DrawGrassFromStoredArray();
    }

    public void DrawGrassFromStoredArray()
    {
        if (terrain == null || terrain.terrainData == null)
        {
            return;
        }
        int size = TerrainManager.terrainSize;
        int[,] detail = new int[size, size];
        bool showGrass = TerrainManager.Instance == null || TerrainManager.Instance.isGrassEnabled;
        for (int x = 0; x < size; x++)
        {
            for (int z = 0; z < size; z++)
            {
                detail[x, z] = showGrass ? Mathf.Clamp(grassAmountArray[x, z], 0, MaxGrassAmount) : 0;
            }
        }
        terrain.terrainData.SetDetailLayer(0, 0, 0, detail);
    }

    public void ClearDetail(int localX, int localZ)
    {
        grassAmountArray[localX, localZ] = 0;
    }

    /// <summary>
    /// Texture weights are not drawn here; grass is cleared wherever the top block holds
    /// something that does not allow a grass border.
    /// </summary>
    public void DrawProceduralTerrainTextures()
    {
        int size = TerrainManager.terrainSize;
        bool changed = false;
        for (int x = 0; x < size; x++)
        {
            for (int z = 0; z < size; z++)
            {
                Coord global = GetGlobalCoord(x, z);
                Block top = BlockManager.Instance.TopTerrainBlock(global.x, global.z);
                if (top != null && !Block.AllowsGrassBorder(top) && grassAmountArray[x, z] != 0)
                {
                    grassAmountArray[x, z] = 0;
                    changed = true;
                }
            }
        }
        if (changed)
        {
            DrawGrassFromStoredArray();
        }
    }

    //
    // Navigation
    //

    /// <summary>
    /// Creates nav data for every column of the chunk, from the terrain up to its highest block,
    /// plus any overlay rows.
    /// </summary>
    public void ScanChunkNav()
    {
        List<int> heightsToScan = new List<int>();
        BlockManager bm = BlockManager.Instance;
        int size = TerrainManager.terrainSize;
        for (int x = 0; x < size; x++)
        {
            for (int z = 0; z < size; z++)
            {
                Coord global = GetGlobalCoord(x, z);
                heightsToScan.Clear();
                int minY = minHeights[x, z];
                int topY = Mathf.Max(minY, maxHeights[x, z]);
                BlockColumn column = bm.GetBlockColumn(global.x, global.z);
                if (column != null)
                {
                    foreach (KeyValuePair<int, Block> kv in column.blocks)
                    {
                        if (kv.Key >= 1000)
                        {
                            if (!heightsToScan.Contains(kv.Key))
                            {
                                heightsToScan.Add(kv.Key);
                            }
                        }
                        else if (kv.Key + 1 > topY)
                        {
                            topY = kv.Key + 1;
                        }
                    }
                }
                // Water columns are scanned up to the surface at sea level.
                if (minY < Data.seaLevel)
                {
                    topY = Mathf.Max(topY, Data.seaLevel);
                }
                for (int y = minY; y <= topY; y++)
                {
                    heightsToScan.Add(y);
                }
                heightsToScan.Sort();
                // The calculator's preserving call reads the column as set here.
                NavPathTypeCalculator.chunk = this;
                NavPathTypeCalculator.terrainMinY = minY;
                NavPathTypeCalculator.terrainMaxY = maxHeights[x, z];
                NavPathTypeCalculator.isBlockColumnEmpty = column == null;
                NavManager.Instance.ScanInitialColumn(this, global.x, global.z, heightsToScan);
            }
        }
        NavPathTypeCalculator.Clear();
    }

    public void DrawDebugHeightmap(float duration)
    {
        int size = TerrainManager.terrainSize;
        for (int i = 0; i < size; i++)
        {
            for (int j = 0; j < size; j++)
            {
                Vector3 a = new Vector3(minGridPosCoord.x + i, GetPointHeight(i, j) * 0.5f, minGridPosCoord.z + j);
                Vector3 b = new Vector3(minGridPosCoord.x + i + 1, GetPointHeight(i + 1, j) * 0.5f, minGridPosCoord.z + j);
                Vector3 c = new Vector3(minGridPosCoord.x + i, GetPointHeight(i, j + 1) * 0.5f, minGridPosCoord.z + j + 1);
                Debug.DrawLine(a, b, Color.green, duration);
                Debug.DrawLine(a, c, Color.green, duration);
            }
        }
    }

    public override string ToString()
    {
        return "[TerrainContainer " + coord + " " + containerState + (isPurchased ? " purchased" : "") + "]";
    }
}
