/*
 * Pastes a copied group of buildings, structures and worker agents held in an EntityClipboard as
 * one cursor build action. Preview and validity come from the clipboard's per-item placement data,
 * which LoadCurrentState recalculates at the current action position; CalcValidityForAction then
 * adds building-cap and unlock checks. Perform pastes each item, records each copied target ID
 * against its newly assigned one, and uses that map to rewrite logic links, conveyor parent/child
 * targets and agent behavior targets so the pasted group refers to its own members. The group's
 * build cost is subtracted once, outside creative mode.
 */
using System.Collections.Generic;

using UnityEngine;

public class CursorActionPlaceGroup : CursorAction
{
    /// <summary>
    /// Holds the copied group; each groupData item carries the copied entity, its data, and the
    /// placement position, layer result and validity computed for the current action position.
    /// </summary>
    public readonly EntityClipboard entityClipboard;
    /// <summary>
    /// Scratch list filled during Perform so links can be fixed after every item exists; it is
    /// cleared again before Perform returns.
    /// </summary>
    readonly List<WorldEntity> placedEntities;
    /// <summary>
    /// Maps copied target ID to new target ID for the latest Perform; cleared at its start, and
    /// read by IsTargetIdIncluded and the behavior swap.
    /// </summary>
    readonly Dictionary<int, int> targetIdMigrationMap;

    public CursorActionPlaceGroup()
    {
        entityClipboard = new EntityClipboard();
        placedEntities = new List<WorldEntity>();
        targetIdMigrationMap = new Dictionary<int, int>();
        Init();
    }
    public override EntityId Value()
    {
        return EntityId.FromCursorTool(CursorTool.PlaceGroup);
    }
    public override Sprite IconSprite()
    {
        return IconManager.SpriteForCursorTool(CursorTool.PlaceGroup);
    }
    public override bool IsCursorSizeHeight()
    {
        if (Menu.Instance.IsInOverlayState())
        {
            return false;
        }
        return true;
    }
    public override void OnActionHold()
    {
        return;
    }
    public override string Label()
    {
        return TextDisplay.LabelForPlayerActionMode(PlayerActionMode.Build);
    }
    public override void UpdatePreviewDisplay()
    {
        c.cursorPreview.SetMovePreview(true);
        entityClipboard.UpdatePreviewDisplay(actionPos);
    }
    public override void FlagActivePreviewNodes()
    {
        base.FlagActivePreviewNodes();
        entityClipboard.FlagClipboardAsActivePreview(actionPos);
    }
    /// <summary>
    /// With an empty clipboard only the base rotation runs; otherwise the clipboard is rotated and
    /// its placement data rebuilt at once, so preview and validity follow the new orientation.
    /// </summary>
    public override void RotateCursor(bool reverse)
    {
        if (entityClipboard.groupData.Count > 0)
        {
            entityClipboard.RotateClipboard(reverse);
            LoadCurrentState();
            SoundManager.PlayInterfaceSoundEffect(SoundEffectType.RotateCursor);
        }
        base.RotateCursor(reverse);
    }
    public override void LoadCurrentState()
    {
        // Placement for all items is rebuilt before validity is evaluated, so validity is judged
        // against positions for the current action position.
        entityClipboard.ClearAndRecalcAllPlacementData(actionPos);
        entityClipboard.CalcValidity(actionPos);
    }
    public override InvalidReason CalcValidityForAction()
    {
        // Check for invalid placement
        foreach (var item in entityClipboard.groupData)
        {
            // The first invalid item in groupData order decides the reason that is reported.
            if (item.invalidReason != InvalidReason.None)
            {
                return item.invalidReason;
            }
        }
        // Check for group building cap violation
        // Except for the Lodge which is handled separately
        GameUtility.reusableBuildingCounter.Clear();
        // Tallies copied buildings per type in the shared reusable counter. It was cleared just
        // above so counts from earlier uses are not carried in.
        foreach (var item in entityClipboard.groupData)
        {
            if (item.copiedEntity is Building building)
            {
                GameUtility.reusableBuildingCounter.TryGetValue(building.type, out var currentCount);
                GameUtility.reusableBuildingCounter[building.type] = currentCount + 1;

                // A Base anywhere in the group, or any building type not Available from
                // UnlockManager, rejects the whole placement.
                if (building.type == BuildingType.Base)
                {
                    return InvalidReason.TargetNotCompatibleWithAction;
                }

                // Check for unlocked availability
                if (UnlockManager.GetAvailability(EntityId.FromBuilding(building.type)) != BuildObjectAvailability.Available)
                {
                    return InvalidReason.TargetNotCompatibleWithAction;
                }
            }
        }

        // If more buildings than can be added,
        if (GameUtility.reusableBuildingCounter.Count > 0)
        {
            foreach (var pair in GameUtility.reusableBuildingCounter)
            {
                var testType = pair.Key;
                int remainingToBuild = pair.Value;

                var limit = GameManager.Instance.MaxForBuildingType(testType);
                // Not present in the dictionary -> no building limit.
                if (limit < 0)
                {
                    continue;
                }
                int alreadyBuilt = BuildingManager.Instance.NumPlayerCompletedBuildingsOfType(testType);

                // Example: limit 3 with 2 already built rejects a group holding 2 of that type (4
                // > 3) but accepts a group holding 1 (3 is not > 3).
                if (alreadyBuilt + remainingToBuild > limit)
                {
                    // An over-limit Lodge is reported as a house capacity problem instead of the
                    // general max-count reason.
                    if (testType == BuildingType.Lodge)
                    {
                        return InvalidReason.NotEnoughHouseCapacity;
                    }

                    return InvalidReason.MaxBuildingCountReached;
                }
            }
        }

        // No checks remaining
        return InvalidReason.None;
    }
    /// <summary>
    /// True only for copied target IDs whose item was pasted in the latest Perform with both the
    /// copied and new entity targetable.
    /// </summary>
    bool IsTargetIdIncluded(int targetId)
    {
        return targetIdMigrationMap.ContainsKey(targetId);
    }
    public override void Perform()
    {
        GridPos derivedAnchorPos;
        // A y of 1000 or more is treated as a placeholder height. The anchor is dropped to the
        // lowest block Y at that x,z column.
        if (actionPos.y >= 1000)
        {
            // Special rule just for this tool - placeholder heights mean "drop to ground"
            // Note - may need tweaking if this type of special value adjustment
            // is repeated for other build tools - consider creating a view-position util function for these
            int adjustedY = TerrainManager.MinBlockYForGlobalCoord(actionPos.x, actionPos.z);
            derivedAnchorPos = new GridPos(actionPos.x, adjustedY, actionPos.z);
        }
        else
        {
            derivedAnchorPos = actionPos;
        }

        // Cleared so mappings from a previous paste do not leak into this one.
        targetIdMigrationMap.Clear();
        // For each item in clipboard, perform any create that's world-safe
        foreach (var item in entityClipboard.groupData)
        {
            // A failed paste returns null, so it is neither added to placedEntities nor given a
            // mapping.
            WorldEntity newEntity = TryPasteItem(item, derivedAnchorPos);
            if (newEntity != null)
            {
                placedEntities.Add(newEntity);
            }

            if (newEntity is ITargetable newTargetable
                && item.copiedEntity is ITargetable previousTargetable)
            {
                // Example: a copied entity with target 42 pasted as 1007 stores map[42] = 1007.
                targetIdMigrationMap[previousTargetable.targetID] = newTargetable.targetID;
            }
        }

        // This second pass runs only after every item exists, so a link to any group member can be
        // remapped regardless of paste order.
        foreach (var placedEntity in placedEntities)
        {
            // Update links to refer to the new entity targetIds
            var logicStructure = placedEntity.GetLogicStructure();
            if (logicStructure?.linkedStructures != null)
            {
                // First remove any dangling links from references to other entities in the group
                logicStructure.linkedStructures.RemoveAll(x => !IsTargetIdIncluded(x.targetId));
                foreach (var linkedStructure in logicStructure.linkedStructures)
                {
                    if (targetIdMigrationMap.TryGetValue(linkedStructure.targetId, out var newTargetId))
                    {
                        linkedStructure.targetId = newTargetId;
                    }
                }
            }

            if (placedEntity is ItemConveyor placedConveyor)
            {
                // Temp parent/child targets are remapped only when the map holds them. Links are
                // finalized after the remap and before FinalizeLoadFromData.
                if (targetIdMigrationMap.TryGetValue(placedConveyor.tempParentMoverTarget, out var newParentTargetId))
                {
                    placedConveyor.tempParentMoverTarget = newParentTargetId;
                }
                if (targetIdMigrationMap.TryGetValue(placedConveyor.tempChildMoverTarget, out var newChildTargetId))
                {
                    placedConveyor.tempChildMoverTarget = newChildTargetId;
                }

                placedConveyor.FinalizeConveyorLinks();
                placedConveyor.FinalizeLoadFromData();
            }
            else if (placedEntity is Structure placedStructure)
            {
                // Conveyors are matched first, so they never reach the Structure or Building
                // branches.
                placedStructure.FinalizeLoadFromData();
            }
            else if (placedEntity is Building placedBuilding)
            {
                placedBuilding.FinalizeLoadFromData();
            }
        }

        if (!GameManager.Instance.creativeMode)
        {
            // Subtracts the whole group's cost once; totalBuildCost is filled by
            // PerformCalcTotalBuildCost from the clipboard contents.
            GameManager.Instance.SubtractFromShared(totalBuildCost);
        }

        TileHighlightManager.Instance.areOverlayHighlightsStale = true;

        // Only the scratch list is cleared here; the ID map is still needed below for behavior
        // targets.
        placedEntities.Clear();

        // Copied from BuildManager.Place
        bm.ProcessMetadataQueue();
        // Drains the metadata queue (buildings queued metadata while pasting) and the process
        // queue before agent behaviors are loaded.
        ProcessQueue.Process();

        // Inverse of the migration map. Example: 42→1007 becomes 1007→42, used to restore the
        // clipboard's original IDs after loading.
        var reverseTargetIdMap = new Dictionary<int, int>();
        foreach (var pair in targetIdMigrationMap)
        {
            reverseTargetIdMap[pair.Value] = pair.Key;
        }
        foreach (var item in entityClipboard.groupData)
        {
            // Only agent items load behaviors. This runs after all pastes and queue processing, so
            // behavior targets can point at any pasted member by its new ID.
            if (item.copiedData is AgentData copiedAgentData)
            {
                foreach (var copiedBehaviorData in copiedAgentData.behaviors)
                {
                    // Behavior targets are rewritten to the new ids. This changes the clipboard's
                    // copied data itself, so they are swapped back after loading.
                    copiedBehaviorData.SwapTargets(targetIdMigrationMap);
                }
                copiedAgentData.LoadBehavior();
                foreach (var copiedBehaviorData in copiedAgentData.behaviors)
                {
                    copiedBehaviorData.SwapTargets(reverseTargetIdMap);
                }
            }
        }
    }

    /// <summary>
    /// Dispatches on the copied data type and places each item at the actualPlacementPos the
    /// clipboard computed. Other data types yield null.
    /// </summary>
    WorldEntity TryPasteItem(EntityClipboardItem item, GridPos anchorPos)
    {
        WorldEntity newEntity = null;
        if (item.copiedData is BuildingData buildingData)
        {
            newEntity = TryPasteBuilding(buildingData, item.actualPlacementPos);
        }
        else if (item.copiedData is StructureData structureData)
        {
            newEntity = TryPasteStructure(structureData, item.actualPlacementPos, item.calculatedStructureLayerResult);
        }
        else if (item.copiedData is AgentData agentData)
        {
            newEntity = TryPasteWorker(agentData, item.attachData);
        }

        return newEntity;
    }

    /// <summary>
    /// Prepares the copied agent data before creating the agent from it. The inventory and train
    /// properties are removed from the clipboard's copied data itself, so later pastes of the same
    /// clipboard also lack them.
    /// </summary>
    WorldEntity TryPasteWorker(AgentData agentData, AttachData attachData)
    {
        if (agentData == null)
        {
            return null;
        }

        // The fresh ID is written into the copied data before CreateAgent. It is taken even if the
        // occupied-node check below then returns null.
        int newId = TargetManager.GetNextID();
        agentData.targetID = newId;

        var primary = attachData.occupiedNode;
        if (primary == null)
        {
            return null;
        }

        // Don't include inventory (containing probably belongs belongs to its regular paste,
        // not this group.)
        agentData.inventory = null;
        agentData.RemoveProperty("trainWater");
        agentData.RemoveProperty("trainFuel");

        // Apply attach data before creation, overriding
        // position-derived movedir/down data.
        agentData.ApplyAttachData(attachData);

        ItemConveyor agent = agentData.CreateAgent();
        if (agent == null)
        {
            return null;
        }
        agent.PerformCreateFromCursor(agent.type);
        Menu.OnConditionStateChanged();

        // The new agent starts in PendingPath after creation and cursor setup.
        agent.moveState = MoveState.PendingPath;
        GameManager.Instance.OnCraftedAgent(agent.type);

        return agent;
    }

    /// <summary>
    /// Creates the building under a fresh target ID, caps its worker assignment to free population,
    /// then loads the copied data.
    /// </summary>
    Building TryPasteBuilding(BuildingData buildingData, GridPos placementPos)
    {
        if (buildingData == null)
        {
            return null;
        }

        int newId = TargetManager.GetNextID();

        Building building = bm.CreateBuilding(buildingData.type, placementPos, buildingData.facingDir, newId);

        // Cap worker assignments for cases where total group size
        // exceeds population limit.
        bool isCreative = GameManager.Instance.creativeMode;
        if (!isCreative && buildingData.TryGetInt("workersAssigned", out var assigned))
        {
            var gm = GameManager.Instance;
            // Example: populationMax 20 and populationCurrent 18 give capacity 2. An assignment of
            // 5 becomes 2, an assignment of 1 is kept, and at 20 of 20 it becomes 0. SetInt
            // changes the clipboard's copied data.
            int workerCapacity = gm.populationMax - gm.populationCurrent;
            // If no space left, reset worker value to 0 and leave it idle
            if (workerCapacity <= 0)
            {
                buildingData.SetInt("workersAssigned", 0);
            }
            // Otherwise reduce to what's available
            else if (assigned > workerCapacity)
            {
                buildingData.SetInt("workersAssigned", workerCapacity);
            }
        }

        building.PerformLoadFromData(buildingData); // w/state
        // After the state-bearing load, item sources are removed and metadata is queued; Perform
        // drains that queue through bm.ProcessMetadataQueue after all items are pasted.
        building.RemoveItemSources();
        building.QueueBlockMetadata();
        building.QueueLinkablePositions();
        building.OnWorldPositionChanged();
        building.flagReassessAllRecipes = true;
        building.ClearStateData();
        building.UpdateDisplay();
        GameManager.Instance.OnPlayerCreatedBuilding(building);

        return building;
    }
    /// <summary>
    /// Buildings add their cost including upgrades, and structures add the cached cost for their
    /// type. Agent items add nothing here.
    /// </summary>
    protected override void PerformCalcTotalBuildCost()
    {
        foreach (var item in entityClipboard.groupData)
        {
            if (item.copiedEntity is Building building)
            {
                building.AddTotalCostAndUpgradesToList(totalBuildCost);
            }
            else if (item.copiedEntity is Structure structure)
            {
                totalBuildCost.AddList(Crafting.GetCachedStructureCost(structure.type));
            }
        }
    }

    /// <summary>
    /// Creates a structure from copied data if its layer result is allowed. Without paste appending
    /// only DefaultValid passes; with appending, any result except Block passes.
    /// </summary>
    Structure TryPasteStructure(StructureData structureData, GridPos placementPos, StructureLayerResult layerResult)
    {
        if (structureData == null)
        {
            return null;
        }

        // Just like with the copy tool, if appending is not allowed, check the layer result
        if (!GameManager.allowPasteAppending)
        {
            if (layerResult != StructureLayerResult.DefaultValid)
            {
                Debug.LogError($"Tried to paste structure with non-default layer result {layerResult}");
                return null;
            }
        }
        else
        {
            // Shouldn't be blocked here because blocking isn't appending
            if (layerResult == StructureLayerResult.Block)
            {
                Debug.LogError($"Tried to paste structure with blocked result");
                return null;
            }
        }

        // Created with int.MaxValue as its ID. Structures with logic are then registered with
        // TargetManager, while others keep int.MaxValue as targetID.
        var structure = BlockManager.Instance.CreateStructure(structureData.structureType, placementPos, structureData.facingDir, int.MaxValue);
        if (structure.logicStructure != null)
        {
            TargetManager.Add(structure);
        }
        else
        {
            structure.targetID = int.MaxValue;
        }

        structure.RemoveItemSources(); // Because creating will automatically add item source and targets (if has logic)
        structure.PerformLoadFromData(structureData);
        structure.QueueLinkablePositions();
        structure.OnWorldPositionChanged();

        return structure;
    }
}
