/*
 * Takes a snapshot of the running game into serializable fields and later pushes such a snapshot
 * back into the live managers. It also provides compact FullSerializer converters for item counts,
 * item lists, targets, slots, item sources and block data. GameStateAsString creates a new
 * instance and fills it with StoreCurrentGameState, which reads gm, bm, TerrainManager,
 * AgentManager, Menu, camera and cursor. It then serializes the instance to compressed JSON, or
 * shows a modal and returns null on failure. PushToGameState reverses this in a fixed order: rules
 * and versions, terrain, blocks and buildings, terrain textures, agents, target finalization, then
 * menu and hotbar. BackwardsCompatibility hooks run between those stages, and LoadFlags choose
 * which groups are applied.
 */
using System;
using System.Collections.Generic;
using System.IO;

using UnityEngine;
using UnityEngine.UI;


using System.Linq;
using UnityEngine.EventSystems;
using static GameUtility;
using FullSerializer;

[Serializable]
public class GameSaveFileJson : GameSaveFile
{
    /// <summary>
    /// Filled only from terrainDictionary entries that are not temporary. On load these coords
    /// become purchasedCoords, but only when loadFlags.startingConditions is set.
    /// </summary>
    public List<CoordData> revealedCoords;// specific chunks that have been purchased
    /// <summary>
    /// One entry per terrainDictionary container, temporary previews included. On load each entry
    /// recreates its container: as full terrain when its coord is purchased, otherwise as a
    /// preview.
    /// </summary>
    public List<TerrainChunkData> terrainChunks;

    /// <summary>
    /// Holds only blocks whose HasSerializableGameEntity returns true. On load they are restored in
    /// two passes.
    /// </summary>
    public List<BlockData> blocks; // block pipeline elements -- perhaps bad name?

    public List<AgentData> agents; // miners, haulers, etc.

    /// <summary>
    /// Each entry is the serialized item name when the completed count is 1, or "name,count" when
    /// it is above 1, so a count of 3 is stored as "name,3". Entries with a count of 0 or less are
    /// not written.
    /// </summary>
    public List<string> completedResearch; // type of item

    public List<HiddenBuildingData> hiddenBuildings;

    public List<ItemCount> playerInventory;
    public List<ItemCount> researchCountList; // itemcount list version of the research list
    public List<ItemCount> itemProductionCounts;
    public List<ItemCount> itemSaleCounts;

    public ItemType activeResearch; // current item being researched

    public TerrainGenData terrainGenData;

    /// <summary>
    /// Restored into bm, where it also sets mapGenSettings.sizeLimit through
    /// MapSizeTypeForMaxChunkRadius.
    /// </summary>
    public int maxChunkRadius;

    /// <summary>
    /// A value of 0 on load, as in a file that never stored it, falls back to
    /// Data.DefaultChunkSize.
    /// </summary>
    public int chunkSize;
    public int chunksPurchased;

    public int campaignNum; // only used for campaign mode -- record victory progress against levels
    /// <summary>
    /// StoreCurrentGameState never writes this or infiniteMarkets. PushToGameState reads both only
    /// when the file has no ruleSet, to adjust the default preset.
    /// </summary>
    public bool creativeMode;
    public bool worldEditMode; // if true, blocks can be edited, moved, and deleted
    public bool infiniteMarkets;
    public int randomSeed; // used for initializing base origin
    public int teleportations;
    /// <summary>
    /// Copied from gm on save and back to gm on load, so it keeps the value from when the map was
    /// first created.
    /// </summary>
    public float mapCreateVersion; // to be used for future backwards compat
    /// <summary>
    /// Stamped with ChangeNotes.GameVersionFloat on every save. On load it is given to gm and to
    /// BackwardsCompatibility.UpdateFixedItemSlots.
    /// </summary>
    public float lastSavedVersion;
    public int mapGenLogicVersion;
    /// <summary>
    /// Serialized as a whole object. A null value on load is replaced with a new TutorialManager.
    /// </summary>
    public TutorialManager tutorialManager;

    /// <summary>
    /// Set by GameStateAsString after the snapshot is stored. On load it is copied to
    /// gm.isRestoredFromAutosave.
    /// </summary>
    public bool isAutosave;
    public string baseFileName;
    public string associatedFileId; // primary file id
    /// <summary>
    /// Left null when gm has no associated ids. On load the primary id is added to this list if it
    /// is not already there.
    /// </summary>
    public List<string> associatedFileIds;

    /// <summary>
    /// Holds the SpawnTempleSetting enum as an int, cast back on load.
    /// </summary>
    public int spawnTemples;
    public int numTradingPosts;
    public int tradingPostProbabilityPerChunk;

    public bool flattenOrigin;
    public bool generateMapWithBaseRegion;
    public bool lowerSeaEdges;

    public bool hotbarState; // whether the laser and hotbar should be displayed in campaign / level mode

    public int currentHotbarIndex; // which optional hotbar index is shown currently

    public int techLevel; // number of research topics completed
    public int housingLevel; // number of times new housing has been triggered

    /// <summary>
    /// Bit mask built with GameUtility.SetFlag from each displayed DataOverlayAttribute's int
    /// value. It is read back with IsFlagSet over every enum value except None.
    /// </summary>
    public int displayedWorldData; // a combination of DataOverlayAttributes, such as overlay arrows, shown on the world
    public List<HotbarConfigData> hotbarConfigurations;
    public List<ItemType> inventoryHotbarItems;
    public List<ItemType> pausedConsumptionItems;

    /// <summary>
    /// Used only when startConditions is null: its int value keys Data.Instance.startConditions,
    /// and None is first replaced with Default.
    /// </summary>
    public StartState startState;

    /// <summary>
    /// These three hold the GetData form of the live objects. A null value in a file sends
    /// PushToGameState to a preset or reset instead.
    /// </summary>
    public StartConditions startConditions;
    public VictoryConditions victoryConditions;
    public RuleSet ruleSet;

    /// <summary>
    /// Holds the FileType enum name. A null or unparseable value loads as FileType.SaveFile.
    /// </summary>
    public string fileType;
    /// <summary>
    /// Set to "1" only when victory has been achieved, and otherwise left null. On load any
    /// non-empty value counts as victory.
    /// </summary>
    public string victoryFlag;

    /// <summary>
    /// Holds x, y and z in that order. A null array or one shorter than 3 loads as the zero origin.
    /// </summary>
    public int[] baseOrigin; // base origin x,y,z


    // =================== STORING THE GAME STATE ==============================
    public static string GameStateAsString(bool isAutosave)
    {
        // Runs before the snapshot is built, so each call prepares FileManager's processor before
        // the shared serializer is used at TrySerialize.
        FileManager.ConfigureProcessor();
        GameSaveFileJson saveFile = new GameSaveFileJson();
        saveFile.StoreCurrentGameState();
        // StoreCurrentGameState does not touch isAutosave, so it is set afterwards on the filled
        // instance.
        saveFile.isAutosave = isAutosave;

        fsResult result = FileManager.serializer.TrySerialize(typeof(GameSaveFileJson), saveFile, out fsData data);
        // On failure the player gets a modal with a button that opens the log location, and the
        // method returns null instead of JSON, so callers must handle a null string.
        if (result.Failed)
        {
            ButtonFunction logFolderButton = new ButtonFunction("Show Log Folder", MenuFunction.ShowOutputLogLocation);
            string message = "There was an error saving the game. Please send the Player.log file to support@studio.example";
            Menu.Instance.modalMessagePanel.ShowMessage(message, logFolderButton);
            return null;
        }

        // Compressed output drops whitespace, which keeps the save small.
        string json = fsJsonPrinter.CompressedJson(data);
        return json;
    }


    // These functions define game saving, and game restoration
    // --------------------------------------------------------
    public void StoreCurrentGameState()
    {
        // Stage 1: Base game state unrelated to pipes or terrain
        //--------------------------------------------------

        playerInventory = gm._playerInventory.ItemCountListCopy();
        // Each counter is stored as a list of ItemCount, which ItemCountConverter writes as
        // two-number arrays.
        researchCountList = gm.researchInventory.ItemCountListCopy();
        itemProductionCounts = gm.itemProductionCounts.ItemCountListCopy();
        itemSaleCounts = gm.itemSaleCounts.ItemCountListCopy();
        completedResearch = new List<string>();
        // Encoding example: an item completed once becomes "name", one completed 4 times becomes
        // "name,4". PushToGameState splits on the comma to recover the count.
        foreach (var entry in gm.researchCompleted.items)
        {
            if (entry.Value == 1)
            {
                completedResearch.Add(Item.Serialized(entry.Key));
            }
            else if (entry.Value > 1)
            {
                completedResearch.Add($"{Item.Serialized(entry.Key)},{entry.Value}");
            }
        }

        // The camera and the cursor write their state into fields of this same instance.
        CameraManager.Instance.SaveCameraState(this); // for storing menu-related / troop-tracking user-related game state
        CustomCursor.Instance.SaveCursorState(this);

        // Both lists start empty and are filled by the terrain and block stages further down.
        blocks = new List<BlockData>();
        terrainChunks = new List<TerrainChunkData>();

        // saving the game state immediately upon creation of a new game results in for example altitude being set to 0
        startConditions = gm.startConditions.GetData();
        victoryConditions = gm.victoryConditions.GetData();
        ruleSet = gm.ruleSet.GetData();
        maxChunkRadius = bm.maxChunkRadius;
        chunkSize = TerrainManager.terrainSize;
        chunksPurchased = TerrainManager.Instance.chunksPurchased;
        worldEditMode = gm.worldEditingMode;

        // When victory has not been reached, victoryFlag keeps its default null, which loads back
        // as no victory.
        if (gm.hasAchievedVictory)
            victoryFlag = "1";

        campaignNum = gm.campaignNum;

        associatedFileId = gm.primaryAssociatedFileId;
        // The list is created only when there is something to copy, so an empty set of ids is
        // saved as null.
        if (gm.associatedFileIds.Count > 0)
        {
            associatedFileIds = new List<string>();
            associatedFileIds.AddRange(gm.associatedFileIds);
        }


        MapGenSettings mapGenSettings = gm.mapGenSettings;
        spawnTemples = (int)mapGenSettings.spawnTemples;
        numTradingPosts = mapGenSettings.numTradingPosts;
        tradingPostProbabilityPerChunk = mapGenSettings.tradingPostProbabilityPerChunk;
        flattenOrigin = mapGenSettings.flattenOrigin;
        generateMapWithBaseRegion = mapGenSettings.generateMapWithBaseRegion;
        lowerSeaEdges = mapGenSettings.lowerSeaEdges;

        // The GridPos is flattened into a plain three-int array for serialization.
        baseOrigin = new int[3];
        baseOrigin[0] = bm.baseOrigin.x;
        baseOrigin[1] = bm.baseOrigin.y;
        baseOrigin[2] = bm.baseOrigin.z;

        randomSeed = bm.randomSeed; // used for initializing base origin
        isPaused = TimeManager.isManuallyPaused;
        // The live tutorial manager is stored by reference and serialized with this file.
        tutorialManager = gm.tutorialManager;

        revealedCoords = new List<CoordData>();
        foreach (KeyValuePair<Coord, TerrainContainer> kv in TerrainManager.Instance.terrainDictionary)
        {
            // Temporary containers are preview chunks. They are left out of revealedCoords but
            // still saved in terrainChunks below, so they reload as previews.
            if (kv.Value.isTemporary) continue;
            revealedCoords.Add(new CoordData(kv.Key));
        }


        // Stage 2: Terrain
        //--------------------------------------------------

        terrainGenData = new TerrainGenData();
        // TerrainGenData gathers its own part of the state from the live game.
        terrainGenData.StoreCurrentGameState();

        mapCreateVersion = gm.mapCreateVersion;
        mapGenLogicVersion = bm.mapGenLogicVersion;
        lastSavedVersion = ChangeNotes.GameVersionFloat;
        // The enum is stored by name, and PushToGameState parses it with Data.TryParse.
        fileType = gm.currentFileType.ToString();
        baseFileName = gm.currentFileName;
        // This loop has no isTemporary check, unlike the revealedCoords loop, so every container's
        // chunk data is written.
        foreach (KeyValuePair<Coord, TerrainContainer> kv in TerrainManager.Instance.terrainDictionary)
        {
            terrainChunks.Add(new TerrainChunkData(kv.Value));
        }

        //Stage 3: Buildings
        //--------------------------------------------------

        if (bm.hiddenBuildings.Count > 0)
        {
            // The list exists only when at least one hidden building is present. Otherwise it
            // stays null, and PushToGameState checks for that.
            hiddenBuildings = new List<HiddenBuildingData>();
            foreach (var kv in bm.hiddenBuildings)
            {
                var data = new HiddenBuildingData();
                data.type = kv.Value.type;
                data.x = kv.Key.x;
                data.z = kv.Key.z;
                // Recipes go under the key "initialRecipeTypes", the same key PushToGameState
                // reads with TryGetRecipeTypeList.
                if (kv.Value.initialRecipes != null)
                    data.SetRecipeTypeList("initialRecipeTypes", kv.Value.initialRecipes);
                hiddenBuildings.Add(data);
            }
        }

        foreach (var kv in bm.blocks)
        {
            Block block = kv.Value;
            // Blocks with no serializable entity are skipped entirely, so they do not reappear
            // after loading.
            if (!block.HasSerializableGameEntity())
                continue;
            blocks.Add(new BlockData(block));
        }

        // Stage 5: Agents
        //--------------------------------------------------
        agents = new List<AgentData>();
        // Item agents, in-use auto movers and rail carts all go into the one agents list, in that
        // order. Loading calls CreateAgent on each entry to rebuild it.
        foreach (ItemAgent agent in AgentManager.Instance.agents)
        {
            agents.Add(agent.GetData());
        }
        foreach (AutoMover mover in AgentManager.Instance.inUseAutoMovers)
        {
            agents.Add(mover.GetData());
        }
        foreach (RailCart railCart in AgentManager.Instance.railCarts)
        {
            agents.Add(railCart.GetData());
        }

        // The mask is reset first, and then one flag is set per overlay attribute currently
        // displayed.
        displayedWorldData = 0;
        foreach (var flagValue in Menu.Instance.displayedOverlayAttributes)
        {
            GameUtility.SetFlag(ref displayedWorldData, (int)flagValue, true);
        }

        hotbarState = Menu.Instance.hotbarPanel.visibilityState;
        currentHotbarIndex = gm.currentHotbarIndex;
        techLevel = gm.numTechLevelsGained;
        housingLevel = gm.numPopulationLevelsGained;

        // Each hotbar record is stored through GetData and rebuilt on load with
        // HotbarConfigRecord.LoadFromData.
        hotbarConfigurations = new List<HotbarConfigData>();
        foreach (HotbarConfigRecord record in gm.hotbarConfigRecords)
        {
            hotbarConfigurations.Add(record.GetData());
        }
        inventoryHotbarItems = new List<ItemType>();
        inventoryHotbarItems.AddRange(gm.inventoryHotbarItems);

        pausedConsumptionItems = new List<ItemType>();
        // Items are copied one by one from GameManager.Instance.pausedItemList into a new list.
        foreach (ItemType item in GameManager.Instance.pausedItemList)
        {
            pausedConsumptionItems.Add(item);
        }
    }

    /// <summary>
    /// Restores this snapshot into the live game in stages whose order matters: terrain before
    /// blocks, all blocks before block objects and buildings, buildings before terrain textures,
    /// agents after blocks, and target ids before structure finalization. LoadFlags gate associated
    /// files, rules, start conditions, victory conditions, purchased chunks, file name, menu
    /// overlays and hotbar. Several collections are appended to rather than replaced, including
    /// player inventory, completed research, paused items, hidden buildings and hotbar records.
    /// Calling it on a game that already has those entries adds to them.
    /// </summary>
    public void PushToGameState(LoadFlags loadFlags)
    {
        // TargetManager.isLoading stays true until every structure's target id and load data are
        // finalized further down.
        GameManager.loadState = LoadState.LoadingMap;
        TargetManager.isLoading = true;
        TimeManager.isManuallyPaused = this.isPaused;

        // The versions are set on gm and bm before BackwardsCompatibility.PreProcessFile runs on
        // this file.
        gm.mapCreateVersion = mapCreateVersion;
        gm.lastSavedVersion = lastSavedVersion;
        bm.mapGenLogicVersion = this.mapGenLogicVersion;

        Debug.Log($"Loading last saved version {gm.lastSavedVersion}");

        BackwardsCompatibility.PreProcessFile(this);

        gm.worldEditingMode = this.worldEditMode;
        // Any non-empty victoryFlag counts as victory, not only "1".
        gm.hasAchievedVictory = !string.IsNullOrEmpty(this.victoryFlag);
        gm.campaignNum = campaignNum;

        // A file without a paused list leaves gm.pausedItemList as it is.
        if (this.pausedConsumptionItems != null)
        {
            foreach (var item in pausedConsumptionItems)
            {
                gm.pausedItemList.Add(item);
            }
        }

        // A null or short array falls back to GridPos.Zero and logs it, instead of indexing past
        // the end.
        if (baseOrigin == null || baseOrigin.Length<3)
        {
            Debug.Log("No base origin in save file - setting to 0,0,0");
            bm.baseOrigin = GridPos.Zero;
        }
        else
        {
            bm.baseOrigin = new GridPos(baseOrigin[0], baseOrigin[1], baseOrigin[2]); ;
        }
        
        // for pre-version 13 files, we LoadGame from this flag. However, after version 12, 
        // we load from a prefab string, in which the game state is set up at prefab creation
        if (fileType == null || !(Data.TryParse<FileType>(fileType, out gm.currentFileType)))
            gm.currentFileType = FileType.SaveFile;

        // The list is cleared even when associated files are not loaded, so it is empty in that
        // case.
        gm.associatedFileIds.Clear();
        if (loadFlags.associatedFiles)
        {
            gm.primaryAssociatedFileId = associatedFileId;
            if (associatedFileIds != null)
                gm.associatedFileIds.AddRange(associatedFileIds);

            // The primary id is appended only if it is non-null and not already listed. For
            // example, primary "a" with the list ["b"] gives ["b","a"].
            if (!gm.associatedFileIds.Contains(gm.primaryAssociatedFileId) && gm.primaryAssociatedFileId != null)
            {
                gm.associatedFileIds.Add(gm.primaryAssociatedFileId);
            }
        }

        if (loadFlags.ruleSet)
        {
            // With no stored rule set, the default preset is loaded. The legacy creativeMode and
            // infiniteMarkets fields are applied to it, along with three fixed global values.
            if (ruleSet == null)
            {
                gm.ruleSet.LoadPreset(RuleSetPreset.Default);
                gm.ruleSet.creativeMode = creativeMode;
                gm.ruleSet.infiniteMarkets = infiniteMarkets;
                gm.ruleSet.SetGlobalInt(CreateGameProperty.MinecartsUseGravity, 0);
                gm.ruleSet.SetGlobalInt(CreateGameProperty.MinecartInventoryRestricted, 0);
                gm.ruleSet.SetGlobalInt(CreateGameProperty.AllowOreProspecting, 1);
            }
            else
            {
                BackwardsCompatibility.PreprocessRules(ruleSet);
                gm.ruleSet.LoadFromData(ruleSet);
            }
            // Victory conditions are preprocessed here, inside the rule-set branch. They are
            // loaded later in the victoryConditions branch, after this step.
            if (victoryConditions != null)
                BackwardsCompatibility.PreprocesVictoryConditions(victoryConditions);
            // Runs after either rule-set path, so the rules are applied once whichever source they
            // came from.
            gm.ApplyAllRuleSets();
        }

        if (loadFlags.startingConditions)
        {
            // Without stored start conditions, the preset keyed by startState is loaded. If that
            // key is not in Data.Instance.startConditions, gm.startConditions is left unchanged.
            if (startConditions == null)
            {
                if (startState == StartState.None)
                {
                    // from TerrainManager.environmentType. We early-save on new games and before first terrain creation so 
                    // by default would always be low, instead of start
                    startState = StartState.Default;
                }
                int keyVal = (int)startState;
                if (Data.Instance.startConditions.TryGetValue(keyVal, out startConditions))
                {
                    gm.startConditions.LoadFromData(startConditions);
                }
            }
            else
            {
                gm.startConditions.LoadFromData(startConditions);
            }
        }

        if (loadFlags.victoryConditions)
        {
            if (victoryConditions == null)
            {
                // Creative games with no stored victory conditions reset them. Other games get the
                // default preset, and if that preset is already met the game is marked as won.
                if (gm.creativeMode)
                {
                    gm.victoryConditions.Reset();
                }
                else
                {
                    gm.victoryConditions.LoadPreset(VictoryConditionsPreset.Default);
                    if (gm.victoryConditions.IsMet()) // special case
                    {
                        gm.hasAchievedVictory = true;
                    }
                }
            }
            else
            {
                gm.victoryConditions.LoadFromData(victoryConditions);
                BackwardsCompatibility.PostProcessVictoryConditions(gm.victoryConditions);
            }
        }

        // A chunk size of 0 means none was saved, so the default size is used.
        if (chunkSize == 0)
            TerrainManager.terrainSize = Data.DefaultChunkSize;
        else
            TerrainManager.terrainSize = chunkSize;

        bm.InitializeRandomSeed(randomSeed); // needs to happen "pretty early", or else -- base origin is not aligned properly
        foreach (var itemCount in playerInventory)
        {
            gm._playerInventory.AddItemCount(itemCount);
        }

        Debug.Log($"---- PUSHING TO GAME STATE. Previous {this.lastSavedVersion}");
        // Runs only when start conditions are loaded. "name,3" adds count 3 and "name" adds count
        // 1. An entry with more than one comma is skipped without a log. An unknown name or a
        // non-numeric count is logged and ignored, and an unknown name without a count is skipped
        // silently.
        if (loadFlags.startingConditions && completedResearch != null)
        {
            foreach (string str in completedResearch)
            {
                if (str.Contains(","))
                {
                    var parts = str.Split(',');
                    if (parts.Length == 2)
                    {
                        var type = Item.Deserialized(parts[0]);
                        if (type != ItemType.None && int.TryParse(parts[1], out int count))
                        {
                            gm.researchCompleted.AddItem(type, count);
                        }
                        else
                        {
                            Debug.Log($"Unable to parse item {parts[0]} {parts[1]}");
                        }
                    }
                }
                else
                {
                    var type = Item.Deserialized(str);
                    if (type != ItemType.None)
                    {
                        gm.researchCompleted.AddItem(type, 1);
                    }
                }
            }
        }

        // Runs after rule sets and start conditions have been applied above.
        AutoMover.CalcBeltSpeed();

        if (this.hiddenBuildings != null)
        {
            foreach (var data in hiddenBuildings)
            {
                // Hidden buildings are keyed by chunk x and z. A second entry with the same coord
                // replaces the first.
                var coord = new Coord(data.x, data.z);
                var building = new HiddenBuilding(data.type);
                bm.hiddenBuildings[coord] = building;
                if (data.TryGetRecipeTypeList("initialRecipeTypes", out List<RecipeType> types))
                {
                    building.initialRecipes = types;
                }
            }
        }

        // Research, production and sale counts are added into gm's existing inventories, not
        // swapped in.
        gm.researchInventory.AddList(researchCountList);
        gm.itemProductionCounts.AddList(itemProductionCounts);
        gm.itemSaleCounts.AddList(itemSaleCounts);
        gm.numPopulationLevelsGained = housingLevel;
        gm.numTechLevelsGained = techLevel;
        gm.isRestoredFromAutosave = isAutosave;

        // The file name is cleared first and restored only when it exists and loadFlags.fileName
        // is set, so the game otherwise runs with no current file name.
        gm.currentFileName = null;
        if (this.baseFileName != null && loadFlags.fileName)
        {
            gm.currentFileName = baseFileName;
        }
        Menu.Instance.backgroundStatusPanel.isStale = true;

        // A file without a tutorial manager gets a new one, so gm.tutorialManager is never left
        // null here.
        if (tutorialManager == null)
            tutorialManager = new TutorialManager();
        gm.tutorialManager = tutorialManager;

        // Stage 2: Terrain
        //--------------------------------------------------

        bm.maxChunkRadius = maxChunkRadius;

#pragma warning disable 0618 // supress OBSOLETE warnings
        // When TerrainGenData is present it restores itself and terrain purchases are enabled.
        // Without it, default terrain generation data is initialized instead.
        if (terrainGenData != null)
        {
            terrainGenData.PushToGameState();
            gm.allowTerrainPurchases = true;
        }
        else // pre version 4 -- no TerrainGenData will have been saved, like there was in version 1.6
        {
            InitDefaultTerrainGenData();
        }
        // spawnTemples is cast back to SpawnTempleSetting, reversing the int cast made when
        // saving.
        gm.mapGenSettings.spawnTemples = (SpawnTempleSetting)(spawnTemples);
        gm.mapGenSettings.numTradingPosts = numTradingPosts;
        gm.mapGenSettings.tradingPostProbabilityPerChunk = tradingPostProbabilityPerChunk;

        // Obsolete values get remapped later. Serialize all values will already be the more recent value
        gm.mapGenSettings.flattenOrigin = flattenOrigin;
        gm.mapGenSettings.generateMapWithBaseRegion = generateMapWithBaseRegion;
        // sizeLimit is not stored in the file. It is derived from the maxChunkRadius restored just
        // above.
        gm.mapGenSettings.sizeLimit = BlockManager.MapSizeTypeForMaxChunkRadius(bm.maxChunkRadius);
        gm.mapGenSettings.lowerSeaEdges = lowerSeaEdges;
        // Applied only after every mapGenSettings field has been set, so the generator sees the
        // complete settings.
        BlockManager.Instance.ApplyTerrainGeneratorParameters();
#pragma warning restore 0618

        // Purchased chunks and the purchase count come from the file only when start conditions
        // are loaded. Otherwise TerrainManager's default purchase state is used.
        if (loadFlags.startingConditions)
        {
            foreach (CoordData data in revealedCoords)
            {
                TerrainManager.Instance.purchasedCoords.Add(new Coord(data.x, data.z));
            }
            TerrainManager.Instance.chunksPurchased = this.chunksPurchased;
        }
        else
        {
            TerrainManager.Instance.SetDefaultPurchaseState();
        }

        // For each chunk: find its coord, create the container as temporary unless it was
        // purchased, cache the chunk data, restore the terrain, choose full or preview display,
        // then load detail.
        foreach (TerrainChunkData data in terrainChunks)
        {
            Coord coord = data.GetRestoredCoord();
            bool isPurchased = TerrainManager.Instance.purchasedCoords.Contains(coord);
            var container = TerrainManager.Instance.Create(coord, !isPurchased); // !! need to match order of terrainDictionary with terrainBlocksGameObjects, by Coord
            TerrainManager.Instance.chunkDataCache[coord] = data;
            data.RestoreTerrain();
            container.AssignState(isPurchased ? TerrainDisplayType.Full : TerrainDisplayType.TemporaryPreview);
            data.LoadDetail();
        }

        // Runs once every chunk has been created and restored, and terrain modification is applied
        // after it.
        BackwardsCompatibility.PostProcessTerrainDetails();
        TerrainManager.ApplyTerrainModification();

        //Stage 3: Blocks 1
        //--------------------------------------------------

        BackwardsCompatibility.PreprocessBlocks(blocks);

        // Every block is restored in a first pass before RestoreBlockObjects runs on any block, so
        // the second pass sees the complete block map.
        foreach (BlockData data in blocks)
        {
            data.RestoreBlock();
        }
        foreach (BlockData data in blocks)
        {
            data.RestoreBlockObjects();
        }
        BackwardsCompatibility.PostProcessRestoredBlocks();
        bm.CalculateAllMetadataAndMeshes(); // enabled FALSE blocks require this.. (why is that?)
        BackwardsCompatibility.PostProcessLogicBlocks();
        bm.ScanAllChutes(); // might need to be moved to after pipes and agents are generated, but before pipes are generated, since Pipe.FirstStreamBlockCoord requires chute data
        // Linked positions are computed in a separate loop after all blocks are restored, as the
        // existing note requires.
        foreach (var kv in BuildingManager.Instance.buildings.dictionary)
        {
            foreach (var b in kv.Value)
            {
                b.CalcAllLinkedPositions(); // needs to be after all buildings have been added. Tested in BootstrappingTest.TestGame2EdgeMarketLinks
            }
        }
        // could add a "requires update" flag to BuildingManager here. It's called every injector tick, and will provide some additional safety
        BuildingManager.CalcAllHouseMarketLinks(false); //Force recalc - for at least some prior versions these were not getting updated, I believe because certain block blocks were not marked as dirty.
        BuildingManager.ConfirmValidSpecialties(); // finds homeless worker blocks, and assigns them a special on rare occasions (less than 10 times per save game load)
        // Each building gets its compatibility pass immediately before its own
        // FinalizeLoadFromData call.
        foreach (var kv in BuildingManager.Instance.buildings.dictionary)
        {
            foreach (var building in kv.Value)
            {
                BackwardsCompatibility.PostProcessBuilding(building);
                building.FinalizeLoadFromData();
            }
        }
        // A render is created for every block that has an item source, and block overlay
        // structures get their compatibility pass.
        foreach (var kv in BlockManager.Instance.blocks)
        {
            kv.Value.itemSource?.CreateRandomRender();

            if (kv.Value.overlayStructure != null)
            {
                BackwardsCompatibility.PostProcessStructure(kv.Value.overlayStructure);
            }
        }
        bm.ScanAllOverlayConnections(); // needs to run after PostProcessRestoredBlocks; can do if agents are not added yet (so does not require Block.pipe data)
        bm.ProcessNavUpdateQueue();  // finish cleanup after post processing

        // Stage 4: Terrain 2
        //--------------------------------------------------

        TerrainManager.DrawPurchasedGrassFromStoredArray();
        TerrainManager.DrawAllProceduralTerrainTextures(); // both Block data and Terrain Chunk data are currently needed. Requires walls to be complete, and grass array to be drawn

        //Stage 5: Agents
        //--------------------------------------------------
        foreach (AgentData data in agents)
        {
            // A failing agent is logged and skipped, so one bad entry does not stop the rest from
            // loading.
            try
            {
                data.CreateAgent();
            }
            catch (Exception e)
            {
                Debug.LogError("Exception on created worker: " + e);
            }
        }
        // Behaviors are loaded only after the creation loop has run for every entry.
        foreach (AgentData data in agents)
        {
            data.LoadBehavior();
        }
        foreach (ItemAgent itemAgent in AgentManager.Instance.agents)
        {
            BackwardsCompatibility.PostProcessAgent(itemAgent);
            itemAgent.FinalizeLoadFromData();
        }
        // Conveyor links are set for all rail carts before any of them is finalized in the next
        // loop.
        foreach (RailCart railCart in AgentManager.Instance.railCarts)
        {
            railCart.FinalizeConveyorLinks();
        }
        foreach (RailCart railCart in AgentManager.Instance.railCarts)
        {
            BackwardsCompatibility.PostProcessAgent(railCart);
            railCart.FinalizeLoadFromData();
        }
        // In-use auto movers are attached to their renderer only after all agent data has been
        // processed.
        foreach (AutoMover mover in AgentManager.Instance.inUseAutoMovers)
        {
            mover.AttachToRenderer();
        }

        // stage 6 -- submit targets, etc.

        foreach (KeyValuePair<GridPos, Block> kv in bm.blocks)
        {
            // Logic target ids are finalized for all three structure kinds on every block before
            // any structure's FinalizeLoadFromData runs in the next loop.
            Block block = kv.Value;
            Structure.FinalizeLogicTargetId(block.structure);
            Structure.FinalizeLogicTargetId(block.pathStructure);
            Structure.FinalizeLogicTargetId(block.overlayStructure);
        }
        foreach (KeyValuePair<GridPos, Block> kv in bm.blocks)
        {
            Block block = kv.Value;
            block.structure?.FinalizeLoadFromData();
            block.pathStructure?.FinalizeLoadFromData();
            block.overlayStructure?.FinalizeLoadFromData();
        }
        // Cleared only after both structure loops, which ends the loading window opened at the top
        // of this method.
        TargetManager.isLoading = false;

        // These compatibility steps run after targets are final, in this fixed sequence.
        BackwardsCompatibility.PostProcessBlocks();
        BackwardsCompatibility.PostProcessCompletedResearch();
        BackwardsCompatibility.InitCompletedResearchFromBuildings();
        BackwardsCompatibility.InitPurchasedResearchFromInventory();
        BackwardsCompatibility.InitCompletedResearchFromInventory();
        BackwardsCompatibility.PostProcessBuildingAccess();
        BackwardsCompatibility.PostProcessFisheryResources();

        // restore menu state and camera state
        CameraManager.Instance.RestoreCameraState(this);
        // The restored camera state is also kept as the temporary camera state.
        CameraManager.Instance.SaveTempCameraState();
        CustomCursor.Instance.RestoreCursorState(this);

        // Set again here with the same value as earlier in the load.
        gm.isRestoredFromAutosave = isAutosave;

        if (loadFlags.menuState)
        {
            // Overlays are rebuilt from the bit mask, skipping None, and replace whatever was
            // displayed before.
            Menu.Instance.displayedOverlayAttributes.Clear();
            foreach (DataOverlayAttribute flag in Enum.GetValues(typeof(DataOverlayAttribute)))
            {
                if (flag != DataOverlayAttribute.None && GameUtility.IsFlagSet(displayedWorldData, (int)flag))
                {
                    Menu.Instance.displayedOverlayAttributes.Add(flag);
                }
            }
        }

        if (loadFlags.hotbar)
        {
            // With no saved configurations the index is forced to 0, the default action hotbar is
            // built and the panel is made visible. Otherwise the saved records are appended.
            gm.currentHotbarIndex = currentHotbarIndex;
            Menu.Instance.hotbarPanel.visibilityState = hotbarState;
            if (hotbarConfigurations == null || hotbarConfigurations.Count == 0)
            {
                gm.currentHotbarIndex = 0;
                GameManager.InitDefaultActionHotbar(gm.hotbarConfigRecords);
                Menu.Instance.hotbarPanel.visibilityState = true;
            }
            else
            {
                foreach (HotbarConfigData data in hotbarConfigurations)
                {
                    HotbarConfigRecord record = new HotbarConfigRecord();
                    record.LoadFromData(data);
                    gm.hotbarConfigRecords.Add(record);
                }
            }
        }

        // Not gated by loadFlags. An empty or absent list falls back to the default inventory
        // hotbar, while a saved list replaces the current items and then gets a compatibility
        // pass.
        if (inventoryHotbarItems == null || inventoryHotbarItems.Count == 0)
        {
            gm.InitDefaultInventoryHotbar();
        }
        else
        {
            gm.inventoryHotbarItems.Clear();

            foreach (var item in inventoryHotbarItems)
            {
                gm.inventoryHotbarItems.Add(item);
            }

            BackwardsCompatibility.PostProcessInventoryHotbar(gm.inventoryHotbarItems);
        }
        // - - doing two things that are now obsolote
        BackwardsCompatibility.UpdateFixedItemSlots(lastSavedVersion);
        // The primary storage base and population metadata are computed after every building and
        // agent is in place.
        BuildingManager.ConfirmPrimaryStorageBase();
        gm.CalcPopulationMetadata();

        // color any pre-placed terrain hotspots
        RestorePreview();
    }


    /// <summary>
    /// Hides the entities of every temporary preview container left in the terrain dictionary.
    /// </summary>
    private void RestorePreview()
    {
        foreach (var kv in TerrainManager.Instance.terrainDictionary)
        {
            if (kv.Value.isTemporary)
            {
                kv.Value.SetEntityVisibility(false);
            }
        }
    }

    /// <summary>
    /// File extension used for save files of this format.
    /// </summary>
    public static string Extension()
    {
        return ".sav";
    }

    /// <summary>
    /// Writes an ItemCount as a two-number array of item type and count, so type 7 with count 20
    /// becomes [7,20]. TryDeserialize builds a new ItemCount from those two numbers and replaces
    /// the default value from CreateInstance.
    /// </summary>
    public class ItemCountConverter : fsDirectConverter
    {
        public override Type ModelType => typeof(ItemCount);

        public override object CreateInstance(fsData data, Type storageType)
        {
            return default(ItemCount);
        }

        public override fsResult TrySerialize(object instance, out fsData serialized, Type storageType)
        {
            var model = (ItemCount)instance;
            serialized = new fsData(new List<fsData>(2) { new fsData((long)model.itemType), new fsData((long)model.count) });
            return fsResult.Success;
        }

        public override fsResult TryDeserialize(fsData data, ref object instance, Type storageType)
        {
            var model = data.AsList;
            instance = new ItemCount((ItemType)(int)model[0].AsInt64, (int)model[1].AsInt64);
            return fsResult.Success;
        }
    }

    /// <summary>
    /// Writes an ItemList as one flat array of alternating type and count, so {A:3, B:5} becomes
    /// [A,3,B,5]. TryDeserialize walks the array two at a time and adds each pair into the ItemList
    /// made by CreateInstance.
    /// </summary>
    public class ItemListConverter : fsDirectConverter
    {
        public override Type ModelType => typeof(ItemList);

        public override object CreateInstance(fsData data, Type storageType)
        {
            return new ItemList();
        }

        public override fsResult TrySerialize(object instance, out fsData serialized, Type storageType)
        {
            var model = (ItemList)instance;
            var data = new List<fsData>();
            foreach (var item in model.items)
            {
                data.Add(new fsData((long)item.Key));
                data.Add(new fsData((long)item.Value));
            }
            var result = new fsData(data);
            serialized = result;
            return fsResult.Success;
        }

        public override fsResult TryDeserialize(fsData data, ref object instance, Type storageType)
        {
            var model = data.AsList;
            for (int i = 0; i < model.Count; i += 2)
            {
                ((ItemList)instance).AddItem((ItemType)(int)model[i].AsInt64, (int)model[i + 1].AsInt64);
            }
            return fsResult.Success;
        }
    }

    /// <summary>
    /// Always writes the target id under "id". The structure flag, node string, item type and
    /// specified flag are written only when they differ from their defaults, so absent keys load as
    /// defaults.
    /// </summary>
    public class TargetDataConverter : CustomConverter<TargetSavedData>
    {
        public override object CreateInstance(fsData data, Type storageType) => new TargetSavedData();

        protected override fsResult DoSerialize(TargetSavedData model, Dictionary<string, fsData> serialized)
        {
            serialized["id"] = new fsData((long)model.targetID);

            if (model.isTargetingStructure)
            {
                serialized[nameof(TargetSavedData.isTargetingStructure)] = fsData.TrueFlag;
            }

            if (model.nodeString != null)
            {
                serialized[nameof(TargetSavedData.nodeString)] = new fsData(model.nodeString);
            }
            
            if (model.specifiedItemType != ItemType.None)
            {
                serialized["itemType"] = new fsData((long)model.specifiedItemType);
            }

            if (model.isSpecified)
            {
                serialized[nameof(TargetSavedData.isSpecified)] = fsData.TrueFlag;
            }

            return fsResult.Success;
        }

        /// <summary>
        /// The id is read from "id", or from the longer "targetID" key when "id" is not present. If
        /// neither parses as an int, the default id remains.
        /// </summary>
        protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref TargetSavedData model)
        {
            if (data.TryGetValue("id", out var idData)) // Note that version 23 and below used no Id unless the building access was restricted in some way
            {
                if (idData.TryAsInt(out int targetId))
                {
                    model.targetID = targetId;
                }
            }
            else if (data.TryGetValue(nameof(TargetSavedData.targetID), out var targetData) && targetData.TryAsInt(out int tempVal))
            {
                model.targetID = tempVal;
            }
            
            // A boolean key that is present counts as true unless it holds fsData.False. An absent
            // key leaves the field at its default.
            if (data.TryGetValue(nameof(TargetSavedData.isTargetingStructure), out var isStructureData))
            {
                model.isTargetingStructure = isStructureData != fsData.False;
            }

            if (data.TryGetValue(nameof(TargetSavedData.isSpecified), out var isSpecifiedData))
            {
                model.isSpecified = isSpecifiedData != fsData.False;
            }

            if (data.TryGetValue(nameof(TargetSavedData.nodeString), out var stringData) && stringData.TryAsString(out var stringVal))
            {
                model.nodeString = stringVal;
            }

            // itemType is accepted either as an int or as an ItemType name. A name that is not
            // defined in the enum is ignored.
            if (data.TryGetValue("itemType", out var itemTypeData))
            {
                if(itemTypeData.TryAsInt(out var itemTypeIntVal))
                {
                    model.specifiedItemType = (ItemType)itemTypeIntVal;
                }
                else if(itemTypeData.TryAsString(out var itemTypeStringVal))
                {
                    if(Enum.IsDefined(typeof(ItemType), itemTypeStringVal))
                    {
                        model.specifiedItemType = (ItemType)Enum.Parse(typeof(ItemType), itemTypeStringVal);
                    }
                }
            }
            return fsResult.Success;
        }
    }

    /// <summary>
    /// Stores an ItemSlot under short keys. "pf" is written only for a package setting other than
    /// None, "a" only when the slot is inactive, and "idx" only for an output index above 0.
    /// </summary>
    public class ItemSlotConverter : CustomConverter<ItemSlot>
    {
        public override object CreateInstance(fsData data, Type storageType) => new ItemSlot();

        protected override fsResult DoSerialize(ItemSlot model, Dictionary<string, fsData> serialized)
        {
            serialized["t"] = new fsData((long)model.baseSlotType);
            serialized["d"] = new fsData((long)model.designatedItemType);
            serialized["f"] = new fsData((long)model.filledItemType);
            serialized["c"] = new fsData(model.itemCount);
            serialized["cap"] = new fsData(model.rawCapacity);

            if (model.slotPackageSetting != FilterPackageSetting.None)
            {
                serialized["pf"] = new fsData((long)model.slotPackageSetting);
            }

            if (!model.active)
                serialized["a"] = new fsData(model.active);

            if (model.nextOutputIndex > 0)
            {
                serialized["idx"] = new fsData(model.nextOutputIndex);
            }
            return fsResult.Success;
        }

        protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref ItemSlot model)
        {
            // Each of t, d, f, c and cap is required. The first one absent logs and fails the
            // slot, and nothing is assigned after that.
            if (!data.ContainsKey("t"))
            {
                Debug.Log("Missing t!!");
                return fsResult.Fail("no slot type");
            }
            if (!data.ContainsKey("d"))
            {
                Debug.Log("Missing d!!");
                return fsResult.Fail("no slot designated item");
            }
            if (!data.ContainsKey("f"))
            {
                Debug.Log("Missing f!!");
                return fsResult.Fail("no slot filled item");
            }
            if (!data.ContainsKey("c"))
            {
                Debug.Log("Missing c!!");
                return fsResult.Fail("no slot count");
            }
            if (!data.ContainsKey("cap"))
            {
                Debug.Log("Missing cap!!");
                return fsResult.Fail("no slot capacity");
            }
            fsResult returnResult = fsResult.Success;
            model.baseSlotType = (SlotType)(int)data["t"].AsInt64;
            model.designatedItemType = (ItemType)(int)data["d"].AsInt64;
            if (data.ContainsKey("pf"))
                model.slotPackageSetting = (FilterPackageSetting)(int)data["pf"].AsInt64;
            else
                model.slotPackageSetting = FilterPackageSetting.None;
            var filledItem = (ItemType)(int)data["f"].AsInt64;
            var count = (int)data["c"].AsInt64;
            // The contents are initialized from the filled item and count, and the one stored
            // capacity sets both itemCapacity and rawCapacity.
            model.InitializeContents(filledItem, count);
            var cap = (int)data["cap"].AsInt64;
            model.itemCapacity = cap;
            model.rawCapacity = cap;
            model.active = true;
            // The presence of "a" marks the slot inactive, whatever value it holds.
            if (data.ContainsKey("a"))
            {
                model.active = false;
            }
            NullSafeDeserialize(data, "idx", out model.nextOutputIndex);
            return returnResult;
        }
    }

    /// <summary>
    /// Stores an item source as its target id, its properties and an "i" array of item, count and
    /// capacity taken from its first inventory slot.
    /// </summary>
    public class ItemSourceConverter : CustomConverter<ItemSourceData>
    {
        public override object CreateInstance(fsData data, Type storageType) => new ItemSourceData();

        protected override fsResult DoSerialize(ItemSourceData model, Dictionary<string, fsData> serialized)
        {
            serialized["id"] = new fsData((long)model.targetID);

            // Only inventory[0] is written, so the triple describes that first slot alone.
            var inventoryData = new List<fsData>() { new fsData((long)model.item), new fsData((long)model.inventory[0].itemCount), new fsData((long)model.inventory[0].rawCapacity) };
            serialized["i"] = new fsData(inventoryData);
            SerializeProperties(serialized, model.properties);

            return fsResult.Success;
        }

        protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref ItemSourceData model)
        {
            var returnResult = fsResult.Success;
            NullSafeDeserialize(data, "id", out model.targetID);
            DeserializeProperties(data, out model.properties);

            // The triple is rebuilt into a single active Resource slot designated for the item.
            // With a count of 0 the slot is left empty but keeps its capacity.
            var inventoryData = data["i"].AsList;
            var item = (ItemType)(int)inventoryData[0].AsInt64;
            var count = (int)inventoryData[1].AsInt64;
            var capacity = (int)inventoryData[2].AsInt64;
            model.item = item;
            var slot = new ItemSlot();
            slot.baseSlotType = SlotType.Resource;
            slot.designatedItemType = item;
            slot.slotPackageSetting = FilterPackageSetting.None;
            if (count > 0)
                slot.InitializeContents(item, count);
            slot.rawCapacity = capacity;
            slot.itemCapacity = capacity;
            slot.active = true;
            model.inventory = new List<ItemSlot>() { slot };
            return returnResult;
        }
    }

    /// <summary>
    /// Stores a BlockData under six short keys: pos, s, o, p, b and i.
    /// </summary>
    public class CustomBlockDataConverter : CustomConverter<BlockData>
    {
        public override object CreateInstance(fsData data, Type storageType) => new BlockData();

        protected override fsResult DoSerialize(BlockData model, Dictionary<string, fsData> serialized)
        {
            NullSafeSerialize(serialized, "pos", model.positionString);
            NullSafeSerialize(serialized, "s", model.structure);
            NullSafeSerialize(serialized, "o", model.overlay);
            NullSafeSerialize(serialized, "p", model.pathStructure);
            NullSafeSerialize(serialized, "b", model.building);
            NullSafeSerialize(serialized, "i", model.itemSource);
            return fsResult.Success;
        }

        /// <summary>
        /// The keys are read in the same order as they are written. Results are combined with +=,
        /// and reading stops at the first failure, returning the combined result.
        /// </summary>
        protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref BlockData model)
        {
            fsResult returnResult = fsResult.Success;
            if ((returnResult += NullSafeDeserialize(data, "pos", out model.positionString)).Failed)
            {
                return returnResult;
            }
            if ((returnResult += NullSafeDeserialize(data, "s", out model.structure)).Failed)
            {
                return returnResult;
            }
            if ((returnResult += NullSafeDeserialize(data, "o", out model.overlay)).Failed)
            {
                return returnResult;
            }
            if ((returnResult += NullSafeDeserialize(data, "p", out model.pathStructure)).Failed)
            {
                return returnResult;
            }
            if ((returnResult += NullSafeDeserialize(data, "b", out model.building)).Failed)
            {
                return returnResult;
            }
            if ((returnResult += NullSafeDeserialize(data, "i", out model.itemSource)).Failed)
            {
                return returnResult;
            }
            return returnResult;
        }
    }

    /// <summary>
    /// Applies only to BlockData. Before deserialization it renames full property-name keys to the
    /// short keys, so blocks stored with long keys load like short-key ones.
    /// </summary>
    public class BlockDataPreProcessor : fsObjectProcessor
    {
        public override bool CanProcess(Type type)
        {
            return type == typeof(BlockData);
        }

        public override void OnBeforeDeserialize(Type storageType, ref fsData data)
        {
            TrySwapKeys(nameof(BlockData.positionString), "pos", ref data);
            TrySwapKeys(nameof(BlockData.water), "w", ref data);
            TrySwapKeys(nameof(BlockData.structure), "s", ref data);
            TrySwapKeys(nameof(BlockData.overlay), "o", ref data);
            TrySwapKeys(nameof(BlockData.pathStructure), "p", ref data);
            TrySwapKeys(nameof(BlockData.building), "b", ref data);
            TrySwapKeys(nameof(BlockData.itemSource), "i", ref data);
        }

        /// <summary>
        /// A key is renamed only when the old key is present and the new one is not. For example,
        /// {"positionString": v} becomes {"pos": v}, while a dictionary holding both keys is left
        /// unchanged.
        /// </summary>
        void TrySwapKeys(string obsoleteKey, string newKey, ref fsData data)
        {
            var dictionary = data.AsDictionary;
            if (dictionary.ContainsKey(obsoleteKey) && !dictionary.ContainsKey(newKey))
            {
                var value = dictionary[obsoleteKey];
                dictionary.Remove(obsoleteKey);
                dictionary[newKey] = value;
            }
        }
    }
}
