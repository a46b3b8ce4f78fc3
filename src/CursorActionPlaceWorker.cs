/*
 * Places a single worker agent or conveyor of a chosen ItemType as a cursor build action.
 * LoadCurrentState derives an AttachData either from a highlighted train attach point (for
 * child-mover types) or from the world at the action position, writes the resulting direction back
 * to the cursor, and computes the preview transform. Validity, preview and Perform all read that
 * same data. The static create path spawns the entity and is shared with TryPlaceFromButton, which
 * attaches a new unit behind the last child of an existing train.
 */
using UnityEngine;

public class CursorActionPlaceWorker : CursorAction
{
    public ItemType itemType;
    /// <summary>
    /// Reused placement data, cleared and refilled by each LoadCurrentState. Perform reads it, so
    /// it must be loaded first.
    /// </summary>
    readonly AttachData agentPlacementData;

    /// <summary>
    /// Preview transform produced by AttachTool.LoadPreviewPosition and consumed by
    /// UpdatePreviewDisplay.
    /// </summary>
    Vector3 specifiedPreviewPosition;
    Quaternion specifiedRotation;

    public CursorActionPlaceWorker()
    {
        Init();
        agentPlacementData = new AttachData();
    }
    public void Assign(ItemType type)
    {
        // Clears first because InternalClear resets itemType to None.
        InternalClear();
        itemType = type;
    }
    public override EntityId Value()
    {
        // Agents and conveyors are identified as item conveyors; any other item type uses a plain
        // item ID.
        if (Item.IsItemAgent(itemType) || Item.IsConveyor(itemType))
        {
            return EntityId.FromItemConveyor(itemType);
        }
        return EntityId.FromItem(itemType);
    }
    public override string Label()
    {
        return TextDisplay.Text("Build");
    }
    protected override void InternalClear()
    {
        base.InternalClear();
        agentPlacementData.Clear();
        itemType = ItemType.None;
    }
    protected override void PerformCalcTotalBuildCost()
    {
        totalBuildCost.AddList(Crafting.GetCachedItemConveyorCost(itemType));
    }

    public override void LoadCurrentState()
    {
        agentPlacementData.Clear();

        agentPlacementData.agentType = itemType;

        // Seeded from the cursor's direction. Derivation may remap it, and the result is written
        // back to the cursor below.
        agentPlacementData.moveDir = GridPos.MoveDirForGlobalDir(c.derivedPlacementDir);

        BlockValidator.InitAdditional();
        BlockValidator.InitIgnored();

        ItemConveyor parentConveyor;
        // Attaches to a train only when the type can be a child mover and the cursor highlights an
        // attach point. actionPos then moves to the derived node, so preview flags and validity
        // use the dropped position.
        if (ItemConveyor.CanBeAttachedAsChildMover(itemType) && c.TryGetHighlightedTrainAttachPoint(out parentConveyor))
        {
            AttachTool.DerivePlacementDataFromParent(parentConveyor, agentPlacementData);
            // Adjust "action pos" to match dropped position
            var propNode = agentPlacementData.occupiedNode;
            if (propNode != null)
            {
                actionPos = propNode.position;
            }
        }
        else
        {
            AttachTool.DerivePlacementDataFromWorld(agentPlacementData, actionPos);

        }
        // update current dir with resulting remapped move dir
        c.derivedPlacementDir = GridPos.GlobalDirForMoveDir(agentPlacementData.moveDir);

        c.SetPreviewStale();

        AttachTool.LoadPreviewPosition(agentPlacementData, out specifiedPreviewPosition, out specifiedRotation);

    }

    public override void FlagActivePreviewNodes()
    {
        base.FlagActivePreviewNodes();
        NavManager.AddActivePreview(actionPos);
    }
    public override void RotateCursor(bool reverse)
    {
        // If cart, only allow specific ortho rotations
        if (Item.IsRailCartUnit(this.itemType))
        {
            // Carts step one direction and keep it only if the occupied track node accepts it;
            // ValidateRailCartMoveDir may adjust it by ref. If rejected, nothing changes and no
            // sound plays. Carts never use the base rotation.
            int stepSign = reverse ? -1 : 1;
            var currentDir = GridData.RotateMoveDir((MoveDir)c.derivedPlacementDir, stepSign);
            var occupiedTrackNode = c.highlightedTarget.TargetNode();
            if (occupiedTrackNode != null && occupiedTrackNode.ValidateRailCartMoveDir(ref currentDir, reverse))
            {
                c.derivedPlacementDir = (int)currentDir;
                SoundManager.PlayInterfaceSoundEffect(SoundEffectType.RotateCursor);
                c.TriggerPreviewRefresh();
            }
        }
        else
        {
            base.RotateCursor(reverse);
        }
    }
    public override void OnActionHold()
    {
        // No op
        return;
    }
    public override void Perform()
    {
        // Without a node the action stops before base.Perform, creation or any cost is charged.
        var potentialNode = agentPlacementData.occupiedNode;
        if (potentialNode == null)
        {
            Debug.LogError("No node to occupy!");
            return;
        }

        base.Perform();

        // forcePaste here, or the control button inside, also copies stored properties onto the
        // new agent.
        PerformCreateSingleWorker(agentPlacementData, this.forcePaste);

        if (!GameManager.Instance.creativeMode)
        {
            GameManager.Instance.SubtractFromShared(totalBuildCost);
        }
        c.TestBuildCursorCancel();
    }

    public static void PerformCreateSingleWorker(AttachData data,
        bool forcePaste = false)
    {
        // Create the item agent on top
        var createdAgent = PerformCreateWorker(data.agentType, data.occupiedNode, data.secondaryOccupied);
        if (createdAgent == null)
        {
            return;
        }
        GameManager.Instance.OnCraftedAgent(createdAgent.type);

        if (CursorAction.c.userInput.isControlButtonDown || forcePaste)
        {
            CursorAction.c.copyPropertiesTool.PasteTo(createdAgent);
        }

        // The next path node is set to the current node before the placement data is applied.
        createdAgent.nextPathNode = createdAgent.occupiedNode;
        AttachTool.ApplyPlacementData(createdAgent, data);
        SoundManager.PlaySoundEffect(SoundManager.EffectForSpawn(data.agentType));
    }

    public static ItemConveyor PerformCreateWorker(ItemType t, NavData primary, NavData secondary)
    {
        // Conveyors are checked before item agents. Conveyors also take the secondary node, while
        // agents use only the primary. Both take the cursor's derivedPlacementDir, even when
        // called from a button.
        if (Item.IsConveyor(t))
        {
            ItemConveyor conveyor = AgentManager.Instance.SpawnConveyor(t, primary, secondary);
            conveyor.moveDir = (MoveDir)CustomCursor.Instance.derivedPlacementDir;
            conveyor.transform.rotation = conveyor.RotationForCurrentProgress();
            return conveyor;
        }
        else if (Item.IsItemAgent(t))
        {
            ItemAgent agent = AgentManager.Instance.CreateAgent(t, primary);
            agent.moveDir = (MoveDir)CustomCursor.Instance.derivedPlacementDir;
            agent.transform.rotation = agent.RotationForCurrentProgress();
            agent.SetEntityAlertState(EntityAlertType.AgentHasNoCommand);
            return agent;
        }

        // An unhandled type yields null, which PerformCreateSingleWorker treats as nothing to do.
        Debug.LogError("No logic for perform create worker " + t);
        return null;
    }
    public override InvalidReason CalcValidityForAction()
    {
        // Base checks run first; the worker-specific check only runs if they pass.
        InvalidReason result = base.CalcValidityForAction();
        if (result != InvalidReason.None)
        {
            return result;
        }

        result = BlockValidator.CalcValidityWorker(agentPlacementData);

        if (result != InvalidReason.None)
        {
            return result;
        }

        return InvalidReason.None;
    }

    public override InvalidReason TileActionResult(GridPos testPos)
    {
        // Per-tile test uses the test position and item type rather than the derived attach data.
        InvalidReason reason = BlockValidator.CalcValidityWorker(testPos, this.itemType);
        if (reason != InvalidReason.None)
        {
            return reason;
        }

        return InvalidReason.None;
    }

    public override void UpdatePreviewDisplay()
    {
        // The material reflects whether the current selection is valid.
        PreviewMaterialType targetedPreviewMat = c.cursorPreview.PreviewMaterial(selectionResult == SelectionResult.Valid);
        c.cursorPreview.ConfigurePreview(agentPlacementData, targetedPreviewMat, specifiedPreviewPosition, specifiedRotation);

        c.cursorPreview.AppendFacingDirectionArrow(specifiedPreviewPosition, specifiedRotation, 1f, AccessType.In);
    }
    public override bool AllowLayerRaycasts(int testLayer)
    {
        switch (testLayer)
        {
            // Layers 8 and 10 are allowed in addition to whatever the base action allows.
            case 8:
                return true;
            case 10:
                return true;
        }

        return base.AllowLayerRaycasts(testLayer);
    }
    public override void DrawActionHighlights(TileHighlightManager hm)
    {
        // Intentionally empty
    }

    public override void CalcPotentialLinks()
    {
    }

    public override void CalcStaticAreasOfEffect(TileHighlightManager hm)
    {
        hm.CalcStaticAreasOfEffect(itemType);
    }

    public static InvalidReason TryPlaceFromButton(ItemConveyor targetParent, ItemType typeToCreate)
    {
        var agentPlacementData = new AttachData();
        agentPlacementData.agentType = typeToCreate;

        // Walks the childMover chain to its end. Example: for a train A→B→C, the new unit is
        // placed behind C.
        var rootMost = targetParent;
        while (rootMost.childMover != null)
        {
            rootMost = rootMost.childMover;
        }
        AttachTool.DerivePlacementDataFromParent(rootMost, agentPlacementData);

        var validityResult = BlockValidator.CalcValidityWorker(agentPlacementData);
        if (validityResult != InvalidReason.None)
        {
            return validityResult;
        }

        // Creates only after validity passes. forcePaste stays false, though a held control button
        // still copies properties.
        PerformCreateSingleWorker(agentPlacementData);

        return InvalidReason.None;
    }

    public override void OnHelpPressed()
    {
        // A fixed inventory filter opens the item help panel anchored to that item; otherwise the
        // default help runs.
        var fixedInventory = Crafting.GetCachedAgentDef(itemType).fixedInventoryFilter;
        var anchoredItemType = fixedInventory;
        if (anchoredItemType != ItemType.None)
        {
            Menu.Instance.itemHelpPanel.ShowForType(EntityId.FromItemConveyor(itemType), anchoredItemType);
        }
        else
        {
            base.OnHelpPressed();
        }
    }
}
