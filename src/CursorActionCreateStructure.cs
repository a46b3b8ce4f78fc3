/*
 * Drives the cursor tool that places structures. Assign selects a structure type after clearing
 * the previous state; each update then runs LoadCurrentState, which resolves the drag axes and
 * fills either the shared pathPlannerItems list (through the pipe, grid or world planner) or the
 * single reused planner item. The result is recorded in isUsingPlannerArray, which validity,
 * finalize, preview, perform and preview-node flagging all branch on, so LoadCurrentState must run
 * first for them to see the current position. Dragging is a small state machine on
 * primaryDragDirection and secondaryDragDirection: OnActionDown sets Origin for draggable path
 * types, CalcStructureDragDirection picks axes while the button is held, and OnActionRelease or
 * Escape returns both to None.
 */
using System.Collections.Generic;
using UnityEngine;

public class CursorActionCreateStructure : CursorAction {
  //game data
  public StructureType structureType;
  /// <summary>
  /// Derived from structureType in Assign; the Block value changes how terrain hits map to a
  /// height, how single previews render and whether Perform sets restrictSelectionAxis.
  /// </summary>
  public StructureCursorType structureCursorType;
  /// <summary>
  /// Recomputed by LoadCurrentState on every update; it is not reset anywhere else.
  /// </summary>
  public int structurePreviewCount;
  /// <summary>
  /// Every write, including resets to None from InternalClear, Escape and OnActionRelease, also
  /// calls TestSelectionGridColliderState. Assigning m_primaryDragDirection directly would skip
  /// that call.
  /// </summary>
  public StructureDragDirection primaryDragDirection {
    get => m_primaryDragDirection;
    set {
      m_primaryDragDirection = value;
      c.TestSelectionGridColliderState();
    }
  }

  /// <summary>
  /// The planners and the single item are created once, held in readonly fields and reused on every
  /// update. pathPlannerItems starts with room for 100 items.
  /// </summary>
  public CursorActionCreateStructure() {
    Init();
    pathPlannerItems = new List<PathPlannerItem>(100);
    potentialLinks = new HashSet<WorldEntity>();

    pipePathPlanner = new PipePathPlanner();
    worldPathPlanner = new WorldPathPlanner();
    singlePathPlanner = new PathPlannerItem();
    gridPathPlanner = new GridPathPlanner();
  }

  //MARK: Initializers
  public void Assign(StructureType type) {
    InternalClear();
    structureType = type;
    structureCursorType = Structure.GetCursorType(structureType);
    if (Structure.UsesSpecifiedPathDirCursor(structureType) && !Structure.IsFence(structureType)) {
      pathDir = PathDirForRotationIndex(pathDirIndex);
    }

    // Stops and the fuel loader default to Out and unloaders to In. Any other rail stop type also
    // gets Out. Types that are not rail stops keep the In set by InternalClear.
    if (structureType.IsRailStop()) {
      if (structureType == StructureType.RailStop || structureType == StructureType.TrainStop ||
          structureType == StructureType.FuelLoader) {
        accessType = AccessType.Out;
      } else if (structureType == StructureType.MinecartUnloader ||
                 structureType == StructureType.TrainUnloader || structureType == StructureType.RailUnloader) {
        accessType = AccessType.In;
      } else {
        accessType = AccessType.Out;
      }
    }
  }

  public override string Label() {
    return TextDisplay.Text("Build");
  }

  public override EntityId Value() {
    return EntityId.FromStructure(structureType);
  }

  public override bool ShowsVerticalPlanner() {
    return Structure.IsPipe(structureType);
  }

  //MARK: AltActions
  public override void LoadAltActions(AltActionSet<EntityId> target) {
    var set = target.actionList;

    if (AllowsAxisSelection()) {
      LoadAltAxisActions(target);
      return;
    }

    if (!Structure.IsPipe(structureType)) {
      if (structureType == StructureType.FootPath) {
        set.Add(EntityId.FromStructure(StructureType.FootPath));
        set.Add(EntityId.FromStructure(StructureType.LogBridge));
        set.Add(EntityId.FromStructure(StructureType.HalfStairs));
        set.Add(EntityId.FromStructure(StructureType.WoodBridge));
      } else if (structureType == StructureType.Road) {
        set.Add(EntityId.FromStructure(StructureType.Road));
        set.Add(EntityId.FromStructure(StructureType.RoadRampHalf));
        set.Add(EntityId.FromStructure(StructureType.FramedStoneBlock));
      } else if (structureType == StructureType.Chute || Structure.IsConveyorBelt(structureType) ||
                 Structure.IsRail(structureType)) {
        set.Add(EntityId.FromStructure(structureType));
        set.Add(EntityId.FromStructure(StructureType.SupportHalf));
        set.Add(EntityId.FromStructure(StructureType.HalfSupportRamp));
        set.Add(EntityId.FromStructure(StructureType.PillarScaffold));
        set.Add(EntityId.FromStructure(StructureType.SupportWalkable));
      } else if (structureType.IsRailStop()) {
        if (structureType == StructureType.RailStop) {
          set.Add(EntityId.FromStructure(StructureType.RailStop));
          set.Add(EntityId.FromStructure(StructureType.MinecartUnloader));
        } else if (structureType == StructureType.TrainStop) {
          set.Add(EntityId.FromStructure(StructureType.TrainStop));
          set.Add(EntityId.FromStructure(StructureType.TrainUnloader));
        } else if (structureType == StructureType.RailTransfer) {
          set.Add(EntityId.FromStructure(StructureType.RailTransfer));
          set.Add(EntityId.FromStructure(StructureType.RailUnloader));
        } else if (structureType == StructureType.MinecartUnloader) {
          set.Add(EntityId.FromStructure(StructureType.RailStop));
          set.Add(EntityId.FromStructure(StructureType.MinecartUnloader));
        } else if (structureType == StructureType.TrainUnloader) {
          set.Add(EntityId.FromStructure(StructureType.TrainStop));
          set.Add(EntityId.FromStructure(StructureType.TrainUnloader));
        } else if (structureType == StructureType.RailUnloader) {
          set.Add(EntityId.FromStructure(StructureType.RailTransfer));
          set.Add(EntityId.FromStructure(StructureType.RailUnloader));
        } else if (structureType != StructureType.FuelLoader) {
          set.Add(EntityId.FromAccessType(AccessType.In));
          set.Add(EntityId.FromAccessType(AccessType.Out));
        }
      } else if (structureType.IsPipeConnector()) {
        set.Add(EntityId.FromAccessType(AccessType.None));
        set.Add(EntityId.FromAccessType(AccessType.In));
        set.Add(EntityId.FromAccessType(AccessType.Out));
        set.Add(EntityId.FromAccessType(AccessType.InOut));
        // PowerIn is offered only to connectors that can supply boost, as a fifth choice after the
        // four plain access types.
        if (Structure.CanConnectorSupplyBoost(structureType)) {
          set.Add(EntityId.FromAccessType(AccessType.PowerIn));
        }
      } else if (c.CurrentAltActionSet(EntityId.FromStructure(structureType), out var bundle)) {
        foreach (var entityId in bundle.actionList) {
          set.Add(entityId);
        }
      }
    }
  }

  public override bool ShowTerrainSelection() {
    return Structure.IsPlanter(structureType);
  }

  /// <summary>
  /// Overlay state is checked again at call time because the stored flag is only refreshed when
  /// LoadCurrentState runs.
  /// </summary>
  public override bool IsCursorSizeHeight() {
    if (Menu.Instance.IsInOverlayState()) {
      return false;
    }
    return isCursorSizeHeight;
  }

  /// <summary>
  /// While a pipe drag is active outside grid navigation mode, the coordinate on the locked axis is
  /// pinned to the first block. For example, with Y locked, start (2,5,3) and target (7,9,1) give
  /// (7,5,1). If the locked axis is not X, Y or Z, actionPos is left as it was and the base
  /// calculation is skipped.
  /// </summary>
  protected override void PerformCalcPrimaryActionPos(CursorTarget target) {
    if (Structure.IsPipe(structureType) && primaryDragDirection != StructureDragDirection.None &&
        !c.userInput.isInGridNavigationMode) {
      if (c.plannerLockedAxis == StructureDragDirection.Y) {
        actionPos = new GridPos(target.actionPosition.x,
          c.firstBlockPosition.y, target.actionPosition.z);
      } else if (c.plannerLockedAxis == StructureDragDirection.X) {
        actionPos = new GridPos(c.firstBlockPosition.x, target.actionPosition.y,
          target.actionPosition.z);
      } else if (c.plannerLockedAxis == StructureDragDirection.Z) {
        actionPos = new GridPos(target.actionPosition.x, target.actionPosition.y,
          c.firstBlockPosition.z);
      }
    } else {
      base.PerformCalcPrimaryActionPos(target);
    }
  }

  public override bool UsesCursorRadius() {
    if (Structure.IsPlanter(structureType)) {
      return true;
    }
    return false;
  }
  /// <summary>
  /// Drag axes are resolved first because IsDragging reads them. One of three planners then fills
  /// pathPlannerItems, or the single item is configured. Planters use the grid planner even without
  /// a drag once the tool radius is above zero, so a radius placement is treated as a multi-item
  /// plan.
  /// </summary>
  public override void LoadCurrentState() {
    // The cursor is height-sized only for structures that don't require terrain and only outside
    // overlay mode. Perform reads this flag to reset the tool radius after a multi-item build.
    isCursorSizeHeight = !Structure.RequiresTerrain(structureType) &&
                         !Menu.Instance.IsInOverlayState();
    CalcStructureDragDirection();
    // Cleared before every branch, including the ones that don't use the single item.
    singlePathPlanner.Clear();

    if (IsDragging()) {
      if (Structure.IsPipe(structureType)) {
        pipePathPlanner.LoadActionState(this);
        pipePathPlanner.CalcPipePlanner(pathPlannerItems, additionalStructures);
      } else if (Structure.IsPlanter(structureType)) {
        gridPathPlanner.LoadActionState(this);
        gridPathPlanner.CalcGridPlanner(pathPlannerItems, additionalStructures);
      } else {
        worldPathPlanner.LoadActionState(this);
        worldPathPlanner.CalcPathPlanner(pathPlannerItems, additionalStructures);
      }
      isUsingPlannerArray = true;
    } else if (Structure.IsPlanter(structureType) && c.cursorToolRadius > 0) {
      gridPathPlanner.LoadActionState(this);
      gridPathPlanner.CalcGridPlanner(pathPlannerItems, additionalStructures);
      isUsingPlannerArray = true;
    } else {
      ConfigureSinglePathPlannerFromState();
      isUsingPlannerArray = false;
    }

    // Only items with a DefaultValid or Replace layer result count as new structures. For example, 5
    // planner items where 2 are Append gives a count of 3.
    structurePreviewCount = 0;
    if (isUsingPlannerArray) {
      foreach (var plannerItem in pathPlannerItems) {
        // Every planned position goes into the preview path, whatever its layer result, so the
        // drawn path can be longer than the count.
        c.cursorPreview.previewPath.Add(plannerItem.position);
        if (plannerItem.layerResult == StructureLayerResult.DefaultValid ||
            plannerItem.layerResult == StructureLayerResult.Replace) {
          structurePreviewCount++;
        }
      }
    } else {
      // A single placement always counts as one, whatever its layer result.
      structurePreviewCount = 1;
    }
  }

  protected override PreviewType BasePreviewType() {
    return PreviewType.Default;
  }

  /// <summary>
  /// Resets to the no-structure state. pathDir -1 means no direction, and RotateCursor treats it as
  /// the start of a fresh rotation. The drag reset goes through the property setter, so clearing
  /// also triggers its collider test.
  /// </summary>
  protected override void InternalClear() {
    base.InternalClear();
    potentialLinks.Clear();
    pathDir = -1;
    pathDirIndex = 0;
    accessType = AccessType.In;
    structureType = StructureType.None;
    structureCursorType = StructureCursorType.None;
    primaryDragDirection = StructureDragDirection.None;
    secondaryDragDirection = StructureDragDirection.None;
  }

  /// <summary>
  /// Adds the cached cost list for structureType to the inherited totalBuildCost, which Perform
  /// subtracts from the shared stock.
  /// </summary>
  protected override void PerformCalcTotalBuildCost() {
    totalBuildCost.AddList(Crafting.GetCachedStructureCost(structureType));
  }

  //MARK: Other
  protected override void FinalizeState() {
    if (isUsingPlannerArray) {
      foreach (var plannerItem in pathPlannerItems) {
        plannerItem.LoadProposedWorldData();
      }
    } else {
      singlePathPlanner.LoadProposedWorldData();
    }
  }

  //MARK: Actions
  public override void OnActionDown() {
    if (Structure.UsesDraggablePathCursor(structureType)) {
      primaryDragDirection = StructureDragDirection.Origin;
      secondaryDragDirection = StructureDragDirection.None;
      SoundManager.PlaySoundEffect(SoundEffectType.BeginPlacePath);
    } else {
      c.holdHeightRestriction = actionPos.y;
      c.PerformCursorAction(this);
      c.restrictSelectionDepth = true;
      UpdateCursorDisplay();
    }
  }

  private void UpdateCursorDisplay() {
    c.ClearHighlight();
    c.SetCursorEntityAsIgnore();
  }

  /// <summary>
  /// Types that are neither draggable paths nor pipe connectors repeat the press's
  /// PerformCursorAction call on every hold update. Pipe connectors act only on the press.
  /// </summary>
  public override void OnActionHold() {
    if (Structure.UsesDraggablePathCursor(structureType)) {
      //handled in update by holding preview path
    }  else if (structureType.IsPipeConnector()) {
      //no action
    } else {
      c.PerformCursorAction(this);
      UpdateCursorDisplay();
    }
  }

  /// <summary>
  /// A multi-item plan is built in one call, the whole totalBuildCost is subtracted, and a
  /// height-sized cursor has its tool radius reset to 0. A single item is built and charged only
  /// outside creative mode and only when its layer result is not Append, Ignore or Update. It then
  /// gets either pasted properties or, for pipe transmitters, access configuration.
  /// </summary>
  public override void Perform() {
    base.Perform();
    if (isUsingPlannerArray) {
      bm.CreateStructurePathFromCursor(pathPlannerItems);
      GameManager.Instance.SubtractFromShared(totalBuildCost);
      SoundManager.QueueBuildSound(structureType);
      if (isCursorSizeHeight) {
        c.cursorToolRadius = 0;
      }
    } else {
      if (Structure.IsPath(structureType) || structureCursorType == StructureCursorType.Block) {
        //we don't want cutaways to trip on new blocks
        c.restrictSelectionAxis = true;
      }
      // The result may be null; both the paste branch and the type pattern below handle that.
      var ns = bm.CreateStructureFromCursor(singlePathPlanner);

      if (!GameManager.Instance.creativeMode &&
          singlePathPlanner.layerResult != StructureLayerResult.Append &&
          singlePathPlanner.layerResult != StructureLayerResult.Ignore &&
          singlePathPlanner.layerResult != StructureLayerResult.Update) {
        GameManager.Instance.SubtractFromShared(totalBuildCost);
      }

      // Holding control, or forcePaste, takes precedence: a pasted structure skips the access
      // configuration below.
      if (ns != null && (c.userInput.isControlButtonDown || forcePaste)) {
        c.copyPropertiesTool.PasteTo(ns);
      } else if (ns is PipeTransmitterStructure t) {
        // None and PowerIn both count as supplier access. Overlay positions ignore the chosen
        // access and call AutoConfigure instead.
        var isSupplier = accessType == AccessType.None || accessType == AccessType.PowerIn;
        if (singlePathPlanner.position.isOverlay) {
          t.AutoConfigure();
        } else {
          t.ConfigureAccessFromFlags(accessType, isSupplier);
        }
      }
      if (singlePathPlanner.layerResult != StructureLayerResult.Ignore) {
        SoundManager.QueueBuildSound(structureType);
      }
      bm.ProcessMetadataQueue();
      bm.ProcessAgentMappingQueue();
      CustomCursor.Instance.SetHighlightStale();
      GameManager.Instance.tutorialManager.OnCreatedStructure(singlePathPlanner.type);
      GameManager.Instance.isSaveFileStale = true;
    }

    // Runs after both branches.
    Menu.Instance.selectionPanel.SetLayoutStale();
  }

  /// <summary>
  /// Decides by layer index whether the cursor ray may hit that layer for this structure. Layers 0
  /// and 12 are always allowed and 8 never. Layer 9 is allowed only for types that can be placed
  /// midair. Layer 10 is allowed for paths and bridges but never for pipes. Layer 13 is allowed
  /// only while plannerLockedAxis is neither None nor Origin. Any other index is refused.
  /// </summary>
  public override bool AllowLayerRaycasts(int testLayer) {
    switch (testLayer) {
      case 9:
        return Structure.CanBePlacedMidair(structureType);
      case 8:
        return false;
      case 12:
        return true;
      case 10:
        if (Structure.IsPipe(structureType)) {
          return false;
        }
        if (Structure.IsPath(structureType)) {
          return true;
        }
        return Structure.IsBridge(structureType);
      case 0:
        return true;
      case 13:
        return c.plannerLockedAxis != StructureDragDirection.None &&
               c.plannerLockedAxis != StructureDragDirection.Origin;
      default:
        return false;
    }
  }

  /// <summary>
  /// Checks run in a fixed order and the first failure wins. Any global position failure is
  /// reported as TerrainNotPurchasedYet, whatever its actual reason. A Block layer result comes
  /// next, then the occupied-node rules, then the structure's own placement rules. The method is
  /// static and reads only the item passed in.
  /// </summary>
  public static InvalidReason CalcPlannerValidity(PathPlannerItem plannerItem) {
    if (BlockValidator.CalcValidityGlobal(plannerItem.position) != InvalidReason.None) {
      return InvalidReason.TerrainNotPurchasedYet;
    }
    if (plannerItem.layerResult == StructureLayerResult.Block) {
      return InvalidReason.BuildingBlocked;
    }
    var buildOnOccupiedResult = BlockValidator.BuildOnOccupiedNodeResult(plannerItem.type, plannerItem.position);
    if (buildOnOccupiedResult != InvalidReason.None) {
      return buildOnOccupiedResult;
    }
    return BlockValidator.CalcValidityStructure(plannerItem.position,
      plannerItem.type, plannerItem.facingDir, plannerItem.includedPaths);
  }

  /// <summary>
  /// For a multi-item plan, every item gets its invalidReason stored before the first failure is
  /// returned, so each item carries its own reason afterwards. An empty plan returns None.
  /// </summary>
  public override InvalidReason CalcValidityForAction() {
    if (isUsingPlannerArray) {
      foreach (var plannerItem in pathPlannerItems) {
        plannerItem.invalidReason = CalcPlannerValidity(plannerItem);
      }

      foreach (var plannerItem in pathPlannerItems) {
        if (plannerItem.invalidReason != InvalidReason.None) {
          return plannerItem.invalidReason;
        }
      }
    } else {
      // For a single placement, support is checked before the item rules. A NeedsSupportBlock
      // result is waived when the structure can anchor at actionPos with the item's facing
      // direction.
      var supportResult = BlockValidator.ProposedSupportStateForStructure(structureType, actionPos);
      if (supportResult == InvalidReason.NeedsSupportBlock &&
          BlockValidator.AnchorStateForStructure(structureType, actionPos,
            singlePathPlanner.facingDir)) {
        supportResult = InvalidReason.None;
      }
      if (supportResult != InvalidReason.None) {
        return supportResult;
      }
      singlePathPlanner.invalidReason = CalcPlannerValidity(singlePathPlanner);
      return singlePathPlanner.invalidReason;
    }
    return InvalidReason.None;
  }

  //testPos is the block from the origin block
  public override InvalidReason TileActionResult(GridPos testPos) {
    // The base result comes first. An existing block that would return Block for this type is
    // reported as Occupied, then support is checked, then the structure rules.
    var standardReason = base.TileActionResult(testPos);
    if (standardReason != InvalidReason.None) {
      return standardReason;
    }
    if (BlockManager.Blocks.TryGetValue(testPos, out var block) &&
        block.LayerResultForPotentialStructure(structureType) == StructureLayerResult.Block) {
      return InvalidReason.Occupied;
    }
    
    var supportResult = BlockValidator.ProposedSupportStateForStructure(structureType, testPos);
    if (supportResult != InvalidReason.None) {
      return supportResult;
    }

    // pathDir becomes a single-bit mask; for example, pathDir 3 gives 1 << 3 = 8. A pathDir of -1
    // gives an empty mask.
    var includedPaths = 0;
    if (pathDir != -1) {
      includedPaths = (1 << pathDir);
    }
    return BlockValidator.CalcValidityStructure(testPos, structureType, c.derivedPlacementDir, includedPaths);
  }

  //MARK: Cursor modifier input
  public override void RotateCursor(bool reverse) {
    if (isUsingPlannerArray) {
      // ReSharper disable once SwitchStatementHandlesSomeKnownEnumValuesWithDefault
      switch (primaryDragDirection) {
        case StructureDragDirection.None:
          break;
        default:
          // A drag with only a primary axis, including Origin, has nothing to swap but still gets
          // the rebuild below.
          if (secondaryDragDirection != StructureDragDirection.None) {
            //flip axes
            var oldPrimary = primaryDragDirection;
            primaryDragDirection = secondaryDragDirection;
            secondaryDragDirection = oldPrimary;
          }
          break;
      }
      LoadCurrentState();
      c.SetPreviewStale();
    } else if (Structure.UsesSpecifiedPathDirCursor(structureType)) {
      // The first rotation after a reset (pathDir -1) jumps to index 0, or to 7 when reversed,
      // instead of stepping from the stored index.
      if (pathDir == -1) {
        if (reverse) {
          pathDirIndex = 7;
        } else {
          pathDirIndex = 0;
        }
      } else {
        if (reverse) {
          // Reverse wraps 0 to 7. Forward wraps through modulo 8, so index 7 forward gives 0.
          pathDirIndex--;
          if (pathDirIndex < 0) {
            pathDirIndex = 7;
          }
        } else {
          pathDirIndex = (pathDirIndex + 1) % 8;
        }
      }
      pathDir = PathDirForRotationIndex(pathDirIndex);
      c.TriggerPreviewRefresh();
      base.RotateCursor(reverse);
    } else {
      // Direction-agnostic types return without calling the base, so rotating does nothing for
      // them.
      if (structureType != StructureType.None) {
        if (Structure.IsDirectionAgnostic(structureType)) {
          return;
        }
      }
      base.RotateCursor(reverse);
    }
  }

  /// <summary>
  /// Fills the reused single item for a placement at actionPos, with entrance and exit both at its
  /// height. LoadPreliminaryWorldData runs before the switch. Depending on placement type, the item
  /// takes a facing direction from derivedPlacementDir or an included-path mask from pathDir;
  /// placement types not listed set neither. layerResult is only assigned when a block exists at
  /// the position.
  /// </summary>
  private void ConfigureSinglePathPlannerFromState() {
    singlePathPlanner.type = structureType;
    singlePathPlanner.placementType = Structure.PlacementType(structureType);
    singlePathPlanner.position = actionPos;
    singlePathPlanner.entranceBlockY = actionPos.y;
    singlePathPlanner.exitBlockY = actionPos.y;
    singlePathPlanner.LoadPreliminaryWorldData();
    
    switch (singlePathPlanner.placementType) {
      case PathPlacementType.Connector:
        singlePathPlanner.facingDir = c.derivedPlacementDir;
        break;
      case PathPlacementType.Pipe:
        // Pipes start with no included paths.
        singlePathPlanner.includedPaths = 0;
        break;
      case PathPlacementType.MultiDirectionBlock:
        singlePathPlanner.includedPaths = MultiPathRoot.IncludedCardinalDirsForPathDir(pathDir);
        break;
      case PathPlacementType.SingleDirectionBlock:
      case PathPlacementType.SingleDirectionAutoPath:
        singlePathPlanner.facingDir = c.derivedPlacementDir;
        break;
      case PathPlacementType.MultiDirectionAutoPath:
        // A single bit for the current direction; for example, pathDir 2 gives 4.
        singlePathPlanner.includedPaths = 1 << pathDir;
        break;
    }

    if (BlockManager.Blocks.TryGetValue(singlePathPlanner.position, out var block)) {
      singlePathPlanner.layerResult = block.LayerResultForPotentialStructure(structureType);
      
    }
  }
  
  //MARK: Tile Previews
  public override void UpdatePreviewDisplay() {
    var pr = c.cursorPreview;
    var placementType = Structure.PlacementType(structureType);
    if (isUsingPlannerArray) {
      if (Structure.UsesPrefabPathRenders(structureType)) {
        foreach (var plannerItem in pathPlannerItems) {
          pr.ShowPlannerItemPrefab(plannerItem);
        }
      }
    } else {
      // The material is chosen from whether the primary selection result is Valid.
      var isValid = c.primarySelectionResult == SelectionResult.Valid;
      var material = c.cursorPreview.PreviewMaterial(isValid);
      if (structureType.IsRailStop()) {
        //irregular case with omitted sprite, uses connector methods
        pr.ShowPreviewPrefabConnector(singlePathPlanner.type, singlePathPlanner.position, 
          singlePathPlanner.facingDir, accessType, material);
      } else {
        switch (placementType) {
          case PathPlacementType.Connector:
            pr.ShowPreviewPrefabConnector(singlePathPlanner.type, singlePathPlanner.position, 
              singlePathPlanner.facingDir, accessType, material);
            break;
          case PathPlacementType.Pipe:
          case PathPlacementType.SingleDirectionBlock:
          case PathPlacementType.SingleDirectionAutoPath:
          case PathPlacementType.MultiDirectionBlock:
          case PathPlacementType.MultiDirectionAutoPath:
            pr.ShowPlannerItemPrefab(singlePathPlanner);
            break;
          default:
            var structureCacheKey = new StructureCacheKey(structureType);
            if (structureCursorType == StructureCursorType.Block) {
              pr.ShowPlannerItemPrefab(singlePathPlanner);
            } else {
              // The pooled render is keyed by structure type, placed at actionPos facing
              // derivedPlacementDir, and each of its preview tiles is adjusted for actionPos.
              var previewRender = c.cursorPreview.GetPooledPreviewRender(structureCacheKey);
              previewRender.transform.rotation = GridData.RotationForDir(c.derivedPlacementDir);
              previewRender.transform.position = BlockManager.CreateVectorForPos(actionPos); 
              if (previewRender.previewTiles != null) {
                foreach (var previewTile in previewRender.previewTiles) {
                  previewTile.AdjustMeshAndMaterial(actionPos, HighlightType.Default, 0);
                }
              }

              // Positions with y at or above 1000 are placed at height 0 instead of the
              // grid-derived position.
              if (actionPos.y >= 1000) {
                //it's in the sky
                previewRender.transform.position = actionPos.VectorWithHeight(0);
              } else {
                previewRender.transform.position = BlockManager.CreateVectorForPos(actionPos);
              }
              previewRender.transform.rotation = GridData.RotationForDir(c.derivedPlacementDir);
              c.cursorPreview.UpdatePreviewColorFromValidity(previewRender);
            }
            break;
        }
      }
    }
  }

  //MARK: Highlights
  public override void DrawActionHighlights(TileHighlightManager hm) {
    var d = PreviewDuration.Dynamic;
    if (structureCursorType == StructureCursorType.Default) {
      if (c.cursorStructureType == StructureType.Road ||
          c.cursorStructureType == StructureType.FootPath) {
        hm.DrawPreviewTiles(4, int.MaxValue, false);
        hm.TryDynamicHighlight(actionPos, HighlightType.Solid);
        foreach (var overlayBase in BuildingManager.Instance.cachedBases) {
          hm.DrawCircularAreaOfEffect(overlayBase.block.Position,
            Base.MaxInfluenceRadius(overlayBase.primaryUpgradeCount) * 2.0f,
            false, PreviewDuration.Dynamic);
        }
      } else {
        hm.QueueTerrainHighlights(4);
      }
    } else if (c.cursorStructureCursorType is StructureCursorType.Pipe) {
      if (!CustomCursor.drawSelectionGridWhenFlat && c.plannerLockedAxis == StructureDragDirection.Y) {
        hm.DrawFlatPreviewTiles(actionPos, 4, HighlightType.Default);
      }

      if (isUsingPlannerArray && c.pathPlannerItems.Count > 0 &&
          BlockManager.TryGetBlock(c.pathPlannerItems[0].position, out var b) && b.pathStructure != null) {
        hm.SetSecondaryHighlight(b.pathStructure, SecondaryHighlightType.ExistingLinkIndicator, d);
      }
    }

    foreach (var potentialLink in potentialLinks) {
      hm.SetSecondaryHighlight(potentialLink, SecondaryHighlightType.LinkPreview, PreviewDuration.Dynamic);
    }
  }

  /// <summary>
  /// The set is rebuilt on each call and holds at most one linked building. On overlay positions it
  /// stays empty and accessType is forced to None.
  /// </summary>
  public override void CalcPotentialLinks() {
    potentialLinks.Clear();
    if (actionPos.isOverlay) {
      accessType = AccessType.None;
      return;
    }
    // Grabbers flip the direction, so the link is looked up on the opposite side.
    var dir = c.cursorDir;
    //cursorDir defaults to 0, for render items that shouldn't be rotated manually
    //here we force it to face towards the player
    if (structureType == StructureType.Grabber) {
      dir = GridData.Inverse(dir);
    }

    var link = BlockManager.Instance.LinkedBuildingForStructure(structureType, actionPos, dir);
    if (link != null) {
      potentialLinks.Add(link);
    }
  }

  public override void CalcStaticAreasOfEffect(TileHighlightManager hm) {
    hm.CalcStaticAreasOfEffect(structureType);
  }

  /// <summary>
  /// Sets pathDir and moves pathDirIndex to the first rotation index that maps to it. For example,
  /// pathDir 1 gives index 2, not 6. A direction that no index maps to leaves pathDirIndex
  /// unchanged.
  /// </summary>
  public void AssignPathDir(int nextPathDir) {
    pathDir = nextPathDir;
    for (int i = 0; i < 8; i++) {
      if (PathDirForRotationIndex(i) == nextPathDir) {
        pathDirIndex = i;
        return;
      }
    }
  }

  /// <summary>
  /// Indexes 4 and 6 repeat the results of indexes 0 and 2, so eight rotations cycle through six
  /// distinct values. Indexes outside 0..7 give -1.
  /// </summary>
  private static int PathDirForRotationIndex(int index) {
    switch (index) {
      case 0: return 0;
      case 1: return 3;
      case 2: return 1;
      case 3: return 4;
      case 4: return 0;
      case 5: return 5;
      case 6: return 1;
      case 7: return 2;
    }
    return -1;
  }

  /// <summary>
  /// An active drag, including Origin, is cancelled and the escape is consumed by returning true.
  /// Only when no drag is active does escape reach the base.
  /// </summary>
  public override bool Escape() {
    if (primaryDragDirection != StructureDragDirection.None) {
      primaryDragDirection = StructureDragDirection.None;
      secondaryDragDirection = StructureDragDirection.None;
      c.cursorPreview.previewPath.Clear();
      c.pathPlannerItems.Clear();
      c.ResetSpecifiedHeight();
      TileHighlightManager.Instance.isHighlightStale = true;
      return true;
    }
    return base.Escape();
  }

  public override bool ClearIgnoreOnRelease() {
    return true;
  }

  public override bool HighlightWaterTiles() {
    return Structure.CanConnectToWater(structureType);
  }

  /// <summary>
  /// A block that would give any layer result other than DefaultValid suppresses the highlight,
  /// including Replace and Append. Positions without a block use the base highlight.
  /// </summary>
  public override HighlightType HighlightTypeForPosition(GridPos p) {
    var block = bm.GetBlock(p);
    if (block != null) {
      var layer = block.LayerResultForPotentialStructure(structureType);
      if (layer != StructureLayerResult.DefaultValid) {
        return HighlightType.None;
      }
    }
    return base.HighlightTypeForPosition(p);
  }

  /// <summary>
  /// Adds automatic support pieces for single placements only. Chutes and conveyor belts may get an
  /// auto connector. Structures needing a foundation get a walkable support below when their
  /// initial foundation isn't valid.
  /// </summary>
  public override void CalcAdditionalStructures() {
    base.CalcAdditionalStructures();
    if (!isUsingPlannerArray) {
      if (structureType == StructureType.Chute) {
        if (singlePathPlanner != null) {
          // The chute height difference starts as entrance minus exit. On a ramp foundation it
          // becomes 1 for a Ramp path and 2 for a SteepRamp path, and stays as computed otherwise.
          var heightDif = singlePathPlanner.entranceBlockY - singlePathPlanner.exitBlockY;
          var incomingPathEval = MultiPath.GetPathEvaluation(pathDir,
            singlePathPlanner.foundationData);
          if (singlePathPlanner.foundationData.rampDir != -1) {
            if (incomingPathEval.pathType == AutoPathType.Ramp) {
              heightDif = 1;
            } else if (incomingPathEval.pathType == AutoPathType.SteepRamp) {
              heightDif = 2;
            }
            // The connector is placed facing opposite the ramp direction.
            var connectorDir = GridData.Inverse(singlePathPlanner.foundationData.rampDir);
            var supportFillStructure =
              BlockManager.Instance.CalcAutoConnector(structureType, actionPos, connectorDir, true, heightDif);
            if (supportFillStructure != null) {
              additionalStructures.Add(supportFillStructure);
            }
          } else {
            // Without a ramp, both ends of the path direction are tried. An existing path
            // structure at either neighbour returns from the whole method, which also skips the
            // foundation check at the end.
            var pathADir = MultiPathRoot.DirForPath(pathDir,true);
            var pathBDir = MultiPathRoot.DirForPath(pathDir,false);
            BlockManager.TryGetBlock(actionPos.Offset(pathADir), out var blockA);
            BlockManager.TryGetBlock(actionPos.Offset(pathBDir), out var blockB);
            if (blockA != null && blockA.pathStructure != null) {
              return;
            }
            if (blockB != null && blockB.pathStructure != null) {
              return;
            }
            var supportFillStructureA =
              BlockManager.Instance.CalcAutoConnector(structureType, actionPos, pathADir,
                true, 0);
            var supportFillStructureB =
              BlockManager.Instance.CalcAutoConnector(structureType, actionPos, pathBDir,
                true, 0);
            // A connector is added only when exactly one side produced one; two or none add
            // nothing.
            if (supportFillStructureA != null && supportFillStructureB == null) {
              additionalStructures.Add(supportFillStructureA);
            } else if (supportFillStructureA == null && supportFillStructureB != null) {
              additionalStructures.Add(supportFillStructureB);
            }
          }
        }
      } else if (Structure.IsConveyorBelt(structureType)) {
        // Conveyor connectors face opposite the cursor direction. The ramp height override applies
        // only when the foundation ramp points the same way as the item's facing.
        var connectorDir = GridData.Inverse(c.cursorDir);
        var heightDif = 0;
        if (singlePathPlanner != null) {
          heightDif = singlePathPlanner.entranceBlockY - singlePathPlanner.exitBlockY;
          var incomingPathEval =
            MultiPath.GetPathEvaluation(c.derivedPlacementDir % 2,
              singlePathPlanner.foundationData);
          if (singlePathPlanner.foundationData.rampDir == singlePathPlanner.facingDir) {
            if (incomingPathEval.pathType == AutoPathType.Ramp) {
              heightDif = 1;
            } else if (incomingPathEval.pathType == AutoPathType.SteepRamp) {
              heightDif = 2;
            }
          }
        }
        var supportFillStructure =
          BlockManager.Instance.CalcAutoConnector(structureType, actionPos, connectorDir, true, heightDif);
        if (supportFillStructure != null) {
          additionalStructures.Add(supportFillStructure);
        }
      }
    }
    if (!isUsingPlannerArray && Structure.RequiresFoundation(structureType) && singlePathPlanner != null) {
      var initialFoundation = singlePathPlanner.foundationData;
      if (!WorldPathPlanner.IsInitialFoundationValid(structureType, singlePathPlanner.facingDir,
            singlePathPlanner.includedPaths, initialFoundation)) {
        var downPos = actionPos.Down;
        // Support is proposed only at or above the column's minimum block height, and only where
        // no structure already sits below.
        if (downPos.y >= TerrainManager.MinBlockYForGlobalCoord(downPos.x, downPos.z)) {
          BlockManager.TryGetBlock(downPos, out var blockUnderneath);
          if (blockUnderneath == null || blockUnderneath.structure == null) {
            var supportFillStructure =
              new AdditionalStructure(
                StructureType.SupportWalkable, downPos, 0);
            additionalStructures.Add(supportFillStructure);
          }
        }
      }
    }
  }

  /// <summary>
  /// Flags every position in the cursor's planner item list, or just actionPos for a single
  /// placement.
  /// </summary>
  public override void FlagActivePreviewNodes() {
    base.FlagActivePreviewNodes();
    if (isUsingPlannerArray) {
      foreach (var plannerItem in c.pathPlannerItems) {
        NavManager.AddActivePreview(plannerItem.position);
      }
    } else {
      NavManager.AddActivePreview(actionPos);
    }
  }

  //MARK: PathDrag
  private void CalcStructureDragDirection() {
    var lockedAxis = c.plannerLockedAxis;
    var startPos = c.firstBlockPosition;
    var endPos = actionPos;
    
    if (primaryDragDirection == StructureDragDirection.None) {
      return;
    }

    if (lockedAxis != StructureDragDirection.None) {
      if (startPos.Equals(endPos)) {
        primaryDragDirection = StructureDragDirection.Origin;
        secondaryDragDirection = StructureDragDirection.None;
      } else {
        var calculatedDir = startPos.DirTo(endPos);
        AssignDragDirection(calculatedDir, startPos, endPos);
      }
    } else {
      if (startPos.GetCoord().Equals(endPos.GetCoord())) {
        primaryDragDirection = StructureDragDirection.Origin;
        secondaryDragDirection = StructureDragDirection.None;
      } else {
        var startCoord = new Coord(startPos.x, startPos.z);
        var endCoord = new Coord(endPos.x, endPos.z);
        var calculatedDir = startCoord.DirTo(endCoord);
        var yAdjustedPos = new GridPos(endPos.x, startPos.y, endPos.z);
        AssignDragDirection(calculatedDir, startPos, yAdjustedPos);
      }
    }
  }

  /// <summary>
  /// Straight directions pick one axis and clear the secondary: 0 or 2 give Z, 1 or 3 give X, 8 or
  /// 9 give Y. Any other direction is handled as diagonal. Only the first diagonal choice, made
  /// from Origin, falls through to the locked-axis check at the end; an existing drag only adjusts
  /// its secondary axis and returns.
  /// </summary>
  private void AssignDragDirection(int calculatedDir, GridPos start, GridPos end) {
    if (calculatedDir == 0 || calculatedDir == 2) {
      primaryDragDirection = StructureDragDirection.Z;
      secondaryDragDirection = StructureDragDirection.None;
    } else if (calculatedDir == 1 || calculatedDir == 3) {
      primaryDragDirection = StructureDragDirection.X;
      secondaryDragDirection = StructureDragDirection.None;
    } else if (calculatedDir == 8 || calculatedDir == 9) {
      primaryDragDirection = StructureDragDirection.Y;
      secondaryDragDirection = StructureDragDirection.None;
    } else {
      if (primaryDragDirection == StructureDragDirection.Origin) {
        // The largest difference becomes the primary axis. For example, start (0,0,0) and end
        // (5,2,3) give xDif 5, yDif 2 and zDif 3; y beats neither, so X becomes primary and Z
        // secondary.
        var xDif = Mathf.Abs(start.x - end.x);
        var yDif = Mathf.Abs(start.y - end.y);
        var zDif = Mathf.Abs(start.z - end.z);
        if (xDif > zDif) {
          if (yDif > xDif) {
            primaryDragDirection = StructureDragDirection.Y;
            secondaryDragDirection = StructureDragDirection.X;
          } else if (yDif > zDif) {
            primaryDragDirection = StructureDragDirection.X;
            secondaryDragDirection = StructureDragDirection.Y;
          } else {
            primaryDragDirection = StructureDragDirection.X;
            secondaryDragDirection = StructureDragDirection.Z;
          }
        } else {
          // Ties between x and z land here. For example, xDif 2, zDif 2 and yDif 1 give Z primary
          // and X secondary.
          if (yDif > zDif) {
            primaryDragDirection = StructureDragDirection.Y;
            secondaryDragDirection = StructureDragDirection.Z;
          } else if (yDif > xDif) {
            primaryDragDirection = StructureDragDirection.Z;
            secondaryDragDirection = StructureDragDirection.Y;
          } else {
            primaryDragDirection = StructureDragDirection.Z;
            secondaryDragDirection = StructureDragDirection.X;
          }
        }
      } else {
        // An ongoing drag with no secondary axis takes the first other coordinate, in a fixed
        // order, that differs from the start. An existing secondary axis is dropped once the end
        // lines up with the start on it.
        if (secondaryDragDirection == StructureDragDirection.None) {
          if (primaryDragDirection == StructureDragDirection.X) {
            if (start.z != end.z) {
              secondaryDragDirection = StructureDragDirection.Z;
            } else if (start.y != end.y) {
              secondaryDragDirection = StructureDragDirection.Y;
            }
          }

          if (primaryDragDirection == StructureDragDirection.Y) {
            if (start.x != end.x) {
              secondaryDragDirection = StructureDragDirection.X;
            } else if (start.z != end.z) {
              secondaryDragDirection = StructureDragDirection.Z;
            }
          }

          if (primaryDragDirection == StructureDragDirection.Z) {
            if (start.x != end.x) {
              secondaryDragDirection = StructureDragDirection.X;
            } else if (start.y != end.y) {
              secondaryDragDirection = StructureDragDirection.Y;
            }
          }
        } else if (secondaryDragDirection == StructureDragDirection.X) {
          if (start.x == end.x) { 
            secondaryDragDirection = StructureDragDirection.None;
          }
        } else if (secondaryDragDirection == StructureDragDirection.Y) {
          if (start.y == end.y) {
            secondaryDragDirection = StructureDragDirection.None;
          }
        } else if (secondaryDragDirection == StructureDragDirection.Z) {
          if (start.z == end.z) {
            secondaryDragDirection = StructureDragDirection.None;
          }
        }
        return;
      }
    }
    // A drag along the locked axis itself collapses back to Origin outside grid navigation mode.
    // IsDragging is then false, so LoadCurrentState plans a single item.
    if (primaryDragDirection == c.plannerLockedAxis && !c.userInput.isInGridNavigationMode) {
      primaryDragDirection = StructureDragDirection.Origin;
    }
  }

  /// <summary>
  /// Origin is a press that hasn't moved yet, so it doesn't count as dragging.
  /// </summary>
  public bool IsDragging() {
    return primaryDragDirection != StructureDragDirection.None &&
           primaryDragDirection != StructureDragDirection.Origin;
  }

  /// <summary>
  /// Any started drag ends here, including one still at Origin. PerformCursorAction runs only when
  /// selectionResult is Valid, but the drag axes and the preview path are reset either way.
  /// </summary>
  public override void OnActionRelease() {
    if (primaryDragDirection != StructureDragDirection.None) {
      if (selectionResult == SelectionResult.Valid) {
        c.PerformCursorAction(this);
        c.restrictSelectionAxis = false;
        c.ignoreTarget.Clear();
      }
      primaryDragDirection = StructureDragDirection.None;
      secondaryDragDirection = StructureDragDirection.None;
      c.cursorPreview.previewPath.Clear();
    }
  }

  /// <summary>
  /// Block cursors take their height from the hit point in half-unit steps; for example, hit y 3.7
  /// gives floor(7.4) = 7. Pipes use the base calculation. All other types sit at the column's
  /// minimum block height, never below 0.
  /// </summary>
  public override GridPos ActionPosFromTerrainHit(int x, int z, float worldY) {
    if (structureCursorType == StructureCursorType.Block) {
      var cursorY = Mathf.FloorToInt(c.cursorHitVector.y / 0.5f);
      return new GridPos(x, cursorY, z);
    } if (Structure.IsPipe(structureType)) {
      return base.ActionPosFromTerrainHit(x, z, worldY);
    } else {
      var y = Mathf.Max(TerrainManager.MinBlockYForGlobalCoord(x, z), 0);
      return new GridPos(x, y, z);
    }
  }

  public override bool TreatBuildingsAsBlocks() {
    if (structureType == StructureType.None) {
      return false;
    }
    return Structure.CanBePlacedMidair(structureType);
  }

  /// <summary>
  /// Returns a direction to offset from the hit structure, or -1 for none, and overlays never
  /// offset. Types with external anchors offset toward the hit side when the hit structure has an
  /// anchor there and the new structure has an internal anchor pointing back; the same
  /// multi-direction-block type never offsets. Types without external anchors offset only for
  /// direction 8, and only when the hit structure has an anchor on that side.
  /// </summary>
  public override int ActionOffsetForCursorHitStructure(Structure s, int cursorHitDir) {
    if (Structure.IsOverlay(s.type)) {
      return -1;
    }
    
    var hasExternalAnchors = Structure.HasExternalAnchors(structureType);
    var hasExternalAnchorInCursorDir = Structure.HasExternalAnchorInGlobalDir(s.type, cursorHitDir,
      s.facingDir);
    var hasInternalAnchorToCursorOrigin =
      Structure.HasInternalAnchorInGlobalDir(structureType,
        GridData.Inverse(cursorHitDir), c.derivedPlacementDir);

    if (hasExternalAnchors) {
      if ((structureType == s.type) && Structure.PlacementType(structureType) == PathPlacementType.MultiDirectionBlock) {
        return -1;
      }
      if (hasExternalAnchorInCursorDir && hasInternalAnchorToCursorOrigin) {
        return cursorHitDir;
      }
    } else {
      if (hasExternalAnchorInCursorDir && cursorHitDir == 8) {
        return cursorHitDir;
      }
    }

    return -1;
  }

  public override bool AllowsAxisSelection() {
    return Structure.IsPipe(structureType) && Menu.Instance.OverlayState() == StructureOverlayLayer.None;
  }

  /// <summary>
  /// Types with a fixed item filter open the item help panel for that item; all others use the base
  /// help.
  /// </summary>
  public override void OnHelpPressed() {
    var def = Crafting.GetCachedStructureDef(structureType);
    var itemType = def.fixedItemFilter;
    if (itemType != ItemType.None) {
      Menu.Instance.itemHelpPanel.ShowForType(EntityId.FromStructure(structureType), itemType);
    } else {
      base.OnHelpPressed();
    }
  }

  /// <summary>
  /// Planters and mine shafts copy properties from a highlighted structure of the same type that
  /// has an item source, and report the pipette as handled.
  /// </summary>
  public override bool TryPipetteOverride() {
    if (Structure.IsPlanterOrMineShaft(structureType) && c.highlightedTarget.structure != null &&
        c.highlightedTarget.structure.type == structureType &&
        c.highlightedTarget.itemSource != null) {
      c.copyPropertiesTool.UpdateCursorWithEntityProperties(c.highlightedTarget.itemSource);
      return true;
    }
    return base.TryPipetteOverride();
  }

  public override bool ShouldShowHighlightPanel() {
    return !Structure.IsPlanter(structureType);
  }

  //MARK: SelectionGrid
  public override bool ShowsSelectionGrid() {
    if (Structure.IsPipe(structureType)) {
      return true;
    }
    return base.ShowsSelectionGrid();
  }

  /// <summary>
  /// Follows the drag state: enabled from Origin onward and off in grid navigation mode.
  /// </summary>
  public override bool ShouldEnableSelectionGridCollider() {
    return primaryDragDirection != StructureDragDirection.None && !c.userInput.isInGridNavigationMode;
  }

  //MARK: Data
  private int pathDir = -1;
  /// <summary>
  /// Rotation step in 0..7, turned into pathDir by PathDirForRotationIndex.
  /// </summary>
  private int pathDirIndex;
  /// <summary>
  /// Assign and CalcPotentialLinks change it, InternalClear resets it to In, and Perform and the
  /// connector preview read it.
  /// </summary>
  public AccessType accessType = AccessType.In;
  /// <summary>
  /// Rebuilt by CalcPotentialLinks and highlighted by DrawActionHighlights.
  /// </summary>
  private readonly HashSet<WorldEntity> potentialLinks;
  /// <summary>
  /// Backing field; write through primaryDragDirection so the setter's extra call runs.
  /// </summary>
  private StructureDragDirection m_primaryDragDirection = StructureDragDirection.None;
  /// <summary>
  /// Second axis for diagonal drags; None while the drag follows a single axis.
  /// </summary>
  public StructureDragDirection secondaryDragDirection = StructureDragDirection.None;
  private readonly PipePathPlanner pipePathPlanner;
  private readonly WorldPathPlanner worldPathPlanner;
  /// <summary>
  /// The single item is cleared and refilled by LoadCurrentState, and used whenever
  /// isUsingPlannerArray is false.
  /// </summary>
  private readonly PathPlannerItem singlePathPlanner;
  private readonly GridPathPlanner gridPathPlanner;
  /// <summary>
  /// Filled by a planner during a drag or a planter radius placement; read only while
  /// isUsingPlannerArray is true.
  /// </summary>
  public readonly List<PathPlannerItem> pathPlannerItems;
  /// <summary>
  /// Set by LoadCurrentState; selects between pathPlannerItems and singlePathPlanner in the later
  /// steps.
  /// </summary>
  public bool isUsingPlannerArray;
  public bool isCursorSizeHeight;
  private bool isInAccessToggleMode;
}
