/*
 * Keeps the running state of one game session as a scene singleton: player currencies and research
 * progress, population, house, base and happiness figures, hotbars, load phase, and a set of
 * static and constant feature switches read elsewhere. Earning and spending pass through
 * ModifyPlayerResource and the shared-inventory helpers, which only set isSharedInventoryStale;
 * Update then rebuilds sharedInventory from the buildings that use it plus the player's
 * currencies. New maps run ClearMap, terrain generation, ApplyStartConditions and ApplyAllRuleSets
 * before FinalizeCreatedMapAndBeginGame, and loaded saves reach OnLoadResultSaveFile; both paths
 * end in OnGameObjectsLoaded, with the static loadState marking each phase. ApplyRuleSet rewrites
 * Crafting's cached definitions from a rule set, and population, caps and happiness are recomputed
 * from BuildingManager and AgentManager whenever buildings, agents or research change.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Text;
using System.Linq;
using UnityEngine.Rendering;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System.Diagnostics;

/// <summary>
/// Phase of map setup, stored in the static GameManager.loadState. ClearMap moves it to Clearing
/// and back to None, the map creation paths and LoadDefault set LoadingMap,
/// FinalizeCreatedMapAndBeginGame sets PostProcessingMap, and OnGameObjectsLoaded sets Loaded.
/// isLoading is true only in LoadingMap, and that is what suppresses achievement stats and many
/// tutorial callbacks while a map is being rebuilt.
/// </summary>
public enum LoadState
{
    None = 0,
    Clearing = 1,
    LoadingMap = 2,
    PostProcessingMap = 3,
    Loaded = 4,
}

/// <summary>
/// Every static helper here dereferences instance, so they may only run after Awake. Awake also
/// disables the component, which keeps Update from running until other code sets enabled back to
/// true.
/// </summary>
public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake and not cleared here; if a second GameManager wakes, it replaces the first
    /// as the target of Instance and of every static method.
    /// </summary>
    static GameManager instance;
    public static GameManager Instance { get { return instance; } }
    static BlockManager bm { get { return BlockManager.Instance; } }

    /// <summary>
    /// Both flags read through ruleSet, so replacing or re-presetting ruleSet changes them at once.
    /// creativeMode turns the affordability checks to true, makes SpendRecipe and the targeted
    /// SpendCurrencyFromList overload do nothing, skips RefundUpgrades, and makes
    /// MaxForBuildingType return -1.
    /// </summary>
    public bool creativeMode { get { return ruleSet.creativeMode; } }
    public bool infiniteMarkets { get { return ruleSet.infiniteMarkets; } }

    /// <summary>
    /// Backing field for gameState. Writing it directly skips the setter's side effects: no
    /// Menu.SetInGameState call and no reset of snapshotCountdown.
    /// </summary>
    public GameState _gameState;
    public bool useLogs;
    public ParticleSystem cloudParticles;

    /// <summary>
    /// Highest base upgrade level plus one across all bases, as written by CalcPopulationMetadata
    /// through CurrentMaxBaseLevel; 0 when there is no base. CalcPopulationMax discards base
    /// capacity once this reaches 10.
    /// </summary>
    public int baseLevel;
    
    /// <summary>
    /// Lodge cap from MaxForBuildingType: 0 while no completed base exists and -1 in creative mode,
    /// where no cap applies. houseCurrent counts completed lodges for comparison.
    /// </summary>
    public int houseMax;
    public int houseCurrent;

    /// <summary>
    /// populationMax sums base and lodge capacities; populationCurrent sums the population size of
    /// agents, rail carts and workers assigned to buildings. CanPlayerAfford treats a
    /// UtilityPopulationSize cost as needing room between the two.
    /// </summary>
    public int populationMax;
    public int populationCurrent;

    /// <summary>
    /// baseMax is the number of bases allowed, -1 when uncapped. baseCurrent is the size of the
    /// Base building set itself, not NumPlayerCompletedBuildingsOfType as CalcHouseMax uses.
    /// </summary>
    public int baseMax;
    public int baseCurrent;
    
    /// <summary>
    /// Workers assigned to buildings that are neither inactive nor locked; CalculatePopulation adds
    /// it into populationCurrent.
    /// </summary>
    public int buildingPopulation;
    /// <summary>
    /// happinessProvided and maxHappiness are sums over BuildingManager.cachedHouses of each
    /// house's current and maximum happiness, recomputed by CalcHappinessMetadata. A happiness cost
    /// in a recipe is checked against happinessProvided.
    /// </summary>
    public int happinessProvided;
    public int maxHappiness;
    /// <summary>
    /// Set by CalculateHappinessModifier to one more than the current reward range's exclusive
    /// maximum, or 0 once past the last range.
    /// </summary>
    public int nextHappinessTarget;

    public int happinessLevel;    
    /// <summary>
    /// Production bonus of the reward range that happinessProvided falls in, copied from
    /// Data.happinessRewards by CalculateHappinessModifier.
    /// </summary>
    public float happinessProductionModifier;
    public bool worldEditingMode;
    public bool ignoreResearchRequirements;
    /// <summary>
    /// ResetToDefault copies BlockManager's current randomSeed here before it stores the game state
    /// and clears the map.
    /// </summary>
    public int specifiedRandomSeed;
    public const int defaultLaunchSeed = 1233434030;
    public bool hasAchievedVictory;
    /// <summary>
    /// File identifiers tied to the loaded map; ClearGameState empties the list and
    /// OnGameObjectsLoaded requests file info for each one when the platform is a PlatformSteam.
    /// </summary>
    public List<string> associatedFileIds = new List<string>();

    /// <summary>
    /// 0 outside campaigns. A positive value makes ResetToDefault reload that campaign instead of
    /// regenerating, makes DeclareVictory record the campaign as complete, and hides the world
    /// editor unless creative mode is on.
    /// </summary>
    public int campaignNum;

    /// <summary>
    /// currentHotbarIndex is handed to hotbarPanel.LoadConfigIndex when a map finishes loading.
    /// </summary>
    public int currentHotbarIndex;
    public int globalHotbarIndex;
    
    /// <summary>
    /// numTechLevelsGained indexes Data.techLevelConditions for the next milestone and
    /// BuildingDef.maxCountPerTechLevel for caps; numPopulationLevelsGained indexes
    /// maxCountPerHappinessLevel for the lodge cap. Both are seeded from startConditions and rise
    /// by one in UpgradeTechLevel and UpgradeHousingLevel.
    /// </summary>
    public int numTechLevelsGained;
    public int numPopulationLevelsGained;
    
    /// <summary>
    /// Item types that the current tech milestone, tutorial or victory conditions watch, rebuilt by
    /// CacheMonitoredItems. Production and sale counts are tallied for every item, but only
    /// monitored ones trigger condition refreshes. It is marked NonSerialized and FinalizeEnterGame
    /// recaches it when a map is entered.
    /// </summary>
    [NonSerialized]
    public HashSet<ItemType> monitoredItems;
    
    public MapGenSettings mapGenSettings;
    public StartConditions startConditions;
    public VictoryConditions victoryConditions;
    public RuleSet ruleSet;
    
    public Crafting crafting;

    public bool hasSpawnedRailCart;
    
    /// <summary>
    /// Static switches are shared process-wide and ClearGameState does not touch them, so any value
    /// set during one game carries into the next map.
    /// </summary>
    public static bool useConstructionPits = false;
    public static bool addGoldCostToCrafting = false;
    public static bool allowWaterPower = false;
    
    /// <summary>
    /// Const switches are fixed at compile time and inlined into every reader, so changing one
    /// takes a rebuild rather than a runtime assignment.
    /// </summary>
    public const bool useMarketRebalance = true;
    public static bool allowFilterOverflow = true;
    public const bool enableBuildTemples = true;

    /*
     * KEEP v0.6.5 CHANGES
     */

    public static bool disableEarlyResearch = true;
    public static bool useSimpleWater = true;
    public static bool enableOmniPipes = true;
    public static int maxPipeDirs = 6;
    public static bool allowBuildingWithoutPopulation = true;
    public static bool allowCampaign = true;
    public static bool ignoreItemHouseLevels = true;
    
    /*
     * V0.7.0 CHANGES
     */

    public static bool showButtonAlerts = false;
    public static bool allowAirships = true;
    public static bool allowBasesToJoinMarkets = true;
    public static bool allowSoloHouseBonuses = true;

    /*
     * V0.7.1 CHANGES
     */
    
    public static bool specialtyDoublesOutput = false;
    public const bool allowCropPlantingAnywhere = true;
    public const bool allowTreePlantingAnywhere = true;
    public static bool useMaxBaseLevelForHouseCapacity = true;
    public const bool excludeTreesFromResourceZones = true;
    public const bool areTemplesLocked = false;
    public const bool areBoostsAdditive = true;
    public static bool disableAdvancedSim = false;
    public static int maxBlockY = 128;
    public static float maxWorldY = 1000;
    public static float minWorldY = -1000;
    public const bool useImprovedTrainDropoffLogic = true;

    /// <summary>
    /// Raised when finished research is added to obsoleteResearchList, by ModifyPlayerResearch or
    /// OnCompletedResearch; RemoveObsoleteResearch lowers it after unassigning those research
    /// recipes from schools. Being static, it is not reset by ClearGameState.
    /// </summary>
    public static bool IsObsoleteResearchFlagged = false;
    /// <summary>
    /// Knowledge items whose research is complete; IsObsoleteResearch matches recipe outputs
    /// against it. It is a List, so the same item can be added more than once.
    /// </summary>
    [NonSerialized]
    public List<ItemType> obsoleteResearchList;

    /*
     * v0.7.2 CHANGES
     */
    public const bool useSlotsForManaBoosters = true;
    public static bool allowPasteAppending = false;
    public const bool useCivicsForHouseMax = true;
    public const bool useHappinessForHouseMax = true;
    public const bool useHouseMaxResearchForHouseMax = false;
    public static bool useFilterSellable = true;

    /*
     * v0.8.0 CHANGES
     */
    public static bool allowHouseLeveling = true;
    public static bool allowBaseLeveling = false;
    public static bool allowTownLinkToBuildings = true;
    public static bool useResearchPoints = true;

    /*
     * v0.8.1 CHANGES
     */
    public const bool useNewConnectors = true;
  
    public const bool useLevelQuests = false;

    /*
     * v 0.8.2 CHANGES
     */
    public const bool showWelcomeNotifications = false;

    /*
     * v0.8.3 CHANGES
     */
    public const bool allowMultiCommands = true;
    public const bool alwaysUsePrimaryTargeting = false;
    public const bool permanentlyDisableContextControls = true;

    /*
     * v0.8.4 CHANGES
     */
    public const bool autoSelectEntireTrains = false;

    /*
     * v0.8.5 CHANGES
     */
    public const bool allowMultipleBases = true;

    /*
     * ONGOING CHANGES
     */
    public ItemList _playerInventory;
    /// <summary>
    /// researchInventory holds progress counts per research item, compared against
    /// Research.MaxCountForResearchType; it also collects Star when Star is earned.
    /// itemProductionCounts and itemSaleCounts are running tallies fed by AddProductionCount and
    /// AddSellCount.
    /// </summary>
    public ItemList researchInventory;
    public ItemList itemProductionCounts;
    public ItemList itemSaleCounts;
    /// <summary>
    /// Derived view, rebuilt wholesale by RecalcSharedInventory from the item slots of every
    /// building that uses the shared inventory, plus the player's currencies. Direct edits are lost
    /// on the next rebuild; set isSharedInventoryStale instead.
    /// </summary>
    public ItemList sharedInventory;
    public List<ItemType> researchPurchased;
    /// <summary>
    /// Completion levels per research item, seeded from startConditions.startingResearch; its count
    /// is passed as the level to OnCompletedResearch by CompleteResearch.
    /// </summary>
    public ItemList researchCompleted;
    /// <summary>
    /// Scratch list reused by AddToShared(ItemType, int); each call clears it, so its contents are
    /// only valid until the next such call.
    /// </summary>
    public ItemList refundItemList;
    
    /// <summary>
    /// Created with the parameterless System.Random constructor, so its sequence differs from run
    /// to run and does not follow the map seed.
    /// </summary>
    public System.Random rng;

    public Transform terrainParent;
    public Transform nodeParent;
    public Transform itemSourceParent;
    public Transform structureParent;

    //Save
    public float mapCreateVersion;
    public float lastSavedVersion;
    public bool allowTerrainPurchases;
    /// <summary>
    /// Recipe whose cost the base level panel tracks; when a player resource that is one of its
    /// unique inputs changes, ModifyPlayerResource refreshes that panel. LoadDisplayRecipe sets it
    /// to null.
    /// </summary>
    public Recipe recipeToDisplay;

    [NonSerialized]
    public TutorialManager tutorialManager;
    public Data data;
    /// <summary>
    /// Static, so static helpers such as ClearMap, isLoading and CanEarnAchievements read and write
    /// it without going through instance.
    /// </summary>
    public static LoadState loadState;
    public bool isMapDisplayed;
    public EconomyTracker economyTracker;

    /// <summary>
    /// Dirty flag set by every inventory mutation here; Update calls RecalcSharedInventory on the
    /// next frame it is set, so many changes in one frame cost a single rebuild. Code that needs
    /// the totals at once calls RecalcSharedInventory itself.
    /// </summary>
    public bool isSharedInventoryStale;
    public bool isHappinessStale;
    public float debugDuration;

    /// <summary>
    /// Invoked with the research item whenever research progress is added or completed; the
    /// null-conditional invoke makes an empty delegate harmless.
    /// </summary>
    public OnResearchChanged onResearchChangedDelegate;
    public delegate void OnResearchChanged(ItemType researchItem);
    
    public OnOmniExpChanged onOmniExpChangedDelegate;
    public delegate void OnOmniExpChanged();
    
    /// <summary>
    /// Where the current map came from. OnLoadResultSaveFile stores the resolved source here, and
    /// it steers save prompts, the last-played record in PlayerPrefs, and the entry path taken in
    /// OnGameObjectsLoaded.
    /// </summary>
    public FileSource currentFileSource;
    public string currentFileName;
    public FileType currentFileType;
    public string primaryAssociatedFileId;
    public bool isRestoredFromAutosave;
    /// <summary>
    /// Counts down in menu time, so it runs while the game is paused; when it crosses zero,
    /// tutorialManager.AssessState runs once. FinalizeEnterGame sets it to 2 and ClearMap sets it
    /// to 0.
    /// </summary>
    public float tutorialAssessCountdown;
    public string loadErrorMessage;
    /// <summary>
    /// Set by every unpaused Update and on building, upgrade and victory events;
    /// ShouldPromptForSave reads it.
    /// </summary>
    public bool isSaveFileStale;
    
    public List<ItemType> inventoryHotbarItems;
    
    public List<HotbarConfigRecord> hotbarConfigRecords;
    public List<HotbarConfigRecord> globalHotbarConfigRecords;

    /// <summary>
    /// Entities queued for PostProcessDeletion, which calls ProcessSelectionClear on each and
    /// empties the queue.
    /// </summary>
    public List<WorldEntity> removedEntityQueue = new List<WorldEntity>();

    /// <summary>
    /// Starts at 0, so the first Update recalculates happiness immediately; after each
    /// recalculation it is reset to 1.
    /// </summary>
    float happinessCooldown;
    /// <summary>
    /// Game time until the next economy snapshot. The gameState setter zeroes it, so the first
    /// in-game frame after a state change takes a snapshot.
    /// </summary>
    public float snapshotCountdown;
    public HashSet<GridPos> tempReusablePositionSet;

    /// <summary>
    /// isAnyItemPaused mirrors whether pausedItemList is non-empty, letting
    /// HasPausedResourcesForRecipe return early without scanning inputs.
    /// </summary>
    public bool isAnyItemPaused;
    public HashSet<ItemType> pausedItemList;

    bool hasLoadedGameMap;

    /// <summary>
    /// Runs before any map exists: builds every container empty, gives the settings objects their 0
    /// presets, constructs Crafting and EconomyTracker after item prefabs load, and creates four
    /// named root objects. tutorialManager stays null until ApplyStartConditions or a
    /// PostProcessLoaded method creates one, which is why some callers use ?. on it.
    /// </summary>
    void Awake()
    {
        UnityEngine.Debug.Log("Game Manager Awake");
        currentFileName = null;
        instance = this;
        rng = new System.Random();
        refundItemList = new ItemList();

        // Turns Update off; the per-frame work resumes only once other code enables this
        // component.
        enabled = false;
        monitoredItems = new HashSet<ItemType>();
        hotbarConfigRecords = new List<HotbarConfigRecord>();
        globalHotbarConfigRecords = new List<HotbarConfigRecord>();
        inventoryHotbarItems = new List<ItemType>();
        tempReusablePositionSet = new HashSet<GridPos>();
        pausedItemList = GameUtility.ItemHashSet();

        data = new Data();

        // A debug switch can waive research requirements, which also makes everythingUnlocked
        // true.
        if (DebugCommands.noRes)
        {
            ignoreResearchRequirements = true;
        }

        sharedInventory = new ItemList();

        PrefabManager.Instance.LoadItemPrefabs();
        crafting = new Crafting();
        economyTracker = new EconomyTracker();

        mapGenSettings = new MapGenSettings(0);
        mapGenSettings.debugLabel = "GM MapGenSettings";
            
        startConditions = new StartConditions(0);
        victoryConditions = new VictoryConditions(0);
        ruleSet = new RuleSet(0);

        _playerInventory = new ItemList();
        researchInventory = new ItemList();
        itemProductionCounts = new ItemList();
        itemSaleCounts = new ItemList();
        // One temp variable is reused for each of the four root GameObjects; only their transforms
        // are kept in fields.
        GameObject temp = new GameObject();
        temp.name = "Terrain";
        terrainParent = temp.transform;

        temp = new GameObject();
        temp.name = "Navigation Nodes";
        nodeParent = temp.transform;

        temp = new GameObject();
        temp.name = "Item Sources";
        itemSourceParent = temp.transform;

        temp = new GameObject();
        temp.name = "Structures";
        structureParent = temp.transform;
        // Moves the Structures root to sibling index 10 among the scene's root objects.
        structureParent.SetSiblingIndex(10);

        researchPurchased = new List<ItemType>();
        researchCompleted = new ItemList();
        obsoleteResearchList = new List<ItemType>();
    }

    /// <summary>
    /// Per-frame order: rebuild the shared inventory if dirty, tick the tutorial countdown in menu
    /// time, recalculate happiness on a game-time cooldown, then stop if paused. Only unpaused
    /// frames mark the save stale and, while in game, advance economy snapshots.
    /// </summary>
    void Update()
    {
        if (isSharedInventoryStale)
        {
            RecalcSharedInventory();
        }

        // Runs before the pause check, so the tutorial reassessment still fires while the game is
        // paused.
        if (tutorialAssessCountdown > 0)
        {
            tutorialAssessCountdown -= TimeManager.deltaMenuTime;
            if (tutorialAssessCountdown <= 0)
            {
                tutorialManager.AssessState();                
            }
        }
        
        if (happinessCooldown > 0)
        {
            happinessCooldown -= TimeManager.deltaGameTime;
        }

        // Kept apart from the decrement so the starting value of 0 triggers a recalculation on the
        // first frame. Resetting to 1 means the next one waits until deltaGameTime has summed to
        // 1; at 0.25 per frame, that is four frames later.
        if (happinessCooldown <= 0)
        {
            CalcHappinessMetadata();
            happinessCooldown = 1;
        }

        if (TimeManager.isPaused)
        {
            return;
        }

        // Any unpaused frame counts as a change worth saving.
        isSaveFileStale = true;

        if (gameState == GameState.InGame)
        {           
            snapshotCountdown -= TimeManager.deltaGameTime;
            if (snapshotCountdown <= 0)
            {
                // Adding the interval instead of assigning it keeps the cadence when a frame
                // overshoots: with an interval of 10 and a countdown of -0.3, the next snapshot is
                // 9.7 away.
                snapshotCountdown += EconomyTracker.SnapshotInterval;
                EconomyTracker.Instance.TakeSnapshotAndAdvance();
                if (Menu.Instance.productionChartPanel.IsVisible())
                {
                    Menu.Instance.productionChartPanel.UpdateProductionDisplay();
                }
            }
        }
    }

    /// <summary>
    /// Setting the state also tells Menu and zeroes snapshotCountdown; reading has no side effects.
    /// </summary>
    public GameState gameState
    {
        get
        {
            return _gameState;
        }
        set
        {
            _gameState = value;
            Menu.Instance.SetInGameState(value);
            snapshotCountdown = 0;
        }        
    }
    
    // when coins are spent to build a building. which done from the approved inventory (not physical shared or items in a building.)
    public void EarnCurrencyFromList(ItemList costList)
    {
        // Only positive currency entries are credited; other item types and non-positive counts
        // are skipped. Target 0 means ModifyPlayerResource does not log the earning with
        // EconomyTracker.
        foreach (KeyValuePair<ItemType, int> entry in costList.items)
        {
            if (Item.IsCurrency(entry.Key) && entry.Value > 0)
            {
                ModifyPlayerResource(0, entry.Key, entry.Value);
                isSharedInventoryStale = true;
            }
        }
    }
    
    /// <summary>
    /// Deducts the positive currency entries from the player inventory with target 0, so nothing is
    /// logged to EconomyTracker. This overload does not check creativeMode; SpendRecipe returns
    /// earlier in creative mode before reaching SubtractFromShared, which calls this one.
    /// </summary>
    public void SpendCurrencyFromList(ItemList costList)
    {
        foreach (KeyValuePair<ItemType, int> entry in costList.items)
        {
            if (Item.IsCurrency(entry.Key) && entry.Value > 0)
            {
                ModifyPlayerResource(0, entry.Key, -entry.Value);
                isSharedInventoryStale = true;                
            }
        }
    }

    /// <summary>
    /// Returns without spending in creative mode. target is passed on so that, when positive,
    /// ModifyPlayerResource logs the spending against it in EconomyTracker.
    /// </summary>
    public void SpendCurrencyFromList(int target, List<ItemCount> costList)
    {
        if (Instance.creativeMode)
        {
            return;
        }

        foreach (ItemCount itemCount in costList)
        {
            if (Item.IsCurrency(itemCount.itemType) && itemCount.count > 0)
            {
                ModifyPlayerResource(target, itemCount.itemType, -itemCount.count);
                isSharedInventoryStale = true;
            }
        }
    }

    /// <summary>
    /// Adds into result, without clearing it, what the building's upgrades cost, and does nothing
    /// for buildings without upgrades or in creative mode. For each upgrade recipe at level n,
    /// tiered costs from Crafting.upgradeLevels are summed for tiers 0 to n-1; recipes without a
    /// tier table add their base recipe inputs n times.
    /// </summary>
    public void RefundUpgrades(Building b, ItemList result)
    {
        if (b.upgradeList == null)
        {
            return;
        }

        if (Instance.creativeMode)
        {
            return;
        }

        foreach (KeyValuePair<RecipeType, int> entry in b.upgradeList)
        {
            RecipeType rt = entry.Key;

            if (Crafting.upgradeLevels.TryGetValue(rt, out List<ItemList> invList))
            {
                // Levels beyond the tier table are skipped: a level of 3 against a table of 2
                // entries refunds entries 0 and 1 only.
                for (int i = 0; i < entry.Value; ++i)
                {
                    if (i < invList.Count)
                    {
                        result.AddList(invList[i]);
                    }
                }
            }
            else
            {
                // An upgrade recipe missing from both tables is logged and contributes nothing to
                // the refund.
                Recipe recipe = Crafting.GetRecipe(entry.Key);
                if (recipe == null)
                {                    
                    UnityEngine.Debug.LogWarning("Could not find base recipe " + entry.Key);
                    continue;
                }

                for (int i = 0; i < entry.Value; ++i)
                {
                    result.AddList(recipe.inputs);
                }
            }
        }
    }
    
    /// <summary>
    /// Single-item form of the list overload, built in refundItemList.
    /// </summary>
    public void AddToShared(ItemType t, int cost)
    {
        refundItemList.Clear();
        refundItemList.AddItem(t, cost);
        AddToShared(refundItemList);
    }

    /// <summary>
    /// Currencies are credited to the player through EarnCurrencyFromList; every other physical
    /// item goes into one base found by BuildingManager.TryGetAnyBase, bypassing its slot limits.
    /// Filters, utilities, research and upgrades are dropped. With no base the physical entries are
    /// not stored anywhere, though the shared inventory is still marked stale.
    /// </summary>
    public void AddToShared(ItemList costList)
    {
        EarnCurrencyFromList(costList);

        // Tracks whether any physical item was in the list, so the base is notified once rather
        // than per item.
        bool hasAddedPhysical = false;
        Base b;
        BuildingManager.TryGetAnyBase(out b);

        foreach (KeyValuePair<ItemType, int> entry in costList.items)
        {
            ItemType t = entry.Key;
            // Currency was already credited above; the other excluded kinds are not stored in the
            // base by this method.
            if (Item.IsCurrency(t) || Item.IsFilter(t) || Item.IsUtility(t) || Item.IsResearch(t) || Item.IsUpgrade(t))
            {
                continue;
            }
            
            // except for currency and research, refunds go to base, if there is one
            if (b != null)
            {
                b.inventory.AddItemNoLimits(t, entry.Value);
            }

            hasAddedPhysical = true;
        }

        if (hasAddedPhysical)
        {
            if (b != null)
            {
                b.OnInventoryChanged(InventoryChangeMode.Add);
            }

            isSharedInventoryStale = true;
        }
    }
    
    /// <summary>
    /// Currencies are deducted from the player; all other entries except UtilityPopulationSize are
    /// pulled from shared-inventory buildings in dictionary iteration order until each need is met.
    /// Shortfalls are left unremoved without an error. Example: needing 10 planks with 4 in the
    /// first building and 8 in the second takes 4 and then 6.
    /// </summary>
    public void SubtractFromShared(ItemList costList)
    {        
        SpendCurrencyFromList(costList);

        // removals is the remaining need per item; removedList holds what the current building
        // gave up.
        ItemList removals = new ItemList();
        List<ItemCount> removedList = new List<ItemCount>();
        bool foundNonCurrency = false;

        foreach (KeyValuePair<ItemType, int> entry in costList.items)
        {
            // Population size is a capacity rather than a stored item, so it is never searched for
            // in buildings.
            if (Item.IsCurrency(entry.Key) || entry.Key == ItemType.UtilityPopulationSize)
            {
                continue;
            }

            foundNonCurrency = true;
            removals.AddItem(entry.Key, entry.Value);
        }

        // A currency-only cost needs no building scan.
        if (!foundNonCurrency)
        {
            return;
        }

        List<Building> pullList = new List<Building>();
            
        // check each building and their storages to find items to take
        foreach (KeyValuePair<BuildingType, HashSet<Building>> entry in BuildingManager.Instance.buildings.dictionary)
        {
            foreach (Building storageBuilding in entry.Value)
            {
                if (!storageBuilding.inventory.usesSharedInventory)
                {
                    continue;
                }

                // iterate over needed resources
                foreach (KeyValuePair<ItemType, int> insufficientEntry in removals.items)
                {
                    // Needs already met by earlier buildings stay in the list with a count of 0
                    // and are skipped here.
                    if (insufficientEntry.Value == 0)
                    {
                        continue;
                    }

                    // available amount can be left at 0 if the needed resource isnt found
                    int count = Mathf.Min(insufficientEntry.Value, storageBuilding.inventory.Count(insufficientEntry.Key)); 
                
                    if (count > 0)
                    {
                        // actually remove the item
                        storageBuilding.inventory.RemoveItem(insufficientEntry.Key, count);
                        removedList.Add(new ItemCount(insufficientEntry.Key, count));
                    }
                }

                // reduce liability by removed amount
                if (removedList.Count > 0)
                {
                    // The need is reduced after the loop over removals.items, so that collection
                    // is not changed while it is being enumerated.
                    foreach (ItemCount ic in removedList)
                    {
                        removals.RemoveItem(ic.itemType, ic.count);
                    }

                    removedList.Clear();

                    if (!pullList.Contains(storageBuilding))
                    {
                        pullList.Add(storageBuilding);
                    }
                }
            }
        }
        
        // Each building that gave up items is notified once, after all removals are done.
        foreach (Building b in pullList)
        {
            b.OnInventoryChanged(InventoryChangeMode.Remove);
        }

        isSharedInventoryStale = true;
    }

    /// <summary>
    /// Rebuilds sharedInventory from scratch, then fans the change out to the tutorial, unlock
    /// flags, base alert states, inventory panels, cursor and condition displays. During a tutorial
    /// the old totals are stored first and compared afterwards so the tutorial can see what
    /// changed.
    /// </summary>
    public void RecalcSharedInventory()
    {
        bool tutorialRunning = TutorialManager.IsRunningTutorial;
        if(tutorialRunning)
        {
            TutorialManager.Instance.StoreSharedInventory();
        }

        sharedInventory.Clear();

        foreach (KeyValuePair<BuildingType, HashSet<Building>> entry in BuildingManager.Instance.buildings.dictionary)
        {
            foreach (Building b in entry.Value)
            {
                if (!b.inventory.usesSharedInventory)
                {
                    continue;
                }

                // Contents are read from slotInventory item slots, while the opt-in flag is read
                // from inventory; empty slots are skipped.
                foreach (ItemSlot itemSlot in b.slotInventory.itemSlotList.itemSlots)
                {
                    if (itemSlot.itemCount > 0)
                    {
                        sharedInventory.AddItem(itemSlot.filledItemType, itemSlot.itemCount);
                    }
                }
            }
        }

        // Currencies live only in the player inventory, so each type in Crafting.currencies is
        // added on top of the building totals.
        foreach (ItemType t in Crafting.currencies)
        {
            sharedInventory.AddItem(t, _playerInventory.Count(t));
        }

        // Cleared before the notifications below, so a handler that marks the inventory stale
        // again causes another rebuild on the next frame instead of being lost.
        isSharedInventoryStale = false;

        // The tutorial callback is skipped while loadState is LoadingMap.
        if (!isLoading)
        {
            tutorialManager.OnSharedInventoryChanged();
        }

        UnlockManager.AssessOverrideAvailabilityFlags();
        
        if (BuildingManager.TryGetBuildingsOfType(BuildingType.Base, out HashSet<Building> bases))
        {
            foreach (Building b in bases)
            {
                b.CalcEntityAlertState();
            }            
        }
        
        Menu.Instance.playerInventoryPanel.isStale = true;
        Menu.Instance.contextInventoryPanel.isStale = true;
        Menu.Instance.backgroundStatusPanel.isStale = true;
        Menu.Instance.OnMainInventoryChanged();
        CustomCursor.Instance.forceTargetRefresh = true;
        Menu.OnConditionStateChanged();
        if (tutorialRunning)
        {
            TutorialManager.Instance.CalcSharedInventoryChanges();
        }

        TestForVictory();
    }

    /// <summary>
    /// Tallies every production. Tutorial, condition display and victory checks fire only for
    /// monitored items, so unwatched items cost just the tally.
    /// </summary>
    public void AddProductionCount(ItemType type, int count)
    {
        itemProductionCounts.AddItem(type, count);
        if (monitoredItems.Contains(type))
        {
            TutorialManager.Instance.OnProduced(type);
            Menu.OnConditionStateChanged();
            TestForVictory();
        }
    }
    
    /// <summary>
    /// Same pattern as AddProductionCount, for sales.
    /// </summary>
    public void AddSellCount(ItemType type, int count)
    {
        itemSaleCounts.AddItem(type, count);
        if (monitoredItems.Contains(type))
        {
            TutorialManager.Instance.OnSoldItem();
            Menu.OnConditionStateChanged();
            TestForVictory();
        }
    }
    
    /// <summary>
    /// Marks research complete directly, without passing through researchInventory progress, and
    /// reports the current researchCompleted count as the level.
    /// </summary>
    public void CompleteResearch(ItemType knowledgeType)
    {
        Research.SetCompleted(knowledgeType);
        OnCompletedResearch(knowledgeType, researchCompleted.Count(knowledgeType));
        Menu.Instance.OnResearchAdded();
        onResearchChangedDelegate?.Invoke(knowledgeType);
    }

    /// <summary>
    /// Adds research progress. Infinite research is clamped to the room left below its maximum;
    /// finite research is added one point at a time until it completes. Counts of zero or less add
    /// nothing, so research cannot be taken away through this path.
    /// </summary>
    public void ModifyPlayerResearch(int target, ItemType type, int count, out bool didComplete)
    {
        didComplete = false;
        
        if (Item.IsInfiniteResearch(type))
        {
            // Example: maximum 10, current 7 and count 5 give roomLeft 3 and amountToAdd 3,
            // reaching 10 and completing; a full track gives roomLeft 0 and nothing happens.
            int roomLeft = Research.MaxCountForResearchType(type) - researchInventory.Count(type);
            int amountToAdd = Mathf.Min(count, roomLeft);
            
            if (amountToAdd > 0)
            {
                researchInventory.AddItem(type, amountToAdd);
                if (researchInventory.Count(type) >= Research.MaxCountForResearchType(type))
                {
                    Research.SetCompleted(type);
                    OnCompletedResearch(type, researchCompleted.Count(type)); //technically +1
                    didComplete = true;
                }

                Menu.Instance.OnResearchAdded();
                onResearchChangedDelegate?.Invoke(type);
            }
        }
        else if(Item.IsResearch(type))
        {            
            bool didIncrement = false;
            // Stops as soon as the research completes, so surplus points are discarded instead of
            // spilling past the maximum.
            for(; count > 0 && !Research.IsCompleted(type); count--)
            {
                didIncrement = true;
                
                researchInventory.AddItem(type, 1);
                if (researchInventory.Count(type) >= Research.MaxCountForResearchType(type))
                {
                    Research.SetCompleted(type);
                    OnCompletedResearch(type, 1);
                    didComplete = true;
                }
            }

            if (didIncrement)
            {
                Menu.Instance.OnResearchAdded();
                onResearchChangedDelegate?.Invoke(type);
            }
            else if(Research.IsCompleted(type))
            {
                UnityEngine.Debug.LogWarning("Tried to increment obsolete research!");
                obsoleteResearchList.Add(type);
                IsObsoleteResearchFlagged = true;
            }
        }
    }

    /// <summary>
    /// Central entry point for changing the player's own stock: research goes to
    /// ModifyPlayerResearch, gains are added and, for currencies, fire stats, production counts,
    /// victory and tutorial checks, and losses are removed. Every non-zero call marks the shared
    /// inventory stale. A positive target tags currency changes in EconomyTracker.
    /// </summary>
    public void ModifyPlayerResource(int target, ItemType type, int count)
    {
        if (count == 0)
        {
            return;
        }
            
        // Research is routed before the sign checks, so negative research counts reach
        // ModifyPlayerResearch and change nothing.
        if (Item.IsResearch(type))
        {
            ModifyPlayerResearch(target, type, count, out bool ignore);
            return;
        }
        
        // Earned Star is tallied in researchInventory as well as in the player inventory below.
        if (type == ItemType.Star && count > 0)
            researchInventory.AddItem(type, count);
        
        if (count > 0)
        {
            _playerInventory.AddItem(type, count);
            // Any gain may satisfy an external recipe input, so BuildingManager rechecks after
            // each addition.
            BuildingManager.Instance.CheckForExternalRecipeActivation();
            if (Item.IsCurrency(type))
            {
                if (CanEarnAchievements())
                {
                    if (type == ItemType.Gold)
                        Platform.Instance.AddStat(StatType.YellowCoinsEarned, count);
                    else if (type == ItemType.RedCoin)
                        Platform.Instance.AddStat(StatType.RedCoinsEarned, count);
                    else if (type == ItemType.BlueCoin)
                        Platform.Instance.AddStat(StatType.BlueCoinsEarned, count);
                    else if (type == ItemType.PurpleCoin)
                        Platform.Instance.AddStat(StatType.PurpleCoinsEarned, count);
                }

                AddProductionCount(type, count);
                // Victory is retested on currency gains only when the victory conditions include
                // required production counts.
                if (victoryConditions.requiredProductionCounts != null)
                {
                    if (monitoredItems.Contains(type))
                    {
                        Menu.OnConditionStateChanged();
                    }
                    TestForVictory();
                }

                if (!isLoading)
                {
                    tutorialManager.OnPlayerResourceChanged(type, count);
                }
            }
        }
        else if (count < 0)
        {
            // count is negative here, so its negation is the amount removed.
            _playerInventory.RemoveItem(type, -count);
        }
                    
        isSharedInventoryStale = true;

        if (Item.IsCurrency(type))
        {
            Menu.Instance.researchPanel.isStatusStale = true;
            BuildActionPanel.SetStale(2);
            // Only positive targets are logged, and the signed count records earning or spending.
            if (target > 0)
            {
                EconomyTracker.Instance.Log(target, type, count);
            }
        }
        
        if (recipeToDisplay != null && recipeToDisplay.uniqueInputs.Contains(type))
        {
            // recipe cost could change without actually being displayed
            Menu.Instance.baseLevelPanel.UpdateProgress();
        }
    }
    
    /// <summary>
    /// Stats are not earned in creative mode or while loadState is LoadingMap, so gains made while
    /// a map loads are not counted.
    /// </summary>
    public static bool CanEarnAchievements()
    {
        return !instance.ruleSet.creativeMode && !isLoading;
    }

    // called when build actions updated because something has changed, OR if displayed changes
    public void LoadDisplayRecipe()
    {
        // Always clears the recipe, so the base level panel stops tracking input changes until
        // something else sets recipeToDisplay.
        recipeToDisplay = null;
    }

    /// <summary>
    /// Reopens the last played file. Menus are reset and the screen blacked out, the map cleared,
    /// then the name and type stored in PlayerPrefs by OnLoadResultSaveFile are turned into a path
    /// for the platform's current file source, and FileManager loads it, reporting to
    /// resultDelegate.
    /// </summary>
    public void LoadDefault(FileManager.OnResult resultDelegate)
    {
        Menu.Instance.homePanel.Hide();
        Menu.Instance.ResetToDefaultDisplayState();
        Menu.Instance.modalMessagePanel.ShowMessage(TextDisplay.Ellipsis("Loading"));
        
        BlockManager.Instance.ClearTerrainGeneratorProperties();
        Menu.Instance.blackout.JumpToBlack();
        ClearMap();
        
        string defaultMapName = PlayerPrefs.GetString("LastSavedGame");

        // A missing preference falls back to the SaveFile name, and an unparsable one is replaced
        // with FileType.SaveFile.
        if (!Data.TryParse(PlayerPrefs.GetString("LastSavedFileType", FileType.SaveFile.ToString()),
                out FileType defaultFileType))
        {
            defaultFileType = FileType.SaveFile;
        }

        UnityEngine.Debug.Log("Loading default '" + defaultMapName + "' type " + defaultFileType);

        // note: system is designed to always have load state defined for all execution branches,
        // but initial state can't be guarantee for things like default game load
        loadState = LoadState.LoadingMap;
        
        FileSource scope = Platform.Instance.GetFileSource();
        
        string extension = FileManager.ExtensionForType(defaultFileType);
        // The stored name has no extension; the one for the file type is appended before the
        // platform path is resolved.
        FileMetadata metadata = new FileMetadata(defaultMapName + extension, scope, defaultFileType);
        metadata.localFilePath = Platform.Instance.PathForFile(defaultFileType, metadata.name); 
        FileManager.ClearAndLoadCurrent(metadata, resultDelegate, LoadFlags.Full);
    }

    /// <summary>
    /// Regenerates the current map from scratch, except that campaigns are reloaded by number.
    /// Otherwise the generation state is captured, the map cleared and the state restored, then
    /// terrain, resource zones and preview resources are rebuilt, start conditions reset to
    /// Default, rule sets applied, and the map finalized into a running game.
    /// </summary>
    public void ResetToDefault()
    {
        if (campaignNum > 0)
        {
            FileMenu.LoadCampaignWithNum(campaignNum);
            return;
        }

        // Captured before ClearMap so the reset keeps the seed of the map being replaced.
        specifiedRandomSeed = bm.randomSeed;
        // Holds the current generation settings across ClearMap and pushes them back before
        // terrain is rebuilt.
        TerrainGenData tempData = new TerrainGenData();
        tempData.StoreCurrentGameState();
        ClearMap();
        
        Menu.Instance.backgroundStatusPanel.isStale = true;
        loadState = LoadState.LoadingMap;
        tempData.PushToGameState();
        bm.RandomizeAndBuildTerrain(mapGenSettings);
        BlockManager.Instance.ClearResourceZoneData();
        ResourceBalancer.Instance.LoadDefaultRequirements(bm.cachedResourceConfig);

        BlockManager.Instance.LoadGenDataReferences();
        TerrainManager.Instance.AssignAllContainerStates(TerrainDisplayType.PreviewWithDummyResources);
        TerrainManager.Instance.GenerateAllResourcesAndZones();
            
        // grass post-processing depends on dummy resources + zones
        foreach (KeyValuePair<Coord, TerrainContainer> entry in TerrainManager.Instance.terrainDictionary)
        {
            entry.Value.CalculateProceduralGrass();
        }            
            
        // Loaded after the terrain was built from mapGenSettings, so the Default map preset does
        // not shape this terrain; startConditions must hold Default before ApplyStartConditions
        // reads them.
        mapGenSettings.LoadPreset(MapGenSettingsPreset.Default);
        startConditions.LoadPreset(StartState.Default);

        ApplyStartConditions();
        ApplyAllRuleSets();
        
        // need to balance after so that conditions and rules are known
        // and reset to default since we are starting fresh
        CalcPopulationMetadata();

        RenderManager.Instance.Reset();
        TerrainManager.Instance.FinalizePreviewTerrain();
        FinalizeCreatedMapAndBeginGame();
    }

    public void ShowCreateScreen()
    {
        Menu.Instance.createGameMenu.ShowInitial();
        CameraManager.Instance.ShowInitialCreate();
        instance.gameState = GameState.MapEditor;
    }

    /// <summary>
    /// Starts a fresh game without the create screen. Creative games get a flat map, the Creative
    /// rule set and no victory conditions; others get hills, Default rules and Default victory.
    /// Resources come from the first resource configuration, randomized with BlockManager's random
    /// seed.
    /// </summary>
    public void CreateAndLoadDefaultStartingMap(bool isCreative)
    {
        BlockManager.Instance.ClearTerrainGeneratorProperties();
        Menu.Instance.blackout.JumpToBlack();
        ClearMap();
        loadState = LoadState.LoadingMap;

        // Terrain size is fixed to the default chunk size before terrain is built.
        TerrainManager.terrainSize = Data.DefaultChunkSize;

        mapGenSettings.LoadPreset(isCreative ? MapGenSettingsPreset.Flat : MapGenSettingsPreset.Hills);
        startConditions.LoadPreset(StartState.Default);
        if (isCreative)
        {
            ruleSet.LoadPreset(RuleSetPreset.Creative);
        }
        else
        {
            ruleSet.LoadPreset(RuleSetPreset.Default);
        }

        if (isCreative)
        {
            victoryConditions.LoadPreset(VictoryConditionsPreset.None);
        }
        else
        {
            victoryConditions.LoadPreset(VictoryConditionsPreset.Default);
        }

        ResourceConfig rc = Data.Instance.resourceConfigurations[0];
        
        BlockManager.Instance.RandomizeAndBuildTerrain(mapGenSettings);
        BlockManager.Instance.ClearResourceZoneData();
        ResourceConfig.RandomizeAndLoad(rc.resourceGenRecords, bm.cachedResourceConfig, bm.randomSeed);

        BlockManager.Instance.LoadGenDataReferences();

        ApplyStartConditions();
        ApplyAllRuleSets(); 
        
        // need to balance after so that conditions and rules are known
        // and reset to default since we are starting fresh
        CalcPopulationMetadata();

        TerrainManager.Instance.FinalizePreviewTerrain();
        // ClearMap already nulled currentFileName, so CanQuickSave stays false until a name is
        // assigned, and FileSource.None sends OnGameObjectsLoaded down its instant-map branch.
        currentFileSource = FileSource.None;
        FinalizeCreatedMapAndBeginGame();
    }

    /// <summary>
    /// Loads the fixed launch-screen utility map through FileMenu; a result reporting
    /// FileSource.Utility is handled in OnLoadResultSaveFile by PostProcessLoadedLaunchMenu instead
    /// of entering a game.
    /// </summary>
    public void CreateDummyMap()
    {
        string mapName = "Launch Screen Map.sav";
        string fullMapPath = FileManager.PathForUtilityMaps(mapName);
        FileMenu.OnSelectedFileToLoad(new FileMetadata(mapName, FileSource.Utility, FileType.SaveFile) { fullName = fullMapPath });
    }

    /// <summary>
    /// Shared tail of the map creation paths: stamps the map as a new save with terrain purchases
    /// enabled, builds metadata and meshes, moves loadState to PostProcessingMap, spawns a starting
    /// base if the settings ask for one and none is complete, and installs default hotbars before
    /// OnGameObjectsLoaded.
    /// </summary>
    public void FinalizeCreatedMapAndBeginGame()
    {
        currentFileType = FileType.SaveFile;
        allowTerrainPurchases = true;
        mapCreateVersion = ChangeNotes.GameVersionFloat;
        
        AutoMover.CalcBeltSpeed();
        BlockManager.Instance.CalculateAllMetadataAndMeshes();
        // From here isLoading is false, so code reached from the base spawn below no longer takes
        // the loading-time skips.
        loadState = LoadState.PostProcessingMap;

        if (BlockManager.Instance.cachedMapGenSettings.generateMapWithBaseRegion
            && BuildingManager.Instance.NumPlayerCompletedBuildingsOfType(BuildingType.Base) == 0)
        {
            BlockManager.Instance.SpawnInitialBase();
        }
        BlockManager.Instance.RevealHiddenBuildings();
        
        InitDefaultInventoryHotbar();
        // InitDefaultActionHotbar appends, so this relies on ClearMap having emptied
        // hotbarConfigRecords through ClearGameState.
        InitDefaultActionHotbar(hotbarConfigRecords);

        CameraManager.Instance.ResetView();
        Menu.Instance.hotbarPanel.visibilityState = true;
        Menu.Instance.InitDefaultDisplay();
        OnGameObjectsLoaded();
    }

    /// <summary>
    /// Replaces the item hotbar with 22 fixed defaults in groups of five; OnGameObjectsLoaded later
    /// pads it with ItemType.None up to InventoryPanel.InventoryHotbarSize.
    /// </summary>
    public void InitDefaultInventoryHotbar()
    {
        inventoryHotbarItems.Clear();
        inventoryHotbarItems.Add(ItemType.Wood);
        inventoryHotbarItems.Add(ItemType.Plank);
        inventoryHotbarItems.Add(ItemType.Stone);
        inventoryHotbarItems.Add(ItemType.StoneSlab);
        inventoryHotbarItems.Add(ItemType.IronPlate);
    
        inventoryHotbarItems.Add(ItemType.ReinforcedPlank);
        inventoryHotbarItems.Add(ItemType.Cloth);
        inventoryHotbarItems.Add(ItemType.Leather);
        inventoryHotbarItems.Add(ItemType.WoodWheel);
        inventoryHotbarItems.Add(ItemType.IronWheel);
    
        inventoryHotbarItems.Add(ItemType.Gear);
        inventoryHotbarItems.Add(ItemType.EnchantedIronPlate);
        inventoryHotbarItems.Add(ItemType.Omnistone);
        inventoryHotbarItems.Add(ItemType.ResearchPointsGeneral);
        inventoryHotbarItems.Add(ItemType.ResearchPointsIndustry);
    
        inventoryHotbarItems.Add(ItemType.ResearchPointsNature);
        inventoryHotbarItems.Add(ItemType.ResearchPointsMagic);
        inventoryHotbarItems.Add(ItemType.ResearchPointsFire);
        inventoryHotbarItems.Add(ItemType.ResearchPointsWater);
        inventoryHotbarItems.Add(ItemType.ResearchPointsEarth);
        
        inventoryHotbarItems.Add(ItemType.ResearchPointsAir);
        inventoryHotbarItems.Add(ItemType.Star);
    }

    /// <summary>
    /// Appends four default records and then numbers every record in the list from 1, including any
    /// already present. Example: on an empty list the records get slots 1 to 4; on a list holding
    /// two records the new ones get 3 to 6.
    /// </summary>
    public static void InitDefaultActionHotbar(List<HotbarConfigRecord> targetRecords)
    {
        // first row is universal tools
        targetRecords.Add(new HotbarConfigRecord(
            ItemType.Worker,
            StructureType.FootPath,
            StructureType.Road,
            StructureType.Chute,
            StructureType.ConveyorBeltWooden,
            StructureType.SupportHalf,
            StructureType.HalfSupportRamp,
            StructureType.SupportWalkable,
            StructureType.PillarScaffold,
            StructureType.RailWooden,
            BuildingType.Lodge,
            BuildingType.Crate,
            BuildingType.Barn,
            BuildingType.Silo,
            BuildingType.Well,
            CursorTool.Move,
            CursorTool.SelectColumn,
            CursorTool.RemoveBlockFilter,
            CursorTool.RemoveResource,
            CursorTool.PickUpItem
        ));
        
        targetRecords.Add(new HotbarConfigRecord(
            BuildingType.LumberMill,
            BuildingType.GrainMill,
            BuildingType.Workshop,
            BuildingType.Farm,
            BuildingType.Forester,
            BuildingType.Pasture,
            BuildingType.Fishery,
            BuildingType.Mine,
            BuildingType.Bakery,
            BuildingType.Forge,
            BuildingType.School,
            BuildingType.Market,
            BuildingType.GeneralGoods,
            BuildingType.FancyFoods,
            BuildingType.Hospital,
            BuildingType.SpecialtyGoods,
            BuildingType.RailStation,
            BuildingType.SteamPowerPlant,
            BuildingType.Packager,
            BuildingType.WaterPump
        ));
        
        targetRecords.Add(new HotbarConfigRecord(
            StructureType.Chute,
            StructureType.ConveyorBeltWooden,
            StructureType.ConveyorBeltCloth,
            StructureType.ConveyorBelt,
            StructureType.ConveyorBeltMagic,
            StructureType.RailWooden,
            StructureType.Rail,
            StructureType.RailTransfer,
            StructureType.RailUnloader,
            StructureType.FuelLoader,
            StructureType.Grabber,
            StructureType.Splitter,
            StructureType.Pusher,
            StructureType.Sorter,
            StructureType.Blocker,
            StructureType.Filter,
            StructureType.OneWay,
            StructureType.PrioritySorter,
            StructureType.Merger));
        
        targetRecords.Add(new HotbarConfigRecord(
            BuildingType.TechLab,
            BuildingType.MachineShop,
            BuildingType.MedicineHut,
            BuildingType.MagicLab,
            BuildingType.Enchanter,
            BuildingType.Crusher,
            BuildingType.EnchantedForge,
            BuildingType.Recharger,
            BuildingType.MegaRecharger,
            BuildingType.Teleporter,
            StructureType.WaterPipe,
            StructureType.SteamPipe,
            StructureType.ManaPipe,
            StructureType.OmniPipe,
            StructureType.FarmTile,
            StructureType.TreePlanter,
            StructureType.MineShaft));
        
        // assignedSlot is 1-based.
        for (int i = 0; i < targetRecords.Count; ++i)
        {
            targetRecords[i].assignedSlot = i + 1;
        }
    }

    /// <summary>
    /// Population is recomputed from every agent rather than adjusted for the new one; the tutorial
    /// hook is skipped while loading.
    /// </summary>
    public void OnCraftedAgent(ItemType unitType)
    {
        CalculatePopulation();
        TutorialManager.ShowUnlockNotifications();
        if (!isLoading)
            Instance.tutorialManager.OnSpawnedAgent(unitType);
    }

    /// <summary>
    /// Like OnCraftedAgent, recomputes population from scratch instead of subtracting the removed
    /// agent.
    /// </summary>
    public void OnRemoveAgent(ItemAgent agent)
    {
        CalculatePopulation();
    }

    /// <summary>
    /// Goes through the gameState setter, which updates the menu and zeroes snapshotCountdown;
    /// hasAchievedVictory then keeps TryConfirmVictory from declaring again.
    /// </summary>
    public void DeclareVictory()
    {
        GameManager.instance.gameState = GameState.Victory;
        Menu.Instance.ShowVictory();
        hasAchievedVictory = true;
        isSaveFileStale = true;
        SoundManager.PlaySoundEffect(SoundEffectType.DeclareVictory);

        // Campaign completion is recorded with value 1 for the current campaign number.
        if (campaignNum > 0)
        {
            CampaignData.SetCampaignComplete(campaignNum, 1);
        }
    }

    /// <summary>
    /// Recomputes population and caps first and happiness second, then marks the status panel
    /// stale, shows any unlock notifications and flags the save as changed.
    /// </summary>
    public void OnPlayerUpgradedBuilding(Building b)
    {
        CalcPopulationMetadata();
        CalcHappinessMetadata();
        Menu.Instance.backgroundStatusPanel.isStale = true;

        TutorialManager.ShowUnlockNotifications();
                        
        // avoid paint, since this can get bulk called
        BlockManager.Instance.PlayTargetingParticles(b, 0);

        isSaveFileStale = true;
        if(!isLoading)
            tutorialManager.OnUpgradedBuilding(b.type);
    }
    
    // full on created, not just "placed"
    public void OnPlayerCreatedBuilding(Building b)
    {   
        // Only the first completed base sets the game up: it places up to four workers around the
        // base, stocks it with the starting physical resources and recalculates the shared
        // inventory at once.
        isSaveFileStale = true;
        // Runs only for a base when the completed base count is exactly 1, which is the base just
        // created.
        if(b.type == BuildingType.Base && BuildingManager.Instance.NumPlayerCompletedBuildingsOfType(BuildingType.Base) == 1)
        {
            // For each direction index i from 0 to 3, the base position is offset three times by
            // i, and the same index sets the worker's rotation through GridData.RotationForDir.
            int conveyorRange = 4;
            for(int i = 0; i < conveyorRange; ++i)
            {
                GridPos basePos = b.block.Position;
                GridPos checkPos = basePos.Offset(i);
                checkPos = checkPos.Offset(i);
                checkPos = checkPos.Offset(i);
                
                NavData data = NavManager.Instance.GetData(checkPos);
                
                if (data != null)
                {
                    ItemAgent agent = AgentManager.Instance.CreateAgent(ItemType.Worker, data);
                    agent.transform.rotation = GridData.RotationForDir(i);
                }
                else
                {
                    // Where no navigation data exists at that spot, the worker's cost is credited
                    // to shared storage instead of spawning it.
                    AddToShared(Crafting.GetCachedItemConveyorCost(ItemType.Worker));
                }               
            }
        
            // Starting resources are added with SlotFilter.None; non-physical entries and
            // non-positive counts are skipped, as in ApplyStartConditions.
            foreach (KeyValuePair<ItemType, int> entry in startConditions.startingResources.items)
            {
                if (Item.IsDefaultPhysicalItem(entry.Key, true) && entry.Value > 0)
                {
                    b.inventory.AddItem(entry.Key, entry.Value, SlotFilter.None);                    
                }
            }

            // Rebuilt immediately instead of waiting for Update, so the inventory, milestone and
            // status panels shown next start from correct totals.
            RecalcSharedInventory();

            // show these things if they weren't already on
            Menu.Instance.inventoryPanel.Show();
            Menu.Instance.milestonePanel.Show();
            Menu.Instance.backgroundStatusPanel.Show();
        }

        CalcPopulationMetadata();
        CalcHappinessMetadata();
        // Houses and bases change caps and capacities, so the panels that show them are refreshed.
        if(Building.IsHouse(b.type) || b.type == BuildingType.Base)
        {
            Menu.Instance.backgroundStatusPanel.isStale = true;
            Menu.Instance.buildActionPanel.isLayoutStale = true;
            Menu.Instance.buildActionPanel.actionStatusBar.isStale = true;
            Menu.Instance.baseLevelPanel.UpdateProgress();
        }
        
        TutorialManager.ShowUnlockNotifications();
        if(!isLoading)
            tutorialManager.OnCreatedBuilding(b.type);
        LoadDisplayRecipe();
            
        CustomCursor.Instance.SetHighlightStale();
        Menu.OnConditionStateChanged();
        TestForVictory();
    }
    
    public void OnPlayerRemovedBuilding(Building b)
    {
        CalcPopulationMetadata();
        CalcHappinessMetadata();
        Menu.Instance.backgroundStatusPanel.isStale = true;
    }

    /// <summary>
    /// Totals happiness over every cached house, then for each base over the houses in its town
    /// network, also summing linkedHouseLevels as primaryUpgradeCount + 1 per house: houses at 0
    /// and 2 upgrades give 1 + 3 = 4. Production buildings in each town are flagged, and every
    /// flagged building then recalculates its static production modifier.
    /// </summary>
    public void CalcHappinessMetadata()
    {
        int oldHappiness = happinessProvided;
        happinessProvided = 0;
        maxHappiness = 0;
        foreach (House h in BuildingManager.Instance.cachedHouses)
        {
            happinessProvided += h.currentHappinessProvided;
            maxHappiness += h.maxHappinessProvided;
        }

        foreach (Base b in BuildingManager.Instance.cachedBases)
        {
            b.linkedHouseLevels = 0;
            b.townHappinessCurrent = 0;
            b.townHappinessMax = 0;
            foreach (House h in b.townNetwork.houses)
            {
                b.townHappinessCurrent += h.currentHappinessProvided;
                b.townHappinessMax += h.maxHappinessProvided;
                b.linkedHouseLevels += h.primaryUpgradeCount + 1;
            }

            foreach (Building building in b.townNetwork.townProductionBuildings)
            {
                building.isStaticProductionModifierStale = true;
            }
        }

        // Only buildings flagged stale recalculate, whether flagged here or elsewhere;
        // CalcAllStaticProductionModifiers is the unconditional version.
        foreach (KeyValuePair<BuildingType, HashSet<Building>> entry in BuildingManager.Instance.buildings.dictionary)
        {
            foreach (Building b in entry.Value)
            {
                if (b.isStaticProductionModifierStale)
                {
                    b.CalcStaticProductionModifier();
                }
            }
        }
        
        isHappinessStale = false;
        Menu.Instance.backgroundStatusPanel.isStale = true;

        if (Menu.Instance.itemTooltipPanel.displayedEntityId.IsItem(ItemType.UtilityHappiness))
        {
            Menu.Instance.itemTooltipPanel.isStale = true;
        }

        Menu.Instance.goodsSupplyPanel.isStale = true;
        
        // tutorialManager is null until ApplyStartConditions or a PostProcessLoaded method creates
        // one, hence the ?. here.
        tutorialManager?.OnHappinessChanged();
        Menu.Instance.milestonePanel.UpdatePopulationProgressDisplay();

        BuildingManager.ConfirmValidBaseLevels();
        
        // Victory is retested only when happiness rose.
        if (happinessProvided > oldHappiness)
        {
            TestForVictory();
        }
    }

    /// <summary>
    /// Recalculates every building's modifier regardless of stale flags; OnCompletedResearch uses
    /// it after infinite research changes a global bonus.
    /// </summary>
    void CalcAllStaticProductionModifiers()
    {
        foreach (KeyValuePair<BuildingType, HashSet<Building>> pair in BuildingManager.Instance.buildings.dictionary)
        {
            foreach (Building b in pair.Value)
            {
                b.CalcStaticProductionModifier();
            }
        }
    }

    /// <summary>
    /// Recounts populationCurrent from scratch: each agent and each rail cart counts the
    /// UtilityPopulationSize in its type's cached conveyor cost, and buildings count assigned
    /// workers when active and unlocked. Example: three agents costing 1 each, one building with 2
    /// workers and one cart costing 0 give 5.
    /// </summary>
    void CalculatePopulation()
    {
        // find "What the base has"
        populationCurrent = 0;
        buildingPopulation = 0;

        foreach (ItemAgent w in AgentManager.Instance.agents)
        {
            populationCurrent += Crafting.GetCachedItemConveyorCost(w.type).Count(ItemType.UtilityPopulationSize);
        }

        foreach (KeyValuePair<BuildingType, HashSet<Building>> entry in BuildingManager.Instance.buildings.dictionary)
        {
            foreach (Building b in entry.Value)
            {
                if (!b.isInactive && !b.isLocked)
                {
                    buildingPopulation += b.workersAssigned;
                }
            }
        }

        populationCurrent += buildingPopulation;

        foreach (RailCart c in AgentManager.Instance.railCarts)
        {
            populationCurrent += Crafting.GetCachedItemConveyorCost(c.type).Count(ItemType.UtilityPopulationSize);
        }

        Menu.Instance.backgroundStatusPanel.isStale = true;
    }

    /// <summary>
    /// Finds the reward range index for happinessProvided and copies its production bonus. Past the
    /// last range the last range's bonus applies and nextHappinessTarget is 0; otherwise the target
    /// is the range's exclusive maximum plus 1, so 51 for a maximum of 50.
    /// </summary>
    public void CalculateHappinessModifier()
    {
        happinessProductionModifier = 0;
        nextHappinessTarget = 0;
        happinessLevel = 0;
        int currentIndex = GameUtility.RewardIndexForHappiness(happinessProvided);
        if (currentIndex >= Data.Instance.happinessRewards.Count)
        {
            nextHappinessTarget = 0;
            happinessProductionModifier = Data.Instance.happinessRewards[Data.Instance.happinessRewards.Count - 1].productionBonus;
            return;
        }

        HappinessRange currentHappinessRange = Data.Instance.happinessRewards[currentIndex];
        nextHappinessTarget = currentHappinessRange.maxHappinessExclusive + 1;
        happinessProductionModifier = currentHappinessRange.productionBonus;
    }

    /// <summary>
    /// No lodges are allowed without a completed base; otherwise the lodge cap from
    /// MaxForBuildingType applies, -1 meaning uncapped.
    /// </summary>
    public void CalcHouseMax()
    {
        if (BuildingManager.Instance.NumPlayerCompletedBuildingsOfType(BuildingType.Base) == 0)
        {
            houseMax = 0;
            return;
        }
        
        houseMax = MaxForBuildingType(BuildingType.Lodge);
    }

    /// <summary>
    /// Builds a cap for a building type from up to three sources and returns -1 when none applies
    /// or in creative mode. Bases start at 1 plus civics bonuses; lodges take the happiness-level
    /// table at numPopulationLevelsGained plus civics bonuses plus house-max research levels times
    /// Data.HouseMaxResearchBonus; any type with a tech-level table adds its entry for
    /// numTechLevelsGained.
    /// </summary>
    public int MaxForBuildingType(BuildingType b)
    {
        if (creativeMode)
        {
            return -1;
        }
        
        BuildingDef bd = Crafting.GetCachedBuildingDef(b);
        bool useCultMax = false;
        int amount = 0;
        
        if (b == BuildingType.Base)
        {
            useCultMax = true;
            amount = 1;
            foreach (ItemType civic in Data.Instance.civicsResearch)
            {
                if (Research.IsCompleted(civic))
                {
                    amount += Research.AdditionalBaseCapacityForCivics(civic);
                }
            }
        }
        else if(b == BuildingType.Lodge)
        {
            // Example: a table entry of 6, civics worth 2 and house-max research level 1 with a
            // bonus of 3 give a lodge cap of 11, before any tech-level entry.
            useCultMax = true;
            amount += GameUtility.ClampedValue(bd.maxCountPerHappinessLevel, numPopulationLevelsGained);
            foreach (ItemType civic in Data.Instance.civicsResearch)
            {
                if (Research.IsCompleted(civic))
                {
                    amount += Research.AdditionalHouseCapacityForCivics(civic);
                }
            }
            amount += Research.LevelOfKnowledge(ItemType.KnowledgeHouseMax) * Data.HouseMaxResearchBonus;
        }

        // A non-empty tech-level table makes any building type capped, even one with no base or
        // lodge rule.
        if (bd.maxCountPerTechLevel != null && bd.maxCountPerTechLevel.Length > 0)
        {
            useCultMax = true;
            amount += GameUtility.ClampedValue(bd.maxCountPerTechLevel, numTechLevelsGained);
        }
        
        if (useCultMax == false)
        {
            return -1;
        }

        return amount;
    }

    public void CalcHouseCurrent()
    {
        houseCurrent = BuildingManager.Instance.NumPlayerCompletedBuildingsOfType(BuildingType.Lodge);
    }
    
    /// <summary>
    /// Sums each base's capacity, discards that sum when baseLevel is 10 or more, then adds every
    /// lodge's capacity. baseLevel must already be current, which CalcPopulationMetadata ensures by
    /// setting it first.
    /// </summary>
    public void CalcPopulationMax()
    {
        populationMax = 0;
        
        if (BuildingManager.TryGetBuildingsOfType(BuildingType.Base, out HashSet<Building> bases))
        {
            foreach (Building b in bases)
            {
                populationMax += b.CalcCapacity();
            }
        }

        if (baseLevel >= 10)
        {
            populationMax = 0;
        }

        HashSet<Building> lodges = BuildingManager.Instance.buildings.GetList(BuildingType.Lodge);
        if (lodges != null)
        {
            foreach (House h in lodges)
            {
                populationMax += h.CalcCapacity();
            }
        }
    }

    /// <summary>
    /// Checks each cached input by its cost source and returns the first failure. Player-sourced
    /// and metadata inputs, and every input when b is null, are checked against the player;
    /// natural-resource inputs against b's natural resources; target inputs against b's own stock.
    /// Inputs with any other source pass unchecked.
    /// </summary>
    public static CraftResult CanAfford(Recipe r, BehaviorTarget b)
    {
        if (instance.creativeMode)
        {
            return CraftResult.Valid;
        }
        
        foreach (ItemCount c in r.cachedInput)
        {
            CostSource costSource = r.GetCostSource(c.itemType);

            if (costSource == CostSource.FromPlayer || costSource == CostSource.FromMetadata || b == null)
            {
                if (CanPlayerAfford(c))
                {
                    continue;
                }

                // Failures map to specific results: any currency gives NotEnoughGold, population
                // NotEnoughHouses, happiness NotEnoughHappiness, and anything else
                // MissingPlayerItems.
                if (Item.IsCurrency(c.itemType))
                {
                    return CraftResult.NotEnoughGold;
                }
                
                // custom missing message based on input type
                switch (c.itemType)
                {
                    case ItemType.UtilityPopulationSize:
                        return CraftResult.NotEnoughHouses;
                    case ItemType.UtilityHappiness:
                        return CraftResult.NotEnoughHappiness;
                    default:
                        return CraftResult.MissingPlayerItems;
                }
            }

            // Reached only with a non-null b; a natural-resource shortfall is reported as
            // MissingPlayerItems.
            if (costSource == CostSource.FromNaturalResources)
            {
                if (b.CanAffordNaturalResource(c.itemType, c.count))
                {
                    continue;
                }

                return CraftResult.MissingPlayerItems;
            }

            if (costSource == CostSource.FromTarget && !b.CanAfford(c.itemType, c.count))
            {
                return CraftResult.MissingBuildingItems;
            }
        }

        return CraftResult.Valid;
    }

    // NOT from the local inventory
    public static bool CanPlayerAfford(ItemList cost)
    {
        // An empty list is affordable; every entry must pass CanPlayerAfford(ItemCount).
        if (instance.creativeMode)
        {
            return true;
        }

        // check for each type in the cost list
        // note that we should not check for ItemType.None because that is the only way this check can fail
        foreach (KeyValuePair<ItemType, int> entry in cost.items)
        {
            if (!CanPlayerAfford(new ItemCount(entry.Key, entry.Value)))
            {
                return false;
            }
        }

        return true;
    }
    
    public static bool CanPlayerAfford(ItemCount itemCount)
    {
        return CanPlayerAfford(itemCount.itemType, itemCount.count);
    }

    /// <summary>
    /// Checks only the four coin types; a coin absent from cost or with a count of 0 or less
    /// passes.
    /// </summary>
    public static bool CanPlayerAffordCurrencies(ItemList cost)
    {
        return CanPlayerAffordCurrency(ItemType.Gold, cost)
                && CanPlayerAffordCurrency(ItemType.RedCoin, cost)
                && CanPlayerAffordCurrency(ItemType.BlueCoin, cost)
                && CanPlayerAffordCurrency(ItemType.PurpleCoin, cost);
    }
    
    public static bool CanPlayerAffordCurrency(ItemType t, ItemList cost)
    {
        int count = cost.Count(t);
        return count <= 0 || CanPlayerAfford(t, count);        
    }
    
    /// <summary>
    /// Currencies compare against the player inventory, population against room left, happiness
    /// against the amount provided, and everything else against the shared inventory through
    /// CountFilter. Example: with 8 of 10 population used, a cost of 3 fails since 8 + 3 &gt; 10.
    /// The shared check sees totals as of the last RecalcSharedInventory.
    /// </summary>
    public static bool CanPlayerAfford(ItemType itemType, int count)
    {
        if (instance.creativeMode)
        {
            return true;
        }

        if (Item.IsCurrency(itemType))
        {
            return instance._playerInventory.Count(itemType) >= count;
        }
        else if (itemType == ItemType.UtilityPopulationSize)
        {
            return Instance.populationCurrent + count <= Instance.populationMax;
        }
        else if (itemType == ItemType.UtilityHappiness)
        {
            return Instance.happinessProvided >= count;
        }

        return Instance.sharedInventory.CountFilter(itemType) >= count;
    }

    /// <summary>
    /// Spends nothing in creative mode or when the recipe's override source is Ignored. A
    /// FromPlayer override, or no source target, charges all inputs through SubtractFromShared.
    /// Otherwise each input is charged by its own source: player currency deducted and logged
    /// against the target's id, target items removed from its inventory, and ignored, metadata or
    /// natural-resource inputs left alone.
    /// </summary>
    public static void SpendRecipe(Recipe recipe, BehaviorTarget sourceInventoryTarget)
    {
        if (instance.creativeMode)
        {
            return;
        }

        CostSource overrideSource = recipe.GetCostOverride();
        if (overrideSource == CostSource.Ignored)
        {
            return;
        }
        
        if(overrideSource == CostSource.FromPlayer || sourceInventoryTarget == null)
        { 
            Instance.SubtractFromShared(recipe.inputs);
            return;
        }
        
        foreach (ItemCount itemCount in recipe.cachedInput)
        {
            CostSource source = recipe.GetCostSource(itemCount.itemType);
            if (source == CostSource.FromPlayer)
            {
                // A FromPlayer input is charged only when the target implements ITargetable, whose
                // targetID tags the EconomyTracker entry.
                if (sourceInventoryTarget is ITargetable t)
                {
                    Instance.ModifyPlayerResource(t.targetID, itemCount.itemType, -itemCount.count);
                }
                continue;
            }
            
            if (source == CostSource.Ignored 
                || source == CostSource.FromMetadata 
                || source == CostSource.FromNaturalResources)
            {
                continue;
            }
            
            if (source == CostSource.FromTarget)
            {
                // Utility inputs such as population or happiness are not removed from the target's
                // inventory.
                if (!Item.IsUtility(itemCount.itemType))
                {
                    sourceInventoryTarget.inventory.RemoveItem(itemCount.itemType, itemCount.count);
                }
                continue;
            }

            // Reached only for a cost source none of the branches above handles.
            UnityEngine.Debug.LogWarning("Missing logic for cost source " + source + " + on " + sourceInventoryTarget + " " + itemCount);
        }
    }
    
    /// <summary>
    /// Tears down the current map: each manager clears its state, the cloud particles stop,
    /// per-game fields are reset through ClearGameState and cursor selections are emptied.
    /// loadState is Clearing throughout and None at the end, so callers set LoadingMap themselves
    /// afterwards.
    /// </summary>
    public static void ClearMap()
    {        
        loadState = LoadState.Clearing;
        RenderManager.Instance.Reset();

        BlockManager.Instance.ClearGridData();
        BuildingManager.Instance.ClearAll();
        OutlineManager.ClearAll();
        LogicManager.Clear();
        EnvironmentalAudioPlayer.SetTargetClip(EnvironmentalAudioType.None);
        AgentManager.Instance.ClearAll();
        NavManager.Instance.ClearAll();
        TargetManager.Reset();
        ProcessQueue.Clear();
        Menu.Instance.Clear();
        instance.cloudParticles.Stop();
        instance.cloudParticles.gameObject.SetActive(false);
        instance.tutorialAssessCountdown = 0;        
        // Null-conditional, so ClearMap still completes when no EconomyTracker instance is
        // registered.
        EconomyTracker.Instance?.Clear();
        Instance.ClearGameState();
        TileHighlightManager.Instance.Clear();

        CustomCursor.Instance.selectedWorldEntities.worldEntities.Clear();
        CustomCursor.Instance.highlightedWorldEntities.worldEntities.Clear();
        
        loadState = LoadState.None;
        instance.isMapDisplayed = false;
        ZoneManager.SetStale();
        
        Platform.Instance.PerformFinalUploads();
    }
    
    /// <summary>
    /// Resets per-game progress, inventories, population, file identity and pause state.
    /// mapGenSettings, startConditions, victoryConditions, ruleSet, inventoryHotbarItems,
    /// globalHotbarConfigRecords and obsoleteResearchList are left as they are, and tutorialManager
    /// is reset rather than replaced.
    /// </summary>
    public void ClearGameState()
    {
        primaryAssociatedFileId = null;
        associatedFileIds.Clear();
        hotbarConfigRecords.Clear();
        pausedItemList.Clear();
        populationMax = 0;
        populationCurrent = 0;
        happinessProvided = 0;
        maxHappiness = 0;
        campaignNum = 0;
        hasAchievedVictory = false;
        TimeManager.isMenuPaused = false;
        TimeManager.isManuallyPaused = false;
        allowTerrainPurchases = true;
        TerrainManager.Instance.purchasedCoords.Clear();
        TerrainManager.Instance.chunksPurchased = 0;
        numTechLevelsGained = 0;
        numPopulationLevelsGained = 0;
        monitoredItems.Clear();
        tutorialManager?.Reset();
        _playerInventory.Clear();
        researchInventory.Clear();
        itemProductionCounts.Clear();
        itemSaleCounts.Clear();
        sharedInventory.Clear();
        currentFileSource = FileSource.None;
        instance.currentFileName = null;
        isRestoredFromAutosave = false;
        researchPurchased.Clear();
        researchCompleted.Clear();
    }

    /// <summary>
    /// ApplyRuleSet edits Crafting's caches in place, so it runs between Crafting.LoadDefaults and
    /// Crafting.LoadDerivedData; OnLoadResultSaveFile and OnLoadResultMiscFile call this whole
    /// sequence.
    /// </summary>
    public void ApplyAllRuleSets()
    {
        Crafting.LoadDefaults();        
        ApplyRuleSet(ruleSet);        
        Crafting.LoadDerivedData();
    }

    /// <summary>
    /// Writes a rule set into Crafting's static caches and definitions. Global values change only
    /// for keys the set contains, except allowStorageMoving, which is always assigned. Each
    /// override then edits the cached definition for its entity; custom item, recipe, cursor tool,
    /// farming action and conveyor ids get a fresh definition that replaces the cache entry.
    /// </summary>
    public static void ApplyRuleSet(RuleSet ruleSet)
    {
        // apply global rules
        if (ruleSet.globalRules != null)
        {
            Crafting.allowStorageMoving = ruleSet.DerivedGlobalBool(CreateGameProperty.AllowStorageMoving);
            if (ruleSet.globalRules.ContainsKey(CreateGameProperty.OverallProductionMultiplier))
            {
                Crafting.globalProductionMultiplier = ruleSet.DerivedMultiplier(CreateGameProperty.OverallProductionMultiplier);
            }
            
            if (ruleSet.globalRules.ContainsKey(CreateGameProperty.ResearchSpeedMultiplier))
            {
                Crafting.researchSpeedMultiplier = ruleSet.DerivedMultiplier(CreateGameProperty.ResearchSpeedMultiplier);
            }

            
            if (ruleSet.globalRules.ContainsKey(CreateGameProperty.ResearchCostMultiplier))
            {
                Crafting.researchCostMultiplier = ruleSet.DerivedMultiplier(CreateGameProperty.ResearchCostMultiplier);
                // Research costs feed the research panel layout, so it is marked stale.
                Menu.Instance.researchPanel.isLayoutStale = true;
            }
            

            
            if (ruleSet.globalRules.ContainsKey(CreateGameProperty.HappinessDecayMultiplier))
            {
                Crafting.happinessDecayMultiplier = ruleSet.DerivedMultiplier(CreateGameProperty.HappinessDecayMultiplier);
            }
            
            if (ruleSet.globalRules.ContainsKey(CreateGameProperty.ConsumptionSpeedMultiplier))
            {
                Crafting.consumptionSpeedMultiplier = ruleSet.DerivedMultiplier(CreateGameProperty.ConsumptionSpeedMultiplier);
            }

            // When restricted, each rail cart type takes its fixed inventory filter from its
            // default definition; otherwise, or when no default exists, its filter becomes
            // ItemType.None.
            if (ruleSet.globalRules.ContainsKey(CreateGameProperty.MinecartInventoryRestricted))
            {
                AgentDefinition steelDef = Crafting.GetCachedAgentDef(ItemType.RailCart);
                AgentDefinition woodenDef = Crafting.GetCachedAgentDef(ItemType.RailCartWooden);
                
                bool restricted = Instance.ruleSet.DerivedGlobalBool(CreateGameProperty.MinecartInventoryRestricted);
                
                if (restricted && Data.Instance.defaultAgentDefs.TryGetValue(ItemType.RailCart, out AgentDefinition defaultSteelDef))
                {
                    steelDef.fixedInventoryFilter = defaultSteelDef.fixedInventoryFilter;
                }
                else
                {
                    steelDef.fixedInventoryFilter = ItemType.None;
                }

                if (restricted && Data.Instance.defaultAgentDefs.TryGetValue(ItemType.RailCartWooden, out AgentDefinition defaultWoodenDef))
                {
                    woodenDef.fixedInventoryFilter = defaultWoodenDef.fixedInventoryFilter;
                }
                else
                {
                    woodenDef.fixedInventoryFilter = ItemType.None;
                }
            }
            // Maximum house and base levels update both Crafting's stored maximum and the upgrade
            // limit of the matching upgrade recipe.
            if (ruleSet.globalRules.ContainsKey(CreateGameProperty.MaxHouseLevel))
            {
                int max = ruleSet.DerivedGlobalInt(CreateGameProperty.MaxHouseLevel);
                Crafting.maxHouseLevel = max;
                Crafting.SetUpgradeLimit(RecipeType.UpgradeHouse, max);
            }
            
            if (ruleSet.globalRules.ContainsKey(CreateGameProperty.MaxBaseLevel))
            {
                int max = ruleSet.DerivedGlobalInt(CreateGameProperty.MaxBaseLevel);
                Crafting.maxBaseLevel = max;
                Crafting.SetUpgradeLimit(RecipeType.UpgradeBase, max);
            }
            if (ruleSet.globalRules.ContainsKey(CreateGameProperty.MaxTechLevel))
            {
                int max = ruleSet.DerivedGlobalInt(CreateGameProperty.MaxTechLevel);
                Crafting.maxTechLevel = max;
            }
            
            if (ruleSet.globalRules.ContainsKey(CreateGameProperty.MaxPopulationLevel))
            {
                int max = ruleSet.DerivedGlobalInt(CreateGameProperty.MaxPopulationLevel);
                Crafting.maxPopulationLevel = max;
            }

            // With prospecting allowed, a copy of the default ore-placement recipe goes into the
            // cache, so later edits to the cached recipe leave Data's default untouched.
            if (ruleSet.globalRules.ContainsKey(CreateGameProperty.AllowOreProspecting)
                && ruleSet.DerivedGlobalBool(CreateGameProperty.AllowOreProspecting)
                && Data.Instance.defaultRecipeDefs.TryGetValue(RecipeType.ResearchOrePlacement, out Recipe prospectRecipe))
            {
                Recipe copy = Recipe.GetCopy(prospectRecipe);
                Crafting.recipeCache[RecipeType.ResearchOrePlacement] = copy;
            }
        }
        
        // apply overrides
        foreach (KeyValuePair<EntityId, EntityOverride> entry in ruleSet.overrides)
        {
            EntityId entityId = entry.Key;
            EntityOverride entityOverride = entry.Value;
            // The case is chosen from the override's own entityId, while the typed value is read
            // from the dictionary key.
            switch (entityOverride.entityId.type)
            {
                case EntityType.Building:
                    if (entry.Key.TryAsBuilding(out BuildingType bt))
                    {
                        BuildingDef bd = Crafting.GetCachedBuildingDef(bt);
                        if (entityOverride.cost != null)
                        {
                            // Costs are replaced, not merged: the cached list is cleared and
                            // refilled from the override.
                            bd.cost.Clear();
                            bd.cost.AddList(entityOverride.cost);
                        }

                        // enabled is assigned for every building override, whether or not it
                        // carries a cost.
                        bd.enabled = entityOverride.isEnabled;

                        if (entityOverride.recipes != null)
                        {
                            // The list returned for the building is cleared and refilled in place
                            // with the override's recipe ids, stored as ints and cast back to
                            // RecipeType.
                            List<RecipeType> potentials = Crafting.PotentialRecipeTypesForBuilding(bt);
                            potentials.Clear();
                            foreach (int recipeInt in entityOverride.recipes)
                            {
                                potentials.Add((RecipeType)recipeInt);
                            }
                        }

                        // Each per-level table must be stored as int[]; a rule of any other type
                        // is ignored. The tables go through GameUtility.ClonedArray, and
                        // populationProvided is copied into a new array with Array.Copy.
                        if (entityOverride.TryGetEntityRule(CreateGameProperty.ObjectPropertyMaxCountPerTechLevel,
                                out object rule) 
                            && rule is int[] array)
                        {
                            bd.maxCountPerTechLevel = GameUtility.ClonedArray(array);
                        }
                        if (entityOverride.TryGetEntityRule(CreateGameProperty.ObjectPropertyMaxCountPerHappinessLevel,
                                out object rule2) 
                            && rule2 is int[] array2)
                        {
                            bd.maxCountPerHappinessLevel = GameUtility.ClonedArray(array2);
                        }
                        if (entityOverride.TryGetEntityRule(CreateGameProperty.ObjectPropertyMaxCountPerResearchLevel,
                                out object rule3) 
                            && rule3 is int[] array3)
                        {
                            bd.maxCountPerResearchLevel = GameUtility.ClonedArray(array3);
                        }
                        if (entityOverride.TryGetEntityRule(CreateGameProperty.ObjectPropertyPopulationProvided,
                                out object rule4) 
                            && rule4 is int[] array4)
                        {
                            bd.populationProvided = new int[array4.Length];
                            Array.Copy(array4, bd.populationProvided, array4.Length);
                        }

                        if (entityOverride.TryGetEntityRule(CreateGameProperty.ObjectPropertyMaxWorkers,
                                out object rule5) && rule5 is int d) 
                        {
                            bd.maxWorkerCount = d;
                        }
                    }
                    break;
                case EntityType.Item:
                    if (entry.Key.TryAsItem(out ItemType it))
                    {

                        ItemDef def;
                        
                        // A custom item gets a new definition in the item cache, and is added to
                        // the physical item types when it counts as a default physical item.
                        if (entityId.isCustom)
                        {
                            def = new ItemDef(it);
                            Crafting.cachedItemDefs[it] = def;
                            // this needs to be updated after the full list of items is clear, below
                            if (Item.IsDefaultPhysicalItem(it, false))
                                Crafting.physicalItemTypes.Add(it);    
                        }
                        else
                        {
                            def = Crafting.cachedItemDefs[it];
                        }

                        
                        if (def != null)
                        {
                            def.enabled = entityOverride.isEnabled;

                            // The sprite is built from the icon bytes only when missing or marked
                            // stale, so repeated applications reuse it.
                            if (entityOverride.iconTextureBytes != null)
                            {
                                if (null == entityOverride.sprite || entityOverride.isIconSpriteStale)
                                {
                                    entityOverride.LoadIconSpriteFromTextureBytes();
                                }
                                def.sprite = entityOverride.sprite;
                                Item.UpdateItemImageData(def);
                            }
                            
                            
                            if(entityOverride.sellValue != null)
                            {
                                HouseSellData sellData = Crafting.GetOrCreateSellData(it);
                                
                                // Only the first entry of sellValue is used: it sets the coin type
                                // and amount and the loop breaks. Experience is then derived and
                                // happiness set to 1.
                                foreach (KeyValuePair<ItemType, int> entry2 in entityOverride.sellValue.items)
                                {
                                    sellData.coinType = entry2.Key;
                                    sellData.goldValue = entry2.Value;
                                    break;
                                }

                                sellData.xpValue = sellData.DerivedXpValue();
                                sellData.happinessValue = 1;
                            }
                            
                            // These rules run after sellValue, so an explicit experience value
                            // here overrides the derived one. Each rule applies only when stored
                            // with the expected type: float for durations, int for experience and
                            // categories.
                            if (entityOverride.rules != null)
                            {
                                if (entityOverride.rules.TryGetValue(CreateGameProperty.ObjectPropertyHappinessDuration, out object rule1) && rule1 is float range)
                                {
                                    HouseSellData sellData = Crafting.GetOrCreateSellData(it);
                                    sellData.happinessDuration = range;
                                }
                                if (entityOverride.rules.TryGetValue(CreateGameProperty.ObjectPropertyXpValue, out object rule2) && rule2 is int xp)
                                {
                                    HouseSellData sellData = Crafting.GetOrCreateSellData(it);
                                    sellData.xpValue = xp;
                                }
                                if (entityOverride.rules.TryGetValue(CreateGameProperty.ObjectPropertyConsumptionTime, out object rule3) && rule3 is float duration)
                                {
                                    HouseSellData sellData = Crafting.GetOrCreateSellData(it);
                                    sellData.consumptionDuration = duration;
                                }
                                if(entityOverride.rules.TryGetValue(CreateGameProperty.ObjectPropertySatisfactionCategory, out object rule4) && rule4 is int satType)
                                {
                                    HouseSellData sellData = Crafting.GetOrCreateSellData(it);
                                    sellData.satisfactionCategory = (ItemType)satType;                                    
                                }
                                
                                // Changing the sell category also recomputes which building sells
                                // the item.
                                if(entityOverride.rules.TryGetValue(CreateGameProperty.ObjectPropertySellCategory, out object rule5) && rule5 is int sellType)
                                {
                                    HouseSellData sellData = Crafting.GetOrCreateSellData(it);
                                    sellData.marketFilter = (ItemType)sellType;
                                    sellData.derivedSellBuilding = sellData.SellableBuilding();
                                } 
                            }
                        }
                    }

                    break;
                case EntityType.Recipe:
                    if (entityId.TryAsRecipe(out RecipeType rt))
                    {
                        Recipe re;
                        // Custom recipes start as new Recipe objects in the cache; others edit the
                        // cached recipe.
                        if (entityId.isCustom)
                        {
                            re = new Recipe(rt);
                            Crafting.recipeCache[rt] = re;
                        }
                        else
                        {
                            re = Crafting.GetRecipe(rt);
                        }
                        
                        if (re != null)
                        {
                            re.enabled = entityOverride.isEnabled;

                            if (entityOverride.inputs != null)
                            {
                                re.inputs.Clear();
                                re.inputs.AddList(entityOverride.inputs);
                            }
                            
                            if (entityOverride.outputs != null)
                            {
                                re.outputs.Clear();
                                re.outputs.AddList(entityOverride.outputs);
                            }
                            
                            if (entityOverride.productionTime != null)
                            {
                                re.craftingTime = entityOverride.productionTime.value;
                            }

                            if (entityOverride.TryGetEntityRule(CreateGameProperty.ObjectPropertyCategory,
                                    out object p1) 
                                && p1 is int cat)
                            {
                                re.category = (RecipeCategory)cat;
                            }
                            
                            if (entityOverride.TryGetEntityRule(CreateGameProperty.ObjectPropertyTier,
                                    out object p2) 
                                && p2 is int tier)
                            {
                                re.tradeLevel = tier;
                            }
                            
                            // External resources are cleared when a list exists and rebuilt from
                            // the override's ItemList.
                            if (entityOverride.TryGetEntityRule(CreateGameProperty.ObjectPropertyNaturalResourceInput,
                                    out object p3)
                                && p3 is ItemList list)
                            {
                                re.externallyRequiredResources?.Clear();
                                foreach (KeyValuePair<ItemType, int> entry2 in list.items)
                                {
                                    ItemCount itemCount = new ItemCount(entry2.Key, entry2.Value);
                                    re.AddExternalResource(itemCount);
                                }
                            }

                            // Runs after all edits so conversion and metadata reflect the
                            // overridden inputs, outputs and resources.
                            BackwardsCompatibility.ConvertManaPowerToPhysical(re);
                            re.FinalizeMetadata();
                        }
                    }
                    break;
                case EntityType.Structure:
                    if (entry.Key.TryAsStructure(out StructureType st))
                    {
                        var sd = Crafting.GetCachedStructureDef(st);
                        if (entityOverride.cost != null)
                        {
                            sd.cost.Clear();
                            sd.cost.AddList(entityOverride.cost);
                        }

                        sd.enabled = entry.Value.isEnabled;
                    }
                    break;
                case EntityType.CursorTool:
                    if (entry.Key.TryAsCursorTool(out CursorTool ct))
                    {
                        CursorToolDef def;
                        if (entityId.isCustom)
                        {
                            def = new CursorToolDef(ct);
                            Crafting.cursorToolCache[ct] = def;
                        }
                        else
                        {
                            def = Crafting.GetCachedCursorTool(ct);
                        }

                        if (def != null)
                        {
                            def.enabled = entityOverride.isEnabled;
                            if (entityOverride.cost != null)
                            {
                                def.cost.Clear();
                                def.cost.AddList(entityOverride.cost);
                            }
                        }
                    }
                    break;
                case EntityType.NaturalResource:
                    // Applies only when the resource has a cached definition and the override
                    // carries a bool preserve rule, which sets autoReplant.
                    if (entry.Key.TryAsNaturalResource(out NaturalResource nr) 
                        && Crafting.naturalResourceCache.TryGetValue(nr, out NaturalResourceDef naturalResourceDef) && entityOverride.TryGetEntityRule(CreateGameProperty.ObjectPropertyPreserveDepleted, out object preserveRule) && preserveRule is bool preserve)
                    {
                        naturalResourceDef.autoReplant = preserve;
                    }
                    break;
                case EntityType.FarmingAction:
                    if (entry.Key.TryAsFarmingAction(out FarmingAction fa))
                    {
                        FarmingActionDef farmingActionDef;
                        if (entityId.isCustom)
                        {
                            farmingActionDef = new FarmingActionDef(fa);
                            Crafting.farmingActionCache[fa] = farmingActionDef;
                        }
                        else
                        {
                            farmingActionDef = Crafting.farmingActionCache[fa];
                        }

                        if (farmingActionDef != null)
                        {
                            farmingActionDef.enabled = entityOverride.isEnabled;
                            if (entityOverride.cost != null)
                            {
                                farmingActionDef.cost.Clear();
                                farmingActionDef.cost.AddList(entityOverride.cost);
                            }
                        }
                    }
                    break;
                case EntityType.ItemConveyor:
                    if (entry.Key.TryAsConveyor(out ItemType ic))
                    {
                        AgentDefinition def;
                        if (entityId.isCustom)
                        {
                            def = new AgentDefinition(ic);
                            Crafting.agentDefinitionCache[ic] = def;
                        }
                        else
                        {
                            def = Crafting.agentDefinitionCache[ic];
                        }

                        if (def != null)
                        {
                            def.enabled = entityOverride.isEnabled;

                            if (entityOverride.cost != null)
                            {
                                def.cost.Clear();
                                def.cost.AddList(entityOverride.cost);
                            }
                            // Slot capacity is stored only when the rule is an int;
                            // RefreshRuleEffects makes live agents and rail carts recalculate
                            // their capacity.
                            if (entityOverride.TryGetEntityRule(CreateGameProperty.ObjectPropertyInventorySlotCapacity,
                                    out object rule) 
                                && rule is int slots)
                            {
                                def.inventorySlotSize = slots;
                            }
                        }
                    }
                    break;
            }
        }
        
    }

    /// <summary>
    /// Resets progression to the start conditions: a new TutorialManager, completed research from
    /// the positive starting entries, currencies earned into an emptied player inventory, tech and
    /// population levels, the inventory of one base if any, and the purchased territory.
    /// </summary>
    public void ApplyStartConditions()
    {
        researchCompleted.Clear();
        // A new TutorialManager replaces the old one, discarding its state.
        tutorialManager = new TutorialManager();

        foreach (KeyValuePair<ItemType, int> researchEntry in startConditions.startingResearch.items)
        {
            if (researchEntry.Value > 0)
            {
                researchCompleted.AddItem(researchEntry.Key, researchEntry.Value);
            }
        }

        // Cleared before crediting so starting currencies are not stacked on top of an earlier
        // game's.
        _playerInventory.Clear();
        
        // no extra adjustment here - these are the base amounts no matter the map size
        EarnCurrencyFromList(startConditions.startingResources);
        
        numTechLevelsGained = startConditions.numBaseUpgrades;
        numPopulationLevelsGained = startConditions.populationLevel;

        if (BuildingManager.TryGetAnyBase(out Base b))
        {
            b.inventory.Clear();
            
            foreach (KeyValuePair<ItemType, int> entry in startConditions.startingResources.items)
            {
                if (Item.IsDefaultPhysicalItem(entry.Key, true) && entry.Value > 0)
                {
                    b.inventory.AddItem(entry.Key, entry.Value, SlotFilter.None);
                }
            }
        }

        // A positive radius r purchases the square of chunks from -r to r-1 on both axes, and
        // CoordBounds is set to the same square: r = 2 gives x and z in -2..1, 16 coords. Without
        // a radius the terrain manager's default purchase state applies.
        if (startConditions.startingTerritoryRadius > 0)
        {
            TerrainManager.Instance.purchasedCoords.Clear();
            CoordBounds.minX = -startConditions.startingTerritoryRadius;
            CoordBounds.minZ = -startConditions.startingTerritoryRadius;
            CoordBounds.maxX = startConditions.startingTerritoryRadius - 1;
            CoordBounds.maxZ = startConditions.startingTerritoryRadius - 1;
            for (int x = CoordBounds.minX; x <= CoordBounds.maxX; ++x)
            {
                for (int z = CoordBounds.minZ; z <= CoordBounds.maxZ; ++z)
                {
                    TerrainManager.Instance.purchasedCoords.Add(new Coord(x, z));
                }
            }
        }
        else
        {
            TerrainManager.Instance.SetDefaultPurchaseState();
        }
            
    }

    /// <summary>
    /// True when any output of the recipe instance is in obsoleteResearchList.
    /// </summary>
    public bool IsObsoleteResearch(RecipeInstance recipeInstance)
    {
        foreach (ItemCount entry in recipeInstance.outputs)
        {
            if(obsoleteResearchList.Contains(entry.itemType))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Finds the research recipe for the knowledge item and makes each school assigned to it rescan
    /// its recipe state from ProductionState.None.
    /// </summary>
    public void RestartInfiniteResearch(ItemType knowledgeType)
    {
        // asssume it is no longer obsolete
        RecipeType researchType = Research.ResearchTypeForKnowledgeItem(knowledgeType);
        HashSet<Building> schools = BuildingManager.Instance.buildings.GetList(BuildingType.School);
        if (schools != null)
        {
            foreach (Building b in schools)
            {
                if (b.IsRecipeTypeAssigned(researchType))
                {
                    b.ScanForRecipeState(ProductionState.None);
                }
            }
        }
    }

    /// <summary>
    /// Deactivates, in every school, the research recipe of each obsolete item and redraws the
    /// action panel if it shows that school. The flag is lowered even when there are no schools,
    /// and obsoleteResearchList itself is left unchanged.
    /// </summary>
    public void RemoveObsoleteResearch()
    {
        // for each obsolete entry, we currently only have schools with things in cachedResearchList
        HashSet<Building> schools = BuildingManager.Instance.buildings.GetList(BuildingType.School);

        if (schools != null)
        {
            foreach (ItemType t in obsoleteResearchList)
            {
                RecipeType r = Research.ResearchTypeForKnowledgeItem(t);
                foreach (Building b in schools)
                {
                    if (b.IsRecipeTypeAssigned(r))
                    {                       
                        b.SetActiveRecipe(r, false);
                        Menu.Instance.actionButtonPanel.RedrawIfDisplaying(b);
                    }
                }
            }
        }

        IsObsoleteResearchFlagged = false;
    }
    
    void ShowResearchCompleteMessage()
    {
    }

    /// <summary>
    /// Reacts to a completed research: civics and house-max items recompute caps; infinite research
    /// recalculates every production modifier and the matching speed caches; finite research is
    /// marked obsolete. It then queues a completion notification with any new unlock facts, records
    /// a stat, refreshes the research panel and tutorial, and may queue one pro tip.
    /// </summary>
    public void OnCompletedResearch(ItemType type, int level)
    {
        if (
            type == ItemType.KnowledgeCivics1 
            || type == ItemType.KnowledgeCivics2 
            || type == ItemType.KnowledgeCivics3 
            || type == ItemType.KnowledgeCivics4 
            || type == ItemType.KnowledgeCivics5 
            || type == ItemType.KnowledgeHouseMax1 
            || type == ItemType.KnowledgeHouseMax2
            || type == ItemType.KnowledgeHouseMax3
            || type == ItemType.KnowledgeHouseMax4
            || type == ItemType.KnowledgeHouseMax5
            || type == ItemType.KnowledgeHouseMax6
            || type == ItemType.KnowledgeHouseMax7
            || type == ItemType.KnowledgeHouseMax8
            || type == ItemType.KnowledgeHouseMax9
            || type == ItemType.KnowledgeHouseMax
            )
        {
            CalcPopulationMetadata();
            Menu.Instance.backgroundStatusPanel.isStale = true;
        }
        
        // Infinite research can change global bonuses, so every building's production modifier is
        // recalculated, not only the stale ones.
        if (Item.IsInfiniteResearch(type))
        {
            CalcAllStaticProductionModifiers();

            // Belt speed research refreshes the cached belt speed, each conveyor belt structure
            // type, and every in-use AutoMover; mana pipe speed refreshes the cache and every
            // in-use pooled mana pipe item; omni pipe speed refreshes only the cache.
            if (type == ItemType.KnowledgeBeltSpeed)
            {
                AutoMover.CalcBeltSpeed(); // recalc cache
                
                if (type == ItemType.KnowledgeBeltSpeed)
                {
                    BuildingManager.RecalcBeltType(StructureType.ConveyorBeltWooden);
                    BuildingManager.RecalcBeltType(StructureType.ConveyorBeltCloth);
                    BuildingManager.RecalcBeltType(StructureType.ConveyorBelt);
                    BuildingManager.RecalcBeltType(StructureType.ConveyorBeltMagic);
                }
                
                foreach (AutoMover rail in AgentManager.Instance.inUseAutoMovers)
                {
                    rail.RecalcSpeed();
                }
            }
            else if (type == ItemType.KnowledgeManaPipeSpeed)
            {
                AutoMover.CalcBeltSpeed(); // recalc cache
                foreach (PipeItemComponent component in AgentManager.Instance.pipeItemComponentPool.inUseObjects.Values)
                {
                    if (component.worldEntity is ManaPipeItem item)
                    {
                        item.RecalcSpeed();
                    }
                }
            }
            else if (type == ItemType.KnowledgeOmniPipeSpeed)
            {
                AutoMover.CalcBeltSpeed();
            }
        }
        else
        {
            // Finite research is done once complete, so its item goes on the obsolete list and
            // schools still assigned to it are cleared by RemoveObsoleteResearch.
            obsoleteResearchList.Add(type);
            IsObsoleteResearchFlagged = true;
        }

        // Deep mining research triggers a rescan of mining networks.
        RecipeType rt = Research.ResearchTypeForKnowledgeItem(type);
        if (rt == RecipeType.ResearchDeepMining)
        {
            BuildingManager.ScanStaleMiningNetworks(true);
        }

        string resultDescription = TextDisplay.DescriptionForItem(type);
        string resultLabel;

        // Infinite research is labelled with its new level; finite research with the completion
        // message of its research recipe.
        if (Item.IsInfiniteResearch(type))
        {
            int at = Research.LevelOfKnowledge(type);
            resultLabel = TextDisplay.LabelForLeveledKnowledge(type, at);
        }
        else
        {
            resultLabel = TextDisplay.ResearchCompletionMessage(rt);
            resultDescription = TextDisplay.DescriptionForItem(type);
        }

        Notification n = new Notification(resultLabel, IconManager.SpriteForItem(type), rt);
        n.isInfiniteResearchCompletion = Item.IsInfiniteResearch(type);
        n.tutorialText = resultDescription;
        // Unlock facts produced by the tutorial manager ride along as sub-notifications.
        var facts = tutorialManager.NewUnlockNotifications();
        if (facts != null)
        {
            n.subNotifications = facts;
        }
        Menu.Instance.notificationPanel.PlayOrQueueNotification(n);
        
        if (CanEarnAchievements())
        {
            Platform.Instance.AddStat(StatType.ResearchCompleted, 1);   
        }

        Menu.Instance.researchPanel.isLayoutStale = true;
        if (Menu.Instance.researchPanel.IsVisible())
        {
            Menu.Instance.researchPanel.UpdateDisplay();
        }

        tutorialManager.OnResearchCompleted(type);
        // Pro tips appear only when this player preference is on, and at most one per research
        // item.
        if (Preferences.GetBoolValue("PrefInterfaceKeyInformationalPopups"))
        {
            if (type == ItemType.KnowledgeFarming)
            {
                Menu.Instance.notificationPanel.PlayOrQueueNotification(ProTip.Farming, NotificationPresentationMode.SinglePopup);
            }
            else if (type == ItemType.KnowledgeMagicTransmission)
            {
                Menu.Instance.notificationPanel.PlayOrQueueNotification(ProTip.ManaTransmission, NotificationPresentationMode.SinglePopup);
            }
            else if (type == ItemType.KnowledgeManaPower)
            {
                Menu.Instance.notificationPanel.PlayOrQueueNotification(ProTip.ManaPower, NotificationPresentationMode.SinglePopup);
            }
            else if (type == ItemType.KnowledgeChute)
            {
                Menu.Instance.notificationPanel.PlayOrQueueNotification(ProTip.Chutes, NotificationPresentationMode.SinglePopup);
            }
            else if (type == ItemType.KnowledgeBeltWooden)
            {
                Menu.Instance.notificationPanel.PlayOrQueueNotification(ProTip.Belts, NotificationPresentationMode.SinglePopup);
            }
            else if (type == ItemType.KnowledgeLogicIntermediate)
            {
                Menu.Instance.notificationPanel.PlayOrQueueNotification(ProTip.Logistics, NotificationPresentationMode.SinglePopup);
            }
            else if (type == ItemType.KnowledgeRailwayWooden || type == ItemType.KnowledgeRailway)
            {
                Menu.Instance.notificationPanel.PlayOrQueueNotification(ProTip.Rails, NotificationPresentationMode.SinglePopup);
            }
            else if (type == ItemType.KnowledgeDeepMining)
            {
                Menu.Instance.notificationPanel.PlayOrQueueNotification(ProTip.MineShafts, NotificationPresentationMode.SinglePopup);
            }
        }
        
        if (Menu.Instance.actionButtonPanel.IsShowingResearch())
        {
            Menu.Instance.actionButtonPanel.isLayoutStale = true;
        }
    }

    /// <summary>
    /// Returns the highest base upgrade level plus one, or 0 with no bases. Example: bases with
    /// upgrade levels 0 and 2 give 3.
    /// </summary>
    public int CurrentMaxBaseLevel()
    {
        // find max base level
        int maxFound = 0;
        if (BuildingManager.TryGetBuildingsOfType(BuildingType.Base, out HashSet<Building> bases))
        {
            foreach (Building b in bases)
            {
                int startingLevel = b.LevelOfUpgrade(RecipeType.UpgradeBase) + 1;
                if (startingLevel > maxFound)
                {
                    maxFound = startingLevel;
                }
            }
        }

        return maxFound;
    }

    public void CalcPopulationMetadata()
    {
        // find max base level
        baseLevel = CurrentMaxBaseLevel();
        
        // Order matters: baseLevel is set above before CalcPopulationMax reads it, and caps are
        // computed before population is recounted.
        baseMax = MaxForBuildingType(BuildingType.Base); // number purchasable
        baseCurrent = 0;
        // find number built
        if (BuildingManager.TryGetBuildingsOfType(BuildingType.Base, out HashSet<Building> bases))
        {
            // Counts the whole Base building set, while CalcHouseMax tests completed bases.
            baseCurrent = bases.Count;
        }
        
        CalcHouseMax();
        CalcHouseCurrent();
        CalcPopulationMax();
        CalculatePopulation();
    }

    public void AssessResumedTutorial()
    {
        tutorialManager?.AssessFlagsFromGameState();
    }

    /// <summary>
    /// Final setup once a map's objects exist, for created and loaded maps alike: terrain and
    /// water, happiness, UI refresh, overlay visibility, shared inventory, tutorial lock state,
    /// hotbars and alert states. loadState becomes Loaded before TargetManager and cursor setup,
    /// and the file source picks the entry: campaign maps start a Cutscene without calling
    /// FinalizeEnterGame here; other maps animate or jump the camera and enter the game at once.
    /// </summary>
    public void OnGameObjectsLoaded()
    {
        TerrainManager.SetWaterPlaneState(true);

        if (allowTerrainPurchases)
        {
            TerrainManager.Instance.DisplayUnpurchasedTerrain();
        }
        
        ZoneManager.SetStale(); //force a recalc because we have real resources to work with
            
        CalcHappinessMetadata(); // No delay - OK because initialized with base nav chunks
        
        // do fade before populating menu - makes menu look cleaner
        Menu.Instance.blackout.FadeToClear(0.5f);

        Menu.Instance.backgroundStatusPanel.isStale = true;
        Menu.Instance.buildActionPanel.isLayoutStale = true; // possibly stale due to base house max or base count changing
        Menu.Instance.buildActionPanel.actionStatusBar.isStale = true;
        if (null != Menu.Instance.victoryConditionsPanel)
        {
            Menu.Instance.victoryConditionsPanel.isLayoutStale = true;    
        }
        
        LoadDisplayRecipe();
        
        Menu.Instance.baseLevelPanel.UpdateProgress();
        
        Menu.Instance.SetTargetOverlayState(StructureOverlayLayer.Terrain);
        foreach (OverlayLayerConfig config in Data.Instance.visibleOverlayLayers)
        {
            Menu.Instance.UpdateOverlayStructureVisibility(config.layer, false);
        }

        // Rebuilt directly rather than through the stale flag, so the totals exist before the
        // tutorial lock state and hotbars are loaded.
        RecalcSharedInventory();
        
        tutorialManager?.LoadCurrentLockedState();

        Menu.Instance.hotbarPanel.LoadConfigIndex(currentHotbarIndex);
        Menu.Instance.hotbarPanel.RefreshAll();

        // The alert queue is emptied before every building and structure recomputes its alert
        // state.
        BlockManager.Instance.entityAlertQueue.Clear();
        
        foreach (KeyValuePair<BuildingType, HashSet<Building>> pair in BuildingManager.Instance.buildings.dictionary)
        {
            foreach (Building entity in pair.Value)
            {
                entity.CalcEntityAlertState();
            }
        }
        
        foreach (KeyValuePair<StructureType, HashSet<Structure>> pair in BuildingManager.Instance.structures.dictionary)
        {
            foreach (Structure entity in pair.Value)
            {
                entity.CalcEntityAlertState();
            }
        }

        // Pads the item hotbar with ItemType.None up to the panel's fixed size, so shorter saved
        // lists still fill every slot.
        while (inventoryHotbarItems.Count < InventoryPanel.InventoryHotbarSize)
        {
            inventoryHotbarItems.Add(ItemType.None);
        }

        loadState = LoadState.Loaded;
        TargetManager.FixInvalidTargets();
        CustomCursor.Instance.Initialize();
        MusicPlayer.Instance.TryFadeOutTitleSong();
        
        // Only a PlatformSteam platform fetches info for the associated file ids, with no callback
        // passed.
        if (Platform.Instance is PlatformSteam p)
        {
            foreach (string s in associatedFileIds)
            {
                p.DownloadFileInfo(s, null);
            }    
        }

        if (currentFileSource == FileSource.StreamingCampaign)
        {
            instance.gameState = GameState.Cutscene;
            CameraManager.Instance.AnimateCampaignMap(campaignNum);
        }
        else if (currentFileSource == FileSource.None)
        {
            CameraManager.Instance.AnimateInstantMap();
            FinalizeEnterGame();
        }
        else
        {
            CameraManager.Instance.welcomeAnimation.JumpToState(false);
            FinalizeEnterGame();
        }
    }

    /// <summary>
    /// Enters play: the gameState setter resets snapshotCountdown, the tutorial reassesses two
    /// units of menu time later, and monitored items are cached after tutorial flags are assessed,
    /// since CacheMonitoredItems reads the current tutorial conditions.
    /// </summary>
    public void FinalizeEnterGame()
    {
        instance.gameState = GameState.InGame;
        tutorialAssessCountdown = 2;
        AssessResumedTutorial();
        CacheMonitoredItems();
        Menu.Instance.PresentGameUI();
        EnvironmentalAudioPlayer.Instance.QueueStateCheck();
        hasLoadedGameMap = true;
    }

    /// <summary>
    /// Table lookup for levels 1 to 10, e.g. level 3 returns 120; any other level, including 0 or
    /// 11, returns 1.
    /// </summary>
    public static int ExpForTownLevel(int level)
    {
        switch (level)
        {
            case 1:
                return 20;
            case 2:
                return 50;
            case 3:
                return 120;
            case 4:
                return 200;
            case 5:
                return 400;
            case 6:
                return 1000;
            case 7:
                return 2500;
            case 8:
                return 5000;
            case 9:
                return 10000;
            case 10:
                return 25000;
        }
        return 1;
    }

    /// <summary>
    /// Slow operation - mainly for UI elements
    /// </summary>
    public bool HasPausedResourcesForRecipe(RecipeInstance recipeInstance)
    {
        // The flag skips the input scan whenever nothing is paused.
        if (!isAnyItemPaused)
        {
            return false;
        }

        foreach (ItemCount entry in recipeInstance.inputs)
        {
            if (pausedItemList.Contains(entry.itemType))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Example: knowledge level 3 gives 0.5 + 0.3 = 0.8.
    /// </summary>
    public float BonusPerOmnistoneLevel()
    {
        return .5f + (Research.LevelOfKnowledge(ItemType.KnowledgeOmniUpgradePower) * .1f); // 50% base, +10% per level
    }

    /// <summary>
    /// Toggles pausing of an item. Unpausing recomputes isAnyItemPaused and rescans buildings in
    /// SharedInputPaused; pausing only records the item. For a coin, the matching coin booster is
    /// set to the new paused state.
    /// </summary>
    public void ToggleItemConsumptionPause(ItemType itemType)
    {
        if (pausedItemList.Contains(itemType))
        {
            pausedItemList.Remove(itemType);
            isAnyItemPaused = pausedItemList.Count > 0;
            BuildingManager.ScanAllBuildingsForState(ProductionState.SharedInputPaused);
        }
        else
        {
            pausedItemList.Add(itemType);
            isAnyItemPaused = true;
        }

        // True after a pause, false after an unpause.
        bool coinState = pausedItemList.Contains(itemType);

        if (itemType == ItemType.Gold) {
            BuildingManager.SetCoinBoosterState(ItemType.UtilityYellowCoinBoost, coinState);
        } else if (itemType == ItemType.RedCoin) {
            BuildingManager.SetCoinBoosterState(ItemType.UtilityRedCoinBoost, coinState);
        } else if (itemType == ItemType.BlueCoin) {
            BuildingManager.SetCoinBoosterState(ItemType.UtilityBlueCoinBoost, coinState);
        } else if (itemType == ItemType.PurpleCoin) {
            BuildingManager.SetCoinBoosterState(ItemType.UtilityPurpleCoinBoost, coinState);
        }
    }

    /// <summary>
    /// True outside InGame unless a map is loading, e.g. in MapEditor or Victory while loadState is
    /// not LoadingMap.
    /// </summary>
    public static bool ForceDummyResources()
    {
        return instance.gameState != GameState.InGame && !(LoadState.LoadingMap == loadState);
    }

    /// <summary>
    /// Slow operation should not be run in an update function
    /// </summary>
    public bool HasSharedResourcesForRecipe(RecipeInstance recipeInstance)
    {
        // Only currency inputs are checked, against the player inventory; creative mode passes
        // everything.
        if (instance.creativeMode)
        {
            return true;
        }
        // find all coin requirements and test accordingly
        foreach (ItemCount entry in recipeInstance.inputs)
        {
            if (Item.IsCurrency(entry.itemType)
                && !HasSharedResource(entry.itemType, entry.count))
            {
                return false;
            }
        }

        return true;
    }
    
    /// <summary>
    /// Reads the player inventory rather than sharedInventory, and does not check creative mode.
    /// </summary>
    public bool HasSharedResource(ItemType currencyType, int costAmount)
    {
        return instance._playerInventory.Count(currencyType) >= costAmount;
    }
    
    /// <summary>
    /// With ConditionalAttribute, calls to both Log methods are removed at compile time unless
    /// LOG_GAME_MANAGERX is defined where they are called.
    /// </summary>
    [Conditional("LOG_GAME_MANAGERX")]
    public void Log(string s)
    {
    }

    [Conditional("LOG_GAME_MANAGERX")]
    public void Log(string s, bool print)
    {
        if (print)
        {
            UnityEngine.Debug.Log("DEVLOG:" + s);
        }
    }

    /// <summary>
    /// Every terrain container switches to the Full display type whichever mode is set.
    /// </summary>
    public void SetWorldEditingMode(bool mode)
    {
        worldEditingMode = mode;
        TerrainManager.Instance.AssignAllContainerStates(TerrainDisplayType.Full);
    }

    /// <summary>
    /// After a rule set file loads, rule sets are reapplied; any successful misc file then
    /// refreshes all rule effects and the modal panel is confirmed and hidden. Failures are only
    /// logged.
    /// </summary>
    public void OnLoadResultMiscFile(LoadResult result)
    {
        if (result.status == LoadResultStatus.OK)
        {
            if (result.fileType == FileType.RuleSet)
            {
                ApplyAllRuleSets();
            }
            RefreshRuleEffects(true, CreateGameProperty.None);
            
            Menu.Instance.modalMessagePanel.ShowConfirmMessage();
            Menu.Instance.modalMessagePanel.Hide();
        }
        else
        {
            UnityEngine.Debug.LogError("Error loading: " + result.status);
        }
    }

    /// <summary>
    /// Handles a finished save load. On success it settles the file name and source, positions the
    /// camera by source, records user files as last played, and either prepares the launch menu for
    /// utility maps or applies rule sets and finishes loading. A missing file shows a message; any
    /// other failure clears the map and opens the persistent data folder.
    /// </summary>
    public void OnLoadResultSaveFile(LoadResult result)
    {
        if (result.status == LoadResultStatus.OK)
        {
            // An autosave restore keeps the existing name instead of taking the file's display
            // name.
            if (!isRestoredFromAutosave)
            {
                // on startup
                currentFileName = result.displayName;
            }

            FileSource targetFileSource;

            // PlatformStorage is resolved to the platform's current file source at load time.
            if (result.fileSource == FileSource.PlatformStorage)
            {
                // need to determine if the steam workshop is desired
                targetFileSource = Platform.Instance.GetFileSource();
            }
            else
            {
                targetFileSource = result.fileSource;
            }

            if (result.fileSource == FileSource.StreamingCampaign)
            {
                CameraManager.Instance.ResetView();
            }
            else if (result.fileSource == FileSource.StreamingTutorial)
            {
                // open a space to show tutorial
                PrepareTutorialMap();
            }
            else if (result.fileSource == FileSource.Utility)
            {
                CameraManager.Instance.SetLaunchMapView();
            }
            
            if (result.fileSource == FileSource.WorkshopSubscribed
                || result.fileSource == FileSource.UserCreatedWorkshopFiles
                || result.fileSource == FileSource.StreamingCampaign
                || result.fileSource == FileSource.StreamingTutorial
                || result.fileSource == FileSource.Utility
                || result.fileSource == FileSource.BuiltIn) 
            {
                currentFileName = null; // forces save when game is proceeded from + ensures no references to outdated local/steam files
            }

            // The resolved source is stored, not the raw one from the result.
            currentFileSource = targetFileSource;
            currentFileType = result.fileType;

            // we store PlatformStorage because the next time you load, you aren't guaranteed that the same context exists (ex: workshop availability)
            // only load local gener from last played
            if (currentFileSource != FileSource.StreamingTutorial 
                && currentFileSource != FileSource.StreamingCampaign
                && currentFileSource != FileSource.Utility
                && currentFileSource != FileSource.BuiltIn)
            {
                PlayerPrefs.SetString("LastSavedGame", currentFileName);
                PlayerPrefs.SetString("LastSavedFileType", result.fileType.ToString());
            }

            if (currentFileSource == FileSource.Utility)
            {
                // go to post launch menu processing
                PostProcessLoadedLaunchMenu();
                Menu.Instance.blackout.FadeToClear(0.5f);
            }
            else
            {
                // Rule sets are applied before OnGameObjectsLoaded so the caches it and the UI
                // read already hold the file's rules.
                ApplyAllRuleSets();
                OnGameObjectsLoaded();
            }
        }
        else if (result.status == LoadResultStatus.NoSaveFileFound)
        {
            Menu.Instance.blackout.FadeToClear(0f);
            Menu.Instance.modalMessagePanel.ShowOKMessage("No save file found", MenuFunction.Load);
        }
        else
        {
            BlockManager.Instance.ClearTerrainGeneratorProperties();
            ClearMap();
            Menu.Instance.blackout.FadeToClear(0f);
            // Opens the application's persistent data folder through Application.OpenURL.
            Application.OpenURL(Application.persistentDataPath);
            Menu.Instance.modalMessagePanel.ShowOKMessage("Error loading game - please send output_log to developer", MenuFunction.Load);
        }
    }
    
    /// <summary>
    /// Empties the player inventory and every base inventory, and marks the shared inventory stale
    /// only when bases exist.
    /// </summary>
    void PrepareTutorialMap()
    {
        CameraManager.Instance.SetDefaultTutorialView();
        
        // dont include them because the map owner will clear out its inventory first
        Instance._playerInventory.Clear();

        if (BuildingManager.TryGetBuildingsOfType(BuildingType.Base, out HashSet<Building> bases))
        {
            foreach (Building b in bases)
            {
                b.inventory.Clear();
            }

            isSharedInventoryStale = true;
        }
    }

    /// <summary>
    /// Pushes rule changes onto live objects. Population metadata is always recomputed; house
    /// consumers, rail cart gravity and goods filters, population and agent inventory capacities
    /// are refreshed when refreshAll is set or affectedCategory matches; tutorial lock state is
    /// reloaded last.
    /// </summary>
    public void RefreshRuleEffects(bool refreshAll, CreateGameProperty affectedCategory)
    {   
        CalcPopulationMetadata();

        if (null != Menu.Instance.houseHappinessPanel)
        {
            Menu.Instance.houseHappinessPanel.isStale = true;
        }
        
        // need to look at all houses at this point
        // need to recalc cached houses to accommodate this
        if (refreshAll || affectedCategory == CreateGameProperty.ObjectPropertySatisfactionCategory)
        {
            foreach (Building b in BuildingManager.Houses())
            {
                // Only houses that already have an item consumer are reconfigured.
                if (b is House h && null != h.itemConsumer)
                {
                    h.ConfigureItemConsumer();                
                }
            }
        }
        
        if (refreshAll || affectedCategory == CreateGameProperty.MinecartsUseGravity)
        {
            foreach (RailCart r in AgentManager.Instance.railCarts)
            {
                r.ApplyGravityRule();
            }
        }
        
        if (refreshAll || affectedCategory == CreateGameProperty.MinecartInventoryRestricted)
        {
            foreach (RailCart r in AgentManager.Instance.railCarts)
            {
                // Only the two rail cart types whose filter ApplyRuleSet changes recompute
                // accepted goods.
                if (r.type == ItemType.RailCart || r.type == ItemType.RailCartWooden)
                {
                    r.CalcAcceptedGoodsCache();
                }
            }
        }

        if (refreshAll || affectedCategory == CreateGameProperty.ObjectPropertyPopulationProvided)
        {
            CalcPopulationMetadata();
        }
        
        if(refreshAll || affectedCategory == CreateGameProperty.ObjectPropertyInventorySlotCapacity)
        {
            foreach (ItemAgent agent in AgentManager.Instance.agents)
            {
                agent.RecalculateInventoryCapacity();
            }
            
            foreach (RailCart agent in AgentManager.Instance.railCarts)
            {
                agent.RecalculateInventoryCapacity();
            }
        }
        
        TutorialManager.Instance.LoadCurrentLockedState();
    }
    
    /// <summary>
    /// Quick save needs a known name; ClearGameState nulls it, and so does loading from workshop,
    /// campaign, tutorial, utility or built-in sources.
    /// </summary>
    public bool CanQuickSave()
    {
        return currentFileName != null;
    }

    /// <summary>
    /// Tutorial and utility maps never prompt; others prompt when changed while in game or after
    /// victory.
    /// </summary>
    public bool ShouldPromptForSave()
    {
        if (currentFileSource == FileSource.StreamingTutorial || currentFileSource == FileSource.Utility)
        {
            return false;
        }

        return isSaveFileStale && (gameState == GameState.InGame || gameState == GameState.Victory);
    }
    
    public void TestForVictory()
    {
    }
    
    /// <summary>
    /// Declares victory at most once per game; ClearGameState resets hasAchievedVictory.
    /// </summary>
    public void TryConfirmVictory()
    {
        if (!hasAchievedVictory && victoryConditions.IsMet())
        {
            DeclareVictory();
        }
    }

    /// <summary>
    /// Unpins the victory panel and returns to play through the gameState setter.
    /// </summary>
    public void ContinueCampaignMap()
    {
        if (null != Menu.Instance.victoryPanel)
        {
            Menu.Instance.victoryPanel.isPinned = false;
        }
        Menu.Instance.HideAllModalPanels(false);
        gameState = GameState.InGame;
        TutorialManager.ShowUnlockNotifications();
    }
    
    /// <summary>
    /// Launch-menu maps get a fresh tutorial manager and are unpaused.
    /// </summary>
    public void PostProcessLoadedLaunchMenu()
    {
        tutorialManager = new TutorialManager();
        TimeManager.isManuallyPaused = false;
    }

    /// <summary>
    /// Campaign 1 starts the tutorial at Begin; later campaigns keep the new manager's default
    /// state, and hasBuiltBase is set for every campaign.
    /// </summary>
    public void PostProcessLoadedCampaign(int fileCampaignNum)
    {
        // configure tutorial setup completion, etc
        campaignNum = fileCampaignNum;
        tutorialManager = new TutorialManager();
        if (fileCampaignNum == 1)
            tutorialManager.currentState = TutorialState.Begin;

        tutorialManager.hasBuiltBase = true; // setup tutorial old flags
        hasAchievedVictory = false;
        TimeManager.isManuallyPaused = false;

        Menu.Instance.hotbarPanel.visibilityState = true;
        Menu.Instance.InitDefaultDisplay();
    }

    public bool CanModifyLockedBuildings()
    {
        return creativeMode;
    }

    /// <summary>
    /// True when any trading post has an assigned recipe producing t.
    /// </summary>
    public bool IsTradingPostOutput(ItemType t)
    {
        HashSet<Building> tradingPosts = BuildingManager.Instance.buildings.GetList(BuildingType.TradingPost);
        if (tradingPosts != null)
        {
            foreach (Building b in tradingPosts)
            {
                foreach (RecipeInstance ri in b.currentlyAssignedRecipes)
                {
                    if (ri.recipeTemplate.uniqueOutputs.Contains(t))
                        return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// All three read creativeMode; everythingUnlocked also honours ignoreResearchRequirements.
    /// </summary>
    public static bool isEditingWorld
    {
        get { return instance.creativeMode; }
    }

    public static bool removeBuildCosts
    {
        get { return instance.creativeMode; }
    }

    public static bool everythingUnlocked
    {
        get { return instance.creativeMode || instance.ignoreResearchRequirements; }
    }
    
    public static bool isClearing
    {
        get { return LoadState.Clearing == loadState; }
    }
    
    /// <summary>
    /// True only in LoadingMap, not during PostProcessingMap or Clearing.
    /// </summary>
    public static bool isLoading
    {
        get { return LoadState.LoadingMap == loadState; }
    }

    /// <summary>
    /// Available outside campaigns, or in any creative game.
    /// </summary>
    public bool IsWorldEditorAvailable()
    {
        return campaignNum == 0 || creativeMode;
    }

    /// <summary>
    /// Loads the player's global hotbars; when the file yields no list, the defaults are used. The
    /// list is cleared first because InitDefaultActionHotbar appends.
    /// </summary>
    public void LoadGlobalHotbars()
    {
        globalHotbarConfigRecords.Clear();
        FileMetadata metadata = new FileMetadata("GlobalHotbars.dat", FileSource.PlatformStorage, FileType.PlayerData);
        FileManager.FillOutMetadata(metadata);

        if (FileManager.TryLoadObject<List<HotbarConfigData>>(metadata) is List<HotbarConfigData> loadedData)
        {
            foreach (var entry in loadedData)
            {
                HotbarConfigRecord record = new HotbarConfigRecord();
                record.LoadFromData(entry);
                globalHotbarConfigRecords.Add(record);
            }
        }
        else
        {
            InitDefaultActionHotbar(globalHotbarConfigRecords);
        }
    }
    
    /// <summary>
    /// Serializes the records to the same file name that LoadGlobalHotbars reads.
    /// </summary>
    public void StoreGlobalHotbars()
    {
        List<HotbarConfigData> dataToStore = new List<HotbarConfigData>();
        foreach (var record in globalHotbarConfigRecords)
        {
            dataToStore.Add(record.GetData());
        }

        string fileName = "GlobalHotbars.dat";
        string content = FileManager.AsFileContents(dataToStore);
        Platform.Instance.WriteToPlatformFiles(fileName, FileType.PlayerData, content);
    }

    /// <summary>
    /// Rebuilds monitoredItems from the next tech milestone, when one remains, the current tutorial
    /// conditions and the victory conditions. Example: with 3 tech levels gained and 5 conditions,
    /// entry 3 is watched; with 5 gained, none.
    /// </summary>
    public void CacheMonitoredItems()
    {
        monitoredItems.Clear();
        if (numTechLevelsGained < Data.Instance.techLevelConditions.Count)
        {
            VictoryConditions techLevel = Data.Instance.techLevelConditions[numTechLevelsGained];
            AddToMonitoredItems(techLevel);
        }

        VictoryConditions tutorialConditions = TutorialManager.Instance.CurrentTutorialConditions();
        if (tutorialConditions != null)
        {
            AddToMonitoredItems(tutorialConditions);
        }
        
        AddToMonitoredItems(victoryConditions);
    }

    /// <summary>
    /// Adds the item types of production, owned-item and sales requirements, skipping null lists;
    /// duplicates collapse in the set.
    /// </summary>
    void AddToMonitoredItems(VictoryConditions vc)
    {
        if (vc.requiredProductionCounts != null)
        {
            foreach (RequiredProductionCount rp in vc.requiredProductionCounts)
            {
                monitoredItems.Add(rp.itemType);
            }
        }

        if (vc.requiredOwnedItems != null)
        {
            foreach (RequiredPlayerInventory rp in vc.requiredOwnedItems)
            {
                monitoredItems.Add(rp.itemType);
            }
        }

        if (vc.requiredItemSales != null)
        {
            foreach (RequiredItemSales rp in vc.requiredItemSales)
            {
                monitoredItems.Add(rp.itemType);
            }
        }
    }
    
    /// <summary>
    /// Raises the population level by one and refreshes caps through SetHousingLevel before
    /// notifications and the tutorial hook.
    /// </summary>
    public void UpgradeHousingLevel()
    {
        SetHousingLevel(numPopulationLevelsGained + 1);

        TutorialManager.ShowUnlockNotifications();
        if (!isLoading) tutorialManager.OnHousingLevelChanged();
        TestForVictory();
    }

    /// <summary>
    /// Sets the level absolutely and recomputes population metadata, since the lodge cap reads
    /// numPopulationLevelsGained.
    /// </summary>
    public void SetHousingLevel(int numLevelsGained)
    {
        numPopulationLevelsGained = numLevelsGained;
        CalcPopulationMetadata();

        Menu.Instance.milestonePanel.RebuildPopulationLevel();
        
        Menu.OnConditionStateChanged();
    }
    
    public void SetTechLevel(int numLevelsGained)
    {
        numTechLevelsGained = numLevelsGained;
        // Recached because the watched milestone is indexed by numTechLevelsGained.
        CacheMonitoredItems();
        Menu.Instance.milestonePanel.RebuildTechMilestones();
        Menu.OnConditionStateChanged();
    }
    
    /// <summary>
    /// Grants the achievement for each of campaigns 1 to 8 recorded as complete.
    /// </summary>
    public void ConfirmCampaignStates()
    {
        if (CampaignData.IsCampaignComplete(1))
        {
            Platform.Instance.EarnAchievement(AchievementType.Campaign1);
        }

        if (CampaignData.IsCampaignComplete(2))
        {
            Platform.Instance.EarnAchievement(AchievementType.Campaign2);
        }
        
        if (CampaignData.IsCampaignComplete(3))
        {
            Platform.Instance.EarnAchievement(AchievementType.Campaign3);
        }
        
        if (CampaignData.IsCampaignComplete(4))
        {
            Platform.Instance.EarnAchievement(AchievementType.Campaign4);
        }
        if (CampaignData.IsCampaignComplete(5))
        {
            Platform.Instance.EarnAchievement(AchievementType.Campaign5);
        }
        if (CampaignData.IsCampaignComplete(6))
        {
            Platform.Instance.EarnAchievement(AchievementType.Campaign6);
        }
        if (CampaignData.IsCampaignComplete(7))
        {
            Platform.Instance.EarnAchievement(AchievementType.Campaign7);
        }
        if (CampaignData.IsCampaignComplete(8))
        {
            Platform.Instance.EarnAchievement(AchievementType.Campaign8);
        }
    }
    
    /// <summary>
    /// Raises the tech level by one, which also recaches monitored items, then marks the research
    /// panel layout stale.
    /// </summary>
    public void UpgradeTechLevel()
    {
        SetTechLevel(numTechLevelsGained + 1);

        TutorialManager.ShowUnlockNotifications();
        Menu.Instance.researchPanel.isLayoutStale = true;
        if (!isLoading) tutorialManager.OnTechLevelChanged();
        TestForVictory();
    }
    
    /// <summary>
    /// Unity calls this when the application quits; it only logs.
    /// </summary>
    void OnApplicationQuit()
    {
        UnityEngine.Debug.Log("Game manager:Application Quit");
    }
    
    /// <summary>
    /// Entities are cleared from selection in queue order, then the queue is emptied.
    /// </summary>
    public void PostProcessDeletion()
    {
        foreach (WorldEntity w in removedEntityQueue)
        {
            w.ProcessSelectionClear();
        }
        removedEntityQueue.Clear();
    }

    /// <summary>
    /// Recomputes particles for every rail cart and, with the forcing flag, for every fish item
    /// source's bubbles.
    /// </summary>
    public void CalcAllParticleStates()
    {
        foreach (RailCart r in AgentManager.Instance.railCarts)
        {
            r.CalcParticleState();
        }
        
        foreach (ItemSourceFish f in BuildingManager.Instance.fishItemSources)
        {
            f.bubblesParticleManager.CalcParticleState(true);
        }
    }
}
