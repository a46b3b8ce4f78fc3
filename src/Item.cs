using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Rules over ItemType. The enum is laid out in numbered blocks: physical items below 10000, then
/// filters (10000), upgrades (20000), utilities (30000), research (40000, leveled research from
/// 45000), currencies (50000) and worker units (60000). Custom items start at
/// EntityId.customItemOffset and are physical items. A package, a crate of one packable item, is
/// the negated number of the item it holds, so packing never collides with any block.
/// </summary>
public static class Item
{
    private const int FilterStart = 10000;
    private const int UpgradeStart = 20000;
    private const int UtilityStart = 30000;
    private const int ResearchStart = 40000;
    private const int InfiniteResearchStart = 45000;
    private const int CurrencyStart = 50000;
    private const int WorkerUnitStart = 60000;
    private const int WorkerUnitEnd = 70000;

    /// <summary>
    /// The radius HarvestItem also uses when it looks for another source of the same item.
    /// </summary>
    private const int ResourceSearchDistance = 10;

    private static bool IsInBlock(ItemType t, int start, int end)
    {
        int value = (int)t;
        return value >= start && value < end;
    }

    //
    // Kinds of item
    //
    public static bool IsFilter(ItemType t)
    {
        return IsInBlock(t, FilterStart, UpgradeStart);
    }

    public static bool IsUpgrade(ItemType t)
    {
        return IsInBlock(t, UpgradeStart, UtilityStart);
    }

    public static bool IsUtility(ItemType t)
    {
        return IsInBlock(t, UtilityStart, ResearchStart);
    }

    public static bool IsResearch(ItemType t)
    {
        return IsInBlock(t, ResearchStart, CurrencyStart);
    }

    /// <summary>
    /// Leveled research (speeds, crop yield, house maximum) that can be completed again and again.
    /// </summary>
    public static bool IsInfiniteResearch(ItemType t)
    {
        return IsInBlock(t, InfiniteResearchStart, CurrencyStart);
    }

    /// <summary>
    /// Coins, research points and stars.
    /// </summary>
    public static bool IsCurrency(ItemType t)
    {
        return IsInBlock(t, CurrencyStart, WorkerUnitStart);
    }

    /// <summary>
    /// Workers, vehicles, carts and movers: everything that is looked up as a conveyor entity.
    /// </summary>
    public static bool IsWorkerUnit(ItemType t)
    {
        return IsInBlock(t, WorkerUnitStart, WorkerUnitEnd);
    }

    public static bool IsRailCartUnit(this ItemType t)
    {
        switch (t)
        {
            case ItemType.RailCart:
            case ItemType.RailCartWooden:
            case ItemType.SteamTrainEngine:
            case ItemType.Boxcar:
            case ItemType.TankCar:
            case ItemType.HopperCar:
                return true;
        }
        return false;
    }

    public static bool IsBoat(this ItemType t)
    {
        return t == ItemType.FishingBoat || t == ItemType.CargoBoat || t == ItemType.Raft;
    }

    /// <summary>
    /// Units that AgentManager spawns as conveyors (rail carts and the pooled movers) rather than
    /// as agents.
    /// </summary>
    public static bool IsConveyor(this ItemType t)
    {
        return IsRailCartUnit(t) || t == ItemType.PhysicalItemMover || t == ItemType.ManaPipeItem;
    }

    public static bool IsItemAgent(this ItemType t)
    {
        return IsWorkerUnit(t) && !IsConveyor(t);
    }

    public static bool IsCoinBooster(ItemType t)
    {
        switch (t)
        {
            case ItemType.UtilityYellowCoinBoost:
            case ItemType.UtilityRedCoinBoost:
            case ItemType.UtilityBlueCoinBoost:
            case ItemType.UtilityPurpleCoinBoost:
                return true;
        }
        return false;
    }

    /// <summary>
    /// Utilities that are held in inventory slots and moved like items: steam leaves through steam
    /// connectors and rotational power is handed from gear to gear.
    /// </summary>
    public static bool IsPhysicalUtility(ItemType t)
    {
        return t == ItemType.UtilitySteamPower || t == ItemType.UtilityRotationalPower;
    }

    /// <summary>
    /// A physical item: a plain item or a custom one, and a package when includePackages is set.
    /// </summary>
    public static bool IsDefaultPhysicalItem(ItemType t, bool includePackages = true)
    {
        if (IsPackage(t))
        {
            return includePackages && IsDefaultPhysicalItem(UnpackedItem(t), false);
        }
        int value = (int)t;
        return (value > 0 && value < FilterStart) || (value >= EntityId.customItemOffset && t != ItemType.Invalid);
    }

    public static bool IsEnabled(ItemType t)
    {
        ItemDef def = Crafting.GetCachedItemDef(t);
        return def == null || def.enabled;
    }

    public static bool IsSellableAtHouse(ItemType t)
    {
        HouseSellData sellData;
        return Crafting.houseSellData.TryGetValue(t, out sellData) && sellData.isSellable;
    }

    /// <summary>
    /// Filters whose slots count items in converted units instead of one per item (fuel, school
    /// knowledge).
    /// </summary>
    public static bool IsConversionFilter(ItemType t)
    {
        return t == ItemType.FilterFuel || t == ItemType.FilterSchoolKnowledge;
    }

    /// <summary>
    /// Filters a recipe may output, one random member per craft (the crusher's shards).
    /// </summary>
    public static bool IsRandomFilter(ItemType t)
    {
        return t == ItemType.FilterCrushResult;
    }

    /// <summary>
    /// House satisfaction categories.
    /// </summary>
    public static bool IsDynamicConsumptionFilter(ItemType t)
    {
        return Crafting.satisfactionCategories.Contains(t);
    }

    /// <summary>
    /// Depleted crystals come back out of recipes that use up a crystal's charge.
    /// </summary>
    public static bool IsByproduct(ItemType t)
    {
        return MatchesFilterCache(t, ItemType.FilterDepletedElement);
    }

    public static bool CanBeDoubledSpecialty(ItemType t)
    {
        return IsDefaultPhysicalItem(t) && !IsByproduct(t);
    }

    //
    // Packing: a package of an item is kept as the item's negated number
    //
    public static bool IsPackage(ItemType t)
    {
        return (int)t < 0;
    }

    public static bool IsPackable(ItemType t)
    {
        return IsDefaultPhysicalItem(t, false);
    }

    public static ItemType PackedItem(ItemType t)
    {
        if (IsPackage(t))
        {
            return t;
        }
        return (ItemType)(-(int)t);
    }

    public static ItemType UnpackedItem(ItemType t)
    {
        if (IsPackage(t))
        {
            return (ItemType)(-(int)t);
        }
        return t;
    }

    //
    // Filter matching
    //

    /// <summary>
    /// None accepts everything and a type always matches itself. FilterAnything stands for every
    /// physical item, FilterPackable for every unpacked one and FilterPackage for every package;
    /// other filters match the members Crafting lists for them, nested filters included.
    /// </summary>
    public static bool MatchesFilterCache(this ItemType t, ItemType filter)
    {
        if (filter == ItemType.None || t == filter)
        {
            return true;
        }
        if (!IsFilter(filter))
        {
            return false;
        }
        switch (filter)
        {
            case ItemType.FilterAnything:
                return IsDefaultPhysicalItem(t);
            case ItemType.FilterPackable:
                return IsPackable(t);
            case ItemType.FilterPackage:
                return IsPackage(t);
        }
        var members = Crafting.ItemsAndFiltersInRecursiveFilter(filter);
        return members != null && members.Contains(t);
    }

    /// <summary>
    /// Same answer as MatchesFilterCache.
    /// </summary>
    public static bool MatchesFilter(ItemType t, ItemType filter)
    {
        return MatchesFilterCache(t, filter);
    }

    /// <summary>
    /// True when the set holds the type itself or a filter that matches it.
    /// </summary>
    public static bool MatchesFilterSet(ItemType t, HashSet<ItemType> filters)
    {
        if (filters.Contains(t))
        {
            return true;
        }
        foreach (ItemType filter in filters)
        {
            if (IsFilter(filter) && MatchesFilterCache(t, filter))
            {
                return true;
            }
        }
        return false;
    }

    public static bool MatchesFilterItemList(ItemType t, ItemList list)
    {
        foreach (KeyValuePair<ItemType, int> entry in list.items)
        {
            if (MatchesFilterCache(t, entry.Key))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A package matches its own number, FilterPackage, and whatever its contents match except
    /// FilterPackable. The package setting then allows only unpacked or only packed items; None
    /// allows both, as in EntityFilterList.LoadRelevantPackedAndUnpackedVersions.
    /// </summary>
    public static bool MatchesPackageFilter(ItemType t, ItemType filter, FilterPackageSetting packageSetting = FilterPackageSetting.None)
    {
        bool isPackage = IsPackage(t);
        if (isPackage && packageSetting == FilterPackageSetting.OnlyAllowUnpacked)
        {
            return false;
        }
        if (!isPackage && packageSetting == FilterPackageSetting.OnlyAllowPacked)
        {
            return false;
        }
        if (!isPackage || filter == ItemType.None || t == filter || filter == ItemType.FilterPackage)
        {
            return MatchesFilterCache(t, filter);
        }
        if (filter == ItemType.FilterPackable)
        {
            return false;
        }
        return MatchesFilterCache(UnpackedItem(t), filter);
    }

    public static bool MatchesPackageFilter(ItemType t, ItemFilter filter)
    {
        return MatchesPackageFilter(t, filter.itemType, filter.filterPackageSetting);
    }

    /// <summary>
    /// Same logic as EntityFilterList.MeetsAgentRequirement: any matching exclusion rejects, every
    /// requirement must match, and when includes exist one of them must match. An empty list
    /// accepts everything.
    /// </summary>
    public static bool MatchesPackageFilter(ItemType t, EntityFilterList filterList)
    {
        bool hasInclude = false;
        bool isIncluded = false;
        foreach (ItemFilter filter in filterList.filters)
        {
            bool matches = MatchesPackageFilter(t, filter);
            switch (filter.filterLogicSetting)
            {
                case FilterLogicSetting.Exclude:
                    if (matches)
                    {
                        return false;
                    }
                    break;
                case FilterLogicSetting.Require:
                    if (!matches)
                    {
                        return false;
                    }
                    break;
                case FilterLogicSetting.Include:
                    hasInclude = true;
                    isIncluded |= matches;
                    break;
            }
        }
        return !hasInclude || isIncluded;
    }

    /// <summary>
    /// The filter an item must match to travel on a path of this type; None lets anything pass.
    /// </summary>
    public static ItemType ItemFilterForPathFilter(NavPathType pathFilter)
    {
        switch (pathFilter)
        {
            case NavPathType.Chute:
                return ItemType.FilterRollable;
            case NavPathType.ManaPipe:
                return ItemType.FilterPurifiedElement;
            case NavPathType.SteamPipe:
                return ItemType.UtilitySteamPower;
            case NavPathType.WaterDuct:
                return ItemType.Water;
        }
        return ItemType.None;
    }

    public static bool MatchesPathFilter(ItemType t, NavPathType pathFilter)
    {
        return MatchesFilterCache(t, ItemFilterForPathFilter(pathFilter));
    }

    /// <summary>
    /// How many units of the filter one item counts for: one for each member, zero otherwise.
    /// </summary>
    public static int ConvertedFilterValue(ItemType t, ItemType filter)
    {
        return MatchesFilterCache(t, filter) ? 1 : 0;
    }

    /// <summary>
    /// A random physical member of the filter that is not in excludedItems, or None.
    /// </summary>
    public static ItemType RandomItemFromFilter(ItemType filter, HashSet<ItemType> excludedItems = null)
    {
        var members = Crafting.PhysicalItemsInRecursiveFilter(filter);
        if (members == null)
        {
            return ItemType.None;
        }
        List<ItemType> candidates = GameUtility.GetFreshItemTypeList();
        foreach (ItemType t in members)
        {
            if (excludedItems == null || !excludedItems.Contains(t))
            {
                candidates.Add(t);
            }
        }
        if (candidates.Count == 0)
        {
            return ItemType.None;
        }
        return candidates[Random.Range(0, candidates.Count)];
    }

    //
    // Transfers
    //

    /// <summary>
    /// Moves between minCount and maxCount items out of one slot. The destination's summary is
    /// brought up to date; change notifications are left to the caller.
    /// </summary>
    public static InventoryTransferResult TryTransfer(ItemType t, int minCount, int maxCount, ItemSlot fromSlot,
        Inventory toInventory, SlotFilter slotFilter)
    {
        int available = Mathf.Min(maxCount, fromSlot.itemCount);
        InventoryTransferResult failure;
        if (!CanStartTransfer(t, minCount, maxCount, available, out failure))
        {
            return failure;
        }
        int added = toInventory.TryAddItem(t, minCount, available, slotFilter);
        if (added <= 0)
        {
            return new InventoryTransferResult(1, 0, ItemTransferResult.NotEnoughSpace);
        }
        if (fromSlot.parentInventory != null)
        {
            fromSlot.parentInventory.RemoveItemFromSlot(t, added, fromSlot);
        }
        else
        {
            fromSlot.RemoveItems(added);
        }
        return new InventoryTransferResult(1, added, added < available ? ItemTransferResult.Partial : ItemTransferResult.Success);
    }

    /// <summary>
    /// Same as the slot version, taking the items from wherever the source holds them.
    /// </summary>
    public static InventoryTransferResult TryTransfer(ItemType t, int minCount, int maxCount, Inventory fromInventory,
        Inventory toInventory, SlotFilter slotFilter)
    {
        int available = Mathf.Min(maxCount, fromInventory.Count(t, SlotFilter.None));
        InventoryTransferResult failure;
        if (!CanStartTransfer(t, minCount, maxCount, available, out failure))
        {
            return failure;
        }
        int added = toInventory.TryAddItem(t, minCount, available, slotFilter);
        if (added <= 0)
        {
            return new InventoryTransferResult(1, 0, ItemTransferResult.NotEnoughSpace);
        }
        fromInventory.RemoveItem(t, added);
        return new InventoryTransferResult(1, added, added < available ? ItemTransferResult.Partial : ItemTransferResult.Success);
    }

    private static bool CanStartTransfer(ItemType t, int minCount, int maxCount, int available, out InventoryTransferResult failure)
    {
        failure = new InventoryTransferResult(ItemTransferResult.None);
        if (t == ItemType.None)
        {
            failure = new InventoryTransferResult(ItemTransferResult.NoItemSpecified);
            return false;
        }
        if (maxCount <= 0)
        {
            failure = new InventoryTransferResult(ItemTransferResult.NotEnoughSpace);
            return false;
        }
        if (available <= 0 || available < minCount)
        {
            failure = new InventoryTransferResult(ItemTransferResult.InsufficientSourceItem);
            return false;
        }
        return true;
    }

    //
    // Natural resources, farming and terrain
    //
    public static ItemType ItemFromNaturalResource(NaturalResource r)
    {
        switch (r)
        {
            case NaturalResource.Tree: return ItemType.Wood;
            case NaturalResource.AppleTree: return ItemType.Apple;
            case NaturalResource.PearTree: return ItemType.Pear;
            case NaturalResource.Wheat: return ItemType.Grain;
            case NaturalResource.FishSource: return ItemType.Fish;
            case NaturalResource.HerbBush: return ItemType.Herb;
            case NaturalResource.BerryBush: return ItemType.Berries;
            case NaturalResource.CarrotPlant: return ItemType.Carrot;
            case NaturalResource.PotatoPlant: return ItemType.Potato;
            case NaturalResource.TomatoPlant: return ItemType.Tomato;
            case NaturalResource.CottonPlant: return ItemType.Cotton;
            case NaturalResource.SugarCane: return ItemType.Sugar;
            case NaturalResource.DragonFruitTree: return ItemType.DragonFruit;
            case NaturalResource.CactusFruitTree: return ItemType.CactusFruit;
            case NaturalResource.Rock: return ItemType.Stone;
            case NaturalResource.IronOre: return ItemType.IronOre;
            case NaturalResource.CoalOre: return ItemType.Coal;
            case NaturalResource.GoldOre: return ItemType.GoldOre;
            case NaturalResource.WaterSource: return ItemType.Water;
            case NaturalResource.ManaCrystal: return ItemType.Mana;
            case NaturalResource.RedStone: return ItemType.GemRed;
            case NaturalResource.YellowStone: return ItemType.GemYellow;
            case NaturalResource.AquaStone: return ItemType.GemAqua;
            case NaturalResource.PurpleStone: return ItemType.GemPurple;
        }
        // CopperOre has no item.
        return ItemType.None;
    }

    public static NaturalResource NaturalResourceFromItem(ItemType t)
    {
        switch (t)
        {
            case ItemType.Wood: return NaturalResource.Tree;
            case ItemType.Apple: return NaturalResource.AppleTree;
            case ItemType.Pear: return NaturalResource.PearTree;
            case ItemType.Grain: return NaturalResource.Wheat;
            case ItemType.Fish: return NaturalResource.FishSource;
            case ItemType.Herb: return NaturalResource.HerbBush;
            case ItemType.Berries: return NaturalResource.BerryBush;
            case ItemType.Carrot: return NaturalResource.CarrotPlant;
            case ItemType.Potato: return NaturalResource.PotatoPlant;
            case ItemType.Tomato: return NaturalResource.TomatoPlant;
            case ItemType.Cotton: return NaturalResource.CottonPlant;
            case ItemType.Sugar: return NaturalResource.SugarCane;
            case ItemType.DragonFruit: return NaturalResource.DragonFruitTree;
            case ItemType.CactusFruit: return NaturalResource.CactusFruitTree;
            case ItemType.Stone: return NaturalResource.Rock;
            case ItemType.IronOre: return NaturalResource.IronOre;
            case ItemType.Coal: return NaturalResource.CoalOre;
            case ItemType.GoldOre: return NaturalResource.GoldOre;
            case ItemType.Water: return NaturalResource.WaterSource;
            case ItemType.Mana: return NaturalResource.ManaCrystal;
            case ItemType.GemRed: return NaturalResource.RedStone;
            case ItemType.GemYellow: return NaturalResource.YellowStone;
            case ItemType.GemAqua: return NaturalResource.AquaStone;
            case ItemType.GemPurple: return NaturalResource.PurpleStone;
        }
        return NaturalResource.None;
    }

    /// <summary>
    /// The item a planting, placing or prospecting action is for; None for the maintenance
    /// actions.
    /// </summary>
    public static ItemType PlantedItemFromFarmingAction(FarmingAction f)
    {
        switch (f)
        {
            case FarmingAction.PlaceGrain: return ItemType.Grain;
            case FarmingAction.PlaceHerb: return ItemType.Herb;
            case FarmingAction.PlaceSugar: return ItemType.Sugar;
            case FarmingAction.PlaceApple: return ItemType.Apple;
            case FarmingAction.PlaceBerries: return ItemType.Berries;
            case FarmingAction.PlaceCarrot: return ItemType.Carrot;
            case FarmingAction.PlacePotato: return ItemType.Potato;
            case FarmingAction.PlacePear: return ItemType.Pear;
            case FarmingAction.PlaceTomato: return ItemType.Tomato;
            case FarmingAction.PlaceCotton: return ItemType.Cotton;
            case FarmingAction.PlaceCactusFruit: return ItemType.CactusFruit;
            case FarmingAction.PlaceDragonFruit: return ItemType.DragonFruit;
            case FarmingAction.PlaceWood: return ItemType.Wood;
            case FarmingAction.PlaceFish: return ItemType.Fish;
            case FarmingAction.ProspectStone:
            case FarmingAction.PlaceStone:
                return ItemType.Stone;
            case FarmingAction.ProspectCoal:
            case FarmingAction.PlaceCoal:
                return ItemType.Coal;
            case FarmingAction.ProspectIronOre:
            case FarmingAction.PlaceIronOre:
                return ItemType.IronOre;
            case FarmingAction.ProspectGoldOre:
            case FarmingAction.PlaceGoldOre:
                return ItemType.GoldOre;
            case FarmingAction.ProspectMana:
            case FarmingAction.PlaceMana:
                return ItemType.Mana;
            case FarmingAction.ProspectGemRed:
            case FarmingAction.PlaceGemRed:
                return ItemType.GemRed;
            case FarmingAction.ProspectGemYellow:
            case FarmingAction.PlaceGemYellow:
                return ItemType.GemYellow;
            case FarmingAction.ProspectGemAqua:
            case FarmingAction.PlaceGemAqua:
                return ItemType.GemAqua;
            case FarmingAction.ProspectGemPurple:
            case FarmingAction.PlaceGemPurple:
                return ItemType.GemPurple;
        }
        return ItemType.None;
    }

    /// <summary>
    /// The placing action that puts this item down, or None.
    /// </summary>
    public static FarmingAction FarmingActionForItemType(ItemType t)
    {
        switch (t)
        {
            case ItemType.Grain: return FarmingAction.PlaceGrain;
            case ItemType.Herb: return FarmingAction.PlaceHerb;
            case ItemType.Sugar: return FarmingAction.PlaceSugar;
            case ItemType.Apple: return FarmingAction.PlaceApple;
            case ItemType.Berries: return FarmingAction.PlaceBerries;
            case ItemType.Carrot: return FarmingAction.PlaceCarrot;
            case ItemType.Potato: return FarmingAction.PlacePotato;
            case ItemType.Pear: return FarmingAction.PlacePear;
            case ItemType.Tomato: return FarmingAction.PlaceTomato;
            case ItemType.Cotton: return FarmingAction.PlaceCotton;
            case ItemType.CactusFruit: return FarmingAction.PlaceCactusFruit;
            case ItemType.DragonFruit: return FarmingAction.PlaceDragonFruit;
            case ItemType.Wood: return FarmingAction.PlaceWood;
            case ItemType.Fish: return FarmingAction.PlaceFish;
            case ItemType.Stone: return FarmingAction.PlaceStone;
            case ItemType.Coal: return FarmingAction.PlaceCoal;
            case ItemType.IronOre: return FarmingAction.PlaceIronOre;
            case ItemType.GoldOre: return FarmingAction.PlaceGoldOre;
            case ItemType.Mana: return FarmingAction.PlaceMana;
            case ItemType.GemRed: return FarmingAction.PlaceGemRed;
            case ItemType.GemYellow: return FarmingAction.PlaceGemYellow;
            case ItemType.GemAqua: return FarmingAction.PlaceGemAqua;
            case ItemType.GemPurple: return FarmingAction.PlaceGemPurple;
        }
        return FarmingAction.None;
    }

    /// <summary>
    /// Resources whose yield follows the tile's affinity: farm, forester and mine outputs.
    /// </summary>
    public static bool HasCropAffinity(ItemType t)
    {
        return MatchesFilterCache(t, ItemType.FilterFarmOutput)
            || MatchesFilterCache(t, ItemType.FilterForesterOutput)
            || MatchesFilterCache(t, ItemType.FilterMineOutput);
    }

    /// <summary>
    /// Trees stand in the way once grown.
    /// </summary>
    public static bool IsUnwalkableWhenGrown(ItemType t)
    {
        switch (NaturalResourceFromItem(t))
        {
            case NaturalResource.Tree:
            case NaturalResource.AppleTree:
            case NaturalResource.PearTree:
            case NaturalResource.DragonFruitTree:
            case NaturalResource.CactusFruitTree:
                return true;
        }
        return false;
    }

    /// <summary>
    /// Crops give way to whatever is built on them; trees, stones and ores block.
    /// </summary>
    public static bool CanBeAutomaticallyReplaced(ItemType t)
    {
        return MatchesFilterCache(t, ItemType.FilterFarmOutput) && !IsUnwalkableWhenGrown(t);
    }

    /// <summary>
    /// The planter an item grows on, which stacks with the item instead of replacing it.
    /// </summary>
    public static StructureType RelatedPlantStructure(ItemType t)
    {
        if (MatchesFilterCache(t, ItemType.FilterForesterOutput))
        {
            return StructureType.TreePlanter;
        }
        if (MatchesFilterCache(t, ItemType.FilterFarmOutput))
        {
            return StructureType.FarmTile;
        }
        if (MatchesFilterCache(t, ItemType.FilterMineOutput))
        {
            return StructureType.OmniPlanter;
        }
        return StructureType.None;
    }

    /// <summary>
    /// The NavModifier bit a grown source puts on its node: Blocked where its node is unwalkable.
    /// </summary>
    public static int NavModifierForItemSource(ItemType t)
    {
        if (IsUnwalkableWhenGrown(t))
        {
            return (int)NavModifier.Blocked;
        }
        return (int)NavModifier.None;
    }

    public static int MaxResourceSearchDistance(ItemType t)
    {
        return ResourceSearchDistance;
    }

    /// <summary>
    /// Terrain types are bit indices of the item's generation record; an item without a record
    /// gets the flags such a record would derive.
    /// </summary>
    public static bool IsTerrainCompatibile(TerrainType terrain, ItemType t)
    {
        ResourceGenData info;
        if (!BlockManager.Instance.cachedResourceConfig.TryGetValue(t, out info))
        {
            info = new ResourceGenData();
            info.itemType = t;
            info.CalcDerivedFlags();
        }
        return TerrainCompatibility(terrain, info);
    }

    public static bool TerrainCompatibility(TerrainType terrain, ResourceGenData info)
    {
        return GameUtility.IsFlagSet(info.terrainCompatibilityFlags, (int)terrain);
    }

    //
    // Mana crystals
    //
    public static ItemType CrystalVersionOfManaPower(ItemType power)
    {
        switch (power)
        {
            case ItemType.UtilityManaPower: return ItemType.PurifiedMana;
            case ItemType.UtilityElementalFirePower: return ItemType.PurifiedFire;
            case ItemType.UtilityElementalWaterPower: return ItemType.PurifiedWater;
            case ItemType.UtilityElementalEarthPower: return ItemType.PurifiedEarth;
            case ItemType.UtilityElementalAirPower: return ItemType.PurifiedAir;
        }
        return ItemType.None;
    }

    public static ItemType ManaPowerVersionOfCrystal(ItemType crystal)
    {
        switch (crystal)
        {
            case ItemType.PurifiedMana: return ItemType.UtilityManaPower;
            case ItemType.PurifiedFire: return ItemType.UtilityElementalFirePower;
            case ItemType.PurifiedWater: return ItemType.UtilityElementalWaterPower;
            case ItemType.PurifiedEarth: return ItemType.UtilityElementalEarthPower;
            case ItemType.PurifiedAir: return ItemType.UtilityElementalAirPower;
        }
        return ItemType.None;
    }

    public static ItemType DepletedVersion(ItemType crystal)
    {
        switch (crystal)
        {
            case ItemType.PurifiedMana: return ItemType.DepletedMana;
            case ItemType.PurifiedFire: return ItemType.DepletedFire;
            case ItemType.PurifiedWater: return ItemType.DepletedWater;
            case ItemType.PurifiedEarth: return ItemType.DepletedEarth;
            case ItemType.PurifiedAir: return ItemType.DepletedAir;
        }
        return ItemType.None;
    }

    //
    // Text and images
    //

    /// <summary>
    /// The enum name, with a leading '*' for a package (as the debug console writes packed items).
    /// Custom items have no name and write their number.
    /// </summary>
    public static string Serialized(ItemType t)
    {
        if (IsPackage(t))
        {
            return "*" + Serialized(UnpackedItem(t));
        }
        return t.ToString();
    }

    /// <summary>
    /// Reads what Serialized writes; anything unreadable gives None.
    /// </summary>
    public static ItemType Deserialized(string s)
    {
        if (string.IsNullOrEmpty(s))
        {
            return ItemType.None;
        }
        if (s[0] == '*')
        {
            ItemType contents = Deserialized(s.Substring(1));
            return contents == ItemType.None ? ItemType.None : PackedItem(contents);
        }
        ItemType t;
        if (Enum.TryParse(s.Trim(), out t))
        {
            return t;
        }
        return ItemType.None;
    }

    public static string PrintedItemList(IEnumerable<ItemType> list)
    {
        if (list == null)
        {
            return string.Empty;
        }
        return string.Join(", ", list);
    }

    /// <summary>
    /// A custom icon also becomes the texture the physical item is drawn with, made from the
    /// sprite as MaterialManager makes its fallback physical-item texture.
    /// </summary>
    public static void UpdateItemImageData(ItemDef def)
    {
        if (def.sprite != null)
        {
            def.physicalItemTexture = IconManager.TextureFromSprite(def.sprite);
        }
    }
}
