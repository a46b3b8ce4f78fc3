/*
 * Copies settings from one world entity and pastes them onto others. CopyPropertiesFrom first
 * clears every copied field, then fills them by entity kind: building, structure or item conveyor.
 * PasteTo reads those fields back and applies each only where the target's kind and, for slots and
 * recipes, its exact type match. The pipette methods can also set the cursor to build the same
 * kind of entity. The copied fields persist between calls, so a paste without a prior copy finds
 * cleared values that it skips.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CopyPropertiesTool
{
    static CustomCursor cursor { get {return CustomCursor.Instance;}}

    bool copiedActiveState;
    /// <summary>
    /// Separates "copied an inactive state" from "copied no state", so PasteTo leaves the active
    /// state alone when the source had none.
    /// </summary>
    bool hasCopiedActiveState;

    // building
    BuildingType copiedBuildingType;
    /// <summary>
    /// Null means no filter was copied, and every paste branch then skips filters.
    /// </summary>
    public EntityFilterList copiedItemFilter;

    // worker
    ItemType copiedWorkerType;

    /// <summary>
    /// Recipe types assigned to the copied building; PasteTo diffs the target's recipes against
    /// this list.
    /// </summary>
    readonly List<RecipeType> copiedRecipeList;
    /// <summary>
    /// Scratch lists for the recipe diff, cleared at the start of every PasteTo.
    /// </summary>
    readonly List<RecipeType> recipesToAdd;
    readonly List<RecipeType> recipesToRemove;
    /// <summary>
    /// Slots read from the source, matched by index against the target's slots when pasting.
    /// </summary>
    readonly List<ItemSlot> copiedItemSlots;

    /// <summary>
    /// Filled by Structure.GetData and passed to PerformPasteData; it is cleared rather than
    /// replaced between copies.
    /// </summary>
    readonly StructureData copiedStructureData;
    AgentData copiedAgentData;

    public CopyPropertiesTool()
    {
        copiedRecipeList = new List<RecipeType>();
        recipesToAdd = new List<RecipeType>();
        recipesToRemove = new List<RecipeType>();
        copiedItemSlots = new List<ItemSlot>();

        copiedStructureData = new StructureData();
        copiedAgentData = new AgentData();
    }

    public void PipettePropertiesAndCursorStateFromCurrentSelection()
    {
        // The three pipette entry points differ only in the source they read: the single selected
        // entity, the single highlighted entity (properties only, cursor untouched), or
        // cursor.EntityToPipette.
        WorldEntity singleEntity = cursor.selectedWorldEntities.SingleSelectedEntity();
        if (singleEntity != null)
        {
            CopyPropertiesFrom(singleEntity);
            UpdateCursorWithEntityProperties(singleEntity);
        }
    }
    public void PipettePropertiesFromCurrentHighlight()
    {
        WorldEntity singleEntity = cursor.highlightedWorldEntities.SingleSelectedEntity();
        if (singleEntity != null)
        {
            CopyPropertiesFrom(singleEntity);
        }
    }
    public void PipettePropertiesAndCursorFromCurrentHighlight()
    {
        WorldEntity singleEntity = cursor.EntityToPipette();
        if (singleEntity != null)
        {
            CopyPropertiesFrom(singleEntity);
            UpdateCursorWithEntityProperties(singleEntity);
        }
    }
    /// <summary>
    /// Points the cursor at a build action for the same kind of entity and copies its facing
    /// direction. For structures, the path dir and access type are also pushed into the
    /// create-structure action when that action is active.
    /// </summary>
    public void UpdateCursorWithEntityProperties(WorldEntity t)
    {
        Structure s = t as Structure;
        if (s != null)
        {
            cursor.ApplyDir(s.facingDir);
            cursor.TrySetCursor(EntityId.FromStructure(s.type));
            CursorActionCreateStructure csc = cursor.primaryAction as CursorActionCreateStructure;
            if (csc != null)
            {
                if (Structure.UsesSpecifiedPathDirCursor(s.type))
                {
                    MultiPathRoot mpr = s as MultiPathRoot;
                    if (mpr != null)
                    {
                        // A path dir is assigned only when the structure type uses a specified
                        // path-dir cursor and the structure is a MultiPathRoot.
                        csc.AssignPathDir(mpr.DerivedCursorPathDir());
                    }
                }
                RailStop rs = s as RailStop;
                if (rs != null)
                {
                    csc.accessType = rs.accessType.value;
                    return;
                }
                PipeTransmitterStructure pts = s as PipeTransmitterStructure;
                if (pts != null)
                {
                    csc.accessType = pts.DerivedAccessType();
                    return;
                }
            }
        }
        else
        {
            Building b = t as Building;
            if (b != null)
            {
                cursor.ApplyDir(b.facingDir);
                cursor.TrySetCursor(EntityId.FromBuilding(b.type));
                return;
            }
            // An item source resets the direction to 0 but changes the cursor only when its item
            // maps to a farming action. The else below belongs to this check, so agents and
            // conveyors are tested only for entities that are not item sources.
            ItemSource source = t as ItemSource;
            if (source != null)
            {
                cursor.ApplyDir(0);
                FarmingAction action = Item.FarmingActionForItemType(source.item);
                if (action != FarmingAction.None)
                {
                    cursor.TrySetCursor(EntityId.FromFarmingAction(action));
                    return;
                }
            }
            else
            {
                ItemAgent agent = t as ItemAgent;
                if (agent != null)
                {
                    int moveDirInt = (int)agent.moveDir;
                    // Any move dir value of 4 or more is folded to 0 before being applied, so 5
                    // becomes 0.
                    if (moveDirInt >= 4) { moveDirInt = 0; }
                    cursor.ApplyDir(moveDirInt);
                    cursor.TrySetCursor(EntityId.FromItemConveyor(agent.type));
                    return;
                }
                ItemConveyor conveyor = t as ItemConveyor;
                if (conveyor != null)
                {
                    // Unlike the agent branch, only MoveDir.None is mapped to 0 here; other values
                    // are cast unchanged.
                    if (conveyor.moveDir == MoveDir.None)
                    {
                        cursor.ApplyDir(0);
                    }
                    else
                    {
                        cursor.ApplyDir((int)conveyor.moveDir);
                    }
                    cursor.TrySetCursor(EntityId.FromItemConveyor(conveyor.type));
                    return;
                }
                else
                {
                    // Any remaining entity kind sets the cursor to EntityId.None.
                    cursor.TrySetCursor(EntityId.None);
                }
            }
        }
    }

    void CopyPropertiesFrom(WorldEntity singleEntity)
    {
        // Clearing first keeps values from an earlier copy from leaking into this one. The kinds
        // are tested in the order Building, Structure, ItemConveyor, and the first match returns.
        Clear();
        if (singleEntity == null) return;

        Building building = singleEntity as Building;
        if (building != null)
        {
            copiedBuildingType = building.type;
            if (building.itemFilter != null)
            {
                copiedItemFilter = building.itemFilter.GetCopy();
            }

            if (building.currentlyAssignedRecipes != null)
            {
                foreach (RecipeInstance recipe in building.currentlyAssignedRecipes)
                {
                    copiedRecipeList.Add(recipe.type);
                }
            }
            copiedItemSlots.AddRange(building.slotInventory.itemSlotList.itemSlots);
            BlockManager.Instance.PlayTargetingParticles(building);
            return;
        }
        Structure structure = singleEntity as Structure;
        if (structure != null)
        {
            // The filter comes from a PathLogicStructure or otherwise a Grabber. A later
            // PipeTransmitterStructure match replaces it.
            PathLogicStructure p = singleEntity as PathLogicStructure;
            if (p != null)
            {
                copiedItemFilter = p.itemFilter.GetCopy();
            }
            else
            {
                Grabber g = singleEntity as Grabber;
                if (g != null)
                {
                    copiedItemFilter = g.itemFilter.GetCopy();
                }
            }
            LogicStructure p2 = structure.logicStructure;
            if (p2 != null)
            {
                if (p2.activeState != null)
                {
                    copiedActiveState = p2.activeState.value;
                    hasCopiedActiveState = true;
                }
            }
            PipeTransmitterStructure t = singleEntity as PipeTransmitterStructure;
            if (t != null)
            {
                copiedItemFilter = t.itemFilter.GetCopy();
            }
            structure.GetData(copiedStructureData);
            BlockManager.Instance.PlayTargetingParticles(structure.block.Position);
            return;
        }
        ItemConveyor itemConveyor = singleEntity as ItemConveyor;
        if (itemConveyor != null)
        {
            copiedWorkerType = itemConveyor.type;
            SlotInventory inv = itemConveyor.inventory as SlotInventory;
            if (inv != null)
            {
                copiedItemSlots.AddRange(inv.itemSlotList.itemSlots);
            }
            else
            {
                SingleItemInventory singleInv = itemConveyor.inventory as SingleItemInventory;
                if (singleInv != null)
                {
                    copiedItemSlots.Add(singleInv.singleItemSlot);
                }
            }
            BlockManager.Instance.PlayTargetingParticles(itemConveyor);
            if (itemConveyor.itemFilter != null)
            {
                copiedItemFilter = itemConveyor.itemFilter.GetCopy();
            }

            // This sits inside the conveyor branch, so agent data is copied only from an entity
            // that is both an ItemConveyor and an ItemAgent.
            ItemAgent itemAgent = singleEntity as ItemAgent;
            if (itemAgent != null)
            {
                copiedAgentData = itemAgent.GetData();
            }
        }
    }

    /// <summary>
    /// Pastes to every selected entity, and to highlighted entities only when no selection is
    /// assigned. The cursor reverts to select when the single selection is an agent or there is no
    /// single selection.
    /// </summary>
    public void PasteToCurrent()
    {
        foreach (WorldEntity entity in cursor.selectedWorldEntities.worldEntities)
        {
            PasteTo(entity);
        }
        if (!cursor.selectedWorldEntities.isAssigned)
        {
            foreach (WorldEntity entity in cursor.highlightedWorldEntities.worldEntities)
            {
                PasteTo(entity);
            }
        }
        WorldEntity singleEntity = cursor.selectedWorldEntities.SingleSelectedEntity();
        if (singleEntity is ItemAgent || singleEntity == null)
        {
            cursor.RevertToSelect();
        }
    }

    public void PasteTo(WorldEntity singleEntity)
    {
        // The scratch lists are reset before the null check, so they never carry data from a
        // previous target.
        recipesToAdd.Clear();
        recipesToRemove.Clear();
        if (singleEntity == null) return;

        Building building = singleEntity as Building;
        if (building != null)
        {
            // A filter pastes onto any building that has one, but slots and recipes require the
            // same building type.
            if (copiedItemFilter != null)
            {
                building.itemFilter?.ChangeValue(copiedItemFilter);
            }
            if (building.type == copiedBuildingType)
            {
                // Slots pair by index up to the shorter list, so 4 copied slots onto 3 target
                // slots fill the first 3.
                for (int i = 0; i < copiedItemSlots.Count; i++)
                {
                    if (i >= building.slotInventory.itemSlotList.itemSlots.Count) { break; }
                    ItemSlot sourceSlot = copiedItemSlots[i];
                    ItemSlot targetSlot = building.slotInventory.itemSlotList.itemSlots[i];
                    targetSlot.active = sourceSlot.active;
                    targetSlot.designatedItemType = sourceSlot.designatedItemType;
                    targetSlot.slotPackageSetting = sourceSlot.slotPackageSetting;
                }

                if (building.currentlyAssignedRecipes != null)
                {
                    // Example: the target has A and B, the copy has B and C, and C is valid for
                    // the building type; then A is removed, C is added and B is untouched.
                    // Removals run before additions, and production states are reassessed
                    // afterwards.
                    List<RecipeType> validRecipes = Crafting.PotentialRecipeTypesForBuilding(building.type);
                    foreach (RecipeInstance ri in building.currentlyAssignedRecipes)
                    {
                        bool keepRecipe = copiedRecipeList.Contains(ri.type);
                        if (!keepRecipe)
                        {
                            recipesToRemove.Add(ri.type);
                        }
                    }
                    foreach (RecipeType recipe in copiedRecipeList)
                    {
                        bool keepRecipe = building.IsRecipeTypeAssigned(recipe);
                        if (!keepRecipe)
                        {
                            if (validRecipes.Contains(recipe))
                            {
                                recipesToAdd.Add(recipe);
                            }
                        }
                    }
                    foreach (RecipeType recipe in recipesToRemove)
                    {
                        building.SetActiveRecipe(recipe, false);
                    }
                    foreach (RecipeType recipe in recipesToAdd)
                    {
                        building.SetActiveRecipe(recipe, true);
                    }
                    building.AssessAllRecipeProductionStates();
                }
            }
            BlockManager.Instance.PlayTargetingParticles(building);
        }
        else
        {
            Structure structure = singleEntity as Structure;
            if (structure != null)
            {

                PathLogicStructure p = singleEntity as PathLogicStructure;
                if (p != null)
                {
                    if (copiedItemFilter != null)
                    {
                        p.itemFilter.ChangeValue(copiedItemFilter);
                    }
                }
                else
                {
                    Grabber g = singleEntity as Grabber;
                    if (g != null)
                    {
                        if (copiedItemFilter != null)
                        {
                            g.itemFilter.ChangeValue(copiedItemFilter);
                        }
                    }
                }
                // The active state is pasted only when the source had one.
                if (hasCopiedActiveState)
                {
                    // Null-conditionals skip structures that have no logic structure or no active
                    // state.
                    structure.logicStructure?.activeState?.ChangeValue(copiedActiveState);
                }
                PipeTransmitterStructure t = singleEntity as PipeTransmitterStructure;
                if (t != null)
                {
                    if (copiedItemFilter != null)
                    {
                        t.itemFilter?.ChangeValue(copiedItemFilter);
                    }
                }
                // Structure data is pasted even when the source was not a structure, in which case
                // it holds only what Clear left.
                structure.PerformPasteData(copiedStructureData);
                BlockManager.Instance.PlayTargetingParticles(structure.block.Position);
            }
            else
            {
                ItemConveyor itemConveyor = singleEntity as ItemConveyor;
                if (itemConveyor != null)
                {
                    BlockManager.Instance.PlayTargetingParticles(itemConveyor);
                    SlotInventory inv = itemConveyor.inventory as SlotInventory;
                    // Slots are pasted only to the same worker type, and slots whose base type is
                    // WorkerTransportDedicated are never overwritten.
                    if (inv != null && itemConveyor.type == copiedWorkerType)
                    {
                        for (int i = 0; i < copiedItemSlots.Count; i++)
                        {
                            if (i >= inv.itemSlotList.itemSlots.Count) { break; }
                            ItemSlot sourceSlot = copiedItemSlots[i];
                            ItemSlot targetSlot = inv.itemSlotList.itemSlots[i];
                            if (targetSlot.baseSlotType != SlotType.WorkerTransportDedicated)
                            {
                                targetSlot.active = sourceSlot.active;
                                targetSlot.designatedItemType = sourceSlot.designatedItemType;
                                targetSlot.slotPackageSetting = sourceSlot.slotPackageSetting;
                            }
                        }
                    }
                    else
                    {
                        SingleItemInventory singleInv = itemConveyor.inventory as SingleItemInventory;
                        // A single-slot inventory takes the first copied slot, so it needs at
                        // least one slot copied from the same worker type.
                        if (singleInv != null && copiedItemSlots.Count > 0 && itemConveyor.type == copiedWorkerType)
                        {
                            ItemSlot sourceSlot = copiedItemSlots[0];
                            ItemSlot targetSlot = singleInv.singleItemSlot;
                            if (targetSlot.baseSlotType != SlotType.WorkerTransportDedicated)
                            {
                                targetSlot.active = sourceSlot.active;
                                targetSlot.designatedItemType = sourceSlot.designatedItemType;
                                targetSlot.slotPackageSetting = sourceSlot.slotPackageSetting;
                            }
                        }
                    }
                    if (copiedItemFilter != null)
                    {
                        itemConveyor.itemFilter?.ChangeValue(copiedItemFilter);
                    }
                    // Agent data is pasted without any worker-type check.
                    itemConveyor.PerformPasteData(copiedAgentData);
                }
            }
        }
        // Every non-null target, whatever its kind, then gets a property-change notification and a
        // menu refresh.
        singleEntity.OnPropertyChanged();
        Menu.Instance.TestForStateDisplayChange(singleEntity, false);
        Menu.Instance.actionButtonPanel.TestForDisplayRebuild(singleEntity);
    }

    /// <summary>
    /// Resets every copied field to None, false, null or empty, which are the values PasteTo treats
    /// as "nothing to paste".
    /// </summary>
    void Clear()
    {
        copiedWorkerType = ItemType.None;
        copiedItemSlots.Clear();
        copiedBuildingType = BuildingType.None;
        copiedActiveState = false;
        hasCopiedActiveState = false;
        copiedItemFilter = null;
        copiedRecipeList.Clear();
        copiedStructureData.Clear();
        copiedAgentData.Clear();
    }
}
