/*
 * Tracks upgrade levels and per-element booster state for a building, and answers the questions
 * the rest of the game asks about it: whether it can move, rotate or be deleted, what it refunds,
 * which slots and recipes it has, and whether linked buildings are highlighted. Upgrades flow from
 * ApplyUpgrade or SetUpgradeFromCursor into SetUpgrade, which stores the level and, for booster
 * upgrades, creates the matching progress object through ProgressTypeForUpgrade and
 * CreateProgressValueForElement. ProgressValueForElement and
 * LinkableBoosterProgressForManaPipeElement later read back the same progressValue fields, so a
 * booster exists only after its creation call. Worker and coin-booster changes pass through the
 * lock check and then recompute production, inactive and alert state. Deletion hands the inventory
 * to the player and credits a refund through GameManager's shared refund list.
 */
using System.Collections.Generic;
using UnityEngine;


public partial class Building : BehaviorTarget, ITargetable
{

    #region UPGRADING

    // May return None for types that are not upgradable through the standard GenericUpgradePanel
    public static RecipeType PrimaryUpgradeType (BuildingType t)
    {
        // Maps each upgradable building type to the one recipe whose level counts as its main
        // level; CalcPrimaryUpgradeCount and CalcCapacity both read levels through this mapping,
        // so adding a case changes both the cached upgrade count and which populationProvided
        // entry is used.
        switch (t)
        {
            case BuildingType.Base: return RecipeType.UpgradeBase;
            case BuildingType.Pasture: return RecipeType.UpgradePasture;
            case BuildingType.GrainMill: return RecipeType.UpgradeGrainMill;
            case BuildingType.Lodge: return RecipeType.UpgradeHouse;
            case BuildingType.Market: return RecipeType.UpgradeFoodMarket;
            case BuildingType.GeneralGoods: return RecipeType.UpgradeGeneralStore;
            case BuildingType.Hospital: return RecipeType.UpgradeHospital;
            case BuildingType.FancyFoods: return RecipeType.UpgradeFancyFoodMarket;
            case BuildingType.SpecialtyGoods: return RecipeType.UpgradeSpecialtyGoods;
            case BuildingType.Mine: return RecipeType.UpgradeMine;
            default: return RecipeType.None;
        }
    }

    /// <summary>
    /// Caches the main upgrade level in primaryUpgradeCount; buildings whose type maps to None get
    /// zero for the count and both XP targets, so no stale values are left from earlier
    /// calculations.
    /// </summary>
    private void CalcPrimaryUpgradeCount()
    {
        RecipeType primaryUpgradeType = PrimaryUpgradeType(this.type);
        if (primaryUpgradeType != RecipeType.None)
        {
            this.primaryUpgradeCount = LevelOfUpgrade(primaryUpgradeType);

            // Only a House refreshes the cached XP bounds here; other upgradable buildings keep
            // their existing cached XP values untouched.
            House h = this as House;
            if (h != null)
            {
                this.cachedPrevXpTarget = h.XpForPrevLevel();
                this.cachedNextXpTarget = h.XpForNextLevel();
            }
        }
        else
        {
            this.primaryUpgradeCount = 0;
            this.cachedNextXpTarget = 0;
            this.cachedPrevXpTarget = 0;
        }
    }

    /// <summary>
    /// The base implementation ignores the triggered recipe; it is virtual so a derived building
    /// can react to it.
    /// </summary>
    public virtual void ApplyTrigger (RecipeType triggeredRecipe)
    {
    }

    public void ApplyUpgrade (RecipeType upgradeRecipe)
    {
        // Raises the level by exactly one, e.g. a stored level of 2 leads to
        // SetUpgradeFromCursor(upgradeRecipe, 3).
        int currentLevel = LevelOfUpgrade(upgradeRecipe);
        SetUpgradeFromCursor(upgradeRecipe, currentLevel + 1);
    }

    public void SetUpgradeFromCursor (RecipeType upgradeType, int nextLevel)
    {
        // The level is stored before OnUpgraded and the House XP reset run, so both see the new
        // level rather than the old one.
        SetUpgrade(upgradeType, nextLevel);
        OnUpgraded();

        House h = this as House;
        if (h != null) h.SetXpToMinForLevel();
    }

    /// <summary>
    /// Translates booster-adding upgrade recipes into the booster item type that
    /// CreateProgressValueForElement understands; every other recipe yields None, which makes
    /// SetUpgrade skip booster creation.
    /// </summary>
    public static ItemType ProgressTypeForUpgrade(RecipeType t)
    {
        switch (t)
        {
            case RecipeType.UpgradeAddFireBooster: return ItemType.UtilityElementalFireBoost;
            case RecipeType.UpgradeAddWaterBooster: return ItemType.UtilityElementalWaterBoost;
            case RecipeType.UpgradeAddEarthBooster: return ItemType.UtilityElementalEarthBoost;
            case RecipeType.UpgradeAddAirBooster: return ItemType.UtilityElementalAirBoost;
            case RecipeType.UpgradeAddSteamBooster: return ItemType.UtilitySteamBoost;
            case RecipeType.UpgradeAddYellowCoinBooster: return ItemType.UtilityYellowCoinBoost;
            case RecipeType.UpgradeAddRedCoinBooster: return ItemType.UtilityRedCoinBoost;
            case RecipeType.UpgradeAddBlueCoinBooster: return ItemType.UtilityBlueCoinBoost;
            case RecipeType.UpgradeAddPurpleCoinBooster: return ItemType.UtilityPurpleCoinBoost;
        }
        return ItemType.None;
    }

    public void SetUpgrade (RecipeType upgradeRecipe, int nextLevel)
    {
        // The dictionary is created lazily with RecipeEqualityComparer, so a building with no
        // upgrades has no list until its first upgrade is set.
        if (this.upgradeList == null) this.upgradeList = new Dictionary<RecipeType, int>(new RecipeEqualityComparer());

        // The indexer overwrites any existing entry, so this sets the level outright; it can lower
        // a level as well as raise it, and repeating a call changes nothing.
        this.upgradeList[upgradeRecipe] = nextLevel;

        // A Base upgrade changes the research panel layout, so the panel is always marked stale
        // but is redrawn immediately only while it is active in the hierarchy.
        if (upgradeRecipe == RecipeType.UpgradeBase)
        {
            Menu.Instance.researchPanel.isLayoutStale = true;

            if (Menu.Instance.researchPanel.gameObject.activeInHierarchy)
            {
                Menu.Instance.researchPanel.UpdateDisplay();
            }
        }


        // A booster object is created only when none exists yet, so applying a booster upgrade a
        // second time does not reset the boosts already assigned.
        ItemType progressType = ProgressTypeForUpgrade(upgradeRecipe);
        ProgressValueAdjustableBooster testPV = this.ProgressValueForElement(progressType) as ProgressValueAdjustableBooster;
        if (testPV == null && progressType != ItemType.None)
        {
            // The newly created booster starts with one boost assigned.
            testPV = this.CreateProgressValueForElement(progressType) as ProgressValueAdjustableBooster;
            testPV.numBoostsAssigned = 1;

            ProgressValueCoinBooster asCoinBooster = testPV as ProgressValueCoinBooster;
            if (asCoinBooster != null)
            {
                // Coin boosters additionally get their value raised by one here; elemental and
                // steam boosters skip this step.
                asCoinBooster.ModifyValue(1);
            }
        }
    }
    #endregion

    public override string DetailText ()
    {
        // Inactive buildings show the localized "Inactive" text; all others show an empty detail
        // line.
        if (this.isInactive) return TextDisplay.Text("Inactive");
        else return string.Empty;
    }

    /// <summary>
    /// Returns true if this is an output-only access node, false otherwise.
    /// </summary>
    public bool IsOutputAccessNode (NavData d)
    {
        // Returns true as soon as one Out access point sits on node d; In access points on the
        // same node are never examined, so a node shared with an input still returns true.
        foreach (AccessPoint a in this.accessPoints)
        {
            if (a.accessType == AccessType.Out && a.accessNode == d) return true;
        }

        return false;
    }

    #region ITEM / BOOSTER PROGRESS

    /// <summary>
    /// Each call builds a fresh object and overwrites the matching field, discarding any earlier
    /// state for that element; types not listed here, including Worker, return null and create
    /// nothing.
    /// </summary>
    public ProgressValue CreateProgressValueForElement (ItemType element)
    {
        switch (element)
        {
            case ItemType.UtilitySteamPower:
                this.progressValueSteamPower = new ProgressValue (element);
                return this.progressValueSteamPower;

            case ItemType.UtilityManaPower:
                this.progressValueManaPower = new ProgressValue (element);
                return this.progressValueManaPower;

            case ItemType.UtilityElementalFirePower:
                this.progressValueFireManaPower = new ProgressValue(element);
                return this.progressValueFireManaPower;

            case ItemType.UtilityElementalWaterPower:
                this.progressValueWaterManaPower = new ProgressValue(element);
                return this.progressValueWaterManaPower;

            case ItemType.UtilityElementalEarthPower:
                this.progressValueEarthManaPower = new ProgressValue(element);
                return this.progressValueEarthManaPower;

            case ItemType.UtilityElementalAirPower:
                this.progressValueAirManaPower = new ProgressValue(element);
                return this.progressValueAirManaPower;

            case ItemType.UtilityElementalFireBoost:
                // The four elemental boosters are built the same way: the purified element, its
                // depleted counterpart, and the shared elemental bonus and mana depletion rates,
                // each capped at Data.MaxElementalBoosters and each reporting flips through
                // OnBoosterStateChanged.
                this.progressValueFireBooster = new ProgressValueBooster(element, ItemType.PurifiedFire, ItemType.DepletedFire, Data.ElementalBoosterBonusRate, Data.ManaBoosterDepletionRate);
                // The subscription is made on a brand-new object, so each booster object carries
                // exactly one handler from this building.
                this.progressValueFireBooster.onValueFlippedDelegate += this.OnBoosterStateChanged;
                this.progressValueFireBooster.maxBoosts = Data.MaxElementalBoosters;
                return this.progressValueFireBooster;

            case ItemType.UtilityElementalWaterBoost:
                this.progressValueWaterBooster = new ProgressValueBooster(element, ItemType.PurifiedWater, ItemType.DepletedWater, Data.ElementalBoosterBonusRate, Data.ManaBoosterDepletionRate);
                this.progressValueWaterBooster.onValueFlippedDelegate += this.OnBoosterStateChanged;
                this.progressValueWaterBooster.maxBoosts = Data.MaxElementalBoosters;
                return this.progressValueWaterBooster;

            case ItemType.UtilityElementalEarthBoost:
                this.progressValueEarthBooster = new ProgressValueBooster(element, ItemType.PurifiedEarth, ItemType.DepletedEarth, Data.ElementalBoosterBonusRate, Data.ManaBoosterDepletionRate);
                this.progressValueEarthBooster.onValueFlippedDelegate += this.OnBoosterStateChanged;
                this.progressValueEarthBooster.maxBoosts = Data.MaxElementalBoosters;
                return this.progressValueEarthBooster;

            case ItemType.UtilityElementalAirBoost:
                this.progressValueAirBooster = new ProgressValueBooster(element, ItemType.PurifiedAir, ItemType.DepletedAir, Data.ElementalBoosterBonusRate, Data.ManaBoosterDepletionRate);
                this.progressValueAirBooster.onValueFlippedDelegate += this.OnBoosterStateChanged;
                this.progressValueAirBooster.maxBoosts = Data.MaxElementalBoosters;
                return this.progressValueAirBooster;


            case ItemType.UtilitySteamBoost:
                // The steam booster passes steam power as its item and None as the second item
                // type, and uses the steam-specific rates and cap instead of the elemental ones.
                this.progressValueSteamBooster = new ProgressValueBooster(element, ItemType.UtilitySteamPower, ItemType.None, Data.SteamBoosterBonusRate, Data.SteamBoosterDepletionRate);
                this.progressValueSteamBooster.onValueFlippedDelegate += this.OnBoosterStateChanged;
                this.progressValueSteamBooster.maxBoosts = Data.MaxSteamBoosters;
                return this.progressValueSteamBooster;


            case ItemType.UtilityYellowCoinBoost:
                // Coin boosters are ProgressValueCoinBooster objects with no flip handler
                // attached; instead they read their pause state from the game manager.
                this.progressValueYellowCoinBooster = new ProgressValueCoinBooster (element, ItemType.Gold, Data.YellowCoinBoosterBonusRate, Data.YellowCoinBoosterDepletionRate);
                // A new coin booster starts paused when its coin type is currently in
                // gm.pausedItemList, so pausing a coin carries over to boosters created
                // afterwards.
                this.progressValueYellowCoinBooster.isPaused = gm.pausedItemList.Contains(ItemType.Gold);
                return this.progressValueYellowCoinBooster;

            case ItemType.UtilityRedCoinBoost:
                this.progressValueRedCoinBooster = new ProgressValueCoinBooster (element, ItemType.RedCoin, Data.RedCoinBoosterBonusRate, Data.RedCoinBoosterDepletionRate);
                this.progressValueRedCoinBooster.isPaused = gm.pausedItemList.Contains(ItemType.RedCoin);
                return this.progressValueRedCoinBooster;

            case ItemType.UtilityBlueCoinBoost:
                this.progressValueBlueCoinBooster = new ProgressValueCoinBooster (element, ItemType.BlueCoin, Data.BlueCoinBoosterBonusRate, Data.BlueCoinBoosterDepletionRate);
                this.progressValueBlueCoinBooster.isPaused = gm.pausedItemList.Contains(ItemType.BlueCoin);
                return this.progressValueBlueCoinBooster;

            case ItemType.UtilityPurpleCoinBoost:
                this.progressValuePurpleCoinBooster = new ProgressValueCoinBooster (element, ItemType.PurpleCoin, Data.PurpleCoinBoosterBonusRate, Data.PurpleCoinBoosterDepletionRate);
                this.progressValuePurpleCoinBooster.isPaused = gm.pausedItemList.Contains(ItemType.PurpleCoin);
                return this.progressValuePurpleCoinBooster;
        }

        return null;
    }

    /// <summary>
    /// Maps an element carried by a mana pipe to the booster that can take it; plain PurifiedMana
    /// explicitly has none, and the result is null until the booster has been created.
    /// </summary>
    public ProgressValue LinkableBoosterProgressForManaPipeElement(ItemType element)
    {
        switch (element)
        {
            case ItemType.PurifiedMana: return null;
            case ItemType.PurifiedFire: return this.progressValueFireBooster;
            case ItemType.PurifiedWater: return this.progressValueWaterBooster;
            case ItemType.PurifiedEarth: return this.progressValueEarthBooster;
            case ItemType.PurifiedAir: return this.progressValueAirBooster;
            case ItemType.UtilitySteamPower: return this.progressValueSteamBooster;
        }
        return null;
    }
    /// <summary>
    /// Several keys resolve to the same object, e.g. UtilitySendFireBoost and
    /// UtilityElementalFireBoost both return progressValueFireBooster; a null result means the
    /// object was never created, which SetUpgrade relies on to decide whether to create it.
    /// </summary>
    public ProgressValue ProgressValueForElement(ItemType element)
    {
        switch (element)
        {
            case ItemType.UtilitySteamPower: return this.progressValueSteamPower;
            case ItemType.UtilityManaPower: return this.progressValueManaPower;

            case ItemType.UtilitySendFireBoost: return this.progressValueFireBooster;
            case ItemType.UtilitySendWaterBoost: return this.progressValueWaterBooster;
            case ItemType.UtilitySendEarthBoost: return this.progressValueEarthBooster;
            case ItemType.UtilitySendAirBoost: return this.progressValueAirBooster;

            case ItemType.UtilityElementalFirePower: return this.progressValueFireManaPower;
            case ItemType.UtilityElementalWaterPower: return this.progressValueWaterManaPower;
            case ItemType.UtilityElementalEarthPower: return this.progressValueEarthManaPower;
            case ItemType.UtilityElementalAirPower: return this.progressValueAirManaPower;

            case ItemType.UtilityElementalFireBoost: return this.progressValueFireBooster;
            case ItemType.UtilityElementalWaterBoost: return this.progressValueWaterBooster;
            case ItemType.UtilityElementalEarthBoost: return this.progressValueEarthBooster;
            case ItemType.UtilityElementalAirBoost: return this.progressValueAirBooster;

            case ItemType.UtilitySteamBoost: return this.progressValueSteamBooster;

            case ItemType.UtilityYellowCoinBoost: return this.progressValueYellowCoinBooster;
            case ItemType.UtilityRedCoinBoost: return this.progressValueRedCoinBooster;
            case ItemType.UtilityBlueCoinBoost: return this.progressValueBlueCoinBooster;
            case ItemType.UtilityPurpleCoinBoost: return this.progressValuePurpleCoinBooster;

            case ItemType.Worker: return this.progressValueWorkers;
        }

        return null;
    }
    #endregion

    #region ROTATION
    public override void Rotate(bool reverse)
    {
        // Rotation moves the facing one step in either direction, e.g. a reverse rotation passes
        // -1 to GridData.Rotate.
        int rotateValue = reverse ? -1 : 1;

        this.facingDir = GridData.Rotate (this.facingDir, rotateValue);
        this.transform.rotation = GridData.RotationForDir (this.facingDir);

        if (this.accessPoints != null)
        {
            foreach(AccessPoint ap in this.accessPoints)
            {
                BlockManager.Instance.entityAlertQueue.Add(this);
                // Each access point is removed from navigation before its position is recalculated
                // and added back afterwards, so NavManager is handed each point first at its old
                // placement and then at its new one.
                NavManager.Instance.RemoveAccessPoint(ap);

                ap.CalcWorldPos(this.block.Position, this.facingDir);
                ap.RecalcNavLink();

                NavManager.Instance.AddAccessPoint(ap);
            }
        }

        // Rotation changes which positions are occupied and linked, so cached metadata is marked
        // stale.
        this.SetMetadataStale();
    }

    public override void OnPropertyChanged ()
    {
        // Inventory metadata is recalculated before the base handler runs.
        this.CalcInventoryMetadata();

        base.OnPropertyChanged ();
    }
    #endregion

    #region PROPERTY: HIGHLIGHTING  
    /// <summary>
    /// Checks linked buildings in a fixed order: the parent base building, the town network for a
    /// Base, linked markets and solo buildings for a House, linked houses for a Market, and finally
    /// this building's solo houses; the first one that is highlighted or selected returns true.
    /// </summary>
    public bool IsLinkedBuildingSelectedOrHighlighted()
    {
        if (parentBaseBuilding != null)
        {
            if (parentBaseBuilding.isHighlighted == true || parentBaseBuilding.isSelected == true)
            {
                return true;
            }

        }

        Base parentBase = this as Base;
        // For a Base, the decision is handed to its town network, which is given this building as
        // the argument.
        if (parentBase != null && parentBase.townNetwork.IsLinkedBuildingSelectedOrHighlighted(this))
        {
            return true;
        }

        House parentHouse = this as House;
        if (parentHouse != null)
        {
            foreach (Market linkedMarket in parentHouse.linkedMarkets)
            {
                if (linkedMarket.isHighlighted == true || linkedMarket.isSelected == true)
                {
                    return true;
                }
            }
            // Solo-building links may be null and are skipped when they are.
            if (parentHouse.linkedSoloBuildings != null)
            {
                foreach (Building linkedSoloBuilding in parentHouse.linkedSoloBuildings.childEntities)
                {
                    if (linkedSoloBuilding.isHighlighted == true || linkedSoloBuilding.isSelected == true)
                    {
                        return true;
                    }
                }
            }
        }

        Market parentMarket = this as Market;
        if (parentMarket != null)
        {
            foreach (House linkedHouse in parentMarket.linkedHouses)
            {
                if (linkedHouse.isHighlighted == true || linkedHouse.isSelected == true)
                {
                    return true;
                }
            }
        }

        // This check applies to every building type, not only to Houses or Markets.
        if (this.linkedSoloHouses != null)
        {
            foreach (House linkedHouse in this.linkedSoloHouses.childEntities)
            {
                if (linkedHouse.isHighlighted == true || linkedHouse.isSelected == true)
                {
                    return true;
                }
            }
        }

        return false;
    }

    #endregion

    #region PROPERTY: WORKERS
    public static int WorkerCapMaxDefault(BuildingType type)
    {
        // Farm, Forester and Mine each get a cap of 10.
        if (type == BuildingType.Farm)
        {
            return 10;
        }

        if (type == BuildingType.Forester)
        {
            return 10;
        }

        if (type == BuildingType.Mine)
        {
            return 10;
        }

        // Packager is tested before the producer check below, so it gets 0 even if it also counts
        // as a producer.
        if (type == BuildingType.Packager)
        {
            return 0;
        }

        // Workers boost recipe time... schools don't have a recipe
        if (type == BuildingType.School)
        {
            // With research points enabled a School gets 0; otherwise it falls through to the
            // final check and gets 5.
            if (GameManager.useResearchPoints)
            {
                return 0;
            }
        }

        // Remaining natural or mechanical producers get 5 and every other type 0;
        // AddTotalCostAndUpgradesToList treats any cap above 0 as a building that uses population.
        if (IsNaturalProducer(type) || IsMechanicalProducer(type) || type == BuildingType.School)
        {
            return 5;
        }

        return 0;
    }
    #endregion

    public int CurrentAssignmentValue(ItemType assignmentType)
    {
        // Reads the stored assignment counters directly from their fields; any type not listed
        // returns 0.
        switch (assignmentType)
        {
            case ItemType.Worker: return this.workersAssigned;
            case ItemType.UtilityYellowCoinBoost: return this.numYellowCoinBoostsAssigned;
            case ItemType.UtilityRedCoinBoost: return this.numRedCoinBoostsAssigned;
            case ItemType.UtilityBlueCoinBoost: return this.numBlueCoinBoostsAssigned;
            case ItemType.UtilityPurpleCoinBoost: return this.numPurpleCoinBoostsAssigned;
            case ItemType.UtilitySteamBoost: return this.numSteamBoostsAssigned;
            case ItemType.UtilityElementalAirBoost: return this.numElementalAirBoostsAssigned;
            case ItemType.UtilityElementalFireBoost: return this.numElementalFireBoostsAssigned;
            case ItemType.UtilityElementalWaterBoost: return this.numElementalWaterBoostsAssigned;
            case ItemType.UtilityElementalEarthBoost: return this.numElementalEarthBoostsAssigned;
        }

        return 0;
    }

    public int MaxAssignmentValue(ItemType assignmentType)
    {
        // The maximum comes from the booster's maxBoosts, so it is 0 until the booster object has
        // been created or when the element maps to something that is not an adjustable booster.
        ProgressValueAdjustableBooster pvab = this.ProgressValueForElement(assignmentType) as ProgressValueAdjustableBooster;
        if (pvab != null) return pvab.maxBoosts;
        else return 0;
    }

    public void ModifyNumCoinBoosters(ItemType coinBoosterType, int difference)
    {
        // Locked buildings refuse changes unless the world is being edited.
        if (this.isLocked && false == GameManager.isEditingWorld) return;

        // Any element that ProgressValueForElement maps to an adjustable booster is accepted here,
        // not just coin types.
        ProgressValueAdjustableBooster pv = this.ProgressValueForElement(coinBoosterType) as ProgressValueAdjustableBooster;
        if (pv != null)
        {
            pv.ModifyNumBoosts (difference);
        }
        // The production modifier and the happiness panel are refreshed even when no booster
        // object exists for the type.
        CalcStaticProductionModifier();

        Menu.Instance.happinessBoostPanel.TestForDisplayUpdate(this);
    }

    public void ModifyAssignedWorkers(int difference)
    {
        if (this.isLocked == true && GameManager.isEditingWorld == false) return;

        // Buildings without a worker progress value cannot take workers at all.
        if (this.progressValueWorkers == null) return;

        // If we're adding population, verify the next workers are available.
        if (difference > 0 && GameManager.Instance.populationCurrent + difference > GameManager.Instance.populationMax)
        {
            Menu.ShowTimedMessage(TextDisplay.Text("MessageNotEnoughPopulation"));
            return;
        }

        // An explicit change of workers clears the missing-workers flag before the state is
        // recalculated.
        this.isFlaggedForMissingWorkers = false;
        this.progressValueWorkers.ModifyBoosts(difference);

        // These recalculations come after ModifyBoosts so they work from the updated worker
        // assignment, and population metadata is refreshed last.
        this.CalcInactiveState();
        this.CalcStaticProductionModifier();
        this.CalcEntityAlertState();

        Menu.SetHighlightPanelStale(this);

        Menu.Instance.happinessBoostPanel.TestForDisplayUpdate(this);

        GameManager.Instance.CalcPopulationMetadata();
        TutorialManager.Instance.OnNumBuildingWorkersChanged();
    }

    protected override void CalcHighlightTileState ()
    {
        base.CalcHighlightTileState();

        // Outlets are shown whenever the building is selected or highlighted and hidden otherwise.
        this.ShowOutlets (this.isSelected || this.isHighlighted);
    }

    public void CalcInactiveState ()
    {
        // Only buildings able to hold workers can be inactive; e.g. a building with
        // canSupportWorkers false stays active even with zero workers.
        this.isInactive = this.canSupportWorkers && this.workersAssigned == 0;
    }

    public static bool ShouldDisplayAreaOfEffect(BuildingType t){
        // A Fishery never shows its area, whatever its radius; every other type shows it when the
        // radius is above 0.
        if (t == BuildingType.Fishery) {
            return false;
        }
        return Building.AreaOfEffectRadius(t) > 0;
    } 
    public bool PotentiallyAcceptsAnyItemFromInventory(Inventory inv)
    {
        HashSet<ItemType> itemsAccepted = this.ItemsAccepted();
        // A building with a null or empty accepted set accepts anything, so any inventory returns
        // true.
        if (itemsAccepted == null || itemsAccepted.Count == 0) return true; // This Building is not selective about acceptable items

        SlotInventory slotInv = inv as SlotInventory;
        SingleItemInventory singleInv = inv as SingleItemInventory;

        if (slotInv != null)
        {
            // Inventory is a collection of item slots
            foreach (KeyValuePair<ItemType, int> itemCount in slotInv.itemList.items)
            {
                foreach (ItemType acceptable in itemsAccepted)
                {
                    if (Item.MatchesFilterCache(itemCount.Key, acceptable)) return true;
                }
            }
        }
        else if (singleInv != null)
        {
            // Inventory is a single item
            foreach (ItemType acceptable in itemsAccepted)
            {
                // For single-item inventories only the one item type is tested; inventories of any
                // other kind fall through and return false.
                if (Item.MatchesFilterCache(singleInv.singleItemType, acceptable)) return true;
            }
        }

        return false;
    }

    public virtual bool ShouldOverrideRecipeAvailability (RecipeType testType, ref bool overrideValue)
    {
        // The base building never overrides recipe availability and leaves overrideValue as it
        // was.
        return false;
    }
    public bool IsRecipeTypeAssigned (RecipeType type)
    {
        // Linear scan over the assigned recipes; true on the first with a matching type.
        foreach (RecipeInstance r in this.currentlyAssignedRecipes)
        {
            if (r.type == type) return true;
        }

        return false;
    }
    public bool IsPowerConsumingRecipeAssigned (ItemType powerType)
    {
        // A recipe counts as consuming power when any of its inputs has the given item type.
        foreach (RecipeInstance r in this.currentlyAssignedRecipes)
        {
            foreach (ItemCount ic in r.inputs)
            {
                if (ic.itemType == powerType) return true;
            }
        }

        return false;
    }

    public bool IsRecipeCategoryAssigned(RecipeCategory type)
    {
        foreach (RecipeInstance r in this.currentlyAssignedRecipes)
        {
            if (r.category == type) return true;
        }

        return false;
    }

    /// <summary>
    /// Exposes the raw lock flag, without the exception that IsCurrentlyLocked makes when locked
    /// buildings may be modified.
    /// </summary>
    public bool isRecipeLocked { get { return this.isLocked; } }

    public bool IsCurrentlyLocked()
    {
        // A lock only counts while the game manager disallows modifying locked buildings.
        return (this.isLocked == true && GameManager.Instance.CanModifyLockedBuildings() == false);
    }


    #region Move/Rotate/Delete
    public InvalidReason MovableResult()
    {

        // Creative mode skips every check below.
        if (GameManager.Instance.creativeMode) return InvalidReason.None;

        // Checks run in order and the first failure wins; e.g. a locked storage building that
        // holds items reports BuildingLocked, not StorageBuildingNotEmpty.
        if (this.IsCurrentlyLocked())
        {
            return InvalidReason.BuildingLocked;
        }

        // A temple can be moved only once the research for building that temple is complete.
        if (this.type == BuildingType.AirTemple || this.type == BuildingType.EarthTemple || this.type == BuildingType.WaterTemple || this.type == BuildingType.FireTemple)
        {
            if (this.type == BuildingType.FireTemple && !Research.IsCompleted(ItemType.KnowledgeBuildFireTemple))
            {
                return InvalidReason.TargetNotCompatibleWithAction;
            }

            if (this.type == BuildingType.WaterTemple && !Research.IsCompleted(ItemType.KnowledgeBuildWaterTemple))
            {
                return InvalidReason.TargetNotCompatibleWithAction;
            }

            if (this.type == BuildingType.EarthTemple && !Research.IsCompleted(ItemType.KnowledgeBuildEarthTemple))
            {
                return InvalidReason.TargetNotCompatibleWithAction;
            }

            if (this.type == BuildingType.AirTemple && !Research.IsCompleted(ItemType.KnowledgeBuildAirTemple))
            {
                return InvalidReason.TargetNotCompatibleWithAction;
            }


        }

        // Storage buildings can move only while empty, unless storage moving is allowed globally.
        if (this.inventory.isStorage && !Crafting.allowStorageMoving && inventory.totalItemCount > 0)
        {
            return InvalidReason.StorageBuildingNotEmpty;
        }

        return InvalidReason.None;
    }

    public override bool IsRotatable()
    {
        return true;
    }

    public override int TargetFacingDirection()
    {
        // The targeted facing direction is the current grid facing set by Rotate.
        return this.facingDir;
    }


    public override bool IsDeletable()
    {
        // The Base check comes before the creative-mode test, so even in creative mode the last
        // completed Base cannot be deleted; e.g. a count of 1 gives false.
        if (type == BuildingType.Base)
        {
            return BuildingManager.Instance.NumPlayerCompletedBuildingsOfType(BuildingType.Base) > 1;
        }

        if (!GameManager.Instance.creativeMode)
        {
            // Outside creative mode, locked buildings cannot be deleted and temples become
            // deletable only once their build research is complete.
            if (isLocked) return false;

            if (type == BuildingType.FireTemple || type == BuildingType.WaterTemple || type == BuildingType.EarthTemple || type == BuildingType.AirTemple)
            {
                if (type == BuildingType.FireTemple) return Research.IsCompleted(ItemType.KnowledgeBuildFireTemple);
                if (type == BuildingType.WaterTemple) return Research.IsCompleted(ItemType.KnowledgeBuildWaterTemple);
                if (type == BuildingType.EarthTemple) return Research.IsCompleted(ItemType.KnowledgeBuildEarthTemple);
                if (type == BuildingType.AirTemple) return Research.IsCompleted(ItemType.KnowledgeBuildAirTemple);
            }
        }

        return true;
    }
    public override bool ShouldShowActionButtonPanel()
    {
        return true;
    }
    public void AddTotalCostAndUpgradesToList(ItemList result)
    {
        // A null list is ignored.
        if (result == null) return;
        // The refund is the building's dynamic cost, plus one population size for buildings that
        // use workers when building needs population, plus whatever GameManager adds for the
        // upgrades.
        result.AddList(Crafting.GetDynamicCost(EntityId.FromBuilding(this.type)));

        if (Building.WorkerCapMaxDefault(this.type) > 0 && GameManager.allowBuildingWithoutPopulation == false)
        {
            result.AddItem(ItemType.UtilityPopulationSize, 1);
        }

        GameManager.Instance.RefundUpgrades(this, result);
    }

    public override void DeleteFromCursor()
    {
        base.DeleteFromCursor();

        // The inventory is handed to the player and then cleared before the building is removed.
        this.TransferInventoryToPlayer();
        this.inventory.Clear();

        if (!GameManager.Instance.creativeMode)
        {
            // refundItemList is shared scratch space on GameManager, so it is cleared first to
            // avoid crediting items left from an earlier refund.
            GameManager.Instance.refundItemList.Clear();
            this.AddTotalCostAndUpgradesToList(GameManager.Instance.refundItemList);
            GameManager.Instance.AddToShared(GameManager.Instance.refundItemList);
            // The refund changes shared resources, so the background status panel is marked stale
            // to redraw.
            Menu.Instance.backgroundStatusPanel.isStale = true;
        }

        SoundManager.QueueSound(SoundEffectType.DestroyBuilding);
        // Removal is the final step, after the refund has been computed from this building's type
        // and upgrades.
        RemoveFromGame(true);
    }

    public void OnWorldPositionChanged()
    {
        // Set the original foundation tiles back to their textures because they are no longer needed
        HashSet<GridPos> testOccupyingPos = Building.FoundationPositions(this.type, this.block.Position, this.facingDir);

        foreach (GridPos testPos in testOccupyingPos)
        {
            // If the foundations are buried, clear them once.
            if (testPos.y == TerrainManager.MinBlockYForGlobalCoord(testPos.x, testPos.z))
            {
                TerrainManager.ClearDetailFromLayer((int)LayerType.FoundationsAndBaseMarkings, testPos);

                // The restored texture is DarkGrass under an AirshipDock and Sand under every
                // other type.
                if (this.type == BuildingType.AirshipDock)
                {
                    TerrainManager.SetTerrainTexture(TerrainType.DarkGrass, testPos);
                }
                else TerrainManager.SetTerrainTexture(TerrainType.Sand, testPos);
            }
        }
    }

    public void RemoveItemSources()
    {
        BlockManager bm = BlockManager.Instance;

        // Occupied positions are collected into a fresh set from GameUtility, using the current
        // type, position and facing.
        HashSet<GridPos> occupyingPositions = GameUtility.GetFreshGridPosSet();
        GetOccupyingPositions(this.type, this.block.Position, this.facingDir, occupyingPositions);

        foreach (GridPos testPos in occupyingPositions)
        {
            Block testBlock = bm.GetBlock(testPos);
            if (testBlock != null && testBlock.itemSource != null)
            {
                // Any item source on an occupied block is removed, with false passed to its
                // RemoveFromGame.
                testBlock.itemSource.RemoveFromGame(false);
            }
        }
    }

    public void QueueBlockMetadata()
    {
        BlockManager bm = BlockManager.Instance;

        HashSet<GridPos> occupyingPositions = GameUtility.GetFreshGridPosSet();

        GetOccupyingPositions(this.type, this.block.Position, this.facingDir, occupyingPositions);

        foreach (GridPos testPos in occupyingPositions)
        {
            // Each occupied position is handed to the block manager, which decides through
            // TryQueueMetadata whether to queue it.
            bm.TryQueueMetadata(testPos);
        }
    }

    public override void QueueLinkablePositions()
    {
        base.QueueLinkablePositions();

        HashSet<BuildingType> linkableBuildingTypes;
        // Building types that have no entry in linkableParentBuildings queue nothing beyond the
        // base positions.
        if (Crafting.linkableParentBuildings.TryGetValue(this.type, out linkableBuildingTypes))
        {
            foreach (BuildingType linkabeBuildingType in linkableBuildingTypes)
            {
                BuildingManager.Instance.AddLinkableBuildingsToMetadataQueue(linkabeBuildingType, this.block.Position);
            }
        }
    }



    #endregion

    public override void SetVisible(bool visibilityState)
    {
        base.SetVisible(visibilityState);

        // Besides the base visibility handling, the whole GameObject is activated or deactivated,
        // so its Unity components stop updating while hidden.
        this.gameObject.SetActive(visibilityState);
    }
    public static bool IsEnabled(BuildingType t)
    {
        // Whether a type is enabled comes from its cached building definition.
        return Crafting.GetCachedBuildingDef(t).enabled;
    }

    public static EntityId ToId(BuildingType b)
    {
        // The id packs the building type's integer value together with EntityType.Building.
        return new EntityId((int)b, EntityType.Building);
    }

    #region RESOURCE NETWORKING
    public override bool CanAffordNaturalResource(ItemType testItem, int count)
    {
        int itemCount = 0;
        // Sums the stock of linked item sources holding testItem and returns true once the running
        // total reaches count; e.g. sources with 3 and 4 of the item and a count of 5 return true
        // at the second source. With no linked sources the result is false.
        foreach (ItemSource itemSource in this.linkedItemSources.childEntities)
        {
            if (itemSource.item == testItem)
            {
                itemCount += itemSource.singleItemInventory.totalItemCount;
            }

            if (itemCount >= count)
            {
                return true;
            }
        }

        return false;
    }

    public AffordabilityState ExternalResourceAffordability(ItemType testItem, int requestedCount)
    {        
        // Uses the linked resources' count of the item: 0 is NotAffordable even when
        // requestedCount is 0; e.g. 2 against a request of 5 is Partial, and 5 or more is
        // Affordable.
        int testCount = this.linkedResources.Count(testItem);
        if (testCount == 0)
        {
            return AffordabilityState.NotAffordable;
        }
        else if (testCount < requestedCount)
        {
            return AffordabilityState.Partial;
        }
        else
        {
            return AffordabilityState.Affordable;
        }
    }

    #endregion

    public bool CanLinkToConnector (StructureType connectorType)
    {
        // Any connector type is accepted.
        return true;
    }

    #region UTILITIES
    public int CalcCapacity ()
    {
        int[] testList = this.def.populationProvided;
        if (testList != null)
        {
            // The main upgrade level is clamped into the array's bounds; e.g. with
            // populationProvided {2, 4, 6}, level 1 gives 4 and level 5 gives 6.
            int level = Mathf.Clamp(this.LevelOfUpgrade(PrimaryUpgradeType(this.type)), 0, testList.Length - 1);

            return testList[level];
        }

        // Buildings without a population array provide 0.
        return 0;
    }
    #endregion

    #region TRADING POST

    public void SelectInitialTradeRecipes ()
    {
        // One random trading recipe is activated for each of the arguments 1, 2 and 3, skipping
        // any call that returns None.
        RecipeType hardType = Crafting.RandomTradingPostRecipe(1);
        if (hardType != RecipeType.None) this.SetActiveRecipe (hardType, true);

        RecipeType mediumType = Crafting.RandomTradingPostRecipe(2);
        if (mediumType != RecipeType.None) this.SetActiveRecipe (mediumType, true);

        RecipeType easyType = Crafting.RandomTradingPostRecipe(3);
        if (easyType != RecipeType.None) this.SetActiveRecipe (easyType, true);

        // Auto-management is switched on only after the recipes are set, and production state is
        // then assessed for all of them.
        this.isAutoManagingRecipes = true;
        this.AssessAllRecipeProductionStates();
    }
    #endregion

    #region RECIPES
    public void StoreCurrentRecipesAsInitialAssigned ()
    {
        // OmniTemple buildings never record initial recipes.
        if (this.type == BuildingType.OmniTemple) return;
        if (this.initialAssignedRecipes == null)
        {
            this.initialAssignedRecipes = new List<RecipeType>();
        }
        else
        {
            // An existing list is reused and emptied, so the result is always a fresh snapshot of
            // the currently assigned recipe types.
            this.initialAssignedRecipes.Clear();
        }

        foreach (RecipeInstance r in this.currentlyAssignedRecipes)
        {
            this.initialAssignedRecipes.Add(r.type);
        }        
    }

    public bool DefaultOutputsToExcludeCrystals()
    {
        // True when an output-only slot is designated for an item under the depleted-element
        // filter.
        return this.HasSlotMatching(ItemType.FilterDepletedElement, SlotFilter.OutputOnly);
    }

    public bool ShouldDefaultConnectorsToHold()
    {
        // True when the building takes one kind of element crystal as booster fuel and outputs the
        // other kind, charged in and depleted out or the reverse.
        if (this.HasSlotMatching(ItemType.FilterChargedElement, SlotFilter.InputBoosterFuel)
            && this.HasSlotMatching(ItemType.FilterDepletedElement, SlotFilter.OutputOnly))
        {
            return true;
        }

        if (this.HasSlotMatching(ItemType.FilterDepletedElement, SlotFilter.InputBoosterFuel)
            && this.HasSlotMatching(ItemType.FilterChargedElement, SlotFilter.OutputOnly))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Tests whether a concrete item fits a slot's designated type; HasSlotMatching below passes
    /// the arguments the other way round, testing whether the slot's designated type falls under a
    /// filter. None always gives false.
    /// </summary>
    public bool HasSlotAccepting(ItemType testItemType, SlotFilter slotFilter)
    {
        if (testItemType == ItemType.None) return false;

        foreach (ItemSlot s in this.slotInventory.itemSlotList.itemSlots)
        {
            if (s.MatchesSlotFilter(slotFilter) && Item.MatchesFilterCache(testItemType, s.designatedItemType))
            {
                return true;
            }
        }

        return false;
    }

    public bool HasSlotMatching(SlotFilter slotFilter)
    {
        // True when any slot passes the slot filter, whatever item it is designated for.
        foreach (ItemSlot s in this.slotInventory.itemSlotList.itemSlots)
        {
            if (s.MatchesSlotFilter(slotFilter))
            {
                return true;
            }
        }

        return false;
    }

    public bool HasSlotMatching(ItemType filter, SlotFilter slotFilter)
    {
        // None is rejected up front, so no slot can match it.
        if (filter == ItemType.None) return false;

        foreach (ItemSlot s in this.slotInventory.itemSlotList.itemSlots)
        {
            if (s.MatchesSlotFilter(slotFilter) && Item.MatchesFilterCache(s.designatedItemType, filter))
            {
                return true;
            }
        }

        return false;
    }

    #endregion RECIPES

    #region PIPE AND POWER CONNECTIONS
    public bool ShouldShowWorkUnits ()
    {
        // Lodges, storage buildings and markets show no work units.
        if (this.type == BuildingType.Lodge || this.inventory.isStorage || this.isMarket)
        {
            return false;
        }

        return true;
    }
    public EntityLinkSet<Building, PipeTransmitterStructure> PipeConnectors (StructureType t)
    {
        // Each connector type maps to its own link set on this building; other structure types
        // return null.
        switch (t)
        {
            case StructureType.WaterConnector: return this.fluidPipeLinks;
            case StructureType.SteamConnector: return this.steamPowerLinks;
            case StructureType.OmniConnector: return this.omniConnectorLinks;
            case StructureType.ManaConsumer: return this.linkedManaConnectors;
        }

        return null;
    }

    /// <summary>
    /// Finds the one item type leaving through matching slots; per slot a filled item takes
    /// precedence over the designated type, and designated None or Invalid is ignored. Returns None
    /// when nothing qualifies and Invalid as soon as two different types appear; e.g. a slot filled
    /// with Iron plus an empty slot designated Iron gives Iron, but designated Copper gives
    /// Invalid.
    /// </summary>
    public ItemType UniqueOutputItem(SlotFilter slotFilter, NavPathType pathFilter) {
        ItemType result = ItemType.None;

        foreach (ItemSlot s in this.slotInventory.itemSlotList.itemSlots)
        {
            if (s.MatchesSlotFilter(slotFilter))
            {
                if (s.filledItemType != ItemType.None
                    && Item.MatchesPathFilter(s.filledItemType, pathFilter))
                {
                    if (result == ItemType.None) result = s.filledItemType;
                    else if (result == s.filledItemType) continue;
                    else
                    {
                        // More than 1 unique output ItemTypes found
                        return ItemType.Invalid;
                    }
                }
                else if (s.designatedItemType != ItemType.None
                    && s.designatedItemType != ItemType.Invalid
                    && Item.MatchesPathFilter(s.designatedItemType, pathFilter))
                {
                    if (result == ItemType.None) result = s.designatedItemType;
                    else if (result != s.designatedItemType) 
                    {
                        // More than 1 unique output ItemTypes found
                        return ItemType.Invalid;
                    }
                }
            }
        }

        return result;
    }

    #endregion

    public static void LoadBuildingBorderEffect(BuildingType t, HashSet<GridPos> targetList, GridPos origin)
    {
        NavSearchConditionAny conditionAny = NavManager.Instance.searchConditionAny;
        // The search condition is a single shared NavManager object, so it is cleared first to
        // drop settings left by an earlier search.
        conditionAny.Clear();
        conditionAny.maxPathCost = 0; // just find stuff immediately around the border
        conditionAny.maxBlockRadius = 8;
        conditionAny.maxBlockDistance = 12; // technically radius is diagonal distance, not really "block distance," but we won't be able to get border tiles 13 blocks away
        conditionAny.origin = origin;
        conditionAny.requireLand = true;
        conditionAny.targetRequiresWalkability = true; // for things we can stand next to, this works out of the box. For things we don't want people standing next to, we need to exclude the next-to position via overrideIsWalkablePositions.

        // The footprint is computed for facing direction 0 at the given origin.
        HashSet<GridPos> foundationPositions = FoundationPositions(t, origin, 0);
        foreach (GridPos foundationPosition in foundationPositions)
        {
            conditionAny.overrideIsWalkablePositions.Add(foundationPosition);
        }

        // The positions found by the search are loaded into the caller's targetList.
        NavManager.Instance.PerformLoadNavPositionsWithCondition(conditionAny, targetList);

    }
}
