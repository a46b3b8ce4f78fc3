/*
 * CursorTarget records what the cursor points at: the hit GameObject, the world entity behind it,
 * the structures on that entity's block, and three grid positions used for acting, comparing and
 * highlighting. SetFromCursor fills it from a CustomCursor's hit data and picks those positions by
 * the kind of thing hit. MatchesPotentialTarget and Matches compare a stored target with a fresh
 * hit or with another target, so callers can tell whether the target has changed. For terrain,
 * water, overlay and selection-grid surfaces one GameObject covers many cells, so those
 * comparisons recompute a grid cell with the same helpers SetFromCursor uses. The two sides must
 * stay in step, or a target would stop matching its own unchanged hit. Clear, CopyFrom, SetTarget
 * and SetFromEmptyPosition reset or overwrite the whole state.
 */
using UnityEngine;

[System.Serializable]
public class CursorTarget
{
    /// <summary>
    /// False after Clear or when the cursor hit nothing. SearchOriginPos, TargetNode and ToString
    /// check it, and so does the non-surface path of Matches.
    /// </summary>
    public bool isAssigned;
    public GameObject gameObject;
    public WorldEntity worldEntity;
    public TerrainContainer terrainContainer;
    public GameObject menuElement;
    public ItemConveyor conveyor;
    public ItemAgent agent;

    public Structure structure;
    public Structure overlayStructure;
    public AgentPath pathStructure;

    public bool isActionIconTarget;
    public bool isMenuTarget;
    public ItemType actionIconItem;
    public TargetAction targetAction;
    public PreviewType actionIconAction;

    /// <summary>
    /// Cell an action would apply to. It can differ from hitPos by an offset from the primary
    /// action, or sit one cell higher for bridges.
    /// </summary>
    public GridPos actionPosition;
    /// <summary>
    /// Set only for terrain, overlay-grid, selection-grid and water hits and by
    /// SetFromEmptyPosition. It is what a surface hit is compared against, because the GameObject
    /// alone does not identify the cell.
    /// </summary>
    public GridPos hitComparePosition;
    /// <summary>
    /// Cell actually struck, as opposed to the cell acted on.
    /// </summary>
    public GridPos hitPos;

    public int cursorHitGridY;
    /// <summary>
    /// Copied from the cursor, then overwritten with 8 in the branches that do not take the face
    /// from the hit. SetTarget uses -1.
    /// </summary>
    public int cursorHitDir;


    public bool debug;

    /// <summary>
    /// Tag strings that the Is*Target checks test with CompareTag. They decide which branch
    /// SetFromCursor and the match methods take.
    /// </summary>
    private const string terrainTag = "Terrain";
    private const string gridOverlayTag = "GridOverlay";
    private const string waterTag = "Water";
    public const string pipeTag = "Pipe";
    private const string selectionGridTag = "SelectionGrid";

    /// <summary>
    /// Typed views of worldEntity. Each is null when the entity is of another type.
    /// </summary>
    public BehaviorTarget behaviorTarget => worldEntity as BehaviorTarget;
    public Building building => worldEntity as Building;
    public ItemSource itemSource => worldEntity as ItemSource;
    public TargetAction behaviorTargetType => targetAction;

    public Vector3 WorldVector() { return ArrowTargetPosition();  }

    /// <summary>
    /// Order of preference: nothing without a hit object, then the behavior target's own arrow
    /// point, then a structure's block position, then actionPosition.
    /// </summary>
    public Vector3 ArrowTargetPosition()
    {
        if (null == gameObject) { return Vector3.zero; }
        if (null != behaviorTarget) { return behaviorTarget.ArrowTargetPosition(); }
        if (null != worldEntity as Structure)
        {
            return (worldEntity as Structure).block.Position.WorldVector; 
        }
        return actionPosition.WorldVector;
    }

    /// <summary>
    /// Null when no block exists at actionPosition.
    /// </summary>
    public Block GetActionBlock()
    {
        return  BlockManager.Instance.GetBlock(actionPosition);
    }

    private bool IsLogicTarget()
    {
        return null != gameObject && gameObject.CompareTag(gridOverlayTag);
    }
    private bool IsSelectionGridTarget()
    {
        return null != gameObject && gameObject.CompareTag(selectionGridTag);
    }
    public bool IsTerrainTarget() { return (null != gameObject && gameObject.CompareTag(terrainTag)); }
    public bool IsWaterTarget() { return (null != gameObject && gameObject.CompareTag(waterTag)); }


    /// <summary>
    /// When the action block holds both, the path structure wins over the regular structure.
    /// </summary>
    public Structure GetActionStructure()
    {
        var block = GetActionBlock();
        if (null == block) { return null;  }

        if (null != block.pathStructure ) { return block.pathStructure; }
        return block.structure;
    }

    /// <summary>
    /// otherTarget must not be null. For surface targets on the same object only hitComparePosition
    /// decides, and isAssigned is not consulted. Any other pair needs an assigned target with the
    /// same object, grid height and hit face.
    /// </summary>
    public bool Matches(CursorTarget otherTarget)
    {
        if (gameObject == otherTarget.gameObject)
        {
            if (IsTerrainTarget() || IsLogicTarget() || IsWaterTarget()
               || IsSelectionGridTarget())
            {
                return hitComparePosition.Matches(otherTarget.hitComparePosition);
            }
        }

        return (isAssigned &&
               (gameObject == otherTarget.gameObject) &&
               (cursorHitGridY == otherTarget.cursorHitGridY) &&
               (cursorHitDir == otherTarget.cursorHitDir));
    }

    public void Clear()
    {
        isAssigned = false;
        gameObject = null;
        worldEntity = null;
        conveyor = null;
        agent = null;
        terrainContainer = null;
        menuElement = null;
        structure = null;
        overlayStructure = null;
        pathStructure = null;
        isActionIconTarget = false;
        isMenuTarget = false;
        actionIconAction = PreviewType.None;
        actionIconItem = ItemType.None;
        targetAction = TargetAction.None;
        cursorHitGridY = 0;
        cursorHitDir = 0;
        actionPosition = GridPos.Zero;
        hitComparePosition = GridPos.Zero;
        hitPos = GridPos.Zero;
    }

    /// <summary>
    /// Calls to this method are compiled only when UNITY_EDITOR is defined.
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void DebugMatch(CustomCursor c)
    {
    }

    /// <summary>
    /// Tests whether the cursor's current hit would produce this same target, without rebuilding
    /// it. The checks run in a fixed order: object identity first, then surface cells, then
    /// anchored structures, then buildings treated as blocks. Any other hit on the same object
    /// counts as a match.
    /// </summary>
    public bool MatchesPotentialTarget(CustomCursor c)
    {
        if (c.cursorHitObject == null)
        {
            // A miss matches only a target that also holds no object.
            if (gameObject == null) { return true; }
            return false;
        }
        
        if (gameObject != c.cursorHitObject) 
        {
            return false; 
        }

        // is terrain
        if (IsTerrainTarget())
        {
            // Uses the same terrain conversion as SetFromCursor, so an unchanged hit yields the
            // same cell.
            GridPos p = TerrainPosFromCursorHit(c);
            return p.Matches(hitComparePosition);
        }

        if (IsWaterTarget())
        {
            GridPos p = WaterPosFromVector(c.cursorHitVector);

            return p.Matches(hitComparePosition);
        }


        if (IsSelectionGridTarget())
        {
            GridPos p = GridPosFromVector(c.cursorHitVector, c.cursorHitNormal);
            return p.Matches(hitComparePosition);
        }

        if (IsLogicTarget())
        {
            // The first visible overlay layer equal to the menu's current overlay state supplies
            // the conversion, as in SetFromCursor. With no such layer, the half-unit grid
            // conversion is used.
            foreach (OverlayLayerConfig config in Data.Instance.visibleOverlayLayers)
            {
                if (Menu.Instance.OverlayState() == config.layer)
                {
                    GridPos p = config.GridPosFromVector(c.cursorHitVector);
                    return p.Matches(hitComparePosition);
                }
            }

            // default
            GridPos p2 = GridPosFromVector(c.cursorHitVector, c.cursorHitNormal);
            return p2.Matches(hitComparePosition);
        }
        

        // Structures with external anchors count as different targets per face, so only the hit
        // direction is compared.
        if (structure != null && Structure.HasExternalAnchors(structure.type))
        {
            if (c.cursorHitDir == cursorHitDir) {  return true;  }
            return false;
        }
   
        if (pathStructure != null && Structure.HasExternalAnchors(pathStructure.type))
        {
            if (c.cursorHitDir == cursorHitDir) { return true; }
            return false;
        }

        // When the action treats buildings as blocks, moving across a building face changes the
        // target. The struck cell and the face must both match.
        if (null != building && c.primaryAction.TreatBuildingsAsBlocks())
        {
            GridPos p = BlockHitPosFromVector(c.cursorHitVector, c.cursorHitDir, c.cursorHitGridHeight);
            return (p.Matches(hitPos) && c.cursorHitDir == cursorHitDir);
        }
        // Same object with none of the cases above, for example a plain structure or a conveyor.
        return true;
    }

    /// <summary>
    /// Takes the column under the hit at height 0. For example, (3.4, 0.2, -1.6) gives (3, 0, -2).
    /// </summary>
    static GridPos WaterPosFromVector(Vector3 v)
    {
        int x = Mathf.RoundToInt(v.x);
        int z = Mathf.RoundToInt(v.z);
        return new GridPos(x, 0, z);
    }
 
    /// <summary>
    /// Rounds x and z, then floors or ceils the one axis that crosses the hit face for directions 0
    /// to 3. For example, v = (2.6, y, 5.3): direction 0 gives z = 5 and direction 2 gives z = 6,
    /// and x is 3 in both. Height comes from the cursor rather than from v.
    /// </summary>
    static GridPos BlockHitPosFromVector(Vector3 v, int hitDir, int gridHeight)
    {
        int x = Mathf.RoundToInt(v.x);
        int y = gridHeight;
        int z = Mathf.RoundToInt(v.z);

        if (hitDir == 0) { z = Mathf.FloorToInt(v.z); }
        if (hitDir == 1) { x = Mathf.FloorToInt(v.x); }
        if (hitDir == 2) { z = Mathf.CeilToInt(v.z); }
        if (hitDir == 3) { x = Mathf.CeilToInt(v.x); }

        return new GridPos(x, y, z);
    }

    /// <summary>
    /// Height is counted in half units. For example, v.y = 1.2 gives 2.4, which rounds to 2.
    /// </summary>
    static GridPos GridPosFromVector(Vector3 v, Vector3 normal)
    {
        int x = Mathf.RoundToInt(v.x);
        int y = Mathf.RoundToInt(v.y / 0.5f); 
        int z = Mathf.RoundToInt(v.z);

        return new GridPos(x, y, z);
    }


    /// <summary>
    /// The primary action maps the rounded column and the raw hit height to its own action cell.
    /// Without a primary action the result is GridPos.Zero.
    /// </summary>
    static GridPos TerrainPosFromCursorHit(CustomCursor c)
    {
        int x = Mathf.RoundToInt(c.cursorHitVector.x);
        int z = Mathf.RoundToInt(c.cursorHitVector.z);
        if (c.primaryAction != null)
        {
            return c.primaryAction.ActionPosFromTerrainHit(x, z, c.cursorHitVector.y);
        }

        return GridPos.Zero;
       
    }

    /// <summary>
    /// Copies every state field. Object references end up shared with other rather than duplicated.
    /// </summary>
    public void CopyFrom(CursorTarget other)
    {
        isAssigned = other.isAssigned;
        gameObject = other.gameObject;
        terrainContainer = other.terrainContainer;
        menuElement = other.menuElement;
        worldEntity = other.worldEntity;
        conveyor = other.conveyor;
        agent = other.agent;
        structure = other.structure;
        overlayStructure = other.overlayStructure;
        pathStructure = other.pathStructure;



        isActionIconTarget = other.isActionIconTarget;
        isMenuTarget = other.isMenuTarget;
        actionIconItem = other.actionIconItem;
        actionIconAction = other.actionIconAction;
        targetAction = other.targetAction;

        actionPosition = other.actionPosition;
        hitComparePosition = other.hitComparePosition;
        hitPos = other.hitPos;

        cursorHitGridY = other.cursorHitGridY;
        cursorHitDir = other.cursorHitDir;
    }

    /// <summary>
    /// Lets the behavior target recompute its menu display state. Nothing happens for other entity
    /// kinds.
    /// </summary>
    public void OnBehaviorStartRemoved()
    {
        if (null != behaviorTarget)
        {
            behaviorTarget.CalcMenuDisplayState();
        }
    }

    /// <summary>
    /// Sets worldEntity and caches its conveyor and agent casts. A null entity clears both caches.
    /// </summary>
    private void LoadTargetsFromEntity(WorldEntity otherTarget)
    {
        worldEntity = otherTarget;

        if (null != behaviorTarget as ItemConveyor)
        {
            conveyor = behaviorTarget as ItemConveyor;
        }
        else
        {
            conveyor = null;
        }

        if (null != behaviorTarget as ItemAgent)
        {
            agent = behaviorTarget as ItemAgent;
        }
        else
        {
            agent = null;
        }
    }

    /// <summary>
    /// Targets an entity directly instead of from a cursor hit, so otherTarget must not be null.
    /// All hit data is reset. The -1 face cannot equal any face that SetFromCursor stores, so
    /// Matches against a cursor-built target needs the surface path.
    /// </summary>
    public void SetTarget(WorldEntity otherTarget)
    {
        gameObject = otherTarget.gameObject;
        isAssigned = true;
        isMenuTarget = false;
        menuElement = null;
        worldEntity = otherTarget;
        LoadTargetsFromEntity(otherTarget);
        isActionIconTarget = false;
        actionIconItem = ItemType.None;
        actionIconAction = PreviewType.None;
        targetAction = TargetAction.None;
        structure = null;
        overlayStructure = null;
        pathStructure = null;
        terrainContainer = null;

        cursorHitGridY = 0;
        cursorHitDir = -1;
        actionPosition = GridPos.Zero;
        hitComparePosition = GridPos.Zero;
        hitPos = GridPos.Zero;
    }

    /// <summary>
    /// Reads the structures from the block of the Structure behind testObject's EntityComponent. It
    /// returns false with no object, no Structure, or a Structure without a block, and in that case
    /// leaves the fields untouched.
    /// </summary>
    private bool TryReadStructures( GameObject testObject)
    {
        if (null == testObject) { return false; }
        Structure Structure = null;
        EntityComponent structureComp = testObject.GetComponent<EntityComponent>();
        if (null != structureComp)
        {
            if (null != (structureComp.worldEntity as Structure))
            {
                Structure = structureComp.worldEntity as Structure;
            }
        }

        if (Structure != null)
        {
            if (Structure.block == null) {
                Debug.Log("No block on " + Structure);
                return false;
            }

            structure = Structure.block.structure;
            pathStructure = Structure.block.pathStructure;
            overlayStructure = Structure.block.overlayStructure;
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Clear runs first so no references survive. All three positions then point at the same empty
    /// cell.
    /// </summary>
    public void SetFromEmptyPosition(GridPos p)
    {
        Clear();
        isAssigned = true;
        actionPosition = p;
        hitPos = p;
        hitComparePosition = p;
    }

    /// <summary>
    /// Rebuilds the whole target from the cursor's latest hit. It resolves the entity, refreshes
    /// caches and structures, records grid height and face, then derives positions in one if-else
    /// chain where the first matching kind wins. The bridge adjustment at the end can raise
    /// actionPosition.
    /// </summary>
    public void SetFromCursor(CustomCursor c)
    {
        gameObject = c.cursorHitObject;

        // A miss leaves a cleared, unassigned target.
        if (null == gameObject) { Clear(); return; }
        isAssigned = true;
        isMenuTarget = c.GetIsOverMenus();

        // The hit object is the cursor itself, so the entity comes from the block at the
        // controller cursor's grid position.
        if (gameObject == c.gameObject)
        {
            Block controllerBlock;
            if (BlockManager.TryGetBlock(c.controllerCursorGridPos, out controllerBlock))
            {
                worldEntity = controllerBlock.AnyGameEntity();
            }
            else
            {
                worldEntity = null;
            }

        }
        else
        {
            var entityComponent = gameObject.GetComponent<EntityComponent>();
            if (null != entityComponent)
            {
                worldEntity = entityComponent.worldEntity;
            }
            else
            {
                worldEntity = null;
            }
        }

        LoadTargetsFromEntity(worldEntity);
        if (isMenuTarget) 
        {
            menuElement = gameObject;
        }
        else { menuElement = null; } 
        isActionIconTarget = false;
        actionIconItem = ItemType.None;
        actionIconAction = PreviewType.None;
        targetAction = TargetAction.None;
        terrainContainer = null;

        // Structures are read from the hit structure's block, so a hit on one of them also exposes
        // the others sharing that cell.
        if (null != worldEntity as Structure && (worldEntity as Structure).block != null)
        {
            structure = (worldEntity as Structure).block.structure;
            pathStructure = (worldEntity as Structure).block.pathStructure;
            overlayStructure = (worldEntity as Structure).block.overlayStructure;
        }
        else
        {
            structure = null;
            overlayStructure = null;
            pathStructure = null;
        }


        cursorHitGridY = c.cursorHitGridHeight;
        cursorHitDir = c.cursorHitDir;

        // Pre-pass for terrain hits. Unless entities are being moved or a terrain-shaping tool is
        // active, the contents of the terrain cell are loaded. A structure found there then drives
        // the chain below instead of the terrain branch.
        if (IsTerrainTarget())
        {
            if (c.cursorTool == CursorTool.Move && c.moveTool.isMovingEntities)
            {
                // do nothing
            }
            else
            {
                if (c.cursorTool == CursorTool.BlockUp 
                    || c.cursorTool == CursorTool.BlockDown 
                    || c.cursorTool == CursorTool.QuantizeTerrain
                    || c.cursorTool == CursorTool.SmoothUp
                    || c.cursorTool == CursorTool.SmoothDown
                    || c.cursorTool == CursorTool.FlattenUp
                    || c.cursorTool == CursorTool.FlattenDown)
                {
                    // do nothing
                }
                else
                {
                    GridPos p = TerrainPosFromCursorHit(c);
                    LoadTargetsFromPosition(p);
                    hitComparePosition = p;
                }

            }
        }

        // Chain order: structure, overlay, path, item source, building, conveyor, terrain, logic
        // grid, selection grid, water, inventory menu element, the cursor object itself, then a
        // Zero fallback.
        if (structure != null)
        {
            // c.primaryAction is dereferenced here without a check, so it must be set whenever a
            // structure is found. The offset it returns moves the action cell off the structure's
            // own block.
            int actionOffset = c.primaryAction.ActionOffsetForCursorHitStructure(structure, cursorHitDir);
            actionPosition = structure.block.Position.Offset(actionOffset);
            hitPos = structure.block.Position;

            // For these two tools, a hit with face 8 on a block at height -1 retargets worldEntity
            // to the item source of that block's neighbor in direction 8. The neighbor may be
            // null, and then the entity is kept.
            if ((c.cursorTool == CursorTool.Select || c.cursorTool == CursorTool.RemoveResource)
                && cursorHitDir == 8 && hitPos.y == -1)
            {
                
                var belowBlock = structure.block.NeighborBlock(8);
                if (null != belowBlock)
                {
                    worldEntity = belowBlock.itemSource;
                }

            }

            // The move tool reloads targets from the action cell. This replaces the structures and
            // worldEntity found from the hit.
            if (c.cursorTool == CursorTool.Move)
            {
                LoadTargetsFromPosition(actionPosition);
            }


        }
        else if (overlayStructure != null)
        {
            actionPosition = overlayStructure.block.Position;
            hitPos = overlayStructure.block.Position;
        }
        else if (pathStructure != null)
        {
            int actionOffset = c.primaryAction.ActionOffsetForCursorHitStructure(pathStructure, cursorHitDir);
            actionPosition = pathStructure.block.Position.Offset(actionOffset);
            hitPos = pathStructure.block.Position;
        }
        else if (itemSource != null)
        {
            // An item source brings the structures of its own block along.
            structure = itemSource.block.structure;
            overlayStructure = itemSource.block.overlayStructure;
            pathStructure = itemSource.block.pathStructure;

            actionPosition = itemSource.block.Position;
            hitPos = itemSource.block.Position;

        }
        else if (null != building)
        {
            // With no building block only a warning is logged, and this branch assigns no
            // positions.
            if (building.block == null)
            {
                Debug.LogWarning("hit null building block on setFromCursor: " + building + " " + gameObject);
            }
            else if (c.primaryAction.TreatBuildingsAsBlocks())
            {
                // The struck cell comes from the face, and the action cell is one step out through
                // that face. For example, hitting face 0 at hitPos p gives actionPosition
                // p.Offset(0), and the grid height follows that cell.
                GridPos p = BlockHitPosFromVector(c.cursorHitVector, c.cursorHitDir, c.cursorHitGridHeight);
                hitPos = p;
                actionPosition = hitPos.Offset(c.cursorHitDir);
                cursorHitGridY = actionPosition.y;
            }
            else
            {
                actionPosition = building.block.Position;
                hitPos = building.block.Position;
                cursorHitGridY = actionPosition .y;
                cursorHitDir = 8;
            }
        
        }
        else if (null != conveyor)
        {
            // A conveyor without an occupied node falls back to GridPos.Zero.
            if (conveyor.occupiedNode != null)
            {
                actionPosition = conveyor.occupiedNode.position;
                hitPos = conveyor.occupiedNode.position;
            }
            else
            {
                actionPosition = GridPos.Zero;
                hitPos = GridPos.Zero;
            }
            cursorHitGridY = actionPosition.y;
            cursorHitDir = 8;
        }
        else if (IsTerrainTarget())
        {
            GridPos p = TerrainPosFromCursorHit(c);
            hitComparePosition = p;
            actionPosition = p;
            // hitPos normally keeps the cursor's grid height. Irregular ground fill switches it to
            // the action cell's own height.
            hitPos = new GridPos(p.x, c.cursorHitGridHeight, p.z);

            GroundFillData fillData = BlockManager.Instance.CombinedFillDataForPos(actionPosition);
            if (fillData.IsIrregular())
            {
                hitPos = actionPosition;
            }

        }
        else if (IsLogicTarget())
        {
           
            // Chooses a cell the same way MatchesPotentialTarget does, then loads the contents of
            // that cell.
            bool isInOverlay = false;
            foreach (OverlayLayerConfig config in Data.Instance.visibleOverlayLayers)
            {
                if (Menu.Instance.OverlayState() == config.layer)
                {
                    actionPosition = config.GridPosFromVector(c.cursorHitVector); 
                    hitPos = actionPosition;
                    hitComparePosition = actionPosition;
                    isInOverlay = true;
                    break;
                }
            }

            if (!isInOverlay)
            {
                GridPos p = GridPosFromVector(c.cursorHitVector, c.cursorHitNormal);
                actionPosition = p;
                hitPos = actionPosition;
                hitComparePosition = p;
            }

            LoadTargetsFromEtherGrid();

        }
        else if (IsSelectionGridTarget())
        {
            GridPos p = GridPosFromVector(c.cursorHitVector, c.cursorHitNormal);
            actionPosition = p;
            hitPos = actionPosition;
            hitComparePosition = p;

        }
        else if (IsWaterTarget())
        {
            GridPos p = WaterPosFromVector(c.cursorHitVector);
            actionPosition = p;
            hitPos = new GridPos(p.x, c.cursorHitGridHeight, p.z);
            hitComparePosition = p;
            cursorHitGridY = 0;
            cursorHitDir = 8;
            Block block;
            // The water entity is the item source of the height-0 block in that column, if such a
            // block exists.
            if (BlockManager.TryGetBlock(new GridPos(p.x, 0, p.z), out block))
            {
                worldEntity = block.itemSource;
            }
        }
        else if (null != menuElement && menuElement.transform.IsChildOf
            (Menu.Instance.targetInventoryPanel.transform))
        {
            worldEntity = Menu.Instance.targetInventoryPanel.displayedTarget;
            if (null != building)
            {
                actionPosition = building.block.Position;
            }
            var itemIcon = menuElement.GetComponent<TargetItemIcon>();
            if (null != itemIcon)
            {
                // For an item icon the object becomes the icon row's target object. Matches
                // therefore compares against that object, not against the UI element.
                gameObject = itemIcon.parentTargetRow.displayedTarget.gameObject;
                isActionIconTarget = true;
                actionIconItem = itemIcon.itemType;
                targetAction = itemIcon.targetAction;
                actionIconAction = itemIcon.ActionPreviewType();
            }

            cursorHitDir = 8;
            cursorHitGridY = actionPosition.y;
        }
        else if (gameObject == c.gameObject)
        {
            actionPosition = c.controllerCursorGridPos;
            hitPos = actionPosition;
            cursorHitGridY = actionPosition.y;
            cursorHitDir = 8;

        }
        else
        {
            actionPosition = GridPos.Zero;
            hitPos = GridPos.Zero;
            cursorHitGridY = actionPosition.y;
            cursorHitDir = 8;
        }



        // set the action position true for bridges 

        if (Structure.IsBridge(c.cursorStructureType) && cursorHitDir != 8)
        {
            for (int i = 0; i < 4; i++)
            {
                GroundFillData fillData = BlockManager.Instance.CombinedFillDataForPos(actionPosition.Offset(i));

                var fillFromDir = fillData.MaxBlockHeightInDirection(GridData.Inverse(i));
                if (fillFromDir > hitPos.y)
                {
                    actionPosition = actionPosition.Up;
                    return;
                }
            }
        }
    
    }



    /// <summary>
    /// Loads the structures of the block at actionPosition for overlay-grid hits. Only when that
    /// cell's height is exactly 1300 is worldEntity replaced by the block's item source.
    /// </summary>
    void LoadTargetsFromEtherGrid()
    {
        Block block = BlockManager.Instance.GetBlock(actionPosition);
        if (null != block)
        {
            structure = block.structure;
            overlayStructure = block.overlayStructure;
            pathStructure = block.pathStructure;

            if (actionPosition.y == 1300)
            {
                worldEntity = block.itemSource;
            }
        }
    }

    /// <summary>
    /// An overlay structure's logic structure takes precedence over the regular structure's. Null
    /// when neither has one.
    /// </summary>
    public LogicStructure GetLogicStructure()
    {
        if (null != overlayStructure && null != overlayStructure.logicStructure)
        {
            return overlayStructure.logicStructure;
        }
        else if (null != structure && null != structure.logicStructure)
        {
            return structure.logicStructure;
        }
        return null;
    }

    /// <summary>
    /// With a block at pos, its structures and item source replace the current ones. Without a
    /// block they are left as they were. terrainContainer is always recomputed from the column.
    /// </summary>
    private void LoadTargetsFromPosition(in GridPos pos)
    {
        Block block = BlockManager.Instance.GetBlock(pos);
        if (null != block)
        {
            structure = block.structure;
            overlayStructure = block.overlayStructure;
            pathStructure = block.pathStructure;
            worldEntity = block.itemSource;
        }

        terrainContainer = TerrainManager.GetContainerForGlobalCoord(pos.x, pos.z);

    }


    /// <summary>
    /// GridPos.Zero both when unassigned and when no nav data exists at the action cell.
    /// </summary>
    public GridPos SearchOriginPos()
    {
        if (!isAssigned) { return GridPos.Zero; }
       NavData neighbor = TargetNode();

        if (null != neighbor) { return neighbor.position; } 
        return GridPos.Zero;
    }

    /// <summary>
    /// Looks up nav data at actionPosition, not at hitPos.
    /// </summary>
    public NavData TargetNode()
    {
        if (!isAssigned) { return null; }

       return NavManager.Instance.GetData(actionPosition);
    }

    /// <summary>
    /// Order of preference: unassigned, then action icon description, then the primary object, then
    /// the action cell.
    /// </summary>
    public override string ToString()
    {
        if (!isAssigned) { return "Unassigned";  }

        if (isActionIconTarget)
        {
            return actionIconAction.ToString() + " " + actionIconItem.ToString();
        }

        if (null != PrimaryTargetObject())
        {  return PrimaryTargetObject().ToString();  }

        return  actionPosition.ToString();

    }

    /// <summary>
    /// A behavior target or an overlay structure always wins. Path and regular structures count
    /// only when they report themselves as primary highlight objects, with the path structure
    /// checked first.
    /// </summary>
    public WorldEntity PrimaryTargetObject()
    {
        if (null != behaviorTarget) { return behaviorTarget; }
        if (null != overlayStructure) { return overlayStructure; }
        if (null != pathStructure)
        {
            
            if (pathStructure.IsPrimaryHighlightObject())
            {
                return pathStructure;
            }
        }
        if (null != structure)
        {
            if (structure.IsPrimaryHighlightObject()) {  return structure ; }
        }


        return null;
    }

    public bool IsTargetingPrimaryHighlightObject()
    {
        return (null != PrimaryTargetObject());
    }

}
