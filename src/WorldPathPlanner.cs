using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lays out a dragged path, rail, belt or fence on the ground: along the primary drag axis from
/// the drag start, then along the secondary axis to the cursor. Heights follow the terrain, but
/// only straight pieces may step, by one level at most.
/// </summary>
public class WorldPathPlanner
{
    private StructureType structureType;
    private PathPlacementType placementType;
    private bool keepsStartHeight;
    private GridPos startPos;
    private GridPos endPos;
    private StructureDragDirection primaryDragDirection;
    private StructureDragDirection secondaryDragDirection;
    private int placementDir;

    private readonly List<Coord> route = new List<Coord>();
    private readonly List<PathPlannerItem> itemPool = new List<PathPlannerItem>();

    public void LoadActionState(CursorActionCreateStructure action)
    {
        structureType = action.structureType;
        placementType = Structure.PlacementType(structureType);
        // Block cursors and structures that may float are laid level at the drag start height.
        keepsStartHeight = action.structureCursorType == StructureCursorType.Block || Structure.CanBePlacedMidair(structureType);
        startPos = CustomCursor.Instance.firstBlockPosition;
        endPos = action.actionPos;
        primaryDragDirection = action.primaryDragDirection;
        secondaryDragDirection = action.secondaryDragDirection;
        placementDir = CustomCursor.Instance.derivedPlacementDir;
    }

    public void CalcPathPlanner(List<PathPlannerItem> plannerItems, List<AdditionalStructure> additionalStructures)
    {
        plannerItems.Clear();
        LoadRoute();

        for (int i = 0; i < route.Count; i++)
        {
            var item = GameUtility.PooledItem(itemPool, i);
            item.Clear();
            item.type = structureType;
            item.placementType = placementType;
            item.coord = route[i];
            item.isFirst = i == 0;
            item.isLast = i == route.Count - 1;

            if (route.Count == 1)
            {
                item.prevDir = placementDir;
                item.dirToNext = placementDir;
            }
            else
            {
                item.dirToNext = item.isLast ? route[i - 1].DirTo(route[i]) : route[i].DirTo(route[i + 1]);
                item.prevDir = item.isFirst ? item.dirToNext : route[i - 1].DirTo(route[i]);
            }
            item.isStraight = item.prevDir == item.dirToNext;

            int groundY = Mathf.Max(TerrainManager.MinBlockYForGlobalCoord(item.coord.x, item.coord.z), 0);
            int y = keepsStartHeight ? startPos.y : groundY;
            if (i > 0)
            {
                // A piece may only differ from the one before by what both allow.
                var prev = plannerItems[i - 1];
                int maxChange = Mathf.Min(item.maxElevationChange, prev.maxElevationChange);
                y = Mathf.Clamp(y, prev.proposedY - maxChange, prev.proposedY + maxChange);
            }
            item.proposedY = y;
            item.isAtMinimum = y == groundY;

            plannerItems.Add(item);
        }

        for (int i = 0; i < plannerItems.Count; i++)
        {
            var item = plannerItems[i];
            item.entranceBlockY = i > 0 ? plannerItems[i - 1].proposedY : item.proposedY;
            item.exitBlockY = i < plannerItems.Count - 1 ? plannerItems[i + 1].proposedY : item.proposedY;
            item.CalcPathDirs();
            item.FinalizePosition();
            item.LoadPreliminaryWorldData();
            LoadLayerResult(item);
            AddSupportIfNeeded(item, additionalStructures);
        }
    }

    private void LoadLayerResult(PathPlannerItem item)
    {
        item.layerResult = StructureLayerResult.DefaultValid;
        if (!BlockManager.Blocks.TryGetValue(item.position, out var block))
            return;

        item.layerResult = block.LayerResultForPotentialStructure(structureType);

        // The ends may join a multi-path already there instead of replacing it.
        if ((item.isFirst || item.isLast) &&
            (placementType == PathPlacementType.MultiDirectionAutoPath || placementType == PathPlacementType.MultiDirectionBlock) &&
            block.pathStructure is MultiPathRoot existing && existing.type == structureType)
        {
            item.TryReplaceEndCap(existing);
        }
    }

    private void AddSupportIfNeeded(PathPlannerItem item, List<AdditionalStructure> additionalStructures)
    {
        if (!Structure.RequiresFoundation(structureType))
            return;

        if (IsInitialFoundationValid(structureType, item.facingDir, item.includedPaths, item.foundationData))
            return;

        var downPos = item.position.Down;
        if (downPos.y < TerrainManager.MinBlockYForGlobalCoord(downPos.x, downPos.z))
            return;

        BlockManager.TryGetBlock(downPos, out var blockUnderneath);
        if (blockUnderneath == null || blockUnderneath.structure == null)
            additionalStructures.Add(new AdditionalStructure(StructureType.SupportWalkable, downPos, 0));
    }

    /// <summary>
    /// Walks the primary axis from the start to the end's value on it, then the secondary axis.
    /// Heights are left to the items.
    /// </summary>
    private void LoadRoute()
    {
        route.Clear();
        var current = new Coord(startPos.x, startPos.z);
        route.Add(current);

        StepAlongAxis(ref current, primaryDragDirection);
        StepAlongAxis(ref current, secondaryDragDirection);
    }

    private void StepAlongAxis(ref Coord current, StructureDragDirection axis)
    {
        if (axis == StructureDragDirection.X)
        {
            int step = endPos.x > current.x ? 1 : -1;
            while (current.x != endPos.x)
            {
                current = new Coord(current.x + step, current.z);
                route.Add(current);
            }
        }
        else if (axis == StructureDragDirection.Z)
        {
            int step = endPos.z > current.z ? 1 : -1;
            while (current.z != endPos.z)
            {
                current = new Coord(current.x, current.z + step);
                route.Add(current);
            }
        }
    }

    /// <summary>
    /// Whether the ground already under a piece carries it: some fill must be there, and the piece
    /// must fit the slope (belts and auto paths along a ramp only).
    /// </summary>
    public static bool IsInitialFoundationValid(StructureType type, int facingDir, int includedPaths, GroundFillData foundationData)
    {
        switch (foundationData.fillState)
        {
            case GroundFillState.None:
            case GroundFillState.CliffBase:
            case GroundFillState.CliffSide:
                return false;
        }

        switch (Structure.PlacementType(type))
        {
            case PathPlacementType.SingleDirectionAutoPath:
                return BlockValidator.CalcBeltValidity(facingDir, in foundationData) == InvalidReason.None;
            case PathPlacementType.MultiDirectionAutoPath:
                return BlockValidator.CalcPathValidityMultiPath(includedPaths, foundationData) == InvalidReason.None;
        }

        return true;
    }
}
