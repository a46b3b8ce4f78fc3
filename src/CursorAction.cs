/*
 * Base behaviour shared by cursor actions. It holds per-highlight derived state: preview type,
 * selection result, invalid reason, build cost, extra structures to place and an action position.
 * Derived actions override its virtual hooks to supply their own results. When the highlight
 * changes, OnHighlightChanged runs a fixed chain: load state, compute links, compute additional
 * structures, total the cost, flag preview nodes, pass the structures to BlockValidator, then
 * finalize. The action position is computed separately from a CursorTarget, and Perform creates
 * the queued additional structures and then empties the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CursorAction {
    public bool isSpecifiedPathMode;
    public PreviewType derivedPreviewType;
    public SelectionResult selectionResult;
    public InvalidReason invalidReason;
    /// <summary>
    /// Emptied and rebuilt by CalcTotalBuildCost on every highlight change, so it reflects only the
    /// current preview.
    /// </summary>
    public ItemList totalBuildCost;
    public List<AdditionalStructure> additionalStructures;
    /// <summary>
    /// Guards actionPos: actionPos keeps its last value when a target becomes unassigned, so
    /// readers such as GetActionBlock must check this flag first.
    /// </summary>
    public bool hasActionPos = false;
    public GridPos actionPos;
    public bool forcePaste = false;
    public bool isTargetingAction = false;

    /// <summary>
    /// Static shortcuts to the shared cursor and block manager singletons used throughout the hooks
    /// below.
    /// </summary>
    protected static CustomCursor c => CustomCursor.Instance;
    protected static BlockManager bm => BlockManager.Instance;

    /// <summary>
    /// Init must run before any clear, because DerivedDataClear calls Clear on the list and the
    /// cost, which would throw on null.
    /// </summary>
    public CursorAction() {
        Init();
    }

    protected void Init() {
        totalBuildCost = new ItemList();
        additionalStructures = new List<AdditionalStructure>();
    }

    public virtual EntityId Value() {
        return EntityId.None;
    }

    /// <summary>
    /// Resets mode flags and derived data; forcePaste is reset separately in Unassign, so clearing
    /// alone keeps it.
    /// </summary>
    protected virtual void InternalClear() {
        isSpecifiedPathMode = false;
        isTargetingAction = false;
        DerivedDataClear();
    }

    public void DerivedDataClear() {
        selectionResult = SelectionResult.None;
        derivedPreviewType = PreviewType.None;
        additionalStructures.Clear();
        totalBuildCost.Clear();
    }

    public virtual void CalcAdditionalStructures() { }

    public virtual void FlagActivePreviewNodes() {
        foreach (AdditionalStructure addStr in additionalStructures) {
            NavManager.AddActivePreview(addStr.position);
        }
    }

    /// <summary>
    /// This method never sets isValid to true, so an entry that is already invalid stays invalid.
    /// </summary>
    public void CalcAdditionalStructureValidity() {
        foreach (AdditionalStructure addStr in additionalStructures) {
            Block b = BlockManager.Instance.GetBlock(addStr.position);
            // When no block exists at the position, the occupancy checks are skipped, but the
            // BlockValidator check below still runs.
            if (b != null) {
                // The category of the default definition decides what conflicts. Overlays clash
                // with an existing overlay, paths with an existing path, and every other category
                // with a scaffold-blocking entity.
                StructureCategory levelCategory = Data.GetStructureDefDefault(addStr.structureType).category;
                if (levelCategory == StructureCategory.Overlay) {
                    if (b.overlayStructure != null) {
                        addStr.isValid = false;
                    }
                } else if (levelCategory == StructureCategory.Path) {
                    if (b.pathStructure != null) {
                        addStr.isValid = false;
                    }
                } else {
                    if (b.HasScaffoldBlockingEntity()) {
                        addStr.isValid = false;
                    }
                }
            }
            // Entries already rejected by the occupancy checks skip the more general validator
            // test.
            if (addStr.isValid) {
                if (BlockValidator.BuildOnOccupiedNodeResult(addStr.structureType, addStr.position) != InvalidReason.None) {
                    addStr.isValid = false;
                }
            }
        }
    }

    public virtual void LoadCurrentState() { }

    protected virtual void PerformCalcTotalBuildCost() { }

    public virtual void Unassign() {
        forcePaste = false;
        InternalClear();
    }

    /// <summary>
    /// The cost stays empty while crafting costs are uninitialized or in creative mode. Planner
    /// items count only with a DefaultValid or Replace layer result. Without the planner, the
    /// subclass hook adds its own cost. Additional structures are added in either case.
    /// </summary>
    public void CalcTotalBuildCost() {
        // Cleared first so that repeated calls do not accumulate cost.
        totalBuildCost.Clear();
        if (!Crafting.AreCostsInitialized) { return; }
        if (GameManager.Instance.creativeMode) { return; }

        if (c.IsUsingPathPlannerArray()) {
            foreach (PathPlannerItem item in CustomCursor.Instance.pathPlannerItems) {
                if (item.layerResult == StructureLayerResult.DefaultValid || item.layerResult == StructureLayerResult.Replace) {
                    totalBuildCost.AddList(Crafting.GetCachedStructureCost(item.type));
                }
            }
        } else {
            PerformCalcTotalBuildCost();
        }

        foreach (AdditionalStructure addStr in additionalStructures) {
            totalBuildCost.AddList(Crafting.GetCachedStructureCost(addStr.structureType));
        }
    }

    public virtual string GetHeader() {
        return TextDisplay.LabelForEntity(Value());
    }

    public virtual string AltCursorLabel() {
        return null;
    }

    public virtual string Label() {
        return TextDisplay.LabelForEntity(Value());
    }

    public void CalcPreviewType() {
        derivedPreviewType = BasePreviewType();
    }

    protected virtual PreviewType BasePreviewType() {
        return PreviewType.None;
    }

    /// <summary>
    /// hasActionPos is reset before the check, so an unassigned target leaves no usable position
    /// even though actionPos keeps its old value.
    /// </summary>
    public void CalcPrimaryActionPos(CursorTarget target) {
        hasActionPos = false;
        if (target.isAssigned) {
            hasActionPos = true;
            PerformCalcPrimaryActionPos(target);
        }
    }

    public void CalcSecondaryActionPos(CursorTarget highlighted) {
        hasActionPos = false;
        if (highlighted.isAssigned) {
            hasActionPos = true;
            PerformCalcSecondaryActionPos(highlighted);
        }
    }

    protected virtual void PerformCalcPrimaryActionPos(CursorTarget target) {
        // Height-sized actions with a nonzero radius offset the target by the cursor tool radius
        // on the second grid coordinate; a zero radius uses the target unchanged.
        if (IsCursorSizeHeight() && c.cursorToolRadius != 0) {
            actionPos = target.actionPosition.Offset(new GridPos(0, c.cursorToolRadius, 0));
        } else {
            actionPos = target.actionPosition;
        }
    }

    protected virtual void PerformCalcSecondaryActionPos(CursorTarget highlighted) {
        // Falls back to the raw hit position when no block exists at the action position.
        if (highlighted.GetActionBlock() != null) {
            actionPos = highlighted.actionPosition;
        } else {
            actionPos = highlighted.hitPos;
        }
    }

    public Block GetActionBlock() {
        if (!hasActionPos) { return null; }
        return BlockManager.Instance.GetBlock(actionPos);
    }

    /// <summary>
    /// Ignore counts as valid here, just like None.
    /// </summary>
    public bool IsInvalid() {
        return invalidReason != InvalidReason.None && invalidReason != InvalidReason.Ignore;
    }

    public virtual bool IsAffectedByCursorSize() {
        return false;
    }

    /// <summary>
    /// Performs the action, then marks the cursor entity as ignored; OnActionHold repeats the same
    /// pair on each call.
    /// </summary>
    public virtual void OnActionDown() {
        c.PerformCursorAction(this);
        c.SetCursorEntityAsIgnore();
    }

    public virtual void OnActionHold() {
        c.PerformCursorAction(this);
        c.SetCursorEntityAsIgnore();
    }

    public virtual void OnActionRelease() { }

    /// <summary>
    /// The order matters. The cost needs the additional structures, and preview flagging and
    /// validator loading need the final list. FinalizeState runs last, so subclasses see the
    /// complete state.
    /// </summary>
    public void OnHighlightChanged() {
        LoadCurrentState();
        CalcPotentialLinks();
        CalcAdditionalStructures();
        CalcTotalBuildCost();

        FlagActivePreviewNodes();
        // now that all append structures are known, calculate their build results
        BlockValidator.LoadPlacementData(additionalStructures.ConvertAll(a => new BlockValidator.AdditionalStructure(a.structureType, a.position, a.facingDir)));
        FinalizeState();
    }

    protected virtual void FinalizeState() { }

    /// <summary>
    /// Turns one step either way. The derived placement direction is overwritten to match the new
    /// cursor direction before the preview refreshes.
    /// </summary>
    public virtual void RotateCursor(bool reverse) {
        if (reverse) {
            c.cursorDir = GridData.Rotate(c.cursorDir, -1);
        } else {
            c.cursorDir = GridData.Rotate(c.cursorDir, 1);
        }
        c.derivedPlacementDir = c.cursorDir;
        c.TriggerPreviewRefresh();
    }

    /// <summary>
    /// Each queued structure is created as a secondary structure. Rail stops take the stored access
    /// type through ChangeValue and pipe transmitters through ConfigureAccessFromFlags; other types
    /// get no access setup. The list is then cleared, so a second call creates nothing.
    /// </summary>
    public virtual void Perform() {
        foreach (AdditionalStructure addStr in additionalStructures) {
            Structure newStructure = BlockManager.Instance.CreateSecondaryStructure(addStr.structureType, addStr.position, addStr.facingDir);
            RailStop exitPath = newStructure as RailStop;
            if (exitPath != null) {
                exitPath.accessType.ChangeValue(addStr.accessType);
            } else {
                PipeTransmitterStructure pipeTrans = newStructure as PipeTransmitterStructure;
                if (pipeTrans != null) {
                    pipeTrans.ConfigureAccessFromFlags(addStr.accessType, true);
                }
            }
        }
        additionalStructures.Clear();
    }

    public virtual Sprite IconSprite() {
        return IconManager.SpriteForEntity(Value());
    }

    public virtual bool ShowsActionStatusBar() {
        return true;
    }

    public virtual bool ShowsVerticalPlanner() {
        return false;
    }

    public virtual void LoadAltActions(AltActionSet<EntityId> target) {
        
    }

    /// <summary>
    /// Appends the three axis-plane actions in the order XZ, XY, YZ to the existing action list
    /// without clearing it.
    /// </summary>
    protected void LoadAltAxisActions(AltActionSet<EntityId> target) {
        List<EntityId> actions = target.actionList;
        actions.Add(EntityId.FromPlayerAction(PlayerActionMode.SetAxisXZ));
        actions.Add(EntityId.FromPlayerAction(PlayerActionMode.SetAxisXY));
        actions.Add(EntityId.FromPlayerAction(PlayerActionMode.SetAxisYZ));
    }

    /// <summary>
    /// By default only layers 0 and 9 are accepted for raycasts.
    /// </summary>
    public virtual bool AllowLayerRaycasts(int testLayer) {
        switch (testLayer) {
            case 0:
            case 9:
                return true;
            default:
                return false;
        }
    }

    public virtual InvalidReason CalcValidityForAction() {
        return TileActionResult(actionPos);
    }

    public virtual InvalidReason PreviewTileActionResult(GridPos testPos) {
        return TileActionResult(testPos);
    }

    /// <summary>
    /// Both the action check and the preview check route through here, so overriding this one
    /// method changes both unless they are overridden themselves.
    /// </summary>
    public virtual InvalidReason TileActionResult(GridPos testPos) {
        return BlockValidator.CalcValidityGlobal(testPos);
    }

    public virtual void UpdatePreviewDisplay() {
        c.cursorPreview.SetMovePreview(true);
    }

    public virtual void DrawActionHighlights(TileHighlightManager hm) {
        
    }

    public virtual void CalcPotentialLinks() { }

    public virtual void CalcStaticAreasOfEffect(TileHighlightManager hm) {
        
    }

    public virtual StructureOverlayLayer RequiredOverlayLayer() {
        return StructureOverlayLayer.None;
    }

    /// <summary>
    /// A requirement of None accepts any layer; otherwise the tested layer must match exactly.
    /// </summary>
    public virtual bool IsOverlayLayerCompatible(StructureOverlayLayer testLayer) {
        StructureOverlayLayer required = RequiredOverlayLayer();
        return required == StructureOverlayLayer.None || testLayer == required;
    }

    /// <summary>
    /// Returning true reports that the escape was handled after switching the cursor back to
    /// selection.
    /// </summary>
    public virtual bool Escape() {
        c.RevertToSelect();
        return true;
    }

    public virtual bool ClearIgnoreOnRelease() {
        return true;
    }

    public virtual bool IsTargeting() {
        return false;
    }

    public virtual bool ShowTerrainSelection() {
        return false;
    }

    public virtual bool HighlightWaterTiles() {
        return false;
    }

    public virtual bool TryPipetteOverride() {
        return false;
    }

    /// <summary>
    /// Any reason other than None, including Ignore, yields no highlight, unlike IsInvalid, which
    /// treats Ignore as valid.
    /// </summary>
    public virtual HighlightType HighlightTypeForPosition(GridPos p) {
        if (PreviewTileActionResult(p) == InvalidReason.None) {
            return HighlightType.Default;
        } else {
            return HighlightType.None;
        }
    }

    /// <summary>
    /// Places the action at the terrain's minimum block height for that column.
    /// </summary>
    public virtual GridPos ActionPosFromTerrainHit(int x, int z, float worldY) {
        int localY = TerrainManager.MinBlockYForGlobalCoord(x, z);
        return new GridPos(x, localY, z);
    }

    public virtual bool TreatBuildingsAsBlocks() {
        return false;
    }

    /// <summary>
    /// Returns 8 only when the hit direction is 8 and the structure's top has a nav path type other
    /// than None; otherwise it returns -1.
    /// </summary>
    public virtual int ActionOffsetForCursorHitStructure(Structure s, int cursorHitDir) {
        if (cursorHitDir == 8 && Structure.PathTypeForStructureTop(s.type) != NavPathType.None) {
            return 8;
        } else {
            return -1;
        }
    }

    public virtual string HighlightMessage() {
        return null;
    }

    public virtual bool AllowsAxisSelection() {
        return false;
    }

    public virtual void OnHelpPressed() {
        Menu.Instance.guideMenu.Show();
    }

    public virtual bool IsMouseClickMenuDismiss() {
        return true;
    }
    public virtual bool ShouldIgnore(CursorTarget t) { return false; }
    public virtual bool ShouldShowHighlightPanel() { return true; }
    public virtual bool IsCursorSizeHeight() { return false;  }
    public virtual bool UsesCursorRadius() { return false; }
    public virtual bool IsInBasicSelectionMode() { return false; }
    public virtual bool ShowsSelectionGrid() { return false; }
    public virtual bool ShouldClampStaticHighlightsToSeaLevel() { return false; }
    public virtual bool ShouldEnableSelectionGridCollider() { return false;  }
}
