/*
 * Holds the game's content in static caches that the whole game reads. Init runs LoadDefaults,
 * which reloads content through Data and refills every cache and global rule, and then
 * LoadDerivedData, which rebuilds the lists, sets and per-recipe metadata computed from those
 * caches. Any change to the caches has to be followed by LoadDerivedData, or the derived lookups
 * keep their old contents. The GetCached methods add a blank entry for a missing type instead of
 * returning nothing. Filter expansions and requirement lists are memoised on first use and dropped
 * each time LoadDerivedData runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's content as the running game reads it: buildings, structures, recipes, units, items,
/// tools, sell data and the lists derived from them. LoadDefaults copies the definitions Data read
/// from the content file into these caches, the rule set then edits the caches, and
/// LoadDerivedData rebuilds the lookups that depend on them.
/// </summary>
public class Crafting
{
    // Caches edited by the rule set
    public static Dictionary<StructureType, StructureDef> structureDefinitions = new Dictionary<StructureType, StructureDef>();
    /// <summary>
    /// These are static and shared by every instance. LoadDefaults clears and refills them, so a
    /// definition fetched before a reload may no longer be the one in the cache.
    /// </summary>
    public static Dictionary<BuildingType, BuildingDef> buildingCache = new Dictionary<BuildingType, BuildingDef>();
    public static Dictionary<RecipeType, Recipe> recipeCache = new Dictionary<RecipeType, Recipe>();
    public static Dictionary<ItemType, ItemDef> cachedItemDefs = new Dictionary<ItemType, ItemDef>();
    public static Dictionary<ItemType, AgentDefinition> agentDefinitionCache = new Dictionary<ItemType, AgentDefinition>();
    public static Dictionary<CursorTool, CursorToolDef> cursorToolCache = new Dictionary<CursorTool, CursorToolDef>();
    public static Dictionary<FarmingAction, FarmingActionDef> farmingActionCache = new Dictionary<FarmingAction, FarmingActionDef>();
    public static Dictionary<NaturalResource, NaturalResourceDef> naturalResourceCache = new Dictionary<NaturalResource, NaturalResourceDef>();
    public static Dictionary<TownSpecialty, TownSpecialtyDef> townSpecialtyDefs = new Dictionary<TownSpecialty, TownSpecialtyDef>();
    public static Dictionary<ItemType, HouseSellData> houseSellData = new Dictionary<ItemType, HouseSellData>();
    public static Dictionary<RecipeType, List<ItemList>> upgradeLevels = new Dictionary<RecipeType, List<ItemList>>();
    /// <summary>
    /// The recipe types each building can run, in content order. PotentialRecipeTypesForBuilding
    /// hands out these lists themselves so the rule set can edit them.
    /// </summary>
    static Dictionary<BuildingType, List<RecipeType>> potentialRecipes = new Dictionary<BuildingType, List<RecipeType>>();

    // Global rules
    public static bool allowStorageMoving;
    /// <summary>
    /// Rules the rule set may change; LoadDefaults resets each one to the value written here.
    /// </summary>
    public static float globalProductionMultiplier = 1f;
    public static float researchSpeedMultiplier = 1f;
    public static float researchCostMultiplier = 1f;
    public static float happinessDecayMultiplier = 1f;
    public static float consumptionSpeedMultiplier = 1f;
    public static int maxBaseLevel = 10;
    public static int maxHouseLevel = 10;
    public static int maxTechLevel = 10;
    public static int maxPopulationLevel = Data.MaxPopulationLevel;
    /// <summary>
    /// Becomes true at the end of LoadDefaults; nothing in this class sets it back to false.
    /// </summary>
    public static bool AreCostsInitialized;

    // Derived lookups
    public static Dictionary<BuildCategoryType, List<EntityId>> displayCategories = new Dictionary<BuildCategoryType, List<EntityId>>();
    /// <summary>
    /// Filled from data.satisfactionMaxHappiness in its dictionary order, one entry per category.
    /// </summary>
    public static List<ItemType> satisfactionCategories = new List<ItemType>();
    public static Dictionary<ItemType, SatisfactionCategory> satisfactionCategoryData = new Dictionary<ItemType, SatisfactionCategory>();
    public static List<ItemType> currencies = new List<ItemType>();
    public static List<ItemType> physicalItemTypes = new List<ItemType>();
    public static List<ItemType> workerItemTypes = new List<ItemType>();
    public static List<ItemType> researchItemTypes = new List<ItemType>();
    /// <summary>
    /// Item types that map to a natural resource; LoadDerivedData uses them to choose
    /// naturalResourceFilters.
    /// </summary>
    public static HashSet<ItemType> naturalResources = new HashSet<ItemType>();
    public static HashSet<ItemType> naturalResourceFilters = new HashSet<ItemType>();
    public static List<ItemType> logicSelectableFilters = new List<ItemType>();
    public static List<ItemType> utilityInputs = new List<ItemType>();
    public static HashSet<ItemType> marketSellCategories = new HashSet<ItemType>();
    public static List<BuildingType> marketTypes = new List<BuildingType>();
    /// <summary>
    /// Buildings with at least one potential recipe that takes a currency as input.
    /// </summary>
    public static List<BuildingType> buildingsThatRequireCurrency = new List<BuildingType>();
    public static Dictionary<TownSpecialty, HashSet<RecipeType>> recipeSpecialties = new Dictionary<TownSpecialty, HashSet<RecipeType>>();
    public static Dictionary<BuildingType, HashSet<ItemType>> buildingPotentialResourceLinks = new Dictionary<BuildingType, HashSet<ItemType>>();
    public static Dictionary<BuildingType, HashSet<StructureType>> buildingPotentialStructureLinks = new Dictionary<BuildingType, HashSet<StructureType>>();
    public static Dictionary<BuildingType, HashSet<BuildingType>> linkableChildBuildings = new Dictionary<BuildingType, HashSet<BuildingType>>();
    public static Dictionary<BuildingType, HashSet<BuildingType>> linkableParentBuildings = new Dictionary<BuildingType, HashSet<BuildingType>>();
    /// <summary>
    /// Memoised filter expansions, keyed by the filter asked for. The filter methods fill them
    /// lazily and LoadDerivedData clears them.
    /// </summary>
    static Dictionary<ItemType, HashSet<ItemType>> recursiveFilterCache = new Dictionary<ItemType, HashSet<ItemType>>();
    static Dictionary<ItemType, HashSet<ItemType>> physicalFilterCache = new Dictionary<ItemType, HashSet<ItemType>>();
    /// <summary>
    /// Filled lazily by RequirementsForBuilding and RequirementsForStructure and cleared by
    /// LoadDerivedData, so rule changes reach them only after the next rebuild.
    /// </summary>
    static Dictionary<BuildingType, List<Requirement>> buildingRequirements = new Dictionary<BuildingType, List<Requirement>>();
    static Dictionary<StructureType, List<Requirement>> structureRequirements = new Dictionary<StructureType, List<Requirement>>();

    /// <summary>
    /// Set only by Init, so a Crafting built after Init does not reload content.
    /// </summary>
    static bool isInitialized;

    /// <summary>
    /// GameManager keeps an instance; the content itself is static, so the first instance makes
    /// sure it is loaded.
    /// </summary>
    public Crafting()
    {
        if (!isInitialized)
        {
            Init();
        }
    }

    public static void Init()
    {
        // Order matters: the derived lookups read the caches that LoadDefaults fills.
        LoadDefaults();
        LoadDerivedData();
        isInitialized = true;
    }

    /// <summary>
    /// Replaces every cache with fresh copies of the definitions loaded from the content file, and
    /// resets the global rules to their defaults.
    /// </summary>
    public static void LoadDefaults()
    {
        // Creates a Data when none exists, and calls LoadContent on every run before reading its
        // defaults.
        Data data = Data.Instance ?? new Data();
        data.LoadContent();

        // Globals are reset first, so a rule set applied afterwards starts from the defaults and
        // not from the previous game's values.
        allowStorageMoving = RuleSet.DefaultGlobalBool(CreateGameProperty.AllowStorageMoving);
        globalProductionMultiplier = 1f;
        researchSpeedMultiplier = 1f;
        researchCostMultiplier = 1f;
        happinessDecayMultiplier = 1f;
        consumptionSpeedMultiplier = 1f;
        maxBaseLevel = 10;
        maxHouseLevel = 10;
        maxTechLevel = 10;
        maxPopulationLevel = Data.MaxPopulationLevel;

        structureDefinitions.Clear();
        foreach (KeyValuePair<StructureType, StructureDef> kvp in data.defaultStructureDefinitions)
        {
            structureDefinitions[kvp.Key] = kvp.Value.GetCopy();
        }

        buildingCache.Clear();
        potentialRecipes.Clear();
        foreach (KeyValuePair<BuildingType, BuildingDef> kvp in data.defaultBuildingDefs)
        {
            buildingCache[kvp.Key] = kvp.Value.GetCopy();
            List<RecipeType> recipes;
            // Each building gets its own new list, empty when the content lists no recipes for it,
            // so editing one never changes the content's list or another building's.
            potentialRecipes[kvp.Key] = data.defaultBuildingRecipes.TryGetValue(kvp.Key, out recipes) ? new List<RecipeType>(recipes) : new List<RecipeType>();
        }

        recipeCache.Clear();
        foreach (KeyValuePair<RecipeType, Recipe> kvp in data.defaultRecipeDefs)
        {
            recipeCache[kvp.Key] = Recipe.GetCopy(kvp.Value);
        }

        agentDefinitionCache.Clear();
        foreach (KeyValuePair<ItemType, AgentDefinition> kvp in data.defaultAgentDefs)
        {
            agentDefinitionCache[kvp.Key] = kvp.Value.GetCopy();
        }

        houseSellData.Clear();
        foreach (KeyValuePair<ItemType, HouseSellData> kvp in data.houseSellData)
        {
            houseSellData[kvp.Key] = kvp.Value.GetCopy();
        }

        naturalResourceCache.Clear();
        // Every enum value gets an entry, with a blank def when the content has none, so later
        // lookups find one without a warning.
        foreach (NaturalResource r in Enum.GetValues(typeof(NaturalResource)))
        {
            NaturalResourceDef def;
            naturalResourceCache[r] = data.naturalResourceDefs.TryGetValue(r, out def) ? def.GetCopy() : new NaturalResourceDef(r);
        }

        cursorToolCache.Clear();
        // Tool and farming defs start blank on every load; a cost listed in the content is added
        // into the new def's cost.
        foreach (CursorTool t in Enum.GetValues(typeof(CursorTool)))
        {
            CursorToolDef def = new CursorToolDef(t);
            ItemList cost;
            if (data.defaultCursorToolCosts.TryGetValue(t, out cost))
            {
                def.cost.AddList(cost);
            }
            cursorToolCache[t] = def;
        }

        farmingActionCache.Clear();
        foreach (FarmingAction a in Enum.GetValues(typeof(FarmingAction)))
        {
            FarmingActionDef def = new FarmingActionDef(a);
            ItemList cost;
            if (data.defaultFarmingActionCosts.TryGetValue(a, out cost))
            {
                def.cost.AddList(cost);
            }
            farmingActionCache[a] = def;
        }

        townSpecialtyDefs.Clear();
        foreach (TownSpecialty s in Enum.GetValues(typeof(TownSpecialty)))
        {
            // None gets no entry here, but GetCachedTownSpecialty still creates one on request.
            if (s != TownSpecialty.None)
            {
                townSpecialtyDefs[s] = new TownSpecialtyDef(s);
            }
        }

        cachedItemDefs.Clear();
        // Item defs are built fresh from the enum rather than taken from the content.
        foreach (ItemType t in Enum.GetValues(typeof(ItemType)))
        {
            cachedItemDefs[t] = new ItemDef(t);
        }

        upgradeLevels.Clear();
        foreach (KeyValuePair<RecipeType, List<ItemList>> kvp in data.defaultUpgradeLevels)
        {
            // Each level is copied into a new ItemList, so later edits leave
            // data.defaultUpgradeLevels unchanged.
            List<ItemList> levels = new List<ItemList>();
            foreach (ItemList level in kvp.Value)
            {
                ItemList copy = new ItemList();
                copy.AddList(level);
                levels.Add(copy);
            }
            upgradeLevels[kvp.Key] = levels;
        }

        AreCostsInitialized = true;
    }

    /// <summary>
    /// Rebuilds every lookup derived from the caches. Runs after the rule set has been applied.
    /// </summary>
    public static void LoadDerivedData()
    {
        Data data = Data.Instance;
        // The memoised expansions and requirement lists are dropped first so they are recomputed
        // from the caches as they now stand.
        recursiveFilterCache.Clear();
        physicalFilterCache.Clear();
        buildingRequirements.Clear();
        structureRequirements.Clear();

        // Each recipe's requirements are rebuilt from requiredResearch and requiredTechLevel.
        // linkedSpecialties is cleared here and refilled in the building loop below, so this loop
        // has to run first.
        foreach (Recipe recipe in recipeCache.Values)
        {
            recipe.FinalizeMetadata();
            recipe.linkedSpecialties.Clear();
            recipe.requirements.Clear();
            if (recipe.requiredResearch != null)
            {
                foreach (ItemType research in recipe.requiredResearch)
                {
                    recipe.requirements.Add(new RequiredResearch(research));
                }
            }
            // A tech level of 0 or less adds no requirement.
            if (recipe.requiredTechLevel > 0)
            {
                recipe.requirements.Add(new RequiredTechLevel(recipe.requiredTechLevel));
            }
        }

        // item lists
        currencies.Clear();
        physicalItemTypes.Clear();
        naturalResources.Clear();
        foreach (ItemType t in cachedItemDefs.Keys)
        {
            if (Item.IsCurrency(t))
            {
                currencies.Add(t);
            }
            if (Item.IsDefaultPhysicalItem(t, false))
            {
                physicalItemTypes.Add(t);
            }
            // None is kept out of the set whatever it maps to.
            if (t != ItemType.None && Item.NaturalResourceFromItem(t) != NaturalResource.None)
            {
                naturalResources.Add(t);
            }
        }

        workerItemTypes.Clear();
        foreach (ItemType t in agentDefinitionCache.Keys)
        {
            workerItemTypes.Add(t);
        }

        researchItemTypes.Clear();
        utilityInputs.Clear();
        foreach (Recipe recipe in recipeCache.Values)
        {
            if (recipe.category == RecipeCategory.Research)
            {
                foreach (ItemType output in recipe.uniqueOutputs)
                {
                    // The Contains check keeps each research item once, even when several recipes
                    // output it; the same check does this for utility inputs.
                    if (!researchItemTypes.Contains(output)) researchItemTypes.Add(output);
                }
            }
            foreach (ItemType input in recipe.uniqueInputs)
            {
                if (Item.IsUtility(input) && !utilityInputs.Contains(input)) utilityInputs.Add(input);
            }
        }

        naturalResourceFilters.Clear();
        // Reads naturalResources from the loop above, so it must come after it. A filter qualifies
        // only if every item it holds, however deep, is a natural resource. The Count check keeps
        // out filters with no items, which the subset test alone would admit because an empty set
        // is a subset of every set.
        foreach (ItemType filter in data.filterMembers.Keys)
        {
            HashSet<ItemType> members = PhysicalItemsInRecursiveFilter(filter);
            if (members != null && members.Count > 0 && members.IsSubsetOf(naturalResources))
            {
                naturalResourceFilters.Add(filter);
            }
        }

        logicSelectableFilters.Clear();
        // Copied from the content on every rebuild, so edits to this list last only until the next
        // rebuild.
        logicSelectableFilters.AddRange(data.logicSelectableFilters);

        // buildings
        marketTypes.Clear();
        buildingsThatRequireCurrency.Clear();
        recipeSpecialties.Clear();
        buildingPotentialResourceLinks.Clear();
        buildingPotentialStructureLinks.Clear();
        linkableChildBuildings.Clear();
        linkableParentBuildings.Clear();
        foreach (KeyValuePair<BuildingType, BuildingDef> kvp in buildingCache)
        {
            BuildingType b = kvp.Key;
            BuildingDef def = kvp.Value;
            def.CalcDerivedFilterCache();
            if (def.isMarket)
            {
                marketTypes.Add(b);
            }
            // Also creates and stores an empty recipe list for a building that has none.
            foreach (RecipeType rt in PotentialRecipeTypesForBuilding(b))
            {
                Recipe recipe = GetRecipe(rt);
                if (recipe == null)
                {
                    continue;
                }
                if (def.specialty != TownSpecialty.None)
                {
                    // A recipe run by buildings of several specialties collects each specialty
                    // once.
                    if (!recipe.linkedSpecialties.Contains(def.specialty)) recipe.linkedSpecialties.Add(def.specialty);
                    HashSet<RecipeType> specialtyRecipes;
                    if (!recipeSpecialties.TryGetValue(def.specialty, out specialtyRecipes))
                    {
                        specialtyRecipes = new HashSet<RecipeType>();
                        recipeSpecialties[def.specialty] = specialtyRecipes;
                    }
                    specialtyRecipes.Add(rt);
                }
                foreach (ItemType input in recipe.uniqueInputs)
                {
                    // One currency input in any potential recipe marks the building; the Contains
                    // check keeps it in the list once.
                    if (Item.IsCurrency(input) && !buildingsThatRequireCurrency.Contains(b))
                    {
                        buildingsThatRequireCurrency.Add(b);
                    }
                }
                if (recipe.externallyRequiredResources != null)
                {
                    // Only the item keys are used; the counts are ignored.
                    foreach (KeyValuePair<ItemType, int> resource in recipe.externallyRequiredResources.items)
                    {
                        AddToSet(buildingPotentialResourceLinks, b, resource.Key);
                    }
                }
            }
            if (def.linkableStructures != null)
            {
                foreach (StructureType s in def.linkableStructures)
                {
                    AddToSet(buildingPotentialStructureLinks, b, s);
                }
            }
            if (def.linkableChildren != null)
            {
                foreach (BuildingType child in def.linkableChildren)
                {
                    // Links are stored both ways: if A lists B as a child, B's parent set gets A,
                    // so a building's parents are found without scanning every building.
                    AddToSet(linkableChildBuildings, b, child);
                    AddToSet(linkableParentBuildings, child, b);
                }
            }
        }

        foreach (AgentDefinition agentDef in agentDefinitionCache.Values)
        {
            agentDef.CalcDerivedFilterCache();
        }

        // sell data and satisfaction
        marketSellCategories.Clear();
        satisfactionCategories.Clear();
        satisfactionCategoryData.Clear();
        // The categories must exist before the sell-data loop below adds items to them.
        foreach (KeyValuePair<ItemType, int[]> kvp in data.satisfactionMaxHappiness)
        {
            SatisfactionCategory category = new SatisfactionCategory(kvp.Key);
            category.maxHappiness = GameUtility.ClonedArray(kvp.Value);
            satisfactionCategoryData[kvp.Key] = category;
            satisfactionCategories.Add(kvp.Key);
        }
        foreach (HouseSellData sellData in houseSellData.Values)
        {
            if (sellData.marketFilter != ItemType.None)
            {
                marketSellCategories.Add(sellData.marketFilter);
            }
            sellData.derivedSellBuilding = sellData.SellableBuilding();
            SatisfactionCategory category;
            // Items whose category is None, or a category with no happiness entry in the content,
            // join no category.
            if (sellData.satisfactionCategory != ItemType.None && satisfactionCategoryData.TryGetValue(sellData.satisfactionCategory, out category))
            {
                category.componentItems.Add(sellData.itemType);
            }
        }

        // build menu
        displayCategories.Clear();
        foreach (KeyValuePair<BuildCategoryType, List<EntityId>> kvp in data.defaultDisplayCategories)
        {
            // Each category gets a new list, so editing the build menu leaves the content's lists
            // unchanged.
            List<EntityId> ids = new List<EntityId>();
            foreach (EntityId id in kvp.Value)
            {
                ids.Add(id);
            }
            displayCategories[kvp.Key] = ids;
        }
    }

    /// <summary>
    /// Creates the set for a key on first use; a duplicate value folds into the set.
    /// </summary>
    static void AddToSet<TKey, TValue>(Dictionary<TKey, HashSet<TValue>> dictionary, TKey key, TValue value)
    {
        HashSet<TValue> set;
        if (!dictionary.TryGetValue(key, out set))
        {
            set = new HashSet<TValue>();
            dictionary[key] = set;
        }
        set.Add(value);
    }

    //
    // Lookups
    //

    public static Recipe GetRecipe(RecipeType t)
    {
        // Returns null for a type that is not in the cache.
        Recipe recipe;
        recipeCache.TryGetValue(t, out recipe);
        return recipe;
    }

    /// <summary>
    /// A type without a definition gets a disabled blank one, so callers can read it safely.
    /// </summary>
    public static BuildingDef GetCachedBuildingDef(BuildingType t)
    {
        BuildingDef def;
        // The blank def and an empty recipe list are stored, so the warning appears once per type
        // until LoadDefaults clears the cache.
        if (!buildingCache.TryGetValue(t, out def))
        {
            Debug.LogWarning("No building definition for " + t);
            def = new BuildingDef(t);
            def.enabled = false;
            buildingCache[t] = def;
            potentialRecipes[t] = new List<RecipeType>();
        }
        return def;
    }

    public static StructureDef GetCachedStructureDef(StructureType t)
    {
        StructureDef def;
        if (!structureDefinitions.TryGetValue(t, out def))
        {
            Debug.LogWarning("No structure definition for " + t);
            def = new StructureDef(t);
            def.enabled = false;
            // Structures also get their derived data computed before first use.
            def.CalcDerivedData();
            structureDefinitions[t] = def;
        }
        return def;
    }

    public static AgentDefinition GetCachedAgentDef(ItemType t)
    {
        AgentDefinition def;
        if (!agentDefinitionCache.TryGetValue(t, out def))
        {
            Debug.LogWarning("No unit definition for " + t);
            def = new AgentDefinition(t);
            def.enabled = false;
            agentDefinitionCache[t] = def;
        }
        return def;
    }

    public static ItemDef GetCachedItemDef(ItemType t)
    {
        ItemDef def;
        // A missing item raises no warning, and the new def is not disabled.
        if (!cachedItemDefs.TryGetValue(t, out def))
        {
            def = new ItemDef(t);
            cachedItemDefs[t] = def;
        }
        return def;
    }

    public static CursorToolDef GetCachedCursorTool(CursorTool t)
    {
        CursorToolDef def;
        if (!cursorToolCache.TryGetValue(t, out def))
        {
            def = new CursorToolDef(t);
            cursorToolCache[t] = def;
        }
        return def;
    }

    public static FarmingActionDef GetCachedFarmingAction(FarmingAction a)
    {
        FarmingActionDef def;
        if (!farmingActionCache.TryGetValue(a, out def))
        {
            def = new FarmingActionDef(a);
            farmingActionCache[a] = def;
        }
        return def;
    }

    public static NaturalResourceDef GetCachedNaturalResourceDef(NaturalResource r)
    {
        NaturalResourceDef def;
        if (!naturalResourceCache.TryGetValue(r, out def))
        {
            def = new NaturalResourceDef(r);
            naturalResourceCache[r] = def;
        }
        return def;
    }

    public static TownSpecialtyDef GetCachedTownSpecialty(TownSpecialty s)
    {
        TownSpecialtyDef def;
        if (!townSpecialtyDefs.TryGetValue(s, out def))
        {
            def = new TownSpecialtyDef(s);
            townSpecialtyDefs[s] = def;
        }
        return def;
    }

    /// <summary>
    /// These return the def's own cost list; GetDynamicCost adds them into a fresh list rather than
    /// handing them out.
    /// </summary>
    public static ItemList GetCachedBuildingCost(BuildingType t)
    {
        return GetCachedBuildingDef(t).cost;
    }

    public static ItemList GetCachedStructureCost(StructureType t)
    {
        return GetCachedStructureDef(t).cost;
    }

    public static ItemList GetCachedItemConveyorCost(ItemType t)
    {
        return GetCachedAgentDef(t).cost;
    }

    public static ItemList GetCachedCursorToolCost(CursorTool t)
    {
        return GetCachedCursorTool(t).cost;
    }

    public static ItemList GetCachedFarmingCost(FarmingAction a)
    {
        return GetCachedFarmingAction(a).cost;
    }

    /// <summary>
    /// A new entry gets no derivedSellBuilding and no satisfaction link until LoadDerivedData runs
    /// again.
    /// </summary>
    public static HouseSellData GetOrCreateSellData(ItemType t)
    {
        HouseSellData sellData;
        if (!houseSellData.TryGetValue(t, out sellData))
        {
            sellData = new HouseSellData(t);
            houseSellData[t] = sellData;
        }
        return sellData;
    }

    /// <summary>
    /// The list the rule set edits in place; a type without one gets an empty list.
    /// </summary>
    public static List<RecipeType> PotentialRecipeTypesForBuilding(BuildingType b)
    {
        // The empty list is stored, so edits the caller makes to it are kept.
        List<RecipeType> recipes;
        if (!potentialRecipes.TryGetValue(b, out recipes))
        {
            recipes = new List<RecipeType>();
            potentialRecipes[b] = recipes;
        }
        return recipes;
    }

    /// <summary>
    /// Buildings with a recipe other than trade that makes the item.
    /// </summary>
    public static List<BuildingType> BuildingsProviding(ItemType t)
    {
        // Trade recipes are ignored. The break adds each building once, at its first recipe that
        // outputs the item.
        List<BuildingType> result = new List<BuildingType>();
        foreach (KeyValuePair<BuildingType, List<RecipeType>> kvp in potentialRecipes)
        {
            foreach (RecipeType rt in kvp.Value)
            {
                Recipe recipe = GetRecipe(rt);
                if (recipe != null && recipe.category != RecipeCategory.Trade && recipe.uniqueOutputs.Contains(t))
                {
                    result.Add(kvp.Key);
                    break;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// A random enabled trade recipe of the given tier that a trading post can offer, or None.
    /// </summary>
    public static RecipeType RandomTradingPostRecipe(int tier)
    {
        // Only enabled trade recipes of exactly this tier count; the trading post's other recipes
        // are ignored.
        List<RecipeType> candidates = new List<RecipeType>();
        foreach (RecipeType rt in PotentialRecipeTypesForBuilding(BuildingType.TradingPost))
        {
            Recipe recipe = GetRecipe(rt);
            if (recipe != null && recipe.enabled && recipe.category == RecipeCategory.Trade && recipe.tradeLevel == tier)
            {
                candidates.Add(rt);
            }
        }
        if (candidates.Count == 0)
        {
            return RecipeType.None;
        }
        // The int form of Range excludes its upper bound, so with 3 candidates the index is 0, 1
        // or 2, each equally likely.
        return candidates[UnityEngine.Random.Range(0, candidates.Count)];
    }

    /// <summary>
    /// Linked house levels a base needs for the level at this index of its upgrades; 0 below the
    /// first, and the last level's count past the end.
    /// </summary>
    public static int LinkedHousesRequiredForBaseLevel(int levelIndex)
    {
        List<ItemList> levels;
        // A negative index, no UpgradeBase entry or an empty level list all give 0.
        if (levelIndex < 0 || !upgradeLevels.TryGetValue(RecipeType.UpgradeBase, out levels) || levels.Count == 0)
        {
            return 0;
        }
        // An index past the end uses the last level: with 3 levels, index 5 reads level 2.
        if (levelIndex >= levels.Count)
        {
            levelIndex = levels.Count - 1;
        }
        return levels[levelIndex].Count(ItemType.UtilityLinkedHouseUpgrades);
    }

    /// <summary>
    /// Keeps at most max levels of the upgrade, taken from the default levels.
    /// </summary>
    public static void SetUpgradeLimit(RecipeType upgradeType, int max)
    {
        List<ItemList> defaults;
        // Starts from the content defaults rather than the current cache, so earlier edits to this
        // upgrade's levels are discarded. An upgrade with no defaults is left as it is.
        if (!Data.Instance.defaultUpgradeLevels.TryGetValue(upgradeType, out defaults))
        {
            return;
        }
        List<ItemList> levels = new List<ItemList>();
        // A max of 0 or less leaves no levels; a max above the default count keeps all of them.
        for (int i = 0; i < defaults.Count && i < max; i++)
        {
            ItemList copy = new ItemList();
            copy.AddList(defaults[i]);
            levels.Add(copy);
        }
        upgradeLevels[upgradeType] = levels;
    }

    //
    // Costs
    //

    /// <summary>
    /// The cost as the content file gives it, before any rule set.
    /// </summary>
    public static ItemList DefaultCost(EntityId id)
    {
        Data data = Data.Instance;
        // A type missing from the content gives an empty list, and a recipe's cost is its inputs.
        ItemList result = GameUtility.GetFreshItemList();
        switch (id.type)
        {
            case EntityType.Building:
                BuildingDef bDef;
                if (data.defaultBuildingDefs.TryGetValue(id.AsBuilding, out bDef)) result.AddList(bDef.cost);
                break;
            case EntityType.Structure:
                StructureDef sDef;
                if (data.defaultStructureDefinitions.TryGetValue(id.AsStructure, out sDef)) result.AddList(sDef.cost);
                break;
            case EntityType.Recipe:
                Recipe recipe;
                if (data.defaultRecipeDefs.TryGetValue(id.AsRecipe, out recipe)) result.AddList(recipe.inputs);
                break;
            case EntityType.ItemConveyor:
                AgentDefinition aDef;
                if (data.defaultAgentDefs.TryGetValue(id.AsItemConveyor, out aDef)) result.AddList(aDef.cost);
                break;
            case EntityType.CursorTool:
                ItemList toolCost;
                if (data.defaultCursorToolCosts.TryGetValue(id.AsCursorTool, out toolCost)) result.AddList(toolCost);
                break;
            case EntityType.FarmingAction:
                ItemList farmingCost;
                if (data.defaultFarmingActionCosts.TryGetValue(id.AsFarmingAction, out farmingCost)) result.AddList(farmingCost);
                break;
        }
        return result;
    }

    /// <summary>
    /// The current cost with the rule set applied; a repeatable research costs its next level.
    /// </summary>
    public static ItemList GetDynamicCost(EntityId id)
    {
        ItemList result = GameUtility.GetFreshItemList();
        switch (id.type)
        {
            case EntityType.Building:
                result.AddList(GetCachedBuildingCost(id.AsBuilding));
                break;
            case EntityType.Structure:
                result.AddList(GetCachedStructureCost(id.AsStructure));
                break;
            case EntityType.Recipe:
                Recipe recipe = GetRecipe(id.AsRecipe);
                if (recipe != null)
                {
                    // Repeatable research is priced at the next level: with level 2 known, the
                    // cost is that of level 3. The first output names the research item.
                    if (recipe.isInfiniteResearch && recipe.cachedOutput.Count > 0)
                    {
                        int level = Research.LevelOfKnowledge(recipe.cachedOutput[0].itemType) + 1;
                        result.AddList(Research.CostForLeveledResearch(recipe.type, level));
                    }
                    else
                    {
                        // A repeatable research with no outputs falls back to its plain inputs.
                        result.AddList(recipe.inputs);
                    }
                }
                break;
            case EntityType.ItemConveyor:
                result.AddList(GetCachedItemConveyorCost(id.AsItemConveyor));
                break;
            case EntityType.CursorTool:
                result.AddList(GetCachedCursorToolCost(id.AsCursorTool));
                break;
            case EntityType.FarmingAction:
                result.AddList(GetCachedFarmingCost(id.AsFarmingAction));
                break;
        }
        return result;
    }

    //
    // Filters
    //

    /// <summary>
    /// The items and filters listed directly in the filter, or null when it is no filter.
    /// </summary>
    public static HashSet<ItemType> ItemsAndFiltersInFilter(ItemType filter)
    {
        List<ItemType> members;
        // Not memoised: each call builds a new set, so the caller may change it.
        if (!Data.Instance.filterMembers.TryGetValue(filter, out members))
        {
            return null;
        }
        HashSet<ItemType> result = GameUtility.ItemHashSet();
        result.UnionWith(members);
        return result;
    }

    /// <summary>
    /// The items and filters in the filter and in every filter it holds, or null when it is no
    /// filter.
    /// </summary>
    public static HashSet<ItemType> ItemsAndFiltersInRecursiveFilter(ItemType filter)
    {
        HashSet<ItemType> result;
        // The cached set itself is returned, so changing it changes every later result until the
        // next rebuild.
        if (recursiveFilterCache.TryGetValue(filter, out result))
        {
            return result;
        }
        // A non-filter returns null, and that result is not cached.
        if (!Data.Instance.filterMembers.ContainsKey(filter))
        {
            return null;
        }
        result = GameUtility.ItemHashSet();
        // Works depth-first through nested filters. Add returns false for a member already seen,
        // so each nested filter is expanded once and cycles end: with A = {x, B} and B = {y, A},
        // expanding A gives {x, B, y, A}.
        Stack<ItemType> open = new Stack<ItemType>();
        open.Push(filter);
        while (open.Count > 0)
        {
            List<ItemType> members;
            if (!Data.Instance.filterMembers.TryGetValue(open.Pop(), out members))
            {
                continue;
            }
            foreach (ItemType member in members)
            {
                if (result.Add(member) && Data.Instance.filterMembers.ContainsKey(member))
                {
                    open.Push(member);
                }
            }
        }
        recursiveFilterCache[filter] = result;
        return result;
    }

    /// <summary>
    /// The items, not filters, in the filter and in every filter it holds, or null when it is no
    /// filter.
    /// </summary>
    public static HashSet<ItemType> PhysicalItemsInRecursiveFilter(ItemType filter)
    {
        HashSet<ItemType> result;
        if (physicalFilterCache.TryGetValue(filter, out result))
        {
            return result;
        }
        HashSet<ItemType> all = ItemsAndFiltersInRecursiveFilter(filter);
        if (all == null)
        {
            return null;
        }
        result = GameUtility.ItemHashSet();
        foreach (ItemType t in all)
        {
            // Item.IsFilter decides what is dropped here, not the content's filter list.
            if (!Item.IsFilter(t))
            {
                result.Add(t);
            }
        }
        physicalFilterCache[filter] = result;
        return result;
    }

    /// <summary>
    /// Fills the cache with what a fixed inventory filter accepts: the filter's items, or the one
    /// item when it is no filter; nothing for None or a filter the content does not list.
    /// </summary>
    public static void LoadFixedFilterCache(ItemType fixedFilter, ItemFilterCache cache)
    {
        // Cleared first, so None leaves the cache empty.
        cache.Clear();
        if (fixedFilter == ItemType.None)
        {
            return;
        }
        if (!Item.IsFilter(fixedFilter))
        {
            cache.acceptedItems.Add(fixedFilter);
            return;
        }
        // A filter-type item that the content does not list gives null and adds nothing.
        HashSet<ItemType> members = PhysicalItemsInRecursiveFilter(fixedFilter);
        if (members != null)
        {
            cache.acceptedItems.UnionWith(members);
        }
    }

    //
    // Requirements and research
    //

    public static List<Requirement> RequirementsForBuilding(BuildingType t)
    {
        List<Requirement> list;
        // Built through Research on first request and kept until LoadDerivedData clears it.
        if (!buildingRequirements.TryGetValue(t, out list))
        {
            list = new List<Requirement>();
            Research.LoadDefaultRequirementsForBuilding(t, list);
            buildingRequirements[t] = list;
        }
        return list;
    }

    public static List<Requirement> RequirementsForStructure(StructureType t)
    {
        List<Requirement> list;
        if (!structureRequirements.TryGetValue(t, out list))
        {
            list = Research.RequirementsForStructure(t);
            structureRequirements[t] = list;
        }
        return list;
    }

    static bool RequiresResearch(List<Requirement> requirements, ItemType research)
    {
        // Only RequiredResearch entries count; tech-level and other requirements never match.
        if (requirements == null)
        {
            return false;
        }
        foreach (Requirement r in requirements)
        {
            RequiredResearch rr = r as RequiredResearch;
            if (rr != null && rr.requiredResearch == research)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Buildings, structures and recipes other than research that the research unlocks.
    /// </summary>
    public static List<EntityId> UnlocksForResearch(ItemType research)
    {
        List<EntityId> result = new List<EntityId>();
        foreach (BuildingType b in buildingCache.Keys)
        {
            // Asking for every building's and structure's requirements fills the lazy requirement
            // caches for all of them.
            if (RequiresResearch(RequirementsForBuilding(b), research)) result.Add(EntityId.FromBuilding(b));
        }
        foreach (StructureType s in structureDefinitions.Keys)
        {
            if (RequiresResearch(RequirementsForStructure(s), research)) result.Add(EntityId.FromStructure(s));
        }
        foreach (Recipe recipe in recipeCache.Values)
        {
            // Research recipes are left out here; DependenciesForResearch reports them.
            if (recipe.category != RecipeCategory.Research && RequiresResearch(recipe.requirements, research))
            {
                result.Add(EntityId.FromRecipe(recipe.type));
            }
        }
        return result;
    }

    /// <summary>
    /// The research items whose research needs this one first.
    /// </summary>
    public static List<EntityId> DependenciesForResearch(ItemType research)
    {
        List<EntityId> result = new List<EntityId>();
        foreach (Recipe recipe in recipeCache.Values)
        {
            // A research recipe with no output is skipped; otherwise its first output names the
            // dependent research.
            if (recipe.category == RecipeCategory.Research && recipe.cachedOutput.Count > 0 && RequiresResearch(recipe.requirements, research))
            {
                result.Add(EntityId.FromItem(recipe.cachedOutput[0].itemType));
            }
        }
        return result;
    }
}
