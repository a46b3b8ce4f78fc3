/*
 * Cursor action that places a building of the assigned type. Assign clears earlier state before
 * setting the type. CalcValidityForAction checks count limits and then BlockValidator. Perform
 * pays the cost unless creative mode is on and creates the building when it can be built
 * instantly, optionally pasting copied properties. LoadCurrentState fills loadedPositions, which
 * FlagActivePreviewNodes marks as active previews. The remaining overrides tune cost, raycast
 * layers, highlights, messages and terrain snapping for the building type.
 */
using UnityEngine;
using System.Collections.Generic;

public class CursorActionCreateBuilding : CursorAction
{
    public BuildingType buildingType;
    /// <summary>
    /// Grid positions the building would occupy at the current action position, refilled by
    /// LoadCurrentState.
    /// </summary>
    readonly HashSet<GridPos> loadedPositions;

    public CursorActionCreateBuilding()
    {
        Init();
        loadedPositions = new HashSet<GridPos>();
    }

    public void Assign(BuildingType b)
    {
        InternalClear();
        buildingType = b;
    }

    public override EntityId Value()
    {
        return EntityId.FromBuilding(buildingType);
    }

    public override string Label()
    {
        return TextDisplay.Text("Build");
    }

    public override bool IsCursorSizeHeight() { return true; }

    /// <summary>
    /// The cost is the building's dynamic cost plus one population unit when the type has worker
    /// slots and building without population is not allowed.
    /// </summary>
    protected override void PerformCalcTotalBuildCost()
    {
        totalBuildCost.AddList(Crafting.GetDynamicCost(EntityId.FromBuilding(buildingType)));
        if (Building.WorkerCapMaxDefault(buildingType) > 0 && !GameManager.allowBuildingWithoutPopulation)
        {
            totalBuildCost.AddItem(ItemType.UtilityPopulationSize, 1);
        }
    }

    protected override void InternalClear()
    {
        base.InternalClear();
        buildingType = BuildingType.None;
        loadedPositions.Clear();
    }

    /// <summary>
    /// Rail stations, lodges, storage, and buildings with a physical output item map to
    /// RailTransfer; every other type maps to None.
    /// </summary>
    static StructureType AutoRailStopType(BuildingType t)
    {
        BuildingDef def = Crafting.GetCachedBuildingDef(t);
        if (t == BuildingType.RailStation || t == BuildingType.Lodge || def.hasPhysicalOutputItem || def.isStorage)
        {
            return StructureType.RailTransfer;
        }
        else
        {
            return StructureType.None;
        }
    }

    public override void Perform()
    {
        base.Perform();
        // When the building cannot be built instantly, nothing is created or paid and only the
        // metadata queue is processed.
        if (IsCursorSizeHeight()) { c.ResetSpecifiedHeight(); }
        if (Building.CanBuildInstantly(buildingType))
        {
            if (!GameManager.Instance.creativeMode)
            {
                GameManager.Instance.SubtractFromShared(totalBuildCost);
            }

            Building newBuilding = bm.CreateBuildingFromCursor(buildingType, actionPos, c.derivedPlacementDir);
            SoundManager.PlayInterfaceSoundEffect(SoundEffectType.BuildBuilding);
            Menu.Instance.backgroundStatusPanel.isStale = true;
            // Holding control, or forcePaste, applies the copy tool's properties to the new
            // building.
            if (c.userInput.isControlButtonDown || forcePaste)
            {
                c.copyPropertiesTool.PasteTo(newBuilding);
            }
            if (newBuilding.type == BuildingType.TradingPost)
            {
                newBuilding.SelectInitialTradeRecipes();
            }
        }
        bm.ProcessMetadataQueue();
    }

    public override InvalidReason CalcValidityForAction()
    {
        // A negative limit means no cap. With a limit of 3 and 3 completed buildings of the type,
        // placement is refused, and for lodges the reason reported is house capacity. Only
        // completed buildings count.
        int buildingCountLimit = GameManager.Instance.MaxForBuildingType(buildingType);
        if (buildingCountLimit >= 0)
        {
            if (BuildingManager.Instance.NumPlayerCompletedBuildingsOfType(buildingType) >= buildingCountLimit)
            {
                if (buildingType == BuildingType.Lodge)
                {
                    return InvalidReason.NotEnoughHouseCapacity;
                }
                else
                {
                    return InvalidReason.MaxBuildingCountReached;
                }
            }
        }
        InvalidReason result = BlockValidator.CalcValidityBuilding(buildingType, actionPos, c.derivedPlacementDir);
        if (result != InvalidReason.None)
        {
            return result;
        }
        return InvalidReason.None;
    }

    public override InvalidReason PreviewTileActionResult(GridPos testPos)
    {
        // The uneven-terrain check is skipped only for buildings that can float on water at
        // heights of 0 or below.
        if (!Building.CanFloatOnWater(buildingType) || testPos.y > 0)
        {
            if (TileHighlightManager.SkipHighlightDueToUnevenFillState(testPos))
            {
                return InvalidReason.UnevenTerrain;
            }
        }

        return TileActionResult(testPos);
    }

    public override InvalidReason TileActionResult(GridPos testPos)
    {
        return BlockValidator.BuildingTileValidityResult(testPos, buildingType);
    }

    public override void UpdatePreviewDisplay()
    {
        int currentSelectedLayout = 0;
        PreviewRender prefab = c.cursorPreview.GetCachedPreviewPrefab(buildingType, currentSelectedLayout);
        c.cursorPreview.LoadPreviewData(prefab, actionPos.WorldVector, GridData.RotationForDir(c.derivedPlacementDir), CurrentPreviewMaterialType());
        c.cursorPreview.AppendFacingDirectionArrow(buildingType, actionPos, c.derivedPlacementDir);
    }

    PreviewMaterialType CurrentPreviewMaterialType()
    {
        if (selectionResult == SelectionResult.Valid)
        {
            if (Building.CanConnectToWater(buildingType) &&
                BlockManager.Instance.IsWaterAdjacent(actionPos, buildingType, c.derivedPlacementDir))
            {
                return PreviewMaterialType.Watered;
            }
            return PreviewMaterialType.Valid;
        }
        return PreviewMaterialType.Invalid;
    }

    public override bool AllowLayerRaycasts(int testLayer)
    {
        // Unlisted layers are rejected, and layer 10 is accepted only for buildings that can float
        // on water.
        switch (testLayer)
        {
            case 9:
                return true;
            case 8:
                return false;
            case 12:
                return false;
            case 10:
                return Building.CanFloatOnWater(buildingType);
            case 0:
                return true;
        }
        return false;
    }

    public override void DrawActionHighlights(TileHighlightManager hm)
    {
        hm.DrawDynamicHighlightsForPlaceBuilding(buildingType);
    }

    public override void CalcPotentialLinks()
    {
        c.CalcPotentialCursorLinks(buildingType, actionPos, c.derivedPlacementDir);
    }

    public override void CalcStaticAreasOfEffect(TileHighlightManager hm)
    {
        hm.DrawStaticHighlightsForPlaceBuilding(buildingType);
    }

    public override bool ClearIgnoreOnRelease()
    {
        return false;
    }

    public override bool HighlightWaterTiles()
    {
        return Building.CanConnectToWater(buildingType);
    }

    public override void FlagActivePreviewNodes()
    {
        base.FlagActivePreviewNodes();
        foreach (GridPos pos in loadedPositions)
        {
            NavManager.AddActivePreview(pos);
        }
    }

    public override void LoadCurrentState()
    {
        loadedPositions.Clear();
        Building.GetOccupyingPositions(buildingType, actionPos, c.derivedPlacementDir, loadedPositions);
    }

    public override int ActionOffsetForCursorHitStructure(Structure s, int cursorHitDir)
    {
        // Overlays never offset the action; other structures offset it toward the hit direction
        // only if they have an external anchor that way.
        if (Structure.IsOverlay(s.type))
        {
            return -1;
        }
        if (Structure.HasExternalAnchorInGlobalDir(s.type, cursorHitDir, s.facingDir))
        {
            return cursorHitDir;
        }
        return -1;
    }

    /// <summary>
    /// Specific building types get their own messages first. The water message appears only for
    /// buildings that can connect to water and are adjacent to it, and anything else falls back to
    /// the base message.
    /// </summary>
    public override string HighlightMessage()
    {
        if (buildingType != BuildingType.None)
        {
            if (buildingType == BuildingType.Forester)
            {
                return TextDisplay.Text("HighlightMessagePlaceForester");
            }
            else if (buildingType == BuildingType.Farm)
            {
                return TextDisplay.Text("HighlightMessagePlaceFarm");
            }
            else if (buildingType == BuildingType.Mine)
            {
                return TextDisplay.Text("HighlightMessagePlaceMine");
            }
            else if (buildingType == BuildingType.Fishery)
            {
                return TextDisplay.Text("HighlightMessagePlaceFishery");
            }
            else if (Building.CanConnectToWater(buildingType) && BlockManager.Instance.IsWaterAdjacent(actionPos, buildingType, c.derivedPlacementDir))
            {
                return TextDisplay.Text("HighlightMessageNearbyWater");
            }
        }
        return base.HighlightMessage();
    }

    public override bool TreatBuildingsAsBlocks()
    {
        // Only crates treat existing buildings as blocks.
        return buildingType == BuildingType.Crate;
    }

    public override GridPos ActionPosFromTerrainHit(int x, int z, float worldY)
    {
        // Buildings that cannot overlap terrain snap to the column's top terrain block and ignore
        // the hit height.
        if (Building.CanOverlapWithTerrain(buildingType))
        {
            return base.ActionPosFromTerrainHit(x, z, worldY);
        }
        else
        {
            int y = TerrainManager.MaxBlockYForGlobalCoord(x, z);
            return new GridPos(x, y, z);
        }
    }
}
