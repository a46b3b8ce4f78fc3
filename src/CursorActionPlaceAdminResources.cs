using UnityEngine;

public class CursorActionPlaceAdminResources : CursorAction
{
    public ItemType itemType;

    public CursorActionPlaceAdminResources()
    {
        Init();
    }

    public void Assign(ItemType type)
    {
        InternalClear();

        this.itemType = type;
    }

    public override EntityId Value()
    {
        return EntityId.FromItem(itemType);
    }

    public override string Label()
    {
        return TextDisplay.LabelForNaturalResource(itemType);
    }

    public override Sprite IconSprite()
    {
        return IconManager.SpriteForNaturalResource(itemType);
    }

    protected override void InternalClear()
    {
        base.InternalClear();

        this.itemType = ItemType.None;
    }

    public override void LoadCurrentState()
    {
        // Passes the current radius so the tool's tile set and cost reflect the cursor's area.
        c.placeResourceTool.LoadState(itemType, actionPos, c.cursorToolRadius);
    }

    /// <summary>
    /// How much this cursor action would cost to use.
    /// </summary>
    protected override void PerformCalcTotalBuildCost()
    {
        c.placeResourceTool.CalcCurrentCost();
        // currentCost is only valid after CalcCurrentCost, so the order of these two lines
        // matters.
        totalBuildCost.AddList(c.placeResourceTool.currentCost);
    }

    public override void Perform()
    {
        base.Perform();

        c.placeResourceTool.PerformAction(itemType, actionPos, c.cursorToolRadius);

        // play sound effect based on the action type
        SoundManager.PlaySoundEffect(SoundManager.EffectForSpawn(itemType));

        // Resources are deducted only outside creative mode, using the totalBuildCost accumulated
        // from the tool's cost.
        if (!GameManager.Instance.creativeMode)
            GameManager.Instance.SubtractFromShared(totalBuildCost);
    }

    public override void FlagActivePreviewNodes()
    {
        base.FlagActivePreviewNodes();
        c.placeResourceTool.FlagPositionsAsActivePreview();
    }

    /// <summary>
    /// Whether or not the tile currently being overlapped can have the current
    /// cursor action performed upon it.
    /// </summary>
    public override InvalidReason CalcValidityForAction()
    {
        CursorTarget target = c.highlightedTarget;
        if (target.building != null || target.agent != null)
            return InvalidReason.Ignore;

        // Don't act when the cursor isn't even assigned
        if (!target.isAssigned)
            return InvalidReason.Ignore;

        // Check the location of the single front-and-center action tile before other checks
        InvalidReason result = TileActionResult(target.actionPosition);
        // With radius 0 an occupied tile stays invalid. Only multi-tile placement overrides it.
        if (result == InvalidReason.Occupied && c.cursorToolRadius > 0)
        {
            // If we're showing multiple tiles, override the "Occupied" result (tile is not valid and no sound). WE want a visual result here that makes it possible to see what will and won't go.
            return InvalidReason.None;
        }

        return result;
    }

    /// <summary>
    /// Check whether the given tile supports placing the resource.
    /// </summary>
    public override InvalidReason TileActionResult(GridPos testPos)
    {
        InvalidReason result = base.TileActionResult(testPos);
        if (result != InvalidReason.None)
            return result;

        // Base terrain checks run first, so their reason wins over a resource-specific one.
        return PlaceResourceTool.PlaceResourceResult(itemType, testPos);
    }

    public override bool AllowLayerRaycasts(int testLayer)
    {
        // Raycast normally for the tile overlay layer
        if (testLayer == 10) return true;

        return base.AllowLayerRaycasts(testLayer);
    }


    public override void DrawActionHighlights(TileHighlightManager hm)
    {
        // Display highlights on both the terrain and resource layers to indicate which tiles will accept an item spawn
        hm.DrawPlaceResourceHighlightsForCursor();
    }

    public override bool ShouldClampStaticHighlightsToSeaLevel()
    {
        return true;
    }

    public override void CalcPotentialLinks()
    {
    }

    public override void CalcStaticAreasOfEffect(TileHighlightManager hm)
    {
        // Flags the same targets the farming cursor uses, keyed directly by the item being placed.
        hm.StaticFlagPlantingTargets(itemType);
    }

    public override int ActionOffsetForCursorHitStructure(Structure s, int cursorHitDir)
    {
        // Should not actually be called though
        return -1;
    }

    public override bool UsesCursorRadius()
    {
        return true;
    }
}
