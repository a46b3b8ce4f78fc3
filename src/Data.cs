/*
 * Holds the game's fixed tuning numbers and, once a Data is constructed, fills its collections
 * from the JSON content file. The constructor publishes the object as the shared instance and
 * resets every collection to empty. It then loads the file once, walking it section by section: it
 * replaces null parts with empty ones, indexes each definition by its type, and registers it in a
 * build-menu display category. Presets are built after the definitions, in a fixed order: biome
 * templates, then map generation settings that copy them, then scenarios that look up those
 * settings. The static lookups all read through the shared instance, so a Data must be constructed
 * before any of them is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// The game's constants, and the default definitions and presets read from the content file
/// (Data/Content.json beside the game's assembly). Crafting copies the definitions into the caches
/// the rule set edits; everything here stays as the file gives it.
/// </summary>
public class Data
{
    /// <summary>
    /// Set to the most recently constructed Data; until one exists, every static lookup below
    /// dereferences null and throws.
    /// </summary>
    static private Data instance;
    public static Data Instance { get { return instance; } }

    /// <summary>
    /// Joined under a Data folder beside the assembly by ContentPath.
    /// </summary>
    public const string ContentFileName = "Content.json";

    // Files
    public const string AutosaveName = "_autosave";

    // Map
    public const int DefaultChunkSize = 16;
    public const int seaLevel = 0;
    public const int overlayAboveHeight = 1000;
    public const int minorSmoothAreaRadius = 2;
    public const int rngMin = -100000;
    public const int rngMax = 100000;

    // Raycast layers
    public const int interactorLayer = 8;
    public const int terrainLayer = 9;
    public const int rockLayer = 11;
    public const int structureLayer = 12;
    public const int pathLayer = 14;
    public const int overlayLayer = 15;

    // Grid directions used by the terrain tools
    public const int pos_top = 8;
    public const int move_dir_up = 1;
    public const int move_dir_down = -1;

    // Navigation
    public const int BaseMaxHeightDiff = 2;
    public const int BaseMaxPathLength = 64;
    public const int MarketMaxBlockRadius = 12;
    /// <summary>
    /// 12 squared, 144, kept as a constant so it always tracks MarketMaxBlockRadius.
    /// </summary>
    public const int MarketMaxBlockRadiusSqr = MarketMaxBlockRadius * MarketMaxBlockRadius;

    // Movement speeds, in blocks a second, and the research bonus per level
    public const float ConveyorBeltWoodenSpeed = 1f;
    public const float ConveyorBeltClothSpeed = 1.5f;
    public const float ConveyorBeltMetalSpeed = 2f;
    public const float ConveyorBeltMagicSpeed = 3f;
    public const float BeltMoveSpeedBonus = 0.1f;
    public const float ManaMoveSpeed = 2f;
    public const float ManaMoveSpeedBonus = 0.1f;
    public const float OmniPipeMoveSpeed = 2f;
    public const float OmniPipeMoveSpeedBonus = 0.1f;
    public const float WaterPipeSpeed = 2f;
    public const float SteamPipeSpeed = 2f;

    // Boosters: work units added, and charge used a second
    public const float SteamBoosterBonusRate = 0.5f;
    public const float SteamBoosterDepletionRate = 0.1f;
    public const float ElementalBoosterBonusRate = 0.5f;
    public const float ManaBoosterDepletionRate = 0.1f;
    public const float YellowCoinBoosterBonusRate = 0.25f;
    public const float YellowCoinBoosterDepletionRate = 0.1f;
    public const float RedCoinBoosterBonusRate = 0.5f;
    public const float RedCoinBoosterDepletionRate = 0.1f;
    public const float BlueCoinBoosterBonusRate = 0.75f;
    public const float BlueCoinBoosterDepletionRate = 0.1f;
    public const float PurpleCoinBoosterBonusRate = 1f;
    public const float PurpleCoinBoosterDepletionRate = 0.1f;
    public const int MaxElementalBoosters = 3;
    public const int MaxSteamBoosters = 3;
    public const float ChargeUnitsConsumedPerUnit = 1f;

    // Capacities
    public const int ExpandableInventoryCapacity = 20;
    public const int HouseCapacityPerItem = 5;
    public const int HouseMaxResearchBonus = 1;
    public const int MaxPopulationLevel = 10;
    public const int NumHotbarRows = 2;

    // Building footprints, as offsets from the building's block: one block, 3 by 3 and 5 by 5.
    public static readonly HashSet<GridPos> gridPosListZero = FootprintOfRadius(0);
    public static readonly HashSet<GridPos> gridPosListOne = FootprintOfRadius(1);
    public static readonly HashSet<GridPos> gridPosListTwo = FootprintOfRadius(2);

    // Default definitions from the content file
    public Dictionary<StructureType, StructureDef> defaultStructureDefinitions;
    public Dictionary<StructureType, ScriptableStructureDef> defaultStructureDefs;
    public Dictionary<BuildingType, BuildingDef> defaultBuildingDefs;
    public Dictionary<BuildingType, List<RecipeType>> defaultBuildingRecipes;
    public Dictionary<RecipeType, Recipe> defaultRecipeDefs;
    public Dictionary<ItemType, AgentDefinition> defaultAgentDefs;
    public Dictionary<ItemType, HouseSellData> houseSellData;
    public Dictionary<NaturalResource, NaturalResourceDef> naturalResourceDefs;
    public Dictionary<CursorTool, ItemList> defaultCursorToolCosts;
    public Dictionary<FarmingAction, ItemList> defaultFarmingActionCosts;
    public Dictionary<RecipeType, List<ItemList>> defaultUpgradeLevels;
    public Dictionary<ItemType, List<ItemType>> filterMembers;
    public List<ItemType> logicSelectableFilters;
    public Dictionary<ItemType, int[]> satisfactionMaxHappiness;
    public Dictionary<BuildingType, List<ItemType>> marketCategories;
    public Dictionary<ItemType, ResourceGenDef> resourceGenDefs;
    public Dictionary<(SupportStructureMaterial, SupportStructureModel), StructureType> supportStructures;
    public HashSet<StructureType> permanentlyDisabledStructures;
    /// <summary>
    /// Indexed by base level minus one through ProbabilityForDoublingSpecialty; stays empty when
    /// the file gives none.
    /// </summary>
    public float[] specialtyDoublingChancePerLevel;

    // Lookups the game reads directly
    public List<RecipeType> researchRecipes;
    public List<ItemType> civicsResearch;
    public List<BuildCategoryType> buildCategories;
    public Dictionary<BuildCategoryType, List<EntityId>> defaultDisplayCategories;
    public Dictionary<EntityId, List<LogicMessageType>> logicMessageTypes;
    public Dictionary<EntityId, List<LogicOutputFunction>> logicOutputFunctions;
    public List<HappinessRange> happinessRewards;
    public int[] slotCapacityPerBaseLevel;
    public List<OverlayLayerConfig> visibleOverlayLayers;

    // Presets
    public List<Biome> biomeTemplateCache;
    public List<ResourceConfig> resourceConfigurations;
    public Dictionary<int, StartConditions> startConditions;
    public Dictionary<int, VictoryConditions> victoryConditions;
    public Dictionary<int, RuleSet> ruleSets;
    public Dictionary<int, MapGenSettings> mapGenSettings;
    public List<VictoryConditions> techLevelConditions;
    public List<VictoryConditions> housingLevelConditions;
    public List<Scenario> scenarios;

    /// <summary>
    /// Makes LoadContent run at most once per Data object.
    /// </summary>
    bool isContentLoaded;

    public Data()
    {
        // Assigned before loading, so static members of this class reach this object's collections
        // even while it is still filling them.
        instance = this;
        // Built in code rather than read from the file, and ClearContent leaves it alone; the list
        // order is the order the layers are offered in.
        visibleOverlayLayers = new List<OverlayLayerConfig>
        {
            new OverlayLayerConfig(StructureOverlayLayer.Water, 1000, PlayerActionMode.ViewWater),
            new OverlayLayerConfig(StructureOverlayLayer.Steam, 1100, PlayerActionMode.ViewSteam),
            new OverlayLayerConfig(StructureOverlayLayer.Mana, 1200, PlayerActionMode.ViewMana),
            new OverlayLayerConfig(StructureOverlayLayer.Mining, 1300, PlayerActionMode.ViewMining),
            new OverlayLayerConfig(StructureOverlayLayer.Omni, 1400, PlayerActionMode.ViewOmni),
        };
        // Must precede LoadContent, because LoadFromFile adds into these collections and would
        // throw on null ones.
        ClearContent();
        LoadContent();
    }

    /// <summary>
    /// Walks x and z from -radius to radius at y zero: radius 0 yields only (0,0,0), radius 2
    /// yields 25 offsets, and a negative radius yields an empty set.
    /// </summary>
    static HashSet<GridPos> FootprintOfRadius(int radius)
    {
        HashSet<GridPos> set = new HashSet<GridPos>();
        for (int x = -radius; x <= radius; x++)
        {
            for (int z = -radius; z <= radius; z++)
            {
                set.Add(new GridPos(x, 0, z));
            }
        }
        return set;
    }

    /// <summary>
    /// Resolved against AppContext.BaseDirectory, so it does not depend on the process's working
    /// directory.
    /// </summary>
    public static string ContentPath()
    {
        return Path.Combine(AppContext.BaseDirectory, "Data", ContentFileName);
    }

    /// <summary>
    /// Every collection gets a fresh empty instance and both arrays get zero length, so with no
    /// content the lookups find nothing instead of failing on null.
    /// </summary>
    void ClearContent()
    {
        defaultStructureDefinitions = new Dictionary<StructureType, StructureDef>();
        defaultStructureDefs = new Dictionary<StructureType, ScriptableStructureDef>();
        defaultBuildingDefs = new Dictionary<BuildingType, BuildingDef>();
        defaultBuildingRecipes = new Dictionary<BuildingType, List<RecipeType>>();
        defaultRecipeDefs = new Dictionary<RecipeType, Recipe>();
        defaultAgentDefs = new Dictionary<ItemType, AgentDefinition>();
        houseSellData = new Dictionary<ItemType, HouseSellData>();
        naturalResourceDefs = new Dictionary<NaturalResource, NaturalResourceDef>();
        defaultCursorToolCosts = new Dictionary<CursorTool, ItemList>();
        defaultFarmingActionCosts = new Dictionary<FarmingAction, ItemList>();
        defaultUpgradeLevels = new Dictionary<RecipeType, List<ItemList>>();
        filterMembers = new Dictionary<ItemType, List<ItemType>>();
        logicSelectableFilters = new List<ItemType>();
        satisfactionMaxHappiness = new Dictionary<ItemType, int[]>();
        marketCategories = new Dictionary<BuildingType, List<ItemType>>();
        resourceGenDefs = new Dictionary<ItemType, ResourceGenDef>();
        supportStructures = new Dictionary<(SupportStructureMaterial, SupportStructureModel), StructureType>();
        permanentlyDisabledStructures = new HashSet<StructureType>();
        specialtyDoublingChancePerLevel = new float[0];
        researchRecipes = new List<RecipeType>();
        civicsResearch = new List<ItemType>();
        buildCategories = new List<BuildCategoryType>();
        defaultDisplayCategories = new Dictionary<BuildCategoryType, List<EntityId>>();
        logicMessageTypes = new Dictionary<EntityId, List<LogicMessageType>>();
        logicOutputFunctions = new Dictionary<EntityId, List<LogicOutputFunction>>();
        happinessRewards = new List<HappinessRange>();
        slotCapacityPerBaseLevel = new int[0];
        biomeTemplateCache = new List<Biome>();
        resourceConfigurations = new List<ResourceConfig>();
        startConditions = new Dictionary<int, StartConditions>();
        victoryConditions = new Dictionary<int, VictoryConditions>();
        ruleSets = new Dictionary<int, RuleSet>();
        mapGenSettings = new Dictionary<int, MapGenSettings>();
        techLevelConditions = new List<VictoryConditions>();
        housingLevelConditions = new List<VictoryConditions>();
        scenarios = new List<Scenario>();
    }

    /// <summary>
    /// Reads the content file once; later calls keep what was read. A missing or broken file is
    /// logged and leaves the definitions empty.
    /// </summary>
    public void LoadContent()
    {
        if (isContentLoaded)
        {
            return;
        }
        // Set before the read, so a read that returns null is not attempted again on a later call.
        isContentLoaded = true;
        GameDefinitionFile file = GameDefinitionFile.ReadContent(ContentPath());
        if (file != null)
        {
            // A null file leaves every collection as ClearContent made it.
            LoadFromFile(file);
        }
    }

    /// <summary>
    /// Each section is skipped when null and handled independently. In the dictionaries a repeated
    /// type overwrites the earlier entry, but AddToDisplayCategory appends again, so a type listed
    /// twice shows twice in its category.
    /// </summary>
    void LoadFromFile(GameDefinitionFile file)
    {
        if (file.structureDefinitions != null)
        {
            foreach (StructureDef def in file.structureDefinitions)
            {
                // Replaced before storing so every stored structure definition has a cost list.
                if (def.cost == null) def.cost = new ItemList();
                // Runs before the definition is stored and before its baseScriptableDef is read on
                // the following lines.
                def.CalcDerivedData();
                defaultStructureDefinitions[def.type] = def;
                defaultStructureDefs[def.type] = def.baseScriptableDef;
                // Only materials other than the enum's zero value are registered; a later
                // structure with the same material and model pair replaces the earlier one.
                if (def.supportStructureMaterial != 0)
                {
                    supportStructures[(def.supportStructureMaterial, def.supportStructureModel)] = def.type;
                }
                AddToDisplayCategory(def.buildCategory, EntityId.FromStructure(def.type));
            }
        }
        if (file.buildingDefinitions != null)
        {
            foreach (BuildingDef def in file.buildingDefinitions)
            {
                if (def.cost == null) def.cost = new ItemList();
                if (def.recipes == null) def.recipes = new List<RecipeType>();
                defaultBuildingDefs[def.type] = def;
                // Stores the same list object as def.recipes, so a change through either one shows
                // in both.
                defaultBuildingRecipes[def.type] = def.recipes;
                AddToDisplayCategory(def.buildCategory, EntityId.FromBuilding(def.type));
            }
        }
        if (file.recipeDefinitions != null)
        {
            foreach (Recipe recipe in file.recipeDefinitions)
            {
                // Runs before the recipe is stored or its category and outputs are read.
                recipe.FinalizeMetadata();
                defaultRecipeDefs[recipe.type] = recipe;
                // Research recipes are also listed in researchRecipes, in file order; trade
                // recipes go only to the display; any other category gets no display entry at all.
                if (recipe.category == RecipeCategory.Research)
                {
                    researchRecipes.Add(recipe.type);
                    AddToDisplayCategory(BuildCategoryType.Research, EntityId.FromRecipe(recipe.type));
                }
                else if (recipe.category == RecipeCategory.Trade)
                {
                    AddToDisplayCategory(BuildCategoryType.Trades, EntityId.FromRecipe(recipe.type));
                }
                else if (recipe.category == RecipeCategory.DefaultItem)
                {
                    // Production recipes are the ones the rules menu lists and buildings may be given;
                    // the items they make are the items the menus offer.
                    AddToDisplayCategory(BuildCategoryType.Recipe, EntityId.FromRecipe(recipe.type));
                    if (recipe.outputs != null)
                    {
                        foreach (KeyValuePair<ItemType, int> output in recipe.outputs.items)
                        {
                            List<EntityId> items;
                            EntityId item = EntityId.FromItem(output.Key);
                            // The Item category is the only one checked for duplicates: two
                            // recipes that both output the same item add it once, in the order it
                            // is first met.
                            if (!defaultDisplayCategories.TryGetValue(BuildCategoryType.Item, out items) || !items.Contains(item))
                            {
                                AddToDisplayCategory(BuildCategoryType.Item, item);
                            }
                        }
                    }
                }
            }
        }
        if (file.agentDefinitions != null)
        {
            foreach (AgentDefinition def in file.agentDefinitions)
            {
                if (def.cost == null) def.cost = new ItemList();
                defaultAgentDefs[def.type] = def;
                // Agents are keyed by item type but listed as ItemConveyor entities in the Worker
                // category.
                AddToDisplayCategory(BuildCategoryType.Worker, EntityId.FromItemConveyor(def.type));
            }
        }
        if (file.sellDefinitions != null)
        {
            foreach (HouseSellData sellData in file.sellDefinitions)
            {
                houseSellData[sellData.itemType] = sellData;
            }
        }
        if (file.naturalResourceDefinitions != null)
        {
            foreach (NaturalResourceDef def in file.naturalResourceDefinitions)
            {
                naturalResourceDefs[def.type] = def;
                // Placed by hand only in the world editor, whose build menu shows this category.
                AddToDisplayCategory(BuildCategoryType.Resources, EntityId.FromNaturalResource(def.type));
            }
        }
        if (file.cursorTools != null)
        {
            foreach (CursorTool tool in file.cursorTools)
            {
                AddToDisplayCategory(BuildCategoryType.Tools, EntityId.FromCursorTool(tool));
            }
        }
        // These maps keep the file's own value objects; for a repeated key, the later file value
        // wins.
        CopyInto(file.cursorToolCosts, defaultCursorToolCosts);
        CopyInto(file.farmingActionCosts, defaultFarmingActionCosts);
        CopyInto(file.upgradeLevels, defaultUpgradeLevels);
        CopyInto(file.filters, filterMembers);
        CopyInto(file.satisfactionCategories, satisfactionMaxHappiness);
        CopyInto(file.marketCategories, marketCategories);
        // Lists are appended in file order, while the two arrays that follow replace the empty
        // defaults wholesale.
        if (file.logicSelectableFilters != null) logicSelectableFilters.AddRange(file.logicSelectableFilters);
        if (file.happinessRewards != null) happinessRewards.AddRange(file.happinessRewards);
        if (file.slotCapacityPerBaseLevel != null) slotCapacityPerBaseLevel = file.slotCapacityPerBaseLevel;
        if (file.specialtyDoublingChancePerLevel != null) specialtyDoublingChancePerLevel = file.specialtyDoublingChancePerLevel;
        if (file.civicsResearch != null) civicsResearch.AddRange(file.civicsResearch);
        if (file.buildCategories != null) buildCategories.AddRange(file.buildCategories);
        // UnionWith drops repeated structure types.
        if (file.permanentlyDisabledStructures != null) permanentlyDisabledStructures.UnionWith(file.permanentlyDisabledStructures);
        if (file.logicMessageTypes != null)
        {
            // The file keys these by structure type, and they are rekeyed as structure EntityIds
            // so they match the ids used in the display categories.
            foreach (KeyValuePair<StructureType, List<LogicMessageType>> kvp in file.logicMessageTypes)
            {
                logicMessageTypes[EntityId.FromStructure(kvp.Key)] = kvp.Value;
            }
        }
        if (file.logicOutputFunctions != null)
        {
            foreach (KeyValuePair<StructureType, List<LogicOutputFunction>> kvp in file.logicOutputFunctions)
            {
                logicOutputFunctions[EntityId.FromStructure(kvp.Key)] = kvp.Value;
            }
        }

        // presets
        if (file.resourceGenDefinitions != null)
        {
            foreach (ResourceGenDef def in file.resourceGenDefinitions)
            {
                resourceGenDefs[def.itemType] = def;
            }
        }
        if (file.resourceConfigurations != null)
        {
            foreach (ResourceConfig config in file.resourceConfigurations)
            {
                // Each configuration is stored through GetCopy; list order matters because
                // ScenarioFromEntry indexes this list.
                resourceConfigurations.Add(config.GetCopy());
            }
        }
        if (file.biomes != null)
        {
            // Biomes from the file keep whatever ids they carry; only the generator stacks below
            // are numbered here.
            biomeTemplateCache.AddRange(file.biomes);
        }
        // The terrain generator's own stacks are the biome templates, after any the file lists.
        TerrainGenFunctionStack[] stacks = { TerrainGenFunctionLoader.GetStackPlainsAndRivers(), TerrainGenFunctionLoader.GetStackPlateausAndLakes(),
            TerrainGenFunctionLoader.GetStackMountainLakes(), TerrainGenFunctionLoader.GetStackMountainLakes2(), TerrainGenFunctionLoader.GetStackArchipelago(),
            TerrainGenFunctionLoader.GetStackVolcanicIslands(), TerrainGenFunctionLoader.GetStackSuperFlat() };
        foreach (TerrainGenFunctionStack stack in stacks)
        {
            // Each id is the list length at the moment of adding: with two file biomes, the seven
            // stacks get ids 2 through 8.
            biomeTemplateCache.Add(new Biome(stack) { id = biomeTemplateCache.Count });
        }
        // Null item lists are filled before LoadFromData reads them. Setting id after LoadFromData
        // makes the stored id equal the preset key, whatever LoadFromData sets.
        if (file.startConditions != null)
        {
            foreach (KeyValuePair<StartState, StartConditions> kvp in file.startConditions)
            {
                StartConditions read = kvp.Value;
                if (read.startingResources == null) read.startingResources = new ItemList();
                if (read.startingResearch == null) read.startingResearch = new ItemList();
                StartConditions conditions = new StartConditions((int)kvp.Key);
                conditions.LoadFromData(read);
                conditions.id = (int)kvp.Key;
                startConditions[(int)kvp.Key] = conditions;
            }
        }
        if (file.victoryConditions != null)
        {
            foreach (KeyValuePair<VictoryConditionsPreset, VictoryConditions> kvp in file.victoryConditions)
            {
                VictoryConditions conditions = new VictoryConditions((int)kvp.Key);
                conditions.LoadFromData(kvp.Value);
                conditions.id = (int)kvp.Key;
                victoryConditions[(int)kvp.Key] = conditions;
            }
        }
        if (file.ruleSets != null)
        {
            foreach (KeyValuePair<RuleSetPreset, RuleSet> kvp in file.ruleSets)
            {
                RuleSet ruleSet = new RuleSet((int)kvp.Key);
                ruleSet.LoadFromData(kvp.Value);
                ruleSet.id = (int)kvp.Key;
                ruleSets[(int)kvp.Key] = ruleSet;
            }
        }
        if (file.mapGenSettings != null)
        {
            foreach (KeyValuePair<MapGenSettingsPreset, MapGenSettings> kvp in file.mapGenSettings)
            {
                // The file's own object is stored and changed in place, not rebuilt the way the
                // other presets are.
                MapGenSettings settings = kvp.Value;
                settings.id = (int)kvp.Key;
                // Every preset offers every biome unless the file lists its own.
                if (settings.availableBiomes == null || settings.availableBiomes.Count == 0)
                {
                    // A new list holding the same Biome objects, which requires biomeTemplateCache
                    // to be complete before this point.
                    settings.availableBiomes = new List<Biome>(biomeTemplateCache);
                }
                // The index is used only when in range: with seven biomes, index 3 picks the
                // fourth and index 7 leaves primaryBiome null.
                if (settings.primaryBiome == null && settings.primaryBiomeIndex >= 0 && settings.primaryBiomeIndex < settings.availableBiomes.Count)
                {
                    settings.primaryBiome = settings.availableBiomes[settings.primaryBiomeIndex];
                }
                mapGenSettings[(int)kvp.Key] = settings;
            }
        }
        if (file.techLevelConditions != null) techLevelConditions.AddRange(file.techLevelConditions);
        if (file.housingLevelConditions != null) housingLevelConditions.AddRange(file.housingLevelConditions);
        // Built last, because ScenarioFromEntry checks mapGenSettings and indexes
        // resourceConfigurations, both filled above.
        if (file.scenarios != null)
        {
            foreach (GameDefinitionFile.ScenarioEntry entry in file.scenarios)
            {
                scenarios.Add(ScenarioFromEntry(entry));
            }
        }
    }

    /// <summary>
    /// Copies the text fields, then loads the presets named by the entry. Only the map generation
    /// preset is guarded by a key check; the start, rule set and victory presets are loaded whether
    /// or not the file defined them.
    /// </summary>
    Scenario ScenarioFromEntry(GameDefinitionFile.ScenarioEntry entry)
    {
        Scenario scenario = new Scenario();
        scenario.localizationKey = entry.localizationKey;
        scenario.description = entry.description;
        scenario.startState = entry.startState;
        if (mapGenSettings.ContainsKey((int)entry.mapGenSettings))
        {
            scenario.LoadMapGenSettingsPreset(entry.mapGenSettings);
        }
        scenario.LoadStartConditionsPreset(entry.startState);
        scenario.ruleSet = new RuleSet((int)entry.ruleSet);
        scenario.ruleSet.LoadPreset(entry.ruleSet);
        scenario.LoadVictoryConditionsPreset(entry.victoryConditions);
        // An index of -1, or one at or past the count, gives a fresh empty ResourceConfig instead
        // of a copy.
        if (entry.resourceConfig >= 0 && entry.resourceConfig < resourceConfigurations.Count)
        {
            scenario.resourceConfig = resourceConfigurations[entry.resourceConfig].GetCopy();
        }
        else
        {
            scenario.resourceConfig = new ResourceConfig();
        }
        return scenario;
    }

    /// <summary>
    /// A null source does nothing. Source keys overwrite matching target keys, and target keys
    /// missing from the source are kept.
    /// </summary>
    static void CopyInto<TKey, TValue>(Dictionary<TKey, TValue> source, Dictionary<TKey, TValue> target)
    {
        if (source == null)
        {
            return;
        }
        foreach (KeyValuePair<TKey, TValue> kvp in source)
        {
            target[kvp.Key] = kvp.Value;
        }
    }

    /// <summary>
    /// Lists are created on first use, and entries keep load order. Category None is dropped, and
    /// duplicates are not checked here.
    /// </summary>
    void AddToDisplayCategory(BuildCategoryType category, EntityId id)
    {
        if (category == BuildCategoryType.None)
        {
            return;
        }
        List<EntityId> ids;
        if (!defaultDisplayCategories.TryGetValue(category, out ids))
        {
            ids = new List<EntityId>();
            defaultDisplayCategories[category] = ids;
        }
        ids.Add(id);
    }

    //
    // Lookups
    //

    public ResourceGenDef DefaultResourceDef(ItemType t)
    {
        // Returns the type's default value when the item has no entry, since TryGetValue sets the
        // out value that way.
        ResourceGenDef def;
        resourceGenDefs.TryGetValue(t, out def);
        return def;
    }

    /// <summary>
    /// The default of a yes or no object property before any rule set.
    /// </summary>
    public bool DefaultEntityBool(EntityId entityId, CreateGameProperty property)
    {
        // Only two properties have defaults. PreserveDepleted is true only for a natural resource
        // that has a definition with autoReplant set; any other property is logged as an error and
        // answered false.
        if (property == CreateGameProperty.ObjectPropertyEnabled)
        {
            return IsEnabledDefault(entityId);
        }
        if (property == CreateGameProperty.ObjectPropertyPreserveDepleted)
        {
            NaturalResourceDef def;
            NaturalResource r;
            return entityId.TryAsNaturalResource(out r) && naturalResourceDefs.TryGetValue(r, out def) && def.autoReplant;
        }
        Debug.LogError("No default specified for property " + property + " of " + entityId);
        return false;
    }

    /// <summary>
    /// For a type with no definition, this creates a ScriptableStructureDef named after the enum
    /// value and caches it, so later calls for that type return the same object and the default map
    /// grows.
    /// </summary>
    public static ScriptableStructureDef GetStructureDefDefault(StructureType t)
    {
        ScriptableStructureDef def;
        if (!instance.defaultStructureDefs.TryGetValue(t, out def))
        {
            def = ScriptableObject.CreateInstance<ScriptableStructureDef>();
            def.type = t.ToString();
            instance.defaultStructureDefs[t] = def;
        }
        return def;
    }

    /// <summary>
    /// Whether the entity is on before any rule set: defined entities follow their definition,
    /// structures listed as permanently disabled are off, and everything else is on.
    /// </summary>
    public static bool IsEnabledDefault(EntityId entityId)
    {
        // Missing definitions are treated unevenly: buildings, structures, recipes and agents
        // without one count as off, natural resources without one count as on, and other entity
        // types are always on.
        Data data = instance;
        switch (entityId.type)
        {
            case EntityType.Building:
                BuildingDef bDef;
                return data.defaultBuildingDefs.TryGetValue(entityId.AsBuilding, out bDef) && bDef.enabled;
            case EntityType.Structure:
                StructureDef sDef;
                // The permanent-disable list is checked first, so it overrides a definition that
                // says enabled.
                return !IsPermanentlyDisabled(entityId.AsStructure) && data.defaultStructureDefinitions.TryGetValue(entityId.AsStructure, out sDef) && sDef.enabled;
            case EntityType.Recipe:
                Recipe recipe;
                return data.defaultRecipeDefs.TryGetValue(entityId.AsRecipe, out recipe) && recipe.enabled;
            case EntityType.ItemConveyor:
                AgentDefinition aDef;
                return data.defaultAgentDefs.TryGetValue(entityId.AsItemConveyor, out aDef) && aDef.enabled;
            case EntityType.NaturalResource:
                NaturalResourceDef nDef;
                return !data.naturalResourceDefs.TryGetValue(entityId.AsNaturalResource, out nDef) || nDef.enabled;
        }
        return true;
    }

    public static bool IsPermanentlyDisabled(StructureType t)
    {
        return instance.permanentlyDisabledStructures.Contains(t);
    }

    /// <summary>
    /// Research recipes follow the same recipe rule as above, so a recipe missing from the content
    /// is reported as disabled.
    /// </summary>
    public static bool IsResearchEnabled(RecipeType r)
    {
        return IsEnabledDefault(EntityId.FromRecipe(r));
    }

    /// <summary>
    /// The tools that reshape terrain.
    /// </summary>
    public static bool IsTerrainTool(CursorTool t)
    {
        switch (t)
        {
            case CursorTool.BlockUp:
            case CursorTool.BlockDown:
            case CursorTool.FlattenUp:
            case CursorTool.FlattenDown:
            case CursorTool.ModifyTerrainHeight:
            case CursorTool.QuantizeTerrain:
            case CursorTool.SmoothUp:
            case CursorTool.SmoothDown:
                return true;
        }
        return false;
    }

    public static bool IsCategorySuppliedByMarketType(ItemType category, BuildingType marketType)
    {
        List<ItemType> categories;
        // False when the market type has no category list.
        return instance.marketCategories.TryGetValue(marketType, out categories) && categories.Contains(category);
    }

    /// <summary>
    /// The chance a specialty building doubles its output at the base level; none without a
    /// specialty, and the last listed chance past the end of the list.
    /// </summary>
    public static float ProbabilityForDoublingSpecialty(TownSpecialty specialty, int baseLevel)
    {
        // Given chances {0.1, 0.2, 0.3}: level 1 gives 0.1, level 3 gives 0.3, level 5 clamps to
        // min(5,3)-1 = 2 and gives 0.3, and level 0 or below gives 0.
        float[] chances = instance.specialtyDoublingChancePerLevel;
        if (specialty == TownSpecialty.None || chances.Length == 0 || baseLevel <= 0)
        {
            return 0f;
        }
        return chances[Mathf.Min(baseLevel, chances.Length) - 1];
    }

    /// <summary>
    /// Happiness a house gains from a fully supplied satisfaction category: the first level's
    /// maximum.
    /// </summary>
    public static int ValueForSatisfyingCategory(ItemType category)
    {
        int[] maxHappiness;
        // Missing, null or empty arrays all give 0; only element 0 is ever read.
        if (instance.satisfactionMaxHappiness.TryGetValue(category, out maxHappiness) && maxHappiness != null && maxHappiness.Length > 0)
        {
            return maxHappiness[0];
        }
        return 0;
    }

    /// <summary>
    /// Wraps Enum.TryParse, so matching is case sensitive, numeric strings are accepted too, and
    /// result is the default value on failure.
    /// </summary>
    public static bool TryParse<T>(string text, out T result) where T : struct
    {
        return Enum.TryParse(text, out result);
    }

    /// <summary>
    /// A null list gives "null", an empty one gives "[]", and {1, 2} gives "[1, 2]"; a null element
    /// appends nothing between its separators.
    /// </summary>
    public static string PrintedList(IEnumerable list)
    {
        if (list == null)
        {
            return "null";
        }
        StringBuilder sb = new StringBuilder("[");
        bool first = true;
        foreach (object o in list)
        {
            if (!first)
            {
                sb.Append(", ");
            }
            sb.Append(o);
            first = false;
        }
        sb.Append("]");
        return sb.ToString();
    }
}
