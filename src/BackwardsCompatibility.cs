/*
 * Upgrades save data written by older game versions so that it fits the current rules, structures
 * and research model. Most methods compare a stored version number against fixed thresholds and
 * apply each migration only when the save predates it. PreProcessFile reads that version from the
 * save file itself, UpdateFixedItemSlots takes it as an argument, and the rest read it from the
 * GameManager singleton. The pre-process methods edit serialized data (the save file, rule sets,
 * BlockData, BuildingData, StructureData), while the post-process methods work on the live
 * BlockManager, BuildingManager and TerrainManager. Several steps queue block metadata and then
 * call ProcessMetadataQueue once at the end, and a group of helpers rewrites mana-power recipe
 * inputs into crystal inputs with depleted-crystal outputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Every member is static, so the class keeps no per-instance state; everything it changes lives in
/// the objects passed in or in the manager singletons.
/// </summary>
public class BackwardsCompatibility
{
	/// <summary>
	/// Each read goes through GameManager.Instance again instead of caching it, so the version
	/// checks below see whichever instance is current when they run.
	/// </summary>
	private static GameManager gm
	{
		get
		{
			return GameManager.Instance;
		}
	}

	public static bool flagTestManaPowerConversion;

	/// <summary>
	/// Works on the deserialized save before it is applied, and reads lastSavedVersion from the
	/// file rather than from gm. The first three branches are exclusive (else-if), so at most one
	/// seed-specific fix runs. The campaign-specific removals further down have no version check
	/// and run on every load.
	/// </summary>
	public static void PreProcessFile(GameSaveFileJson saveFile)
	{
		// Matches one particular save by its exact random seed together with a version cap. The
		// campaign number is written only while it is still 0, so a number that is already set is
		// kept.
		if (saveFile.randomSeed == 1751184782 && saveFile.lastSavedVersion < 0.1751f)
		{
			if (saveFile.campaignNum == 0)
			{
				Debug.LogWarning("ASSIGNING CAMPAIGN NUM 1");
				saveFile.campaignNum = 1;
			}
		}
		else if (saveFile.randomSeed == 988447248 && saveFile.lastSavedVersion < 0.1751f)
		{
			Debug.LogWarning("ASSIGNING CAMPAIGN NUM 3");
			if (saveFile.campaignNum == 0)
			{
				saveFile.campaignNum = 3;
			}
		}
		else if (saveFile.randomSeed == 1452210756 && saveFile.lastSavedVersion < 0.1712f)
		{
			// Unlike the two branches above, this one overwrites campaignNum unconditionally, then
			// drops four recipe overrides and disables one item in the save's rule set.
			saveFile.campaignNum = 4;
			RuleSet ruleSet = saveFile.ruleSet;
			ruleSet.overrides.Remove(EntityId.FromRecipe(RecipeType.MakeBandage));
			ruleSet.overrides.Remove(EntityId.FromRecipe(RecipeType.MakeProteinShake));
			ruleSet.overrides.Remove(EntityId.FromRecipe(RecipeType.MakeRemedy));
			ruleSet.overrides.Remove(EntityId.FromRecipe(RecipeType.MakeFishOil));
			ruleSet.Disable(EntityId.FromItem(ItemType.EnchantedIronPlate));
			Debug.Log("Applying Campaign 4 extra overrides");
		}
		if (saveFile.lastSavedVersion < 0.1731f)
		{
			// Every stored agent loses this property, whatever state it was in.
			foreach (AgentData agent in saveFile.agents)
			{
				agent.RemoveProperty("isExitingConnector");
			}
		}
		if (saveFile.lastSavedVersion < 0.1813f)
		{
			// Zeroing first clears every earlier bit, so afterwards only flag 1, as set by
			// SetFlag, remains in displayedWorldData.
			saveFile.displayedWorldData = 0;
			GameUtility.SetFlag(ref saveFile.displayedWorldData, 1, true);
		}
		// This block and the campaign blocks below have no version check and run on every load of
		// a save with that campaign number. Campaign 5 is handled in two separate blocks, and both
		// run.
		if (saveFile.campaignNum == 5)
		{
			saveFile.ruleSet.overrides.Remove(EntityId.FromRecipe(RecipeType.ResearchMana));
			saveFile.ruleSet.overrides.Remove(EntityId.FromRecipe(RecipeType.ResearchManaPower));
			saveFile.ruleSet.overrides.Remove(EntityId.FromRecipe(RecipeType.ResearchMagicTransmission));
		}
		if (saveFile.campaignNum == 4)
		{
			saveFile.ruleSet.overrides.Remove(EntityId.FromItem(ItemType.Book));
		}
		if (saveFile.campaignNum == 2)
		{
			saveFile.ruleSet.overrides.Remove(EntityId.FromRecipe(RecipeType.ResearchLogicIntermediate));
		}
		if (saveFile.campaignNum == 1)
		{
			saveFile.ruleSet.overrides.Remove(EntityId.FromRecipe(RecipeType.ResearchFluidPipe));
			saveFile.ruleSet.overrides.Remove(EntityId.FromItem(ItemType.WaterPipe));
			// Campaign 1 saves also have these market, consumption and water/grain rules forced on
			// each load, replacing whatever values the save held.
			saveFile.ruleSet.infiniteMarkets = false;
			saveFile.ruleSet.SetGlobalFloat(CreateGameProperty.ConsumptionSpeedMultiplier, 1.5f);
			saveFile.ruleSet.SetEntityRule(EntityId.FromItem(ItemType.Water), CreateGameProperty.ObjectPropertyConsumptionTime, 30f);
			saveFile.ruleSet.SetEntityRule(EntityId.FromItem(ItemType.Water), CreateGameProperty.ObjectPropertyHappinessDuration, 20f);
			saveFile.ruleSet.SetEntityRule(EntityId.FromItem(ItemType.Grain), CreateGameProperty.ObjectPropertyConsumptionTime, 10f);
		}
		if (saveFile.campaignNum == 3)
		{
			saveFile.ruleSet.overrides.Remove(EntityId.FromItem(ItemType.Remedy));
		}
		if (saveFile.campaignNum == 5)
		{
			saveFile.ruleSet.overrides.Remove(EntityId.FromItem(ItemType.MedicalWrap));
			saveFile.ruleSet.overrides.Remove(EntityId.FromItem(ItemType.ResearchTomeIndustry3));
		}
		// For any save with a campaign number, a recipe override whose category rule is stored as
		// the boxed int 7 has its custom name cleared. A category stored as any other type is left
		// alone.
		if (saveFile.campaignNum != 0)
		{
			foreach (KeyValuePair<EntityId, EntityOverride> overrideEntry in saveFile.ruleSet.overrides)
			{
				if (overrideEntry.Key.type == EntityType.Recipe)
				{
					EntityOverride entityOverride = overrideEntry.Value;
					object categoryValue;
					if (entityOverride.TryGetEntityRule(CreateGameProperty.ObjectPropertyCategory, out categoryValue) && categoryValue is int)
					{
						int category = (int)categoryValue;
						if (category == 7 && entityOverride.name != null)
						{
							entityOverride.name = null;
						}
					}
				}
			}
		}
		// Only maps with maxChunkRadius 0 are affected (the log calls them infinite). The fixed
		// trading-post count becomes a per-chunk percentage. InverseLerp clamps to 0..1 over
		// 0..20, so 5 posts gives 0.25 and becomes 25, while 30 posts clamps to 1 and becomes 100.
		// The count is then zeroed.
		if (saveFile.lastSavedVersion < 1.091f && saveFile.maxChunkRadius == 0 && saveFile.numTradingPosts > 0)
		{
			float tradingPostFraction = Mathf.InverseLerp(0f, 20f, saveFile.numTradingPosts);
			saveFile.tradingPostProbabilityPerChunk = Mathf.RoundToInt(tradingPostFraction * 100f);
			Debug.Log("Modifying infinite map num trading posts " + saveFile.numTradingPosts + " to " + saveFile.tradingPostProbabilityPerChunk);
			saveFile.numTradingPosts = 0;
		}
	}

	/// <summary>
	/// Moves a base-level victory requirement into a tech-level requirement of the same number,
	/// then clears the old property. Nothing happens when minBaseLevels is null.
	/// </summary>
	public static void PreprocesVictoryConditions(VictoryConditions conditions)
	{
		if (gm.lastSavedVersion < 0.2f && conditions.minBaseLevels != null)
		{
			int requiredLevel = conditions.minBaseLevels.requiredLevel;
			conditions.SetTechLevelRequirement(requiredLevel);
			conditions.ClearProperty(CreateGameProperty.VictoryConditionBaseLevel);
		}
	}

	/// <summary>
	/// Each threshold is tested on its own, so a very old save passes through every applicable
	/// block in order. The 0.181 threshold appears twice, and both of those blocks run.
	/// </summary>
	public static void PreprocessRules(RuleSet storedRuleSet)
	{
		if (gm.lastSavedVersion < 0.149f)
		{
			storedRuleSet.SetGlobalInt(CreateGameProperty.MinecartsUseGravity, 0);
		}
		if (gm.lastSavedVersion < 0.181f)
		{
			storedRuleSet.SetGlobalInt(CreateGameProperty.AllowOreProspecting, 1);
		}
		if (gm.lastSavedVersion < 0.1681f)
		{
			storedRuleSet.SetGlobalInt(CreateGameProperty.MinecartInventoryRestricted, 0);
		}
		if (gm.lastSavedVersion < 0.1763f)
		{
			// GetOrCreateOverride adds an override when none exists, so after this block the rule
			// set always holds entries for the machine shop and the steam pipe recipe.
			EntityOverride machineShopOverride = storedRuleSet.GetOrCreateOverride(EntityId.FromBuilding(BuildingType.MachineShop));
			machineShopOverride.SetAvailableRecipeState(BuildingType.MachineShop, RecipeType.MakeSteamPipe, true);
			EntityOverride steamPipeRecipeOverride = storedRuleSet.GetOrCreateOverride(EntityId.FromRecipe(RecipeType.MakeSteamPipe));
			// The steam pipe recipe's inputs are replaced wholesale rather than merged: any
			// earlier custom inputs are discarded and only 2 iron plates remain.
			steamPipeRecipeOverride.inputs = new ItemList();
			steamPipeRecipeOverride.inputs.AddItem(ItemType.IronPlate, 2);
		}
		if (gm.lastSavedVersion < 0.181f)
		{
			EntityOverride workshopOverride = storedRuleSet.GetOrCreateOverride(EntityId.FromBuilding(BuildingType.Workshop));
			workshopOverride.SetAvailableRecipeState(BuildingType.Workshop, RecipeType.MakeShoe, true);
			workshopOverride.SetAvailableRecipeState(BuildingType.Workshop, RecipeType.MakeOutfit, true);
			workshopOverride.SetAvailableRecipeState(BuildingType.Workshop, RecipeType.MakeWarmCoat, true);
			workshopOverride.SetAvailableRecipeState(BuildingType.Workshop, RecipeType.MakeCloak, true);
			EntityOverride bakeryOverride = storedRuleSet.GetOrCreateOverride(EntityId.FromBuilding(BuildingType.Bakery));
			bakeryOverride.SetAvailableRecipeState(BuildingType.Bakery, RecipeType.MakeRemedy, true);
			bakeryOverride.SetAvailableRecipeState(BuildingType.Bakery, RecipeType.MakeOintment, true);
			bakeryOverride.SetAvailableRecipeState(BuildingType.Bakery, RecipeType.MakeFishOil, true);
			bakeryOverride.SetAvailableRecipeState(BuildingType.Bakery, RecipeType.MakeAntidote, true);
			EntityOverride enchanterOverride = storedRuleSet.GetOrCreateOverride(EntityId.FromBuilding(BuildingType.Enchanter));
			enchanterOverride.SetAvailableRecipeState(BuildingType.Enchanter, RecipeType.MakePotion, true);
			enchanterOverride.SetAvailableRecipeState(BuildingType.Enchanter, RecipeType.MakeElixer, true);
		}
		if (gm.lastSavedVersion < 0.182f)
		{
			EntityOverride workshopOverride = storedRuleSet.GetOrCreateOverride(EntityId.FromBuilding(BuildingType.Workshop));
			workshopOverride.SetAvailableRecipeState(BuildingType.Workshop, RecipeType.MakeBandage, true);
			workshopOverride.SetAvailableRecipeState(BuildingType.Workshop, RecipeType.MakePoultice, true);
			workshopOverride.SetAvailableRecipeState(BuildingType.Workshop, RecipeType.MakeMedicalWrap, true);
		}
		if (gm.lastSavedVersion < 0.1821f)
		{
			EntityOverride bakeryOverride = storedRuleSet.GetOrCreateOverride(EntityId.FromBuilding(BuildingType.Bakery));
			bakeryOverride.SetAvailableRecipeState(BuildingType.Bakery, RecipeType.MakeJam, true);
			bakeryOverride.SetAvailableRecipeState(BuildingType.Bakery, RecipeType.MakeFruitJuice, true);
			storedRuleSet.GetOrCreateOverride(EntityId.FromRecipe(RecipeType.MakeJam)).Enable();
			storedRuleSet.GetOrCreateOverride(EntityId.FromRecipe(RecipeType.MakeFruitJuice)).Enable();
		}
		if (gm.lastSavedVersion < 0.1923f)
		{
			EntityOverride enchantedForgeOverride = storedRuleSet.GetOrCreateOverride(EntityId.FromBuilding(BuildingType.EnchantedForge));
			enchantedForgeOverride.SetAvailableRecipeState(BuildingType.EnchantedForge, RecipeType.MakeRailTileMagic, true);
			enchantedForgeOverride.SetAvailableRecipeState(BuildingType.EnchantedForge, RecipeType.MakeConveyorBeltMagic, true);
		}
		if (gm.lastSavedVersion < 0.1976f)
		{
			EntityId railTileMagicId = EntityId.FromRecipe(RecipeType.MakeRailTileMagic);
			// The magic rail recipe gets its two inputs only when the save has no override for it
			// yet, so an existing custom override is kept as it is.
			if (!storedRuleSet.overrides.ContainsKey(railTileMagicId))
			{
				EntityOverride railTileMagicOverride = storedRuleSet.GetOrCreateOverride(railTileMagicId);
				railTileMagicOverride.inputs = new ItemList();
				railTileMagicOverride.inputs.AddItem(ItemType.RailTilePowered, 1);
				railTileMagicOverride.inputs.AddItem(ItemType.PurifiedFire, 1);
			}
		}
		// Runs on every load: any recipe override whose inputs include the school-knowledge filter
		// item has its input property reset to default.
		foreach (KeyValuePair<EntityId, EntityOverride> overrideEntry in storedRuleSet.overrides)
		{
			if (overrideEntry.Key.type == EntityType.Recipe && overrideEntry.Value.inputs != null && overrideEntry.Value.inputs.Count(ItemType.FilterSchoolKnowledge) > 0)
			{
				Debug.Log("Removing Knowlege input from school recipe");
				overrideEntry.Value.ResetPropertyToDefault(CreateGameProperty.ObjectPropertyInput);
			}
		}
		object maxHouseLevelRule;
		// Runs only when the save stored an explicit MaxHouseLevel. The mapping is 1 or less → 1,
		// 2 → 3, and anything else doubles (4 → 8, 5 → 10).
		if (gm.lastSavedVersion < 0.2003f && storedRuleSet.globalRules.TryGetValue(CreateGameProperty.MaxHouseLevel, out maxHouseLevelRule))
		{
			PropertyItem<int> globalInt = storedRuleSet.GetGlobalInt(CreateGameProperty.MaxHouseLevel);
			if (globalInt != null)
			{
				int oldMaxHouseLevel = globalInt.value;
				int newMaxHouseLevel;
				if (oldMaxHouseLevel <= 1)
				{
					newMaxHouseLevel = 1;
				}
				else if (oldMaxHouseLevel == 2)
				{
					newMaxHouseLevel = 3;
				}
				else
				{
					newMaxHouseLevel = oldMaxHouseLevel * 2;
				}
				storedRuleSet.SetGlobalInt(CreateGameProperty.MaxHouseLevel, newMaxHouseLevel);
			}
		}
		if (gm.lastSavedVersion < 0.2007f)
		{
			// GetCurrentOverride does not create an entry, hence the null check. A Lodge
			// per-tech-level max-count array is moved to the per-happiness-level property and the
			// old rule is reset. A value that is not an int[] is left untouched.
			EntityOverride currentOverride = storedRuleSet.GetCurrentOverride(EntityId.FromBuilding(BuildingType.Lodge));
			object maxCountPerTechLevel;
			if (currentOverride != null && currentOverride.TryGetEntityRule(CreateGameProperty.ObjectPropertyMaxCountPerTechLevel, out maxCountPerTechLevel))
			{
				int[] maxCounts = maxCountPerTechLevel as int[];
				if (maxCounts != null)
				{
					currentOverride.SetEntityRule(CreateGameProperty.ObjectPropertyMaxCountPerHappinessLevel, maxCounts);
					currentOverride.ResetPropertyToDefault(CreateGameProperty.ObjectPropertyMaxCountPerTechLevel);
				}
			}
		}
	}

	/// <summary>
	/// No version check: owning at least one completed player Pasture always marks pasture research
	/// as done.
	/// </summary>
	public static void InitCompletedResearchFromBuildings()
	{
		if (BuildingManager.Instance.NumPlayerCompletedBuildingsOfType(BuildingType.Pasture) > 0)
		{
			Research.SetCompleted(RecipeType.ResearchPasture);
		}
	}

	/// <summary>
	/// Edits gm.researchCompleted in place, granting newer knowledge items for research the save
	/// had already finished before each version threshold.
	/// </summary>
	public static void PostProcessCompletedResearch()
	{
		ItemList researchCompleted = gm.researchCompleted;
		if (gm.lastSavedVersion < 0.15f && researchCompleted.Contains(ItemType.KnowledgeElementalism) && !researchCompleted.Contains(ItemType.KnowledgeManaPower))
		{
			researchCompleted.AddItem(ItemType.KnowledgeManaPower);
		}
		if (gm.lastSavedVersion < 0.15f && researchCompleted.Contains(ItemType.KnowledgeMedicine) && !researchCompleted.Contains(ItemType.KnowledgeMedicineBasic))
		{
			researchCompleted.AddItem(ItemType.KnowledgeMedicineBasic);
		}
		if (gm.lastSavedVersion < 0.108f && researchCompleted.Contains(ItemType.KnowledgeMetalwork))
		{
			researchCompleted.AddItem(ItemType.KnowledgeStonework);
			researchCompleted.AddItem(ItemType.KnowledgeWoodwork);
		}
		if (gm.lastSavedVersion < 0.15f && researchCompleted.Contains(ItemType.KnowledgeSteamPower))
		{
			researchCompleted.AddItem(ItemType.KnowledgeFluidPipes);
		}
		if (gm.lastSavedVersion < 0.192f)
		{
			if (researchCompleted.Contains(ItemType.KnowledgeFarming))
			{
				researchCompleted.AddItem(ItemType.KnowledgeGrainProcessingBasic);
			}
			if (researchCompleted.Contains(ItemType.KnowledgeWoodwork))
			{
				researchCompleted.AddItem(ItemType.KnowledgeTailor);
			}
			// Bakery knowledge depends on the current max base level (4 or more), not on any
			// completed research.
			if (gm.CurrentMaxBaseLevel() >= 4)
			{
				researchCompleted.AddItem(ItemType.KnowledgeBakery);
			}
			if (researchCompleted.Contains(ItemType.KnowledgeFirePurification))
			{
				researchCompleted.AddItem(ItemType.KnowledgeMagicRail);
			}
			if (researchCompleted.Contains(ItemType.KnowledgeAirPurification))
			{
				researchCompleted.AddItem(ItemType.KnowledgeMagicConveyorBelt);
			}
			if (researchCompleted.Contains(ItemType.KnowledgeMana))
			{
				researchCompleted.AddItem(ItemType.KnowledgeManaBrick);
			}
			if (researchCompleted.Contains(ItemType.KnowledgeRailway) && researchCompleted.Contains(ItemType.KnowledgeMachinery))
			{
				researchCompleted.AddItem(ItemType.KnowledgePoweredRail);
			}
			if (researchCompleted.Contains(ItemType.KnowledgeLogicBasic))
			{
				researchCompleted.AddItem(ItemType.KnowledgeClothConveyorBelt);
			}
			if (researchCompleted.Contains(ItemType.KnowledgeMachinery))
			{
				researchCompleted.AddItem(ItemType.KnowledgeMetalConveyorBelt);
				researchCompleted.AddItem(ItemType.KnowledgeHarvesterDrill);
				researchCompleted.AddItem(ItemType.KnowledgeCaravan);
				researchCompleted.AddItem(ItemType.KnowledgeCargoBoat);
			}
			if (researchCompleted.Contains(ItemType.KnowledgeFirePurification))
			{
				researchCompleted.AddItem(ItemType.KnowledgeFireBooster);
			}
			if (researchCompleted.Contains(ItemType.KnowledgeWaterPurification))
			{
				researchCompleted.AddItem(ItemType.KnowledgeWaterBooster);
			}
			if (researchCompleted.Contains(ItemType.KnowledgeEarthPurification))
			{
				researchCompleted.AddItem(ItemType.KnowledgeEarthBooster);
			}
			if (researchCompleted.Contains(ItemType.KnowledgeAirPurification))
			{
				researchCompleted.AddItem(ItemType.KnowledgeAirBooster);
			}
		}
		if (gm.lastSavedVersion < 0.1974f)
		{
			// These three grants happen only while the item is absent (count 0), so loading the
			// same save again adds no duplicates.
			if (researchCompleted.Contains(ItemType.KnowledgeRailway) && researchCompleted.Count(ItemType.KnowledgeRailwayWooden) == 0)
			{
				researchCompleted.AddItem(ItemType.KnowledgeRailwayWooden);
			}
			if (researchCompleted.Contains(ItemType.KnowledgeClothConveyorBelt) && researchCompleted.Count(ItemType.KnowledgeBeltWooden) == 0)
			{
				researchCompleted.AddItem(ItemType.KnowledgeBeltWooden);
			}
			if (researchCompleted.Contains(ItemType.KnowledgeLogicBasic) && researchCompleted.Count(ItemType.KnowledgeChute) == 0)
			{
				researchCompleted.AddItem(ItemType.KnowledgeChute);
			}
		}
		if (gm.lastSavedVersion < 0.2004f)
		{
			// Tech levels gained are the max base level minus 1, floored at 0. For example, level
			// 4 gives 3, which grants HouseMax1 through HouseMax3, while level 1 or lower grants
			// none. The value is also stored on GameManager.
			int techLevelsGained = Mathf.Max(0, GameManager.Instance.CurrentMaxBaseLevel() - 1);
			GameManager.Instance.numTechLevelsGained = techLevelsGained;
			if (techLevelsGained >= 1)
			{
				researchCompleted.AddItem(ItemType.KnowledgeHouseMax1);
			}
			if (techLevelsGained >= 2)
			{
				researchCompleted.AddItem(ItemType.KnowledgeHouseMax2);
			}
			if (techLevelsGained >= 3)
			{
				researchCompleted.AddItem(ItemType.KnowledgeHouseMax3);
			}
			if (techLevelsGained >= 4)
			{
				researchCompleted.AddItem(ItemType.KnowledgeHouseMax4);
			}
			if (techLevelsGained >= 5)
			{
				researchCompleted.AddItem(ItemType.KnowledgeHouseMax5);
			}
			if (techLevelsGained >= 6)
			{
				researchCompleted.AddItem(ItemType.KnowledgeHouseMax6);
			}
			if (techLevelsGained >= 7)
			{
				researchCompleted.AddItem(ItemType.KnowledgeHouseMax7);
			}
			if (techLevelsGained >= 8)
			{
				researchCompleted.AddItem(ItemType.KnowledgeHouseMax8);
			}
			if (techLevelsGained >= 9)
			{
				researchCompleted.AddItem(ItemType.KnowledgeHouseMax9);
			}
		}
		if ((double)gm.lastSavedVersion < 0.2006)
		{
			// Population levels gained use the same formula (max base level minus 1, floored at
			// 0), but no research is granted here.
			int populationLevelsGained = Mathf.Max(0, GameManager.Instance.CurrentMaxBaseLevel() - 1);
			GameManager.Instance.numPopulationLevelsGained = populationLevelsGained;
		}
	}

	/// <summary>
	/// The first part runs on every load. A MineShaft held in a block's structure slot is moved
	/// into pathStructure, and that slot is cleared. Shafts on non-overlay blocks are then
	/// relocated to the Mining overlay layer at the same position.
	/// </summary>
	public static void PostProcessBlocks()
	{
		List<Structure> mineShafts = new List<Structure>();
		foreach (KeyValuePair<GridPos, Block> blockEntry in BlockManager.Instance.blocks)
		{
			Block block = blockEntry.Value;
			MineShaft mineShaft = block.structure as MineShaft;
			if (mineShaft != null)
			{
				block.pathStructure = mineShaft;
				block.structure = null;
				if (!block.isOverlay)
				{
					mineShafts.Add(mineShaft);
				}
			}
		}
		// The relocations are deferred until the scan of BlockManager.Instance.blocks has
		// finished.
		foreach (Structure mineShaft in mineShafts)
		{
			BlockManager.Instance.MoveStructureToBlock(mineShaft, mineShaft.block.Position.OverlayLayerPos(StructureOverlayLayer.Mining));
		}
		// For each non-overlay mine-output source that has no block at the same x/z with grid
		// height 1300, a mining resource is created there. Metadata is queued for that position
		// and for linkable buildings, and the queue is processed once after all sources.
		if (gm.lastSavedVersion < 0.124f)
		{
			List<ItemSource> mineOutputSources = new List<ItemSource>();
			foreach (KeyValuePair<GridPos, Block> blockEntry in BlockManager.Instance.blocks)
			{
				Block block = blockEntry.Value;
				if (block.itemSource != null && !block.isOverlay && Item.MatchesFilterCache(block.itemSource.item, ItemType.FilterMineOutput))
				{
					Block miningBlock = BlockManager.Instance.GetBlock(block.Position.WithGridHeight(1300));
					if (miningBlock == null)
					{
						mineOutputSources.Add(block.itemSource);
					}
				}
			}
			foreach (ItemSource mineOutputSource in mineOutputSources)
			{
				GridPos gridPos = mineOutputSource.block.Position.WithGridHeight(1300);
				BlockManager.Instance.CreateMiningResource(mineOutputSource.item, gridPos);
				BlockManager.Instance.TryQueueMetadata(gridPos);
				BuildingManager.Instance.AddLinkableBuildingsToMetadataQueue(mineOutputSource.item, gridPos);
			}
			BlockManager.Instance.ProcessMetadataQueue();
		}
		// The victory flag is cleared only when the current conditions are not actually met.
		if (gm.lastSavedVersion < 0.162f && gm.hasAchievedVictory && !gm.victoryConditions.IsMet())
		{
			Debug.LogWarning("Resetting victory conditions flag, is not met");
			gm.hasAchievedVictory = false;
		}
		// Maps generated with logic version below 2 get crop affinity written into the terrain
		// from each non-overlay crop source.
		if (gm.lastSavedVersion < 0.1812f && BlockManager.Instance.mapGenLogicVersion < 2)
		{
			foreach (KeyValuePair<GridPos, Block> blockEntry in BlockManager.Instance.blocks)
			{
				Block block = blockEntry.Value;
				if (block.itemSource != null && !block.isOverlay && Item.HasCropAffinity(block.itemSource.item))
				{
					TerrainManager.SetAffinity(block.Position.x, block.Position.z, block.itemSource.item);
				}
			}
		}
		// autoConfig stays true only when the connector looks auto-configured. That means overflow
		// is still the zero value, access is not PowerIn, and the access type matches the pipes:
		// the zero AccessType when there are both inlets and outlets, In with inlets only, Out
		// with outlets only. With neither, it stays true. For example, inlets only with accessType
		// Out gives false.
		if (gm.lastSavedVersion < 0.1966f)
		{
			foreach (KeyValuePair<GridPos, Block> blockEntry in BlockManager.Instance.blocks)
			{
				PipeTransmitterStructure pipeTransmitterStructure = blockEntry.Value.overlayStructure as PipeTransmitterStructure;
				if (pipeTransmitterStructure == null)
				{
					continue;
				}
				bool keepAutoConfig = true;
				if (pipeTransmitterStructure.overflowBehavior.value != 0)
				{
					keepAutoConfig = false;
				}
				else if (pipeTransmitterStructure.accessType.value == AccessType.PowerIn)
				{
					keepAutoConfig = false;
				}
				else
				{
					AccessType accessType = pipeTransmitterStructure.accessType.value;
					bool hasInlets = pipeTransmitterStructure.HasAnyInlets();
					bool hasOutlets = pipeTransmitterStructure.HasAnyOutlets();
					if (hasInlets && hasOutlets && accessType != 0)
					{
						keepAutoConfig = false;
					}
					else if (hasInlets && !hasOutlets && accessType != AccessType.In)
					{
						keepAutoConfig = false;
					}
					else if (!hasInlets && hasOutlets && accessType != AccessType.Out)
					{
						keepAutoConfig = false;
					}
				}
				pipeTransmitterStructure.autoConfig.InitializeValue(keepAutoConfig);
				// Overflow behavior is initialized only when it is still the zero value. Mana
				// consumers that have outlets and a linked building that defaults connectors to
				// hold get Hold, and all others get Bypass.
				if (pipeTransmitterStructure.overflowBehavior.value != 0)
				{
					continue;
				}
				if (pipeTransmitterStructure.linkedBuilding != null && pipeTransmitterStructure.type == StructureType.ManaConsumer && pipeTransmitterStructure.HasAnyOutlets() && pipeTransmitterStructure.linkedBuilding.ShouldDefaultConnectorsToHold())
				{
					pipeTransmitterStructure.overflowBehavior.InitializeValue(ConnectorOverflowBehavior.Hold);
				}
				else
				{
					pipeTransmitterStructure.overflowBehavior.InitializeValue(ConnectorOverflowBehavior.Bypass);
				}
			}
		}
		if (gm.lastSavedVersion < 0.1967f)
		{
			foreach (KeyValuePair<GridPos, Block> blockEntry in BlockManager.Instance.blocks)
			{
				PipeTransmitterStructure pipeTransmitterStructure = blockEntry.Value.overlayStructure as PipeTransmitterStructure;
				if (pipeTransmitterStructure == null)
				{
					continue;
				}
				// A connector with no linked building is set to AccessType.None through
				// ConfigureAccessFromFlags and skips the storage and mana steps.
				Building linkedBuilding = pipeTransmitterStructure.linkedBuilding;
				if (linkedBuilding == null)
				{
					pipeTransmitterStructure.ConfigureAccessFromFlags(AccessType.None, true);
					continue;
				}
				if (linkedBuilding.inventory.isStorage)
				{
					// The null-conditional treats a missing flag object as false. On storage
					// buildings, an input or output flag is copied to the matching storage flag.
					if (pipeTransmitterStructure.transfersIntoInput?.value ?? false)
					{
						pipeTransmitterStructure.transfersIntoStorage.InitializeValue(true);
					}
					if (pipeTransmitterStructure.transfersOutFromOutput?.value ?? false)
					{
						pipeTransmitterStructure.transfersOutFromStorage.InitializeValue(true);
					}
				}
				if (pipeTransmitterStructure.type == StructureType.ManaConsumer && linkedBuilding.ShouldDefaultConnectorsToHold() && pipeTransmitterStructure.HasAnyInlets())
				{
					pipeTransmitterStructure.transfersIntoOutput.InitializeValue(true);
				}
			}
		}
		if (gm.lastSavedVersion < 0.1968f)
		{
			foreach (KeyValuePair<GridPos, Block> blockEntry in BlockManager.Instance.blocks)
			{
				PipeTransmitterStructure pipeTransmitterStructure = blockEntry.Value.overlayStructure as PipeTransmitterStructure;
				if (pipeTransmitterStructure != null)
				{
					Building linkedBuilding = pipeTransmitterStructure.linkedBuilding;
					// For auto-configured connectors on storage, the storage transfer flags are
					// recomputed from whether any inlets or outlets exist, overwriting what the
					// 0.1967 pass set.
					if (linkedBuilding != null && linkedBuilding.inventory.isStorage && pipeTransmitterStructure.IsAutoConfig())
					{
						pipeTransmitterStructure.transfersIntoStorage.InitializeValue(pipeTransmitterStructure.HasAnyInlets());
						pipeTransmitterStructure.transfersOutFromStorage.InitializeValue(pipeTransmitterStructure.HasAnyOutlets());
					}
				}
			}
		}
		if (gm.lastSavedVersion < 0.1972f)
		{
			foreach (KeyValuePair<GridPos, Block> blockEntry in BlockManager.Instance.blocks)
			{
				RailStop railStop = blockEntry.Value.overlayStructure as RailStop;
				if (railStop != null)
				{
					// In-access rail stops are rebuilt from the matching unloader preset (RailStop
					// → MinecartUnloader, TrainStop → TrainUnloader). Every other rail stop is
					// rebuilt from its own type's preset.
					if (railStop.accessType.value == AccessType.In)
					{
						if (railStop.type == StructureType.RailStop)
						{
							railStop.ConsolidateRailStopFromPreset(StructureType.MinecartUnloader);
						}
						else if (railStop.type == StructureType.TrainStop)
						{
							railStop.ConsolidateRailStopFromPreset(StructureType.TrainUnloader);
						}
						else
						{
							railStop.ConsolidateRailStopFromPreset(railStop.type);
						}
					}
					else
					{
						railStop.ConsolidateRailStopFromPreset(railStop.type);
					}
				}
			}
		}
	}

	public static void PostProcessAgent(ItemConveyor a)
	{
		if (gm.lastSavedVersion < 0.1922f && a.type == ItemType.FishingBoat)
		{
			// The null-conditional skips fishing boats that have no item filter.
			a.itemFilter?.Remove(ItemType.Fish);
		}
	}

	public static void PostProcessStructure(Structure s)
	{
		// Only pipe transmitters whose structure def has a nonzero fixed filter item are checked.
		// A filter entry whose item type is exactly one less in the enum than the fixed type
		// causes the whole filter to be reset to the fixed type alone, and ProcessChange then
		// applies the change.
		if (gm.lastSavedVersion < 0.171f && s is PipeTransmitterStructure pipeTransmitterStructure)
		{
			StructureDef cachedStructureDef = Crafting.GetCachedStructureDef(s.type);
			ItemType fixedFilterType = cachedStructureDef.fixedItemFilter;
			if (fixedFilterType != 0)
			{
				bool foundIncorrectFilter = false;
				foreach (ItemFilter filter in pipeTransmitterStructure.itemFilter.filters)
				{
					ItemType filterItemType = filter.itemType;
					if (filterItemType == fixedFilterType - 1)
					{
						Debug.LogWarning("Found incorrect filter!" + filter.itemType);
						foundIncorrectFilter = true;
					}
				}
				if (foundIncorrectFilter)
				{
					pipeTransmitterStructure.itemFilter.Clear();
					pipeTransmitterStructure.itemFilter.Add(fixedFilterType);
					pipeTransmitterStructure.itemFilter.ProcessChange();
					Debug.LogWarning("Reset to fixed filter: " + pipeTransmitterStructure.itemFilter?.ToString() + " on " + s.type);
				}
			}
		}
	}

	public static void PostProcessBuilding(Building b)
	{
		// The version is read once into a local, and every check in this method compares against
		// it.
		float lastSavedVersion = gm.lastSavedVersion;
		if (lastSavedVersion < 0.057f && b.allowAutoManageRecipes)
		{
			Debug.LogWarning("Setting automanage ON for legacy building " + b);
			b.isAutoManagingRecipes = true;
		}
		if (lastSavedVersion < 0.061f)
		{
			b.flagReassessAllRecipes = true;
		}
		if (lastSavedVersion < 0.063f && b.type == BuildingType.SteamPowerPlant)
		{
			b.DestroyAllActiveRecipes();
			b.selectDefaultRecipeDuringFinalize = true;
		}
		// This check is inclusive (<=), unlike its neighbours, so saves from exactly 0.064 are
		// included.
		if (lastSavedVersion <= 0.064f && b.type == BuildingType.Packager)
		{
			b.flagReassessAllRecipes = true;
		}
		if (lastSavedVersion < 0.108f && b.isMarket)
		{
			Debug.Log("Converting legacy market!");
			b.inventory.Clear();
			b.slotInventory.itemSlotList.itemSlots.Clear();
			b.LoadFixedItemSlots();
		}
		// A market from a save older than 0.108 passes both market blocks, so its inventory and
		// slots are cleared and reloaded twice.
		if (lastSavedVersion < 0.149f)
		{
			if (b.isMarket)
			{
				Debug.Log("Converting legacy market!");
				b.inventory.Clear();
				b.slotInventory.itemSlotList.itemSlots.Clear();
				b.LoadFixedItemSlots();
			}
			// The steam booster upgrade is added only to non-plant buildings that have steam links
			// and do not have the upgrade yet.
			if (b.steamPowerLinks.childEntities.Count > 0 && b.type != BuildingType.SteamPowerPlant && b.LevelOfUpgrade(RecipeType.UpgradeAddSteamBooster) == 0)
			{
				Debug.Log("Post-process " + b + " add Steam Booster");
				b.SetUpgrade(RecipeType.UpgradeAddSteamBooster, 1);
			}
		}
		if (lastSavedVersion < 0.149001f && (b.type == BuildingType.WaterPump || b.type == BuildingType.PowerGear))
		{
			b.selectDefaultRecipeDuringFinalize = true;
		}
		if (lastSavedVersion < 0.15f && b.type == BuildingType.Teleporter)
		{
			Debug.LogWarning("Flagging Mana Reactor to finalize default recipe");
			b.selectDefaultRecipeDuringFinalize = true;
		}
		if (lastSavedVersion < 0.15001f && b.type == BuildingType.Extractor)
		{
			foreach (RecipeInstance currentlyAssignedRecipe in b.currentlyAssignedRecipes)
			{
				// The outputs of an ExtractMana recipe are rebuilt from its inputs: each input
				// crystal yields its mana-power type at the same count, so 3 of a crystal become 3
				// of the matching power.
				if (currentlyAssignedRecipe.recipeTemplate.type == RecipeType.ExtractMana)
				{
					currentlyAssignedRecipe.outputs.Clear();
					foreach (ItemCount input in currentlyAssignedRecipe.inputs)
					{
						ItemType manaPowerType = Item.ManaPowerVersionOfCrystal(input.itemType);
						currentlyAssignedRecipe.outputs.Add(new ItemCount(manaPowerType, input.count));
					}
				}
			}
		}
		if (lastSavedVersion < 0.155f && b.type == BuildingType.RailStation)
		{
			// Every rail station slot gets capacity 200. A station with exactly 4 slots also gains
			// 4 storage slots of 200.
			foreach (ItemSlot itemSlot in b.slotInventory.itemSlotList.itemSlots)
			{
				itemSlot.itemCapacity = 200;
				itemSlot.rawCapacity = 200;
			}
			if (b.slotInventory.itemSlotList.itemSlots.Count == 4)
			{
				b.slotInventory.CreateStorageSlots(4, 200);
			}
		}
		// This is exact float equality, so it matches only saves stamped with precisely 0.145f.
		if (lastSavedVersion == 0.145f)
		{
			b.flagReassessAllRecipes = true;
		}
		// No version check: every Lodge is flagged for recipe reassessment on each load, and one
		// with no slots loads its fixed slots.
		if (b.type == BuildingType.Lodge)
		{
			b.flagReassessAllRecipes = true;
			if (b.slotInventory.itemSlotList.itemSlots.Count == 0)
			{
				Debug.Log("Loading inventory slots into legacy House");
				b.LoadFixedItemSlots();
			}
		}
		if (lastSavedVersion < 0.1752f)
		{
			b.flagConvertManaRecipes = true;
			if (b.type == BuildingType.Extractor)
			{
				b.SetActiveRecipe(RecipeType.ExtractMana, false);
				b.ReconfigureFixedItemSlots();
			}
			else if (b.type == BuildingType.Diffuser)
			{
				b.SetActiveRecipe(RecipeType.DiffuseManaPipeItem, false);
				b.ReconfigureFixedItemSlots();
			}
		}
		if (lastSavedVersion < 0.1722f && b.type == BuildingType.Diffuser)
		{
			b.ReconfigureFixedItemSlots();
		}
		// Applies only when campaignNum is 0, and unlocks locked elemental temples.
		if (lastSavedVersion < 0.1861f && gm.campaignNum == 0 && (b.type == BuildingType.FireTemple || b.type == BuildingType.WaterTemple || b.type == BuildingType.AirTemple || b.type == BuildingType.EarthTemple) && b.isLocked)
		{
			Debug.Log("Processing map: unlocking temple");
			b.isLocked = false;
		}
		if (lastSavedVersion < 0.1965f)
		{
			b.AddInventorySlotsForBoosters(null);
			// Recharger storage slots are re-typed as output slots after booster slots have been
			// added.
			if (b.type == BuildingType.Recharger)
			{
				foreach (ItemSlot itemSlot in b.slotInventory.itemSlotList.itemSlots)
				{
					if (itemSlot.baseSlotType == SlotType.Storage)
					{
						itemSlot.baseSlotType = SlotType.Output;
					}
				}
			}
		}
		if (lastSavedVersion < 0.1975f)
		{
			// Each booster that exists has its first matching storage slot re-typed as a booster
			// slot, and boosters that are null are skipped.
			RemoveStorageBooster(b, b.progressValueFireBooster);
			RemoveStorageBooster(b, b.progressValueWaterBooster);
			RemoveStorageBooster(b, b.progressValueEarthBooster);
			RemoveStorageBooster(b, b.progressValueAirBooster);
			RemoveStorageBooster(b, b.progressValueSteamBooster);
		}
		if (lastSavedVersion < 0.2005f && b is House house)
		{
			house.SetXpToMinForLevel();
		}
		if (lastSavedVersion < 0.2008f)
		{
			if (b.type == BuildingType.Crusher)
			{
				// Crusher outputs that match the crush-result filter are capped at 40, and every
				// Mine output slot is capped at 20.
				foreach (ItemSlot itemSlot in b.slotInventory.itemSlotList.itemSlots)
				{
					if (itemSlot.baseSlotType == SlotType.Output && Item.MatchesFilterCache(itemSlot.designatedItemType, ItemType.FilterCrushResult))
					{
						itemSlot.itemCapacity = 40;
						itemSlot.rawCapacity = 40;
					}
				}
			}
			else if (b.type == BuildingType.Mine)
			{
				foreach (ItemSlot itemSlot in b.slotInventory.itemSlotList.itemSlots)
				{
					if (itemSlot.baseSlotType == SlotType.Output)
					{
						itemSlot.itemCapacity = 20;
						itemSlot.rawCapacity = 20;
					}
				}
			}
		}
		if (lastSavedVersion < 2.201f)
		{
			b.AddInventorySlotsForBoosters(null);
		}
	}

	/// <summary>
	/// Fails when a block already occupies p, or when the nav node there is missing or unsuitable
	/// for fish. On success it creates a fully grown fish source and force-queues metadata, but the
	/// caller must still process the queue.
	/// </summary>
	private static bool TrySpawnFish(GridPos p)
	{
		BlockManager blockManager = BlockManager.Instance;
		if (blockManager.blocks.ContainsKey(p))
		{
			return false;
		}
		NavData node = NavManager.GetNode(in p);
		if (node != null && node.IsCompatibleWithFish())
		{
			blockManager.CreateFullyGrownItemSource(ItemType.Fish, p);
			blockManager.ForceQueueMetadata(p);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Fisheries with no linked fish get new fish: a single water position is tried directly. With
	/// more positions, each assigned worker gets up to 25 random picks and stops at its first
	/// success. For example, 3 workers and 10 positions give at most 3 fish from at most 75 tries.
	/// </summary>
	public static void PostProcessFisheryResources()
	{
		if (gm.lastSavedVersion < 2.002f)
		{
			bool spawnedFish = false;
			if (BuildingManager.TryGetBuildingsOfType(BuildingType.Fishery, out var buildings))
			{
				foreach (Building fishery in buildings)
				{
					if (fishery.linkedResources.Count(ItemType.Fish) != 0)
					{
						continue;
					}
					int workersAssigned = fishery.workersAssigned;
					// A null position set is skipped, and the count check below also skips
					// fisheries with zero positions.
					if (fishery.linkedWaterPositions == null)
					{
						continue;
					}
					if (fishery.linkedWaterPositions.Count == 1)
					{
						foreach (GridPos waterPosition in fishery.linkedWaterPositions)
						{
							if (TrySpawnFish(waterPosition))
							{
								spawnedFish = true;
								BlockManager.Instance.ForceQueueMetadata(fishery.block.Position);
							}
						}
					}
					else
					{
						if (fishery.linkedWaterPositions.Count <= 1)
						{
							continue;
						}
						for (int i = 0; i < workersAssigned; i++)
						{
							for (int attemptsLeft = 25; attemptsLeft > 0; attemptsLeft--)
							{
								// Unity's int Random.Range excludes its maximum, so the index
								// always stays within the set.
								int index = UnityEngine.Random.Range(0, fishery.linkedWaterPositions.Count);
								GridPos randomWaterPosition = fishery.linkedWaterPositions.ElementAt(index);
								if (TrySpawnFish(randomWaterPosition))
								{
									spawnedFish = true;
									BlockManager.Instance.ForceQueueMetadata(fishery.block.Position);
									break;
								}
							}
						}
					}
				}
			}
			// The queue is processed once, and only when at least one fish spawned.
			if (spawnedFish)
			{
				BlockManager.Instance.ProcessMetadataQueue();
			}
		}
	}

	/// <summary>
	/// Visits every building of every type, and processes the metadata queue once only if any
	/// grabber was created.
	/// </summary>
	public static void PostProcessBuildingAccess()
	{
		if (!(gm.lastSavedVersion < 0.207f))
		{
			return;
		}
		bool addedGrabber = false;
		foreach (KeyValuePair<BuildingType, HashSet<Building>> buildingTypeEntry in BuildingManager.Instance.buildings.dictionary)
		{
			foreach (Building building in buildingTypeEntry.Value)
			{
				if (PostProcessBuildingAccess(building))
				{
					addedGrabber = true;
				}
			}
		}
		if (addedGrabber)
		{
			BlockManager.Instance.ProcessMetadataQueue();
		}
	}

	/// <summary>
	/// Looks at output access points and access points with the zero AccessType. A grabber is
	/// placed where the access node is an auto-mover path that accepts input from the facing
	/// direction.
	/// </summary>
	private static bool PostProcessBuildingAccess(Building b)
	{
		bool addedGrabber = false;
		foreach (AccessPoint accessPoint in b.accessPoints)
		{
			if (accessPoint.accessType != AccessType.Out && accessPoint.accessType != 0)
			{
				continue;
			}
			NavData accessNode = accessPoint.accessNode;
			if (accessNode == null)
			{
				continue;
			}
			AgentPath pathStructure = accessNode.pathStructure;
			// The point is skipped when the zero-type point's node has no one-way direction, when
			// the one-way direction equals the facing direction, or when the path refuses input
			// from the facing direction.
			if (pathStructure == null || !accessNode.navPathType.IsAutoMoverNode() || (accessPoint.accessType == 0 && accessNode.specifiedOneWayDirection == MoveDir.None) || accessNode.specifiedOneWayDirection == (MoveDir)accessPoint.worldFacingDir || !pathStructure.AcceptsInputFrom((MoveDir)accessPoint.worldFacingDir))
			{
				continue;
			}
			Structure overlayStructure = accessNode.GetOverlayStructure();
			// A grabber is created only on a free overlay. It faces opposite to the access point,
			// and its position is added to modifiedPositionQueue.
			if (overlayStructure == null)
			{
				PathPlannerItem pathPlannerItem = new PathPlannerItem();
				pathPlannerItem.type = StructureType.Grabber;
				pathPlannerItem.position = accessNode.position;
				pathPlannerItem.facingDir = GridData.Inverse(accessPoint.worldFacingDir);
				pathPlannerItem.layerResult = StructureLayerResult.DefaultValid;
				PathPlannerItem cursorItem = pathPlannerItem;
				BlockManager.Instance.CreateStructureFromCursor(cursorItem);
				addedGrabber = true;
				BlockManager.Instance.modifiedPositionQueue.Add(cursorItem.position);
			}
		}
		return addedGrabber;
	}

	/// <summary>
	/// Converts at most one slot, the first storage slot designated for the booster's consumed
	/// item. A null booster does nothing.
	/// </summary>
	private static void RemoveStorageBooster(Building b, ProgressValueBooster booster)
	{
		if (booster == null)
		{
			return;
		}
		foreach (ItemSlot itemSlot in b.slotInventory.itemSlotList.itemSlots)
		{
			if (itemSlot.baseSlotType == SlotType.Storage && itemSlot.designatedItemType == booster.consumedItem)
			{
				itemSlot.baseSlotType = SlotType.Booster;
				break;
			}
		}
	}

	private static void AppendFilterToGrabbers(Building b)
	{
	}

	/// <summary>
	/// Only buildings with fixed slots are affected. Their slot inventory is cleared, including its
	/// items, and the fixed slots are loaded fresh.
	/// </summary>
	public static void TryReplaceInvalidRecipe(Building b)
	{
		if (b.areInventorySlotsFixed)
		{
			b.slotInventory.Clear();
			b.slotInventory.itemSlotList.itemSlots.Clear();
			b.LoadFixedItemSlots();
		}
	}

	/// <summary>
	/// Runs on raw BlockData before buildings and structures are created.
	/// </summary>
	public static void PreprocessBlocks(List<BlockData> blocks)
	{
		if (gm.lastSavedVersion < 0.1723f)
		{
			foreach (BlockData block in blocks)
			{
				// A positive upgradeLevel is turned into an upgrade list: Lodge → UpgradeHouse,
				// Base → UpgradeBase, Pasture → UpgradePasture, each at the same count. Other
				// building types end up with an empty list that replaces any existing one.
				if (block.building == null || block.building.upgradeLevel <= 0)
				{
					continue;
				}
				int upgradeLevel = block.building.upgradeLevel;
				Debug.Log("Preprocessing upgrade level " + upgradeLevel + " on " + block.building.type);
				block.building.upgradeList = new List<RecipeCount>();
				switch (block.building.type)
				{
				case BuildingType.Lodge:
					block.building.upgradeList.Add(new RecipeCount(RecipeType.UpgradeHouse, upgradeLevel));
					break;
				case BuildingType.Base:
					block.building.upgradeList.Add(new RecipeCount(RecipeType.UpgradeBase, upgradeLevel));
					break;
				case BuildingType.Pasture:
					block.building.upgradeList.Add(new RecipeCount(RecipeType.UpgradePasture, upgradeLevel));
					break;
				}
			}
		}
		if (gm.lastSavedVersion < 0.1966f)
		{
			foreach (BlockData block in blocks)
			{
				StructureData overlay = block.overlay;
				if (overlay == null || !overlay.structureType.IsPipeConnector())
				{
					continue;
				}
				// Only names defined in AccessType are parsed. The zero value counts as both In
				// and Out, so it sets both transfersInput and transfersOutput.
				if (overlay.TryGetString("accessType", out var accessTypeName) && accessTypeName != null && Enum.IsDefined(typeof(AccessType), accessTypeName))
				{
					AccessType accessType = (AccessType)Enum.Parse(typeof(AccessType), accessTypeName);
					if (accessType == AccessType.In || accessType == 0)
					{
						overlay.SetBool("transfersInput", true);
						if (overlay.structureType == StructureType.ManaConsumer || overlay.structureType == StructureType.SteamConnector)
						{
							overlay.SetBool("transfersBoost", true);
						}
					}
					if (accessType == AccessType.Out || accessType == 0)
					{
						overlay.SetBool("transfersOutput", true);
					}
					if (accessType == AccessType.PowerIn)
					{
						overlay.SetBool("transfersBoost", true);
					}
					// For saves older than 0.196, a non-overlay Out connector also has its facing
					// direction reversed.
					if (gm.lastSavedVersion < 0.196f && !block.cachedLoadPos.isOverlay && accessType == AccessType.Out)
					{
						overlay.facingDir = GridData.Inverse(overlay.facingDir);
					}
				}
				if (overlay.structureType == StructureType.SteamConnector && overlay.GetBool("transfersInput"))
				{
					overlay.SetBool("transfersInput", true);
					overlay.SetBool("transfersBoost", true);
				}
			}
		}
		if (gm.lastSavedVersion < 0.2002f)
		{
			foreach (BlockData block in blocks)
			{
				BuildingData building = block.building;
				if (building == null || building.type != BuildingType.Lodge)
				{
					continue;
				}
				// Finds the first UpgradeHouse entry on a Lodge, doubles its count with a cap of 9
				// (3 → 6, 5 → 10 → 9) and re-adds it at the end of the list.
				int houseUpgradeIndex = -1;
				int houseUpgradeCount = 0;
				if (building.upgradeList == null)
				{
					continue;
				}
				for (int i = 0; i < building.upgradeList.Count; i++)
				{
					RecipeCount recipeCount = building.upgradeList[i];
					if (recipeCount.recipeType == RecipeType.UpgradeHouse)
					{
						houseUpgradeCount = recipeCount.count;
						houseUpgradeIndex = i;
						break;
					}
				}
				if (houseUpgradeIndex >= 0)
				{
					int newHouseUpgradeCount = houseUpgradeCount * 2;
					if (newHouseUpgradeCount > 9)
					{
						newHouseUpgradeCount = 9;
					}
					building.upgradeList.RemoveAt(houseUpgradeIndex);
					building.upgradeList.Add(new RecipeCount(RecipeType.UpgradeHouse, newHouseUpgradeCount));
				}
			}
		}
		if (gm.lastSavedVersion < 0.2031f)
		{
			foreach (BlockData block in blocks)
			{
				if (block.overlay != null && block.overlay.structureType == StructureType.LogicGate)
				{
					LogicGateType gateType = LogicGateType.None;
					// When the property is missing, gateType stays None, so only gates stored as
					// Not are changed to inverters.
					block.overlay.TryGetEnumProperty<LogicGateType>("gateType", ref gateType);
					if (gateType == LogicGateType.Not)
					{
						Debug.Log("converting NOT boolean to Inverter");
						block.overlay.structureType = StructureType.LogicFunctionInverter;
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns true only when a recipe was added to the building. A stored recipeInstance is
	/// preferred. Otherwise legacyActiveRecipe is parsed, must be a potential recipe for the
	/// building, and is instantiated with a production state parsed from legacyProductionState
	/// (None when it is missing or unparseable).
	/// </summary>
	public static bool TryLoadLegacyRecipes(BuildingData data, Building b)
	{
		if (null != data.recipeInstance)
		{
			if (Crafting.PotentialRecipeTypesForBuilding(data.type).Contains(data.recipeInstance.type))
			{
				RecipeInstance recipeInstance = data.recipeInstance;
				if (recipeInstance.type == RecipeType.None)
				{
					return false;
				}
				if (!Crafting.recipeCache.ContainsKey(recipeInstance.type))
				{
					return false;
				}
				// An accepted instance is post-processed and always starts in the Producing state,
				// whatever state it was saved in.
				recipeInstance.PostProcessLoad();
				recipeInstance.productionState = ProductionState.Producing;
				b.currentlyAssignedRecipes.Add(recipeInstance);
				return true;
			}
			Debug.LogWarning("Tried to load non-valid recipeInstance on building " + data.type);
			return false;
		}
		if (data.legacyActiveRecipe != null)
		{
			if (Data.TryParse<RecipeType>(data.legacyActiveRecipe, out var legacyRecipeType))
			{
				if (Crafting.PotentialRecipeTypesForBuilding(data.type).Contains(legacyRecipeType))
				{
					Recipe recipe = Crafting.GetRecipe(legacyRecipeType);
					if (recipe == null)
					{
						Debug.LogError("Legacy recipe type not in Crafting recipe array:" + legacyRecipeType);
						return false;
					}
					if (data.legacyProductionState == null || !Data.TryParse(data.legacyProductionState, out ProductionState legacyState))
					{
						legacyState = ProductionState.None;
					}
					RecipeInstance recipeInstance = RecipeInstance.Create(recipe, 0f);
					if (null == recipeInstance)
					{
						Debug.LogError("Legacy recipe type not in Crafting recipe array:" + legacyRecipeType);
						return false;
					}
					recipeInstance.productionState = legacyState;
					b.currentlyAssignedRecipes.Add(recipeInstance);
					return true;
				}
				Debug.LogWarning("Tried to load non-valid recipeInstance on building " + data.type);
				return false;
			}
			Debug.LogWarning("Tried to load non-valid recipeInstance on building " + data.type);
			return false;
		}
		Debug.LogWarning("No legacy recipeInstance, or activeRecipe on building " + data.type + " " + data.targetID);
		return false;
	}

	/// <summary>
	/// A position is invalid below the terrain's minimum block Y, or anywhere off that exact Y for
	/// structures that require a terrain base. For example, with a minimum of 5, y 4 is always
	/// invalid and y 6 is invalid only for terrain-based types.
	/// </summary>
	public static bool IsInvalidPosition(StructureType t, GridPos p)
	{
		int minBlockYForGlobalCoord = TerrainManager.MinBlockYForGlobalCoord(p.x, p.z);
		if (p.y < minBlockYForGlobalCoord)
		{
			return true;
		}
		if (Data.GetStructureDefDefault(t).requiresTerrainBase && p.y != minBlockYForGlobalCoord)
		{
			return true;
		}
		return false;
	}

	public static void PreProcessBuildingData(BuildingData data)
	{
		// Each status property that is present becomes a boost count of 1 under the matching key.
		if (gm.lastSavedVersion < 2.001f)
		{
			if (data.HasProperty("StatusSteam"))
			{
				data.SetInt("steamBoosts", 1);
			}
			if (data.HasProperty("StatusFire"))
			{
				data.SetInt("fireBoosts", 1);
			}
			if (data.HasProperty("StatusWater"))
			{
				data.SetInt("waterBoosts", 1);
			}
			if (data.HasProperty("StatusEarth"))
			{
				data.SetInt("earthBoosts", 1);
			}
			if (data.HasProperty("StatusAir"))
			{
				data.SetInt("airBoosts", 1);
			}
		}
	}

	public static void PreProcessStructureData(StructureData data)
	{
		// These type conversions have no version check and run on every load. The elemental
		// filters become a generic Filter with the matching purified item, and the producer,
		// diffuser and elemental consumer types become ManaConsumer.
		if (data.structureType == StructureType.FireFilter)
		{
			data.structureType = StructureType.Filter;
			data.SetItem("itemFilter", ItemType.PurifiedFire);
		}
		else if (data.structureType == StructureType.WaterFilter)
		{
			data.structureType = StructureType.Filter;
			data.SetItem("itemFilter", ItemType.PurifiedWater);
		}
		else if (data.structureType == StructureType.AirFilter)
		{
			data.structureType = StructureType.Filter;
			data.SetItem("itemFilter", ItemType.PurifiedAir);
		}
		else if (data.structureType == StructureType.EarthFilter)
		{
			data.structureType = StructureType.Filter;
			data.SetItem("itemFilter", ItemType.PurifiedEarth);
		}
		else if (data.structureType == StructureType.NeutralManaFilter)
		{
			data.structureType = StructureType.Filter;
			data.SetItem("itemFilter", ItemType.PurifiedMana);
		}
		else if (data.structureType == StructureType.ManaProducer)
		{
			data.structureType = StructureType.ManaConsumer;
		}
		else if (data.structureType == StructureType.ManaDiffuser)
		{
			data.structureType = StructureType.ManaConsumer;
		}
		else if (data.structureType == StructureType.FireConsumer || data.structureType == StructureType.WaterConsumer || data.structureType == StructureType.AirConsumer || data.structureType == StructureType.EarthConsumer)
		{
			data.structureType = StructureType.ManaConsumer;
		}
		// This early return skips only the pipe-direction conversion below; the type conversions
		// above have already been applied.
		if (gm.lastSavedVersion >= 0.149f)
		{
			return;
		}
		// Rewrites the six direction keys: steam pipes map the value 1 to 3, and every other type
		// maps -1 to 2.
		if (data.structureType == StructureType.SteamPipe)
		{
			TryConvertPipeDir(data, "dir0", 1, 3);
			TryConvertPipeDir(data, "dir1", 1, 3);
			TryConvertPipeDir(data, "dir2", 1, 3);
			TryConvertPipeDir(data, "dir3", 1, 3);
			TryConvertPipeDir(data, "dir4", 1, 3);
			TryConvertPipeDir(data, "dir5", 1, 3);
		}
		else
		{
			TryConvertPipeDir(data, "dir0", -1, 2);
			TryConvertPipeDir(data, "dir1", -1, 2);
			TryConvertPipeDir(data, "dir2", -1, 2);
			TryConvertPipeDir(data, "dir3", -1, 2);
			TryConvertPipeDir(data, "dir4", -1, 2);
			TryConvertPipeDir(data, "dir5", -1, 2);
		}
	}

	private static void TryConvertPipeDir(StructureData data, string propertyKey, int seekValue, int assignValue)
	{
		// The key is changed only when it exists and holds exactly seekValue; any other value is
		// left alone.
		if (data.TryGetInt(propertyKey, out var value) && value == seekValue)
		{
			data.UpdateInt(propertyKey, assignValue);
		}
	}

	public static void InitPurchasedResearchFromInventory()
	{
		// Any research item with a positive count that is not yet purchased is added to
		// researchPurchased.
		foreach (KeyValuePair<ItemType, int> researchItem in gm.researchInventory.items)
		{
			if (researchItem.Value > 0 && !gm.researchPurchased.Contains(researchItem.Key))
			{
				gm.researchPurchased.Add(researchItem.Key);
			}
		}
	}

	/// <summary>
	/// Gets the version as a parameter rather than from gm. The School capacity step has no version
	/// check and sets knowledge-filter slots to 200 on every call.
	/// </summary>
	public static void UpdateFixedItemSlots(float lastSavedVersion)
	{
		foreach (KeyValuePair<BuildingType, HashSet<Building>> buildingTypeEntry in BuildingManager.Instance.buildings.dictionary)
		{
			foreach (Building building in buildingTypeEntry.Value)
			{
				if (lastSavedVersion < 0.052f && (building.type == BuildingType.Farm || building.type == BuildingType.Forester || building.type == BuildingType.Mine) && !Building.HasDynamicInventory(building.type))
				{
					building.ReconfigureFixedItemSlots();
				}
				if (lastSavedVersion < 0.055f && building.isMarket)
				{
					ReconfigureMarketSlots(building);
				}
				if (lastSavedVersion < 0.111f && (building.type == BuildingType.WaterShrine || building.type == BuildingType.FireShrine))
				{
					building.ReconfigureSlotsFromCurrentRecipes();
				}
				if (lastSavedVersion < 0.149f && building.type == BuildingType.SteamPowerPlant)
				{
					building.ReconfigureSlotsFromCurrentRecipes();
				}
				if (building.type != BuildingType.School)
				{
					continue;
				}
				foreach (ItemSlot itemSlot in building.slotInventory.itemSlotList.itemSlots)
				{
					if (itemSlot.designatedItemType == ItemType.FilterSchoolKnowledge)
					{
						itemSlot.rawCapacity = 200;
						itemSlot.itemCapacity = 200;
					}
				}
			}
		}
	}

	/// <summary>
	/// Snapshots the inventory as an item list, rebuilds the slots with reserved slots, then adds
	/// the snapshot back into the new layout.
	/// </summary>
	public static void ReconfigureMarketSlots(Building b)
	{
		ItemList itemList = b.inventory.ToItemList();
		b.slotInventory.Clear();
		b.slotInventory.itemSlotList.itemSlots.Clear();
		b.AddReservedSlots();
		b.inventory.TryAddList(itemList);
	}

	public static void InitCompletedResearchFromInventory()
	{
		List<ItemCount> freshItemCountList = GameUtility.GetFreshItemCountList();
		foreach (ItemCount itemCount in gm.researchInventory.LoadedItemCountList(freshItemCountList))
		{
			int maxCount = Research.MaxCountForResearchType(itemCount.itemType);
			// Reaching Star ends the loop, so entries listed after it are not processed.
			if (itemCount.itemType == ItemType.Star)
			{
				break;
			}
			if (itemCount.itemType == ItemType.KnowledgeLogicIntermediate || itemCount.itemType == ItemType.KnowledgeMedicine || itemCount.itemType == ItemType.KnowledgeMetalwork)
			{
				// These three knowledge types use the old threshold of 50 instead of their current
				// maximum.
				SetRetroCompletedIfAboveThreshold(itemCount, 50);
				continue;
			}
			if (itemCount.count == maxCount)
			{
				Research.SetCompleted(itemCount.itemType);
				continue;
			}
			// A count above the maximum is trimmed to the maximum minus 1 and not marked complete.
			// For example, a max of 10 and a count of 12 leaves 9, while a count of exactly 10 is
			// completed.
			if (itemCount.count >= maxCount)
			{
				int count = maxCount - 1;
				gm.researchInventory.RemoveAll(itemCount.itemType);
				gm.researchInventory.AddItem(itemCount.itemType, count);
			}
		}
	}

	public static void SetRetroCompletedIfAboveThreshold(ItemCount current, int oldResearchMax)
	{
		// Adds the item only when the count reaches the threshold and the item is not already
		// marked complete.
		if (current.count >= oldResearchMax && !gm.researchCompleted.Contains(current.itemType))
		{
			gm.researchCompleted.AddItem(current.itemType);
		}
	}

	/// <summary>
	/// Applies the conversion below to the recipe template for each of the five power types.
	/// </summary>
	public static void ConvertManaPowerToPhysical(Recipe rec)
	{
		ConvertManaPowerToPhysical(rec, ItemType.UtilityManaPower);
		ConvertManaPowerToPhysical(rec, ItemType.UtilityElementalFirePower);
		ConvertManaPowerToPhysical(rec, ItemType.UtilityElementalAirPower);
		ConvertManaPowerToPhysical(rec, ItemType.UtilityElementalWaterPower);
		ConvertManaPowerToPhysical(rec, ItemType.UtilityElementalEarthPower);
	}

	public static void ConvertManaPowerToPhysical(Recipe rec, ItemType powerType)
	{
		// Every unit of power becomes a crystal input plus a depleted output. For example, 2
		// UtilityManaPower inputs become 2 of its crystal type in, and 2 of that crystal's
		// depleted type out.
		int powerCount = rec.inputs.Count(powerType);
		if (powerCount > 0)
		{
			ItemType crystalType = Item.CrystalVersionOfManaPower(powerType);
			ItemType depletedType = Item.DepletedVersion(crystalType);
			rec.inputs.RemoveAll(powerType);
			rec.inputs.AddItem(crystalType, powerCount);
			rec.outputs.AddItem(depletedType, powerCount);
		}
	}

	/// <summary>
	/// Converts each assigned recipe and recomputes combined inputs, outputs and slots only if any
	/// recipe changed. The filter step below does not depend on that.
	/// </summary>
	public static void ConvertManaRecipes(Building b)
	{
		bool convertedAny = false;
		foreach (RecipeInstance currentlyAssignedRecipe in b.currentlyAssignedRecipes)
		{
			if (TryConvertManaPowerToPhysical(currentlyAssignedRecipe))
			{
				convertedAny = true;
			}
		}
		if (convertedAny)
		{
			b.CalcCombinedInputsAndOutputs();
			b.ReconfigureSlotsFromCurrentRecipes();
		}
		// Where the building excludes crystals from its outputs by default, empty grabber filters
		// and the empty filters of output-only connectors are set to exclude depleted elements.
		if (b.DefaultOutputsToExcludeCrystals())
		{
			foreach (Grabber grabber in b.grabberOutputs.childEntities)
			{
				if (grabber.itemFilter.IsEmpty)
				{
					grabber.itemFilter.AssignFilterSetting(ItemType.FilterDepletedElement, FilterLogicSetting.Exclude);
				}
			}
			foreach (PipeTransmitterStructure connector in b.omniConnectorLinks.childEntities)
			{
				if (connector.IsOutputOnly() && connector.itemFilter != null && connector.itemFilter.IsEmpty)
				{
					connector.itemFilter.AssignFilterSetting(ItemType.FilterDepletedElement, FilterLogicSetting.Exclude);
				}
			}
		}
	}

	public static bool TryConvertManaPowerToPhysical(RecipeInstance rec)
	{
		bool converted = false;
		// Non-short-circuit | evaluates every operand, so all five power types are tried even
		// after one has converted.
		return converted | TryConvertManaPowerToPhysical(rec, ItemType.UtilityManaPower) | TryConvertManaPowerToPhysical(rec, ItemType.UtilityElementalFirePower) | TryConvertManaPowerToPhysical(rec, ItemType.UtilityElementalWaterPower) | TryConvertManaPowerToPhysical(rec, ItemType.UtilityElementalAirPower) | TryConvertManaPowerToPhysical(rec, ItemType.UtilityElementalEarthPower);
	}

	public static bool TryConvertManaPowerToPhysical(RecipeInstance rec, ItemType powerType)
	{
		// Converts only the first matching input. Returning right after the Remove and Add means
		// the loop never continues over the changed collection.
		foreach (ItemCount input in rec.inputs)
		{
			if (input.itemType == powerType)
			{
				ItemType crystalType = Item.CrystalVersionOfManaPower(powerType);
				ItemType depletedType = Item.DepletedVersion(crystalType);
				rec.inputs.Remove(input);
				rec.inputs.Add(new ItemCount(crystalType, input.count));
				rec.outputs.Add(new ItemCount(depletedType, input.count));
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A building counts as a legacy recharger when its recipes take the depleted-element filter as
	/// an input.
	/// </summary>
	public static bool IsLegacyRecharger(Building b)
	{
		return b.IsRecipeInput(ItemType.FilterDepletedElement);
	}

	public static void PostProcessTerrainDetails()
	{
		if (!(gm.lastSavedVersion < 0.1811f))
		{
			return;
		}
		// Unpurchased terrain recalculates its procedural grass, and all terrain gets its biome
		// default applied to the baseline texture array.
		foreach (KeyValuePair<Coord, TerrainContainer> terrainEntry in TerrainManager.Instance.terrainDictionary)
		{
			TerrainContainer terrain = terrainEntry.Value;
			if (!terrain.isPurchased)
			{
				terrain.CalculateProceduralGrass();
			}
			terrain.ApplyBiomeDefaultToBaselineTextureArray();
		}
	}

	public static void PostProcessInventoryHotbar(List<ItemType> inventoryHotbarItems)
	{
		// The size is checked once before the nine additions, so a list of 25 can grow past 26.
		// Currencies reported as impossible are skipped.
		if (!(gm.lastSavedVersion >= 0.1921f) && inventoryHotbarItems.Count < 26)
		{
			TryAddHotbarItem(ItemType.ResearchPointsGeneral, inventoryHotbarItems);
			TryAddHotbarItem(ItemType.ResearchPointsIndustry, inventoryHotbarItems);
			TryAddHotbarItem(ItemType.ResearchPointsNature, inventoryHotbarItems);
			TryAddHotbarItem(ItemType.ResearchPointsMagic, inventoryHotbarItems);
			TryAddHotbarItem(ItemType.ResearchPointsFire, inventoryHotbarItems);
			TryAddHotbarItem(ItemType.ResearchPointsWater, inventoryHotbarItems);
			TryAddHotbarItem(ItemType.ResearchPointsEarth, inventoryHotbarItems);
			TryAddHotbarItem(ItemType.ResearchPointsAir, inventoryHotbarItems);
			TryAddHotbarItem(ItemType.Star, inventoryHotbarItems);
		}
	}

	private static void TryAddHotbarItem(ItemType t, List<ItemType> inventoryHotbarItems)
	{
		if (!UnlockManager.IsImpossibleCurrency(t))
		{
			inventoryHotbarItems.Add(t);
		}
	}

	/// <summary>
	/// Non-fish item sources are removed when they are grown but empty, or not yet grown on terrain
	/// that is incompatible with their item. Grown sources that still hold items are kept.
	/// </summary>
	public static void PostProcessRestoredBlocks()
	{
		List<ItemSource> sourcesToRemove = new List<ItemSource>();
		foreach (KeyValuePair<GridPos, Block> blockEntry in BlockManager.Instance.blocks)
		{
			Block block = blockEntry.Value;
			if (block.itemSource != null && block.itemSource.item != ItemType.Fish)
			{
				if (block.itemSource.IsGrown())
				{
					if (block.itemSource.isEmpty)
					{
						sourcesToRemove.Add(block.itemSource);
					}
				}
				else if (!Item.IsTerrainCompatibile(TerrainManager.DerivedResourceTerrainForLocalCoord(blockEntry.Key.x, blockEntry.Key.z), block.itemSource.item))
				{
					sourcesToRemove.Add(block.itemSource);
				}
			}
		}
		// Removal runs after the scan, over the collected list, which is then cleared.
		foreach (ItemSource itemSource in sourcesToRemove)
		{
			itemSource.RemoveFromGame(true);
		}
		sourcesToRemove.Clear();
	}

	public static void PostProcessLogicBlocks()
	{
	}

	public static void PostProcessVictoryConditions(VictoryConditions v)
	{
	}
}
