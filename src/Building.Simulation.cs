using System.Collections.Generic;
using UnityEngine;

public partial class Building
{
    #region SIMULATION

    /// <summary>
    /// Runs once a frame: refreshes stale modifiers, drains boosters, soaks up water, advances the
    /// recipes in production and pushes finished items out.
    /// </summary>
    public virtual void UpdateSimulation(float deltaTime)
    {
        isSimulating = true;

        if (isStaticProductionModifierStale)
        {
            CalcStaticProductionModifier();
        }

        if (queueDefaultRecipeSelect)
        {
            // Queued by TestDefaultRecipeReassess, so the reselection never runs inside a scan.
            queueDefaultRecipeSelect = false;
            SelectDefaultRecipes();
            AssessAllRecipeProductionStates();
        }

        // Links that changed recently get their starved recipes rechecked once the countdown runs
        // out, so a burst of link changes causes a single scan.
        if (reassessLinkableCountdown > 0)
        {
            reassessLinkableCountdown -= deltaTime;
            if (reassessLinkableCountdown <= 0)
            {
                ScanForRecipeState(ProductionState.ExternalInputStarved);
            }
        }

        if (canCurrentlyAbsorbWater)
        {
            UpdateAbsorbWater(deltaTime);
        }

        if (!isInactive)
        {
            UpdateProduction(deltaTime);
        }

        if (inventory != null && inventory.totalItemCount > 0)
        {
            CalcNextAutoPathOutput();
        }

        isSimulating = false;

        // Inventory changes queued during the step (water soaked up, goods sold) are handled once
        // it is over; the queue holds one flag bit per change mode.
        if (queuedInventoryChange > 0)
        {
            bool added = GameUtility.IsFlagSet(queuedInventoryChange, (int)InventoryChangeMode.Add);
            bool removed = GameUtility.IsFlagSet(queuedInventoryChange, (int)InventoryChangeMode.Remove);
            queuedInventoryChange = 0;
            OnInventoryChanged(added && removed ? InventoryChangeMode.AddAndRemove : added ? InventoryChangeMode.Add : InventoryChangeMode.Remove);
        }
    }

    /// <summary>
    /// Boosters only drain while a recipe is running. A booster that runs dry takes a fresh item
    /// from the inventory, or a coin from the shared inventory.
    /// </summary>
    void UpdateBoosters(float deltaTime)
    {
        progressValueWorkers?.Tick(deltaTime);

        DrainBooster(progressValueFireBooster, deltaTime);
        DrainBooster(progressValueWaterBooster, deltaTime);
        DrainBooster(progressValueEarthBooster, deltaTime);
        DrainBooster(progressValueAirBooster, deltaTime);
        DrainBooster(progressValueSteamBooster, deltaTime);

        DrainCoinBooster(progressValueYellowCoinBooster, deltaTime);
        DrainCoinBooster(progressValueRedCoinBooster, deltaTime);
        DrainCoinBooster(progressValueBlueCoinBooster, deltaTime);
        DrainCoinBooster(progressValuePurpleCoinBooster, deltaTime);
    }

    void DrainBooster(ProgressValueBooster booster, float deltaTime)
    {
        if (booster == null || booster.numBoostsAssigned <= 0)
        {
            return;
        }
        booster.Tick(deltaTime);
        if (booster.currentValue <= 0)
        {
            TryConsumeBoosterItem(booster);
        }
    }

    void DrainCoinBooster(ProgressValueCoinBooster booster, float deltaTime)
    {
        if (booster == null || booster.numBoostsAssigned <= 0)
        {
            return;
        }
        booster.Tick(deltaTime);
        if (booster.currentValue <= 0 && !GameManager.Instance.creativeMode)
        {
            booster.TryRefill();
        }
    }

    void UpdateProduction(float deltaTime)
    {
        bool anyProducing = false;

        // Indexed, because finishing a recipe can add or remove assigned recipes.
        for (int i = 0; i < currentlyAssignedRecipes.Count; i++)
        {
            RecipeInstance r = currentlyAssignedRecipes[i];

            if (r.productionState == ProductionState.Producing)
            {
                anyProducing = true;
                if (r.baselineProductionRate <= 0)
                {
                    // Recipes without a time gate finish as soon as they start.
                    r.progress = 1f;
                    r.productionState = ProductionState.Complete;
                }
                else if (productionMultiplier > 0)
                {
                    r.ApplyWorkUnits(productionMultiplier * deltaTime);
                }
            }

            if (r.productionState == ProductionState.Complete)
            {
                CompleteRecipe(r);
            }
        }

        if (anyProducing)
        {
            UpdateBoosters(deltaTime);
        }
    }

    /// <summary>
    /// Hands out the outputs, then resets the recipe and tries to start it again unless it was
    /// cancelled meanwhile.
    /// </summary>
    void CompleteRecipe(RecipeInstance r)
    {
        isIncrementingProduction = true;

        OnCrafted(r);
        // Read after OnCrafted, which cancels the restart when the recipe list is about to change.
        bool restart = !r.cancelRestart;
        r.ResetToBaseState();
        lastStartedRecipeIndex = currentlyAssignedRecipes.IndexOf(r);

        isIncrementingProduction = false;

        if (restart && currentlyAssignedRecipes.Contains(r))
        {
            CalcProductionState(r);
        }
        else
        {
            CalcEntityAlertState();
        }
    }

    void UpdateAbsorbWater(float deltaTime)
    {
        if (progressValueAbsorbWater == null)
        {
            return;
        }
        if (progressValueAbsorbWater.Absorb(deltaTime))
        {
            if (slotInventory.AddItem(ItemType.Water, 1, SlotFilter.Deposit) > 0)
            {
                progressValueAbsorbWater.ModifyValue(-1f);
                QueueInventoryChange(InventoryChangeMode.Add);
            }
            CalcAbsorbWaterState();
        }
    }

    /// <summary>
    /// Water is soaked up while there is room left for it, at the rate the linked water gives (set
    /// with the links, after this state is worked out).
    /// </summary>
    void CalcAbsorbWaterState()
    {
        canCurrentlyAbsorbWater = canPotentiallyAbsorbWater
            && progressValueAbsorbWater != null
            && inventory.HasSpaceForSingleItem(ItemType.Water, SlotFilter.Deposit);
    }

    #endregion

    #region PRODUCTION STATE

    /// <summary>
    /// Works out whether a recipe that is not running can start, and starts it if so. Running or
    /// finished recipes are left alone.
    /// </summary>
    public void CalcProductionState(RecipeInstance r)
    {
        if (r.productionState == ProductionState.Producing || r.productionState == ProductionState.Complete)
        {
            return;
        }

        // Outputs need room before anything is consumed.
        foreach (ItemCount output in r.outputs)
        {
            if (output.count > 0 && !inventory.HasSpaceForProductionOutput(output.itemType, output.count))
            {
                r.productionState = ProductionState.OutputFull;
                return;
            }
        }

        // Currency inputs come from the shared inventory; a paused currency is never spent.
        if (!GameManager.Instance.creativeMode)
        {
            foreach (ItemCount input in r.inputs)
            {
                if (input.count > 0 && Item.IsCurrency(input.itemType))
                {
                    if (gm.pausedItemList.Contains(input.itemType))
                    {
                        r.productionState = ProductionState.SharedInputPaused;
                        return;
                    }
                    if (!gm.HasSharedResource(input.itemType, input.count))
                    {
                        r.productionState = ProductionState.SharedInputStarved;
                        return;
                    }
                }
            }
        }

        r.productionState = ProductionState.None;
        PerformBeginProduction(r);
        r.onChangedDelegate?.Invoke();
    }

    /// <summary>
    /// Rechecks every assigned recipe stuck in the given state.
    /// </summary>
    public void ScanForRecipeState(ProductionState state)
    {
        if (isReassessingRecipes || currentlyAssignedRecipes == null)
        {
            return;
        }

        isReassessingRecipes = true;
        for (int i = 0; i < currentlyAssignedRecipes.Count; i++)
        {
            RecipeInstance r = currentlyAssignedRecipes[i];
            if (r.productionState == state)
            {
                CalcProductionState(r);
            }
        }
        isReassessingRecipes = false;

        TestDefaultRecipeReassess();
    }

    /// <summary>
    /// A building that manages its own recipes picks new ones after staying starved for three
    /// checks in a row. The pick is queued for the next simulation step.
    /// </summary>
    void TestDefaultRecipeReassess()
    {
        if (!isAutoManagingRecipes || !allowAutoManageRecipes || isReassessingRecipes || isBeginningProduction)
        {
            return;
        }

        bool anyProducing = false;
        bool anyStarved = false;
        foreach (RecipeInstance r in currentlyAssignedRecipes)
        {
            if (r.productionState == ProductionState.Producing)
            {
                anyProducing = true;
            }
            else if (r.productionState == ProductionState.InputStarved || r.productionState == ProductionState.ExternalInputStarved)
            {
                anyStarved = true;
            }
        }

        if (anyProducing || !anyStarved)
        {
            starvedRecipeCounter = 0;
            return;
        }

        starvedRecipeCounter++;
        if (starvedRecipeCounter >= 3)
        {
            starvedRecipeCounter = 0;
            queueDefaultRecipeSelect = true;
        }
    }

    /// <summary>
    /// The share of a linked resource that is present: 5 linked of 10 required gives 0.5.
    /// </summary>
    float RequiredExternalResourceMultiplier(ItemType resource, int required)
    {
        if (required <= 0)
        {
            return 1f;
        }
        return Mathf.Clamp01((float)linkedResources.Count(resource) / required);
    }

    protected void OnActiveRecipeChanged()
    {
        CalcCombinedInputsAndOutputs();
        ReconfigureSlotsFromCurrentRecipes();
        isStaticProductionModifierStale = true;
        if (!isIncrementingProduction)
        {
            AssessAllRecipeProductionStates();
        }
        CalcInventoryMetadata();
        CalcEntityAlertState();
        Menu.SetHighlightPanelStale(this);
    }

    /// <summary>
    /// Assigns the recipes the building starts with: its stored initial list, the trading post's
    /// random trades, or else every available recipe when it may run several at once. A building
    /// that runs one recipe takes the first it has the inputs for, or the first available.
    /// </summary>
    public virtual void SelectDefaultRecipes()
    {
        if (type == BuildingType.TradingPost)
        {
            if (currentlyAssignedRecipes.Count == 0)
            {
                SelectInitialTradeRecipes();
            }
            return;
        }

        List<RecipeType> chosen = new List<RecipeType>();
        if (initialAssignedRecipes != null && initialAssignedRecipes.Count > 0)
        {
            chosen.AddRange(initialAssignedRecipes);
        }
        else
        {
            RecipeType fallback = RecipeType.None;
            foreach (RecipeType t in AvailableRecipeTypes())
            {
                Recipe recipe = Crafting.GetRecipe(t);
                if (recipe == null || recipe.isManuallyTriggered)
                {
                    continue;
                }
                if (def.allowMultipleRecipes)
                {
                    chosen.Add(t);
                }
                else if (HasInputsForRecipe(recipe))
                {
                    chosen.Add(t);
                    break;
                }
                else if (fallback == RecipeType.None)
                {
                    fallback = t;
                }
            }
            if (chosen.Count == 0 && fallback != RecipeType.None)
            {
                chosen.Add(fallback);
            }
        }

        // Recipes no longer wanted are dropped, and those still wanted keep their progress.
        currentlyAssignedRecipes.RemoveAll(x => !chosen.Contains(x.type));
        foreach (RecipeType t in chosen)
        {
            if (!IsRecipeTypeAssigned(t))
            {
                SetActiveRecipe(t, true);
            }
        }
        if (allowAutoManageRecipes)
        {
            isAutoManagingRecipes = true;
        }
        OnActiveRecipeChanged();
    }

    /// <summary>
    /// Whether the physical inputs of the recipe are in stock; coins and utilities are checked
    /// when production starts.
    /// </summary>
    protected bool HasInputsForRecipe(Recipe recipe)
    {
        foreach (ItemCount input in recipe.cachedInput)
        {
            if (input.count <= 0 || Item.IsCurrency(input.itemType) || (Item.IsUtility(input.itemType) && !Item.IsPhysicalUtility(input.itemType)))
            {
                continue;
            }
            if (slotInventory.CountFilter(input.itemType) < input.count)
            {
                return false;
            }
        }
        return true;
    }

    public int NumCraftableRecipes()
    {
        int count = 0;
        foreach (RecipeType t in AvailableRecipeTypes())
        {
            Recipe recipe = Crafting.GetRecipe(t);
            if (recipe != null && !recipe.isManuallyTriggered)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// The recipe picker is offered when there is more than one recipe to choose from and the
    /// building does not pick them itself.
    /// </summary>
    public bool ShouldShowRecipeSelect()
    {
        if (forceAutoManageRecipes)
        {
            return false;
        }
        return NumCraftableRecipes() > 0;
    }

    #endregion

    #region SPECIALTY

    public bool IsSpecialtyRecipe(Recipe recipe)
    {
        if (recipe == null || cachedTownSpecialty == TownSpecialty.None)
        {
            return false;
        }
        HashSet<RecipeType> recipeTypes;
        return Crafting.recipeSpecialties.TryGetValue(cachedTownSpecialty, out recipeTypes) && recipeTypes.Contains(recipe.type);
    }

    /// <summary>
    /// The chance to double the output of a specialty recipe, set by the town's level; zero for
    /// any other recipe.
    /// </summary>
    public float SpecialtyRecipeChance(Recipe recipe)
    {
        if (!IsSpecialtyRecipe(recipe))
        {
            return 0f;
        }
        Base townBase = this as Base ?? parentBaseBuilding;
        if (townBase == null)
        {
            return 0f;
        }
        return townBase.ProbabilityForDoublingSpecialty();
    }

    /// <summary>
    /// Takes the town's specialty and marks the assigned recipes that belong to it.
    /// </summary>
    public void UpdateCachedSpecialty()
    {
        TownSpecialty next = parentBaseBuilding != null ? parentBaseBuilding.townSpecialty.value : TownSpecialty.None;
        if (next == cachedTownSpecialty)
        {
            return;
        }
        cachedTownSpecialty = next;
        foreach (RecipeInstance r in currentlyAssignedRecipes)
        {
            r.isSpecialty = IsSpecialtyRecipe(r.recipeTemplate);
        }
        isStaticProductionModifierStale = true;
    }

    #endregion

    #region LINKS AND METADATA

    /// <summary>
    /// Every building has a water intake value, since link updates set its rate; only types that
    /// take workers get a workers value, capped at the type's default until the def sets its own.
    /// </summary>
    void CreateProgressValuesForType()
    {
        // The footprint the town network matches against; filled when linked positions are worked out.
        if (cachedFootprint == null)
        {
            cachedFootprint = new HashSet<GridPos>();
        }
        if (progressValueAbsorbWater == null)
        {
            progressValueAbsorbWater = new ProgressValueAbsorbWater();
        }
        canPotentiallyAbsorbWater = CanAbsorbWater(type);

        int workerCap = WorkerCapMaxDefault(type);
        if (workerCap > 0 && progressValueWorkers == null)
        {
            progressValueWorkers = new ProgressValueWorkers(workerCap, 1f);
        }
    }

    /// <summary>
    /// Rebuilds what depends only on this building's own state: level, activity and modifiers.
    /// </summary>
    public virtual void CalcLocalMetadata()
    {
        CalcPrimaryUpgradeCount();
        CalcInactiveState();
        isStaticProductionModifierStale = true;
        isAccessPointMetadataStale = true;
        if (canPotentiallyAbsorbWater)
        {
            CalcAbsorbWaterState();
        }
        CalcEntityAlertState();
    }

    /// <summary>
    /// Swaps the render to the model for the current level, when it has one of its own.
    /// </summary>
    public virtual void UpdateDisplayForLevel()
    {
        if (entityComponent == null)
        {
            return;
        }
        GameObject prefab = PrefabForBuildingLevel(type, primaryUpgradeCount);
        if (prefab == null)
        {
            return;
        }
        if (render != null)
        {
            if (render.name == prefab.name)
            {
                return;
            }
            Destroy(render);
        }
        // The render is a child, so it turns with the building.
        render = UnityEngine.Object.Instantiate(prefab, transform);
        render.name = prefab.name;
    }

    void OnLinkStructureModified(Structure modifiedChild, bool nextState)
    {
        isStaticProductionModifierStale = true;
        isAccessPointMetadataStale = true;
        reassessLinkableCountdown = 0.5f;
    }

    void OnLinkedItemSourceModified(ItemSource modifiedChild, bool nextState)
    {
        // The source keeps its buildings too, to wake them when its stock comes back.
        if (nextState)
        {
            modifiedChild.linkedBuildings.AddChild(this);
        }
        else
        {
            modifiedChild.linkedBuildings.RemoveChild(this, true);
        }
        reassessLinkableCountdown = 0.5f;
    }

    public void OnBoosterStateChanged(ProgressValue sender)
    {
        CalculateDynamicProductionModifier();
        CalcEntityAlertState();
        Menu.Instance.happinessBoostPanel.TestForDisplayUpdate(this);
    }

    /// <summary>
    /// Removes the overlay piece that comes with this building type, such as a water connector.
    /// </summary>
    void ClearAutoOverlayPosition(GridPos position)
    {
        StructureType overlayType = AutomaticOverlay(type);
        if (overlayType == StructureType.None)
        {
            return;
        }
        GridPos overlayPos = position.OverlayLayerPos(Structure.OverlayLayerForStructure(overlayType));
        Block overlayBlock;
        if (BlockManager.TryGetBlock(overlayPos, out overlayBlock) && overlayBlock.overlayStructure != null
            && overlayBlock.overlayStructure.type == overlayType)
        {
            overlayBlock.overlayStructure.RemoveFromGame(true);
        }
    }

    /// <summary>
    /// Hook run once when the player places the building.
    /// </summary>
    protected virtual void OnCreatedFromCursor(BuildingType createdType)
    {
        if (assignDefaultOnCreate)
        {
            SelectDefaultRecipes();
        }
        CalcLocalMetadata();
    }

    public void PerformCreateFromCursor(BuildingType createdType)
    {
        OnCreatedFromCursor(createdType);
    }

    /// <summary>
    /// Hooks for quest counters; a building without quests keeps every quest and grants nothing.
    /// </summary>
    protected virtual bool IsQuestObsolete(ProgressValueQuest quest)
    {
        return false;
    }

    protected virtual void CompleteQuest(ProgressValueCounter counter)
    {
    }

    #endregion

    #region STATIC QUERIES

    public static bool CanAbsorbWater(BuildingType t)
    {
        return t == BuildingType.WaterPump;
    }

    public static bool CanConnectToWater(BuildingType t)
    {
        return t == BuildingType.WaterPump || t == BuildingType.Well;
    }

    /// <summary>
    /// The flat footprint on the building's own level, turned to its facing.
    /// </summary>
    public static void LoadBuildingFootprint(BuildingType type, HashSet<GridPos> targetList, GridPos origin, int facingDir)
    {
        foreach (GridPos localPos in LocalBuildFootprint(type))
        {
            targetList.Add(origin.Offset(localPos.Rotated(facingDir)));
        }
    }

    /// <summary>
    /// Houses with a border of their own count for bonuses outside a town.
    /// </summary>
    public virtual bool HasBordersIndependentOfTown()
    {
        return false;
    }

    public bool IsFilterEditable()
    {
        return itemFilter != null && !itemFilter.isFixed;
    }

    /// <summary>
    /// Whether the building shows in the given overlay: pipes show their buildings, mining shows
    /// mines, and water shows what draws water.
    /// </summary>
    public bool ShouldHighlightForLayer(StructureOverlayLayer layer)
    {
        switch (layer)
        {
            case StructureOverlayLayer.Steam:
                return steamPowerLinks.childEntities.Count > 0 || progressValueSteamPower != null || progressValueSteamBooster != null;
            case StructureOverlayLayer.Mana:
                return linkedManaConnectors.childEntities.Count > 0 || progressValueManaPower != null || AutomaticOverlay(type) == StructureType.ManaConsumer;
            case StructureOverlayLayer.Omni:
                return omniConnectorLinks.childEntities.Count > 0;
            case StructureOverlayLayer.Water:
                return CanConnectToWater(type) || fluidPipeLinks.childEntities.Count > 0;
            case StructureOverlayLayer.Mining:
                return type == BuildingType.Mine;
            default:
                return false;
        }
    }

    #endregion

    #region MENU DETAILS

    /// <summary>
    /// Production shows where recipes run or workers are taken, Recipes where one can be picked,
    /// Research at a school, Status for towns and houses, Upgrades where an upgrade recipe exists.
    /// </summary>
    public override bool ShouldShowTab(ActionTabType tabType)
    {
        switch (tabType)
        {
            case ActionTabType.Production:
                return NumCraftableRecipes() > 0 || canSupportWorkers;
            case ActionTabType.Recipes:
                return ShouldShowRecipeSelect();
            case ActionTabType.Research:
                return type == BuildingType.School;
            case ActionTabType.Status:
                return this is Base || this is House;
            case ActionTabType.Upgrades:
                foreach (RecipeType t in Crafting.PotentialRecipeTypesForBuilding(type))
                {
                    if (Crafting.GetRecipe(t).category == RecipeCategory.Upgrade)
                    {
                        return true;
                    }
                }
                return false;
            default:
                return base.ShouldShowTab(tabType);
        }
    }

    public void UpdateHappinessDetails(KeyValueItem item)
    {
        item.valueLabel.text = TextDisplay.BoostString(productionModifierHappiness, true);
    }

    public void UpdateHappinessDetails(BoostDetailsItem item)
    {
        item.boostValueLabel.text = TextDisplay.BoostString(productionModifierHappiness, true);
        TextDisplay.SetLocalizedNumber(item.icon1.textMeshProLabel, workersAssigned);
        item.UpdateColor(workersAssigned > 0, !isInactive);
    }

    public void UpdateGlobalResearchDetails(KeyValueItem item)
    {
        item.valueLabel.text = TextDisplay.BoostString(productionModifierResearchGlobalSpeed, true);
    }

    public void UpdateBoostDetails(BoostDetailsItem item)
    {
        ProgressValueAdjustableBooster booster = ProgressValueForElement(item.boosterItem) as ProgressValueAdjustableBooster;
        if (booster == null)
        {
            return;
        }
        TextDisplay.SetLocalizedNumber(item.icon1.textMeshProLabel, booster.numBoostsAssigned);
        item.boostValueLabel.text = TextDisplay.BoostString(booster.CurrentBoostValue(), true);
        item.UpdateColor(booster.CanCurrentlyBoost(), !isInactive);
    }

    public void ShowHappinessDetailsPinned(InteractiveMenuElement sender)
    {
        Menu.Instance.happinessBoostPanel.ShowForBuilding(this, false);
    }

    public void OnHoverCoinBooster(InteractiveMenuElement sender)
    {
        Menu.Instance.happinessBoostPanel.ShowForBuilding(this, true);
    }

    public void OnHoverCoinBooster(ItemType boosterType)
    {
        Menu.Instance.happinessBoostPanel.ShowForBuilding(this, true);
    }

    #endregion
}
