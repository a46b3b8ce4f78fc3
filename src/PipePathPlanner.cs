/*
 * Turns a pipe drag into planner items. LoadActionState must run first, to copy the structure
 * type, start, end and drag axes. CalcPipePlanner then builds an L-shaped route of single steps
 * and fills one pooled item per cell with its neighbours' heights and directions. It also checks
 * each cell against the block already there. The caller's list is cleared and refilled on every
 * call.
 */
using System.Collections.Generic;

/// <summary>
/// Lays out a dragged pipe through the grid in three dimensions: along the primary drag axis from
/// the drag start, then along the secondary axis to the cursor. Each piece gets an inlet from the
/// piece before and an outlet toward the next.
/// </summary>
public class PipePathPlanner
{
    private StructureType structureType;
    private GridPos startPos;
    private GridPos endPos;
    private StructureDragDirection primaryDragDirection;
    private StructureDragDirection secondaryDragDirection;

    private readonly List<GridPos> route = new List<GridPos>();
    private readonly List<PathPlannerItem> itemPool = new List<PathPlannerItem>();

    public void LoadActionState(CursorActionCreateStructure action)
    {
        structureType = action.structureType;
        startPos = CustomCursor.Instance.firstBlockPosition;
        endPos = action.actionPos;
        primaryDragDirection = action.primaryDragDirection;
        secondaryDragDirection = action.secondaryDragDirection;
    }

    public void CalcPipePlanner(List<PathPlannerItem> plannerItems, List<AdditionalStructure> additionalStructures)
    {
        plannerItems.Clear();
        LoadRoute();

        for (int i = 0; i < route.Count; i++)
        {
            // Items come from itemPool by index and are cleared before reuse, so no field carries
            // over from the previous plan.
            var item = GameUtility.PooledItem(itemPool, i);
            item.Clear();
            item.type = structureType;
            item.placementType = PathPlacementType.Pipe;
            item.coord = route[i].AsCoord;
            item.proposedY = route[i].y;
            // The ends have no neighbour on one side, so they use their own height there.
            item.entranceBlockY = i > 0 ? route[i - 1].y : route[i].y;
            item.exitBlockY = i < route.Count - 1 ? route[i + 1].y : route[i].y;
            item.isFirst = i == 0;
            item.isLast = i == route.Count - 1;

            if (route.Count > 1)
            {
                // End cells reuse the direction of their only step, so both ends count as
                // straight. On the route (0,0,0),(1,0,0),(1,0,1), only the middle cell turns.
                item.dirToNext = item.isLast ? route[i - 1].DirTo(route[i]) : route[i].DirTo(route[i + 1]);
                item.prevDir = item.isFirst ? item.dirToNext : route[i - 1].DirTo(route[i]);
            }
            else
            {
                // A single cell has no direction either way and is treated as straight.
                item.prevDir = 0;
                item.dirToNext = 0;
            }
            item.isStraight = item.prevDir == item.dirToNext;

            item.CalcPathDirs();
            item.FinalizePosition();
            item.LoadPreliminaryWorldData();
            LoadLayerResult(item);

            plannerItems.Add(item);
        }
    }

    private void LoadLayerResult(PathPlannerItem item)
    {
        // A cell with no block is valid by default.
        item.layerResult = StructureLayerResult.DefaultValid;
        if (!BlockManager.Blocks.TryGetValue(item.position, out var block))
            return;

        item.layerResult = block.LayerResultForPotentialStructure(structureType);

        // A pipe of the same kind already there keeps its own inlets and outlets.
        if (block.pathStructure is PipePath existing && existing.type == structureType)
            item.includedPaths |= existing.includedPaths;
    }

    private void LoadRoute()
    {
        route.Clear();
        var current = startPos;
        route.Add(current);

        // Walks the primary axis to the end coordinate, then the secondary axis; the third
        // coordinate stays at the start's value. From (0,0,0) to (2,0,1) with X then Z, the route
        // is (0,0,0),(1,0,0),(2,0,0),(2,0,1).
        StepAlongAxis(ref current, primaryDragDirection);
        StepAlongAxis(ref current, secondaryDragDirection);
    }

    private void StepAlongAxis(ref GridPos current, StructureDragDirection axis)
    {
        switch (axis)
        {
            case StructureDragDirection.X:
                // Each step moves one cell toward endPos and appends it, so the route has no gaps.
                // A coordinate that already matches adds nothing, and so does a second pass over
                // the same axis.
                while (current.x != endPos.x)
                {
                    current = new GridPos(current.x + (endPos.x > current.x ? 1 : -1), current.y, current.z);
                    route.Add(current);
                }
                break;
            case StructureDragDirection.Y:
                while (current.y != endPos.y)
                {
                    current = new GridPos(current.x, current.y + (endPos.y > current.y ? 1 : -1), current.z);
                    route.Add(current);
                }
                break;
            case StructureDragDirection.Z:
                while (current.z != endPos.z)
                {
                    current = new GridPos(current.x, current.y, current.z + (endPos.z > current.z ? 1 : -1));
                    route.Add(current);
                }
                break;
        }
    }
}
