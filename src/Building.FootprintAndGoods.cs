/*
 * Runs a building's share of production, placement and goods logistics. ConsumeRecipeInputs takes
 * a recipe's inputs out of player resources or the slot inventory, and OnCrafted sends each output
 * to research, player resources or inventory. Each of the two raises OnInventoryChanged once, and
 * only when the inventory was touched. Static helpers turn a building type, grid position and
 * facing into footprint, foundation, support and occupied cells, which LoadObstructingPositions
 * and ClearObstructingPositions use to mark and unmark blocks. CalcInventoryMetadata rebuilds the
 * goods caches in a fixed order, because the requested-goods list reads the accepted-goods cache
 * built just before it. Several helpers return shared, reused collections that the next call
 * overwrites.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public partial class Building : BehaviorTarget, ITargetable
{
    /// <summary>
    /// Sends each nonzero input to one of three sinks, in branch order: currency is taken from the
    /// player's resources, a non-physical utility goes to ConsumeUtilityInput, and anything else is
    /// removed from the slot inventory. Because currency is tested first, a currency type never
    /// reaches the utility or inventory branches.
    /// </summary>
    public void ConsumeRecipeInputs(RecipeInstance recipeInstance)
    {
        bool occupyingModified = false;

        foreach (ItemCount input in recipeInstance.inputs)
        {      
            // skip 0 count, not possible to return an item with 0 count
            if (input.count == 0)
                continue;
            
            if (Item.IsCurrency(input.itemType) )
            {
                // In creative mode currency inputs cost nothing, but the loop still goes on to the
                // remaining inputs.
                if (!GameManager.Instance.creativeMode) // infinite resources in creative mode
                {
                    // The count is negated, so an input of 30 takes 30 off the player's stock of
                    // that resource.
                    GameManager.Instance.ModifyPlayerResource(targetID, input.itemType, -input.count);
                }
            }
            else if( Item.IsUtility(input.itemType) && !Item.IsPhysicalUtility(input.itemType))
            {
                ConsumeUtilityInput(input);
                occupyingModified = true;
            }
            else 
            {   
                // physical inventory item
                slotInventory.RemoveRecipeIngredient(input.itemType, input.count);
                occupyingModified = true;
            }    
        }

        // The flag makes one notification stand for all inputs, and a recipe that costs only
        // currency raises no inventory change at all.
        if (occupyingModified)
        {
            OnInventoryChanged(InventoryChangeMode.Remove);
        }
    }

    public string Label()
    {
        return type.ToString() + " " + targetID.ToString();
    }

    public override string ToString()
    {
        return Label();
    }

    /// <summary>
    /// Applies the result of a finished craft. A null recipe is logged and ignored. Otherwise the
    /// category picks the outcome: a research purchase is recorded, upgrade-like categories apply
    /// an upgrade by recipe type, and every other category goes through its outputs one by one.
    /// Manually triggered recipes then recompute the alert state, and any inventory change is
    /// announced once, as an Add.
    /// </summary>
    public virtual void OnCrafted(RecipeInstance craftedRecipe)
    {
        if (craftedRecipe == null)
        {
            Debug.LogError("Null recipe in OnCrafted in building " + this + " " + targetID.ToString());
            return;
        }

        // The flag is cleared before the refresh, so the display update runs only on the first
        // craft after the flag was set.
        if (flagForEnvironmenalEffect)
        {
            flagForEnvironmenalEffect = false;
            UpdateDisplay();
        }

        bool occupyingModified = false;

        if (craftedRecipe.category == RecipeCategory.ResearchPurchase)
        {
            // Only the first output is read, so a research-purchase recipe must have at least one
            // output or the indexing throws.
            Debug.Log("Purchased research!" + craftedRecipe.outputs[0].itemType);

            GameManager.Instance.researchPurchased.Add(craftedRecipe.outputs[0].itemType);
        }
        else if (craftedRecipe.category == RecipeCategory.Upgrade || 
            craftedRecipe.category == RecipeCategory.Trigger ||
            craftedRecipe.category == RecipeCategory.InventoryIncrease ||
            craftedRecipe.category == RecipeCategory.ProductionUpgrade || 
            craftedRecipe.category == RecipeCategory.ProductionBooster)
        {
            ApplyUpgrade(craftedRecipe.type);
        }
        else
        {
            // non upgrade - default outcome of most recipes
            foreach (ItemCount output in craftedRecipe.outputs)
            {
                // Agents and conveyors are skipped here and nothing is produced for them by this
                // method.
                if (Item.IsItemAgent(output.itemType) || Item.IsConveyor(output.itemType))
                {
                    continue;
                }

                if (Item.IsUpgrade(output.itemType))
                {
                    // An upgrade output in a non-upgrade recipe is logged, and the loop carries on
                    // with the next output.
                    Debug.LogError("Should not be crafting upgrades if recipe category is not an upgrade");
                }
                else if (Item.IsResearch(output.itemType))
                {
                    GameManager.Instance.ModifyPlayerResearch(targetID, output.itemType, output.count, out bool addedNewResearch);
                    // When this craft adds new research, the recipe instance is marked with
                    // cancelRestart.
                    if (addedNewResearch)
                    {
                        // going to reset the list
                        craftedRecipe.cancelRestart = true;
                    }
                }
                else if (Item.IsPhysicalUtility(output.itemType))
                {
                    // Physical utilities take the same capacity-checked path as ordinary items, so
                    // a full inventory makes them produce nothing.
                    if (TryProducePhysicalOutput(output))
                    {
                        occupyingModified = true;
                    }
                }
                else if (Item.IsUtility(output.itemType))
                {
                    // non-physical utilities such as "Buildables" produce nothing here
                }
                else if (Item.IsCurrency(output.itemType))
                {
                    // Currency is granted here only if the template did not already grant it when
                    // production started, which keeps the same output from paying twice. None
                    // types and counts of zero or below are skipped.
                    if (!craftedRecipe.recipeTemplate.provideCurrencyAtProductionStart
                        && output.itemType != ItemType.None && output.count > 0)
                    {
                        ShowCurrencyGainAlert(output.itemType, output.count);
                        GameManager.Instance.ModifyPlayerResource(targetID, output.itemType, output.count);
                    }

                }
                else if (Item.IsRandomFilter(output.itemType))
                {
                    // pick a random item from this filter, to produce
                    ItemType pickedItem = Item.RandomItemFromFilter(output.itemType);

                    if (pickedItem != ItemType.None)
                    {
                        // The item goes in with SlotFilter.Withdraw.
                        inventory.AddItem(pickedItem, 1, SlotFilter.Withdraw);
                        occupyingModified = true;
                    }
                }
                else if (Item.IsFilter(output.itemType))
                {
                    // A filter that is not random names no single item to make, so it is logged
                    // and produces nothing.
                    Debug.LogError("Tried outputting non-random filter: " + output.itemType.ToString());
                }
                else if (TryProducePhysicalOutput(output))
                {
                    occupyingModified = true;
                }
            }
        }
            
        // The template is looked up again by type rather than read from the instance.
        if (Crafting.GetRecipe(craftedRecipe.type).isManuallyTriggered)
        {
            CalcEntityAlertState();
        }

        if (occupyingModified)
        {
            OnInventoryChanged(InventoryChangeMode.Add);
        }
    }

    /// <summary>
    /// Returns true and adds the output only when at least one unit fits. storableCount is the
    /// smaller of the output count and the remaining capacity, so when the remaining capacity is 0,
    /// storableCount is 0, nothing is added or counted, and the caller leaves its inventory-change
    /// flag unset.
    /// </summary>
    private bool TryProducePhysicalOutput(ItemCount c)
    {
        int storableCount = Mathf.Min(c.count, inventory.RemainingItemCapacity(c.itemType, SlotFilter.None));
        if (storableCount > 0)
        {
            slotInventory.AddRecipeOutput(c.itemType, c.count);
            gm.AddProductionCount(c.itemType, c.count);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns a random harvestable linked source of the given item, or null if there are no links
    /// or none match. The scan starts at a random index and wraps around, so with 4 links and a
    /// start of 2 the order is 2, 3, 0, 1, and the first match is not always the lowest index.
    /// </summary>
    ItemSource RandomLinkedItemSource(ItemType searchType)
    {
        int linkCount = linkedItemSources.childEntities.Count;
        if (linkCount == 0)
        {
            return null;
        }

        // randomize the starting index in case we return early
        // don't want to bias the sampling
        int startIndex = 0;
        if (linkCount > 1)
        {
            // The integer overload of Random.Range excludes its upper bound, so the start lies
            // between 0 and linkCount - 1.
            startIndex = UnityEngine.Random.Range(0, linkCount);
        }

        for (int i = 0; i < linkCount; i++)
        {
            int sourceIndex = (startIndex + i) % linkCount;
            ItemSource candidateSource = linkedItemSources.childEntities[sourceIndex];
            if (candidateSource.item == searchType && candidateSource.IsHarvestable())
            {
                return candidateSource;
            }
        }
        return null;
    }

    /// <summary>
    /// Only Fishery can be placed on water.
    /// </summary>
    public static bool CanFloatOnWater(BuildingType t)
    {
        switch (t)
        {
            case BuildingType.Fishery:
                return true;
        }
        return false;
    }
    /// <summary>
    /// Lists the types whose placement may overlap terrain cells.
    /// </summary>
    public static bool CanOverlapWithTerrain(BuildingType t)
    {
        switch (t)
        {
            case BuildingType.Crate:
            case BuildingType.Well:
            case BuildingType.Pasture:
            case BuildingType.Silo:
            case BuildingType.Mine:
            case BuildingType.WaterPump:
                return true;
        }
        return false;
    }

    /// <summary>
    /// Every type that needs a terrain foundation (Well, Pasture, WaterPump) also needs a terrain
    /// centre, and Mine needs a centre without a foundation.
    /// </summary>
    public static bool RequiresTerrainCenter(BuildingType t)
    {
        if (RequiresTerrainFoundation(t))
        {   
            return true;
        }

        switch (t)
        {
            case BuildingType.Mine:
                return true;
        }

        return false;
    }

    public static bool RequiresTerrainFoundation(BuildingType t)
    {
        switch(t)
        {
            case BuildingType.Well:
            case BuildingType.Pasture:
            case BuildingType.WaterPump:
                return true;
        }
        return false;
    }

    /// <summary>
    /// Does not remove anything itself. It plans removals by adding QueuedResourceRemoval entries
    /// to the caller's queue and returns the total planned, which can be less than numRequired.
    /// Non-overlay sources are used first and overlay sources second, with the same random start in
    /// both passes. For example, if 5 are needed, a non-overlay source holds 3 and an overlay
    /// source holds 4, the queue gets 3 and then 2, and 5 is returned. With no links, or
    /// numRequired of 0 or less, it returns 0 and queues nothing.
    /// </summary>
    int ProduceLinkedResource(ItemType searchType, int numRequired, List<QueuedResourceRemoval> targetRemovalQueue)
    {
        int linkCount = linkedItemSources.childEntities.Count;
        if (linkCount == 0 || numRequired <= 0)
        {
            return 0;
        }

        int harvestTotal = 0;

        int remainingHarvest = numRequired;

        // randomize the starting index in case we return early
        // don't want to bias the sampling
        int startIndex = 0;
        if (linkCount > 1)
        {
            startIndex = UnityEngine.Random.Range(0, linkCount);
        }

        // loop twice: non-overlay sources first, then overlay sources
        for (int loopIndex = 0; loopIndex <= 1; loopIndex++)
        {
            for (int i = 0; i < linkCount; i++)
            {
                int sourceIndex = (startIndex + i) % linkCount;
                ItemSource candidateSource = linkedItemSources.childEntities[sourceIndex];

                // The first pass skips overlay blocks and the second pass skips non-overlay
                // blocks, so each source is looked at in exactly one pass.
                if (loopIndex == 0 && candidateSource.block.isOverlay)
                {
                    continue;
                }
                else if (loopIndex == 1 && !candidateSource.block.isOverlay)
                {
                    continue;
                }

                if (candidateSource.item == searchType && candidateSource.IsHarvestable())
                {
                    // Takes no more than the source holds and no more than is still needed, so the
                    // last source can be only partly drawn on.
                    int harvestCount = Mathf.Min(remainingHarvest, candidateSource.singleItemInventory.totalItemCount);
                    remainingHarvest -= harvestCount;
                    harvestTotal += harvestCount;
                    targetRemovalQueue.Add(new QueuedResourceRemoval(candidateSource.targetID, searchType, harvestCount));

                    if (remainingHarvest <= 0)
                    {
                        return harvestTotal;
                    }
                }
            }
        }
        return harvestTotal;
    }

    /// <summary>
    /// Refreshes everything an upgrade can change. Slots are rebuilt from the current recipes
    /// before the local metadata, consumer happiness is recalculated only when there is an item
    /// consumer, Barn and Base resize their storage, the menus recheck their panels, and the
    /// inventory caches are rebuilt last so they reflect the final slots.
    /// </summary>
    public virtual void OnUpgraded()
    {
        ReconfigureSlotsFromCurrentRecipes();
        CalcLocalMetadata();
        if (null != itemConsumer)
        {
            CheckForConsumptionActivation();
            CalcHappinessProvided();
        }
        GameManager.Instance.OnPlayerUpgradedBuilding(this);

        if (type == BuildingType.Barn || type == BuildingType.Base)
        {
            ResizeInventory();
        }

        Menu.Instance.TestForStateDisplayChange(this);
        Menu.Instance.happinessBoostPanel.TestForDisplayUpdate(this);
        Menu.Instance.actionButtonPanel.TestForDisplayRebuild(this);
        CalcInventoryMetadata();
    }

    /// <summary>
    /// A direct cast, so reading it throws InvalidCastException if the inventory is not a
    /// SlotInventory.
    /// </summary>
    public SlotInventory slotInventory { get { return (SlotInventory) inventory; } }

    /// <summary>
    /// Sets storage capacity from the upgrade level. A Base takes its per-slot capacity from
    /// Base.SlotCapacityForLevel and keeps its current slot count. A Barn keeps 4 slots of 50 ×
    /// (level + 1), so level 0 gives 50, matching the slots first made in LoadFixedItemSlots, and
    /// level 2 gives 150.
    /// </summary>
    void ResizeInventory()
    {
        if (type == BuildingType.Base)
        {
            int baseLevel = LevelOfUpgrade(RecipeType.UpgradeBase);
            int slotCapacity = Base.SlotCapacityForLevel(baseLevel);
            slotInventory.expandableSlotCapacity = slotCapacity;
            slotInventory.ExpandStorage(slotInventory.itemSlotList.itemSlots.Count, Base.SlotCapacityForLevel(baseLevel));
        }
        else if (type == BuildingType.Barn)
        {
            int barnLevel = LevelOfUpgrade(RecipeType.UpgradeBarn);
            int capacity = 50 * (barnLevel+1);
            slotInventory.ExpandStorage(4, capacity);
        }

    }

    /// <summary>
    /// Returns the cells next to the placed footprint that are not part of it. The footprint is
    /// rotated by placeDir and moved to position, then each cell is checked against the first 4
    /// neighbour directions of GridPos.Offset(int), or the first 8 when includeCorners is set. The
    /// result is a set, so a neighbour shared by two footprint cells appears once.
    /// </summary>
    public static HashSet<GridPos> FoundationOuterPositions(BuildingType type, GridPos position, int placeDir, bool includeCorners)
    {
        List<GridPos> fullPositions = GameUtility.GetFreshGridPosList();
        foreach (GridPos localPos in LocalBuildFootprint(type))
        {
            fullPositions.Add(position.Offset(localPos.Rotated(placeDir)));
        }

        int numPositionsToCheck = includeCorners ? 8 : 4;
        HashSet<GridPos> set = GameUtility.GetFreshGridPosSet();

        foreach (GridPos fullPos in fullPositions)
        {
            for (int i = 0; i < numPositionsToCheck; i++)
            {
                GridPos candidatePosition = fullPos.Offset(i);
                // The footprint is a list, so each check scans it in full. This is fine for small
                // footprints but grows with footprint size.
                if (!fullPositions.Contains(candidatePosition))
                {
                    set.Add(candidatePosition);
                }
            }
        }
        return set;        
    }

    /// <summary>
    /// Returns the cell directly below each rotated footprint cell, that is, the cells the building
    /// rests on.
    /// </summary>
    public static HashSet<GridPos> SupportPositions(BuildingType type, GridPos position, int placeDir)
    {   
        HashSet<GridPos> set = GameUtility.GetFreshGridPosSet();
        set.Clear(); 

        foreach (GridPos localPos in LocalBuildFootprint(type))
        {
            var fullPos = position.Offset(localPos.Rotated(placeDir));
            var outsidePos = fullPos.Down;
            set.Add(outsidePos);
        }
        return set;        
    }

    /// <summary>
    /// Returns one static set that is cleared and refilled on every call, so a caller must use or
    /// copy the result before the next call to this method.
    /// </summary>
    public static HashSet<GridPos> FoundationPositions(BuildingType type, GridPos position, int placeDir)
    {   
        if (tempFoundationPositionsList == null)
        {
            tempFoundationPositionsList = new HashSet<GridPos>();
        }
        else
        {
            tempFoundationPositionsList.Clear();
        }
        foreach (GridPos localPos in LocalBuildFootprint(type))
        {
            tempFoundationPositionsList.Add(position.Offset(localPos.Rotated(placeDir)));
        }
        return tempFoundationPositionsList;
    }

    /// <summary>
    /// Adds every cell the building fills, from height footprintBaseOverride up to blockHeight - 1,
    /// with one layer of the rotated footprint per height. With blockHeight 3 and a base override
    /// of 1, layers 1 and 2 are added. If the base is at or above the height, nothing is added. The
    /// caller's set is never cleared here.
    /// </summary>
    public static void GetOccupyingPositions(BuildingType type, GridPos position, int placeDir, HashSet<GridPos> targetSet)
    {
        int blockHeight = Crafting.GetCachedBuildingDef(type).blockHeight;
        int startHeight = Crafting.GetCachedBuildingDef(type).footprintBaseOverride;

        for (int i = startHeight; i < blockHeight; i++)
        {
            foreach (GridPos localPos in LocalBuildFootprint(type))
            {
                GridPos orientedPos = localPos.Rotated(placeDir);
                GridPos rootPos = position.Offset(orientedPos);
                GridPos fullPos = rootPos.Offset(new GridPos(0, i, 0));
                targetSet.Add(fullPos);
            }
        }
    }

    /// <summary>
    /// Width in cells from the def's footprintOverride: 0 gives 3, and any other value f gives 2f -
    /// 1, so 1 gives 1, 2 gives 3 and 3 gives 5.
    /// </summary>
    public static int BuildingFootprintDiameter(BuildingType type)
    {
        int baseFootprint = Crafting.GetCachedBuildingDef(type).footprintOverride;
        if (baseFootprint == 0)
        {
            return 3;
        }
        else
        {
            return 1 + (baseFootprint-1)*2;
        }
    }

    /// <summary>
    /// Override 1 maps to Data.gridPosListZero and 3 maps to Data.gridPosListTwo. Every other
    /// value, including 0 and 2, maps to Data.gridPosListOne, which agrees with
    /// BuildingFootprintDiameter giving 3 for both 0 and 2.
    /// </summary>
    public static HashSet<GridPos> LocalBuildFootprint(BuildingType type)
    {
        int footprint = Crafting.GetCachedBuildingDef(type).footprintOverride;
        if (footprint == 1)
        {
            return Data.gridPosListZero;
        }
        else if (footprint == 3)
        {
            return Data.gridPosListTwo;
        }
        else
        {
            return Data.gridPosListOne;
        }
    }

    /// <summary>
    /// Rebuilds the access points from the def's templates. Each point gets its parent and index
    /// before its world position is computed from the block position and facing. Null templates
    /// leave the building with no access points. Metadata is marked stale in either case.
    /// </summary>
    public void CalcAccessPoints()
    {
        AccessPointTemplate[] templates = def.accessPointTemplates; 
        accessPoints.Clear();
        if (templates != null)
        {
            for (int i =0; i < templates.Length; i++)
            {
                AccessPoint item = new AccessPoint(templates[i]);
                accessPoints.Add(item);
                item.parentBuilding = this;
                item.index = i;
                item.CalcWorldPos(block.Position, facingDir);
                // While loading, points are created but no nav links are built or registered with
                // NavManager.
                if (!TargetManager.isLoading)
                {
                    item.RecalcNavLink();
                    NavManager.Instance.AddAccessPoint(item);
                }
            }
        }

        isAccessPointMetadataStale = true;
    }

    /// <summary>
    /// Returns the starting access templates for a type. Null means no access points, and
    /// RailStation is the only type here with both an Out and an In point.
    /// </summary>
    public static AccessPointTemplate[] DefaultAccessPoints(BuildingType type)
    {
        switch (type)
        {
            case BuildingType.Lodge:
                return new AccessPointTemplate[] {new AccessPointTemplate(AccessType.In, 2, 0, 2)};

            case BuildingType.Crate:
            case BuildingType.Base:
            case BuildingType.Construction:
            case BuildingType.Extractor:
            case BuildingType.Market:
            case BuildingType.School:
            case BuildingType.Incinerator:
            case BuildingType.Void:
            case BuildingType.GeneralGoods:
            case BuildingType.Hospital:
            case BuildingType.SpecialtyGoods:
            case BuildingType.OmniTemple:
            case BuildingType.FancyFoods:
                return null;

            case BuildingType.Well:
            case BuildingType.Diffuser:
            case BuildingType.PowerGear:
            case BuildingType.Recharger:
            case BuildingType.Silo:
            case BuildingType.FireShrine:
            case BuildingType.WaterShrine:
            case BuildingType.EarthShrine:
            case BuildingType.AirShrine:
            case BuildingType.WaterPump:
            case BuildingType.ItemGenerator:
                return new AccessPointTemplate[] {new AccessPointTemplate(AccessType.Out, 2, 0, 1)};

            case BuildingType.RailStation:
                return new AccessPointTemplate[] {new AccessPointTemplate(AccessType.Out, 2, 0, 2),
                    new AccessPointTemplate(AccessType.In, 0, 0, -2)};

            default:
                return new AccessPointTemplate[] {new AccessPointTemplate(AccessType.Out, 2, 0, 2)};
        }
    }

    /// <summary>
    /// True for the four elemental shrine types only.
    /// </summary>
    static bool IsShrine(BuildingType testType)
    {
        switch (testType)
        {
            case BuildingType.FireShrine:
            case BuildingType.WaterShrine:
            case BuildingType.EarthShrine:
            case BuildingType.AirShrine:
                return true;

            default:
                return false;
        }
    }

    /// <summary>
    /// Only Lodge counts as a house here.
    /// </summary>
    public static bool IsHouse(BuildingType testType)
    {
        switch (testType)
        {
            case BuildingType.Lodge:
                return true;

            default:
                return false;
        }
    }

    /// <summary>
    /// Rebuilds the fixed slots without losing contents. Items are snapshotted before the inventory
    /// and slot list are cleared, then the slots are rebuilt, a Base is resized to its upgrade
    /// level, and the snapshot is added back.
    /// </summary>
    public void ReconfigureFixedItemSlots()
    {
        ItemList storedItems = inventory.ToItemList();
        slotInventory.Clear();

        slotInventory.itemSlotList.itemSlots.Clear();
        LoadFixedItemSlots();

        // A pattern-matching switch on the runtime type, so only a Base instance resizes here.
        switch(this)
        {
            case Base theBase:
                theBase.ResizeInventory();
                break;
        }

        slotInventory.TryAddList(storedItems);
    }

    /// <summary>
    /// Adds one input slot for each fixed input item that has no designated slot yet. Because of
    /// that check, repeated calls do not add duplicate slots.
    /// </summary>
    public void AddReservedSlots()
    {
        foreach(ItemType type in fixedInputItems)
        {
            if (!slotInventory.itemSlotList.HasDesignatedSlot(type))
            {
                ItemSlot slot = new ItemSlot(
                    SlotType.Input, 
                    type,
                    Data.ExpandableInventoryCapacity);
                inventory.AddSlot(slot);
                slot.isFilterConversion = Item.IsConversionFilter(type);
            }
        }
    }

    /// <summary>
    /// Adds the reserved input slots first and then the per-type slots. Nothing is cleared here, so
    /// a second call without ReconfigureFixedItemSlots would add the type's slots again. Types in
    /// the empty case, or not listed, get only the reserved slots.
    /// </summary>
    public void LoadFixedItemSlots()
    {
        Inventory theInventory = this.inventory;

        AddReservedSlots();

        switch (type)
        {
            case BuildingType.Lodge:
                for(int i = 0; i < 5; i++) 
                {
                    theInventory.AddSlot(new ItemSlot(SlotType.Input, ItemType.None, Data.HouseCapacityPerItem));
                }
                break;

            case BuildingType.Barn:
                theInventory.CreateStorageSlots(4, 50);
                break;

            case BuildingType.RailStation:
                theInventory.CreateStorageSlots(8, 200);
                break;

            case BuildingType.Well:
                theInventory.AddSlot(new ItemSlot(SlotType.Output, ItemType.Water, 10));
                break;

            case BuildingType.School:
                theInventory.AddSlot(new ItemSlot(SlotType.Input, ItemType.Paper, 200));
                break;

            case BuildingType.Silo:
                theInventory.CreateStorageSlots(1, 100);
                break;

            case BuildingType.Crate:
                theInventory.CreateStorageSlots(1, 20);
                break;

            case BuildingType.AirshipDock:
                theInventory.CreateStorageSlots(4, 100);
                break;

            case BuildingType.Diffuser:
                for(int i = 0; i < 4; i++)
                {
                    theInventory.AddSlot(new ItemSlot(SlotType.Storage, ItemType.None, 20));
                }
                break;

            case BuildingType.Extractor:
                // Extractor gets one 20-unit storage slot for each physical item found by
                // expanding the charged-element filter recursively.
                HashSet<ItemType> chargedElementsList = Crafting.PhysicalItemsInRecursiveFilter(ItemType.FilterChargedElement);
                foreach(ItemType elementType in chargedElementsList)
                {
                    theInventory.AddSlot(new ItemSlot(SlotType.Storage, elementType, 20));
                }
                break;

            case BuildingType.Base:
                // Base starts with level 0 capacity. ResizeInventory raises it later to match the
                // upgrade level.
                theInventory.CreateStorageSlots(4, Base.SlotCapacityForLevel(0));
                break;

            case BuildingType.Recharger:
                theInventory.AddSlot(new ItemSlot(SlotType.Input, ItemType.FilterDepletedElement, 1));
                theInventory.AddSlot(new ItemSlot(SlotType.Input, ItemType.FilterDepletedElement, 1));
                theInventory.AddSlot(new ItemSlot(SlotType.Input, ItemType.FilterDepletedElement, 1));
                theInventory.AddSlot(new ItemSlot(SlotType.Input, ItemType.FilterDepletedElement, 1));

                theInventory.AddSlot(new ItemSlot(SlotType.Output, ItemType.FilterChargedElement, 1));
                theInventory.AddSlot(new ItemSlot(SlotType.Output, ItemType.FilterChargedElement, 1));
                theInventory.AddSlot(new ItemSlot(SlotType.Output, ItemType.FilterChargedElement, 1));
                theInventory.AddSlot(new ItemSlot(SlotType.Output, ItemType.FilterChargedElement, 1));
                break;

            case BuildingType.Enchanter:
            case BuildingType.Teleporter:
            case BuildingType.Mine:
            case BuildingType.Crusher:
            case BuildingType.LumberMill:
            case BuildingType.Farm:
            case BuildingType.ZipLine:
                break;
            
            case BuildingType.Void:
                for(int i=0; i < 4; i++)
                {
                    theInventory.AddSlot(new ItemSlot(SlotType.Input, ItemType.None, 1));
                }
                break;

            case BuildingType.Incinerator:
                // fuel slot
                theInventory.AddSlot(new ItemSlot(SlotType.Input, ItemType.FilterFuel, 20));

                // "pipes"
                for(int i=0; i < 4; i++)
                {
                    theInventory.AddSlot(new ItemSlot(SlotType.Input, ItemType.None, 1));
                }
                break;

            case BuildingType.Packager:
                // packable items
                theInventory.AddSlot(new ItemSlot(SlotType.Storage, ItemType.FilterPackable, 20));
                theInventory.AddSlot(new ItemSlot(SlotType.Storage, ItemType.FilterPackable, 20));
                theInventory.AddSlot(new ItemSlot(SlotType.Storage, ItemType.FilterPackable, 20));
                theInventory.AddSlot(new ItemSlot(SlotType.Storage, ItemType.FilterPackable, 20));

                // packages
                theInventory.AddSlot(new ItemSlot(SlotType.Storage, ItemType.FilterPackage, 10));
                theInventory.AddSlot(new ItemSlot(SlotType.Storage, ItemType.FilterPackage, 10));
                theInventory.AddSlot(new ItemSlot(SlotType.Storage, ItemType.FilterPackage, 10));
                theInventory.AddSlot(new ItemSlot(SlotType.Storage, ItemType.FilterPackage, 10));
                break;

            case BuildingType.SteamPowerPlant:
                theInventory.AddSlot(new ItemSlot(SlotType.Input, ItemType.FilterFuel, 20));
                theInventory.AddSlot(new ItemSlot(SlotType.Input, ItemType.Water, 40));
                break;

            case BuildingType.Stockpile:
                theInventory.CreateStorageSlots(4, 10);
                break;
        }
    
    }

    /// <summary>
    /// The type argument is not read. The result depends only on the global construction-pit
    /// setting.
    /// </summary>
    public static bool CanBuildInstantly(BuildingType type)
    {
        return !GameManager.useConstructionPits;
    }

    /// <summary>
    /// Only Out points have previews. A preview tile is created and parented to the building the
    /// first time it is needed, and reloaded on every enable. Disabling only hides existing tiles
    /// and never destroys them.
    /// </summary>
    public void ShowOutlets(bool enable)
    {
        foreach(AccessPoint access in accessPoints)
        {
            if (access.accessType != AccessType.Out)
            {
                continue;
            }

            if (enable)
            {
                if (null == access.previewTile)
                {
                    access.previewTile = access.AccessPreview();
                    access.previewTile.transform.SetParent(this.transform);
                }
                access.previewTile.LoadAccessPoint(access);
                access.previewTile.gameObject.SetActive(true);
            }
            else if (null != access.previewTile)
            {
                access.previewTile.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Marks every occupied cell's block with this building, creating empty blocks where needed.
    /// ClearObstructingPositions unmarks the same cells only if type, position and facing have not
    /// changed in between.
    /// </summary>
    public void LoadObstructingPositions()
    {
        HashSet<GridPos> occupyingPositions = GameUtility.GetFreshGridPosSet();
        GetOccupyingPositions(type, block.Position, facingDir, occupyingPositions);

        foreach(GridPos pos in occupyingPositions)
        {
            var otherBuildingBlock = BlockManager.Instance.GetBlock(pos);
            if (otherBuildingBlock == null)
            {
                otherBuildingBlock = BlockManager.Instance.CreateEmptyBlock(pos);
            }
            otherBuildingBlock.obstructingBuilding = this;
        }
    }

    public void ClearObstructingPositions()
    {
        HashSet<GridPos> occupyingPositions = GameUtility.GetFreshGridPosSet();

        GetOccupyingPositions(type, block.Position, facingDir, occupyingPositions);

        foreach(GridPos pos in occupyingPositions)
        {
            // Metadata is queued for every occupied cell, including cells with no block.
            BlockManager.Instance.TryQueueMetadata(pos);
            var otherBuildingBlock = BlockManager.Instance.GetBlock(pos);
            if (otherBuildingBlock != null)
            {
                otherBuildingBlock.obstructingBuilding = null;
            }
        }
    }

    void SetHappinessAlertState(bool show)
    {
        if (show)
        {
            if (isBeingRemoved)
            {
                return;
            }

            if (null == happinessAlert)
            {
                happinessAlert = Menu.GetAlert<HappinessAlert>(Menu.Instance.happinessAlertPrefab);
                happinessAlert.LoadFollowStateFromEntity(this);
            }
            happinessAlert.gameObject.SetActive(true);
            happinessAlert.DisplayFromBuilding(this);
        }
        else
        {
            if (null != happinessAlert)
            {
                happinessAlert.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Detaches the building from its block first. While the game is not being cleared, it also
    /// clears the terrain overlay, leaves the managers, its linked sources and the nav graph, and
    /// leaves its town network, flagging the road network as stale when a market or base goes. With
    /// updateMetadata set it also unmarks obstruction, notifies the block and destroys the
    /// happiness alert. The base removal always runs last.
    /// </summary>
    public override void RemoveFromGame(bool updateMetadata)
    {
        block.building = null;

        if (!GameManager.isClearing)
        {
            if (BlockManager.IsTerrainPos(block.Position))
            {
                ClearAutoOverlayPosition(block.Position);
            }

            BuildingManager.Instance.RemoveBuilding(this);
            GameManager.Instance.OnPlayerRemovedBuilding(this);
            // Its sources forget it, so their new stock no longer wakes it.
            linkedItemSources.Clear(true);

            foreach (AccessPoint access in accessPoints)
            {
                NavManager.Instance.RemoveAccessPoint(access);
                if (null != access.indicator)
                {
                    Destroy(access.indicator.gameObject);
                }
            }

            if (parentBaseBuilding != null)                
            {
                parentBaseBuilding.townNetwork.Remove(this);
                if (isMarket || type == BuildingType.Base)
                {
                    BlockManager.Instance.isHouseMarketRoadNetworkPotentiallyStale = true;
                }
            }

        }

        if (updateMetadata)
        {
            ClearObstructingPositions();
            block.OnComponentRemoved();
            if (null != happinessAlert)
            {
                Destroy(happinessAlert.gameObject);
                happinessAlert = null;
            }
        }

        base.RemoveFromGame(updateMetadata);
    }

    /// <summary>
    /// The order matters: CalcRequestedGoods reads the accepted cache that CalcAcceptedGoodsCache
    /// has just rebuilt.
    /// </summary>
    public override void CalcInventoryMetadata()
    {
        // gets stored items and any special reserved input item slots
        inventory.CalcUniqueOwnedItems(uniqueOwnedItems);

        CalcAcceptedGoodsCache();
        CalcRequestedGoods();
        CalcItemsAvailableForPickup();

        if (canPotentiallyAbsorbWater)
        {
            CalcAbsorbWaterState();
        }
    }

    /// <summary>
    /// Collects each distinct filled item type in the output and storage slots. The hash set
    /// removes duplicates before the list is filled.
    /// </summary>
    void CalcItemsAvailableForPickup()
    {
        itemsPotentiallyAvilableForPickup.Clear();
        HashSet<ItemType> accumulationSet = GameUtility.GetFreshItemHashSet();

        foreach (ItemSlot slot in slotInventory.itemSlotList.itemSlots)
        {
            if (slot.baseSlotType == SlotType.Output || slot.baseSlotType == SlotType.Storage)
            {
                if (slot.filledItemType != ItemType.None)
                {
                    accumulationSet.Add(slot.filledItemType);
                }
            }
        }

        itemsPotentiallyAvilableForPickup.AddRange(accumulationSet);
    }

    /// <summary>
    /// Storage buildings request the designated type of each active input or storage slot, or
    /// failing that its filled type, but only if the accepted cache allows it. After that, every
    /// building also requests all accepted items that are not excluded.
    /// </summary>
    void CalcRequestedGoods()
    {
        itemsRequested.Clear();

        if (inventory.isStorage)
        {
            foreach (ItemSlot slot in slotInventory.itemSlotList.itemSlots)
            {
                if (!slot.active)
                {
                    continue;
                }

                if (slot.baseSlotType == SlotType.Input || slot.baseSlotType == SlotType.Storage)
                {
                    if (slot.designatedItemType != ItemType.None)
                    {
                        if (itemFilterCache.IsAccepted(slot.designatedItemType))
                        {
                            itemsRequested.Add(slot.designatedItemType);
                        }
                    }
                    else if (slot.filledItemType != ItemType.None && itemFilterCache.IsAccepted(slot.filledItemType))
                    {
                        itemsRequested.Add(slot.filledItemType);
                    }
                }
            }
        }
        foreach (ItemType type in itemFilterCache.acceptedItems)
        {
            if (itemFilterCache.excludedItems.Contains(type)) 
            {
                continue;
            }
            itemsRequested.Add(type);
        }

    }

    // override allows us to consider items within "items accepted," such as a conversion slot
    public override void CalcAcceptedGoodsCache()
    {
        // Markets and houses use their filter when they have one, and otherwise accept the
        // unpacked forms of their fixed inputs. Storage accepts only what a non-empty filter
        // matches, so an empty filter accepts nothing. Production buildings accept the unpacked
        // forms of their recipe inputs. A fixed inventory filter in the def is then merged in.
        itemFilterCache.Clear();

        // A Market or House with no filter accepts only its fixed input items.
        if (this is Market || this is House)
        {
            if (itemFilter != null)
            {
                itemFilter?.LoadAllMatchingItems(itemFilterCache.acceptedItems, FilterLogicSetting.Include);
            }
            else
            {
                foreach(ItemType reservedType in fixedInputItems)
                {
                    EntityFilterList.LoadRelevantPackedAndUnpackedVersions(itemFilterCache.acceptedItems, reservedType, FilterPackageSetting.OnlyAllowUnpacked);
                }
            }
        }
        else if (inventory.isStorage)
        {
            // use the filter if defined
            if (itemFilter != null && !itemFilter.IsEmpty)
            {
                itemFilter.LoadAllMatchingItems(itemFilterCache);
            }
        }
        else
        {
            // production facilities - get the recipe inputs
            foreach (KeyValuePair<ItemType, int> input in combinedRecipeInputs.items)
            {
                // only allow unpacked items through this filter
                EntityFilterList.LoadRelevantPackedAndUnpackedVersions(
                    itemFilterCache.acceptedItems, input.Key, FilterPackageSetting.OnlyAllowUnpacked);
            }
        }

        // sometimes the building will also contain its own conversion filters
        if (def.fixedInventoryFilter != ItemType.None)
        {
            // trim out items that conflict with the inventory conversion filter
            // The inventory conversion filter takes priority
            var fixedCache = ItemFilterCache.TempMergedCache(
                itemFilterCache, 
                def.derivedFixedFilterCache
            );
            // The merged cache is copied back, so the fixed filter's limits apply to every branch
            // above.
            itemFilterCache.CopyFrom(fixedCache);
        }
    }

    /// <summary>
    /// A filter input matches any item the filter accepts, and a plain input must match exactly.
    /// Counts are ignored.
    /// </summary>
    public bool IsRecipeInput(ItemType t)
    {
        List<ItemCount> items = GameUtility.GetFreshItemCountList();
        foreach(ItemCount itemCount in combinedRecipeInputs.LoadedItemCountList(items))
        {
            if (Item.IsFilter(itemCount.itemType))
            {
                // we don't actually care about the count
                if (Item.MatchesFilterCache(t, itemCount.itemType))
                {
                    return true;
                }
            }
            else if (itemCount.itemType == t)
            {
                return true;
            }
        }
        return false;
    }



    // 0 means no demand
    // 1 means infinite demand
    public float DemandForItem(ItemType itemType)
    {
        // Demand is 1 minus the stock divided by 1000, and only recipe inputs have any. A stock of
        // 0 gives 1 and a stock of 250 gives 0.75. A stock above 1000 gives a negative value.
        if (IsRecipeInput(itemType))
        {
            float availableInventory = inventory.CountFilter(itemType);
            return 1 - availableInventory / 1000f; // essentially more likely to get a shipment when empty
        }

        return 0;
    }

    public override HashSet<ItemType> ItemsRequested()
    {
        return itemsRequested;
    }

    /// <summary>
    /// Highest demand comes first. DemandForItem is evaluated once per requested item when the list
    /// is sorted.
    /// </summary>
    public override void LoadPriorityItems(List<ItemType> target)
    {
        target.AddRange(
            itemsRequested.OrderByDescending(x => DemandForItem(x)));
    }

    public List<ItemType> ItemsPotentiallyAvailableForPickup()
    {
        return itemsPotentiallyAvilableForPickup;
    }

    /// <summary>
    /// Storage returns its live set of owned items. Other buildings get a fresh set of owned items
    /// that are neither recipe inputs nor physical outputs.
    /// </summary>
    public HashSet<ItemType> ItemsInStorage()
    {
        if (inventory.isStorage)
        {
            return uniqueOwnedItems;
        }

        HashSet<ItemType> storageTypes = GameUtility.GetFreshItemHashSet();

        foreach(ItemType type in uniqueOwnedItems)
        {
            if (!combinedRecipeInputs.Contains(type) && !physicalRecipeOutputs.Contains(type))
            {
                storageTypes.Add(type);
            }
        }

        return storageTypes;
    }

    /// <summary>
    /// Destroys each instance and then empties the list.
    /// </summary>
    public void DestroyAllActiveRecipes()
    {
        foreach(RecipeInstance instance in currentlyAssignedRecipes)
        {
            Destroy(instance);
        }
        currentlyAssignedRecipes.Clear();
    }

    /// <summary>
    /// Enabling does nothing if the recipe is already assigned, logs a null recipe, and refuses
    /// manually triggered recipes. Otherwise it adds a new instance built with the specialty
    /// chance. An OmniTemple offering recipe loads offerings, and infinite research is priced at
    /// the next level, so knowledge level 2 is charged the level 3 cost. Disabling removes every
    /// instance of the type. The early returns skip OnActiveRecipeChanged.
    /// </summary>
    public void SetActiveRecipe(RecipeType recipeType, bool nextState)
    {
        if (nextState)
        {
            // enabled
            if (IsRecipeTypeAssigned(recipeType))
                return;

            Recipe recipe = Crafting.GetRecipe(recipeType);

            if (null == recipe)
            {
                Debug.LogError("Null recipe from type: " + recipeType.ToString());
                return;
            }

            if (recipe.isManuallyTriggered)
            {
                return; // disallow upgrades
            }

            // Special recipes are affected by specialty chance
            float specialProbability = SpecialtyRecipeChance(recipe);
            RecipeInstance instance = RecipeInstance.Create(recipe, specialProbability);
            if (this is OmniTemple && recipe.type == RecipeType.OmniTempleConsumeRequestedItems)
            {
                ((OmniTemple)this).LoadOfferings(instance);
            }
            else if (recipe.isInfiniteResearch)
            {
                int nextLevel = Research.LevelOfKnowledge(recipe.cachedOutput[0].itemType) + 1;
                ItemList costList = Research.CostForLeveledResearch(recipe.type, nextLevel);
                instance.LoadDynamicInput(costList);
            }

            currentlyAssignedRecipes.Add(instance);
            
            GameManager.Instance.tutorialManager.OnRecipeChanged(this);
        }
        else
        {
            // disabled
            if (!IsRecipeTypeAssigned(recipeType))
                return;

            currentlyAssignedRecipes.RemoveAll(x => x.type == recipeType);
        }

        OnActiveRecipeChanged();
    }

    // reset all active recipes and set the given one.
    public void SetActiveRecipe(RecipeType type)
    {
        // Doing nothing when this is already the only recipe avoids destroying and recreating its
        // instance. For a manually triggered type the list ends up empty, because the enable call
        // refuses it.
        if (currentlyAssignedRecipes.Count == 1 && currentlyAssignedRecipes[0].type == type)
        {
            return;
        }

        DestroyAllActiveRecipes();
        SetActiveRecipe(type, true);
    }

    public override ItemFilterCache GetFilterCache()
    {
        return itemFilterCache;
    }

    public override HashSet<ItemType> ItemsAccepted() 
    { 
        return itemFilterCache.acceptedItems;
    }

    public override HashSet<ItemType> ItemsExcluded()
    {
        return itemFilterCache.excludedItems;
    }

    /// <summary>
    /// The building must have deposit space first. A non-empty accepted set then decides by filter
    /// match, and with no accepted set only storage buildings say yes.
    /// </summary>
    public override bool ShouldSuggestAsDropoff(ItemType t)
    {
        if (!inventory.HasSpaceForSingleItem(t, SlotFilter.Deposit))
        {
            return false;
        }

        HashSet<ItemType> acceptedSet = ItemsAccepted();
        if (acceptedSet != null && acceptedSet.Count > 0)
        {   
            return Item.MatchesFilterSet(t, acceptedSet);
        }

        if (inventory.isStorage)
        {
            return true;
        }

        return false;
    }

    public override bool ProvidesItem(ItemType t)
    {
        // An output that is not also an input is offered even when none is in stock. Everything
        // else depends on the inventory.
        if (physicalRecipeOutputs.Contains(t) && !combinedRecipeInputs.Contains(t))
        {
            return true;
        }

        return inventory.CanSupplyItem(t);
    }   

    public List<RecipeType> AvailableRecipeTypes()
    {
        // The list is shared and is cleared on every call, so the returned list is overwritten by
        // the next call.
        List<RecipeType> accumulator = GameUtility.Instance.reusableRecipeTypeList;
        accumulator.Clear();

        foreach (RecipeType recipeType in Crafting.PotentialRecipeTypesForBuilding(type))
        {
            if (BuildObjectAvailability.Available == Research.IsRecipeAvailableForBuilding(recipeType, this))
            {
                accumulator.Add(recipeType);
            }
        }
        return accumulator;
    }
}
