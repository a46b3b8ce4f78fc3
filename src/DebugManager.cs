/*
 * Collects editor debugging aids: inspector toggles and counters, helpers that draw nav links,
 * corner heights, block outlines, heightmap tiles and clipboard placements, and console loggers
 * that add a prefix to each message. Drawing goes through Debug.DrawLine or through pooled preview
 * tiles. Many helpers carry [Conditional], so their calls compile away, argument evaluation
 * included, unless that symbol is defined. The static helpers reach instance state through
 * _instance, so a DebugManager must be stored there before they run. PrintBiomeInfo walks terrain
 * generator stacks recursively through PrintDebugSeeds to gather noise settings from two settings
 * sources.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Text;
using Debug = UnityEngine.Debug;

/// <summary>
/// All kinds of stuff for visualizing debug info and things.
/// </summary>
public class DebugManager : MonoBehaviour
{
    /// <summary>
    /// Backing field for Instance; FlushDebugTiles and AddDebugTile read it directly and
    /// dereference it without a null check.
    /// </summary>
    private static DebugManager _instance;
    public static DebugManager Instance => _instance;

    public int randomSeed;
    public int debugNavMaxSafety;
    public bool debugSkyNodes;
    public bool debugHeightmap;

    public bool debugMetadataUpdates;
    public int debugNumInUseAutoMovers;
    public int debugNumPooledAutoMovers;
    public bool isInTextField;
    public bool debugAutoMovers;
    public bool debugAllResearchAvailable;
    /// <summary>
    /// Range only limits the inspector slider; values assigned from code are not clamped.
    /// </summary>
    [Range(0, 50)]
    public int zoneWarp = 15;
    [Range(20, 100)]
    public int zoneNearThreshold = 40;
    [Range(20, 200)]
    public int zoneFarThreshold = 80;

    /// <summary>
    /// Shorthand for the cursor singleton, used by DebugClipboard to reach the move tool's
    /// clipboard.
    /// </summary>
    private static CustomCursor c => CustomCursor.Instance;

    public GameObject cursorHitObject;
    public int layerMaskInt;
    public GridBounds gridBounds;
    public GridPos actionPosition;
    public int actionPositionY;
    public bool isDraggingRegion;
    public bool isSelectionHeld;
    public CursorTool selectionTool;

    public List<string> selectedEntities;
    public List<string> moveClipboard;
    public List<InvalidReason> moveValidity;

    public CursorTool activeCursorTool;
    public int debugHouseMax;
    public bool overrideZoneValues;
    public bool skipTreeNoise;
    public float debugSpeed;
    public int debugFramerate;
    public List<string> debugOutlineList;
    public int debugNumOutlines;
    public int debugNumActiveOutlines;

    /// <summary>
    /// Calls to this method are removed at compile time unless USE_DEBUG_NODES is defined.
    /// </summary>
    [Conditional("USE_DEBUG_NODES")]
    void UpdateDisplayForDebugNode(NavData d)
    {
    }

    [Conditional("USE_DEBUG_NODES")]
    public void TryAddDebugNode(NavData d)
    {
    }

    /// <summary>
    /// A single static builder shared by every PrintBiomeInfo call; it is cleared before each pass
    /// so one pass's text does not leak into the next.
    /// </summary>
    static StringBuilder stringBuilder = new StringBuilder();
    public static void PrintBiomeInfo()
    {
        // Nothing happens unless both managers and both of their settings objects exist.
        if (null != BlockManager.Instance && null != BlockManager.Instance.cachedMapGenSettings && null != GameManager.Instance && null != GameManager.Instance.mapGenSettings)
        {
            BlockManager blockManagerInstance = BlockManager.Instance;
            GameManager gameManagerInstance = GameManager.Instance;
            stringBuilder.Clear();
            // Only biomes whose generator is named Desert Cliffs are printed, and the same pass
            // repeats on GameManager's settings, giving one string per settings source.
            foreach (Biome b in blockManagerInstance.cachedMapGenSettings.availableBiomes)
            {
                if (b.genFunction.displayName == "Desert Cliffs")
                {
                    PrintDebugSeeds(stringBuilder, b.genFunction);
                }
            }
            string blockString = stringBuilder.ToString();

            stringBuilder.Clear();
            foreach (Biome b in gameManagerInstance.mapGenSettings.availableBiomes)
            {
                if (b.genFunction.displayName == "Desert Cliffs")
                {
                    PrintDebugSeeds(stringBuilder, b.genFunction);
                }
            }
            string gameString = stringBuilder.ToString();
        }

    }

    [Conditional("UNITY_EDITOR")]
    void TestDebugNavNodes()
    {
    }

    /// <summary>
    /// Calls exist only when the UNITY_EDITORx symbol is defined; otherwise every call site is
    /// removed along with its argument evaluation.
    /// </summary>
    [Conditional("UNITY_EDITORx")]
    public static void FlushDebugTiles()
    {
        // Resets the pool that AddDebugTile draws its tiles from.
        _instance.debugTilePool.Reset();
    }

    [Conditional("UNITY_EDITORx")]
    public static void AddDebugTile(GridPos p, GroundFillData fillData)
    {
        PreviewTile t = _instance.debugTilePool.PooledObject();
        // Lifts the tile 0.2 units above the cell's world position.
        t.transform.position = p.WorldVector + new Vector3(0, 0.2f, 0);
        t.LoadFillData(p,fillData);
    }

    [Conditional("UNITY_EDITORx")]
    public static void Break()
    {
    }

    public static void DrawNodeConnection(NavData a, NavData b, Color color, float t = 0f)
    {
        Vector3 start = a.DebugVector(0f);
        Vector3 end = b.DebugVector(0f);
        // Draws only the first 40% of the segment from a toward b; with a at x=0 and b at x=10 it
        // spans 0 to 4, so a link drawn from both ends shows as two stubs with a gap.
        Debug.DrawLine(start, start + (end - start) * 0.4f, color, t);
    }

    [Conditional("UNITY_EDITORx")]
    public static void LogCustomCursor(string s)
    {
        // The color tag is Unity console rich text, so the message shows in blue.
        Debug.Log("<color=blue>CURSOR: " + s + "</color>");
    }

    public static void DrawCorners(GridPos p, float[] corners, Color color, float duration)
    {
        // A null or single-value array draws nothing; an empty array also draws nothing because
        // the loop never runs.
        if (corners == null || corners.Length == 1)
            return;

        // Every point shares p.x and p.z, so each segment is vertical, joining height i to the
        // next and wrapping the last back to the first; corners {1,3,2} draw 1→3, 3→2 and 2→1.
        for (int i = 0; i < corners.Length; i++)
        {
            int nextIndex = i + 1;
            if (nextIndex >= corners.Length)
                nextIndex = 0;
            Vector3 start = new Vector3(p.x, corners[i], p.z);
            Vector3 end = new Vector3(p.x, corners[nextIndex], p.z);
            Debug.DrawLine(start, end, color, duration);
        }
    }

    private void DrawDebugNavEdgesForNode(NavData d)
    {
        // Nodes without metadata, and unwalkable nodes, get no edge drawing.
        if (d.navMetadata == null)
            return;

        if (d.navPathType == NavPathType.Unwalkable)
            return;

        Color debugColor = Color.green;
        float scale = 0.5f;

        // Sub-path nodes use a quarter-unit offset instead of a half-unit one.
        if (d is NavDataSubPath)
        {
            scale = 0.25f;
        }

        // Walks the four block directions, wrapping 3 back to 0, so each green line joins the edge
        // heights of two neighbouring directions and each cyan line ties a direction point back to
        // the node centre.
        for (int i = 0; i < 4; i++)
        {
            int nextindex = (i + 1) % 4;
            float c = d.navMetadata.GetGlobalNavEdge(i);
            float d1 = d.navMetadata.GetGlobalNavEdge(nextindex);
            Vector3 start = d.worldVector + (GridPos.VectorForBlockDir(i) * scale);
            Vector3 end = d.worldVector + (GridPos.VectorForBlockDir(nextindex) * scale);
            // No duration is passed, so these lines last a single frame.
            Debug.DrawLine(new Vector3(start.x, c, start.z), new Vector3(end.x, d1, end.z), debugColor);
            Debug.DrawLine(new Vector3(start.x, c, start.z), d.worldVector, Color.cyan);
        }
    }

    void TestDebugNavEdges()
    {
    }
    void TestDebugNavConnections()
    {
    }
    void DrawDebugConnectionsForNode(NavData d)
    {
        // The null-conditional returns early for a null node as well as for missing metadata.
        if (d?.navMetadata == null)
            return;

        if (d.navNeighbors == null)
            return;

        Color debugColor = Color.green;

        //for debug purposes, we only care about nodes that are currently loaded
        foreach (NavData navData in d.navNeighbors)
        {
            if (navData != null)
            {
                DrawNodeConnection(d, navData, debugColor);
            }
        }
        // Ground metadata may carry extra sub-node links; these are drawn in white to set them
        // apart from the green neighbour links.
        NavMetadataGround nmg = d.navMetadata as NavMetadataGround;
        if (nmg != null && nmg.subNodeNeighbors != null)
        {
            foreach (NavData sData in nmg.subNodeNeighbors)
            {
                if (sData != null)
                {
                    DrawNodeConnection(d, sData, Color.white);
                }
            }
        }
    }

    [Conditional("UNITY_EDITORx")]
    public static void RefreshDebugNode(NavData d)
    {
    }



    [Conditional("UNITY_EDITORx")]
    public void DrawHeightmapDebug(GridPos origin)
    {
        // Does nothing unless the debugHeightmap toggle is on.
        if (!debugHeightmap)
            return;

        // Covers a 21 by 21 square of columns centred on origin, which takes up to two pooled
        // tiles per column.
        const int radius = 10;
        for (int x = -radius; x <= radius; x++)
        {
            for (int z = -radius; z <= radius; z++)
            {
                TileHighlightManager tm = TileHighlightManager.Instance;
                Coord coord = new Coord(origin.x + x, origin.z + z);
                PreviewTile t = tm.GetPooledPreviewTile(PreviewDuration.Dynamic);
                (int lowerHeight, int upperHeight) = TerrainManager.MinMaxForGlobalCoord(coord.x, coord.z);

                //render the regular terrain as a terrain color
                GridPos gp = new GridPos(coord.x, lowerHeight, coord.z);
                t.FitToTerrain(gp, HighlightType.Solid);
                // Raises the fitted tile 0.01 so it sits just above the terrain surface.
                t.transform.localPosition += new Vector3(0, 0.01f, 0);
                
                //if the heights are the same, don't draw the second layer
                if (lowerHeight != upperHeight)
                {
                    GridPos point = new GridPos(coord.x, upperHeight, coord.z);
                    PreviewTile t2 = tm.GetPooledPreviewTile(PreviewDuration.Dynamic);
                    t2.DrawFlatTile(point, HighlightType.Hydrated, 0.05f);
                }
            }
        }
    }

    [Conditional("UNITY_EDITORx")]
    public static void DebugStructureDefs(ScriptableStructureDef[] defs)
    {
        foreach(ScriptableStructureDef def in defs)
        {
            StructureCategory category = def.category;
        }

        // Warns for each StructureType with no default def, skipping types that Data marks as
        // permanently disabled.
        foreach(StructureType structureType in Enum.GetValues(typeof(StructureType)))
        {
            if(!Data.Instance.defaultStructureDefs.ContainsKey(structureType))
            {
                if (Data.IsPermanentlyDisabled(structureType))
                {
                    continue;
                }
                Debug.LogWarning("Missing scriptableStructureDef for " + structureType.ToString());
            }
        }
    }

    [Conditional("UNITY_EDITORx")]
    public static void DrawDebugBlockOutline(GridPos p, float offset, Color color)
    {
        // Gated by the debugMetadataUpdates toggle on the instance.
        if (!Instance.debugMetadataUpdates)
            return;

        //  5--6
        //  | |
        //  8--7

        float height = offset + .1f;
        // The box is 0.5 units square around the cell and runs from offset+0.1 to offset+0.4;
        // p5–p8 form the lower ring, p1–p4 sit directly above them, four verticals join the two
        // rings, and every line lasts 3 seconds.
        float upperHeight = offset + 0.4f;
        Vector3 pos = p.WorldVector;
        Vector3 p5 = pos + new Vector3(.25f, height, .25f);
        Vector3 p6 = pos + new Vector3(.25f, height, -.25f);
        Vector3 p7 = pos + new Vector3(-.25f, height, -.25f);
        Vector3 p8 = pos + new Vector3(-.25f, height, .25f);

        Vector3 p1 = pos + new Vector3(.25f, upperHeight, .25f);
        Vector3 p2 = pos + new Vector3(.25f, upperHeight, -.25f);
        Vector3 p3 = pos + new Vector3(-.25f, upperHeight, -.25f);
        Vector3 p4 = pos + new Vector3(-.25f, upperHeight, .25f);

        Debug.DrawLine(p5, p6, color, 3f);
        Debug.DrawLine(p6, p7,color, 3f);
        Debug.DrawLine(p7, p8,color, 3f);
        Debug.DrawLine(p8, p5,color, 3f);

        Debug.DrawLine(p1, p2,color, 3f);
        Debug.DrawLine(p2, p3,color, 3f);
        Debug.DrawLine(p3, p4,color, 3f);
        Debug.DrawLine(p4, p1,color, 3f);

        Debug.DrawLine(p5, p1,color, 3f);
        Debug.DrawLine(p6, p2,color, 3f);
        Debug.DrawLine(p7, p3,color, 3f);
        Debug.DrawLine(p8, p4,color, 3f);
    }

    [Conditional("UNITY_EDITORx")]
    public static void LogMarket(string s)
    {
        Debug.Log("MARKET: " + s);
    }

    [Conditional("UNITY_EDITORx")]
    public static void LogCursor(string s)
    {
        Debug.Log("Cursor: " + s);
    }

    [Conditional("UNITY_EDITORx")]
    public static void LogItemTargetPanel(string s)
    {
        Debug.Log("TargetPanel: " + s);
    }

    /// <summary>
    /// Recurses through nested stacks and appends only the noise leaves, each as "name info, ";
    /// other function types add nothing.
    /// </summary>
    private static void PrintDebugSeeds(StringBuilder stringbuilder, TerrainGenFunction f)
    {
        if(f is TerrainGenFunctionStack)
        {
            TerrainGenFunctionStack tgfs = (TerrainGenFunctionStack)f;
            foreach(var k in tgfs.functions)
            {
                PrintDebugSeeds(stringbuilder, k);
            }
        }
        else if(f is TerrainGenFunctionNoise)
        {
            stringbuilder.Append(f.displayName + " " + ((TerrainGenFunctionNoise)f).DebugInfo() + ", ");
        }
    }

    public void DebugClipboard()
    {
        // Only clipboard entries whose copied data is AgentData get an arrow.
        foreach (EntityClipboardItem item in c.moveTool.entityClipboard.groupData)
        {
            AgentData ad = item.copiedData as AgentData;
            if (ad != null)
            {
                DebugClipboard(ad, item);
            }
        }
    }
    public void DebugClipboard(AgentData ad, EntityClipboardItem item)
    {
        Vector3 pos = item.overridePlacementPosition;
        Quaternion rot = item.overridePlacementRotation;

        Vector3 lift = new Vector3(0, 1.5f, 0);
        // Red line from 1.5 above the placement point to one unit along its facing at 1.8 high; it
        // lasts one frame, so it shows only while called every frame.
        Debug.DrawLine(pos + lift, pos + (rot * Vector3.forward) + lift * 1.2f, Color.red);
    }

    [Conditional("UNITY_EDITORx")]
    public static void LogInput(string s)
    {
        Debug.Log("INPUT: " + s);
    }

    #region PATHFINDING_VISUALIZER

    /// <summary>
    /// Pool that AddDebugTile takes tiles from and FlushDebugTiles resets.
    /// </summary>
    public DynamicPool<PreviewTile> debugTilePool;
    #endregion
    #region CAMERA POSITION SWITCH
    public float cameraAnimationStartTime;
    public List<Vector3> cameraWaypoints;
    public List<Vector3> cameraAngles;
    #endregion
}
