/*
 * Maps building types and upgrade levels to construction sizes, collider sizes and prefabs held by
 * PrefabManager, and runs the production side of a building. Inventory changes rescan recipe
 * states and let boosters consume items. CalcStaticProductionModifier resets and gathers upgrade,
 * omnistone, happiness, research, worker and building-type contributions, then calls
 * CalculateDynamicProductionModifier, which adds live booster and coin values and produces
 * productionMultiplier. TryBeginProduction checks a recipe's inputs, utilities and external
 * resources in turn, and only when all pass does it hand off to ConsumeAndBeginProduction.
 * ReconfigureSlotsFromCurrentRecipes rebuilds inventory slots from the combinedRecipeInputs and
 * physicalRecipeOutputs collections that CalcCombinedInputsAndOutputs fills.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public partial class Building : BehaviorTarget, ITargetable
{
    /// <summary>
    /// A Well gets a 1 by 1 footprint and every other type 3 by 3, both with a flat 0.2 height.
    /// </summary>
    public static Vector3 ConstructionSize(BuildingType type)
    {
        if (type == BuildingType.Well)
        {
            return new Vector3(1, 0.2f, 1);
        }
        
        return new Vector3(3, 0.2f, 3);
    }

    /// <summary>
    /// Lodge levels 0 to 4 have explicit sizes. A Lodge at any other level drops out of the switch,
    /// fails the Base check and gets the default 3 by 3 by 3. Types other than Lodge and Base
    /// always get that default.
    /// </summary>
    public static Vector3 ColliderSizeForBuildingLevel(BuildingType type, int level)
    {
        if (type == BuildingType.Lodge)
        {
            switch (level)
            {
                case 0:
                    return new Vector3(2, 2, 2);
                case 1:
                    return new Vector3(2, 2, 2);
                case 2:
                    return new Vector3(2.5f, 2, 2.5f);
                case 3:
                    return new Vector3(2.5f, 2.5f, 2.5f);
                case 4:
                    return new Vector3(2.5f, 2.5f, 2.5f);
            }
        }

        if (type == BuildingType.Base)
        {
            // Base height grows by 0.2 per level from 2, so level 3 gives a collider of 3 by 2.6
            // by 3, and level 5 reaches the 3 by 3 by 3 default.
            return new Vector3(3, 2 + (level * 0.2f), 3);
        }
        
        return new Vector3(3, 3, 3);
    }

    /// <summary>
    /// For Lodge and Base, numUpgrades 0 to 9 select ten render prefabs, with render N at
    /// numUpgrades N minus 1. Any other type, or a count outside 0 to 9, returns null, so callers
    /// must handle null.
    /// </summary>
    public static GameObject PrefabForBuildingLevel(BuildingType type, int numUpgrades)
    {
        if (type == BuildingType.Lodge)
        {
            switch (numUpgrades)
            {
                case 0:
                    return PrefabManager.Instance.houseRender1;
                case 1:
                    return PrefabManager.Instance.houseRender2;
                case 2:
                    return PrefabManager.Instance.houseRender3;
                case 3:
                    return PrefabManager.Instance.houseRender4;
                case 4:
                    return PrefabManager.Instance.houseRender5;
                case 5:
                    return PrefabManager.Instance.houseRender6;
                case 6:
                    return PrefabManager.Instance.houseRender7;
                case 7:
                    return PrefabManager.Instance.houseRender8;
                case 8:
                    return PrefabManager.Instance.houseRender9;
                case 9:
                    return PrefabManager.Instance.houseRender10;
            }
        }

        if (type == BuildingType.Base)
        {
            switch (numUpgrades)
            {
                case 0:
                    return PrefabManager.Instance.baseRender1;
                case 1:
                    return PrefabManager.Instance.baseRender2;
                case 2:
                    return PrefabManager.Instance.baseRender3;
                case 3:
                    return PrefabManager.Instance.baseRender4;
                case 4:
                    return PrefabManager.Instance.baseRender5;
                case 5:
                    return PrefabManager.Instance.baseRender6;
                case 6:
                    return PrefabManager.Instance.baseRender7;
                case 7:
                    return PrefabManager.Instance.baseRender8;
                case 8:
                    return PrefabManager.Instance.baseRender9;
                case 9:
                    return PrefabManager.Instance.baseRender10;
            }
        }

        return null;
    }
    
    /// <summary>
    /// Each type returns a field of the PrefabManager singleton. Some field names differ from the
    /// type name, such as Forge to foundry, GrainMill to mill, Lodge to housePrefab, Pasture to
    /// sheepPasturePrefab, RailStation to railDepot and MedicineHut to medicineBuilding. Search by
    /// case, not by name, when editing.
    /// </summary>
    public static GameObject PrefabForBuilding(BuildingType type)
    {
        switch(type)
        {
            case BuildingType.Bakery:
                return PrefabManager.Instance.bakery;
            case BuildingType.Barn:
                return PrefabManager.Instance.barn;
            case BuildingType.Base:
                return PrefabManager.Instance.baseBuilding;
            case BuildingType.Construction:
                return PrefabManager.Instance.construction;
            case BuildingType.Crate:
                return PrefabManager.Instance.crate;
            case BuildingType.Crusher:
                return PrefabManager.Instance.crusher;
            case BuildingType.Diffuser:
                return PrefabManager.Instance.diffuser;
            case BuildingType.Enchanter:
                return PrefabManager.Instance.enchanter;
            case BuildingType.Extractor:
                return PrefabManager.Instance.extractor;
            case BuildingType.Farm:
            {
                return PrefabManager.Instance.farmPrefab;
            }

            case BuildingType.Forester:
            {
                return PrefabManager.Instance.foresterPrefab;
            }

            case BuildingType.Forge:
                return PrefabManager.Instance.foundry;
            case BuildingType.EnchantedForge:
                return PrefabManager.Instance.enchantedForge;
            case BuildingType.GeneralGoods:
                return PrefabManager.Instance.generalGoodsStore;
            case BuildingType.GrainMill:
                return PrefabManager.Instance.mill;
            case BuildingType.Incinerator:
                return PrefabManager.Instance.incinerator;
            case BuildingType.Infuser:
                return PrefabManager.Instance.infuser;
            case BuildingType.Lodge:
                return PrefabManager.Instance.housePrefab;
            case BuildingType.Mine:
                return PrefabManager.Instance.mine;
            case BuildingType.Hospital:
                return PrefabManager.Instance.hospital;
            case BuildingType.FancyFoods:
                return PrefabManager.Instance.fancyFoods;
            case BuildingType.LumberMill:
                return PrefabManager.Instance.lumberMillPrefab;
            case BuildingType.Market:
                return PrefabManager.Instance.market;
            case BuildingType.MachineShop:
                return PrefabManager.Instance.machineShop;
            case BuildingType.Packager:
                return PrefabManager.Instance.packager;
            case BuildingType.Pasture:
                return PrefabManager.Instance.sheepPasturePrefab;
            case BuildingType.Fishery:
                return PrefabManager.Instance.fishery;
            case BuildingType.PowerGear:
                return PrefabManager.Instance.powerGear;
            case BuildingType.RailStation:
                return PrefabManager.Instance.railDepot;
            case BuildingType.Recharger:
                return PrefabManager.Instance.recharger;
            case BuildingType.School:
                return PrefabManager.Instance.school;
            case BuildingType.Silo:
                return PrefabManager.Instance.silo;
            case BuildingType.SpecialtyGoods:
                return PrefabManager.Instance.specialtyGoodsStore;
            case BuildingType.SteamPowerPlant:
                return PrefabManager.Instance.steamPowerPlant;
            case BuildingType.Stockpile:
                return PrefabManager.Instance.stockpile;
            case BuildingType.StoneMason:
                return PrefabManager.Instance.stoneMason;
            case BuildingType.Teleporter:
                return PrefabManager.Instance.teleporter;
            case BuildingType.TradingPost:
                return PrefabManager.Instance.tradingPost;
            case BuildingType.Well:
                return PrefabManager.Instance.well;
            case BuildingType.Garage:
                return PrefabManager.Instance.garage;
            case BuildingType.Void:
                return PrefabManager.Instance.voidBuilding;
            case BuildingType.ItemGenerator:
                return PrefabManager.Instance.itemGenerator;
            case BuildingType.Workshop:
                return PrefabManager.Instance.workshop;
            case BuildingType.ZipLine:
                return PrefabManager.Instance.zipLine;
            case BuildingType.FireTemple:
                return PrefabManager.Instance.fireTemple;
            case BuildingType.WaterTemple:
                return PrefabManager.Instance.waterTemple;
            case BuildingType.AirTemple:
                return PrefabManager.Instance.airTemple;
            case BuildingType.EarthTemple:
                return PrefabManager.Instance.earthTemple;
            case BuildingType.FireShrine:
                return PrefabManager.Instance.fireShrine;
            case BuildingType.WaterShrine:
                return PrefabManager.Instance.waterShrine;
            case BuildingType.AirShrine:
                return PrefabManager.Instance.airShrine;
            case BuildingType.EarthShrine:
                return PrefabManager.Instance.earthShrine;
            case BuildingType.OmniTemple:
                return PrefabManager.Instance.omniTemple;
            case BuildingType.WaterPump:
                return PrefabManager.Instance.waterPump;
            case BuildingType.AirshipDock:
                return PrefabManager.Instance.airshipDock;
            case BuildingType.Tailor:
                return PrefabManager.Instance.tailor;
            case BuildingType.MedicineHut:
                return PrefabManager.Instance.medicineBuilding;
            case BuildingType.TechLab:
                return PrefabManager.Instance.techLab;
            case BuildingType.MagicLab:
                return PrefabManager.Instance.magicLab;
            case BuildingType.MegaRecharger:
                return PrefabManager.Instance.megaRecharger;
            default:
                // Types with no case land here, log a warning and return null rather than
                // throwing.
                Debug.LogWarning("!! Did not assign prefab for building " + type.ToString());
                return null;
        }
    }

    /// <summary>
    /// Adds can unblock recipes waiting on inputs, and removes can unblock recipes waiting on
    /// output space, so each mode rescans the matching states. AddAndRemove runs both branches. The
    /// base handling runs before the alert state and inventory metadata are recalculated.
    /// </summary>
    public override void ProcessInventoryChange(InventoryChangeMode pendingInventoryChange)
    {
        // The tutorial is notified on every change, whatever the mode.
        GameManager.Instance.tutorialManager.OnInventoryChanged(this);

        if (pendingInventoryChange == InventoryChangeMode.Add || pendingInventoryChange == InventoryChangeMode.AddAndRemove)
        {
            ScanForRecipeState(ProductionState.InputStarved);

            // For packagers, an add also rescans recipes stuck at OutputFull, not just
            // InputStarved ones.
            if (type == BuildingType.Packager)
            {
                ScanForRecipeState(ProductionState.OutputFull);
            }
            //Delivering items may solve issues with general or specialty goods store population levels
            if (type == BuildingType.Lodge)
            {
                ScanForRecipeState(ProductionState.SatisfactionFull);
            }

            // Each of the five elemental and steam boosters gets a chance to consume a newly
            // delivered item, in this fixed order. Coin boosters are not tried here.
            TryConsumeBoosterItem(progressValueFireBooster);
            TryConsumeBoosterItem(progressValueWaterBooster);
            TryConsumeBoosterItem(progressValueEarthBooster);
            TryConsumeBoosterItem(progressValueAirBooster);
            TryConsumeBoosterItem(progressValueSteamBooster);
        }

        if (pendingInventoryChange == InventoryChangeMode.Remove || pendingInventoryChange == InventoryChangeMode.AddAndRemove)
        {
            // Freed space may let a recipe that was blocked on full outputs resume.
            ScanForRecipeState(ProductionState.OutputFull);

            if (canPotentiallyAbsorbWater)
            {
                //Check if we can absorb now that we freed up space
                CalcAbsorbWaterState();
            }
        }

        base.ProcessInventoryChange(pendingInventoryChange);

        if (inventory.usesSharedInventory)
        {
            // Marks the shared inventory stale on the game manager rather than recalculating here,
            // so every building on the shared inventory is picked up by whatever reads that flag.
            GameManager.Instance.isSharedInventoryStale = true;
        }
            
        // These run after base.ProcessInventoryChange, so they see the inventory after the base
        // handling.
        CalcEntityAlertState();
        CalcInventoryMetadata();
    }
    
    //----PRODUCTION BASELINE----

    public float productionModifierHappiness => productionModifierHappinessPerWorker * workersAssigned;

    /// <summary>
    /// The research bonus scales with staffing. At knowledge level 2 the per-worker value is 0.5,
    /// so 3 assigned workers give 1.5.
    /// </summary>
    public float productionModifierResearchGlobalSpeed => productionModifierResearchGlobalSpeedPerWorker * workersAssigned;

    /// <summary>
    /// Every static modifier is zeroed first, so the result depends only on current state and not
    /// on an earlier call. An inactive building keeps its worker and automatic values at 0. The
    /// method ends by running the dynamic pass and clearing isStaticProductionModifierStale.
    /// </summary>
    public void CalcStaticProductionModifier()
    {
        //Clear out old value in case we are calling out of order
        productionModifierBuildingType = 0;
        productionModifierOmnistones = 0;
        
        productionBaselineWorkers = 0;
        productionModifierWorkerTotal = 0;
        productionModifierAutomatic = 0;
        productionModifierUpgrades = 0;
        
        productionModifierHappinessPerWorker = 0;
        productionModifierResearchGlobalSpeedPerWorker = 0;

        if (type == BuildingType.Pasture)
        {
            // Pasture and GrainMill gain 0.5 per primary upgrade, so 3 upgrades give 1.5. Other
            // types keep the 0 set above.
            productionModifierUpgrades = primaryUpgradeCount * 0.5f;
        }
        if (type == BuildingType.GrainMill)
        {
            productionModifierUpgrades = primaryUpgradeCount * 0.5f;
        }

        // Omnistone upgrade level times the game-wide bonus per level. Level 0 adds nothing.
        productionModifierOmnistones = LevelOfUpgrade(RecipeType.UpgradeOmnistoneBonus) *
                                       GameManager.Instance.BonusPerOmnistoneLevel();

        // Reset before recounting, so a building that no longer has a parent base or solo houses
        // ends up with zeros rather than its old totals.
        linkedTownHappiness = 0;
        linkedTotalHappiness = 0;
        linkedHouseCount = 0;

        if (parentBaseBuilding != null)
        {
            linkedHouseCount = parentBaseBuilding.townNetwork.houses.Count;
            // The house count comes from the parent base's town network, and the happiness from
            // gm.happinessProvided.
            linkedTownHappiness = gm.happinessProvided;
        }
        if (linkedSoloHouses != null)
        {
            // Solo houses add to the count only. linkedTotalHappiness below is taken from town
            // happiness alone.
            linkedHouseCount += linkedSoloHouses.childEntities.Count;
        }

        linkedTotalHappiness = linkedTownHappiness;
        productionModifierHappinessPerWorker = GameUtility.ProductionModifierForHappiness(linkedTotalHappiness);
        // 0.25 per level of global speed knowledge, applied per worker through
        // productionModifierResearchGlobalSpeed and perWorkerBonuses.
        productionModifierResearchGlobalSpeedPerWorker = Research.LevelOfKnowledge(ItemType.KnowledgeGlobalSpeed) * 0.25f;

        if (!isInactive)
        {
            // A building with no worker progress value runs unstaffed at a flat baseline of 1.
            if (progressValueWorkers == null)
            {
                productionModifierAutomatic = 1;
            }
            else
            {
                //Note that we've having to separate out these values instead of just added into the base workers value to avoid a loop when calc'ing happiness, need a more permanent restructuring of production modifiers to have more streamlined types
                productionBaselineWorkers = progressValueWorkers.ProductionBonusForNumWorkers(progressValueWorkers.numBoostsAssigned);
                // perWorkerBonuses is assigned before CurrentBoostValue is called, so anything
                // that call reads from it reflects this pass's happiness and research values.
                progressValueWorkers.perWorkerBonuses = productionModifierHappinessPerWorker + productionModifierResearchGlobalSpeedPerWorker;
                productionModifierWorkerTotal = progressValueWorkers.CurrentBoostValue();
            }
        }

        productionModifierBuildingType = BuildingTypeBonus();

        // Runs last so that productionMultiplier is rebuilt from the static values just set.
        CalculateDynamicProductionModifier();
        
        isStaticProductionModifierStale = false;
    }

    /// <summary>
    /// Temples, shrines and both recharger kinds map to a speed knowledge item. Recharger and
    /// MegaRecharger share KnowledgeRechargerSpeed. All other types get ItemType.None.
    /// </summary>
    public static ItemType BuildingTypeResearch(BuildingType t)
    {
        switch(t)
        {
            case BuildingType.OmniTemple:
                return ItemType.KnowledgeOmniTempleSpeed;
            case BuildingType.FireTemple:
                return ItemType.KnowledgeFireTempleSpeed;
            case BuildingType.WaterTemple:
                return ItemType.KnowledgeWaterTempleSpeed;
            case BuildingType.EarthTemple:
                return ItemType.KnowledgeEarthTempleSpeed;
            case BuildingType.AirTemple:
                return ItemType.KnowledgeAirTempleSpeed;
            case BuildingType.FireShrine:
                return ItemType.KnowledgeFireShrineSpeed;
            case BuildingType.WaterShrine:
                return ItemType.KnowledgeWaterShrineSpeed;
            case BuildingType.EarthShrine:
                return ItemType.KnowledgeEarthShrineSpeed;
            case BuildingType.AirShrine:
                return ItemType.KnowledgeAirShrineSpeed;
            case BuildingType.Recharger:
                return ItemType.KnowledgeRechargerSpeed;
            case BuildingType.MegaRecharger:
                return ItemType.KnowledgeRechargerSpeed;
            default:
                return ItemType.None;
        }
    }

    /// <summary>
    /// Every type that has a speed knowledge gets 0.5 per knowledge level, so level 4 gives 2.0.
    /// Other types return 0 without querying research.
    /// </summary>
    public float BuildingTypeBonus()
    {
        var type1 = BuildingTypeResearch(type);

        switch(type)
        {
            case BuildingType.OmniTemple:
                return Research.LevelOfKnowledge(type1) * 0.5f;
            case BuildingType.FireTemple:
                return Research.LevelOfKnowledge(type1) * 0.5f;
            case BuildingType.WaterTemple:
                return Research.LevelOfKnowledge(type1) * 0.5f;
            case BuildingType.EarthTemple:
                return Research.LevelOfKnowledge(type1) * 0.5f;
            case BuildingType.AirTemple:
                return Research.LevelOfKnowledge(type1) * 0.5f;
            case BuildingType.FireShrine:
                return Research.LevelOfKnowledge(type1) * 0.5f;
            case BuildingType.WaterShrine:
                return Research.LevelOfKnowledge(type1) * 0.5f;
            case BuildingType.EarthShrine:
                return Research.LevelOfKnowledge(type1) * 0.5f;
            case BuildingType.AirShrine:
                return Research.LevelOfKnowledge(type1) * 0.5f;
            case BuildingType.Recharger:
                return Research.LevelOfKnowledge(type1) * 0.5f;
            case BuildingType.MegaRecharger:
                return Research.LevelOfKnowledge(type1) * 0.5f;
            default:
                return 0f;
        }
    }

    /// <summary>
    /// Empty here. Subclasses override it to compute their own power state.
    /// </summary>
    public virtual void CalcPowerProductionState()
    {
        
    }
    
    /// <summary>
    /// Zeroes the baseline and the booster and coin modifiers, then reads only boosters that exist
    /// and report CanCurrentlyBoost. The baseline is workers plus automatic plus coins. The
    /// combined modifiers are upgrades, omnistones, building type, steam and the four elements. The
    /// combined modifiers are added even when the baseline is 0. For example, automatic 1 with
    /// upgrades 1.5 and fire 0.5 gives 3.0. Worker, automatic, upgrade, omnistone and building-type
    /// values come from CalcStaticProductionModifier and are not recalculated here.
    /// </summary>
    public void CalculateDynamicProductionModifier()
    {
        //Reset modifiers
        productionBaseline = 0;

        productionModifierSteam = 0;
        productionModifierElementalFire = 0;
        productionModifierElementalWater = 0;
        productionModifierElementalEarth = 0;
        productionModifierElementalAir = 0;
        
        productionModifierYellowCoins = 0;
        productionModifierRedCoins = 0;
        productionModifierBlueCoins = 0;
        productionModifierPurpleCoins = 0;
        
        // Inactive buildings produce nothing. The early return also leaves productionBaseline at
        // the 0 just set.
        if (isInactive)
        {
            combinedProductionModifiers = 0;
            productionMultiplier = 0;
            return;
        }

        //Some modifications to production capacity are contextual and need to be reviewed upon passing certain thresholds or making inventory changes
        if(progressValueFireBooster != null && progressValueFireBooster.CanCurrentlyBoost())
        {
            productionModifierElementalFire = progressValueFireBooster.CurrentBoostValue();
        }

        if(progressValueWaterBooster != null && progressValueWaterBooster.CanCurrentlyBoost())
        {
            // These use += on values just reset to 0, so the result is the same as plain
            // assignment.
            productionModifierElementalWater += progressValueWaterBooster.CurrentBoostValue();
        }

        if(progressValueEarthBooster != null && progressValueEarthBooster.CanCurrentlyBoost())
        {
            productionModifierElementalEarth += progressValueEarthBooster.CurrentBoostValue();
        }

        if(progressValueAirBooster != null && progressValueAirBooster.CanCurrentlyBoost())
        {
            productionModifierElementalAir += progressValueAirBooster.CurrentBoostValue();
        }

        if(progressValueSteamBooster != null && progressValueSteamBooster.CanCurrentlyBoost())
        {
            productionModifierSteam = progressValueSteamBooster.CurrentBoostValue();
        }

        if(progressValueYellowCoinBooster != null && progressValueYellowCoinBooster.CanCurrentlyBoost())
        {
            productionModifierYellowCoins = progressValueYellowCoinBooster.CurrentBoostValue();
        }

        if(progressValueRedCoinBooster != null && progressValueRedCoinBooster.CanCurrentlyBoost())
        {
            productionModifierRedCoins = progressValueRedCoinBooster.CurrentBoostValue();
        }

        if(progressValueBlueCoinBooster != null && progressValueBlueCoinBooster.CanCurrentlyBoost())
        {
            productionModifierBlueCoins = progressValueBlueCoinBooster.CurrentBoostValue();
        }

        if(progressValuePurpleCoinBooster != null && progressValuePurpleCoinBooster.CanCurrentlyBoost())
        {
            productionModifierPurpleCoins = progressValuePurpleCoinBooster.CurrentBoostValue();
        }

        //Apply primary production baselines
        productionBaseline = productionModifierWorkerTotal;

        productionBaseline += productionModifierAutomatic;

        productionBaseline += productionModifierYellowCoins;
        productionBaseline += productionModifierRedCoins;
        productionBaseline += productionModifierBlueCoins;
        productionBaseline += productionModifierPurpleCoins;

        //Secondary elemental modifications appended to any non-zero baseline
        combinedProductionModifiers = 0;
        combinedProductionModifiers += productionModifierUpgrades;
        combinedProductionModifiers += productionModifierOmnistones;
        combinedProductionModifiers += productionModifierBuildingType;
        combinedProductionModifiers += productionModifierSteam;
        combinedProductionModifiers += productionModifierElementalFire;
        combinedProductionModifiers += productionModifierElementalWater;
        combinedProductionModifiers += productionModifierElementalEarth;
        combinedProductionModifiers += productionModifierElementalAir;

        productionMultiplier = productionBaseline + combinedProductionModifiers;

        // Negative modifiers can push the sum below zero. It is clamped to 0, so production never
        // runs backwards.
        if (productionMultiplier < 0)
        {
            productionMultiplier = 0;
        }
    }
    
    //----END PRODUCTION BASELINE----
    
    public void CheckForConsumptionActivation()
    {
        //There are some cases where we may have previous recipes on our stove that we stopped due to issues, good time to reassess
        foreach (RecipeInstance currentlyActiveRecipe in currentlyAssignedRecipes)
        {
            // Only recipes that are satisfaction-capped or still None are recalculated; those
            // in other states are left as they are.
            if(currentlyActiveRecipe.productionState == ProductionState.SatisfactionFull || currentlyActiveRecipe.productionState == ProductionState.None)
            {
                CalcProductionState(currentlyActiveRecipe);
            }
        }
    }

    /// <summary>
    /// isReassessingRecipes is true only while each recipe's own state is recalculated. It is
    /// lowered before TestDefaultRecipeReassess, so that second pass runs with the flag false.
    /// </summary>
    public void AssessAllRecipeProductionStates()
    {
        isReassessingRecipes = true;

        //First pass for setting base state of the recipe
        foreach (RecipeInstance currentlyActiveRecipe in currentlyAssignedRecipes)
        {
            CalcProductionState(currentlyActiveRecipe);
        }

        isReassessingRecipes = false;

        //Second pass for situations where we need to start production across multiple buildings
        TestDefaultRecipeReassess();
    }

    /// <summary>
    /// TryBeginProduction sets isBeginningProduction itself but does not clear it. This wrapper
    /// clears it once the call returns, then runs the building-wide reassess.
    /// </summary>
    void PerformBeginProduction(RecipeInstance r)
    {
        isBeginningProduction = true;
        TryBeginProduction(r);
        isBeginningProduction = false;
        //Separate building productionstate from recipe productionstate
        TestDefaultRecipeReassess();
    }

    /// <summary>
    /// Turns the packaging recipe's filters into the first stored item that fills its input: an
    /// unpacked item becomes its package, or a package its item.
    /// </summary>
    bool TryLoadPackagingItems(RecipeInstance r)
    {
        // Only the first template input and output are used. Their counts set how many items are
        // taken and produced, while the item types are chosen from inventory.
        ItemCount input = r.recipeTemplate.cachedInput[0];
        ItemCount output = r.recipeTemplate.cachedOutput[0];
        // Iterates a list built from the inventory. The first stored type that matches in that
        // order wins, even if other types also qualify.
        foreach (KeyValuePair<ItemType, int> stored in inventory.ToItemList().items)
        {
            ItemType t = stored.Key;
            // The stored type must match the input filter and have at least the input count. With
            // an input count of 5, a type holding 3 is skipped.
            if (Item.MatchesFilterCache(t, input.itemType) && stored.Value >= input.count)
            {
                ItemList inputs = new ItemList();
                inputs.AddItem(t, input.count);
                ItemList outputs = new ItemList();
                // Package produces the packed form of the stored type, and any other recipe type
                // here produces the unpacked form, each in the template output count.
                outputs.AddItem(r.type == RecipeType.Package ? Item.PackedItem(t) : Item.UnpackedItem(t), output.count);
                r.LoadDynamicInput(inputs);
                r.LoadDynamicOutput(outputs);
                return true;
            }
        }
        // No qualifying stored item. The caller treats this as InputStarved.
        return false;
    }

    /// <summary>
    /// Checks run in order: infinite research cost, packaging selection, per-input availability,
    /// then external resources. Any failure sets the recipe's state and returns without consuming
    /// anything. A recipe with progress already above 0.01 resumes as Producing without consuming
    /// inputs again. Otherwise inputs are consumed and the process queue is flushed.
    /// </summary>
    public virtual void TryBeginProduction(RecipeInstance r)
    {
        isBeginningProduction = true;

        if (r.recipeTemplate.isInfiniteResearch)
        {
            // Infinite research cost is loaded only while the recipe is in the None state. The
            // level is one above the current knowledge level, so knowledge level 3 prices level 4.
            if (r.productionState == ProductionState.None)
            {
                //This type of cost is flexible, and should step up in cost for each level
                int level = Research.LevelOfKnowledge(r.recipeTemplate.cachedOutput[0].itemType) + 1;
                r.LoadDynamicInput( Research.CostForLeveledResearch(r.type, level));
            }
        }

        // Packing and unpacking work on whichever item the packager holds enough of.
        if ((r.type == RecipeType.Package || r.type == RecipeType.Unpackage) && !TryLoadPackagingItems(r))
        {
            // A Package or Unpackage recipe whose packager holds no qualifying item starves here,
            // before the general input loop.
            r.productionState = ProductionState.InputStarved;
            return;
        }

        // The first missing input sets the state and returns, so later inputs are not checked.
        foreach (ItemCount requiredResource in r.inputs)
        {
            if (Item.IsCurrency(requiredResource.itemType))
            {
                //Skip currency as we handle it in another spot
                continue;
            }
            
            // Non-physical utilities such as drive charge are checked through HasUtilityInput. A
            // shortfall counts as ExternalInputStarved rather than InputStarved.
            if (Item.IsUtility(requiredResource.itemType) && (!Item.IsPhysicalUtility(requiredResource.itemType)) )
            {
                if (HasUtilityInput(requiredResource))
                {
                    continue;
                }
                else
                {
                    r.productionState = ProductionState.ExternalInputStarved;
                    return;
                }
            }
            
            if (Item.IsConversionFilter(requiredResource.itemType))
            {
                //Conversion filters like insight counting need exact instead of filter matching
                if (slotInventory.Count(requiredResource.itemType) >= requiredResource.count)
                {
                    continue;
                }
                else
                {
                    r.productionState = ProductionState.InputStarved;
                    return;
                }
            }
            
            // Other inputs are counted with CountFilter instead of the exact Count used for
            // conversion filters.
            if (slotInventory.CountFilter(requiredResource.itemType) >= requiredResource.count)
            {
                continue;
            }
            else
            {
                r.productionState = ProductionState.InputStarved;
                return;
            }
        }

        //If we need external resources, see if there are enough
        try
        {
            if (r.recipeTemplate.externallyRequiredResources.items.Count > 0)
            {
                // The queue is a shared reusable list taken only when the first consuming resource
                // needs it. It is cleared then, so entries from an earlier call are dropped.
                List<QueuedResourceRemoval> queuedRemovals = null;

                foreach (var extResourcePair in r.recipeTemplate.externallyRequiredResources.items)
                {
                    if (r.recipeTemplate.consumesExternalResource)
                    {
                        //This step needs to be made more efficient by somehow packaging this up in array form without affecting the API of the ProduceLinkedResource
                        if (queuedRemovals == null)
                        {
                            queuedRemovals = GameUtility.reusableResourceRemovalQueue;
                            queuedRemovals.Clear();
                        }
                        
                        // ProduceLinkedResource receives the queue and returns 0 when the resource
                        // cannot be supplied. Removals are only queued during this loop, so a
                        // later shortage returns before any source is drained.
                        if (ProduceLinkedResource(extResourcePair.Key, extResourcePair.Value, queuedRemovals) == 0)
                        {
                            r.productionState = ProductionState.ExternalInputStarved;
                            return;
                        }
                    }
                    else
                    {
                        // Non-consuming external resources only need a positive multiplier. A
                        // value of 0 or less blocks the recipe.
                        var mPerc = RequiredExternalResourceMultiplier(extResourcePair.Key, extResourcePair.Value);

                        if (mPerc <= 0)
                        {
                            r.productionState = ProductionState.ExternalInputStarved;
                            return;
                        }
                    }
                }

                // Queued removals are applied only after every external pair has passed. This
                // happens before the progress check below, so a resumed recipe also draws its
                // external resources.
                if (queuedRemovals != null)
                {
                    //Remove the queued removals from linked sources
                    foreach (var removal in queuedRemovals)
                    {
                        // Each removal resolves its target by id. Targets that are not an
                        // ItemSource are skipped silently.
                        if (TargetManager.Get(removal.targetId) is ItemSource source)
                        {
                            source.inventory.RemoveItem(removal.itemType, removal.removalAmount);

                            //Show exported resources depleting on harvestables
                            if (source.inventory.totalItemCount > 0)
                            {
                                // The harvest animation plays only while the source still holds
                                // items.
                                source.AnimateHarvest();
                            }

                            // The source's inventory change is queued, not run immediately. It is
                            // handled when ProcessQueue.Process runs.
                            ProcessQueue.QueueInventoryChange(source, InventoryChangeMode.Remove);
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            // Logged and rethrown, so the caller still sees the failure.
            Debug.LogError("GOT ERROR ON QUEUE: " + e);
            throw;
        }

        // Progress above 0.01 marks a recipe that was already started. It goes straight back to
        // Producing, so its inputs are not consumed twice.
        if (r.progress > 0.01f)
        {
            r.productionState = ProductionState.Producing;
            return;
        }
        
        //Consume inputs and begin producing.
        ConsumeAndBeginProduction(r);
        
        try
        {
            // Flushes the queued inventory changes, including source removals. Exceptions here are
            // logged but not rethrown, unlike the external resource block above.
            ProcessQueue.Process();
        }
        catch (Exception e)
        {
            Debug.LogError("Exception: " + e + " on " + this + " recipe " + r);
        }
    }

    /// <summary>
    /// Only the six drive types drain charge, by count times ChargeUnitsConsumedPerUnit from the
    /// matching progress value. Other item types and missing drives are ignored.
    /// </summary>
    void ConsumeUtilityInput(ItemCount utilityInput)
    {
        //Use utility input
        switch (utilityInput.itemType)
        {
            case ItemType.ElectricDrive:
            case ItemType.SteamDrive:
            case ItemType.ManaDrive:
            case ItemType.BioenergyDrive:
            case ItemType.CatalyticDrive:
            case ItemType.OmniDrive:
                var drive = ProgressValueForElement(utilityInput.itemType);
                if (drive != null)
                {
                    drive.ModifyValue(utilityInput.count * -Data.ChargeUnitsConsumedPerUnit);
                }

                break;
        }
    }

    //Check if we have enough utility available and allowed to use this resource
    public bool HasUtilityInput(ItemCount utilityInput)
    {
        // Linked house levels are only available on a Base, and build progress only on an
        // OmniTemple. On any other building these two utilities always report false.
        switch (utilityInput.itemType)
        {
            case ItemType.UtilityLinkedHouseUpgrades:
                //We need a certain level of houses to sustain a certain quantity of population
                return this is Base baseBuilding && baseBuilding.linkedHouseLevels >= utilityInput.count;
            case ItemType.UtilityBuildProgress:
                return this is OmniTemple omniTemple && omniTemple.buildProgress.currentValue >= utilityInput.count;
        }

        
        // Power utilities need a progress value. They pass when count is no more than currentValue
        // divided by ChargeUnitsConsumedPerUnit, so 50 stored units at 10 per charge cover counts
        // up to 5.
        if (Item.MatchesFilterCache(utilityInput.itemType, ItemType.FilterPowerType))
        {
            var ppv = ProgressValueForElement(utilityInput.itemType);
            if (ppv == null)
            {
                return false;
            }

            if (utilityInput.count <= ppv.currentValue / Data.ChargeUnitsConsumedPerUnit)
            {
                return true;
            }

            return false;
        }
        
        // Any other utility type is treated as available.
        return true;
    }

    /// <summary>
    /// Rebuilds both collections from the assigned recipes. Recipes that resolve to null are logged
    /// and skipped, and one-off recipes are skipped. Inputs keep the first count seen for each item
    /// type. Outputs are collected only for DefaultItem and Trade recipes, and exclude currency and
    /// non-physical utilities.
    /// </summary>
    public virtual void CalcCombinedInputsAndOutputs()
    {
        combinedRecipeInputs.Clear();
        physicalRecipeOutputs.Clear();

        foreach (RecipeInstance assignedRecipe in currentlyAssignedRecipes)
        {
            Recipe recipe = Crafting.GetRecipe(assignedRecipe.type);

            if (recipe == null)
            {
                Debug.LogError("Null recipe from instance: " + assignedRecipe.type.ToString());
                continue;
            }
            
            if (recipe.isOneOff)
            {
                //One offs are not worthy of creating storage
                continue;
            }
            foreach (ItemCount input in assignedRecipe.inputs)
            {
                if (!Item.IsCurrency(input.itemType) && !combinedRecipeInputs.Contains(input.itemType))
                {
                    combinedRecipeInputs.AddItemCount(input);
                }
            }

            if (recipe.category == RecipeCategory.DefaultItem || recipe.category == RecipeCategory.Trade)
            {
                foreach (ItemCount output in assignedRecipe.outputs)
                {
                    if (!Item.IsCurrency(output.itemType) && (!Item.IsUtility(output.itemType) || Item.IsPhysicalUtility(output.itemType)) && !physicalRecipeOutputs.Contains(output.itemType))
                    {
                        physicalRecipeOutputs.Add(output.itemType);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Covers the fire, water, earth, air and steam boosters. Coin boosters get no slots here.
    /// </summary>
    public void AddInventorySlotsForBoosters(ItemList previousItems)
    {
        AddSlotsForBooster(progressValueFireBooster, previousItems);
        AddSlotsForBooster(progressValueWaterBooster, previousItems);
        AddSlotsForBooster(progressValueEarthBooster, previousItems);
        AddSlotsForBooster(progressValueAirBooster, previousItems);
        AddSlotsForBooster(progressValueSteamBooster, previousItems); 
    }
    
    /// <summary>
    /// Adds at most one Booster slot for the consumed item and one Output slot for the produced
    /// item. A slot is skipped when one of the same base type and designated item already exists.
    /// New slots have capacity 20 and are filled from previousItems.
    /// </summary>
    public void AddSlotsForBooster(ProgressValueBooster booster, ItemList previousItems)
    {
        //If null ignore
        if (booster == null)
        {
            return;
        }

        //If this booster needs an input slot, see if we have it already or need to add it
        var addInput = booster.consumedItem != ItemType.None;
        
        if (addInput)
        {
            foreach (var itemSlot in slotInventory.itemSlotList.itemSlots)
            {
                if (addInput)
                {
                    if (itemSlot.baseSlotType == SlotType.Booster &&
                        itemSlot.designatedItemType == booster.consumedItem)
                    {
                        addInput = false;
                        break;
                    }
                }
            }

            if (addInput)
            {
                ItemSlot newSlot = new ItemSlot(SlotType.Booster, booster.consumedItem, 20);
                inventory.AddSlot(newSlot);
                newSlot.TryInitializeFromList(booster.consumedItem, previousItems);
            }
        }

        var addOutput = booster.outputItem != ItemType.None;
        if (addOutput)
        {
            foreach (var itemSlot in slotInventory.itemSlotList.itemSlots)
            {
                if (itemSlot.baseSlotType == SlotType.Output &&
                    itemSlot.designatedItemType == booster.outputItem)
                {
                    addOutput = false;
                    break;
                }
            }
            
            if (addOutput)
            {
                Debug.Log("Adding output slot for booster " + booster.outputItem.ToString() + " on " + this.ToString());
                ItemSlot newSlot = new ItemSlot(SlotType.Output, booster.outputItem, 20);
                inventory.AddSlot(newSlot);
                newSlot.TryInitializeFromList(booster.outputItem, previousItems);
            }
        }
    }

    /// <summary>
    /// Buildings with fixed slots are skipped. Otherwise, items in reconfigurable slots are
    /// collected and those slots removed. The slots are then recreated in order: fixed inputs,
    /// recipe inputs, recipe outputs, booster slots, and finally storage slots for leftover items.
    /// Legacy rechargers stop after reloading their fixed slots.
    /// </summary>
    public virtual void ReconfigureSlotsFromCurrentRecipes()
    {
        if (areInventorySlotsFixed)
        {
            //Buildings that should have fixed inventory levels are exempt from this procedure
            return;
        }

        //Circumvent duplication issue with slot reconfiguration
        ItemList remainingItems = GameUtility.GetFreshItemList();

        foreach (var reconfigurableSlot in slotInventory.itemSlotList.itemSlots)
        {
            if (reconfigurableSlot.MatchesSlotFilter(SlotFilter.Reconfigurable))
            {
                if (reconfigurableSlot.filledItemType != ItemType.None)
                {
                    // Contents are collected before the slots are removed, so they can be put back
                    // into the new slots.
                    remainingItems.AddItem(reconfigurableSlot.filledItemType, reconfigurableSlot.itemCount);
                }
                
                reconfigurableSlot.active = false;
            }
        }

        // Removes every inactive slot, which includes the reconfigurable ones just deactivated.
        slotInventory.itemSlotList.itemSlots.RemoveAll((x) =>
        {
            return !x.active;
        });

        // The airship dock reloads its fixed slots and still continues with recipe slots below.
        if (type == BuildingType.AirshipDock)
        {
            //while transit is being considered terrible, let's make sure the transit button is still available
            LoadFixedItemSlots();
        }
        else if (type == BuildingType.Recharger)
        {
            if (BackwardsCompatibility.IsLegacyRecharger(this))
            {
                LoadFixedItemSlots();
                return;
            }
        }

        List<ItemCount> slotsToInitialize = new List<ItemCount>();

        foreach (var fixedInputType in fixedInputItems)
        {
            // Fixed inputs use the standard expandable capacity, except school knowledge at 200.
            int count = Data.ExpandableInventoryCapacity;
            if (fixedInputType == ItemType.FilterSchoolKnowledge)
            {
                //Just a tiny bit more in this case to allow the teaching to be more efficient
                count = 200;
            }
            slotsToInitialize.Add(new ItemCount(fixedInputType, count ));
        }
        foreach (var recipeInput in combinedRecipeInputs.items)
        {
            // Non-physical utilities get no slot. Fixed inputs already have one, so they are not
            // duplicated.
            if (Item.IsUtility(recipeInput.Key) && (!Item.IsPhysicalUtility(recipeInput.Key)))
            {
                //Utilities that are not physical have dedicated progress values for caching up their inventory so ignore here
                continue;
            }
            
            //Check to see if this resource is in the fixedInput types already added, don't want duplicate slots
            if (fixedInputItems.Contains(recipeInput.Key))
            {
                continue;
            }

            int expandableCount = 0;

            if (recipeInput.Key == ItemType.FilterSchoolKnowledge)
            {
                //Just a tiny bit more in this case to allow the teaching to be more efficient
                expandableCount = 200;
            }
            else if (type == BuildingType.OmniTemple && ((OmniTemple)this).hasFinishedBuilding)
            {
                // Value is the combined recipe count. A finished OmniTemple needing 3 gets max(6,
                // 10) = 10, and one needing 8 gets 16.
                expandableCount = Mathf.Max(recipeInput.Value * 2, 10);
            }
            else if (type == BuildingType.TradingPost)
            {
                expandableCount = 50;
            }
            else if (recipeInput.Key == ItemType.FilterFuel)
            {
                expandableCount = 40;
            }
            else
            {
                //Normal inventory counts will yield a baseline 10 capacity slot for most one-offs
                expandableCount = Mathf.Max(recipeInput.Value * 2, 20);
            }
            
            slotsToInitialize.Add(new ItemCount(recipeInput.Key,
                expandableCount));
        }

        foreach (ItemCount itemAmount in slotsToInitialize)
        {
            ItemType itemType = itemAmount.itemType;
            int capacity = itemAmount.count;

            ItemSlot slot = new ItemSlot(SlotType.Input, itemType, capacity);
            inventory.AddSlot(slot);

            // Marked with the same IsConversionFilter test that TryBeginProduction uses to require
            // exact counts.
            slot.isFilterConversion = Item.IsConversionFilter(itemType);
            
            // Slots draw from remainingItems in creation order: fixed inputs, recipe inputs,
            // outputs, then boosters.
            slot.TryInitializeFromList(itemType, remainingItems);
        }


        //Create basic outputs
        foreach (ItemType outputItemType in physicalRecipeOutputs)
        {
            // Output capacity defaults to 10. The first matching branch wins, so a TradingPost
            // output that is also a crush result gets 50, not 40.
            int capacity = 10;

            if (type == BuildingType.Fishery && outputItemType == ItemType.Fish)
            {
                capacity = 40;
            }
            else if (type == BuildingType.TradingPost)
            {
                capacity = 50;
            }
            else if (Item.MatchesFilter(outputItemType, ItemType.FilterDepletedElement))
            {
                capacity = 20; 
            }
            else if (Item.MatchesFilter(outputItemType, ItemType.FilterCrushResult))
            {
                //Stockpiles benefit by being able to store some overflow
                capacity = 40;
            }
            else if (type == BuildingType.Mine)
            {
                //Mines can be better managed by full switching so meager caches are sufficient
                capacity = 20;
            }
            else if (outputItemType == ItemType.SteamPipe || outputItemType == ItemType.ManaPipe || outputItemType == ItemType.OmniPipe || outputItemType == ItemType.WaterPipe)
            {
                capacity = 20;
            }

            ItemSlot outputSlot = new ItemSlot(SlotType.Output, outputItemType, capacity);
            inventory.AddSlot(outputSlot);
           
            outputSlot.TryInitializeFromList(outputItemType, remainingItems);
        }

        AddInventorySlotsForBoosters(remainingItems);
        
        //Move any remaining stuff into storage slots for backup
        foreach (var remainingItem in remainingItems.items)
        {
            //Just make sure all resources above 1 are added in
            if (remainingItem.Value <= 0)
            {
                continue;
            }
            //If capacity is null and amount is not, that means we have an item not explained by the building inventory, let's add that in.
            if (!Item.IsUtility(remainingItem.Key) || Item.IsPhysicalUtility(remainingItem.Key))
            {
                // The storage slot's capacity equals the leftover count, so it holds exactly those
                // items.
                ItemSlot additionalOutputSlot = new ItemSlot(SlotType.Storage, remainingItem.Key, remainingItem.Value);
                slotInventory.AddSlot(additionalOutputSlot);
                additionalOutputSlot.InitializeContents(remainingItem.Key, remainingItem.Value);
            }
        }

        // Metadata is recalculated once, after the slot list is complete.
        slotInventory.CalcItemListMetadata();
    }

    /// <summary>
    /// A Base opens the filter panel for its town specialty. Other buildings hide the tooltip, then
    /// show the first match among storage slots, house happiness, market supply or recipe
    /// selection, so a storage House shows its slots.
    /// </summary>
    public override void OnDoubleClick()
    {
        base.OnDoubleClick();
        if (this is Base b)
        { 
            Menu.Instance.filterConfigPanel.ShowFiltersPropertyItem(b.townSpecialty, b);
        }
        else
        {
            Menu.Instance.HideTooltip();

            if (inventory.isStorage)
            {
                //Just show the storage, do not show the other building stuff.
                Menu.Instance.itemSlotDetailPanel.ShowSlots(slotInventory.itemSlotList.itemSlots);
            }
            else if (this is House house)
            {
                Menu.Instance.houseHappinessPanel.ShowForHouse(house);
            }
            else if (this is Market)
            {
                Menu.Instance.goodsSupplyPanel.ShowForBuilding(this);
            }
            else
            {
                Menu.Instance.recipeSelectPanel.ShowBuilding(this);
            }
        }
    }

    /// <summary>
    /// Specialty recipes roll once, using SpecialtyRecipeChance, to double their outputs before the
    /// recipe is marked Producing. Inputs are consumed afterwards, so a doubled roll does not
    /// change what is consumed here.
    /// </summary>
    protected void ConsumeAndBeginProduction(RecipeInstance recipeInstance)
    {
        if (recipeInstance.isSpecialty)
        {
            //Roll for specialty doubling
            if(GameUtility.RandomBool(SpecialtyRecipeChance(recipeInstance.recipeTemplate)))
            {
                recipeInstance.DoubleSpecialtyOutputs();
            }
        }

        BeginProductionOnActiveRecipe(recipeInstance);

        ConsumeRecipeInputs(recipeInstance);
    }

    /// <summary>
    /// Resets progress to 0 along with the state, so this starts a fresh cycle rather than resuming
    /// one. OnItemsChanged is then called on the instance.
    /// </summary>
    private static void BeginProductionOnActiveRecipe(RecipeInstance recipeInstance)
    {
        recipeInstance.productionState = ProductionState.Producing;
        recipeInstance.progress = 0;

        recipeInstance.OnItemsChanged();
    }
}
