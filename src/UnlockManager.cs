/*
 * Works out a BuildObjectAvailability state for each kind of entity the player can build, use or
 * research. GetAvailability dispatches on the entity's type to a per-kind method, and most of
 * these check in the same order: the everything-unlocked shortcut for entities enabled by default,
 * then the enabled flag, then HasUnmetRequirement. HasImpossibleRequirement is separate: it walks
 * the requirement graph recursively to decide whether a lock can ever be lifted, and uses the
 * static tempEntityIdList as a visited set that is cleared at each top-level call. Static "ever
 * owned" flags, which AssessOverrideAvailabilityFlags sets once the player can afford a pipe, belt
 * or rail, let those structures skip the requirement check.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Transactions;
using System;
using UnityEngine.UI;
using UnityEngine;

using PropertyData = System.Collections.Generic.Dictionary<ulong, int>;

public static class UnlockManager
{
    /// <summary>
    /// Visited set for one requirement walk. HasImpossibleRequirement and the Star branch of
    /// IsImpossibleCurrency clear it, so starting a new walk from inside a running one makes the
    /// outer walk forget what it has already visited.
    /// </summary>
    static readonly HashSet<EntityId> tempEntityIdList = new HashSet<EntityId>();
    /// <summary>
    /// PlayerAction and AccessType are always Available. Terrain takes the state of the
    /// PaintTerrain cursor tool. An Item resolves only if it is a conveyor item. Any other case
    /// logs an error and returns None.
    /// </summary>
    public static BuildObjectAvailability GetAvailability(EntityId entityId)
    {
        switch (entityId.type)
        {
            case EntityType.None:
                return BuildObjectAvailability.None;
            case EntityType.Building:
                return GetBuildingAvailability(entityId.AsBuilding);
            case EntityType.Structure:
                return GetStructureAvailability(entityId.AsStructure);
            case EntityType.CursorTool:
                return GetCursorToolAvailability(entityId.AsCursorTool);
            case EntityType.FarmingAction:
                return GetFarmingActionAvailability(entityId.AsFarmingAction);
            case EntityType.ItemConveyor :
                return GetItemConveyorAvailability(entityId.AsItemConveyor);
            case EntityType.NaturalResource:
                return GetNaturalResourceAvailability(entityId.AsNaturalResource);
            case EntityType.Recipe:
                return GetRecipeAvailability(entityId.AsRecipe);
            case EntityType.Item:
                // An item id is handled only when TryAsItem succeeds and the item is a conveyor;
                // it then follows the same path as an ItemConveyor id.
                if (entityId.TryAsItem(out ItemType item) && Item.IsConveyor(item))
                {
                    return GetItemConveyorAvailability(item);
                }
                UnityEngine.Debug.LogError("No ITEM entity availability calculated " + entityId.ToString());
                return BuildObjectAvailability.None;
            case EntityType.PlayerAction:
                return BuildObjectAvailability.Available;
            case EntityType.Terrain:
                return GetCursorToolAvailability(CursorTool.PaintTerrain);
            case EntityType.AccessType:
                return BuildObjectAvailability.Available;
            default:
                UnityEngine.Debug.LogError("No entity availability calculated " + entityId.ToString());
                return BuildObjectAvailability.None;
        }

    }
    /// <summary>
    /// A missing recipe counts as Disabled. Completed research wins over every other check. With
    /// everythingUnlocked, research is shortcut to Available only when it is infinite research, so
    /// finite research that is not yet completed still goes through the enabled and requirement
    /// checks. For example, a finite research recipe with an unmet requirement returns
    /// LockedByRequirements even when everything is unlocked.
    /// </summary>
    public static BuildObjectAvailability GetRecipeAvailability(RecipeType r)
    {
        Recipe recipe = Crafting.GetRecipe(r);

        if(recipe == null)
        {
            return BuildObjectAvailability.Disabled;
        }

        if (recipe.category == RecipeCategory.Research)
        {
            if (Research.IsCompleted(r))
            {
                return BuildObjectAvailability.Completed;
            }
            else if (recipe.isInfiniteResearch && GameManager.everythingUnlocked && Data.IsEnabledDefault(EntityId.FromRecipe(r)))
            {
                return BuildObjectAvailability.Available;
            }
        }
        else if (GameManager.everythingUnlocked && Data.IsEnabledDefault(EntityId.FromRecipe(r)))
        {
            return BuildObjectAvailability.Available;
        }

        if (!recipe.enabled)
        {
            return BuildObjectAvailability.Disabled;
        }
        else if (HasUnmetRequirement(EntityId.FromRecipe(r)))
        {
            return BuildObjectAvailability.LockedByRequirements;
        }

        return BuildObjectAvailability.Available;
    }
    public static BuildObjectAvailability GetBuildingAvailability(BuildingType t)
    {
        // Base is Hidden when the ResearchCivics1 recipe is Disabled, and that also covers the
        // case where the recipe does not exist at all. This check runs before the
        // everything-unlocked shortcut.
        if(t == BuildingType.Base && GetRecipeAvailability(RecipeType.ResearchCivics1) == BuildObjectAvailability.Disabled)
        {
            return BuildObjectAvailability.Hidden;
        }

        if (GameManager.everythingUnlocked && Data.IsEnabledDefault(EntityId.FromBuilding(t)))
        {
            return BuildObjectAvailability.Available;
        }

        if (!Building.IsEnabled(t))
        {
            return BuildObjectAvailability.Disabled;
        }
        else if (HasUnmetRequirement(EntityId.FromBuilding(t)))
        {
            return BuildObjectAvailability.LockedByRequirements;
        }

        return BuildObjectAvailability.Available;
    }


    /// <summary>
    /// Returns true when some unmet requirement of the entity, or of anything that requirement
    /// leads to, can never be met. The visited set is cleared first, so each call starts a fresh
    /// walk.
    /// </summary>
    public static bool HasImpossibleRequirement(EntityId id)
    {
        tempEntityIdList.Clear();
        return HasImpossibleRequirementRecursive(id);
    }
    /// <summary>
    /// Calls to this method are removed at compile time unless the UNITY_EDITORx symbol is defined.
    /// </summary>
    [Conditional("UNITY_EDITORx")]
    static void LogRequirements(string s)
    {
        UnityEngine.Debug.Log("REQ: " + s);
    }
    /// <summary>
    /// An id seen before returns false. This breaks cycles, and it also means an entity reached a
    /// second time is judged only by its first visit. Only unmet requirements are examined. A
    /// requirement counts as impossible if it is a world-editor-mode requirement, a base or tech
    /// level that cannot be reached, a building whose own requirements are impossible, or research
    /// whose currency or knowledge cannot be obtained, whose recipe is disabled, or whose own
    /// requirements are impossible. Any other requirement type never makes the result true.
    /// </summary>
    static bool HasImpossibleRequirementRecursive(EntityId id)
    {
        if (tempEntityIdList.Contains(id))
        {
            return false;
        }
        tempEntityIdList.Add(id);
        List<Requirement> prerequisites = Research.RequirementsForEntity(id);

        if (prerequisites != null)
        {
            foreach (Requirement r in prerequisites)
            {
                if (!r.IsMet())
                {
                    if (r is RequiredWorldEditorMode)
                    {
                        return true;
                    }
                    if (r is RequiredMinBaseLevel bl && bl.IsPossibleToMeet() == false)
                    {
                        return true;
                    }
                    if (r is RequiredTechLevel tl)
                    {
                        if (tl.IsPossibleToMeet() == false)
                        {
                            return true;
                        }
                    }
                    // Only asks whether the building itself can ever be unlocked; the required
                    // count is not considered.
                    if (r is RequiredMinBuildingCount mb)
                    {
                        if (HasImpossibleRequirementRecursive(EntityId.FromBuilding(mb.buildingType)))
                        {
                            return true;
                        }
                    }
                    if (r is RequiredResearch rr)
                    {
                        ItemType requiredKnowledge = rr.requiredResearch;
                        // The knowledge item is mapped to the research recipe that produces it, so
                        // the recipe's own inputs and requirements can be checked.
                        RecipeType researchType = Research.ResearchTypeForKnowledgeItem(requiredKnowledge);

                        // If we're using research points, see if the recipe can be enabled with research
                        // Otherwise, see if we can produce the required knowledge item somewhere
                        if (GameManager.useResearchPoints)
                        {
                            if (HasImpossibleResearchPoint(researchType))
                            {
                                return true;
                            }
                        }
                        else if (IsKnowledgeItemPossible(requiredKnowledge) == false)
                        {
                            return true;
                        }

                        // A recipe missing from recipeCache is not counted as impossible at this
                        // step; only a cached recipe that is disabled is.
                        if (Crafting.recipeCache.TryGetValue(researchType, out Recipe rec))
                        {
                            if (rec.enabled == false)
                            {
                                return true;
                            }
                        }
                        if (HasImpossibleRequirementRecursive(EntityId.FromRecipe(researchType)))
                        {
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// A null recipe returns false, meaning not impossible. Only currency inputs are checked, and
    /// any one impossible currency makes the whole research impossible.
    /// </summary>
    static bool HasImpossibleResearchPoint(RecipeType recipeType)
    {
        Recipe r = Crafting.GetRecipe(recipeType);
        if (r == null)
        {
            return false;
        }

        foreach (var i in r.uniqueInputs)
        {
            if (Item.IsCurrency(i))
            {
                // For Star this calls the recursive walk directly instead of IsImpossibleCurrency,
                // so the visited set of the walk in progress is kept. Star is possible only if
                // OmniTemple can be unlocked.
                if (i == ItemType.Star ? HasImpossibleRequirementRecursive(EntityId.FromBuilding(BuildingType.OmniTemple)) : IsImpossibleCurrency(i))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// A non-Star currency is possible when any houseSellData entry pays out in it. If
    /// houseSellData is empty, every non-Star currency counts as impossible.
    /// </summary>
    public static bool IsImpossibleCurrency(ItemType t)
    {
        if (t == ItemType.Star)
        {
            // This clears the shared visited set, so it must not be called during a requirement
            // walk.
            return HasImpossibleRequirement(EntityId.FromBuilding(BuildingType.OmniTemple));
        }

        foreach (var d in Crafting.houseSellData)
        {
            if (d.Value.coinType == t)
            {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// The School is tried first, and the loop then skips it so it is not tested twice. Only
    /// enabled buildings are considered, and the first one that can produce the item decides the
    /// result.
    /// </summary>
    static bool IsKnowledgeItemPossible(ItemType testKnowledgeItem)
    {
        BuildingDef schoolDef;
        if (Crafting.buildingCache.TryGetValue(BuildingType.School, out schoolDef))
        {
            if (schoolDef.enabled && IsKnowledgeItemPossible(testKnowledgeItem, BuildingType.School)){ return true; }
        }
        foreach (var kvp in Crafting.buildingCache)
        {
            if (kvp.Value.enabled && kvp.Key != BuildingType.School && IsKnowledgeItemPossible(testKnowledgeItem, kvp.Key)) { return true; }
        }

        return false;
    }
    /// <summary>
    /// True if any enabled recipe this building could run has a positive output of the item.
    /// Recipes that are null or disabled are ignored.
    /// </summary>
    static bool IsKnowledgeItemPossible(ItemType testKnowledgeItem, BuildingType t)
    {
        List<RecipeType> recipes = Crafting.PotentialRecipeTypesForBuilding(t);
        foreach (RecipeType recipeType in recipes)
        {
            Recipe r = Crafting.GetRecipe(recipeType);
            if (r != null && r.enabled)
            {
                foreach (var kvp in r.outputs.items)
                {
                    if (kvp.Key == testKnowledgeItem && kvp.Value > 0)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }
    /// <summary>
    /// A null or empty requirement list counts as met; a single unmet requirement is enough to
    /// return true.
    /// </summary>
    public static bool HasUnmetRequirement(EntityId id)
    {
        List<Requirement> prerequisites = Research.RequirementsForEntity(id);

        if (prerequisites != null)
        {
            foreach (Requirement r in prerequisites)
            {
                if (!r.IsMet())
                {
                    return true;
                }
            }

        }
        return false;
    }

    /// <summary>
    /// Only ever sets the flag to true, never back to false. The hotbar is refreshed right away so
    /// that the newly unlocked structure shows its new availability.
    /// </summary>
    static void AssessOverrideFlag(StructureType costType, ref bool flag)
    {

        if (GameManager.CanPlayerAfford(Crafting.GetCachedStructureCost(costType)))
        {
            flag = true;

            Menu.Instance.hotbarPanel.RefreshAll();
        }
    }
    /// <summary>
    /// Each flag stays true once set; nothing in this class resets it. GetStructureAvailability
    /// reads these flags to skip requirement checks.
    /// </summary>
    static bool hasEverOwnedFluidPipes = false;
    static bool hasEverOwnedSteamPipes = false;
    static bool hasEverOwnedManaPipes = false;
    static bool hasEverOwnedOmniPipes = false;

    static bool hasEverOwnedWoodenRails = false;
    static bool hasEverOwnedMetalRails = false;
    static bool hasEverOwnedMechanicalRails = false;
    static bool hasEverOwnedMagicRails = false;

    static bool hasEverOwnedWoodBelts = false;
    static bool hasEverOwnedClothBelts = false;
    static bool hasEverOwnedMetalBelts = false;
    static bool hasEverOwnedMagicBelts = false;
    /// <summary>
    /// A flag is reassessed only while it is still false, so a structure that was affordable once
    /// stays available after the player can no longer afford it.
    /// </summary>
    public static void AssessOverrideAvailabilityFlags()
    {
        if (!hasEverOwnedFluidPipes)
        {
            AssessOverrideFlag(StructureType.WaterPipe, ref hasEverOwnedFluidPipes);
        }
        if (!hasEverOwnedSteamPipes)
        {
            AssessOverrideFlag(StructureType.SteamPipe, ref hasEverOwnedSteamPipes);
        }
        if (!hasEverOwnedManaPipes)
        {
            AssessOverrideFlag(StructureType.ManaPipe, ref hasEverOwnedManaPipes);
        }
        if (!hasEverOwnedOmniPipes)
        {
            AssessOverrideFlag(StructureType.OmniPipe, ref hasEverOwnedOmniPipes);
        }

        if(!hasEverOwnedWoodBelts)
        {
            AssessOverrideFlag(StructureType.ConveyorBeltWooden, ref hasEverOwnedWoodBelts);
        }
        if(!hasEverOwnedClothBelts)
        {
            AssessOverrideFlag(StructureType.ConveyorBeltCloth, ref hasEverOwnedClothBelts);
        }
        if(!hasEverOwnedMetalBelts)
        {
            AssessOverrideFlag(StructureType.ConveyorBelt, ref hasEverOwnedMetalBelts);
        }
        if(!hasEverOwnedMagicBelts)
        {
            AssessOverrideFlag(StructureType.ConveyorBeltMagic, ref hasEverOwnedMagicBelts);
        }


        if (!hasEverOwnedWoodenRails)
        {
            AssessOverrideFlag(StructureType.RailWooden, ref hasEverOwnedWoodenRails);
        }
        if (!hasEverOwnedMetalRails)
        {
            AssessOverrideFlag(StructureType.Rail, ref hasEverOwnedMetalRails);
        }
        if (!hasEverOwnedMechanicalRails)
        {
            AssessOverrideFlag(StructureType.RailPowered, ref hasEverOwnedMechanicalRails);
        }
        if (!hasEverOwnedMagicRails)
        {
            AssessOverrideFlag(StructureType.RailMagic, ref hasEverOwnedMagicRails);
        }
    }

    /// <summary>
    /// A structure that is not buildable is Hidden even when everything is unlocked. A disabled
    /// structure is still Disabled even if its ever-owned flag is set. Each connector shares its
    /// pipe's flag: WaterConnector with WaterPipe, SteamConnector with SteamPipe, ManaConsumer with
    /// ManaPipe, and OmniConnector with OmniPipe. Rails and belts match only their exact type.
    /// </summary>
    public static BuildObjectAvailability GetStructureAvailability(StructureType t)
    {
        bool isBuildable = Structure.IsBuildable(t);

        if (!isBuildable)
        {
            return BuildObjectAvailability.Hidden;
        }


        if (GameManager.everythingUnlocked && Data.IsEnabledDefault(EntityId.FromStructure(t)))
        {
            return BuildObjectAvailability.Available;
        }

        if (!Structure.IsEnabled(t))
        {
            return BuildObjectAvailability.Disabled;
        }

        // If a pipe's flag is unset, none of the later branches apply, and the code falls through
        // to the requirement check.
        if (t == StructureType.WaterPipe || t == StructureType.WaterConnector)
        {
            if (hasEverOwnedFluidPipes)
            {
                return BuildObjectAvailability.Available;
            }
        }
        else if (t == StructureType.SteamPipe || t == StructureType.SteamConnector)
        {
            if (hasEverOwnedSteamPipes)
            {
                return BuildObjectAvailability.Available;
            }

        }
        else if (t == StructureType.ManaPipe || t == StructureType.ManaConsumer)
        {
            if (hasEverOwnedManaPipes)
            {
                return BuildObjectAvailability.Available;
            }

        }
        else if (t == StructureType.OmniPipe || t == StructureType.OmniConnector)
        {
            if (hasEverOwnedOmniPipes)
            {
                return BuildObjectAvailability.Available;
            }
        }
        else if(t == StructureType.RailWooden && hasEverOwnedWoodenRails)
        {
            return BuildObjectAvailability.Available;
        }
        else if(t == StructureType.Rail && hasEverOwnedMetalRails)
        {
            return BuildObjectAvailability.Available;
        }
        else if(t == StructureType.RailPowered && hasEverOwnedMechanicalRails)
        {
            return BuildObjectAvailability.Available;
        }
        else if(t == StructureType.RailMagic && hasEverOwnedMagicRails)
        {
            return BuildObjectAvailability.Available;
        }

        else if(t == StructureType.ConveyorBeltWooden && hasEverOwnedWoodBelts)
        {
            return BuildObjectAvailability.Available;
        }
        else if(t == StructureType.ConveyorBeltCloth && hasEverOwnedClothBelts)
        {
            return BuildObjectAvailability.Available;
        }
        else if(t == StructureType.ConveyorBelt && hasEverOwnedMetalBelts)
        {
            return BuildObjectAvailability.Available;
        }        
        else if(t == StructureType.ConveyorBeltMagic && hasEverOwnedMagicBelts)
        {
            return BuildObjectAvailability.Available;
        }

        if (HasUnmetRequirement(EntityId.FromStructure(t)))
        {
            return BuildObjectAvailability.LockedByRequirements;
        }

        return BuildObjectAvailability.Available;
    }

    /// <summary>
    /// Cursor tools never go through the requirement check. PaintTerrain and PaintAffinity are
    /// available only in creative mode. A terrain tool can be disabled by its cursorToolCache entry
    /// when one exists; after that, the cached cursor tool's own enabled flag decides the result.
    /// </summary>
    public static BuildObjectAvailability GetCursorToolAvailability(CursorTool t)
    {
        if(GameManager.everythingUnlocked && Data.IsEnabledDefault(EntityId.FromCursorTool(t)))
        {
            return BuildObjectAvailability.Available;
        }


        if (t == CursorTool.PaintTerrain || t== CursorTool.PaintAffinity)
        {
            if(GameManager.Instance.creativeMode)
            {
                return BuildObjectAvailability.Available;
            }
            return BuildObjectAvailability.Disabled;

        }


        if (Data.IsTerrainTool(t) && Crafting.cursorToolCache.TryGetValue(t, out CursorToolDef customLevelData))
        {
            if (!customLevelData.enabled)
            {
                return BuildObjectAvailability.Disabled;
            }
        }
        if (!Crafting.GetCachedCursorTool(t).enabled)
        {
            return BuildObjectAvailability.Disabled;
        }

        else
        {
            return BuildObjectAvailability.Available;
        }

    }

    /// <summary>
    /// Unlike the other methods, this one has no everything-unlocked shortcut. Building-count
    /// requirements are measured against the given base's town network instead of through IsMet.
    /// For example, if 3 buildings are required and the network holds 2, the result is
    /// LockedByRequirements.
    /// </summary>
    public static BuildObjectAvailability GetTownSpecialtyAvailability(TownSpecialty t, Base baseBuilding)
    {
        if (baseBuilding == null)
        {
            return BuildObjectAvailability.Hidden;
        }
        else if (!Crafting.GetCachedTownSpecialty(t).enabled)
        {
            return BuildObjectAvailability.Disabled;
        }

        List<Requirement> prerequisites = Research.RequirementsForSpecialty(t);
        if (prerequisites != null)
        {
            foreach (var r in prerequisites)
            {
                if (r is RequiredMinBuildingCount bc)
                {
                    if (baseBuilding.townNetwork.Count(bc.buildingType) >= bc.numBuildingsRequired)
                    {
                        continue;
                    }
                    else
                    {
                        return BuildObjectAvailability.LockedByRequirements;
                    }
                }
                else if (!r.IsMet())
                {
                    return BuildObjectAvailability.LockedByRequirements;
                }
            }

        }

        return BuildObjectAvailability.Available;
    }
    

    /// <summary>
    /// The everything-unlocked shortcut comes before the Hidden checks, so it shows even actions
    /// whose planted item is disabled and prospecting actions that the rule set forbids.
    /// </summary>
    public static BuildObjectAvailability GetFarmingActionAvailability(FarmingAction t)
    {
        if(GameManager.everythingUnlocked && Data.IsEnabledDefault(EntityId.FromFarmingAction(t)))
        {
            return BuildObjectAvailability.Available;
        }

        ItemType plantItemType = Item.PlantedItemFromFarmingAction(t);
        if (plantItemType != ItemType.None)
        {
            if (!Item.IsEnabled(plantItemType))
            {
                return BuildObjectAvailability.Hidden;
            }
        }

        if (FarmingActionTool.GetFarmingCategory(t) == FarmingCategory.Prospecting && !GameManager.Instance.ruleSet.DerivedGlobalBool(CreateGameProperty.AllowOreProspecting))
        {
            return BuildObjectAvailability.Hidden;
        }


        if (!Crafting.GetCachedFarmingAction(t).enabled)
        {
            return BuildObjectAvailability.Disabled;
        }
        if (HasUnmetRequirement(EntityId.FromFarmingAction(t)))
        {
            return BuildObjectAvailability.LockedByRequirements;
        }


        return BuildObjectAvailability.Available;
    }

    /// <summary>
    /// Follows the common order: the everything-unlocked shortcut, then the enabled flag, then the
    /// requirement check.
    /// </summary>
    public static BuildObjectAvailability GetNaturalResourceAvailability(NaturalResource r)
    {
        if (GameManager.everythingUnlocked && Data.IsEnabledDefault(EntityId.FromNaturalResource(r)))
        {
            return BuildObjectAvailability.Available;
        }

        if (!Crafting.GetCachedNaturalResourceDef(r).enabled)
        {
            return BuildObjectAvailability.Disabled;
        }
        if (HasUnmetRequirement(EntityId.FromNaturalResource(r)))
        {
            return BuildObjectAvailability.LockedByRequirements;
        }

        return BuildObjectAvailability.Available;
    }

    /// <summary>
    /// Availability comes from the agent def cached for the item type, checked in the same order as
    /// natural resources.
    /// </summary>
    public static BuildObjectAvailability GetItemConveyorAvailability(ItemType t)
    {
        if (GameManager.everythingUnlocked && Data.IsEnabledDefault(EntityId.FromItemConveyor(t)))
        {
            return BuildObjectAvailability.Available;
        }

        if (!Crafting.GetCachedAgentDef(t).enabled)
        {
            return BuildObjectAvailability.Disabled;
        }
        if (HasUnmetRequirement(EntityId.FromItemConveyor(t)))
        {
            return BuildObjectAvailability.LockedByRequirements;
        }

        return BuildObjectAvailability.Available;
    }

    /// <summary>
    /// Returns true for the recipes that make belts, rails and pipes, including the recycled and
    /// from-scratch variants.
    /// </summary>
    public static bool SuppressUnlockNotification(RecipeType r)
    {
        switch (r)
        {
            case RecipeType.MakeConveyorBelt:
            case RecipeType.MakeConveyorBeltCloth:
            case RecipeType.MakeConveyorBeltMagic:
            case RecipeType.MakeRailTile:
            case RecipeType.MakeSteamPipe:
            case RecipeType.MakeManaPipe:
            case RecipeType.MakeOmniPipe:
            case RecipeType.MakeRailTileMagic:
            case RecipeType.MakeRailTilePowered:
            case RecipeType.MakeWaterPipe:
            case RecipeType.MakeRailTileWooden:
            case RecipeType.MakeConveyorBeltWooden:


            case RecipeType.MakeConveyorBeltClothRecycled:
            case RecipeType.MakeConveyorBeltMetalFromScratch:
            case RecipeType.MakeMetalRailRecycled:
            case RecipeType.MakeRailTilePoweredFromScratch:
            case RecipeType.MakeRailTileMagicFromScratch:
            case RecipeType.MakeConveyorBeltMagicFromScratch:
                return true;
            default:
                return false;
        }
    }
    public static bool SuppressUnlockNotification(StructureType t)
    {
        var def = Data.GetStructureDefDefault(t);

        // Any structure with a support model or support material suppresses the notification,
        // whatever its type.
        if(def.supportStructureModel != SupportStructureModel.None || def.supportStructureMaterial != SupportStructureMaterial.None)
        {
            return true;
        }

        switch (t)
        {
            case StructureType.Fence:
            case StructureType.WoodWall:

            case StructureType.HalfStairs:
            case StructureType.DecorativeLantern:
            case StructureType.WoodBridge:
            case StructureType.PillarScaffold:
            case StructureType.PillarScaffoldStone:

            case StructureType.Barrel:
            case StructureType.WoodBench:
            case StructureType.StoneBench:

            case StructureType.FlowerDirtMound:
            case StructureType.FlowerPlanterRect:
            case StructureType.PottedPlant:
            case StructureType.PottedFlowers:

            case StructureType.SignPost:
            case StructureType.MessageBoard:

            case StructureType.LogBridge:
            case StructureType.StoneFence:
                return true;
            default:
                return false;
        }
    }
}
