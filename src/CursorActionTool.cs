/*
 * Turns one assigned CursorTool value into everything the cursor needs for that tool: its label,
 * validity, cost, preview, highlights and the action itself. Assign resets the base state, stores
 * the tool and caches whether the tool repeats while the button is held. On a valid press,
 * OnActionDown records a height restriction in c.holdHeightRestriction and then calls
 * c.PerformCursorAction. For holdable tools, OnActionHold keeps performing on later frames.
 * LoadCurrentState pushes actionPos, c.cursorToolRadius and the height into the matching sub-tool
 * reached through c (selectionTool, moveTool, removeBlockTool, removeResourceTool or
 * terrainModificationTool). Cost, preview and Perform then read from that sub-tool. Nearly every
 * override branches on cursorTool and hands the work to one of these sub-tools or to the base
 * class.
 */
using System.Collections.Generic;
using InControl;
using UnityEngine;

/// <summary>
/// A cursor action whose behaviour depends entirely on the single CursorTool value in cursorTool.
/// Each override switches on that value, so adding a tool means adding a branch to each method that
/// should treat it specially.
/// </summary>
public class CursorActionTool : CursorAction
{
    /// <summary>
    /// Hover assignment (A Point) should trigger per-frame actions and area highlights.
    /// For example, block/flatten up/down, etc.
    /// </summary>
    public CursorTool cursorTool;

    /// <summary>
    /// Set only in Assign from ShouldPerformActionOnHold. OnActionHold returns early while this is
    /// false, so tools outside that list act once per press.
    /// </summary>
    private bool isHoldable;

    #region Construction

    public CursorActionTool()
    {
        // cursorTool keeps its default value until Assign is called.
        Init();
    }

    public void Assign(CursorTool type)
    {
        // The clear must come first because InternalClear sets cursorTool to None; running it
        // after the assignment would wipe the new tool.
        InternalClear();
        cursorTool = type;
        // Recomputed on every Assign, so reassigning a different tool also updates the hold
        // behaviour.
        isHoldable = ShouldPerformActionOnHold(cursorTool);
    }

    /// <summary>
    /// Return the assigned EntityType or CursorTool as an EntityID. EntityId.None if the action
    /// is not associated with an entity. This is used for a few things such as updating the cursor
    /// icon and hilight action text.        
    /// </summary>
    /// <returns>The value.</returns>
    public override EntityId Value()
    {
        // The result depends only on cursorTool, so an unassigned action reports whatever
        // EntityId.FromCursorTool gives for CursorTool.None.
        return EntityId.FromCursorTool(cursorTool);
    }

    #endregion

    /// <summary>
    /// Returns the label for the current cursor tool.
    /// </summary>
    /// <returns>The label.</returns>
    public override string Label()
    {
        // While targeting, the label follows c.displayedPreviewType rather than the tool, so a
        // Select tool shows the link, offset or mover wording.
        if (this.isTargetingAction)
        {
            if (c.displayedPreviewType == PreviewType.SelectSensorOffset)
            {
                return TextDisplay.Text("Offset");
            }
            else if (c.displayedPreviewType == PreviewType.AddLogicLink)
            {
                return TextDisplay.Text("HighlightMessageAddLogicLink");
            }
            else if (c.displayedPreviewType == PreviewType.RemoveLogicLink)
            {
                return TextDisplay.Text("HighlightMessageRemoveLogicLink");
            }
            else if (c.displayedPreviewType == PreviewType.RemoveSensorOffset)
            {
                return TextDisplay.Text("HighlightMessageRemoveLogicLink");
            }
            else if (c.displayedPreviewType == PreviewType.AttachToParentMover)
            {
                return TextDisplay.Text("HighlightMessageAttachMover");
            }
            else
            {
                // Any preview type without its own branch, including agent commands, falls back to
                // the generic command label.
                return TextDisplay.Text("IssueCommand");
            }
        }
        else
        {
            // Outside targeting, the short label comes straight from the tool, which is the same
            // lookup AltCursorLabel uses for the alternate tool.
            return TextDisplay.ShortLabelForTool(cursorTool);
        }
    }

    /// <summary>
    /// Returns true if the cursor size affects this cursor tool.
    /// </summary>
    public override bool IsAffectedByCursorSize()
    {

        // Eleven tools react to cursor size: the block, flatten and quantize terrain tools, the
        // grass tools, the two remove-block tools, PickUpItem and RemoveResource. Any other tool
        // returns false.
        return
            cursorTool == CursorTool.BlockDown ||
            cursorTool == CursorTool.BlockUp ||
            cursorTool == CursorTool.CutGrass ||
            cursorTool == CursorTool.GrowGrass ||
            cursorTool == CursorTool.FlattenDown ||
            cursorTool == CursorTool.QuantizeTerrain ||
            cursorTool == CursorTool.FlattenUp ||
            cursorTool == CursorTool.RemoveBlock ||
            cursorTool == CursorTool.RemoveBlockFilter ||
            cursorTool == CursorTool.PickUpItem ||
            cursorTool == CursorTool.RemoveResource;

    }

    /// <summary>
    /// Returns true if height control is an option for the cursor tool which should offer
    /// up and down as alt actions.
    /// </summary>
    public override bool IsCursorSizeHeight()
    {
        // The overlay check runs before the tool checks, so even Move and Select stop offering
        // height up/down while an overlay is showing.
        if(Menu.Instance.IsInOverlayState())
        {
            return false;
        }
        // Move and Select reuse the cursor-size up/down alt actions as a height control; the base
        // class decides for every other tool.
        if (cursorTool == CursorTool.Move || cursorTool == CursorTool.Select)
        {
            return true;
        }
        return base.IsCursorSizeHeight();
    }

    /// <summary>
    /// Return true if this cursor tool needs to know the current cursor radius and offers alt actions
    /// to change it up or down.
    /// </summary>
    public override bool UsesCursorRadius()
    {
        // Any tool that Data.IsTerrainTool accepts uses the radius, whatever its value is listed
        // below.
        if (Data.IsTerrainTool(cursorTool))
        {
            return true;
        }
        // Four tools outside the terrain set also work over an area: block removal, filtered
        // removal, item pickup and resource removal.
        if(cursorTool == CursorTool.RemoveBlock || cursorTool == CursorTool.RemoveBlockFilter || cursorTool == CursorTool.PickUpItem || cursorTool == CursorTool.RemoveResource)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Chooses actionPos between the target's actionPosition and its raw hitPos. Without an action
    /// block, hitPos is always used. For the two remove-block tools, the block must carry a path,
    /// overlay or plain structure to use actionPosition; other tools use actionPosition whenever a
    /// block exists.
    /// </summary>
    protected override void PerformCalcSecondaryActionPos(CursorTarget highlighted)
    {
        Block block = highlighted.GetActionBlock();
        if(block != null)
        {
            if(cursorTool == CursorTool.RemoveBlock || cursorTool == CursorTool.RemoveBlockFilter)
            {
                // The path, overlay and plain structure fields are checked in that order. Each
                // leads to the same actionPosition result, so any one being set is enough.
                if(block.pathStructure != null)
                {
                    actionPos = highlighted.actionPosition;
                }
                else if (block.overlayStructure != null)
                {
                    actionPos = highlighted.actionPosition;
                }
                else if (block.structure != null)
                {
                    actionPos = highlighted.actionPosition;
                }
                else
                {
                    // A remove tool over a block with no structure of any kind acts at the raw hit
                    // point rather than the adjusted action position.
                    actionPos = highlighted.hitPos;
                }
            }
            else
            {
                actionPos = highlighted.actionPosition;
            }
        }
        else
        {
            // With no action block under the cursor there is nothing to adjust against, so every
            // tool falls back to the hit point.
            actionPos = highlighted.hitPos;
        }
    }


    /// <summary>
    /// Select yields a targeting preview, a reveal-terrain preview or Default. Move yields a
    /// targeting preview only while a linkable mover is selected. Every other case returns
    /// PreviewType.None.
    /// </summary>
    protected override PreviewType BasePreviewType()
    {
        if (cursorTool == CursorTool.Select)
        {
            if (isTargetingAction)
            {
                // While a targeting action is active, the selection tool decides the preview from
                // what is highlighted.
                return c.selectionTool.TargetingActionFromHighlight();
            }
            else if(c.highlightedTarget.terrainContainer != null && c.highlightedTarget.terrainContainer.isPurchaseable)
            {
                // Hovering a terrain container that can be bought turns the Select preview into
                // the reveal prompt.
                return PreviewType.RevealTerrain;
            }
            else
            {
                return PreviewType.Default;
            }
        }
        else if(cursorTool == CursorTool.Move && c.IsLinkableMoverSelected())
        {
            // Move borrows the mover-link targeting preview only when c reports a linkable mover
            // in the selection.
            return c.LinkableMoverTargetingType();
        }
        return PreviewType.None;
    }

    /// <summary>
    /// Returns null, not an empty string, when the tool has no alternate, so callers can tell there
    /// is no alt label.
    /// </summary>
    public override string AltCursorLabel()
    {
        CursorTool alt = AltToolType(cursorTool);
        if (alt != CursorTool.None)
        {
            return TextDisplay.ShortLabelForTool(alt);
        }
        return null;
    }

    /// <summary>
    /// The base state is cleared first, then the tool goes back to None. Assign depends on this
    /// reset before it stores a new tool.
    /// </summary>
    protected override void InternalClear()
    {
        base.InternalClear();
        cursorTool = CursorTool.None;
    }

    /// <summary>
    /// RemoveBlock and RemoveBlockFilter are each other's alternate, so applying this twice returns
    /// the starting tool. Every other tool has no alternate and maps to None.
    /// </summary>
    public CursorTool AltToolType(CursorTool testType)
    {
        switch (testType)
        {
            case CursorTool.RemoveBlock:
                return CursorTool.RemoveBlockFilter;
            case CursorTool.RemoveBlockFilter:
                return CursorTool.RemoveBlock;
            default:
                return CursorTool.None;
        }
    }

    /// <summary>
    /// With Select and a non-empty selection, rotates every rotatable selected entity. Move
    /// forwards the rotation to the move tool, and any other case falls through to the base
    /// rotation.
    /// </summary>
    public override void RotateCursor(bool reverse)
    {
        if (c.selectedWorldEntities.worldEntities.Count > 0 && cursorTool == CursorTool.Select)
        {
            foreach(WorldEntity ind in c.selectedWorldEntities.worldEntities)
            {
                if (ind.IsRotatable())
                {
                    ind.Rotate(reverse);
                    // The sound sits inside the loop, so three rotatable entities play it three
                    // times and a selection with none plays nothing.
                    SoundManager.PlayInterfaceSoundEffect(SoundEffectType.RotateCursor);
                }
            }
            // The refresh, stale flag and metadata processing run after the loop whether or not
            // anything rotated, so the previews and static highlights catch up with the new
            // orientations.
            CursorAction.c.TriggerPreviewRefresh();
            TileHighlightManager.Instance.areStaticHighlightsStale = true;
            bm.ProcessMetadataQueue();
        }
        else if (cursorTool == CursorTool.Move)
        {
            // During a move, rotation applies to what the move tool is carrying rather than to the
            // selection.
            c.moveTool.Rotate(reverse);
        }
        else
        {
            base.RotateCursor(reverse);
        }
    }

    /// <summary>
    /// Runs once per press. It captures a target height in c.holdHeightRestriction so that held
    /// frames keep working toward the height chosen at the press, then performs the action once.
    /// </summary>
    public override void OnActionDown()
    {
        // An invalid or ignored selection result stops here, so no restriction is recorded and
        // nothing is performed.
        if(this.selectionResult != SelectionResult.Valid)
        {
            return;
        }
        if(cursorTool == CursorTool.BlockUp)
        {
            // The raise tools lock onto the current create height and the lower tools onto the
            // remove height. Both are read from c at the moment of the press.
            c.holdHeightRestriction = c.targetCreateTerrainHeight;
        }
        else if(cursorTool == CursorTool.BlockDown)
        {
            c.holdHeightRestriction = c.targetRemoveTerrainHeight;
        }
        else if(cursorTool == CursorTool.SmoothUp)
        {
            c.holdHeightRestriction = c.targetCreateTerrainHeight;
        }
        else if(cursorTool == CursorTool.SmoothDown)
        {
            c.holdHeightRestriction = c.targetRemoveTerrainHeight;
        }
        else if(cursorTool == CursorTool.FlattenUp)
        {
            // The flatten tools use the column's highest or lowest block Y. Each block step counts
            // as 0.5 in height, matching the division by 0.5f in ActionPosFromTerrainHit: a top
            // block Y of 7 gives a restriction of 3.5.
            int h = TerrainManager.MaxBlockYForGlobalCoord(actionPos.x, actionPos.z);
            c.holdHeightRestriction = ((float)h*0.5f);
        }
        else if(cursorTool == CursorTool.FlattenDown)
        {
            int h = TerrainManager.MinBlockYForGlobalCoord(actionPos.x, actionPos.z);
            c.holdHeightRestriction = ((float)h * 0.5f);
        }
        else if(cursorTool == CursorTool.RemoveBlockFilter)
        {
            // Filtered removal lets the remove-block tool react to the press before the action is
            // performed.
            c.removeBlockTool.OnActionDown();
        }
        // Reached for every valid press, including tools with no restriction branch above, such as
        // Select or PaintTerrain.
        c.PerformCursorAction(this);
    }

    /// <summary>
    /// Pushes the current position, radius and height into the sub-tool for this tool, so its cost
    /// and preview match what Perform would do now. A held button switches the terrain tools from
    /// the live target height to the restriction captured in OnActionDown.
    /// </summary>
    public override void LoadCurrentState()
    {
        bool isHoldPerformed = false;
        // The button is checked per slot: the primary action reads PrimaryAction and the secondary
        // reads SecondaryAction. An action in neither slot never counts as held.
        if (this == c.primaryAction && c.userInput.gameActionSet.PrimaryAction.IsPressed)
        {
            isHoldPerformed = true;
        }
        else if (this == c.secondaryAction && c.userInput.gameActionSet.SecondaryAction.IsPressed)
        {
            isHoldPerformed = true;
        }
        if (cursorTool == CursorTool.Select || cursorTool == CursorTool.SelectBlock || cursorTool == CursorTool.SelectColumn)
        {
            c.selectionTool.LoadCurrentState();
        }
        else if (cursorTool == CursorTool.Move)
        {
            // The clipboard origin must be set before the move tool loads its state, so the loaded
            // state is based on the current action position.
            c.moveTool.clipboardOrigin = actionPos;
            c.moveTool.LoadCurrentState();
        }
        else if(cursorTool == CursorTool.RemoveResource)
        {
            c.removeResourceTool.LoadState(actionPos, c.cursorToolRadius);
        }
        else if(cursorTool == CursorTool.RemoveBlock || cursorTool == CursorTool.RemoveBlockFilter)
        {
            // Exceptions are allowed only on the first, non-held evaluation. During a hold the
            // remove-block tool is loaded with allowExceptions false.
            bool allowExceptions = !isHoldPerformed;
            c.removeBlockTool.LoadState(actionPos, c.cursorToolRadius, cursorTool, allowExceptions);
        }
        else if (cursorTool == CursorTool.BlockUp)
        {
            if (isHoldPerformed)
            {
                // The raise tools act at actionPos, while the lower tools below pass
                // highlightedTarget.hitPos instead.
                c.terrainModificationTool.LoadState(actionPos, c.holdHeightRestriction, Data.move_dir_up, c.cursorToolRadius, cursorTool);
            }
            else
            {
                c.terrainModificationTool.LoadState(actionPos, c.targetCreateTerrainHeight, Data.move_dir_up, c.cursorToolRadius, cursorTool);
            }
        }
        else if (cursorTool == CursorTool.BlockDown)
        {
            if (isHoldPerformed)
            {
                // BlockDown, SmoothDown and FlattenDown all load the terrain tool at the raw hit
                // position of the highlighted target.
                c.terrainModificationTool.LoadState(c.highlightedTarget.hitPos, c.holdHeightRestriction, Data.move_dir_down, c.cursorToolRadius, cursorTool);
            }
            else
            {
                c.terrainModificationTool.LoadState(c.highlightedTarget.hitPos, c.targetRemoveTerrainHeight, Data.move_dir_down, c.cursorToolRadius, cursorTool);
            }
        }
        else if (cursorTool == CursorTool.SmoothUp)
        {
            if (isHoldPerformed)
            {
                c.terrainModificationTool.LoadState(actionPos, c.holdHeightRestriction, Data.move_dir_up, c.cursorToolRadius, cursorTool);
            }
            else
            {
                c.terrainModificationTool.LoadState(actionPos, c.targetCreateTerrainHeight, Data.move_dir_up, c.cursorToolRadius, cursorTool);
            }
        }
        else if (cursorTool == CursorTool.SmoothDown)
        {
            if (isHoldPerformed)
            {
                c.terrainModificationTool.LoadState(c.highlightedTarget.hitPos, c.holdHeightRestriction, Data.move_dir_down, c.cursorToolRadius, cursorTool);
            }
            else
            {
                c.terrainModificationTool.LoadState(c.highlightedTarget.hitPos, c.targetRemoveTerrainHeight, Data.move_dir_down, c.cursorToolRadius, cursorTool);
            }
        }
        else if(cursorTool == CursorTool.FlattenUp)
        {
            if(isHoldPerformed)
            {
                c.terrainModificationTool.LoadState(actionPos, c.holdHeightRestriction, Data.move_dir_down, c.cursorToolRadius, cursorTool);
            }
            else
            {
                int h = TerrainManager.MaxBlockYForGlobalCoord(actionPos.x, actionPos.z);
                // Without a hold, the flatten height is read fresh from the column's top block
                // (halved as in OnActionDown) and the direction is passed as -1.
                c.terrainModificationTool.LoadState(actionPos, ((float)h*0.5f), -1, c.cursorToolRadius, cursorTool);
            }
        }
        else if(cursorTool == CursorTool.FlattenDown)
        {
            if(isHoldPerformed)
            {
                c.terrainModificationTool.LoadState(c.highlightedTarget.hitPos, c.holdHeightRestriction, Data.move_dir_down, c.cursorToolRadius, cursorTool);
            }
            else
            {
                int h = TerrainManager.MinBlockYForGlobalCoord(actionPos.x, actionPos.z);
                c.terrainModificationTool.LoadState(c.highlightedTarget.hitPos, ((float)h*0.5f), -1, c.cursorToolRadius, cursorTool);
            }
        }
        else if(cursorTool == CursorTool.QuantizeTerrain)
        {
            // Quantize always passes height 0 and direction -1, whether or not the button is held.
            c.terrainModificationTool.LoadState(c.highlightedTarget.hitPos, 0f, -1, c.cursorToolRadius, cursorTool);
        }
    }

    /// <summary>
    /// Tools backed by a sub-tool recompute that tool's currentCost and append it to
    /// totalBuildCost. Every other tool, including QuantizeTerrain, appends the cached per-tool
    /// cost from Crafting.
    /// </summary>
    protected override void PerformCalcTotalBuildCost()
    {
        switch(cursorTool)
        {
            case CursorTool.RemoveResource:
                c.removeResourceTool.CalcCurrentCost();
                totalBuildCost.AddList(c.removeResourceTool.currentCost);
                return;
            case CursorTool.RemoveBlock:
            case CursorTool.RemoveBlockFilter:
                // Both remove-block tools share one cost calculation, so the filter variant only
                // changes what LoadState gave the tool.
                c.removeBlockTool.CalcCurrentCost();
                totalBuildCost.AddList(c.removeBlockTool.currentCost);
                return;
            case CursorTool.BlockDown:
            case CursorTool.BlockUp:
            case CursorTool.FlattenUp:
            case CursorTool.FlattenDown:
            case CursorTool.SmoothUp:
            case CursorTool.SmoothDown:
                c.terrainModificationTool.CalcCurrentCost();
                totalBuildCost.AddList(c.terrainModificationTool.currentCost);
                return;
            default:
                totalBuildCost.AddList(Crafting.GetCachedCursorToolCost(cursorTool));
                return;
        }
    }

    /// <summary>
    /// Fires on held frames. Only valid, holdable tools repeat, and after each repeat the entity
    /// under the cursor is marked to be ignored.
    /// </summary>
    public override void OnActionHold()
    {
        if(this.selectionResult != SelectionResult.Valid || !this.isHoldable)
        {
            return;
        }
        c.PerformCursorAction(this);
        // Marking the cursor entity as ignored after each repeat matches what Perform does for
        // block removal and terrain changes.
        c.SetCursorEntityAsIgnore();
    }

    #region Static methods for subclass specialization

    /// <summary>
    /// Return true if cursor actions for the specified action perform hold actions on hover rather
    /// than performing a design assignment.
    /// </summary>
    public static bool ShouldPerformActionOnHold(CursorTool tool)
    {
        // Sixteen tools repeat while held: the terrain raise, lower, flatten, smooth and quantize
        // tools, Water, the paint and grass tools, and the removal and pickup tools. Select, Move,
        // Cancel, CameraLook and the rest act once per press.
        switch(tool)
        {
            case CursorTool.BlockUp:
            case CursorTool.BlockDown:
            case CursorTool.FlattenUp:
            case CursorTool.FlattenDown:
            case CursorTool.Water:
            case CursorTool.RemoveResource:
            case CursorTool.RemoveBlock:
            case CursorTool.RemoveBlockFilter:
            case CursorTool.PaintTerrain:
            case CursorTool.GrowGrass:
            case CursorTool.CutGrass:
            case CursorTool.PickUpItem:
            case CursorTool.QuantizeTerrain:
            case CursorTool.SmoothUp:
            case CursorTool.SmoothDown:
            case CursorTool.PaintAffinity:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Releasing the button ends camera-look mode; other tools do nothing on release.
    /// </summary>
    public override void OnActionRelease()
    {
        if(cursorTool == CursorTool.CameraLook)
        {
            c.userInput.isInCameraLookMode = false;
        }
    }

    public override void Unassign()
    {
        base.Unassign();
        // Camera-look mode is also cleared when the action is unassigned, so swapping tools while
        // the button is held cannot leave the mode on.
        if(cursorTool == CursorTool.CameraLook)
        {
            c.userInput.isInCameraLookMode = false;
        }
    }

    /// <summary>
    /// Perform the cursor action. This should fire once per normal mouse click, or as frequently as it
    /// allows for action holds.
    /// </summary>
    public override void Perform()
    {
        // The tool is read once into a local, so every branch below tests the same value.
        CursorTool tool = cursorTool;
        // Targeting takes priority over the tool: a Select action in targeting mode never reaches
        // PerformSelection.
        if (isTargetingAction)
        {
            PerformTargetingAction(this);
        }
        else if(tool == CursorTool.Select || tool == CursorTool.SelectBlock || tool == CursorTool.SelectColumn)
        {
            c.selectionTool.PerformSelection(this);
        }
        else if(tool == CursorTool.BlockUp)
        {
            // The raise, lower and smooth tools pass the restriction stored at the press.
            // CursorModifyTerrain writes the same value back, so held repeats keep the same target
            // height.
            CursorModifyTerrain(actionPos, c.holdHeightRestriction, Data.move_dir_up, c.cursorToolRadius, tool);
        }
        else if(tool == CursorTool.BlockDown)
        {
            CursorModifyTerrain(actionPos, c.holdHeightRestriction, Data.move_dir_down, c.cursorToolRadius, tool);
        }
        else if(tool == CursorTool.SmoothUp)
        {
            CursorModifyTerrain(actionPos, c.holdHeightRestriction, Data.move_dir_up, c.cursorToolRadius, tool);
        }
        else if(tool == CursorTool.SmoothDown)
        {
            CursorModifyTerrain(actionPos, c.holdHeightRestriction, Data.move_dir_down, c.cursorToolRadius, tool);
        }
        else if(tool == CursorTool.FlattenUp)
        {
            // Both flatten tools pass direction -1 and rely on the restriction set in
            // OnActionDown.
            CursorModifyTerrain(actionPos, c.holdHeightRestriction, -1, c.cursorToolRadius, tool);
        }
        else if(tool == CursorTool.FlattenDown)
        {
            CursorModifyTerrain(actionPos, c.holdHeightRestriction, -1, c.cursorToolRadius, tool);
        }
        else if(tool == CursorTool.QuantizeTerrain)
        {
            // Quantize ignores the stored restriction and always passes 0 as the height.
            CursorModifyTerrain(actionPos, 0f, -1, c.cursorToolRadius, tool);
        }
        else if(tool == CursorTool.PaintTerrain)
        {
            c.paintTextureTool.Perform(actionPos, c.cursorToolRadius);
        }
        else if(tool == CursorTool.PaintAffinity)
        {
            c.paintAffinityTool.Perform(actionPos, c.cursorToolRadius);
        }
        else if(tool == CursorTool.GrowGrass)
        {
            // The last argument is the grass amount: 1 for GrowGrass and 0 for CutGrass, over the
            // same x/z centre and radius.
            TerrainUtility.SetGrassAmountFromCursor(actionPos.x, actionPos.z, c.cursorToolRadius, 1);
        }
        else if(tool == CursorTool.CutGrass)
        {
            TerrainUtility.SetGrassAmountFromCursor(actionPos.x, actionPos.z, c.cursorToolRadius, 0);
        }
        else if(tool == CursorTool.PickUpItem)
        {
            c.clearPathTool.Perform(actionPos, c.cursorToolRadius);
        }
        else if(tool == CursorTool.RemoveResource)
        {
            // On water with an item source, the removal centres on the source block's position
            // rather than the highlighted action position.
            if(c.highlightedTarget.IsWaterTarget() && c.highlightedTarget.itemSource != null)
            {
                c.removeResourceTool.Perform(c.highlightedTarget.itemSource.block.Position, c.cursorToolRadius);
            }
            else
            {
                c.removeResourceTool.Perform(c.highlightedTarget.actionPosition, c.cursorToolRadius);
            }
            // Marking the highlight stale and processing the metadata queue lets held repeats see
            // the changed world on the next frame.
            c.SetHighlightStale();
            bm.ProcessMetadataQueue();
        }
        else if(tool == CursorTool.RemoveBlock || tool == CursorTool.RemoveBlockFilter)
        {
            c.removeBlockTool.Perform(actionPos, c.cursorToolRadius);
            // Writes actionPos back into the highlighted target, so the target matches the spot
            // just cleared before the highlight is rebuilt.
            c.highlightedTarget.actionPosition = actionPos;
            // Deletion post-processing runs after the removal and before the highlight and
            // metadata refresh.
            GameManager.Instance.PostProcessDeletion();
            c.SetHighlightStale();
            c.SetCursorEntityAsIgnore();
            bm.ProcessMetadataQueue();
        }
        else if(tool == CursorTool.Move)
        {
            c.moveTool.Perform();
        }
        else if(tool == CursorTool.Cancel)
        {
            // Cancel does nothing but switch back to the Select tool.
            c.RevertToSelect();
        }
    }

    public override bool ShowsActionStatusBar()
    {
        // Every tool except Select shows the action status bar.
        return cursorTool != CursorTool.Select;
    }

    public override bool ShowsVerticalPlanner()
    {
        // The vertical planner is shown only for SelectBlock.
        return cursorTool == CursorTool.SelectBlock;
    }

    /// <summary>
    /// Appends alt actions to target.actionList without clearing it. Axis selection wins when
    /// allowed. PaintTerrain gets four fixed terrain types. Any other tool copies the actions that
    /// c reports for its tool id, and adds nothing if none are found.
    /// </summary>
    public override void LoadAltActions(AltActionSet<EntityId> target)
    {
        List<EntityId> actions = target.actionList;

        if (AllowsAxisSelection())
        {
            LoadAltAxisActions(target);
        }
        else if (cursorTool == CursorTool.PaintTerrain)
        {
            // The four terrain types are added in a fixed order, which becomes their order in the
            // alt action list.
            actions.Add(EntityId.FromTerrain(TerrainType.Grass));
            actions.Add(EntityId.FromTerrain(TerrainType.Sand));
            actions.Add(EntityId.FromTerrain(TerrainType.DarkGrass));
            actions.Add(EntityId.FromTerrain(TerrainType.Rock));
        }
        else if (c.CurrentAltActionSet(EntityId.FromCursorTool(cursorTool), out AltActionSet<EntityId> altActionSet))
        {
            foreach (EntityId action in altActionSet.actionList)
            {
                target.actionList.Add(action);
            }
        }
    }

    #endregion

    #region Subclass-specific implementations

    /// <summary>
    /// Only the PickUpOutputs behaviour needs an action structure under the target; every other
    /// target type passes.
    /// </summary>
    bool IsHighlightStructureRequirementMet(CursorTarget t)
    {
        switch(t.behaviorTargetType)
        {
            case TargetAction.PickUpOutputs:
                if(t.GetActionStructure() != null)
                {
                    return true;
                }
                return false;
            default:
                return true;
        }
    }

    /// <summary>
    /// Handles a click while targeting. With an agent selected, it either finishes the command at
    /// the current target or starts a drag that finishes on release. Otherwise the preview type
    /// picks a logic-link, sensor-offset or plain deselect outcome.
    /// </summary>
    void PerformTargetingAction(CursorAction action)
    {
        if (c.IsAgentSelected())
        {
            // Single-click preview types, and clicks made while already dragging toward another
            // target, finish the command right away.
            if (CustomCursor.IsSingleClickAction(action.derivedPreviewType))
            {
                c.EndTargetAtCurrent();
            }
            else if (c.targetDragDirection == TargetDragDirection.TargetingOther)
            {
                c.EndTargetAtCurrent();
            }
            else if (c.targetDragDirection == TargetDragDirection.None && this.invalidReason == InvalidReason.None)
            {
                if (action.derivedPreviewType == PreviewType.Move)
                {
                    // A Move command is not finished here; c waits for the release of the
                    // targeting action.
                    c.isListeningForTargetingActionUp = true;
                }
                else
                {
                    if (c.isAppendingToExistingCommands)
                    {
                        // When appending to existing commands, the click finishes at once instead
                        // of starting a new start-to-end drag.
                        c.EndTargetAtCurrent();
                    }
                    else
                    {
                        // In block-cursor select mode, clicking a building while its inventory
                        // panel is hidden opens that panel and gives it modal focus instead of
                        // starting a behaviour.
                        if (c.userInput.worldCursorMode == WorldCursorMode.BlockCursorSelect && c.highlightedTarget.building != null && !Menu.Instance.targetInventoryPanel.IsVisible())
                        {
                            Menu.Instance.targetInventoryPanel.LoadTarget(c.highlightedTarget.building);
                            Menu.Instance.targetInventoryPanel.SetModalFocus();
                        }
                        else
                        {
                            // Sets the start target now and flags c to assign the end target when
                            // the action is released.
                            c.SetBehaviorStartTarget(c.highlightedTarget);
                            c.assignEndTargetOnActionUp = true;
                        }
                    }
                }
            }
        }
        else if (action.derivedPreviewType == PreviewType.AddLogicLink)
        {
             // Adds a link. If the selection tool is editing an existing link, that link is moved
             // to the highlighted structure. Otherwise every selected entity's logic structure
             // links to it. Nothing happens unless both a selected logic structure and a
             // highlighted one exist.
             LogicStructure targetingStructure = c.selectedWorldEntities.GetAnyLogicStructure();
             LogicStructure highlightedStructure = c.highlightedTarget.GetLogicStructure();
             if (targetingStructure != null && highlightedStructure != null)
             {
                 LogicLink modifiedLink = c.selectionTool.logicLinkBeingModified;
                 if (modifiedLink != null)
                 {
                     if(modifiedLink.cachedTarget != null)
                     {
                         // The link is removed from its old target's parentLinks before being
                         // added to the new target, so it stays listed under one target only.
                         modifiedLink.cachedTarget.parentLinks.Remove(modifiedLink);
                     }
                     modifiedLink.cachedTarget = highlightedStructure;
                     highlightedStructure.parentLinks.Add(modifiedLink);
                     // The stored target id is refreshed only for links that have a target entity.
                     if(modifiedLink.HasTargetEntity())
                     {
                         modifiedLink.targetId = modifiedLink.cachedTarget.entity.GetTargetId();
                     }
                     
                     // A message type that is no longer valid for the new pair is replaced with
                     // the default for the two structures.
                     if(!modifiedLink.IsCurrentMessageValid())
                     {
                         modifiedLink.messageType = LogicStructure.DefaultLogicMessage(targetingStructure, highlightedStructure);
                     }
                     // Clearing the edited link ends edit mode, so the next AddLogicLink click
                     // creates new links instead of moving this one.
                     c.selectionTool.logicLinkBeingModified = null;
                     Menu.Instance.actionButtonPanel.ShowTarget(targetingStructure.entity);
                     SoundManager.PlayInterfaceSoundEffect(SoundEffectType.ConnectLogic);
                 }
                 else
                 {

                     foreach (WorldEntity ent in c.selectedWorldEntities.worldEntities)
                     {
                         // Selected entities without a logic structure are skipped by the
                         // null-conditional call, but the particle and panel steps still run for
                         // them.
                         ent.GetLogicStructure()?.LinkStructure(highlightedStructure);
                         // The zap always starts from targetingStructure, which is one structure
                         // for the whole selection, so N selected entities play N identical
                         // animations.
                         bm.AnimateZapParticles(targetingStructure.LogicLinkPosition().WorldVector, highlightedStructure.LogicLinkPosition().WorldVector, 0.1f);
                         Menu.Instance.actionButtonPanel.TestForDisplayRebuild(ent);
                     }
                     SoundManager.PlayInterfaceSoundEffect(SoundEffectType.ConnectLogic);
                 }
             }
        }
        else if(action.derivedPreviewType == PreviewType.RemoveLogicLink)
        {
            // Mirrors the add branch: each selected logic structure drops the highlighted
            // structure from its children, and the same per-entity particle and panel refresh
            // follows.
            LogicStructure targetingStructure = c.selectedWorldEntities.GetAnyLogicStructure();
            LogicStructure highlightedStructure = c.highlightedTarget.GetLogicStructure();
            if(targetingStructure != null && highlightedStructure != null)
            {
                foreach (WorldEntity ent in c.selectedWorldEntities.worldEntities)
                {
                    ent.GetLogicStructure()?.RemoveTargetFromChildren(highlightedStructure);
                    bm.AnimateZapParticles(targetingStructure.LogicLinkPosition().WorldVector, highlightedStructure.LogicLinkPosition().WorldVector, 0.1f);
                    Menu.Instance.actionButtonPanel.TestForDisplayRebuild(ent);
                }
                SoundManager.PlayInterfaceSoundEffect(SoundEffectType.DisconnectLogic);
            }

        }
        else if(action.derivedPreviewType == PreviewType.SelectSensorOffset)
        {
            // Offsets are set only when the structure returned for the selection is a sensor;
            // every sensor in the selection then gets the same offset from the highlighted action
            // position.
            LogicStructure targetingStructure = c.selectedWorldEntities.GetAnyLogicStructure();
            if(targetingStructure != null && targetingStructure.entity is SensorStructure)
            {
                foreach (WorldEntity ent in c.selectedWorldEntities.worldEntities)
                {
                    if (ent is SensorStructure sensor)
                    {
                        sensor.SetOffsetFromWorld(c.highlightedTarget.actionPosition);
                    }
                }
            }
            // Particles, sound and deselection happen even when no sensor was updated above.
            if (c.highlightedTarget.behaviorTarget != null)
            {
                bm.PlayTargetingParticles(c.highlightedTarget.behaviorTarget, 0f);
            }
            else
            {
                bm.PlayTargetingParticles(c.highlightedTarget.actionPosition);
            }
            SoundManager.PlayInterfaceSoundEffect(SoundEffectType.ConnectLogic);
            c.ClearSelection();
        }
        else if (action.derivedPreviewType == PreviewType.RemoveSensorOffset)
        {
            // Only the single structure returned by GetAnyLogicStructure is reset to a zero
            // offset. The selection is cleared only when that structure is a sensor.
            LogicStructure targetingStructure = c.selectedWorldEntities.GetAnyLogicStructure();
            if (targetingStructure != null)
            {
                if (targetingStructure.entity is SensorStructure sensor)
                {
                    sensor.SetOffset(GridPos.Zero);
                    SoundManager.PlayInterfaceSoundEffect(SoundEffectType.DisconnectLogic);
                    c.ClearSelection();
                }
            }
        }
        else
        {
            // Any other targeting preview type simply clears the selection.
            c.ClearSelection();
        }
    }

    /// <summary>
    /// Stores the height restriction on c before the terrain tool uses it, so later held frames
    /// read the same value. After the change it marks the cursor entity as ignored and flags the
    /// preview and tile highlights as stale.
    /// </summary>
    void CursorModifyTerrain(GridPos sourcePos, float heightRestriction, int moveDirection, int radius, CursorTool tool)
    {
        c.holdHeightRestriction = heightRestriction;
        c.terrainModificationTool.ClampOrFillTerrainToWorldHeight(sourcePos, c.holdHeightRestriction, moveDirection, radius, tool);
        c.SetCursorEntityAsIgnore();
        c.SetPreviewStale();
        c.SetTileHighlightsStale();
    }

    /// <summary>
    /// Return true if the cursor tool allows an action to be performed against the layer being tested.
    /// </summary>
    public override bool AllowLayerRaycasts(int testLayer)
    {
        // Move hands layer filtering entirely to the move tool, bypassing every rule below.
        if(cursorTool == CursorTool.Move)
        {
            bool result = c.moveTool.AllowLayerRaycasts(testLayer);
            return result;
        }
        switch (testLayer)
        {
            case Data.terrainLayer:
                // Block and column selection never hit the terrain layer; every other tool does.
                if (cursorTool == CursorTool.SelectBlock || cursorTool == CursorTool.SelectColumn)
                {
                    return false;
                }
                return true;
            case Data.interactorLayer:
                if(cursorTool == CursorTool.Select)
                {
                    // Only Select hits interactors. With an agent selected, interactors are
                    // skipped unless shift is held.
                    if (c.selectedAgent != null && !c.userInput.isShiftButtonDown)
                    {
                        return false;
                    }
                    return true;
                }
                return false;
            case Data.rockLayer:
                if (cursorTool == CursorTool.Select)
                {
                    // Select hits the rock layer only while the selection holds no behaviour
                    // agent.
                    return !c.selectedWorldEntities.containsBehaviorAgent;
                }
                else if(cursorTool == CursorTool.SelectBlock)
                {
                    // While SelectBlock drags a region, rock and path hits are turned off.
                    if(c.selectionTool.isDraggingRegion)
                    {
                        return false;
                    }
                    return true;
                }
                else if(cursorTool == CursorTool.SelectColumn)
                {
                    return false;
                }
                else if(cursorTool == CursorTool.PickUpItem || cursorTool == CursorTool.RemoveBlock || cursorTool == CursorTool.RemoveBlockFilter)
                {
                    return true;
                }
                
                return false;
            case Data.pathLayer:
                if(cursorTool == CursorTool.SelectBlock)
                {
                    if(c.selectionTool.isDraggingRegion)
                    {
                        return false;
                    }
                    return true;
                }
                else if(cursorTool == CursorTool.Select)
                {
                    return true;
                }
                return false;
            case Data.structureLayer:
                // The structure layer is hit by every tool except SelectBlock while it is dragging
                // a region.
                if(cursorTool == CursorTool.SelectBlock && c.selectionTool.isDraggingRegion)
                {
                    return false;
                }
                return true;
            case Data.overlayLayer:
                // The overlay layer behaves the other way round: it is hit only during a
                // SelectBlock region drag.
                if(cursorTool == CursorTool.SelectBlock && c.selectionTool.isDraggingRegion)
                {
                    return true;
                }
                return false;
            default:
                // Any layer without a case is never hit.
                return false;
        }
    }

    /// <summary>
    /// Adds an uneven-terrain check for Move on top of TileActionResult. A building that can float
    /// skips the check only at or below sea level: testPos.y equal to Data.seaLevel skips it, and
    /// one above runs it.
    /// </summary>
    public override InvalidReason PreviewTileActionResult(GridPos testPos)
    {
        if(cursorTool == CursorTool.Move)
        {
            if (!Building.CanFloatOnWater(MovedBuildingType()) || testPos.y > Data.seaLevel)
            {
                if (TileHighlightManager.SkipHighlightDueToUnevenFillState(testPos))
                {
                    return InvalidReason.UnevenTerrain;
                }
            }
        }
        // Reached by every tool, so the full tile check always runs after the Move pre-check.
        return TileActionResult(testPos);
    }

    public override InvalidReason TileActionResult(GridPos testPos)
    {
        if(cursorTool == CursorTool.Move)
        {
            // Move checks tiles against the type of the single moved building. Without one, every
            // tile is accepted.
            Building movedBuilding = MovedBuilding();
            if (movedBuilding != null)
            {
                return BlockValidator.BuildingTileValidityResult(testPos, movedBuilding.type);
            }
            else
            {
                return InvalidReason.None;
            }
        }
        else if(cursorTool == CursorTool.PickUpItem)
        {
            return InvalidReason.None;
        }
        else if(cursorTool == CursorTool.RemoveResource)
        {
            // The remove tools take the sub-tool's verdict first and consult the base check only
            // when the sub-tool reports None.
            InvalidReason res = c.removeResourceTool.TileActionResult(testPos);
            if(res != InvalidReason.None)
            {
                return res;
            }
            return base.TileActionResult(testPos);
        }
        else if(cursorTool == CursorTool.RemoveBlock || cursorTool == CursorTool.RemoveBlockFilter)
        {
            InvalidReason res = c.removeBlockTool.TileActionResult(testPos);
            if(res != InvalidReason.None)
            {
                return res;
            }
            return base.TileActionResult(testPos);
        }
        else
        {
            return base.TileActionResult(testPos);
        }
    }

    /// <summary>
    /// First handles tools whose validity does not depend on purchased terrain. All others must
    /// target purchased terrain before their own checks run. Ignore appears to mark a case with
    /// nothing to act on, while other reasons explain why the action cannot run.
    /// </summary>
    public override InvalidReason CalcValidityForAction()
    {
        CursorTarget highlightedTarget = c.highlightedTarget;
        switch (cursorTool)
        {
            case CursorTool.None:
                return InvalidReason.Ignore;
            case CursorTool.Select:
                if(derivedPreviewType == PreviewType.Harvest
                    || derivedPreviewType == PreviewType.Move
                    || derivedPreviewType == PreviewType.ItemDropoff
                    || derivedPreviewType == PreviewType.ItemPickup)
                {
                
                    // The four command previews are checked globally at the highlighted action
                    // position; other Select previews not listed fall through to None.
                    return BlockValidator.CalcValidityGlobal(highlightedTarget.actionPosition);
                }
                else if(derivedPreviewType == PreviewType.RevealTerrain)
                {
                    return InvalidReason.None;
                }
                else if(derivedPreviewType == PreviewType.SelectSensorOffset)
                {
                    return InvalidReason.None;
                }
                else if(derivedPreviewType == PreviewType.RemoveSensorOffset)
                {
                    return InvalidReason.None;
                }
                else if(derivedPreviewType == PreviewType.AddLogicLink || derivedPreviewType == PreviewType.RemoveLogicLink)
                {
                    // Link previews are ignored unless the highlight resolves to a logic
                    // structure.
                    if(highlightedTarget.GetLogicStructure() != null)
                    {
                        return InvalidReason.None;
                    }
                    else
                    {
                        return InvalidReason.Ignore;
                    }
                }
                return InvalidReason.None;
            case CursorTool.SelectBlock:
            case CursorTool.SelectColumn:
                // Block and column selection need an assigned highlighted target.
                if (highlightedTarget.isAssigned)
                {
                    return InvalidReason.None;
                }
                else
                {
                    return InvalidReason.Ignore;
                }
            case CursorTool.CameraLook:
                return InvalidReason.None;
            case CursorTool.Cancel:
                return InvalidReason.Ignore;
            default:
                break;
        }
        
        // From here on, each tool is rejected when the highlighted action position lies on terrain
        // not yet purchased.
        if(!TerrainManager.HasPurchased(highlightedTarget.actionPosition.x, highlightedTarget.actionPosition.z))
        {
            return InvalidReason.TerrainNotPurchasedYet;
        }

        if(cursorTool == CursorTool.PaintTerrain || cursorTool == CursorTool.GrowGrass || cursorTool == CursorTool.CutGrass || cursorTool == CursorTool.PaintAffinity)
        {
            // Paint and grass tools accept only terrain. An assigned non-terrain target gets an
            // explicit reason, and an empty highlight is ignored.
            if (highlightedTarget.IsTerrainTarget())
            {
                return InvalidReason.None;
            }
            else if(highlightedTarget.isAssigned)
            {
                return InvalidReason.TargetNotCompatibleWithAction;
            }
            else
            {
                return InvalidReason.Ignore;
            }
        }
        else if(cursorTool == CursorTool.Move)
        {
            return c.moveTool.TargetActionResult();
        }
        else if(cursorTool == CursorTool.PickUpItem)
        {
            return InvalidReason.None;
        }
        else if(cursorTool == CursorTool.RemoveResource)
        {
            return c.removeResourceTool.TargetActionResult(highlightedTarget);
        }
        else if(cursorTool == CursorTool.RemoveBlock || cursorTool == CursorTool.RemoveBlockFilter)
        {
            // Removal without an assigned target is ignored before the remove tool is asked.
            if (highlightedTarget.isAssigned)
            {
                return c.removeBlockTool.TargetActionResult();
            }
            else
            {
                return InvalidReason.Ignore;
            }
        }
        else if(cursorTool == CursorTool.BlockDown || cursorTool == CursorTool.BlockUp
            || cursorTool == CursorTool.SmoothDown || cursorTool == CursorTool.SmoothUp
            || cursorTool == CursorTool.FlattenDown || cursorTool == CursorTool.QuantizeTerrain
            || cursorTool == CursorTool.FlattenUp)
        {
            // Terrain tools refuse behaviour targets. They also need an action position where the
            // cursor allows terrain changes, and are ignored otherwise.
            if(highlightedTarget.behaviorTarget != null)
            {
                return InvalidReason.TargetNotCompatibleWithAction;
            }
            if(hasActionPos)
            {
                if(!CustomCursor.IsTerrainModificationAllowed(actionPos))
                {
                    return InvalidReason.Ignore;
                }
                return InvalidReason.None;
            }
            return InvalidReason.Ignore;
        }
        else if(cursorTool == CursorTool.Water)
        {
            // Water accepts any target except a behaviour target.
            if(highlightedTarget.behaviorTarget != null)
            {
                return InvalidReason.TargetNotCompatibleWithAction;
            }
            return InvalidReason.None;
        }
        // Tools with no branch here log a warning and are still treated as valid.
        Debug.LogWarning("No logic specified for calc tool result " + cursorTool.ToString());

        return InvalidReason.None;
    }

    /// <summary>
    /// Returns the single selected building while the move tool is active, otherwise null.
    /// </summary>
    /// <returns>The moved building.</returns>
    public Building MovedBuilding()
    {
        if(cursorTool == CursorTool.Move)
        {
            return c.selectedWorldEntities.SingleBuilding();
        }
        return null;
    }

    /// <summary>
    /// Returns the type of the single selected building while the move tool is active, otherwise BuildingType.None.
    /// </summary>
    /// <returns>The moved building type.</returns>
    public BuildingType MovedBuildingType()
    {
        if(cursorTool == CursorTool.Move)
        {
            Building building = c.selectedWorldEntities.SingleBuilding();
            if(building != null)
            {
                return building.type;
            }
        }
        return BuildingType.None;
    }

    /// <summary>
    /// Select updates the selection tool and then, when not over menus, picks the move preview for
    /// agent commands, the sensor offset preview or the neutral block-cursor preview. Other tools
    /// show their own preview: a clipboard, a radius cube or a neutral build preview.
    /// </summary>
    public override void UpdatePreviewDisplay()
    {
        if(cursorTool == CursorTool.Select)
        {
            c.selectionTool.UpdatePreviewDisplay();
            if (!c.isOverMenus)
            {
                if (c.IsAgentSelected())
                {
                    // selection tool will update target highlight position
                    if(derivedPreviewType == PreviewType.Move)
                    {
                        c.cursorPreview.SetMovePreview(true);
                    }
                    else
                    {
                        c.cursorPreview.SetMovePreview(false);
                    }
                }
                else if(c.displayedPreviewType == PreviewType.SelectSensorOffset)
                {
                    // For sensor offsets, the move preview is switched on only while no behaviour
                    // target is highlighted.
                    if(c.highlightedBehaviorTarget == null)
                    {
                        c.cursorPreview.SetMovePreview(true);
                    }
                }
                else
                {
                    // The neutral build preview follows actionPos only in block-cursor select
                    // mode.
                    if (c.userInput.worldCursorMode == WorldCursorMode.BlockCursorSelect)
                    {
                        c.cursorPreview.PositionBuildPreview(actionPos, PreviewMaterialType.Neutral);
                    }
                    
                }
            }
        }
        else if(cursorTool == CursorTool.SelectBlock || cursorTool == CursorTool.SelectColumn)
        {
            c.selectionTool.UpdatePreviewDisplay();
        }
        else if(cursorTool == CursorTool.Move)
        {
            if(c.moveTool.isMovingEntities)
            {
                // While carrying entities, the clipboard preview follows actionPos. Otherwise
                // hovering a path structure shows the move preview.
                c.moveTool.entityClipboard.UpdatePreviewDisplay(actionPos);
            }
            else if(c.highlightedTarget.pathStructure != null)
            {
                c.cursorPreview.SetMovePreview(true);
            }
        }
        else if(cursorTool == CursorTool.RemoveBlock || cursorTool == CursorTool.RemoveBlockFilter || cursorTool == CursorTool.PickUpItem)
        {
            // The cube is sized by the cursor radius, and its material changes with the overlay
            // state.
            c.cursorPreview.blockSelectionCube.DisplayWithRadius(actionPos, c.cursorToolRadius);
            MaterialManager.AssignToBlockSelect(c.cursorPreview.blockSelectionCube.GetComponent<MeshRenderer>(), Menu.Instance.IsInOverlayState());
        }
        else
        {
            // Every remaining tool shows a neutral build preview at actionPos.
            c.cursorPreview.PositionBuildPreview(actionPos, PreviewMaterialType.Neutral);
        }
    }

    /// <summary>
    /// Draws the per-frame highlights for the current tool. All of them use dynamic duration, so
    /// they are redrawn each frame rather than kept as static highlights.
    /// </summary>
    public override void DrawActionHighlights(TileHighlightManager hm)
    {
        PreviewDuration duration = PreviewDuration.Dynamic;
        if(cursorTool == CursorTool.Select)
        {
            // Once a behaviour start target exists, valid drop-off targets are shown. Hovering a
            // house tied to a base building also marks every house in that town network.
            if (c.behaviorStartTarget.isAssigned)
            {
                hm.HighlightValidDropoffTargets();
                if (c.highlightedTarget.building != null && c.highlightedTarget.building is House highlightedHouse && highlightedHouse.parentBaseBuilding != null)
                {
                    foreach (House ind in highlightedHouse.parentBaseBuilding.townNetwork.houses)
                    {
                        hm.SetSecondaryHighlight(ind, SecondaryHighlightType.ExistingLinkIndicator, duration);
                    }
                }
            }
            else if(!c.IsAssigningWorkerBehavior())
            {
                // Without a start target, plain highlights for the hovered target are drawn only
                // when no worker behaviour is being assigned.
                hm.DrawHighlightsForCursorTarget(c.highlightedTarget);
            }
            // While dragging a worker assignment toward another target, a house under the cursor
            // previews links to every house in its town network.
            if (c.IsAssigningWorkerBehavior() && c.targetDragDirection == TargetDragDirection.TargetingOther)
            {
                if(c.highlightedBehaviorTarget is House highlightedHouse && highlightedHouse.parentBaseBuilding != null)
                {
                    foreach (House ind in highlightedHouse.parentBaseBuilding.townNetwork.houses)
                    {
                        hm.SetSecondaryHighlight(ind, SecondaryHighlightType.LinkPreview, PreviewDuration.Dynamic);
                    }
                }
            }
        }
        else if(cursorTool == CursorTool.SmoothUp || cursorTool == CursorTool.SmoothDown)
        {
            // Two rings are drawn. The inner ring's diameter is 1 + 2r, and the outer uses minor =
            // minorSmoothAreaRadius + 2r with diameter 1 + 2·minor. With r = 2 the inner ring is 5
            // wide and minor is minorSmoothAreaRadius + 4.
            int radius = c.cursorToolRadius;
            int minor = Data.minorSmoothAreaRadius + (radius*2);
            hm.DrawCircularAreaOfEffect(actionPos, 1 + ((radius) * 2), true, duration);
            hm.DrawCircularAreaOfEffect(actionPos, 1 + ((minor) * 2), false, duration);

        }
        else if(cursorTool == CursorTool.BlockUp 
            || cursorTool == CursorTool.BlockDown 
            || cursorTool == CursorTool.SmoothDown
            || cursorTool == CursorTool.SmoothUp
            || cursorTool == CursorTool.QuantizeTerrain
            || cursorTool == CursorTool.FlattenUp
            || cursorTool == CursorTool.FlattenDown)
        {
            // Terrain tools queue terrain highlights and draw a circle and flat tiles at the
            // terrain tool's targetY, so the preview shows the height the change will reach.
            hm.QueueTerrainHighlights(c.cursorToolRadius);
            GridPos aoeCenter = actionPos.WithGridHeight(c.terrainModificationTool.targetY);
            // draw circle around target terrain level
            float diameter = 1f + (c.cursorToolRadius * 2f);
            // The diameter is 1 + 2r, so a radius of 3 draws a circle 7 tiles across, centred on
            // the action column.
            hm.DrawAreaOfEffect(aoeCenter, diameter, true, duration);
            hm.DrawFlatPreviewTiles(aoeCenter, c.cursorToolRadius, HighlightType.Default);
        }
        else if(cursorTool == CursorTool.Move)
        {
            // A single moved building previews its own placement rules. A mixed selection instead
            // checks for markets, mines and houses, and uses the Lodge type to stand for houses.
            if(c.selectedWorldEntities.SingleBuilding() != null)
            {
                hm.DrawDynamicHighlightsForPlaceBuilding(c.selectedWorldEntities.SingleBuilding().type);
            }
            else
            {
                // draw highlights for existing buildings that are moved
                if(c.selectedWorldEntities.ContainsMatch(CursorTargetGroup.IsMarket))
                {
                    hm.DrawDynamicHighlightsForPlaceBuilding(BuildingType.Market);
                }
                if(c.selectedWorldEntities.ContainsMatch(CursorTargetGroup.IsMine))
                {
                    hm.DrawDynamicHighlightsForPlaceBuilding(BuildingType.Mine);
                }
                if(c.selectedWorldEntities.ContainsMatch(CursorTargetGroup.IsHouse))
                {
                    hm.DrawDynamicHighlightsForPlaceBuilding(BuildingType.Lodge);
                }
            }
        }
        else if(cursorTool == CursorTool.PaintTerrain || cursorTool == CursorTool.PaintAffinity || cursorTool == CursorTool.CutGrass || cursorTool == CursorTool.GrowGrass)
        {
            hm.QueueTerrainHighlights(c.cursorToolRadius);
        }
        else if(cursorTool == CursorTool.RemoveResource)
        {
            // Resource removal draws the radius circle at actionPos. Positions at or above
            // Data.overlayAboveHeight highlight overlay tiles, and lower ones highlight terrain.
            GridPos aoeCenter = actionPos;
            float diameter = 1f + (c.cursorToolRadius * 2f);
            hm.DrawAreaOfEffect(aoeCenter, diameter, true, duration);
            if(actionPos.y >= Data.overlayAboveHeight)
            {
                hm.DrawOverlayTiles(actionPos, c.cursorToolRadius);
            }
            else
            {
                hm.QueueTerrainHighlights(c.cursorToolRadius);
            }
        }
    }

    public override void CalcPotentialLinks()
    {
        if(cursorTool == CursorTool.Move)
        {
            // Only Move computes potential links; other tools leave them untouched.
            c.moveTool.CalcPotentialCursorLinks();
        }
    }

    public override void CalcStaticAreasOfEffect(TileHighlightManager hm)
    {
        if(cursorTool == CursorTool.Move)
        {
            // Static areas for a move cover the moved building's type, plus the area of the first
            // fishing boat found in the selection.
            BuildingType buildingType = MovedBuildingType();
            if(buildingType != BuildingType.None)
            {
                hm.DrawStaticHighlightsForPlaceBuilding(buildingType);
            }
            foreach(WorldEntity ent in c.selectedWorldEntities.worldEntities)
            {
                if(ent is ItemAgent agent && agent.type == ItemType.FishingBoat)
                {
                    hm.CalcStaticAreasOfEffect(agent.type);
                    // The loop stops at the first fishing boat, so several boats add only one set
                    // of static areas.
                    break;
                }
            }
        }
        else if(cursorTool == CursorTool.PaintAffinity)
        {
            // Affinity painting flags static highlights for the affinity type currently chosen on
            // the paint affinity tool.
            TileHighlightManager.Instance.StaticFlagAffinity(c.paintAffinityTool.affinityType);
        }
    }

    public override string ToString()
    {
        return "Cursor Tool " + cursorTool.ToString();
    }

    /// <summary>
    /// Handles one escape press, applying the first matching case. It returns false only when
    /// Select has nothing selected and no overlay is showing; unmatched cases defer to the base
    /// class.
    /// </summary>
    public override bool Escape()
    {
        bool wasSuccess = true;
        // The selected logic target is cleared on every escape, before any branch and even when
        // the base class handles the rest.
        c.selectionTool.selectedLogicTarget = null;
        if(this.cursorTool == CursorTool.Select && Menu.Instance.OverlayState() > 0)
        {
            // In an overlay, the first escape reverts a selection and a second one with nothing
            // selected closes the overlay.
            if (c.selectedWorldEntities.isAssigned)
            {
                c.RevertToSelect();
            }
            else
            {
                Menu.Instance.SetTargetOverlayState(StructureOverlayLayer.None);
            }
        }
        else if(c.selectionTool.isDraggingRegion)
        {
            c.selectionTool.CancelDragSelection();
        }
        else if(c.selectionTool.isBlockOrColumnMode 
            && (c.selectionTool.isDraggingRegion || c.selectionTool.isGroupBoundsActive))
        {
            c.selectionTool.CancelDragSelection();
        }
        else if((cursorTool == CursorTool.Move) && c.moveTool.isMovingEntities)
        {
            // During a move, escape drops the carried entities but keeps the Move tool.
            c.moveTool.ResetMoveAction();
        }
        else if(this.cursorTool == CursorTool.Select && !c.selectedWorldEntities.isAssigned)
        {
            wasSuccess = false;
        }
        else
        {
            return base.Escape();
        }
        return wasSuccess;
    }

    public override bool IsTargeting()
    {
        // Only Select can be targeting, and only while an agent or any logic structure is
        // selected.
        if(cursorTool == CursorTool.Select)
        {
            if(c.IsAgentSelected())
            {
                return true;
            }
            else if(c.selectedWorldEntities.GetAnyLogicStructure() != null)
            {
                return true;
            }
        }
        return false;
    }

    public override bool HighlightWaterTiles()
    {
        if(cursorTool == CursorTool.Move)
        {
            // The single selected entity is tried first as a building and then as a structure; any
            // other selection highlights no water.
            if(c.selectedWorldEntities.TryGetSingleEntity(out Building building))
            {
                return Building.CanConnectToWater(building.type);
            }
            if(c.selectedWorldEntities.TryGetSingleEntity(out Structure structure))
            {
                return Structure.CanConnectToWater(structure.type);
            }
        }
        return false;
    }

    public override bool TryPipetteOverride()
    {
        // With affinity painting, the pipette picks up the affinity under the cursor and marks the
        // status bar and static highlights stale. Other tools use the base pipette.
        if(cursorTool == CursorTool.PaintAffinity)
        {
            c.paintAffinityTool.PipetteCurrent();
            Menu.Instance.buildActionPanel.actionStatusBar.isStale = true;
            TileHighlightManager.Instance.areStaticHighlightsStale = true;
            return true;
        }
        return base.TryPipetteOverride();
    }

    public override Sprite IconSprite()
    {
        if (cursorTool == CursorTool.PaintAffinity)
        {
            ItemType type = c.paintAffinityTool.affinityType;
            // ItemType.None means no affinity is set, so the icon falls back to the
            // remove-resource icon.
            if (type == ItemType.None)
            {
                return IconManager.Instance.actionRemoveResource;
            }
            else
            {
                return IconManager.SpriteForNaturalResource(c.paintAffinityTool.affinityType);
            }
        }
        return base.IconSprite();
    }

    public override HighlightType HighlightTypeForPosition(GridPos p)
    {
        // The glowing upgrade applies only where the base result is Default, so stronger highlight
        // types from the base class are never replaced.
        var res = base.HighlightTypeForPosition(p);
        if(res == HighlightType.Default && cursorTool == CursorTool.RemoveResource && c.removeResourceTool.IsHighlightedPosition(p))
        {
            return HighlightType.Glowing;
        }
        return res;
    }

    /// <summary>
    /// Runs the base flagging, then also flags the move clipboard at actionPos as an active
    /// preview.
    /// </summary>
    public override void FlagActivePreviewNodes()
    {
        base.FlagActivePreviewNodes();
        if(cursorTool == CursorTool.Move)
        {
            c.moveTool.entityClipboard.FlagClipboardAsActivePreview(actionPos);
        }
    }

    /// <summary>
    /// Chooses which face of a hit structure the action offsets toward. It reads the tool from
    /// CustomCursor.Instance rather than this action's cursorTool. Removal and pickup keep the top
    /// face only when a path sits on the block above. SelectBlock never offsets, SelectColumn keeps
    /// the top face, and Move uses the base rule.
    /// </summary>
    public override int ActionOffsetForCursorHitStructure(Structure s, int cursorHitDir)
    {
        if(CustomCursor.Instance.cursorTool == CursorTool.RemoveBlock || CustomCursor.Instance.cursorTool == CursorTool.RemoveBlockFilter || CustomCursor.Instance.cursorTool == CursorTool.PickUpItem)
        {
            if(cursorHitDir == Data.pos_top)
            {
                Block above = BlockManager.Instance.GetBlock(s.block.Position.Up);
                if(above != null && above.pathStructure != null)
                {
                    return cursorHitDir;
                }
            }
        }
        else if(CustomCursor.Instance.cursorTool == CursorTool.SelectBlock)
        {
            return -1;
        }
        else if(CustomCursor.Instance.cursorTool == CursorTool.SelectColumn)
        {
            if(cursorHitDir == Data.pos_top)
            {
                return cursorHitDir;
            }
        }
        else if(CustomCursor.Instance.cursorTool == CursorTool.Move)
        {
            return base.ActionOffsetForCursorHitStructure(s, cursorHitDir);
        }
        else if(CustomCursor.Instance.IsDraggingToTarget())
        {
            // While dragging to a target with an agent selected, a fully filled structure is
            // always aimed at from the top.
            if(CustomCursor.Instance.IsAgentSelected() && s.def.fillState == GroundFillState.Full)
            {
                return Data.pos_top;
            }
            return -1;
        }
        else if(CustomCursor.Instance.cursorTool == CursorTool.Select)
        {
            if(CustomCursor.Instance.IsAgentSelected() && s.def.fillState == GroundFillState.Full)
            {
                return Data.pos_top;
            }
            else if(CustomCursor.Instance.displayedPreviewType == PreviewType.SelectSensorOffset)
            {
                return base.ActionOffsetForCursorHitStructure(s, cursorHitDir);
            }
            else if(CustomCursor.Instance.userInput.worldCursorMode == WorldCursorMode.BlockCursorSelect && !CustomCursor.Instance.userInput.isInGridNavigationMode && cursorHitDir == Data.pos_top)
            {
                Block above = BlockManager.Instance.GetBlock(s.block.Position.Up);
                if(above != null && above.pathStructure != null)
                {
                    return cursorHitDir;
                }
            }
        }
        // Every case not matched above returns -1.
        return -1;
    }

    /// <summary>
    /// For Select, problem messages come first in this order: a farm tile with no crop, a
    /// water-linkable building with no linked water, then a farm, forester or mine with no linked
    /// item sources. Messages for harvest, pickup and drop-off commands follow. Anything else uses
    /// the base message.
    /// </summary>
    public override string HighlightMessage()
    {
        CursorTarget ct = CustomCursor.Instance.highlightedTarget;
        if(cursorTool == CursorTool.Select)
        {
            if(ct.structure != null && ct.structure.type == StructureType.FarmTile && ct.itemSource == null)
            {
                return TextDisplay.Text("HighlightMessageNoCropPlanted");
            }
            // A missing water-position list and an empty one are treated the same.
            if(ct.building != null && ct.building.def.canLinkToWater && (ct.building.linkedWaterPositions == null || ct.building.linkedWaterPositions.Count == 0))
            {
                return TextDisplay.Text("HighlightMessageNoNearbyResource");
            }
            if(ct.building != null && (ct.building.type == BuildingType.Farm || ct.building.type == BuildingType.Forester || ct.building.type == BuildingType.Mine))
            {
                if(ct.building.linkedItemSources.childEntities.Count == 0)
                {
                    return TextDisplay.Text("HighlightMessageNoNearbyResource");
                }
            }
            PreviewType displayedPreviewType = c.displayedPreviewType;
            PreviewType highlightActionType = c.highlightedTarget.actionIconAction;
            TargetData startTarget = c.actualStartTarget;
            TargetData endTarget = c.actualEndTarget;
            TargetDragDirection dragDir = c.targetDragDirection;
            if(displayedPreviewType == PreviewType.Harvest)
            {
                // Before the drag reaches another target, a harvest shows delivery of the start
                // target's item; afterwards it names the end target as well.
                if(dragDir != TargetDragDirection.TargetingOther)
                {
                    return TextDisplay.FormattedString("FormattedDeliverItem", TextDisplay.LabelForItem(startTarget.specifiedItem));
                }
                else
                {
                    return TextDisplay.FormattedString("FormattedBringItemToTarget", TextDisplay.LabelForItem(startTarget.specifiedItem), endTarget.DisplayString());
                }
            }
            if(highlightActionType == PreviewType.ItemPickup)
            {
                ItemType type = ct.actionIconItem;
                // Pickup names the item when the highlight specifies one; otherwise it says
                // everything will be delivered.
                if(type != ItemType.None)
                {
                    return string.Format("{0}: {1}", TextDisplay.LabelForTargetAction(TargetAction.PickUpOutputs), TextDisplay.LabelForItem(type));
                }
                else
                {
                    return TextDisplay.Text("DeliverEverything");
                }
            }
            if(highlightActionType == PreviewType.ItemDropoff)
            {
                ItemType type = endTarget.specifiedItem;
                // Drop-off names the end target's item when one is set; otherwise it names the
                // target that receives everything.
                if(type != ItemType.None)
                {
                    return string.Format("{0}: {1}", TextDisplay.LabelForTargetAction(TargetAction.DropOffHeldItems), TextDisplay.LabelForItem(type));
                }
                else
                {
                    return TextDisplay.FormattedString("FormattedDropOffEverythingToTarget", endTarget.DisplayString());
                }
            }
        }
        return base.HighlightMessage();
    }

    public override bool AllowsAxisSelection()
    {
        // Axis selection is offered only by SelectBlock, and only with no overlay showing.
        return cursorTool == CursorTool.SelectBlock && Menu.Instance.OverlayState() == StructureOverlayLayer.None;
    }

    public override GridPos ActionPosFromTerrainHit(int x, int z, float worldY)
    {
        if(CustomCursor.Instance.cursorTool == CursorTool.BlockDown || CustomCursor.Instance.cursorTool == CursorTool.BlockUp 
            || CustomCursor.Instance.cursorTool == CursorTool.SmoothDown || CustomCursor.Instance.cursorTool == CursorTool.SmoothUp
            || CustomCursor.Instance.cursorTool == CursorTool.SelectBlock || CustomCursor.Instance.cursorTool == CursorTool.SelectColumn)
        {
            // For these tools the Y comes from the cursor hit height at two rows per unit, rounded
            // down, rather than from worldY. A hit at y = 3.7 gives 7, and y = -0.2 gives -1.
            return new GridPos(x, Mathf.FloorToInt(CustomCursor.Instance.cursorHitVector.y/ 0.5f), z);
        }
        else if(CustomCursor.Instance.cursorTool == CursorTool.Move)
        {
            // Move lets the move tool decide the action position from the column alone.
            return c.moveTool.ActionPosFromTerrainHit(x, z);
        }
        else
        {
            return base.ActionPosFromTerrainHit(x, z, worldY);
        }
    }

    public override bool IsMouseClickMenuDismiss()
    {
        // Clicks while adding or removing logic links, or while assigning a worker behaviour, do
        // not dismiss open menus.
        if(derivedPreviewType == PreviewType.AddLogicLink || derivedPreviewType == PreviewType.RemoveLogicLink)
        {
            return false;
        }
        if(c.IsAssigningWorkerBehavior())
        {
            return false;
        }
        return base.IsMouseClickMenuDismiss();
    }

    public override bool ShouldIgnore(CursorTarget t)
    {
        // As the secondary action, this skips any action position with no block or whose block
        // holds no game entity. As the primary action, it uses only the base rule.
        if(c.secondaryAction == this)
        {
            if(!BlockManager.TryGetBlock(actionPos, out Block thisBlock) || thisBlock.AnyGameEntity() == null)
            {
                return true;
            }
        }
        return base.ShouldIgnore(t);
    }

    public override bool IsInBasicSelectionMode()
    {
        return cursorTool == CursorTool.Select;
    }

    public override bool ShowsSelectionGrid()
    {
        if(cursorTool == CursorTool.SelectBlock)
        {
            // SelectBlock always shows the selection grid; other tools defer to the base class.
            return true;
        }
        return base.ShowsSelectionGrid();
    }

    public override bool ShouldEnableSelectionGridCollider()
    {
        // The grid collider is enabled only while SelectBlock is dragging a region, the same time
        // when the overlay layer becomes hittable in AllowLayerRaycasts.
        return cursorTool == CursorTool.SelectBlock && c.selectionTool.isDraggingRegion;
    }

    #endregion
}
