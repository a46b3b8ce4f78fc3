/*
 * Reads console-style text commands and applies debugging changes to the running game through the
 * singletons of other managers. ExecuteCommand first compares the whole string against fixed
 * command names. It then splits the string on spaces and, by token count, hands any arguments to
 * the private helpers. Most commands act on the entities currently selected by the custom cursor,
 * so they need a selection to do anything. The logging and debug-text helpers carry Conditional
 * attributes, so calls to them are removed at compile time unless their symbols are defined.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using System.Text;
using System.Reflection;
using System.Diagnostics;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Globalization;
using Debug = UnityEngine.Debug;

/// <summary>
/// Holds public static debug toggles, the command dispatcher and the debug-text queue state. Every
/// command works through other managers, so the component itself keeps only the queue, its
/// countdown and a static reference to the instance.
/// </summary>
public class DebugCommands : MonoBehaviour {
    public static bool worldEditorMode;
    public static bool debugResourceGen;
    public static bool hideHighlightTiles;
    public static bool isTestingIcons;
    public static bool isRotatingTrailerCamera;

    public static bool isCapturingTrailer;
    public static bool isCapturingAutoTrailer;

    public static bool debugPaintWater;
    public static bool showAgentsInHierarchy;
    public static bool showConveyorsInHierarchy;
    public static bool debugFastWorkers;
    public static bool debugRemoveItemSources;
    public static bool debugHighlight;

    public static bool instantGrowth;
    public static bool quickHarvest;
    public static bool customGrass;
    public static bool noRes;
    public static bool hideRailPower;

    /// <summary>
    /// Pending debug labels, each paired with its world position. QueueDebugText reaches this
    /// through the static instance, so a DebugCommands object must exist before anything is queued.
    /// </summary>
    Queue<KeyValuePair<string, Vector3>> debugTextQueue;
    /// <summary>
    /// Time left before queued text is handled. QueueDebugText resets it only once it has reached
    /// zero or below, so queuing more text never pushes back a countdown that is already running.
    /// </summary>
    float debugTextCountdown;

    static DebugCommands _instance;
    /// <summary>
    /// The delay written into debugTextCountdown when text is queued while no countdown is running.
    /// </summary>
    const float debugTextCountdownMax = 0.01f;
    const float debugTextLifetime = 2f;


    /// <summary>
    /// Shorthand for the block manager singleton, read by the chunk-radius and biome-export
    /// commands.
    /// </summary>
    public static BlockManager bm {
        get {
            return BlockManager.Instance;
        }
    }

    /// <summary>
    /// Shorthand for the cursor singleton. TryRemoveItem reads its selected entities as the removal
    /// targets.
    /// </summary>
    public static CustomCursor cursor {
        get {
            return CustomCursor.Instance;
        }
    }

    public static DebugCommands Instance {
        get {
            return _instance;
        }
    }
    /// <summary>
    /// Runs one typed command. The exact-text checks are mostly separate if statements, so every
    /// one is tested and the string then reaches token parsing as well. For example, "idle" idles
    /// all agents, while "idle 12" fails the exact match and is handled later as a two-token
    /// command. The "cam" and "r" branches can return early and skip the token stage.
    /// </summary>
    public static void ExecuteCommand(string command) {
        // Null or empty input does nothing. This guard matters most for the Split call further
        // down, which would throw on null.
        if (command == null || command.Length == 0) {
            return;
        }
        if (command == "scan") {
            NavManager.Instance.ScanAll();
        }
        if (command == "test 1") {
            Menu.Instance.TestMenuFix(1);
            Menu.ShowTimedMessage("Ran test 1");
        }
        if (command == "test 2") {
            Menu.Instance.TestMenuFix(2);
            Menu.ShowTimedMessage("Ran test 2");
        }
        if (command == "proc") {
            LogicManager.ProcessStack();
        }
        // Builds a comma-separated table with one row for each house sell entry and sends the
        // whole table to the log as a single message.
        if (command == "happiness_data") {
            StringBuilder sb = new StringBuilder();
            // The header names seven columns, and the loop below appends seven values to each row,
            // in the same order.
            sb.Append("Item Type, Coin Type, Coin Value, Market Category, Satisfaction Category, Consumption Time (sec), Happiess Duration (sec)");
            sb.Append(Environment.NewLine);
            foreach (KeyValuePair<ItemType, HouseSellData> entry in Crafting.houseSellData) {
                HouseSellData data = entry.Value;
                sb.Append(TextDisplay.LabelForItem(entry.Key));
                sb.AppendFormat(",{0}", TextDisplay.LabelForItem(data.coinType));
                sb.AppendFormat(",{0}", data.goldValue);
                sb.AppendFormat(",{0}", TextDisplay.LabelForItem(data.marketFilter));
                sb.AppendFormat(",{0}", data.isSellable);
                sb.AppendFormat(",{0}", data.consumptionDuration);
                sb.AppendFormat(",{0}", data.happinessDuration);
                sb.Append(Environment.NewLine);
            }
            Debug.Log(sb.ToString());
        }
        if (command == "rec") {
            List<EntityId> availableItems;
            Data.Instance.defaultDisplayCategories.TryGetValue(BuildCategoryType.Recipe, out availableItems);
            foreach (KeyValuePair<RecipeType, Recipe> pair in Crafting.recipeCache) {
                if (pair.Value.category == RecipeCategory.User) {
                    if (pair.Value.enabled) {
                        EntityId recipeId = EntityId.FromRecipe(pair.Key);
                        availableItems.Contains(recipeId);
                    }
                }
            }
        }
        // Gives each chunk a new terrainSize by terrainSize byte array. A new byte array is all
        // zeros, so whatever terrain types were stored before are replaced.
        if (command == "unpaint") {
            foreach (KeyValuePair<Coord, TerrainContainer> pair in TerrainManager.Instance.terrainDictionary) {
                pair.Value.terrainTypeArray = new byte[TerrainManager.terrainSize, TerrainManager.terrainSize];
            }
        }
        if (command == "center") {
            CameraManager.Instance.transform.position = Vector3.zero;
        }
        if (command == "camsave") {
            CameraManager.Instance.SaveTempCameraState();
        }
        if (command == "camload") {
            CameraManager.Instance.RestoreTempCameraState();
        }
        if (command == "raycast") {
            var ped = EventSystem.current;
            Canvas[] canvases = GameObject.FindObjectsOfType(typeof(Canvas)) as Canvas[];
            foreach (Canvas c in canvases) {
                if (c.gameObject.activeInHierarchy) {

                    var raycaster = c.GetComponent<GraphicRaycaster>();
                    if (null != raycaster) {
                        PointerEventData pointerData = new PointerEventData(ped);
                        pointerData.position = Input.mousePosition;
                        var results = new List<RaycastResult>();
                        raycaster.Raycast(pointerData, results);
                    }
                }
            }
        }
        if (command == "campaignNum 0") {
            GameManager.Instance.campaignNum = 0;
            Menu.ShowTimedMessage("Campaign num cleared");
        }
        if (command == "reset") {
            RenderManager.Instance.Reset();
        }
        // Buildings to delete are gathered into a separate list first, so RemoveFromGame, which
        // may change the building sets, never runs while those sets are being enumerated.
        if (command == "delete others") {
            List<Building> toRemove = new List<Building>();
            foreach (KeyValuePair<BuildingType, HashSet<Building>> pair in BuildingManager.Instance.buildings.dictionary) {
                foreach (Building b in pair.Value) {
                    if (!b.isSelected) {
                        toRemove.Add(b);
                    }
                }
            }
            foreach (Building b in toRemove) {
                b.RemoveFromGame(true);
            }
        }
        // Invoke looks up DeclareVictory by name on the game manager component and calls it five
        // seconds later. If that method is renamed, this string must change with it.
        if (command == "victory") {
            GameManager.Instance.Invoke("DeclareVictory", 5f);
        }
        if (command == "adv sim on") {
            GameManager.disableAdvancedSim = false;
        }
        if (command == "adv sim off") {
            GameManager.disableAdvancedSim = true;
        }
        // Attaches the camera to the first selected conveyor and returns straight away. Any other
        // selected conveyors are ignored, and the token stage never runs.
        if (command == "cam") {
            foreach (WorldEntity entity in CustomCursor.Instance.selectedWorldEntities.worldEntities) {
                ItemConveyor c = entity as ItemConveyor;
                if (c != null) {
                    CameraManager.Instance.ToggleAttatch(c);
                    return;
                }
            }
        }
        // Empties the affinity map of every loaded terrain chunk without writing any new values.
        if (command == "remove_affinitymap") {
            foreach (KeyValuePair<Coord, TerrainContainer> pair in TerrainManager.Instance.terrainDictionary) {
                pair.Value.affinityMap.Clear();
            }
        }
        // Logs the name, display name and string form of each specific culture that .NET knows
        // about, one line per culture.
        if (command == "cultures") {
            foreach (CultureInfo cult in CultureInfo.GetCultures(CultureTypes.SpecificCultures)) {
                Debug.Log(cult.Name + ":" + cult.DisplayName + ":" + cult.ToString());

            }
        }
        // Rebuilds affinity from nothing in three passes over all blocks: an outer ring, then the
        // eight neighbouring cells, then the source's own cell. Because the passes run in this
        // order, cells near a source are written after cells farther out.
        if (command == "create_affinitymap") {
            foreach (KeyValuePair<Coord, TerrainContainer> pair in TerrainManager.Instance.terrainDictionary) {
                pair.Value.affinityMap.Clear();
            }
            foreach (KeyValuePair<GridPos, Block> entry in BlockManager.Blocks) {
                Block b = entry.Value;
                if (!b.isOverlay) {
                    if (null != b.itemSource) {
                        // Fish sources are left out of both ring passes. They are handled only by
                        // the own-cell pass at the end.
                        if (b.itemSource.item != ItemType.Fish) {
                            // Scans the 5x5 square centred on the source block.
                            for (int x = -2; x <= 2; x++) {
                                for (int z = -2; z <= 2; z++) {
                                    int sum = Mathf.Abs(x) + Mathf.Abs(z);
                                    // Keeps Manhattan distances 2 and 3 only. Offset (1,1) has sum
                                    // 2 and (2,1) has sum 3, so both are kept. Offset (1,0) has
                                    // sum 1 and the corner (2,2) has sum 4, so both are skipped.
                                    if (sum < 4 && sum > 1) {
                                        Coord coord = new Coord(b.Position.x + x, b.Position.z + z);
                                        // In the ring passes, only cells whose lowest block y is
                                        // zero or above receive affinity.
                                        if (TerrainManager.MinBlockYForGlobalCoord(coord.x, coord.z) >= 0) {
                                            TerrainManager.SetAffinity(coord.x, coord.z, b.itemSource.item);
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
            }


            // The second pass covers the 3x3 neighbourhood. It runs after the outer ring, so
            // distance-2 diagonals such as (1,1) are written again, this time from the nearer
            // source.
            foreach (KeyValuePair<GridPos, Block> entry in BlockManager.Blocks) {
                Block b = entry.Value;
                if (!b.isOverlay) {
                    if (null != b.itemSource) {
                        if (b.itemSource.item != ItemType.Fish) {
                            for (int x = -1; x <= 1; x++) {
                                for (int z = -1; z <= 1; z++) {
                                    // Only the centre offset (0,0) is excluded, which leaves the
                                    // eight cells that touch the source.
                                    if (Mathf.Abs(x) + Mathf.Abs(z) != 0) {
                                        Coord coord = new Coord(b.Position.x + x, b.Position.z + z);
                                        if (TerrainManager.MinBlockYForGlobalCoord(coord.x, coord.z) >= 0) {
                                            TerrainManager.SetAffinity(coord.x, coord.z, b.itemSource.item);
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
            }



            // The final pass writes each source's own cell, including fish sources.
            foreach (KeyValuePair<GridPos, Block> entry in BlockManager.Blocks) {
                Block b = entry.Value;
                if (!b.isOverlay) {
                    if (null != b.itemSource) {
                        Coord coord = new Coord(b.Position.x, b.Position.z);
                        int y = TerrainManager.MinBlockYForGlobalCoord(coord.x, coord.z);
                        // Fish sources write only where the lowest block y is negative, and all
                        // other sources only where it is zero or above. In the opposite case the
                        // loop moves on with continue.
                        if (b.itemSource.item == ItemType.Fish) {
                            if (y >= 0) {
                                continue;
                            }
                        }
                        else {
                            if (y < 0) {
                                continue;
                            }
                        }
                        TerrainManager.SetAffinity(coord.x, coord.z, b.itemSource.item);
                    }
                }
            }
        }
        // Like the affinity removal, these two commands clear one per-chunk map across all loaded
        // chunks.
        if (command == "remove_resourcemap") {
            foreach (KeyValuePair<Coord, TerrainContainer> pair in TerrainManager.Instance.terrainDictionary) {
                pair.Value.resourceMap.Clear();
            }
        }
        if (command == "remove_miningmap") {
            foreach (KeyValuePair<Coord, TerrainContainer> pair in TerrainManager.Instance.terrainDictionary) {
                pair.Value.miningMap.Clear();
            }
        }
        if (command == "as") {
            FileManager.AutoSave();
        }
        // Sets the time since the last autosave to three seconds short of the autosave interval.
        // With an interval of 300 this gives 297, which leaves three seconds before the interval
        // is reached.
        if (command == "astest") {
            TimeManager.timeSinceAutosave = TimeManager.autosaveIntervalSeconds - 3f;
        }
        if (command == "apply") {
            Preferences.ApplyAll();
        }
        if (command == "enable gamepad") {
            Preferences.SetBoolValue("PrefInterfaceDisableGamepad", true);
        }
        if (command == "disable gamepad") {
            Preferences.SetBoolValue("PrefInterfaceDisableGamepad", false);
        }
        // Logs three raw counts without labels: stored blocks, block columns and registered
        // targets.
        if (command == "info") {
            Debug.Log(BlockManager.Instance.blocks.Count);
            Debug.Log(BlockManager.Instance.blockColumns.Count);
            Debug.Log(TargetManager.targetDictionary.Count);
        }
        // Completes growth only for selected sources whose progress is below 1, so sources that
        // are already fully grown are left alone.
        if (command == "grow") {
            foreach (WorldEntity entity in CustomCursor.Instance.selectedWorldEntities.worldEntities) {
                ItemSource src = entity as ItemSource;
                if (null != src) {
                    if (src.growProgress < 1) {
                        src.CompleteGrowth();
                    }
                }
            }
        }
        // Leaves selected sources at 0.99, just short of full growth, so the final step of growth
        // can be watched rather than skipped.
        if (command == "grow2") {
            foreach (WorldEntity entity in CustomCursor.Instance.selectedWorldEntities.worldEntities) {
                ItemSource src = entity as ItemSource;
                if (null != src) {
                    if (src.growProgress < 1) {
                        src.growProgress = 0.99f;
                    }
                }
            }
        }
        if (command == "anim on") {
            Preferences.SetBoolValue("PrefVideoKeyAnimateWorkers", true);
        }
        if (command == "anim off") {
            Preferences.SetBoolValue("PrefVideoKeyAnimateWorkers", false);
        }
        if (command == "ca") {
            CameraManager.Instance.AnimateCampaignMap(GameManager.Instance.campaignNum);
        }
        // For each research recipe on the selected buildings, sets every knowledge output to one
        // below its maximum count.
        if (command == "r-1") {
            foreach (WorldEntity entity in CustomCursor.Instance.selectedWorldEntities.worldEntities) {
                Building building = entity as Building;
                if (building != null) {
                    foreach (RecipeInstance recipe in building.currentlyAssignedRecipes) {
                        if (recipe.category == RecipeCategory.Research) {
                            foreach (ItemCount output in recipe.outputs) {
                                ItemCount knowledge = output;
                                // If the maximum for a knowledge type is 10, the count becomes 9.
                                int researchAmount = Research.MaxCountForResearchType(knowledge.itemType) - 1;
                                // RemoveAll followed by AddItem sets the count to an exact value
                                // instead of adding to whatever is already held.
                                GameManager.Instance.researchInventory.RemoveAll(knowledge.itemType);
                                GameManager.Instance.researchInventory.AddItem(knowledge.itemType, researchAmount);
                                Debug.Log("Admin set research " + knowledge.itemType + " to cont " + researchAmount);
                            }
                        }
                    }
                }
            }
        }
        // This if/else-if chain is a single statement. Any command that is not r, u, unlock,
        // unlock_all or reset prefs falls into the final else, which holds the mining, admin,
        // research and grass commands.
        if (command == "r") {
            foreach (WorldEntity entity in CustomCursor.Instance.selectedWorldEntities.worldEntities) {
                Building building = entity as Building;
                if (building != null) {
                    foreach (RecipeInstance recipe in building.currentlyAssignedRecipes) {
                        // Maps each assigned recipe to its knowledge item. Recipes that do not map
                        // to research fail the IsResearch check and are passed over.
                        ItemType knowledgeItemType = Research.KnowledgeItemFromResearchRecipe(recipe.type);
                        if (Item.IsResearch(knowledgeItemType)) {
                            Research.DebugSetCompleted(knowledgeItemType);
                            GameManager.Instance.RemoveObsoleteResearch();

                            // Stops after the first research completed, so only one research is
                            // done per command, and the token stage is skipped.
                            return;
                        }
                    }
                }
            }
        }
        else if (command == "u") {

            ForceUpgradeCurrent();
        }
        else if (command == "unlock") {
        }
        else if (command == "unlock_all") {
            // Unlocks every placed building of every type, whether or not it is selected.
            foreach (KeyValuePair<BuildingType, HashSet<Building>> pair in BuildingManager.Instance.buildings.dictionary) {
                foreach (Building b in pair.Value) {
                    b.isLocked = false;
                }
            }
        }
        else if (command == "reset prefs") {
            // Unity's PlayerPrefs.DeleteAll removes every key the application has stored in player
            // preferences, not just debug keys.
            PlayerPrefs.DeleteAll();
        }
        else {
            if (command == "mining") {
                Research.SetCompleted(RecipeType.ResearchDeepMining);
            }
            // Admin on and admin off run the same refresh sequence after switching creative mode.
            // This lets the research layout, hotbar, house maximum, tutorial lock state and status
            // panel all pick up the new mode.
            if (command == "admin") {
                GameManager.Instance.ruleSet.creativeMode = true;
                Menu.Instance.researchPanel.isLayoutStale = true;
                Menu.ShowTimedMessage("Admin Mode On");
                Menu.Instance.hotbarPanel.RefreshAll();
                GameManager.Instance.CalcHouseMax();
                TutorialManager.Instance.LoadCurrentLockedState();
                Menu.Instance.backgroundStatusPanel.isStale = true;
            }
            else if (command == "admin off") {
                GameManager.Instance.ruleSet.creativeMode = false;
                Menu.Instance.researchPanel.isLayoutStale = true;
                Menu.ShowTimedMessage("Admin Mode Off");
                Menu.Instance.hotbarPanel.RefreshAll();
                GameManager.Instance.CalcHouseMax();
                TutorialManager.Instance.LoadCurrentLockedState();
                Menu.Instance.backgroundStatusPanel.isStale = true;
            }
            else if (command == "res") {
                // Completes one fixed research, then calls the completion handler with the number
                // of completions now recorded for it.
                ItemType res = ItemType.KnowledgeOmniPipeSpeed;
                Research.SetCompleted(res);
                GameManager.Instance.OnCompletedResearch(res, GameManager.Instance.researchCompleted.Count(res));
            } else if (command == "nores on") {
                // Switches the game manager's flag for ignoring research requirements, and shows a
                // message so the change can be seen.
                Menu.ShowTimedMessage("Research Requirements Disabled");
                GameManager.Instance.ignoreResearchRequirements = true;
            } else if (command == "nores off") {
                Menu.ShowTimedMessage("Research Requirements Enabled");
                GameManager.Instance.ignoreResearchRequirements = false;
            } else if (command == "res all") {
                // Completes every research item type except the infinite ones.
                foreach (ItemType r in Crafting.researchItemTypes) {
                    if (!Item.IsInfiniteResearch(r)) {
                        Research.SetCompleted(r);
                    }
                }
           } else if (command == "grass") {
                // Redraws the grass of every loaded chunk from the array each chunk has stored.
                foreach (KeyValuePair<Coord, TerrainContainer> pair in TerrainManager.Instance.terrainDictionary) {
                    pair.Value.DrawGrassFromStoredArray();
                }
            }
        }
        // Draws a debug heightmap, with 0.1 as its argument, over each chunk not marked temporary.
        if (command == "h") {
            foreach (KeyValuePair<Coord, TerrainContainer> pair in TerrainManager.Instance.terrainDictionary) {
                TerrainContainer tc = pair.Value;
                if (!tc.isTemporary) {
                    tc.DrawDebugHeightmap(0.1f);
                }
            }
        }
        if (command == "input") {
            // Does something only when the platform object is the Steam implementation. On any
            // other platform the command has no effect.
            PlatformSteam p = Platform.Instance as PlatformSteam;
            if (p != null) {
                p.PrintControllers();
                Menu.ShowTimedMessage("Printed controllers to output log");
            }
        }
        if (command == "lock trades") {
            // GetList can return null when no trading posts exist, which is why it is checked.
            // Each post stores its current recipes as its initial assigned set.
            HashSet<Building> tradingPosts = BuildingManager.Instance.buildings.GetList(BuildingType.TradingPost);
            if (null != tradingPosts) {
                foreach (Building b in tradingPosts) {
                    b.StoreCurrentRecipesAsInitialAssigned();
                }
            }
        }
        if (command == "idle") {
            // Sets every agent idle, whether or not it is selected.
            foreach (ItemAgent agent in AgentManager.Instance.agents) {
                agent.SetAsIdle();
            }
        }
        if (command == "unidle") {
            foreach (ItemAgent agent in AgentManager.Instance.agents) {
                // Only agents with no current behaviour are moved to RecalculatingBehavior, so
                // agents that are busy keep their current work.
                if (null == agent.currentBehavior) {
                    agent.moveState = MoveState.RecalculatingBehavior;
                }
            }
        }

        if (command == "coal") {
            SetCoalStock();
        }
        if (command == "mana") {
            SetManaStock();
        }

        if (command == "remove_agents") {
            AgentManager.Instance.ClearAgentsExceptSelected();
        }
        if (command == "power") {
            // Needs the selection to resolve to one building. When it gives null, nothing happens.
            Building building = CustomCursor.Instance.selectedWorldEntities.SingleBuilding();
            if (null != building) {
                // The null-conditional calls skip any mana power value this building does not
                // have, so one command serves every building type.
                building.progressValueFireManaPower?.ModifyValue(1);
                building.progressValueWaterManaPower?.ModifyValue(1);
                building.progressValueEarthManaPower?.ModifyValue(1);
                building.progressValueAirManaPower?.ModifyValue(1);
                building.progressValueManaPower?.ModifyValue(1);
            }
        }

        // Works like the power command, but raises each elemental booster value that the selected
        // building has by 1.
        if (command == "boost") {
            Building building = CustomCursor.Instance.selectedWorldEntities.SingleBuilding();
            if (null != building) {
                building.progressValueFireBooster?.ModifyValue(1);
                building.progressValueWaterBooster?.ModifyValue(1);
                building.progressValueEarthBooster?.ModifyValue(1);
                building.progressValueAirBooster?.ModifyValue(1);
            }
        }
        if (command == "tutorial") {
            GameManager.Instance.tutorialManager.DebugAdvance();
        }
        if (command == "campaign1") {
            GameManager gm = GameManager.Instance;

            // Replaces the tutorial manager with a fresh instance, then resets the rules for the
            // paper recipe, the lumber mill and the paper item before adding new overrides.
            gm.tutorialManager = new TutorialManager();
            gm.ruleSet.Reset(EntityId.FromRecipe(RecipeType.MakePaper));
            gm.ruleSet.Reset(EntityId.FromBuilding(BuildingType.LumberMill));
            gm.ruleSet.Reset(EntityId.FromItem(ItemType.Paper));

            // These calls only record overrides. ApplyAllRuleSets at the end applies them all at
            // once.
            gm.ruleSet.GetOrCreateOverride(EntityId.FromItem(ItemType.Bread)).Disable();
            GameManager.Instance.ruleSet.GetOrCreateOverride(EntityId.FromItem(ItemType.EnchantedIronPlate)).Disable();
            GameManager.Instance.ruleSet.GetOrCreateOverride(EntityId.FromItem(ItemType.ReinforcedPlank)).Disable();
            GameManager.Instance.ruleSet.GetOrCreateOverride(EntityId.FromItem(ItemType.Tomato)).Disable();
            GameManager.Instance.ruleSet.GetOrCreateOverride(EntityId.FromItem(ItemType.Carrot)).SetEntityRule(CreateGameProperty.ObjectPropertySatisfactionCategory, 27);
            GameManager.Instance.ruleSet.GetOrCreateOverride(EntityId.FromItem(ItemType.Potato)).SetEntityRule(CreateGameProperty.ObjectPropertySatisfactionCategory, 31);

            GameManager.Instance.ApplyAllRuleSets();
        }
        // Removes every item source except those of wood and grain, then redraws the procedural
        // terrain textures so the ground reflects the removed sources.
        if (command == "removeResources") {
            List<ItemSource> toRemove = new List<ItemSource>();
            foreach (KeyValuePair<GridPos, Block> pair in BlockManager.Instance.blocks) {
                if (null != pair.Value.itemSource) {
                    switch (pair.Value.itemSource.item) {
                        case ItemType.Wood:
                        case ItemType.Grain:
                            break;
                        default:
                            toRemove.Add(pair.Value.itemSource);
                            break;
                    }
                }
            }
            // Removal happens after the scan of the block dictionary, so blocks are never removed
            // while that dictionary is being enumerated.
            foreach (ItemSource src in toRemove) {
                src.RemoveFromGame(true);
            }
            TerrainManager.DrawAllProceduralTerrainTextures();
        }
        // Disables items by looking through the house sell data, so an item listed here is
        // disabled only if it has a house sell entry.
        if (command == "campaign2") {
            foreach (KeyValuePair<ItemType, HouseSellData> pair in Crafting.houseSellData) {
                if (pair.Key == ItemType.Shoe|| pair.Key == ItemType.WoodAxe || pair.Key == ItemType.Pickaxe || pair.Key == ItemType.ReinforcedPlank) {
                    GameManager.Instance.ruleSet.GetOrCreateOverride(EntityId.FromItem(pair.Key)).Disable();
                }
                if (pair.Key == ItemType.Bandage) {
                    GameManager.Instance.ruleSet.GetOrCreateOverride(EntityId.FromItem(pair.Key)).Disable();
                }
            }
            GameManager.Instance.ApplyAllRuleSets();
        }
        if (command == "campaign3") {
            // Completes the woodwork and stonework knowledge directly, with no other changes.
            Research.SetCompleted(ItemType.KnowledgeWoodwork);
            Research.SetCompleted(ItemType.KnowledgeStonework);
        }
        // Starts a second else-if chain that is separate from the first one, so these commands are
        // tested whatever an earlier branch did.
        if (command == "reset item hotbar") {
            Debug.Log("resetting");
            GameManager.Instance.InitDefaultInventoryHotbar();
            // The old hotbar icons are cleared before the defaults are loaded, so icons are not
            // left over from the previous layout.
            Menu.Instance.inventoryPanel.ClearHotbarIcons();
            Menu.Instance.inventoryPanel.LoadHotbarIcons();
            Menu.Instance.backgroundStatusPanel.isStale = true;
        }
        else if (command == "reset hotbar") {
            Debug.Log("resetting hotbar");
            // Clears the stored action hotbar records, refills them with the defaults and shows
            // the first configuration.
            GameManager.Instance.hotbarConfigRecords.Clear();
            GameManager.InitDefaultActionHotbar(GameManager.Instance.hotbarConfigRecords);
            Menu.Instance.hotbarPanel.LoadConfigIndex(0);
        }
        else if (command == "reset controls") {
            CustomCursor.Instance.userInput.gameActionSet.Reset();
            CustomCursor.Instance.userInput.gameActionSet.SaveBindings();
            CustomCursor.Instance.userInput.controllerActionSet.SaveBindings();
            CustomCursor.Instance.userInput.controllerActionSet.SaveBindings();
        }
        else if (command == "deplete") {
            // Leaves each source linked to a mine holding exactly one item. A count of 40 has 39
            // removed, while sources holding 0 or 1 are left as they are.
            HashSet<Building> mines = BuildingManager.Instance.buildings.GetList(BuildingType.Mine);
            if (null != mines) {
                foreach (Building mine in mines) {
                    foreach (ItemSource src in mine.linkedItemSources.childEntities) {
                        if (src.inventory.totalItemCount > 1) {
                            src.inventory.RemoveItem(src.item, src.inventory.totalItemCount - 1);
                        }
                    }
                }
            }
        }
        else if (command == "q") {
            // Processes the pending block metadata queue right away.
            BlockManager.Instance.ProcessMetadataQueue();
        }
        else if (command == "set_flag on") {
            // Sets the newly-discovered flag on each selected building, then works out the alert
            // state again.
            foreach (WorldEntity entity in CustomCursor.Instance.selectedWorldEntities.worldEntities) {
                Building b = entity as Building;
                if (null != b) {
                    b.flagNewlyDiscovered = true;
                    b.CalcEntityAlertState();
                }
            }
        }
        else if (command == "set_flag off") {
            foreach (WorldEntity entity in CustomCursor.Instance.selectedWorldEntities.worldEntities) {
                Building b = entity as Building;
                if (null != b) {
                    b.flagNewlyDiscovered = false;
                    b.UpdateDisplay();
                }
            }
        }
        else if (command == "set_effect on") {
            // These two commands switch the environmental-effect flag on selected buildings and
            // refresh their display.
            foreach (WorldEntity entity in CustomCursor.Instance.selectedWorldEntities.worldEntities) {
                Building b = entity as Building;
                if (null != b) {
                    b.flagForEnvironmenalEffect = true;
                    b.UpdateDisplay();
                }
            }
        }
        else if (command == "set_effect off") {
            foreach (WorldEntity entity in CustomCursor.Instance.selectedWorldEntities.worldEntities) {
                Building b = entity as Building;
                if (null != b) {
                    b.flagForEnvironmenalEffect = false;
                    b.UpdateDisplay();
                }
            }
        }
        else if (command == "crop") {
            Research.SetCompleted(ItemType.KnowledgeCropYield);
        }
        else if (command == "fill") {
            // Fills each selected entity in the way that suits its type: houses, other buildings,
            // and steam engine carts.
            foreach (WorldEntity entity in CustomCursor.Instance.selectedWorldEntities.worldEntities) {
                // Houses are checked first, so a house never reaches the building branch. Its
                // happiness values are set to half, while other buildings with consumers are set
                // to full.
                House house = entity as House;
                if (null != house) {
                    foreach (KeyValuePair<ItemType, ProgressValueHappiness> entry in house.itemConsumer.resourceValues) {
                        entry.Value.SetValue(0.5f);
                    }
                }
                else {
                    Building b = entity as Building;
                    if (null != b) {
                        // Fills the designated slots to capacity, then raises an Add inventory
                        // change so listeners react to the new contents.
                        b.inventory.FillDesignatedSlotsToCapacity();
                        b.OnInventoryChanged(InventoryChangeMode.Add);
                        if (null != b.itemConsumer) {
                            foreach (KeyValuePair<ItemType, ProgressValueHappiness> entry in b.itemConsumer.resourceValues) {
                                entry.Value.SetValue(1);
                            }
                        }
                    }
                    else {
                        RailCart cart = entity as RailCart;
                        if (null != cart) {
                            // Only steam engine carts are filled. Other selected carts are
                            // ignored.
                            if (cart.type == ItemType.SteamTrainEngine) {
                                cart.inventory.FillDesignatedSlotsToCapacity();
                                cart.OnInventoryChanged(InventoryChangeMode.Add);
                            }
                        }
                    }
                }
            }
        }
        else if (command == "button") {
            Menu.QueueDefaultButtonSelect();
        }
        else if (command == "fill input") {
            // Fills only the input slots of selected buildings. The fill output command below does
            // the same for output slots.
            foreach (WorldEntity entity in CustomCursor.Instance.selectedWorldEntities.worldEntities) {
                Building b = entity as Building;
                if (null != b) {
                    b.slotInventory.FillDesignatedSlotsToCapacity(SlotType.Input);
                    b.OnInventoryChanged(InventoryChangeMode.Add);
                }
            }
        }
        else if (command == "fill output") {
            foreach (WorldEntity entity in CustomCursor.Instance.selectedWorldEntities.worldEntities) {
                if (entity is Building) {
                    Building b = (Building)entity;
                    b.slotInventory.FillDesignatedSlotsToCapacity(SlotType.Output);
                    b.OnInventoryChanged(InventoryChangeMode.Add);
                }
            }
        }
        else if (command == "ri") {
            // Resets the inventory of each selected agent, building or conveyor to its default
            // state.
            foreach (WorldEntity entity in CustomCursor.Instance.selectedWorldEntities.worldEntities) {
                if (entity is ItemAgent) {
                    ItemAgent agent = (ItemAgent)entity;
                    agent.inventory.ResetToDefault();
                    agent.LoadItemSlots();
                    agent.OnInventoryChanged(InventoryChangeMode.Remove);
                }
                else if (entity is Building) {
                    Building building = (Building)entity;
                    building.AvailableRecipeTypes();
                    // Buildings with fixed slots rebuild those slots directly. Other buildings
                    // first select their default recipes and then derive their slots from them.
                    if (building.areInventorySlotsFixed) {
                        building.ReconfigureFixedItemSlots();
                    }
                    else {
                        building.SelectDefaultRecipes();
                        building.ReconfigureSlotsFromCurrentRecipes();
                    }
                    // AddAndRemove is used here because the rebuilt slots may have both gained and
                    // lost contents.
                    building.OnInventoryChanged(InventoryChangeMode.AddAndRemove);
                }
                else if (entity is ItemConveyor) {
                    ItemConveyor conveyor = (ItemConveyor)entity;
                    conveyor.inventory.ResetToDefault();
                    conveyor.LoadItemSlots();
                    conveyor.OnInventoryChanged(InventoryChangeMode.Remove);
                }
            }
        }
        else if (command == "c") {
            // Pushes each selected omni temple toward its next stage, depending on whether it has
            // finished building.
            foreach (WorldEntity entity in CustomCursor.Instance.selectedWorldEntities.worldEntities) {
                OmniTemple omniT = entity as OmniTemple;

                if (omniT != null) {
                    if (omniT.hasFinishedBuilding) {
                        // A temple that is already built has its request completion counter filled
                        // to the maximum.
                        omniT.requestCompletionCounter.SetValue(omniT.requestCompletionCounter.maxValue);
                        omniT.SelectDefaultRecipes();
                    }
                    else {
                        // A temple still under construction is left one unit short of complete, so
                        // with a maximum of 100 its progress becomes 99.
                        omniT.buildProgress.SetValue(omniT.buildProgress.maxValue-1);
                        omniT.SelectDefaultRecipes();
                        omniT.UpdateDisplayForLevel();
                    }
                }
            }
        }


        // Splits on single spaces. Two spaces in a row create an empty token and change the count,
        // so "a  Wood 5" has four tokens and matches no three-token command.
        String[] tokens = command.Split(' ');

        // Two tokens: a command name followed by one argument. Each helper parses the argument
        // itself and ignores input it cannot read.
        if (tokens.Length == 2) {
            string left = tokens[0];
            string right = tokens[1];
            if (left == "trees") {
                SetTreeStock(right);
            }
            if (left == "set_barn_capacity") {
                SetBarnCapacity(right);
            }

            if (left == "stock") {
                ReloadNaturalResource(right);
            }
            if (left == "set_affinity_amount") {
                SetAffinityAmount(right);
            }
            if (left == "set_xp") {
                SetXP(right);
            }

            if (left == "remove") {
                RemoveAllItemSources(right);
            }
            int intValue;
            // popLvl and techLvl change the level only when the argument parses as an integer.
            if (left == "popLvl" && GameUtility.TryParse(right, out intValue)) {
                GameManager.Instance.SetHousingLevel(intValue);
            }
            if (left == "techLvl" && GameUtility.TryParse(right, out intValue)) {
                GameManager.Instance.SetTechLevel(intValue);
            }

            if (left == "tutorial") {
                string tutorialStateString = right;
                TutorialState state;
                // Tutorial state names are parsed. A name that does not parse produces an
                // on-screen message instead of a state change.
                if (Data.TryParse(tutorialStateString, out state)) {
                    TutorialManager.Instance.AdvanceToState(state);
                }
                else {
                    Menu.ShowTimedMessage("Invalid tutorial state: " + tutorialStateString);
                }
            }
            StructureType st;
            // Creates structures over x from -10 to -50, z from 10 to 50 and y from 0 to 9. That
            // is 41 × 41 × 10 = 16,810 structures.
            if (left == "blocks" && Data.TryParse(right, out st)) {
                for (int x = 10; x <= 50; x++) {
                    for (int z = 10; z <= 50; z++) {
                        for (int y = 0; y < 10; y++) {
                            GridPos pos = new GridPos(-x, y, z);
                            BlockManager.Instance.CreateStructure(st, pos, 0, int.MaxValue);
                        }
                    }
                }
                // Metadata is processed once, after every structure has been created, rather than
                // after each one.
                BlockManager.Instance.ProcessMetadataQueue();
            }
            if (left == "idle") {
                foreach (ItemAgent agent in AgentManager.Instance.agents) {
                    int i = agent.targetID;
                    // Compares the ID as text. With "idle 12", the agent whose targetID is 12
                    // keeps working and every other agent is idled.
                    if (i.ToString() != right) {
                        agent.SetAsIdle();
                    }
                }
            }
            if (left == "set_special_message") {
                Building b = CustomCursor.Instance.selectedWorldEntities.SingleBuilding();
                SpecialMessageType msg;
                if (null != b && Data.TryParse(right, out msg)) {
                    // Adds the message only if it is not already present, so repeating the command
                    // does not add it twice.
                    if (!b.specialMessages.Contains(msg)) {
                        b.specialMessages.Add(msg);
                        b.CalcEntityAlertState();
                    }
                }
            }
            if (left == "complete") {
                CompleteResearch(right);
            }
            if (left == "exportbiome") {
                GameManager gm = GameManager.Instance;
                if (null != gm.mapGenSettings.primaryBiome) {
                    // Saves the primary biome under the name given in the command.
                    gm.mapGenSettings.primaryBiome.genFunction.displayName = right;
                    Debug.Log("Exporting stack " + bm.cachedMapGenSettings.primaryBiomeIndex + ":" + gm.mapGenSettings.primaryBiome.genFunction.displayName);
                    BiomeSaveFile.Save(gm.mapGenSettings.primaryBiome);
                }
                else {
                    // With no primary biome set, the biome at the cached primary index is saved
                    // under its existing name, and the argument is not used.
                    Biome biome = GameManager.Instance.mapGenSettings.availableBiomes[bm.cachedMapGenSettings.primaryBiomeIndex];
                    Debug.Log("Exporting stack " + bm.cachedMapGenSettings.primaryBiomeIndex + ":" + biome.genFunction.displayName);
                    BiomeSaveFile.Save(biome);
                }
            }
        }
        else if (tokens.Length == 3) {
            string command1 = tokens[0];
            string property = tokens[1];
            string value = tokens[2];

            if (command1 == "a") {
                AddItemToSelected(property, value);
            }
            if (command1 == "r") {
                RemoveFromSelected(property, value);
            }
            int maxChunkRadius;
            // Only "set maxChunkRadius N" with N of 2 or more is accepted. Smaller or non-numeric
            // values are ignored without any message.
            if (command1 == "set" && int.TryParse(value, out maxChunkRadius) && property == "maxChunkRadius") {
                if (maxChunkRadius >= 2) {
                    // Campaign maps, where campaignNum is above 0, refuse this change. The new
                    // radius takes effect only after the map is saved and reloaded.
                    if (GameManager.Instance.campaignNum > 0) {
                        Menu.ShowTimedMessage("Can't perform this command on a campaign map");
                    }
                    else {
                        bm.maxChunkRadius = maxChunkRadius;
                        Menu.ShowTimedMessage("Set maxChunkRadius to " + maxChunkRadius + ", save and reload map to apply change");
                    }
                }
            }
            int campaignNum, u;
            // Both numbers must parse as integers before the campaign record is changed.
            if (command1 == "set_campaign_complete" && int.TryParse(property, out campaignNum) && int.TryParse(value, out u)) {
                CampaignData.SetCampaignComplete(campaignNum, u);
            }
            ItemType t;
            CreateGameProperty cgp;
            if (command1 == "clear" && Data.TryParse(property, out t)) {
                // Only conveyor and agent item types are accepted.
                if (Item.IsConveyor(t) || Item.IsItemAgent(t)) {
                    if (Data.TryParse(value, out cgp)) {
                        // The reset is done by property alone, so it is not limited to the entity
                        // type named in the command.
                        GameManager.Instance.ruleSet.Reset(cgp);
                        GameManager.Instance.ApplyAllRuleSets();
                        if (GameManager.Instance.gameState == GameState.InGame) {
                            // Effects are refreshed only while in game. On other screens, the
                            // applied rule sets are enough.
                            GameManager.Instance.RefreshRuleEffects(false, cgp);
                        }
                    }
                }
            }
        }
        else if (tokens.Length == 4) {
            string command1 = tokens[0];
            string entityTypeString = tokens[1];
            string keyString = tokens[2];
            string valueString = tokens[3];
            ItemType t;
            if (command1 == "set") {
                if (Data.TryParse(entityTypeString, out t)) {
                    if (Item.IsConveyor(t) || Item.IsItemAgent(t)) {
                        CreateGameProperty property;
                        int value;
                        if (Data.TryParse(keyString, out property) && int.TryParse(valueString, out value)) {
                            GameManager.Instance.ruleSet.GetOrCreateOverride(EntityId.FromItemConveyor(t)).SetEntityRule(property, value);
                            // Marks the rule set as custom, applies it, and refreshes the effects
                            // when in game, in the same order as the clear command above.
                            GameManager.Instance.ruleSet.SetAsCustom();
                            GameManager.Instance.ApplyAllRuleSets();
                            if (GameManager.Instance.gameState == GameState.InGame) {
                                GameManager.Instance.RefreshRuleEffects(false, property);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Completes a research by its short name. The name is the recipe type without its "Research"
    /// prefix.
    /// </summary>
    public static void CompleteResearch(string researchString) {
        // "complete DeepMining" becomes "ResearchDeepMining". The match is exact and
        // case-sensitive, so a name that is not defined does nothing.
        researchString = "Research" + researchString;
        if (System.Enum.IsDefined(typeof(RecipeType), researchString)) {
            RecipeType recipeType = (RecipeType)System.Enum.Parse(typeof(RecipeType), researchString);
            ItemType knowledgeItemType = Research.KnowledgeItemFromResearchRecipe(recipeType);
            // These checks only write to the log and do not stop the call to SetCompleted below.
            if (recipeType == RecipeType.None) {
                Debug.Log("Invalid research item");
            }
            if (Research.IsCompleted(knowledgeItemType)) {
                Debug.Log("Already completed");
            }
            Research.SetCompleted(knowledgeItemType);
        }
    }

    /// <summary>
    /// Gives one unit of the item to each selected target.
    /// </summary>
    static void TryGiveItem(ItemType itemType) {
        TryGiveItem(itemType, 1);
    }

    /// <summary>
    /// Removes up to the given amount of the item from each selected behaviour target.
    /// </summary>
    static void TryRemoveItem(ItemType itemType, int amount) {
        foreach (WorldEntity worldEntity in cursor.selectedWorldEntities.worldEntities) {
            if (worldEntity is BehaviorTarget) {
                BehaviorTarget target = (BehaviorTarget)worldEntity;
                int inventoryCount = target.inventory.Count(itemType);
                // The amount is limited to what the target holds, so asking for 10 when only 3 are
                // held removes 3.
                if (inventoryCount < amount) {
                    amount = inventoryCount;
                }
                // Targets holding none of the item are skipped, so they raise no inventory change.
                if (inventoryCount != 0) {
                    target.inventory.RemoveItem(itemType, amount);
                    target.OnInventoryChanged(InventoryChangeMode.Remove);
                }
            }
        }
    }

    /// <summary>
    /// Currencies go to the player's resources under index 0. Any other item goes into the
    /// inventory of each selected target.
    /// </summary>
    static void TryGiveItem(ItemType itemType, int amount) {
        if (Item.IsCurrency(itemType)) {
            Debug.Log("Adding currency " + itemType + " amount " + amount);
            GameManager.Instance.ModifyPlayerResource(0, itemType, amount);
        }
        else {
            Debug.Log("Try give item " + itemType + ":" + amount);
            foreach (WorldEntity worldEntity in CustomCursor.Instance.selectedWorldEntities.worldEntities) {
                BehaviorTarget target = worldEntity as BehaviorTarget;
                if (null != target) {
                    ItemFilterCache itfc = target.GetFilterCache();
                    // A target with no filter cache accepts every item. A filter that rejects the
                    // item only produces a log line.
                    if (itfc != null && !itfc.IsAccepted(itemType)) {
                        Debug.Log("Item does not pass filter cache: " + itfc);
                    }
                    else {
                        // The amount is limited to the remaining capacity, so asking for 10 when
                        // there is room for 4 adds 4.
                        int remainingCapacity = target.inventory.RemainingItemCapacity(itemType);
                        if (remainingCapacity < amount) {
                            amount = remainingCapacity;
                        }
                        if (target.inventory.HasSpaceForItem(itemType, amount)) {
                            target.inventory.AddItem(itemType, amount);
                            target.OnInventoryChanged(InventoryChangeMode.Add);
                        }
                        else {
                            Debug.Log("Insufficient space");
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clearing the default behaviours before loading them prevents duplicates. A behaviour is
    /// selected only after the defaults exist.
    /// </summary>
    void ResetBehaviors() {
        foreach (ItemAgent agent in AgentManager.Instance.agents) {
            agent.defaultBehaviors.Clear();
            agent.LoadDefaultBehaviors();
            agent.SelectCurrentBehavior();
        }
    }

    static void SetManaStock() {
    }

    static void SetCoalStock() {
    }

    /// <summary>
    /// Sets the XP of each selected building to an exact integer, then asks the menus to check
    /// whether their displays need updating.
    /// </summary>
    static void SetXP(string amount) {
        int intValue;
        if (!int.TryParse(amount, out intValue)) {
            return;
        }

        foreach (WorldEntity worldEntity in CustomCursor.Instance.selectedWorldEntities.worldEntities) {
            Building b = worldEntity as Building;
            if (null != b) {
                b.xp = intValue;
                Menu.Instance.TestForStateDisplayChange(worldEntity);
                Menu.Instance.actionButtonPanel.TestForDisplayRefresh(worldEntity);
            }
        }
    }

    /// <summary>
    /// Input that does not parse is ignored. A value of 0 resets the affinity progress at each
    /// selected source's cell, and any other value sets the affinity growth to that amount.
    /// </summary>
    static void SetAffinityAmount(string amount) {
        int intValue;
        if (!int.TryParse(amount, out intValue)) {
            return;
        }

        foreach (WorldEntity worldEntity in CustomCursor.Instance.selectedWorldEntities.worldEntities) {
            ItemSource src = worldEntity as ItemSource;
            if (null != src) {
                Coord coord = src.block.Position.AsCoord;
                if (intValue == 0) {
                    TerrainManager.ResetAffinityProgress(coord.x, coord.z);
                }
                else {
                    TerrainManager.SetAffinityGrowth(coord.x, coord.z, intValue);
                }
            }
        }
    }

    static void SetBarnCapacity(string capacity) {
        int intValue;
        if (!int.TryParse(capacity, out intValue)) {
            return;
        }
        // Integer division spreads the total over four slots, so 100 gives 25 per slot and 10
        // gives 2.
        int singleItemValue = intValue / 4;
        HashSet<Building> barns = BuildingManager.Instance.buildings.GetList(BuildingType.Barn);
        if (null == barns) {
            return;
        }
        foreach (Building b in barns) {
            foreach (ItemSlot slot in b.slotInventory.itemSlotList.itemSlots) {
                // Both the item capacity and the raw capacity are set, so the two values stay
                // equal.
                slot.itemCapacity = singleItemValue;
                slot.rawCapacity = singleItemValue;
            }
        }
    }

    static void SetTreeStock(string stockString) {
    }

    /// <summary>
    /// Item text that does not parse leaves the list empty, and nothing is removed. Removal happens
    /// only after the block scan has finished.
    /// </summary>
    static void RemoveAllItemSources(string itemString) {
        List<ItemSource> remove = new List<ItemSource>();
        ItemType itemType;
        if (Data.TryParse(itemString, out itemType)) {
            foreach (KeyValuePair<GridPos, Block> pair in BlockManager.Instance.blocks) {
                if (null != pair.Value.itemSource && pair.Value.itemSource.item == itemType) {
                    remove.Add(pair.Value.itemSource);
                }
            }
        }
        foreach (ItemSource s in remove) {
            s.RemoveFromGame(true);
        }
    }

    static void ReloadNaturalResource(string itemString) {
    }

    static void ReloadNaturalResource(ItemType resourceToReload) {
    }

    /// <summary>
    /// Gives an item to the selection. The amount must be an integer, and a leading "*" selects the
    /// packed form of the item.
    /// </summary>
    static void AddItemToSelected(string itemString, string numberString) {
        int intValue;
        if (!int.TryParse(numberString, out intValue)) {
            return;
        }
        bool isPacked = false;
        if (itemString.StartsWith("*")) {
            isPacked = true;
            // "*Wood" becomes "Wood", and the packed form of that item is given.
            itemString = itemString.Substring(1, itemString.Length-1);
        }
        // Enum names are tried first and must match exactly, including case.
        if (System.Enum.IsDefined(typeof(ItemType), itemString)) {
            ItemType itemType = (ItemType)System.Enum.Parse(typeof(ItemType), itemString);
            if (isPacked) {
                itemType = Item.PackedItem(itemType);
            }
            TryGiveItem(itemType, intValue);
        }
        else {
            foreach (KeyValuePair<ItemType, ItemDef> pair in Crafting.cachedItemDefs) {
                // Falls back to display labels with spaces removed. Tokens come from splitting on
                // spaces, so a console argument never has spaces; a label "Iron Plate" is matched
                // as "IronPlate". The first match wins.
                if (itemString.Replace(" ", "") == TextDisplay.LabelForItem(pair.Key).Replace(" ", "")) {
                    ItemType itemType = pair.Key;
                    if (isPacked) {
                        itemType = Item.PackedItem(itemType);
                    }
                    TryGiveItem(itemType, intValue);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Removes an item from the selection. It accepts exact enum names only, with no label matching
    /// and no "*" prefix. A count that cannot be read cancels the removal.
    /// </summary>
    static void RemoveFromSelected(string itemString, string numberString) {
        if (System.Enum.IsDefined(typeof(ItemType), itemString)) {
            int intValue;
            if (!int.TryParse(numberString, out intValue)) {
                return;
            }
            ItemType itemType = (ItemType)System.Enum.Parse(typeof(ItemType), itemString);
            if (Item.IsCurrency(itemType)) {
                // Currencies are reduced by passing the amount as a negative value to the player's
                // resources.
                GameManager.Instance.ModifyPlayerResource(0, itemType, -intValue);
            }
            else {
                TryRemoveItem(itemType, intValue);
            }
        }
    }

    /// <summary>
    /// Because of the Conditional attribute, the compiler drops calls to this method, including the
    /// evaluation of their arguments, unless the named symbol is defined where it is called. The
    /// same applies to the other conditional helpers below.
    /// </summary>
    [Conditional("UNITY_EDITORx")]
    public static void Log(string s) {
        Debug.Log(s);
    }

    [Conditional("UNITY_EDITORZ")]
    public static void LogError(string s) {
        Debug.LogError(s);
    }
    /// <summary>
    /// Queues a label at a world position and starts the countdown only if none is running. It
    /// depends on the static instance having been set.
    /// </summary>
    [Conditional("UNITY_EDITORx")]
    public static void QueueDebugText(String s, Vector3 worldPos) {
        _instance.debugTextQueue.Enqueue(new KeyValuePair<string, Vector3>(s, worldPos));
        if (_instance.debugTextCountdown <= 0) {
            _instance.debugTextCountdown = DebugCommands.debugTextCountdownMax;
        }
    }
    [Conditional("UNITY_EDITORx")]
    public static void DrawDebugText(String s, Vector3 worldPos, float duration) {
        // Takes a text mesh from the nav manager's pool and sets its text, position, unit scale,
        // font size 18 and auto-destroy duration.
        DebugTextMesh debugTextMesh = NavManager.Instance.debugTextMeshPool.PooledObject();
        debugTextMesh.autoDestroy = duration;
        debugTextMesh.textMesh.text = s;
        debugTextMesh.transform.position = worldPos;
        debugTextMesh.transform.localScale = Vector3.one;
        debugTextMesh.textMesh.fontSize = 18;
        debugTextMesh.enabled = false;        
    }

    /// <summary>
    /// For each selected building, crafts every upgrade recipe that is currently available for it,
    /// then refreshes the menus once for that building.
    /// </summary>
    public static void ForceUpgradeCurrent() {
        foreach (WorldEntity worldEntity in CustomCursor.Instance.selectedWorldEntities.worldEntities) {
            Building b = worldEntity as Building;
            if (null != b) {
                foreach (RecipeType recipeType in Crafting.PotentialRecipeTypesForBuilding(b.type)) {
                    // Only recipes the research check reports as Available are considered, and of
                    // those only the ones in the upgrade category are crafted.
                    if (Research.IsRecipeAvailableForBuilding(recipeType, b) == BuildObjectAvailability.Available) {
                        Recipe r = Crafting.GetRecipe(recipeType);
                        if (r.category == RecipeCategory.Upgrade) {
                            RecipeInstance ri = RecipeInstance.Create(r);
                            // Feeds a new recipe instance straight to OnCrafted, so the upgrade
                            // takes effect without gathering any inputs.
                            b.OnCrafted(ri);
                        }
                    }
                }
                // The menu refresh runs after all of a building's upgrades, so the state display,
                // action buttons and selection layout show the final result.
                Menu.Instance.TestForStateDisplayChange(b);
                Menu.Instance.actionButtonPanel.TestForDisplayRebuild(b);
                Menu.Instance.selectionPanel.SetLayoutStale();
                Menu.Instance.TestMenuPanels();
            }
        }
    }
}
