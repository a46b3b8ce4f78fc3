/*
 * Turns cursor state into a list of planned single-tile placements. LoadActionState must run
 * first: it copies the structure type, drag start, cursor position, radius and facing into the
 * fields that CalcGridPlanner reads. CalcGridPlanner walks every tile of the rectangle or circle
 * and hands each one to TryAddTile. TryAddTile drops a tile when its existing block blocks or
 * ignores the structure or when validation fails, and fills a pooled item for every other tile.
 * Items are reused from itemPool by index, so the next calculation overwrites the contents of the
 * list.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lays out planters over an area: the rectangle between the drag start and the cursor, or, when
/// not dragging, a circle of the cursor radius around the cursor. Tiles that cannot take the
/// structure are left out, so the rest can still be placed.
/// </summary>
public class GridPathPlanner
{
    private StructureType structureType;
    private PathPlacementType placementType;
    private GridPos startPos;
    private GridPos endPos;
    private bool isDragging;
    private int radius;
    private int facingDir;

    private readonly List<PathPlannerItem> itemPool = new List<PathPlannerItem>();

    public void LoadActionState(CursorActionCreateStructure action)
    {
        structureType = action.structureType;
        placementType = Structure.PlacementType(structureType);
        startPos = CustomCursor.Instance.firstBlockPosition;
        endPos = action.actionPos;
        isDragging = action.IsDragging();
        radius = CustomCursor.Instance.cursorToolRadius;
        facingDir = CustomCursor.Instance.derivedPlacementDir;
    }

    public void CalcGridPlanner(List<PathPlannerItem> plannerItems, List<AdditionalStructure> additionalStructures)
    {
        plannerItems.Clear();

        if (isDragging)
        {
            // Bounds are inclusive on both axes: a start of (2, 5) and a cursor at (0, 3) cover x
            // 0 to 2 and z 3 to 5, which is nine tiles.
            int minX = Mathf.Min(startPos.x, endPos.x);
            int maxX = Mathf.Max(startPos.x, endPos.x);
            int minZ = Mathf.Min(startPos.z, endPos.z);
            int maxZ = Mathf.Max(startPos.z, endPos.z);
            for (int x = minX; x <= maxX; x++)
            {
                for (int z = minZ; z <= maxZ; z++)
                {
                    TryAddTile(plannerItems, x, z);
                }
            }
        }
        else
        {
            int sqrRadius = radius * radius;
            for (int dx = -radius; dx <= radius; dx++)
            {
                for (int dz = -radius; dz <= radius; dz++)
                {
                    // The distance is checked against the squared radius. Radius 1 keeps the
                    // centre tile and its four neighbours, and radius 0 keeps only the cursor
                    // tile.
                    if (dx * dx + dz * dz <= sqrRadius)
                        TryAddTile(plannerItems, endPos.x + dx, endPos.z + dz);
                }
            }
        }

        // Tiles are visited with x in the outer loop and z in the inner loop, so first and last
        // mark the earliest and latest accepted tiles in that order. The flags are set here
        // because TryAddTile clears both on every item.
        if (plannerItems.Count > 0)
        {
            plannerItems[0].isFirst = true;
            plannerItems[plannerItems.Count - 1].isLast = true;
        }
    }

    private void TryAddTile(List<PathPlannerItem> plannerItems, int x, int z)
    {
        // The height is the lowest block Y of the column, never below 0.
        var y = Mathf.Max(TerrainManager.MinBlockYForGlobalCoord(x, z), 0);
        var position = new GridPos(x, y, z);

        var layerResult = StructureLayerResult.DefaultValid;
        if (BlockManager.Blocks.TryGetValue(position, out var block))
        {
            layerResult = block.LayerResultForPotentialStructure(structureType);
            if (layerResult == StructureLayerResult.Block || layerResult == StructureLayerResult.Ignore)
                return;
        }

        if (BlockValidator.CalcValidityStructure(position, structureType, facingDir, 0) != InvalidReason.None)
            return;

        // The pool index equals the current list count, so each accepted tile takes the next
        // pooled item.
        var item = GameUtility.PooledItem(itemPool, plannerItems.Count);
        item.Clear();
        item.type = structureType;
        item.placementType = placementType;
        item.coord = new Coord(x, z);
        item.proposedY = y;
        item.entranceBlockY = y;
        item.exitBlockY = y;
        item.isFirst = false;
        item.isLast = false;
        item.isStraight = true;
        item.isAtMinimum = true;
        item.facingDir = facingDir;
        item.layerResult = layerResult;
        item.FinalizePosition();
        item.LoadPreliminaryWorldData();

        plannerItems.Add(item);
    }
}
