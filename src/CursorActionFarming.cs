using UnityEngine;

/// <summary>
/// Generalized cursor action for any tile-based farming action.
/// </summary>
public class CursorActionFarming : CursorAction
{
    /// <summary>
    /// The current action type of this cursor
    /// </summary>
    public FarmingAction farmingAction;

    public CursorActionFarming()
    {
        Init();
    }

    public void Assign(FarmingAction type)
    {
        // Clears the old state first, so nothing from the previous action carries over into the
        // new type.
        InternalClear();
        this.farmingAction = type;
    }

    public override EntityId Value()
    {
        return EntityId.FromFarmingAction(farmingAction);
    }

    public override bool IsAffectedByCursorSize()
    {
        return true;
    }

    protected override void InternalClear()
    {
        base.InternalClear();
        // After a clear the cursor holds no action, so Value() maps FarmingAction.None.
        farmingAction = FarmingAction.None;
    }

    public override void LoadCurrentState()
    {
        c.farmingActionTool.LoadState(farmingAction, actionPos, c.cursorToolRadius);
    }

    /// <summary>
    /// How much this cursor action would cost to use.
    /// </summary>
    protected override void PerformCalcTotalBuildCost()
    {
        // The tool must recalculate its cost before currentCost is read, or the previous tile
        // set's cost would be added.
        c.farmingActionTool.CalcCurrentCost();
        totalBuildCost.AddList(c.farmingActionTool.currentCost);
    }

    public override void Perform()
    {
        base.Perform();

        // Runs after base.Perform() and uses the current cursorToolRadius, so the tiles affected
        // match the highlighted area.
        c.farmingActionTool.PerformAction(farmingAction, actionPos, c.cursorToolRadius);

        // play sound effect based on the action type
        SoundManager.PlaySoundEffect(SoundEffectType.PlaceFootPath);
    }

    /// <summary>
    /// Whether or not the tile currently being overlapped can have the current
    /// cursor action performed upon it.
    /// </summary>
    public override InvalidReason CalcValidityForAction()
    {
        CursorTarget target = c.highlightedTarget;
        // A building or agent under the cursor makes the whole action ignored, whatever the tile
        // underneath.
        if (target.building != null || target.agent != null)
            return InvalidReason.Ignore;

        // Don't act when the cursor isn't even assigned
        if (!target.isAssigned)
            return InvalidReason.Ignore;

        // Check the location of the single front-and-center action tile before other checks
        InvalidReason result = TileActionResult(target.actionPosition);


        Block currentBlock = BlockManager.Instance.GetBlock(target.actionPosition);
        // With radius 0 only the centre tile acts, so its result decides. With a larger radius, a
        // failing centre tile does not block the action.
        if (c.cursorToolRadius == 0)
            return result;

        return InvalidReason.None;
    }

    /// <summary>
    /// Check whether the given world position supports the farming action.
    /// </summary>
    public override InvalidReason TileActionResult(GridPos testPos)
    {
        // Check the base class first as it covers testing common, terrain-related stuff.
        InvalidReason result = base.TileActionResult(testPos);
        // Terrain failures from the base class take precedence over farming-specific reasons.
        if (result != InvalidReason.None)
            return result;

        // The FarmingActionTool holds all the logic for doing farming, so ask it if we're allowed to farm here.
        result = FarmingActionTool.FarmingResult(farmingAction, testPos);
        if (result != InvalidReason.None)
            return result;

        return InvalidReason.None;
    }

    public override void UpdatePreviewDisplay()
    {
    }

    public override void DrawActionHighlights(TileHighlightManager hm)
    {
        // Covers the centre tile plus the radius on each side, so radius 2 gives 5.0 tiles across.
        float radiusDisplayHeight = 1.0f + c.cursorToolRadius * 2.0f;
        hm.DrawAreaOfEffect(c.highlightedActionPos, radiusDisplayHeight, true, PreviewDuration.Dynamic);

        // If we're above the terrain tiles, draw overlay tiles rather than terrain highlights
        if (c.highlightedActionPos.y >= 1000)
        {
            hm.DrawOverlayTiles(c.highlightedActionPos, c.cursorToolRadius);
        }
        else
        {
            hm.QueueTerrainHighlights(c.cursorToolRadius);
        }
    }

    public override void CalcPotentialLinks()
    {
    }

    public override void CalcStaticAreasOfEffect(TileHighlightManager hm)
    {
        // Maps the farming action to the item it plants, so the static targets shown match what
        // would grow.
        ItemType itemType = Item.PlantedItemFromFarmingAction(farmingAction);

        hm.StaticFlagPlantingTargets(itemType);
    }

    /// <summary>
    /// Given the current cursor action, which structure (if any) overlay layer is required to be displayed
    /// for the action to be useful?
    /// </summary>
    public override StructureOverlayLayer RequiredOverlayLayer()
    {
        // Allow farming highlights to match what's happening in the other layer
        ItemType itemType = Item.PlantedItemFromFarmingAction(farmingAction);
        if (Item.MatchesFilterCache(itemType, ItemType.FilterMineOutput))
            return StructureOverlayLayer.Mining;

        return StructureOverlayLayer.Terrain;
    }

    public override bool HighlightWaterTiles()
    {
        // Water tiles are highlighted only when the planted item is a farm output.
        if (Item.MatchesFilterCache(Item.PlantedItemFromFarmingAction(farmingAction), ItemType.FilterFarmOutput))
            return true;

        return false;
    }

    public override void FlagActivePreviewNodes()
    {
        base.FlagActivePreviewNodes();
        // Marks the tool's tiles after the base class has flagged its own nodes.
        c.farmingActionTool.FlagPositionsAsActivePreview();
    }

    public override int ActionOffsetForCursorHitStructure(Structure s, int cursorHitDir)
    {
        // Should not actually be called though
        return -1;
    }

    public override bool AllowLayerRaycasts(int testLayer)
    {
        // Raycast normally for the tile overlay layer
        if (testLayer == 10) return true;

        // Ensure our cast to the water surface doesn't get captured by the seabed layer
        if (testLayer == 9) return false;
        return base.AllowLayerRaycasts(testLayer);
    }

    public override bool ShouldShowHighlightPanel()
    {
        return false;
    }

    public override bool UsesCursorRadius()
    {
        return true;
    }
    public override bool ShouldClampStaticHighlightsToSeaLevel()
    {
        return true;
    }
}
