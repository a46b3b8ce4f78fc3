/*
 * Answers research questions for the game: which knowledge items are completed and at what level,
 * what leveled research costs, and which research or other requirements gate buildings,
 * structures, farming actions, conveyors, town specialties and natural resources. Completed
 * research lives in GameManager.Instance.researchCompleted, where the count held for a knowledge
 * item is its level. In-progress amounts live in researchInventory, and completing or resetting an
 * item clears them. A research recipe is tied to its knowledge item through the recipe's first
 * cached output. The Derived* methods follow RequiredResearch entries back to those recipes,
 * recursively, to find the highest base or tech level a chain implies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Research
{
    /// <summary>
    /// Cache of town-specialty requirement lists, created on the first RequirementsForSpecialty
    /// call and filled one specialty at a time; it uses TownSpecialtyEqualityComparer for key
    /// comparison.
    /// </summary>
    private static Dictionary<TownSpecialty, List<Requirement>> specialtyRequirements;

    public static bool useSimplifiedResearch = true;

    /// <summary>
    /// Returns true for every recipe, whatever is passed in.
    /// </summary>
    public static bool IsPurchased(Recipe researchRecipe)
    {
        return true;
    }

    /// <summary>
    /// Maps the research recipe to its knowledge item and checks that item; a recipe that maps to
    /// ItemType.None is checked as None.
    /// </summary>
    public static bool IsCompleted(RecipeType researchRecipe)
    {
        return IsCompleted(KnowledgeItemFromResearchRecipe(researchRecipe));
    }

    /// <summary>
    /// Marks the knowledge item produced by this research recipe as completed, adding one level
    /// through the ItemType overload.
    /// </summary>
    public static void SetCompleted(RecipeType researchRecipe)
    {
        SetCompleted(KnowledgeItemFromResearchRecipe(researchRecipe));
    }

    /// <summary>
    /// Each call adds one more count to researchCompleted, so calling this twice raises the level
    /// reported by LevelOfKnowledge from 1 to 2. Any in-progress amount in researchInventory is
    /// cleared at the same time, so the next level starts from zero.
    /// </summary>
    public static void SetCompleted(ItemType knowledgeType)
    {
        GameManager.Instance.researchCompleted.AddItem(knowledgeType, 1);
        GameManager.Instance.researchInventory.RemoveAll(knowledgeType);
    }

    /// <summary>
    /// Removes every completed level and any in-progress amount, so the item reads as level 0 with
    /// nothing accumulated.
    /// </summary>
    public static void SetIncomplete(ItemType knowledgeType)
    {
        GameManager.Instance.researchCompleted.RemoveAll(knowledgeType);
        GameManager.Instance.researchInventory.RemoveAll(knowledgeType);
    }

    /// <summary>
    /// Infinite research reports false here even after levels have been added. This keeps it
    /// researchable, while LevelOfKnowledge still counts those levels.
    /// </summary>
    public static bool IsCompleted(ItemType type)
    {
        if (Item.IsInfiniteResearch(type))
        {
            return false;
        }
        return GameManager.Instance.researchCompleted.Contains(type);
    }

    /// <summary>
    /// Builds the cost of the next level of a leveled research from the research recipe's inputs.
    /// Only Omnistone and Star inputs scale with the level; every other input keeps the recipe's
    /// own amount. An unknown recipe yields an empty list.
    /// </summary>
    public static ItemList CostForLeveledResearch(RecipeType researchRecipe, int nextLevel)
    {
        ItemList itemList = GameUtility.GetFreshItemList();
        Recipe recipe = Crafting.GetRecipe(researchRecipe);
        if (recipe != null)
        {
            // Maps the level to a cost multiplier. Levels 1 and 2 stay as they are, 3 becomes 4
            // and 4 becomes 7. Levels 5 to 9 give 10 + 4 per step (5→10, 6→14, 9→26). Levels 10
            // and up give 30 + 5 per step (10→30, 12→40). Zero and negative levels pass through
            // unchanged.
            int num = nextLevel;
            if (nextLevel == 3)
            {
                num = 4;
            }
            else if (nextLevel == 4)
            {
                num = 7;
            }
            else if (nextLevel > 4 && nextLevel < 10)
            {
                num = 10 + (nextLevel - 5) * 4;
            }
            else if (nextLevel >= 10)
            {
                num = 30 + (nextLevel - 10) * 5;
            }
            foreach (KeyValuePair<ItemType, int> item in recipe.inputs.items)
            {
                // Omnistone and Star are the only inputs whose amount comes from the level
                // multiplier instead of the recipe.
                if (item.Key == ItemType.Omnistone || item.Key == ItemType.Star)
                {
                    // In research-points mode the multiplier is scaled by 100, so level 6 costs
                    // 1400 of each scaled input instead of 14. The continue stops the unscaled
                    // amount from also being added.
                    if (GameManager.useResearchPoints)
                    {
                        itemList.AddItem(item.Key, num * 100);
                        continue;
                    }
                    itemList.AddItem(item.Key, num);
                }
                else
                {
                    itemList.AddItem(item.Key, item.Value);
                }
            }
        }
        return itemList;
    }

    /// <summary>
    /// Reverse lookup from a knowledge item to the research recipe that produces it. It scans
    /// Data.Instance.researchRecipes in order, returns the first match, and returns RecipeType.None
    /// if no research recipe produces this item.
    /// </summary>
    public static RecipeType ResearchTypeForKnowledgeItem(ItemType t)
    {
        foreach (RecipeType researchRecipe in Data.Instance.researchRecipes)
        {
            if (KnowledgeItemFromResearchRecipe(researchRecipe) == t)
            {
                return researchRecipe;
            }
        }
        return RecipeType.None;
    }

    /// <summary>
    /// Resolves the knowledge item a research recipe grants. A missing recipe logs an error. A
    /// recipe that is not in the Research category, or has no outputs, returns None without
    /// logging.
    /// </summary>
    public static ItemType KnowledgeItemFromResearchRecipe(RecipeType type)
    {
        Recipe recipe = Crafting.GetRecipe(type);
        if (recipe == null)
        {
            Debug.LogError("Couldn't get recipe for type " + type);
            return ItemType.None;
        }
        if (recipe.category != RecipeCategory.Research || recipe.uniqueOutputs.Count == 0)
        {
            return ItemType.None;
        }
        // The first cached output is treated as the knowledge item, so a research recipe is
        // expected to produce it first.
        return recipe.cachedOutput[0].itemType;
    }

    /// <summary>
    /// The level is the number of times the item has been added to researchCompleted, so 0 means
    /// never completed.
    /// </summary>
    public static int LevelOfKnowledge(ItemType type)
    {
        return GameManager.Instance.researchCompleted.Count(type);
    }

    /// <summary>
    /// Looks up the recipe and defers to the Recipe overload.
    /// </summary>
    public static BuildObjectAvailability IsRecipeAvailableForBuilding(RecipeType type, Building testBuilding)
    {
        return IsRecipeAvailableForBuilding(Crafting.GetRecipe(type), testBuilding);
    }

    /// <summary>
    /// Decides how a recipe appears in a given building's menu. The checks run in a fixed order and
    /// the first one that decides wins: building locks, global unlock state, per-building level
    /// requirements, a building override, and finally upgrade-level exhaustion.
    /// </summary>
    public static BuildObjectAvailability IsRecipeAvailableForBuilding(Recipe recipe, Building testBuilding)
    {
        if (testBuilding != null)
        {
            // Building locks and the leveling hides are ignored while the world is being edited,
            // so the editor can reach every recipe of a building.
            if (!GameManager.isEditingWorld)
            {
                // A recipe-locked building with a non-empty initial recipe list works as a
                // whitelist: recipes on it are Available and all others are Hidden, with no
                // further checks.
                if (testBuilding.isRecipeLocked && testBuilding.initialAssignedRecipes != null && testBuilding.initialAssignedRecipes.Count > 0)
                {
                    if (testBuilding.initialAssignedRecipes.Contains(recipe.type))
                    {
                        return BuildObjectAvailability.Available;
                    }
                    return BuildObjectAvailability.Hidden;
                }
                // When house or base leveling is enabled, the matching upgrade recipe is hidden on
                // that building.
                if (GameManager.allowHouseLeveling && testBuilding.type == BuildingType.Lodge && recipe.type == RecipeType.UpgradeHouse)
                {
                    return BuildObjectAvailability.Hidden;
                }
                if (GameManager.allowBaseLeveling && testBuilding.type == BuildingType.Base && recipe.type == RecipeType.UpgradeBase)
                {
                    return BuildObjectAvailability.Hidden;
                }
            }
            // Global unlock state comes from UnlockManager. Any state other than Available is
            // returned as is. The exception is LockedByRequirements on an infinite-research or
            // hideWhenLocked recipe, which becomes Hidden instead of showing as locked.
            BuildObjectAvailability recipeAvailability = UnlockManager.GetRecipeAvailability(recipe.type);
            if (recipeAvailability != BuildObjectAvailability.Available)
            {
                if (recipeAvailability == BuildObjectAvailability.LockedByRequirements && (recipe.isInfiniteResearch || recipe.hideWhenLocked))
                {
                    return BuildObjectAvailability.Hidden;
                }
                return recipeAvailability;
            }
        }
        // RequiredBuildingLevel requirements are tested against this particular building, not
        // globally. The first unmet one locks the recipe.
        foreach (Requirement requirement in recipe.requirements)
        {
            if (requirement is RequiredBuildingLevel && !((RequiredBuildingLevel)requirement).IsBuildingMet(testBuilding))
            {
                return BuildObjectAvailability.LockedByRequirements;
            }
        }
        bool isEnabled = false;
        // The building can force the result. When it claims the override, isEnabled picks
        // Available or Hidden and the category checks below are skipped.
        if (testBuilding.ShouldOverrideRecipeAvailability(recipe.type, ref isEnabled))
        {
            if (!isEnabled)
            {
                return BuildObjectAvailability.Hidden;
            }
            return BuildObjectAvailability.Available;
        }
        // Upgrade-style recipes have a finite number of levels, taken from Crafting.upgradeLevels
        // (1 if the recipe is not listed). For example, with 3 defined levels, a building at
        // upgrade level 2 gets Available and one at level 3 gets Completed.
        if (recipe.category == RecipeCategory.Upgrade || recipe.category == RecipeCategory.InventoryIncrease || recipe.category == RecipeCategory.ProductionUpgrade || recipe.category == RecipeCategory.ProductionBooster)
        {
            int num = 1;
            if (Crafting.upgradeLevels.TryGetValue(recipe.type, out var value))
            {
                num = value.Count;
            }
            if (testBuilding.LevelOfUpgrade(recipe.type) < num)
            {
                return BuildObjectAvailability.Available;
            }
            return BuildObjectAvailability.Completed;
        }
        return BuildObjectAvailability.Available;
    }

    /// <summary>
    /// A recipe is unlocked only when every one of its requirements reports IsMet; a recipe with no
    /// requirements is unlocked.
    /// </summary>
    public static bool IsRecipeUnlocked(RecipeType type)
    {
        foreach (Requirement requirement in Crafting.GetRecipe(type).requirements)
        {
            if (!requirement.IsMet())
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Lists the research a structure needs. A non-default support-structure material from the
    /// structure's default definition decides on its own, and the result is returned straight away.
    /// Otherwise the structure type is matched below. Types matched by neither step get an empty
    /// list, meaning no requirement.
    /// </summary>
    public static List<Requirement> RequirementsForStructure(StructureType type)
    {
        List<Requirement> list = new List<Requirement>();
        if (Data.Instance.defaultStructureDefs.TryGetValue(type, out var value) && value.supportStructureMaterial != 0)
        {
            // A material that has a definition but no case here returns an empty list; it does not
            // fall back to the type switch.
            switch (value.supportStructureMaterial)
            {
                case SupportStructureMaterial.Brick:
                    list.Add(new RequiredResearch(ItemType.KnowledgeStonework));
                    break;
                case SupportStructureMaterial.Gold:
                    list.Add(new RequiredResearch(ItemType.KnowledgeJewelry));
                    break;
                case SupportStructureMaterial.Hedge:
                    list.Add(new RequiredResearch(ItemType.KnowledgeFarming));
                    break;
                case SupportStructureMaterial.Iron:
                    list.Add(new RequiredResearch(ItemType.KnowledgeMetalwork));
                    break;
                case SupportStructureMaterial.Cheese:
                    list.Add(new RequiredResearch(ItemType.KnowledgeFarming));
                    break;
                case SupportStructureMaterial.FramedStone:
                    list.Add(new RequiredResearch(ItemType.KnowledgeStonework));
                    break;
                case SupportStructureMaterial.ReinforcedPlank:
                    list.Add(new RequiredResearch(ItemType.KnowledgeMetalwork));
                    break;
                case SupportStructureMaterial.StoneBrick:
                    list.Add(new RequiredResearch(ItemType.KnowledgeStonework));
                    break;
                // Every crystal material maps to the same mana research.
                case SupportStructureMaterial.AirCrystal:
                case SupportStructureMaterial.EarthCrystal:
                case SupportStructureMaterial.FireCrystal:
                case SupportStructureMaterial.ManaCrystal:
                case SupportStructureMaterial.WaterCrystal:
                    list.Add(new RequiredResearch(ItemType.KnowledgeMana));
                    break;
            }
            return list;
        }
        // Reached only when the structure has no definition or its material is the default value.
        switch (type)
        {
            case StructureType.Bridge:
            case StructureType.Road:
            case StructureType.RoadRamp:
            case StructureType.RoadRampHalf:
            case StructureType.StoneArch:
            case StructureType.StoneScaffoldBlock:
            case StructureType.StoneScaffoldRamp:
            case StructureType.StoneWall:
                list.Add(new RequiredResearch(ItemType.KnowledgeStonework));
                break;
            case StructureType.RailWooden:
                list.Add(new RequiredResearch(ItemType.KnowledgeRailwayWooden));
                break;
            case StructureType.Rail:
            case StructureType.RailSwitch:
                list.Add(new RequiredResearch(ItemType.KnowledgeRailway));
                break;
            case StructureType.RailPowered:
                list.Add(new RequiredResearch(ItemType.KnowledgePoweredRail));
                break;
            case StructureType.AgentTrigger:
            case StructureType.InventorySensor:
            case StructureType.LogicFunctionCounter:
            case StructureType.LogicFunctionDelta:
            case StructureType.LogicFunctionGate:
            case StructureType.LogicFunctionIf:
            case StructureType.LogicFunctionInverter:
            case StructureType.LogicFunctionMath:
            case StructureType.LogicFunctionNumber:
            case StructureType.LogicFunctionPusher:
            case StructureType.LogicFunctionSet:
            case StructureType.LogicFunctionTimer:
            case StructureType.LogicGate:
            case StructureType.PlayerToggleSensor:
            case StructureType.WaterSensor:
                list.Add(new RequiredResearch(ItemType.KnowledgeLogic));
                break;
            case StructureType.Pusher:
            case StructureType.Sorter:
            case StructureType.Splitter:
                list.Add(new RequiredResearch(ItemType.KnowledgeLogicBasic));
                break;
            case StructureType.Blocker:
            case StructureType.Filter:
            case StructureType.Merger:
            case StructureType.PrioritySorter:
                list.Add(new RequiredResearch(ItemType.KnowledgeLogicIntermediate));
                break;
            case StructureType.Chute:
                list.Add(new RequiredResearch(ItemType.KnowledgeChute));
                break;
            case StructureType.ConveyorBeltWooden:
                list.Add(new RequiredResearch(ItemType.KnowledgeBeltWooden));
                break;
            case StructureType.ConveyorBeltCloth:
                list.Add(new RequiredResearch(ItemType.KnowledgeClothConveyorBelt));
                break;
            case StructureType.ConveyorBelt:
                list.Add(new RequiredResearch(ItemType.KnowledgeMetalConveyorBelt));
                break;
            case StructureType.ConveyorBeltMagic:
                list.Add(new RequiredResearch(ItemType.KnowledgeMagicConveyorBelt));
                break;
            // Stonework is also granted by the first case group; the two groups differ only in the
            // structure types they list.
            case StructureType.StoneBridge:
            case StructureType.PillarScaffoldStone:
            case StructureType.StoneBench:
            case StructureType.StoneFence:
                list.Add(new RequiredResearch(ItemType.KnowledgeStonework));
                break;
            case StructureType.Barrel:
            case StructureType.Fence:
            case StructureType.HalfStairs:
            case StructureType.Stairs:
            case StructureType.WoodBench:
                list.Add(new RequiredResearch(ItemType.KnowledgeWoodwork));
                break;
            case StructureType.DecorativeLantern:
            case StructureType.IronFence:
                list.Add(new RequiredResearch(ItemType.KnowledgeMetalwork));
                break;
            case StructureType.WaterWheel:
                list.Add(new RequiredResearch(ItemType.KnowledgeWaterPower));
                break;
            case StructureType.FarmTile:
                list.Add(new RequiredResearch(ItemType.KnowledgeFarming));
                break;
            case StructureType.CheeseBlock:
            case StructureType.CheesePillar:
            case StructureType.CheesePlatform:
            case StructureType.CheeseRamp:
            case StructureType.CheeseStairs:
            case StructureType.CheeseWall:
                list.Add(new RequiredResearch(ItemType.KnowledgeFarming));
                break;
            case StructureType.LogicLamp:
                list.Add(new RequiredResearch(ItemType.KnowledgeLogic));
                break;
            case StructureType.TreePlanter:
                list.Add(new RequiredResearch(ItemType.KnowledgeForestry));
                break;
            case StructureType.OmniPlanter:
                list.Add(new RequiredResearch(ItemType.KnowledgeOmniPlanters));
                break;
            case StructureType.MineShaft:
                list.Add(new RequiredResearch(ItemType.KnowledgeDeepMining));
                break;
            case StructureType.Dam:
            case StructureType.DriveShaft:
                list.Add(new RequiredResearch(ItemType.KnowledgeWaterPower));
                break;
            case StructureType.WaterConnector:
            case StructureType.WaterPipe:
                list.Add(new RequiredResearch(ItemType.KnowledgeFluidPipes));
                break;
            case StructureType.SteamConnector:
            case StructureType.SteamPipe:
                list.Add(new RequiredResearch(ItemType.KnowledgeSteamPower));
                break;
            case StructureType.RailMagic:
                list.Add(new RequiredResearch(ItemType.KnowledgeFirePurification));
                break;
            case StructureType.ManaConsumer:
            case StructureType.ManaPipe:
                list.Add(new RequiredResearch(ItemType.KnowledgeMagicTransmission));
                break;
            case StructureType.OmniConnector:
            case StructureType.OmniPipe:
                list.Add(new RequiredResearch(ItemType.KnowledgeOmniTransmission));
                break;
        }
        return list;
    }

    /// <summary>
    /// Lists the research a farming action needs. The actions fall into groups: farming, fishery,
    /// forestry, deep mining, ore prospecting and ore placement.
    /// </summary>
    public static List<Requirement> RequirementsForItemFarming(FarmingAction type)
    {
        List<Requirement> list = new List<Requirement>();
        switch (type)
        {
            case FarmingAction.ApplyFertilizer:
            case FarmingAction.ApplyWater:
            case FarmingAction.PlaceBerries:
            case FarmingAction.PlaceCactusFruit:
            case FarmingAction.PlaceCarrot:
            case FarmingAction.PlaceCotton:
            case FarmingAction.PlaceGrain:
            case FarmingAction.PlaceHerb:
            case FarmingAction.PlacePotato:
            case FarmingAction.PlaceSugar:
            case FarmingAction.PlaceTomato:
                list.Add(new RequiredResearch(ItemType.KnowledgeFarming));
                break;
            case FarmingAction.PlaceFish:
                list.Add(new RequiredResearch(ItemType.KnowledgeFishery));
                break;
            case FarmingAction.PlaceApple:
            case FarmingAction.PlaceDragonFruit:
            case FarmingAction.PlacePear:
            case FarmingAction.PlaceWood:
                list.Add(new RequiredResearch(ItemType.KnowledgeForestry));
                break;
            case FarmingAction.ApplyPickaxe:
                list.Add(new RequiredResearch(ItemType.KnowledgeDeepMining));
                break;
            case FarmingAction.ProspectCoal:
            case FarmingAction.ProspectGemAqua:
            case FarmingAction.ProspectGemPurple:
            case FarmingAction.ProspectGemRed:
            case FarmingAction.ProspectGemYellow:
            case FarmingAction.ProspectGoldOre:
            case FarmingAction.ProspectIronOre:
            case FarmingAction.ProspectMana:
            case FarmingAction.ProspectStone:
                list.Add(new RequiredResearch(ItemType.KnowledgeOrePlacement));
                break;
            case FarmingAction.PlaceCoal:
            case FarmingAction.PlaceGemAqua:
            case FarmingAction.PlaceGemPurple:
            case FarmingAction.PlaceGemRed:
            case FarmingAction.PlaceGemYellow:
            case FarmingAction.PlaceGoldOre:
            case FarmingAction.PlaceIronOre:
            case FarmingAction.PlaceMana:
            case FarmingAction.PlaceStone:
                list.Add(new RequiredResearch(ItemType.KnowledgeOmniPlanters));
                break;
            // An action with no entry logs a warning and requires world-editor mode, so it stays
            // unusable in normal play.
            default:
                Debug.LogWarning("No requirement specified for farming action " + type);
                list.Add(new RequiredWorldEditorMode());
                break;
        }
        return list;
    }

    /// <summary>
    /// Routes each entity kind to its requirement source. Buildings and structures are resolved
    /// through Crafting, not the structure method in this class. A recipe returns its own
    /// requirements list object, so changes to the result change the recipe. A missing recipe or an
    /// unhandled entity kind returns null.
    /// </summary>
    public static List<Requirement> RequirementsForEntity(EntityId id)
    {
        switch (id.type)
        {
            case EntityType.Building:
                return Crafting.RequirementsForBuilding(id.AsBuilding);
            case EntityType.Structure:
                return Crafting.RequirementsForStructure(id.AsStructure);
            case EntityType.FarmingAction:
                return RequirementsForItemFarming(id.AsFarmingAction);
            case EntityType.ItemConveyor:
                return RequirementsForItemConveyor(id.AsItemConveyor);
            case EntityType.TownSpecialty:
                return RequirementsForSpecialty(id.AsTownSpecialty);
            case EntityType.Recipe:
                {
                    Recipe recipe = Crafting.GetRecipe(id.AsRecipe);
                    if (recipe == null)
                    {
                        return null;
                    }
                    return recipe.requirements;
                }
            case EntityType.NaturalResource:
                return RequirementsForNaturalResource(id.AsNaturalResource);
            default:
                return null;
        }
    }

    /// <summary>
    /// Requirements for a town specialty: one research item plus minimum counts of specific
    /// buildings. Each list is built on first request and cached, so later calls return the same
    /// list instance.
    /// </summary>
    public static List<Requirement> RequirementsForSpecialty(TownSpecialty specialty)
    {
        if (specialtyRequirements == null)
        {
            // When the cache is first created it is empty, so the lookup is skipped and the list
            // is built directly.
            specialtyRequirements = new Dictionary<TownSpecialty, List<Requirement>>(new TownSpecialtyEqualityComparer());
        }
        else if (specialtyRequirements.TryGetValue(specialty, out var value))
        {
            return value;
        }
        List<Requirement> list = new List<Requirement>();
        // The empty list is stored before the switch fills it in place. A specialty with no case
        // below is therefore cached as an empty list.
        specialtyRequirements[specialty] = list;
        switch (specialty)
        {
            case TownSpecialty.Artistry:
                list.Add(new RequiredResearch(ItemType.KnowledgeJewelry));
                list.Add(MinTownCount(BuildingType.Bakery, 1));
                list.Add(MinTownCount(BuildingType.Workshop, 1));
                list.Add(MinTownCount(BuildingType.Tailor, 1));
                break;
            case TownSpecialty.Commerce:
                list.Add(new RequiredResearch(ItemType.KnowledgeCivics1));
                list.Add(MinTownCount(BuildingType.Market, 1));
                list.Add(MinTownCount(BuildingType.GeneralGoods, 1));
                list.Add(MinTownCount(BuildingType.FancyFoods, 1));
                break;
            case TownSpecialty.Farming:
                list.Add(new RequiredResearch(ItemType.KnowledgeFarming));
                list.Add(MinTownCount(BuildingType.Farm, 2));
                list.Add(MinTownCount(BuildingType.Pasture, 1));
                break;
            case TownSpecialty.Forestry:
                list.Add(new RequiredResearch(ItemType.KnowledgeForestry));
                list.Add(MinTownCount(BuildingType.Forester, 2));
                break;
            case TownSpecialty.Industry:
                list.Add(new RequiredResearch(ItemType.KnowledgeMachinery));
                list.Add(MinTownCount(BuildingType.MachineShop, 1));
                list.Add(MinTownCount(BuildingType.Forge, 2));
                break;
            case TownSpecialty.Knowledge:
                list.Add(new RequiredResearch(ItemType.KnowledgeMedicine));
                list.Add(MinTownCount(BuildingType.School, 2));
                list.Add(MinTownCount(BuildingType.MedicineHut, 1));
                list.Add(MinTownCount(BuildingType.TechLab, 1));
                break;
            case TownSpecialty.Magic:
                list.Add(new RequiredResearch(ItemType.KnowledgeManaPower));
                list.Add(MinTownCount(BuildingType.Enchanter, 1));
                list.Add(MinTownCount(BuildingType.EnchantedForge, 2));
                break;
            case TownSpecialty.Mining:
                list.Add(new RequiredResearch(ItemType.KnowledgeMining));
                list.Add(MinTownCount(BuildingType.Mine, 2));
                break;
            case TownSpecialty.Processing:
                list.Add(new RequiredResearch(ItemType.KnowledgeLogicIntermediate));
                list.Add(MinTownCount(BuildingType.LumberMill, 1));
                list.Add(MinTownCount(BuildingType.GrainMill, 1));
                list.Add(MinTownCount(BuildingType.StoneMason, 1));
                break;
        }
        return list;
    }

    /// <summary>
    /// Builds a minimum-building-count requirement with its third argument set to true. Every
    /// specialty count uses this; the Well entry in LoadDefaultRequirementsForBuilding uses the
    /// two-argument form instead.
    /// </summary>
    private static RequiredMinBuildingCount MinTownCount(BuildingType t, int count)
    {
        return new RequiredMinBuildingCount(t, count, true);
    }

    /// <summary>
    /// Lists the research needed to use a given conveyor vehicle. An item with no case gets an
    /// empty list and so has no requirement, unlike farming actions, which fall back to editor
    /// mode.
    /// </summary>
    public static List<Requirement> RequirementsForItemConveyor(ItemType type)
    {
        List<Requirement> list = new List<Requirement>();
        switch (type)
        {
            case ItemType.Wagon:
                list.Add(new RequiredResearch(ItemType.KnowledgeWoodwork));
                break;
            case ItemType.RailCartWooden:
                list.Add(new RequiredResearch(ItemType.KnowledgeRailwayWooden));
                break;
            case ItemType.RailCart:
                list.Add(new RequiredResearch(ItemType.KnowledgeRailway));
                break;
            case ItemType.Boxcar:
            case ItemType.HopperCar:
            case ItemType.TankCar:
                list.Add(new RequiredResearch(ItemType.KnowledgeRailwayFreightCars));
                break;
            case ItemType.SteamTrainEngine:
                list.Add(new RequiredResearch(ItemType.KnowledgeSteamTrainEngine));
                break;
            case ItemType.Harvester:
                list.Add(new RequiredResearch(ItemType.KnowledgeHarvesterDrill));
                break;
            case ItemType.FishingBoat:
                list.Add(new RequiredResearch(ItemType.KnowledgeBoatbuilding));
                break;
            case ItemType.CargoBoat:
                list.Add(new RequiredResearch(ItemType.KnowledgeCargoBoat));
                break;
            case ItemType.Caravan:
                list.Add(new RequiredResearch(ItemType.KnowledgeCaravan));
                break;
            case ItemType.Airship:
                list.Add(new RequiredResearch(ItemType.KnowledgeAirship));
                break;
        }
        return list;
    }

    /// <summary>
    /// Every natural resource requires world-editor mode, whichever resource is passed.
    /// </summary>
    public static List<Requirement> RequirementsForNaturalResource(NaturalResource r)
    {
        return new List<Requirement> { new RequiredWorldEditorMode() };
    }

    /// <summary>
    /// Appends a building type's default requirements to the caller's list without clearing it, so
    /// entries already in result are kept. Types with no case add nothing. The same is true of the
    /// explicitly empty group near the end.
    /// </summary>
    public static void LoadDefaultRequirementsForBuilding(BuildingType type, List<Requirement> result)
    {
        switch (type)
        {
            case BuildingType.Market:
                result.Add(new RequiredTechLevel(2));
                break;
            // Grain mills and tailors depend on the research mode. With research points they need
            // their own dedicated research; otherwise they need tech level 2 and woodwork
            // respectively.
            case BuildingType.GrainMill:
                if (GameManager.useResearchPoints)
                {
                    result.Add(new RequiredResearch(ItemType.KnowledgeGrainProcessingBasic));
                    break;
                }
                result.Add(new RequiredTechLevel(2));
                break;
            case BuildingType.School:
                result.Add(new RequiredTechLevel(2));
                break;
            case BuildingType.Workshop:
                result.Add(new RequiredResearch(ItemType.KnowledgeWoodwork));
                break;
            case BuildingType.Tailor:
                if (GameManager.useResearchPoints)
                {
                    result.Add(new RequiredResearch(ItemType.KnowledgeTailor));
                    break;
                }
                result.Add(new RequiredResearch(ItemType.KnowledgeWoodwork));
                break;
            case BuildingType.GeneralGoods:
                result.Add(new RequiredTechLevel(2));
                break;
            case BuildingType.Bakery:
                result.Add(new RequiredResearch(ItemType.KnowledgeBakery));
                break;
            case BuildingType.FancyFoods:
                result.Add(new RequiredResearch(ItemType.KnowledgeBakery));
                break;
            case BuildingType.Hospital:
                result.Add(new RequiredResearch(ItemType.KnowledgeMedicineBasic));
                break;
            case BuildingType.SpecialtyGoods:
                result.Add(new RequiredResearch(ItemType.KnowledgeMana));
                break;
            case BuildingType.Farm:
                result.Add(new RequiredResearch(ItemType.KnowledgeFarming));
                break;
            case BuildingType.Pasture:
                result.Add(new RequiredResearch(ItemType.KnowledgePasture));
                break;
            case BuildingType.Fishery:
                result.Add(new RequiredResearch(ItemType.KnowledgeFishery));
                break;
            case BuildingType.Forester:
                result.Add(new RequiredResearch(ItemType.KnowledgeForestry));
                break;
            case BuildingType.Forge:
                result.Add(new RequiredResearch(ItemType.KnowledgeMetalwork));
                break;
            case BuildingType.MedicineHut:
                result.Add(new RequiredResearch(ItemType.KnowledgeMedicineBasic));
                break;
            case BuildingType.TechLab:
                result.Add(new RequiredResearch(ItemType.KnowledgeTechLab));
                break;
            case BuildingType.MagicLab:
                result.Add(new RequiredResearch(ItemType.KnowledgeMagicLab));
                break;
            case BuildingType.Silo:
                result.Add(new RequiredResearch(ItemType.KnowledgeMetalwork));
                break;
            case BuildingType.StoneMason:
                result.Add(new RequiredResearch(ItemType.KnowledgeStonework));
                break;
            // A well needs at least one base to exist, not any research.
            case BuildingType.Well:
                result.Add(new RequiredMinBuildingCount(BuildingType.Base, 1));
                break;
            case BuildingType.Barn:
                result.Add(new RequiredResearch(ItemType.KnowledgeWoodwork));
                break;
            case BuildingType.EnchantedForge:
                result.Add(new RequiredResearch(ItemType.KnowledgeMana));
                break;
            case BuildingType.Enchanter:
                result.Add(new RequiredResearch(ItemType.KnowledgeManaPower));
                break;
            case BuildingType.Incinerator:
                result.Add(new RequiredResearch(ItemType.KnowledgeMetalwork));
                break;
            case BuildingType.Packager:
                result.Add(new RequiredResearch(ItemType.KnowledgeMachinery));
                break;
            case BuildingType.Crusher:
                result.Add(new RequiredResearch(ItemType.KnowledgeElementalism));
                break;
            case BuildingType.Mine:
                result.Add(new RequiredResearch(ItemType.KnowledgeMining));
                break;
            case BuildingType.SteamPowerPlant:
                result.Add(new RequiredResearch(ItemType.KnowledgeSteamPower));
                break;
            case BuildingType.MachineShop:
                result.Add(new RequiredResearch(ItemType.KnowledgeMachinery));
                break;
            case BuildingType.RailStation:
                result.Add(new RequiredResearch(ItemType.KnowledgeSteamTrainEngine));
                break;
            case BuildingType.AirshipDock:
                result.Add(new RequiredResearch(ItemType.KnowledgeAirshipDock));
                break;
            case BuildingType.Extractor:
            case BuildingType.Diffuser:
                result.Add(new RequiredResearch(ItemType.KnowledgeMagicTransmission));
                break;
            case BuildingType.Recharger:
                result.Add(new RequiredResearch(ItemType.KnowledgeManaPower));
                break;
            case BuildingType.MegaRecharger:
                result.Add(new RequiredResearch(ItemType.KnowledgeMegaRecharger));
                break;
            case BuildingType.FireTemple:
                result.Add(new RequiredResearch(ItemType.KnowledgeBuildFireTemple));
                break;
            case BuildingType.WaterTemple:
                result.Add(new RequiredResearch(ItemType.KnowledgeBuildWaterTemple));
                break;
            case BuildingType.AirTemple:
                result.Add(new RequiredResearch(ItemType.KnowledgeBuildAirTemple));
                break;
            case BuildingType.EarthTemple:
                result.Add(new RequiredResearch(ItemType.KnowledgeBuildEarthTemple));
                break;
            case BuildingType.FireShrine:
                result.Add(new RequiredResearch(ItemType.KnowledgeFirePurification));
                break;
            case BuildingType.WaterShrine:
                result.Add(new RequiredResearch(ItemType.KnowledgeWaterPurification));
                break;
            case BuildingType.EarthShrine:
                result.Add(new RequiredResearch(ItemType.KnowledgeEarthPurification));
                break;
            case BuildingType.PowerGear:
            case BuildingType.WaterPump:
                result.Add(new RequiredResearch(ItemType.KnowledgeSteamEngine));
                break;
            case BuildingType.AirShrine:
                result.Add(new RequiredResearch(ItemType.KnowledgeAirPurification));
                break;
            case BuildingType.Teleporter:
                result.Add(new RequiredResearch(ItemType.KnowledgeElementalismAdvanced));
                break;
            case BuildingType.OmniTemple:
                result.Add(new RequiredResearch(ItemType.KnowledgeBuildOmniTemple));
                break;
            case BuildingType.Void:
                result.Add(new RequiredResearch(ItemType.KnowledgeMana));
                break;
            case BuildingType.Lodge:
            case BuildingType.LumberMill:
            case BuildingType.Base:
            case BuildingType.ZipLine:
            case BuildingType.Crate:
            case BuildingType.Garage:
            case BuildingType.Construction:
            case BuildingType.Infuser:
            case BuildingType.Stockpile:
            case BuildingType.MagicSchool:
            case BuildingType.ManaGrower:
                break;
            // Trading posts and item generators can only be placed in world-editor mode.
            case BuildingType.TradingPost:
            case BuildingType.ItemGenerator:
                result.Add(new RequiredWorldEditorMode());
                break;
        }
    }

    /// <summary>
    /// Scales the base research amount by Crafting.researchCostMultiplier and rounds to an int; for
    /// example, a multiplier of 1.5 gives 150.
    /// </summary>
    public static int MaxCountForResearchType(ItemType type)
    {
        return Mathf.RoundToInt(MaxCountForResearchTypeBase(type) * Crafting.researchCostMultiplier);
    }

    /// <summary>
    /// Returns 100 for every research item; MaxCountForResearchType applies the multiplier on top.
    /// </summary>
    public static int MaxCountForResearchTypeBase(ItemType type)
    {
        return 100;
    }

    /// <summary>
    /// The purchase recipe sits Recipe.PurchaseOffset after the research recipe in the enum.
    /// DefaultRecipeType subtracts the same offset, so applying one and then the other returns the
    /// starting value.
    /// </summary>
    public static RecipeType PurchaseRecipeType(RecipeType researchRecipeType)
    {
        return (RecipeType)(researchRecipeType + Recipe.PurchaseOffset);
    }

    public static RecipeType DefaultRecipeType(RecipeType researchRecipeType)
    {
        return (RecipeType)(researchRecipeType - Recipe.PurchaseOffset);
    }

    /// <summary>
    /// Tops the item's in-progress amount up to its maximum through ModifyPlayerResearch. For
    /// example, with a maximum of 100 and 30 already held, 70 is added. The "Already completed"
    /// message is only logged; the top-up runs regardless.
    /// </summary>
    public static void DebugSetCompleted(ItemType type)
    {
        if (IsCompleted(type))
        {
            Debug.Log("Already completed");
        }
        int num = MaxCountForResearchType(type) - GameManager.Instance.researchInventory.Count(type);
        Debug.Log("num needed " + num);
        GameManager.Instance.ModifyPlayerResearch(0, type, num, out var _);
    }

    /// <summary>
    /// Returns true as soon as one recipe in the Research display category is globally Available
    /// and its dynamic cost is affordable. Entries that are not recipes are skipped, and false is
    /// returned when the category is missing or nothing qualifies.
    /// </summary>
    public static bool IsAnyResearchAvailableAndAffordable()
    {
        if (Crafting.displayCategories.TryGetValue(BuildCategoryType.Research, out var value))
        {
            foreach (EntityId item in value)
            {
                if (item.TryAsRecipe(out var id) && UnlockManager.GetRecipeAvailability(id) == BuildObjectAvailability.Available && GameManager.CanPlayerAfford(Crafting.GetDynamicCost(EntityId.FromRecipe(id))))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Finds the highest base level an entity implies. It takes the largest RequiredMinBaseLevel
    /// among the entity's own requirements and, for each RequiredResearch, recurses into the
    /// research recipe that grants that knowledge. For example, if an entity needs research A and
    /// A's recipe needs base level 3, the result is 3. Other requirement kinds are ignored, and an
    /// entity with none of these returns 0.
    /// </summary>
    public static int DerivedMinBaseLevel(EntityId entityId)
    {
        int val = 0;
        foreach (Requirement item in RequirementsForEntity(entityId))
        {
            if (item is RequiredMinBaseLevel)
            {
                if (((RequiredMinBaseLevel)item).requiredLevel > val)
                {
                    val = ((RequiredMinBaseLevel)item).requiredLevel;
                }
            }
            else if (item is RequiredResearch)
            {
                // Recursion goes from knowledge item to research recipe to that recipe's
                // requirements, so whole research chains are followed.
                int val2 = DerivedMinBaseLevel(EntityId.FromRecipe(ResearchTypeForKnowledgeItem(((RequiredResearch)item).requiredResearch)));
                if (val2 > val)
                {
                    val = val2;
                }
            }
        }
        return val;
    }

    /// <summary>
    /// The same walk as DerivedMinBaseLevel, but it takes the highest RequiredTechLevel. For
    /// example, a requirement of tech level 2 on an entity whose research chain needs level 3
    /// yields 3.
    /// </summary>
    public static int DerivedMinTechLevel(EntityId entityId)
    {
        int val = 0;
        foreach (Requirement item in RequirementsForEntity(entityId))
        {
            if (item is RequiredTechLevel)
            {
                if (((RequiredTechLevel)item).requiredLevel > val)
                {
                    val = ((RequiredTechLevel)item).requiredLevel;
                }
            }
            else if (item is RequiredResearch)
            {
                int val2 = DerivedMinTechLevel(EntityId.FromRecipe(ResearchTypeForKnowledgeItem(((RequiredResearch)item).requiredResearch)));
                if (val2 > val)
                {
                    val = val2;
                }
            }
        }
        return val;
    }

    /// <summary>
    /// Extra house capacity granted by each civics level: 2, 4, 4, 4 and 6 for levels 1 to 5, or 20
    /// in total if all are completed. Any other item grants 0.
    /// </summary>
    public static int AdditionalHouseCapacityForCivics(ItemType knowledgeType)
    {
        return knowledgeType switch
        {
            ItemType.KnowledgeCivics1 => 2,
            ItemType.KnowledgeCivics2 => 4,
            ItemType.KnowledgeCivics3 => 4,
            ItemType.KnowledgeCivics4 => 4,
            ItemType.KnowledgeCivics5 => 6,
            _ => 0,
        };
    }

    /// <summary>
    /// Returns 1 for every item passed in, civics or not.
    /// </summary>
    public static int AdditionalBaseCapacityForCivics(ItemType knowledgeType)
    {
        return 1;
    }
}
