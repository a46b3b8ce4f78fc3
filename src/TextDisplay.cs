/*
 * Turns game enums, entity ids, recipes and numbers into display strings for the interface. Most
 * labels are built as a prefix plus an enum name, such as "CursorTool" + tool, and passed to Text.
 * Text looks the key up in the current language, then in English wrapped in asterisks, then in the
 * built-in English table of NonLocalizedText, and finally returns the key itself. Entity names for
 * buildings, items, structures, recipes and natural resources come from
 * GameManager.Instance.ruleSet.DerivedNameForEntity. The Default… methods build the key-based
 * labels directly, and DefaultLabelForBuilding caches its result. Numbers are shortened with
 * thousand, million and billion suffixes and memoised in static dictionaries. Init must run before
 * the dictionaries it creates and the shared _stringBuilder are used, and ClearLocalizationCache
 * empties every cache so the next calls rebuild their text.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Static helper with process-wide state: five caches and two StringBuilders that every caller
/// shares, with no locking anywhere in the class.
/// </summary>
public class TextDisplay
{
	/// <summary>
	/// Creates the caches that have no field initialiser and the shared builder, so it must run
	/// before any method that reads _stringBuilder, ItemLookupKeys, CachedFormattedStrings or
	/// CachedBuildingLabels. CachedFormattedInts and CachedFormattedFloats exist from class load,
	/// so LocalizedNumber's cache lookups work without Init. The large-number path of
	/// GenerateLocalizedNumber still writes into _stringBuilder.
	/// </summary>
	public static void Init()
	{
		TextDisplay._stringBuilder = new StringBuilder();
		// Sized for about 500 items and 1000 formatted counts up front, so the first frames do not
		// grow the tables. Items and buildings use custom equality comparers rather than the
		// default enum comparer.
		TextDisplay.ItemLookupKeys = new Dictionary<ItemType, string>(500, GameUtility.SharedEqualityComparer);
		TextDisplay.CachedFormattedStrings = new Dictionary<int, string>(1000);
		TextDisplay.CachedBuildingLabels = new Dictionary<BuildingType, string>(50, new BuildingEqualityComparer());
		// Warms the compressed-number path for counts 0 through 99.
		for (int count = 0; count < 100; count++)
		{
			TextDisplay.GetCompressedStringFromCache(count);
		}
	}

	/// <summary>
	/// Hands out the same _stringBuilder that GenerateLocalizedNumber,
	/// GetCompressedStringFromCache, FormattedKeyValue(string, string) and SetFractionalIntWide
	/// clear and write. A caller must read its contents before calling any of those, or the text is
	/// lost.
	/// </summary>
	public static StringBuilder ReusableStringBuilder()
	{
		TextDisplay._stringBuilder.Clear();
		return TextDisplay._stringBuilder;
	}

	/// <summary>
	/// Tab labels are mostly single keys. Logic connection tabs join two localized words with a
	/// bare colon, for example "LogicConnections" text + ":" + "Inbound" text. AddRailCars and any
	/// unlisted tab give null, so callers must handle a missing label.
	/// </summary>
	public static string LabelForTabType(ActionTabType tabType)
	{
		switch (tabType)
		{
		case ActionTabType.Inventory:
			return TextDisplay.Text("Inventory");
		case ActionTabType.Production:
			return TextDisplay.Text("Production");
		case ActionTabType.Recipes:
			return TextDisplay.Text("GuideCategoryRecipes");
		case ActionTabType.Research:
			return TextDisplay.Text("Research");
		case ActionTabType.Status:
			return TextDisplay.Text("Status");
		case ActionTabType.Tasks:
			return TextDisplay.Text("Tasks");
		case ActionTabType.Upgrades:
			return TextDisplay.Text("SpeedModifierUpgrades");
		case ActionTabType.LogicConnectionsInbound:
			return TextDisplay.Text("LogicConnections") + ":" + TextDisplay.Text("Inbound");
		case ActionTabType.LogicConnectionsOutbound:
			return TextDisplay.Text("LogicConnections") + ":" + TextDisplay.Text("Outbound");
		case ActionTabType.LinkedResources:
			return TextDisplay.Text("LinkedTo");
		case ActionTabType.Delete:
			return TextDisplay.Text("Delete");
		case ActionTabType.AddRailCars:
			return null;
		case ActionTabType.WaterIntake:
			// The water intake tab shows the item's rule-set name rather than a fixed key, so a
			// renamed water item renames the tab too.
			return TextDisplay.LabelForItem(ItemType.Water);
		case ActionTabType.MarketHappiness:
			return TextDisplay.Text("Happiness");
		case ActionTabType.MarketConsumption:
			return TextDisplay.Text("PlayerActionModeGoodsSupply");
		case ActionTabType.HouseHappiness:
			return TextDisplay.Text("Happiness");
		case ActionTabType.OmniConstruction:
			return TextDisplay.Text("ConstructionProgress");
		case ActionTabType.OmniOfferings:
			return TextDisplay.Text("OmniTempleOfferingsMade");
		case ActionTabType.Misc:
			return TextDisplay.Text("MenuMisc");
		case ActionTabType.ControlsKeyboard:
			return TextDisplay.Text("ControlSchemeKeyboardMouse");
		case ActionTabType.ControlsGamepad:
			return TextDisplay.Text("ControlSchemeController");
		default:
			return null;
		}
	}

	/// <summary>
	/// Names come from the active rule set, so a custom rule set can rename any entity shown
	/// through this path.
	/// </summary>
	public static string LabelForEntity(EntityId entityId)
	{
		return GameManager.Instance.ruleSet.DerivedNameForEntity(entityId);
	}

	/// <summary>
	/// Dispatches on the runtime type of a boxed value, testing types in the order written, and
	/// returns the first match's label. Null gives an empty string. A plain string is treated as a
	/// localization key, not as display text. Recipe, ResourceConfig, RuleSet, StartConditions and
	/// VictoryConditions are class types matched with "as". The listed enums and EntityId use "is"
	/// plus unboxing.
	/// </summary>
	public static string GetLabel(object obj)
	{
		if (obj == null)
		{
			return string.Empty;
		}
		if (obj is EntityId)
		{
			return TextDisplay.LabelForEntity((EntityId)obj);
		}
		if (obj is StructureType)
		{
			return TextDisplay.LabelForStructureType((StructureType)obj);
		}
		if (obj is PlayerActionMode)
		{
			return TextDisplay.LabelForPlayerActionMode((PlayerActionMode)obj);
		}
		if (obj is BuildingType)
		{
			return TextDisplay.LabelForBuilding((BuildingType)obj);
		}
		if (obj is MathOperator)
		{
			return TextDisplay.LabelForMathOperator((MathOperator)obj);
		}
		if (obj is ItemType)
		{
			return TextDisplay.LabelForItem((ItemType)obj);
		}
		Recipe recipe;
		if ((recipe = (obj as Recipe)) != null)
		{
			return TextDisplay.LabelForRecipe(recipe);
		}
		if (obj is RecipeType)
		{
			return TextDisplay.LabelForRecipeType((RecipeType)obj);
		}
		if (obj is FarmingAction)
		{
			return TextDisplay.LabelForFarmingAction((FarmingAction)obj);
		}
		if (obj is BuildCategoryType)
		{
			return TextDisplay.LabelForBuildCategoryType((BuildCategoryType)obj);
		}
		ResourceConfig resourceConfig;
		if ((resourceConfig = (obj as ResourceConfig)) != null)
		{
			return TextDisplay.Text(resourceConfig.localizationKey);
		}
		string key;
		if ((key = (obj as string)) != null)
		{
			return TextDisplay.Text(key);
		}
		RuleSet ruleSet;
		if ((ruleSet = (obj as RuleSet)) != null)
		{
			return TextDisplay.Text(ruleSet.localizationKey);
		}
		StartConditions startConditions;
		if ((startConditions = (obj as StartConditions)) != null)
		{
			return TextDisplay.Text(startConditions.localizationKey);
		}
		VictoryConditions victoryConditions;
		if ((victoryConditions = (obj as VictoryConditions)) != null)
		{
			return TextDisplay.Text(victoryConditions.localizationKey);
		}
		if (obj is EntityAlertType)
		{
			return TextDisplay.LabelForEntityAlert((EntityAlertType)obj);
		}
		if (obj is TownSpecialty)
		{
			return TextDisplay.LabelForTownSpecialty((TownSpecialty)obj);
		}
		if (obj is ConnectorOverflowBehavior)
		{
			return TextDisplay.LabelForConnectorOverflow((ConnectorOverflowBehavior)obj);
		}
		if (obj is CraftResult)
		{
			return TextDisplay.LabelForCraftError((CraftResult)obj);
		}
		if (!(obj is TerrainGenPattern))
		{
			// Fallback for any unlisted type: the key is GetType().ToString() plus the value's
			// ToString(). For an enum declared in the global namespace, a value Foo of type Bar
			// gives the key "BarFoo". A namespaced type would include its namespace in the key.
			return TextDisplay.Text(obj.GetType().ToString() + obj.ToString());
		}
		return TextDisplay.LabelForTerrainPattern((TerrainGenPattern)obj);
	}

	/// <summary>
	/// Only the two item-moving actions have labels; every other action gives an empty string
	/// rather than null.
	/// </summary>
	public static string LabelForTargetAction(TargetAction action)
	{
		switch (action)
		{
		case TargetAction.PickUpOutputs:
			return TextDisplay.Text("BehaviorTypePickUpItem");
		case TargetAction.DropOffHeldItems:
			return TextDisplay.Text("BehaviorTypeDropOffItem");
		default:
			return string.Empty;
		}
	}

	public static string LabelForBehaviorModifier(BehaviorModifier t)
	{
		switch (t)
		{
		case BehaviorModifier.None:
			return TextDisplay.Text("None");
		case BehaviorModifier.HoldUntilEmpty:
			return TextDisplay.Text("HoldUntilEmpty");
		case BehaviorModifier.HoldUntilFull:
			return TextDisplay.Text("HoldUntilFull");
		default:
			// An unlisted modifier shows its raw enum name, which is not localized.
			return t.ToString();
		}
	}

	/// <summary>
	/// Fish, Water and Storage borrow item or slot labels, so they follow rule-set renames. Other
	/// attributes use the "DataOverlayAttribute" prefix.
	/// </summary>
	public static string LabelForAttribute(DataOverlayAttribute t)
	{
		switch (t)
		{
		case DataOverlayAttribute.Fish:
			return TextDisplay.LabelForItem(ItemType.Fish);
		case DataOverlayAttribute.Water:
			return TextDisplay.LabelForItem(ItemType.Water);
		case DataOverlayAttribute.HouseHappiness:
			return TextDisplay.Text("Happiness");
		case DataOverlayAttribute.Storage:
			return TextDisplay.LabelForSlotType(SlotType.Storage);
		default:
			return TextDisplay.Text("DataOverlayAttribute" + t.ToString());
		}
	}

	/// <summary>
	/// The four plain terrain patterns reuse the terrain type labels. Beach, Mountains and
	/// TropicalShore spell out the same "TerrainGenPattern" + name key that the default branch
	/// would build.
	/// </summary>
	public static string LabelForTerrainPattern(TerrainGenPattern t)
	{
		switch (t)
		{
		case TerrainGenPattern.Grass:
			return TextDisplay.LabelForTerrainType(TerrainType.Grass);
		case TerrainGenPattern.Rock:
			return TextDisplay.LabelForTerrainType(TerrainType.Rock);
		case TerrainGenPattern.DarkGrass:
			return TextDisplay.LabelForTerrainType(TerrainType.DarkGrass);
		case TerrainGenPattern.Sand:
			return TextDisplay.LabelForTerrainType(TerrainType.Sand);
		case TerrainGenPattern.None:
			return TextDisplay.Text("None");
		case TerrainGenPattern.Beach:
			return TextDisplay.Text("TerrainGenPatternBeach");
		case TerrainGenPattern.Mountains:
			return TextDisplay.Text("TerrainGenPatternMountains");
		case TerrainGenPattern.TropicalShore:
			return TextDisplay.Text("TerrainGenPatternTropicalShore");
		default:
			return TextDisplay.Text("TerrainGenPattern" + t.ToString());
		}
	}

	public static string LabelForTerrainType(TerrainType t)
	{
		return TextDisplay.Text("TerrainType" + t.ToString());
	}

	/// <summary>
	/// Returns a key, not display text, so a caller can keep the key and localize later.
	/// LabelForOutputFunction is the localizing wrapper. OnValueProcessed shares the generic
	/// output-slot key.
	/// </summary>
	public static string LocalizationKeyForOutputFunction(LogicOutputFunction functionType)
	{
		switch (functionType)
		{
		case LogicOutputFunction.None:
			return "None";
		case LogicOutputFunction.OnValueProcessed:
			return "SlotTypeOutput";
		case LogicOutputFunction.OnAgentEntered:
			return "AgentTriggerTypeOnAgentEntered";
		case LogicOutputFunction.OnAgentLeft:
			return "AgentTriggerTypeOnAgentLeft";
		default:
			return "LogicOutputFunction" + functionType.ToString();
		}
	}

	public static string LabelForOutputFunction(LogicOutputFunction functionType)
	{
		return TextDisplay.Text(TextDisplay.LocalizationKeyForOutputFunction(functionType));
	}

	public static string LabelForLogicMessage(LogicMessageType messageType)
	{
		switch (messageType)
		{
		case LogicMessageType.StopTimer:
			return TextDisplay.Text("StopTimer");
		case LogicMessageType.SetLoopValue:
			return TextDisplay.Text("SetLoopValue");
		case LogicMessageType.SetRepeat:
			return TextDisplay.Text("SetRepeat");
		case LogicMessageType.Reset:
			return TextDisplay.Text("Reset");
		case LogicMessageType.None:
			return TextDisplay.Text("None");
		default:
			return TextDisplay.Text("LogicMessageType" + messageType.ToString());
		}
	}

	/// <summary>
	/// Four tutorial steps borrow existing action labels. The rest use KeyTutorialState, which
	/// holds "TutorialState", plus the step name.
	/// </summary>
	public static string HeaderLabelForTutorialState(TutorialState t)
	{
		switch (t)
		{
		case TutorialState.OpenVictoryConditions:
			return TextDisplay.LabelForPlayerActionMode(PlayerActionMode.VictoryConditions);
		case TutorialState.OpenResearchPanel:
			return TextDisplay.LabelForPlayerActionMode(PlayerActionMode.Research);
		case TutorialState.MoveCamera:
			return TextDisplay.Text("PlayerActionCameraMove");
		case TutorialState.PauseGame:
			return TextDisplay.Text("PlayerActionTogglePause");
		default:
			return TextDisplay.Text(TextDisplay.KeyTutorialState + t.ToString());
		}
	}

	/// <summary>
	/// Despite the name, returns the localized text for the key built from type name plus value,
	/// not the key itself. Passing null throws, because GetType is called on it.
	/// </summary>
	public static string GetLocalizationKey(object obj)
	{
		return TextDisplay.Text(obj.GetType() + obj.ToString());
	}

	/// <summary>
	/// Whole numbers between -10000 and 10000 go to the int overload. For example 42.0f becomes 42,
	/// which NearlyEquals 42.0, so it is formatted as an int with compression on regardless of the
	/// flag. Convert.ToInt32 rounds halves to even, so 2.5f becomes 2, fails the NearlyEquals test
	/// and stays on the float path.
	/// </summary>
	public static string LocalizedNumber(float value, bool compressed = true)
	{
		if (value < 10000f && value > -10000f)
		{
			int rounded = Convert.ToInt32(value);
			if (GameUtility.NearlyEquals((double)rounded, (double)value))
			{
				return TextDisplay.LocalizedNumber(rounded, true);
			}
		}
		// With compression the cache key is the value cut to 4 significant digits below 10000 in
		// magnitude, else 3. Every value that cuts to the same key shares one cached string.
		// Without compression the raw value is the key, so each distinct float gets its own entry.
		double cacheKey = (double)value;
		if (compressed)
		{
			int significantDigits = 3;
			if (value < 10000f && value > -10000f)
			{
				significantDigits = 4;
			}
			cacheKey = GameUtility.TruncateToSignificantDigits(value, significantDigits);
		}
		string formatted;
		if (TextDisplay.CachedFormattedFloats.TryGetValue(cacheKey, out formatted))
		{
			return formatted;
		}
		// Formats the key, not the original value, so the shown digits are the truncated ones. The
		// result is cached for both settings of the flag; the flag only changes how precise the
		// key is.
		formatted = TextDisplay.GenerateLocalizedNumber(cacheKey);
		TextDisplay.CachedFormattedFloats[cacheKey] = formatted;
		return formatted;
	}

	/// <summary>
	/// Magnitudes under 10000, or any value with compression off, use the exact value as the key.
	/// Larger compressed values use a key cut to 3 significant digits, so for example 123456 and
	/// 123499 land on the same key.
	/// </summary>
	public static string LocalizedNumber(int value, bool compressed = true)
	{
		double cacheKey;
		if ((value > -10000 && value < 10000) || !compressed)
		{
			cacheKey = (double)value;
		}
		else
		{
			cacheKey = GameUtility.TruncateToSignificantDigits((double)value, 3);
		}
		string formatted;
		// The cache is read and written only when compressed. Uncompressed output is rebuilt on
		// every call with the localization culture's full digits and never stored.
		if (compressed && TextDisplay.CachedFormattedInts.TryGetValue(cacheKey, out formatted))
		{
			return formatted;
		}
		if (compressed)
		{
			// Formats the original value but stores it under the truncated key, so the first value
			// formatted for a key decides the string later values with that key get back.
			formatted = TextDisplay.GenerateLocalizedNumber(value);
		}
		else
		{
			if (LocalizationManager.Instance != null)
			{
				return value.ToString(LocalizationManager.Instance.cultureInfo);
			}
			return string.Format("{0:0}", value);
		}
		TextDisplay.CachedFormattedInts[cacheKey] = formatted;
		return formatted;
	}

	/// <summary>
	/// Magnitudes below 10000 print every digit. For example 4321 becomes "4321" in the
	/// localization culture, or through the current culture when no LocalizationManager instance
	/// exists yet. Larger values take the suffix path of the double overload.
	/// </summary>
	private static string GenerateLocalizedNumber(int value)
	{
		if (value > -10000 && value < 10000)
		{
			if (LocalizationManager.Instance != null)
			{
				return value.ToString(LocalizationManager.Instance.cultureInfo);
			}
			return string.Format("{0:0}", value);
		}
		else
		{
			double doubleValue = (double)value;
			return TextDisplay.GenerateLocalizedNumber(doubleValue);
		}
	}

	/// <summary>
	/// Picks precision by magnitude. 0.456 gives "0.46", 7.25 gives one decimal, and 10 through
	/// 9999.x give whole numbers. These branches use string.Format with no provider, so they follow
	/// the current thread culture, not LocalizationManager's culture.
	/// </summary>
	private static string GenerateLocalizedNumber(double value)
	{
		double absValue = Math.Abs(value);
		if (absValue < 1.0)
		{
			return string.Format("{0:0.00}", value);
		}
		if (absValue < 10.0)
		{
			return string.Format("{0:0.0}", value);
		}
		if (absValue < 100.0)
		{
			return string.Format("{0:0}", value);
		}
		if (absValue < 1000.0)
		{
			return string.Format("{0:0}", value);
		}
		if (absValue < 10000.0)
		{
			return string.Format("{0:0}", value);
		}
		// From here the magnitude is at least 10000, so the exponent is at least 4. The value is
		// cut to three significant digits, then divided by the largest power of 1000 not above it.
		// For example 123456 has exponent 5: step 1000 makes 123000, the divisor 10^3 gives 123,
		// and suffix group 1 is thousands.
		int exponent = Mathf.FloorToInt(GameUtility.AsFloat(Math.Log10(absValue)));
		if (exponent < 3)
		{
			return string.Format("{0:0}", value);
		}
		// A second example: 1234567 has exponent 6, step 10^4 gives 1230000, the divisor 10^6
		// gives 1.23, and group 2 selects the millions suffix, printed through g3 as 1.23 plus the
		// suffix.
		double step = Math.Pow(10.0, (double)(exponent - 2));
		double truncated = Math.Floor(absValue / step) * step;
		double suffixDivisor = Math.Pow(10.0, (double)(exponent / 3 * 3));
		double scaled = truncated / suffixDivisor;
		// Exponents 12 and above give group 4 or more, which has no suffix. Those values fall
		// through to the g2 general format, for example 1.2E+12.
		string suffix = TextDisplay.SuffixForNumTripleZeros(Mathf.FloorToInt((float)(exponent / 3)));
		TextDisplay._stringBuilder.Clear();
		if (suffix != null)
		{
			// The sign is written by hand because scaled is built from the absolute value.
			if (value < 0.0)
			{
				// Unlike the smaller branches, these lines read
				// LocalizationManager.Instance.cultureInfo without a null check.
				TextDisplay._stringBuilder.AppendFormat(LocalizationManager.Instance.cultureInfo, "-{0:g3}{1}", scaled, suffix);
				return TextDisplay._stringBuilder.ToString();
			}
			TextDisplay._stringBuilder.AppendFormat(LocalizationManager.Instance.cultureInfo, "{0:g3}{1}", scaled, suffix);
			return TextDisplay._stringBuilder.ToString();
		}
		return string.Format("{0:g2}", value);
	}

	/// <summary>
	/// Maps 1, 2 and 3 groups of three zeros to the thousand, million and billion suffix text.
	/// Every other count gives null, which sends the caller to its scientific fallback.
	/// </summary>
	private static string SuffixForNumTripleZeros(int n)
	{
		if (n == 1)
		{
			return TextDisplay.Text("FormattedNumberThousands");
		}
		if (n == 2)
		{
			return TextDisplay.Text("FormattedNumberMillions");
		}
		if (n != 3)
		{
			return null;
		}
		return TextDisplay.Text("FormattedNumberBillions");
	}

	/// <summary>
	/// Builds building label, a space, then the level text. For example a building named "Mill" at
	/// level 3 becomes "Mill " plus FormattedLevelAbbreviation's text for 3.
	/// </summary>
	public static string LeveledBuildingLabel(BuildingType buildingType, int level)
	{
		return TextDisplay.FormattedLevelAbbreviation(TextDisplay.LabelForBuilding(buildingType), level);
	}

	/// <summary>
	/// None shares the generic "None" text. Every other setting uses the "FilterLogicSetting"
	/// prefix.
	/// </summary>
	public static string LabelForFilterLogicSetting(FilterLogicSetting setting)
	{
		if (setting == FilterLogicSetting.None)
		{
			return TextDisplay.Text("None");
		}
		return TextDisplay.Text("FilterLogicSetting" + setting.ToString());
	}

	public static string LabelForFilterPackageSetting(FilterPackageSetting setting)
	{
		return TextDisplay.Text("FilterPackageSetting" + setting.ToString());
	}

	/// <summary>
	/// Maps create-game settings to labels, mostly by reusing labels that already exist for items,
	/// buildings, guide categories and build categories, so renames there flow through. Unlisted
	/// properties use "CreateGameProperty" + name.
	/// </summary>
	public static string GetLabelForCreateGameProperty(CreateGameProperty createGameProperty)
	{
		switch (createGameProperty)
		{
		case CreateGameProperty.TerraformingMode:
			return TextDisplay.Text("CreateGamePropertyAllowTerraforming");
		case CreateGameProperty.MinecartsUseGravity:
			return TextDisplay.Text("CreateGamePropertyMinecartsUseGravity");
		case CreateGameProperty.AllowOreProspecting:
			return TextDisplay.Text("CreateGamePropertyAllowOreProspecting");
		case CreateGameProperty.NumTradingPosts:
			// The trading post setting is a percentage, so a literal " %" is appended to the
			// building's rule-set name.
			return TextDisplay.LabelForBuilding(BuildingType.TradingPost) + " %";
		case CreateGameProperty.MinecartInventoryRestricted:
			return TextDisplay.Text("CreateGamePropertyMinecartsInventoryRestricted");
		case CreateGameProperty.ObjectPropertyPreserveDepleted:
			return TextDisplay.Text("CreateGamePropertyPreserveDepleted");
		case CreateGameProperty.ObjectPropertyEnabled:
			return TextDisplay.Text("ActiveState");
		case CreateGameProperty.ObjectPropertyCost:
			return TextDisplay.Text("Cost");
		case CreateGameProperty.ObjectPropertyName:
			return TextDisplay.Text("Name");
		case CreateGameProperty.ObjectPropertyPotentialRecipes:
			return TextDisplay.LabelForGuideCategory(GuideCategory.Recipes);
		case CreateGameProperty.ObjectPropertyMaxCountPerTechLevel:
			return TextDisplay.Text("BuildingLimit");
		case CreateGameProperty.ObjectPropertyMaxCountPerHappinessLevel:
			return TextDisplay.Text("BuildingLimitPerPopulationLevel");
		case CreateGameProperty.ObjectPropertyMaxCountPerResearchLevel:
			return TextDisplay.Text("BuildingLimitPerCivics");
		case CreateGameProperty.ObjectPropertyMaxWorkers:
			return TextDisplay.Text("MaxWorkerCount");
		case CreateGameProperty.ObjectPropertyTier:
			return TextDisplay.Text("Tier");
		case CreateGameProperty.ObjectPropertyWorkerBonus:
			return TextDisplay.Text("ExtraWorkerBonus");
		case CreateGameProperty.ObjectPropertyPopulationProvided:
			return TextDisplay.Text("PopulationCap");
		case CreateGameProperty.ObjectPropertyInput:
			return TextDisplay.Text("SlotTypeInput");
		case CreateGameProperty.ObjectPropertyOutput:
			return TextDisplay.Text("SlotTypeOutput");
		case CreateGameProperty.ObjectPropertySellValue:
			return TextDisplay.Text("SellValue");
		case CreateGameProperty.ObjectPropertySatisfactionCategory:
			return TextDisplay.Text("SatisfactionCategory");
		case CreateGameProperty.ObjectPropertySellCategory:
			return TextDisplay.Text("SellCategory");
		case CreateGameProperty.ObjectPropertyNaturalResourceInput:
			return TextDisplay.LabelForBuildCategoryType(BuildCategoryType.Resources);
		case CreateGameProperty.ObjectPropertyConsumptionTime:
			return TextDisplay.LabelForItem(ItemType.UtilityConsumptionTime);
		case CreateGameProperty.ObjectPropertyHappinessDuration:
			return TextDisplay.LabelForItem(ItemType.UtilityHappinessDuration);
		case CreateGameProperty.ObjectPropertyXpValue:
			return TextDisplay.Text("ExperiencePoints");
		case CreateGameProperty.ObjectPropertyIcon:
			return TextDisplay.Text("Image");
		case CreateGameProperty.ObjectPropertyProductionTime:
			return TextDisplay.LabelForItem(ItemType.UtilityWorkUnits);
		case CreateGameProperty.CreativeMode:
			return TextDisplay.LabelForPreferenceKey("PrefGameplayKeyCreative");
		case CreateGameProperty.RuleSetRecipes:
			return TextDisplay.LabelForGuideCategory(GuideCategory.Recipes);
		case CreateGameProperty.RuleSetItems:
			return TextDisplay.LabelForGuideCategory(GuideCategory.Items);
		case CreateGameProperty.RuleSetResearch:
			return TextDisplay.Text("Research");
		case CreateGameProperty.InfiniteMarkets:
			return TextDisplay.LabelForPreferenceKey("PrefGameplayKeyInfiniteMarkets");
		case CreateGameProperty.RuleSetTrades:
		case CreateGameProperty.RuleSetPathStructures:
		case CreateGameProperty.RuleSetStructureBlocks:
		case CreateGameProperty.RuleSetLogisticBlocks:
		case CreateGameProperty.RuleSetComputationalBlocks:
		case CreateGameProperty.RuleSetRailControl:
		case CreateGameProperty.RuleSetRailCars:
		case CreateGameProperty.RuleSetPowerPipes:
		case CreateGameProperty.RuleSetBuildings:
		case CreateGameProperty.RuleSetCursorTools:
		case CreateGameProperty.RuleSetFarmingActions:
		case CreateGameProperty.RuleSetItemConveyors:
		case CreateGameProperty.RuleSetNaturalResources:
			// All these rule-set sections share one rule: the property is turned into a build
			// category by NestedMenu and labelled as that category.
			return TextDisplay.LabelForBuildCategoryType(NestedMenu.DisplayCategoryForGameProperty(createGameProperty));
		case CreateGameProperty.CompletedResearch:
			return TextDisplay.Text("Research");
		case CreateGameProperty.StartingTechLevel:
			return TextDisplay.Text("TechLevel");
		case CreateGameProperty.StartingPopulationLevel:
			return TextDisplay.Text("PopulationLevel");
		case CreateGameProperty.VictoryConditions:
			return TextDisplay.Text("VictoryConditions");
		case CreateGameProperty.VictoryConditionHappiness:
			return TextDisplay.Text("Happiness");
		case CreateGameProperty.VictoryConditionBaseLevel:
			return TextDisplay.Text("BaseLevel");
		case CreateGameProperty.VictoryConditionTechLevel:
			return TextDisplay.Text("TechLevel");
		case CreateGameProperty.VictoryConditionBuildingCount:
			return TextDisplay.LabelForGuideCategory(GuideCategory.Buildings);
		case CreateGameProperty.VictoryConditionWorkerCount:
			return TextDisplay.LabelForGuideCategory(GuideCategory.Units);
		case CreateGameProperty.VictoryConditionItemCountOwned:
			return TextDisplay.Text("ItemsOwned");
		case CreateGameProperty.VictoryConditionItemCountProduced:
			return TextDisplay.Text("ItemsProduced");
		case CreateGameProperty.VictoryConditionItemCountSold:
			return TextDisplay.Text("ItemsSold");
		case CreateGameProperty.MaxBaseLevel:
			// MaxHouseLevel reuses the "MaxBaseLevel" text and tells the two apart only by the
			// building name after the colon, Base or Lodge.
			return TextDisplay.Text("MaxBaseLevel") + ": " + TextDisplay.LabelForBuilding(BuildingType.Base);
		case CreateGameProperty.MaxHouseLevel:
			return TextDisplay.Text("MaxBaseLevel") + ": " + TextDisplay.LabelForBuilding(BuildingType.Lodge);
		case CreateGameProperty.MaxTechLevel:
			return TextDisplay.Text("Max") + ": " + TextDisplay.Text("TechLevel");
		case CreateGameProperty.MaxPopulationLevel:
			return TextDisplay.Text("Max") + ": " + TextDisplay.Text("PopulationLevel");
		default:
			return TextDisplay.Text("CreateGameProperty" + createGameProperty.ToString());
		}
	}

	/// <summary>
	/// Recipes, cursor tools, natural resources and access types give null. Types not listed give
	/// an empty string, so callers that test only one of the two can miss the other. Item conveyors
	/// are described through their item type.
	/// </summary>
	public static string DescriptionForEntity(EntityId id)
	{
		switch (id.type)
		{
		case EntityType.Building:
			return TextDisplay.DescriptionForBuilding(id.AsBuilding);
		case EntityType.Item:
			return TextDisplay.DescriptionForItem(id.AsItem);
		case EntityType.Recipe:
			return null;
		case EntityType.Structure:
			return TextDisplay.DescriptionForStructure(id.AsStructure);
		case EntityType.CursorTool:
			return null;
		case EntityType.ItemConveyor:
			return TextDisplay.DescriptionForItem(id.AsItem);
		case EntityType.NaturalResource:
			return null;
		case EntityType.FarmingAction:
			return TextDisplay.DescriptionForFarmingAction(id.AsFarmingAction);
		case EntityType.TownSpecialty:
			return TextDisplay.DescriptionForTownSpecialty(id.AsTownSpecialty);
		case EntityType.AccessType:
			return null;
		default:
			return string.Empty;
		}
	}

	/// <summary>
	/// Uses exact runtime type equality, so only these four types get their dedicated description
	/// methods. Anything else builds "&lt;type&gt;Description&lt;value&gt;" and returns an empty
	/// string when no translation has that key. Null input also gives an empty string.
	/// </summary>
	public static string GetDescription(object obj)
	{
		if (obj == null)
		{
			return string.Empty;
		}
		if (obj.GetType() == typeof(StructureType))
		{
			return TextDisplay.DescriptionForStructure((StructureType)obj);
		}
		if (obj.GetType() == typeof(BuildingType))
		{
			return TextDisplay.DescriptionForBuilding((BuildingType)obj);
		}
		if (obj.GetType() == typeof(MathOperator))
		{
			return TextDisplay.DescriptionForMathOperator((MathOperator)obj);
		}
		if (obj.GetType() == typeof(ItemType))
		{
			return TextDisplay.DescriptionForItem((ItemType)obj);
		}
		string key = obj.GetType().ToString() + "Description" + obj.ToString();
		if (LocalizationManager.HasLocalizedValueForKey(key))
		{
			return TextDisplay.Text(key);
		}
		return string.Empty;
	}

	/// <summary>
	/// Uses its own lazily created builder, shared with SignedModifier, so it does not depend on
	/// Init. The value is rounded to one decimal first: 1.26 gives RoundToInt(12.6) = 13, so 1.3,
	/// shown as "x1.3" or "x 1.3" with the culture's decimal separator.
	/// </summary>
	public static string FormattedMultiplier(float value, bool spaced = false)
	{
		if (TextDisplay.stringBuilderMultiplier == null)
		{
			TextDisplay.stringBuilderMultiplier = new StringBuilder();
		}
		else
		{
			TextDisplay.stringBuilderMultiplier.Clear();
		}
		value = (float)Mathf.RoundToInt(value * 10f) / 10f;
		TextDisplay.stringBuilderMultiplier.Append("x");
		if (spaced)
		{
			TextDisplay.stringBuilderMultiplier.Append(" ");
		}
		TextDisplay.stringBuilderMultiplier.AppendFormat(LocalizationManager.Instance.cultureInfo, "{0:N1}", value);
		return TextDisplay.stringBuilderMultiplier.ToString();
	}

	/// <summary>
	/// Chooses 0, 1 or 2 decimals by testing the fractional part. For example 2.5 has remainder
	/// 0.5, but 25 % 1 is 0, so it prints as "2.5". 0.25 needs two decimals. A negative value has a
	/// non-positive remainder, so it always passes the first test and prints with no decimals. A
	/// value just under a whole number, such as 2.99999, fails both tests and prints as "3.00".
	/// </summary>
	public static string FormatDecimal(float value)
	{
		if (value % 1f < 0.0001f)
		{
			return string.Format(LocalizationManager.Instance.cultureInfo, "{0:N0}", value);
		}
		if (value * 10f % 1f < 0.0001f)
		{
			return string.Format(LocalizationManager.Instance.cultureInfo, "{0:N1}", value);
		}
		return string.Format(LocalizationManager.Instance.cultureInfo, "{0:N2}", value);
	}

	/// <summary>
	/// The int overload goes through compressed LocalizedNumber, so 12000 seconds shows the suffix
	/// form before the seconds abbreviation. The float overload uses FormatDecimal and never
	/// compresses.
	/// </summary>
	public static string FormatTimeShort(int count)
	{
		return string.Format("{0}{1}", TextDisplay.LocalizedNumber(count, true), TextDisplay.Text("TimeSecondsAbbreviation"));
	}

	public static string FormatTimeShort(float duration)
	{
		return string.Format("{0}{1}", TextDisplay.FormatDecimal(duration), TextDisplay.Text("TimeSecondsAbbreviation"));
	}

	public static string LabelForProductionTime(float time)
	{
		return TextDisplay.FormatDecimal(time);
	}

	public static string LabelForWorkshopVisibility(WorkshopVisibility p)
	{
		return TextDisplay.Text("WorkshopVisibility" + p.ToString());
	}

	/// <summary>
	/// Shortens a count by rounding it down. Counts below 1000, negatives included, print in full
	/// and are never stored, so the cache holds only suffixed strings. The int key is the rounded
	/// count. Thousands keys stay below 1000000 and millions keys are at least 1000000, so the two
	/// ranges cannot collide.
	/// </summary>
	private static string GetCompressedStringFromCache(int count)
	{
		int unit;
		string suffixKey;
		if (count < 1000)
		{
			unit = 0;
			suffixKey = null;
		}
		else if (count < 1000000)
		{
			unit = 1000;
			suffixKey = "FormattedNumberThousands";
		}
		else
		{
			// Counts of a million or more are capped at 999000000, so 2000000000 shows as 999
			// millions.
			count = Mathf.Clamp(count, 0, 999000000);
			unit = 1000000;
			suffixKey = "FormattedNumberMillions";
		}
		int unitCount = 0;
		int key;
		if (unit > 0)
		{
			// Below 100 units the count keeps one tenth of a unit. For example 12345 has unitCount
			// 12, step 100 and key 12300, which shows as 12.3 thousands. From 100 units up only
			// whole units remain: 250999 becomes key 250000 and shows as "250" plus the thousands
			// suffix.
			unitCount = count / unit;
			if (unitCount < 100)
			{
				int step = unit / 10;
				key = count / step * step;
			}
			else
			{
				key = count / unit * unit;
			}
		}
		else
		{
			key = count;
		}
		string formatted;
		if (TextDisplay.CachedFormattedStrings.TryGetValue(key, out formatted))
		{
			return formatted;
		}
		if (count < 1000 || unit == 0)
		{
			if (LocalizationManager.Instance != null)
			{
				return count.ToString(LocalizationManager.Instance.cultureInfo);
			}
			return string.Format("{0:0}", count);
		}
		else
		{
			// The scaled value comes from the rounded key, not the raw count, so 1599999 gives key
			// 1500000 and shows 1.5 millions.
			float scaled = (float)key / (float)unit;
			string format;
			// In this branch unitCount is count/unit, which is the floor of key/unit, so the first format
			// is the one taken here. The scaled float keeps its fraction, so 12.3 still prints with
			// its decimal.
			if (unitCount < 100)
			{
				if (unitCount == Mathf.FloorToInt(scaled))
				{
					format = "{0}{1}";
				}
				else
				{
					format = "{0:N1}{1}";
				}
			}
			else
			{
				format = "{0}{1}";
			}
			TextDisplay._stringBuilder.Clear();
			// The suffix text and culture are fixed into the cached string, so after a language
			// change only ClearLocalizationCache makes new suffixes appear.
			TextDisplay._stringBuilder.AppendFormat(LocalizationManager.Instance.cultureInfo, format, scaled, TextDisplay.Text(suffixKey));
			formatted = TextDisplay._stringBuilder.ToString();
			TextDisplay.CachedFormattedStrings[key] = formatted;
			return formatted;
		}
	}

	public static void SetLabelText(Text textLabel, string value)
	{
		textLabel.text = value;
	}

	public static void SetLabelText(Text textLabel, StringBuilder sb)
	{
		textLabel.text = sb.ToString();
	}

	/// <summary>
	/// Both overloads show the compressed form, so 15000 appears as its suffixed short text rather
	/// than every digit.
	/// </summary>
	public static void SetLocalizedNumber(TextMeshProUGUI textMeshProLabel, int count)
	{
		textMeshProLabel.SetText(TextDisplay.LocalizedNumber(count, true), true);
	}

	public static void SetLocalizedNumber(TextMeshPro textMeshProLabel, int count)
	{
		textMeshProLabel.SetText(TextDisplay.LocalizedNumber(count, true), true);
	}

	/// <summary>
	/// Rounds differently from LocalizedNumber(int). 12345 becomes 12.3 thousands here, a tenth of
	/// a unit rounded down, while LocalizedNumber keeps three significant digits and gives 12.3 too
	/// but 123456 as 123 thousands with no tenth.
	/// </summary>
	public static string CompressedNumber(int count)
	{
		return TextDisplay.GetCompressedStringFromCache(count);
	}

	/// <summary>
	/// Builds the key from the generator's display name with all whitespace removed, so a name "A
	/// B" looks up "BiomeTypeAB". A missing key logs a warning and shows the raw display name. A
	/// null biome gives the literal "Null".
	/// </summary>
	public static string LabelForBiome(Biome biome)
	{
		if (biome == null)
		{
			return "Null";
		}
		string displayName = biome.genFunction.displayName;
		string key = "BiomeType" + Regex.Replace(displayName, "\\s+", "");
		if (LocalizationManager.HasLocalizedValueForKey(key))
		{
			return TextDisplay.Text(key);
		}
		Debug.LogWarning("No localization value, using display name directly: " + displayName);
		return displayName;
	}

	public static string LabelForMapSizeType(MapSizeType t)
	{
		return TextDisplay.Text("MapSizeType" + t.ToString());
	}

	public static string LabelForLoadResult(LoadResultStatus r)
	{
		return TextDisplay.Text("LoadResult" + r.ToString());
	}

	public static string ShortLabelForTool(CursorTool tool)
	{
		// Each test subtracts a range start and casts to uint, so values below the start wrap to
		// huge numbers and one comparison checks both ends. The matches are SelectBlock and the
		// three tools after it, Move and the one after it, and RailWorker and the one after it.
		// This relies on the enum's declared order.
		if ((uint)(tool - CursorTool.SelectBlock) <= 3u || (uint)(tool - CursorTool.Move) <= 1u || (uint)(tool - CursorTool.RailWorker) <= 1u)
		{
			return TextDisplay.Text("CursorTool" + tool.ToString() + "_short");
		}
		return TextDisplay.LabelForCursorTool(tool);
	}

	public static string LabelForCursorTool(CursorTool tool)
	{
		return TextDisplay.Text("CursorTool" + tool.ToString());
	}

	/// <summary>
	/// Hotbar actions insert a literal digit into a shared format string. Directional actions pair
	/// a group label with a localized direction through FormattedKeyValue, giving text such as
	/// "WorldCursor text: Up text". Any other preference key is looked up as its own localization
	/// key.
	/// </summary>
	public static string LabelForGameAction(string prefKey)
	{
		switch (prefKey)
		{
		case "ActivateHotbarGroup1":
			return TextDisplay.FormattedString("InputActivateHotbarGroup", "1");
		case "ActivateHotbarGroup2":
			return TextDisplay.FormattedString("InputActivateHotbarGroup", "2");
		case "ActivateHotbarGroup3":
			return TextDisplay.FormattedString("InputActivateHotbarGroup", "3");
		case "ActivateHotbarGroup4":
			return TextDisplay.FormattedString("InputActivateHotbarGroup", "4");
		case "ActivateHotbarItem1":
			return TextDisplay.FormattedString("InputActivateHotbarItem", "1");
		case "ActivateHotbarItem2":
			return TextDisplay.FormattedString("InputActivateHotbarItem", "2");
		case "ActivateHotbarItem3":
			return TextDisplay.FormattedString("InputActivateHotbarItem", "3");
		case "ActivateHotbarItem4":
			return TextDisplay.FormattedString("InputActivateHotbarItem", "4");
		case "ActivateHotbarItem5":
			return TextDisplay.FormattedString("InputActivateHotbarItem", "5");
		case "ActivateHotbarItem6":
			return TextDisplay.FormattedString("InputActivateHotbarItem", "6");
		case "ActivateHotbarItem7":
			return TextDisplay.FormattedString("InputActivateHotbarItem", "7");
		case "ActivateHotbarItem8":
			return TextDisplay.FormattedString("InputActivateHotbarItem", "8");
		case "ActivateHotbarItem9":
			return TextDisplay.FormattedString("InputActivateHotbarItem", "9");
		case "ActivateHotbarItem10":
			return TextDisplay.FormattedString("InputActivateHotbarItem", "10");
		case "PlayerActionWorldCursorUp":
			return TextDisplay.FormattedKeyValue("WorldCursor", TextDisplay.Text("Up"));
		case "PlayerActionWorldCursorDown":
			return TextDisplay.FormattedKeyValue("WorldCursor", TextDisplay.Text("Down"));
		case "PlayerActionWorldCursorLeft":
			return TextDisplay.FormattedKeyValue("WorldCursor", TextDisplay.Text("Left"));
		case "PlayerActionWorldCursorRight":
			return TextDisplay.FormattedKeyValue("WorldCursor", TextDisplay.Text("Right"));
		case "PlayerActionWorldCursorForward":
			return TextDisplay.FormattedKeyValue("WorldCursor", TextDisplay.Text("Forward"));
		case "PlayerActionWorldCursorBack":
			return TextDisplay.FormattedKeyValue("WorldCursor", TextDisplay.Text("Backward"));
		case "PlayerActionMenuNavigateUp":
			return TextDisplay.FormattedKeyValue("NavigateMenu", TextDisplay.Text("Up"));
		case "PlayerActionMenuNavigateDown":
			return TextDisplay.FormattedKeyValue("NavigateMenu", TextDisplay.Text("Down"));
		case "PlayerActionMenuNavigateLeft":
			return TextDisplay.FormattedKeyValue("NavigateMenu", TextDisplay.Text("Left"));
		case "PlayerActionMenuNavigateRight":
			return TextDisplay.FormattedKeyValue("NavigateMenu", TextDisplay.Text("Right"));
		case "PlayerActionCameraMoveBack":
			return TextDisplay.FormattedKeyValue("PlayerActionCameraMove", TextDisplay.Text("Backward"));
		case "PlayerActionCameraMoveForward":
			return TextDisplay.FormattedKeyValue("PlayerActionCameraMove", TextDisplay.Text("Forward"));
		case "PlayerActionCameraMoveLeft":
			return TextDisplay.FormattedKeyValue("PlayerActionCameraMove", TextDisplay.Text("Left"));
		case "PlayerActionCameraMoveRight":
			return TextDisplay.FormattedKeyValue("PlayerActionCameraMove", TextDisplay.Text("Right"));
		case "PlayerActionCameraRotateVerticalDown":
			return TextDisplay.FormattedKeyValue("RotateCamera", TextDisplay.Text("Down"));
		case "PlayerActionCameraRotateVerticalUp":
			return TextDisplay.FormattedKeyValue("RotateCamera", TextDisplay.Text("Up"));
		case "PlayerActionMenuTabLeft":
			return TextDisplay.FormattedKeyValue("NavigateMenuSection", TextDisplay.Text("Left"));
		case "PlayerActionMenuTabRight":
			return TextDisplay.FormattedKeyValue("NavigateMenuSection", TextDisplay.Text("Right"));
		case "PlayerActionStatus":
			return TextDisplay.Text("Status");
		case "PlayerActionCloseTopMenu":
			return TextDisplay.Text("Back");
		case "PlayerActionColumnSelectMode":
			return TextDisplay.LabelForCursorTool(CursorTool.SelectColumn);
		case "PlayerActionBlockSelectMode":
			return TextDisplay.LabelForCursorTool(CursorTool.SelectBlock);
		case "PlayerActionToggleRemoveResourceTool":
			return TextDisplay.LabelForCursorTool(CursorTool.RemoveResource);
		case "PlayerActionObjectRotateReverse":
			return TextDisplay.FormattedKeyValue("PlayerActionObjectRotate", TextDisplay.Text("CounterClockwise"));
		case "PlayerActionObjectRotate":
			return TextDisplay.FormattedKeyValue("PlayerActionObjectRotate", TextDisplay.Text("Clockwise"));
		// The alternate action is labelled with the same clockwise and counter-clockwise words as
		// object rotation.
		case "PlayerActionAlt":
			return TextDisplay.FormattedKeyValue("PlayerActionAlt", TextDisplay.Text("Clockwise"));
		case "PlayerActionAltReverse":
			return TextDisplay.FormattedKeyValue("PlayerActionAlt", TextDisplay.Text("CounterClockwise"));
		default:
			return TextDisplay.Text(prefKey);
		}
	}

	/// <summary>
	/// Only -2 through 1 have their own text. Every other rating, including 2, larger values and
	/// anything below -2, shows as very high happiness.
	/// </summary>
	public static string LabelForHappinessRating(int rating)
	{
		switch (rating)
		{
		case -2:
			return TextDisplay.Text("HappinessVeryLow");
		case -1:
			return TextDisplay.Text("HappinessLow");
		case 0:
			return TextDisplay.Text("HappinessNeutral");
		case 1:
			return TextDisplay.Text("HappinessHigh");
		default:
			return TextDisplay.Text("HappinessVeryHigh");
		}
	}

	/// <summary>
	/// Also resets the colour to white, undoing any red or yellow left by SetFractionalInt on the
	/// same label.
	/// </summary>
	public static void SetStandardInt(TextMeshProUGUI textMesh, int number)
	{
		textMesh.SetText(TextDisplay.LocalizedNumber(number, true), true);
		textMesh.color = Color.white;
	}

	/// <summary>
	/// Both sides go through compressed LocalizedNumber, so 1500 / 20000 shows with suffixes,
	/// joined by " / " in the shared builder.
	/// </summary>
	public static void SetFractionalIntWide(TextMeshProUGUI textMesh, int first, int second)
	{
		string firstText = TextDisplay.LocalizedNumber(first, true);
		string secondText = TextDisplay.LocalizedNumber(second, true);
		TextDisplay._stringBuilder.Clear();
		TextDisplay._stringBuilder.AppendFormat("{0} / {1}", firstText, secondText);
		textMesh.SetText(TextDisplay._stringBuilder);
	}

	public static void SetFractionalInt(TextMeshProUGUI textMesh, int first, int second, bool useColor = false)
	{
		TextDisplay._stringBuilder.Clear();
		TextDisplay._stringBuilder.AppendFormat("{0} / {1}", TextDisplay.LocalizedNumber(first, true), TextDisplay.LocalizedNumber(second, true));
		// The displayed text comes from this TextMeshPro format call with the raw first and second
		// values, written with no spaces around the slash.
		textMesh.SetText("{0}/{1}", (float)first, (float)second);
		// With colour on: over the limit is red, under is yellow, exactly equal is white. With
		// colour off the label keeps whatever colour it already had.
		if (useColor)
		{
			if (first > second)
			{
				textMesh.color = Color.red;
				return;
			}
			if (first < second)
			{
				textMesh.color = Color.yellow;
				return;
			}
			textMesh.color = Color.white;
		}
	}

	public static void SetSignedInt(TextMeshProUGUI textMesh, int intValue)
	{
		TextDisplay.LocalizedNumber(Mathf.Abs(intValue), true);
		// Only positive values get a plus sign: 5 shows "+5", while 0 and -3 show "0" and "-3".
		if (intValue <= 0)
		{
			textMesh.SetText("{0}", (float)intValue);
			return;
		}
		textMesh.SetText("+{0}", (float)intValue);
	}

	/// <summary>
	/// Same sign rule as SetSignedInt, but formats through the current culture with no compression.
	/// </summary>
	public static string SignedInt(int intValue)
	{
		if (intValue <= 0)
		{
			return intValue.ToString();
		}
		return "+" + intValue.ToString();
	}

	public static string FormattedKeyValue(BuildingType t, string localizedValue)
	{
		return string.Format("{0}: {1}", TextDisplay.LabelForBuilding(t), localizedValue);
	}

	public static string FormattedKeyValue(ItemType item, string localizedValue)
	{
		return string.Format("{0}: {1}", TextDisplay.LabelForItem(item), localizedValue);
	}

	/// <summary>
	/// Localizes only the key. The value is inserted as given, so callers pass text that is already
	/// localized. The result is copied out of the shared builder before returning, so later builder
	/// use does not change it.
	/// </summary>
	public static string FormattedKeyValue(string localizationKey, string localizedValue)
	{
		TextDisplay._stringBuilder.Clear();
		TextDisplay._stringBuilder.AppendFormat("{0}: {1}", TextDisplay.Text(localizationKey), localizedValue);
		return TextDisplay._stringBuilder.ToString();
	}

	/// <summary>
	/// If a translation's placeholders do not fit the arguments, for example "{0} {1}" with one
	/// argument, string.Format throws. The catch turns that into "[Format Error:" + key + "]", so
	/// the interface shows a marker instead of failing.
	/// </summary>
	public static string FormattedString(string localizationFormatKey, string localizedFormatArgument)
	{
		string result = null;
		try
		{
			result = string.Format(TextDisplay.Text(localizationFormatKey), localizedFormatArgument);
		}
		catch
		{
			result = "[Format Error:" + localizationFormatKey + "]";
		}
		return result;
	}

	/// <summary>
	/// Goes through compressed LocalizedNumber, so level 12000 would show in suffix form.
	/// </summary>
	public static string FormattedLevelAbbreviation(int level)
	{
		return TextDisplay.FormattedString("FormattedLevelAbbreviation", TextDisplay.LocalizedNumber(level, true)) ?? "";
	}

	/// <summary>
	/// With a single extra string argument, C# picks the two-string overload above rather than the
	/// params one.
	/// </summary>
	public static string FormattedLevelAbbreviation(string entityLabel, int level)
	{
		return entityLabel + " " + TextDisplay.FormattedString("FormattedLevelAbbreviation", TextDisplay.LocalizedNumber(level, true));
	}

	public static string FormattedString(string localizationFormatKey, params string[] localizedFormatArguments)
	{
		string result = null;
		try
		{
			result = string.Format(TextDisplay.Text(localizationFormatKey), localizedFormatArguments);
		}
		catch
		{
			result = "[Format Error:" + localizationFormatKey + "]";
		}
		return result;
	}

	/// <summary>
	/// Maintenance actions have their own "FarmingAction" keys. Every other action names the
	/// natural resource it produces and wraps it in a verb by category. Prospecting gives the dig
	/// format, ore planting and fishing give the place format, and every remaining category falls
	/// to the plant format.
	/// </summary>
	public static string LabelForFarmingAction(FarmingAction f)
	{
		FarmingCategory farmingCategory = FarmingActionTool.GetFarmingCategory(f);
		if (farmingCategory == FarmingCategory.Maintenance)
		{
			return TextDisplay.Text("FarmingAction" + f.ToString());
		}
		string label = TextDisplay.LabelForNaturalResource(Item.PlantedItemFromFarmingAction(f));
		if (farmingCategory == FarmingCategory.Prospecting)
		{
			return TextDisplay.FormattedString("FormattedFarmingActionDigForItem", label);
		}
		if (farmingCategory == FarmingCategory.OrePlanting || farmingCategory == FarmingCategory.Fishing)
		{
			return TextDisplay.FormattedString("FormattedFarmingActionPlaceItem", label);
		}
		return TextDisplay.FormattedString("FormattedFarmingActionPlantItem", label);
	}

	public static string LabelForInvalidReason(InvalidReason r)
	{
		// Enum comparison uses the underlying values, so None and anything ordered before it give
		// an empty string.
		if (r <= InvalidReason.None)
		{
			return string.Empty;
		}
		// The currency case borrows the craft error text, while LabelForCraftError sends
		// MissingPlayerItems back here as CanNotAfford. That value takes the generic
		// "InvalidReason" branch, so the two methods do not call each other endlessly.
		if (r == InvalidReason.CanNotAffordCurrency)
		{
			return TextDisplay.LabelForCraftError(CraftResult.NotEnoughGold);
		}
		if (r != InvalidReason.BuildingLocked)
		{
			return TextDisplay.Text("InvalidReason" + r.ToString());
		}
		return TextDisplay.Text("TooltipBuildingLocked");
	}

	/// <summary>
	/// Not localized: 5 gives "+ 5" in the current culture's digits.
	/// </summary>
	public static string SellValueText(int value)
	{
		return string.Format("+ {0}", value);
	}

	public static string LabelForMenuFunction(MenuFunction f)
	{
		switch (f)
		{
		case MenuFunction.ViewWorkshop:
			return TextDisplay.LabelForExportMethod(ExportMethod.Workshop);
		case MenuFunction.CreateAdvanced:
			return TextDisplay.Text("Custom");
		case MenuFunction.SaveAs:
			return TextDisplay.Text("SaveAs") + "...";
		case MenuFunction.CreateCampaign:
			return TextDisplay.Text("Campaign");
		case MenuFunction.QuitFromVictory:
			// QuitFromVictory and Exit re-enter with Quit. Quit is not a listed case, so it ends
			// at the default key "MenuFunctionQuit".
			return TextDisplay.LabelForMenuFunction(MenuFunction.Quit);
		case MenuFunction.Misc:
			return TextDisplay.Text("MenuMisc");
		case MenuFunction.Credits:
			return TextDisplay.Text("MenuCredits");
		case MenuFunction.Exit:
			return TextDisplay.LabelForMenuFunction(MenuFunction.Quit);
		case MenuFunction.MoreGames:
			// This label is a fixed English string that does not go through Text.
			return "More Games";
		case MenuFunction.ConfirmQuitCreateGame:
			return TextDisplay.FormattedKeyValue("MenuFunctionQuit", TextDisplay.Text("CreateGameHeader") + "?");
		default:
			return TextDisplay.Text("MenuFunction" + f.ToString());
		}
	}

	/// <summary>
	/// The gamepad invert options reuse the mouse camera invert labels, so both input schemes show
	/// the same wording.
	/// </summary>
	public static string LabelForPreferenceKey(string optionKey)
	{
		if (optionKey == "PrefInterfaceKeyInvertGamepadCameraX")
		{
			return TextDisplay.Text("PrefInterfaceKeyInvertCameraX");
		}
		if (optionKey != "PrefInterfaceKeyInvertGamepadCameraY")
		{
			return TextDisplay.Text(optionKey);
		}
		return TextDisplay.Text("PrefInterfaceKeyInvertCameraY");
	}

	/// <summary>
	/// Each preference key has its own rule for turning a stored option string into display text.
	/// Scaling shows a percentage from Preferences. Targeting maps "primary" and "secondary" to
	/// action labels. Autosave shows minutes. Language passes the result of LanguageForCode through
	/// GetLabel's type dispatch. Any other key treats the option string as a localization key.
	/// </summary>
	public static string LabelForPreferenceOption(string key, string optionString)
	{
		if (key == "PrefInterfaceKeyScaling")
		{
			if (optionString == "PrefInterfaceOptionScalingAuto")
			{
				return TextDisplay.Text(optionString);
			}
			return TextDisplay.Percent(Preferences.ScalingForVideoOption(optionString));
		}
		else if (key == "PrefInterfaceKeyTargeting")
		{
			if (optionString == "primary")
			{
				return TextDisplay.LabelForGameAction("PlayerActionPrimary");
			}
			if (optionString == "secondary")
			{
				return TextDisplay.LabelForGameAction("PlayerActionSecondary");
			}
			return TextDisplay.Text(optionString);
		}
		else
		{
			if (key == "PrefInterfaceKeyAutosave")
			{
				if (optionString == "Off")
				{
					return TextDisplay.Text(optionString);
				}
				return TextDisplay.Minutes(Preferences.IntervalForAutosaveOption(optionString));
			}
			else
			{
				if (key == "PrefInterfaceKeyLanguage")
				{
					return TextDisplay.GetLabel(LocalizationManager.LanguageForCode(optionString));
				}
				if (key == "PrefVideoKeyFramerate")
				{
					if (optionString == "PrefVideoOptionFramerateUnlimited")
					{
						return TextDisplay.Text(optionString);
					}
					// Uses string.Format directly rather than FormattedString, so a translation
					// with bad placeholders throws here instead of showing the format error
					// marker.
					return string.Format(TextDisplay.Text("FormatStringFramerate"), Preferences.FrameRateFromOption(optionString));
				}
				else
				{
					return TextDisplay.Text(optionString);
				}
			}
		}
	}

	public static string LabelForBoolActiveState(bool activeState)
	{
		if (!activeState)
		{
			return TextDisplay.Text("Off");
		}
		return TextDisplay.Text("On");
	}

	/// <summary>
	/// Wraps text in bold light-green rich-text tags, for example "Q" becomes
	/// "&lt;b&gt;&lt;color=#bbffbb&gt;Q&lt;/color&gt;&lt;/b&gt;".
	/// </summary>
	public static string Hotkey(string s)
	{
		return string.Format("<b><color=#bbffbb>{0}</color></b>", s);
	}

	public static string LabelForStructureType(StructureType t)
	{
		return GameManager.Instance.ruleSet.DerivedNameForEntity(Structure.ToId(t));
	}

	/// <summary>
	/// Most materials show the name of the item they are made from, taken from the rule set.
	/// StoneBrick shows the StoneSlab item and the crystal materials show the purified crystal
	/// items. Grass and sand use terrain labels, and unlisted materials use "StructureMaterial" +
	/// name.
	/// </summary>
	public static string LabelForSupportMaterial(SupportStructureMaterial mat)
	{
		switch (mat)
		{
		case SupportStructureMaterial.Cheese:
			return TextDisplay.LabelForItem(ItemType.Cheese);
		case SupportStructureMaterial.Cloth:
			return TextDisplay.LabelForItem(ItemType.Cloth);
		case SupportStructureMaterial.Stone:
			return TextDisplay.LabelForItem(ItemType.Stone);
		case SupportStructureMaterial.StoneBrick:
			return TextDisplay.LabelForItem(ItemType.StoneSlab);
		case SupportStructureMaterial.Wood:
			return TextDisplay.LabelForItem(ItemType.Wood);
		case SupportStructureMaterial.ReinforcedPlank:
			return TextDisplay.LabelForItem(ItemType.ReinforcedPlank);
		case SupportStructureMaterial.Grass:
			return TextDisplay.LabelForTerrainType(TerrainType.Grass);
		case SupportStructureMaterial.Sand:
			return TextDisplay.LabelForTerrainType(TerrainType.Sand);
		case SupportStructureMaterial.ManaCrystal:
			return TextDisplay.LabelForItem(ItemType.PurifiedMana);
		case SupportStructureMaterial.FireCrystal:
			return TextDisplay.LabelForItem(ItemType.PurifiedFire);
		case SupportStructureMaterial.WaterCrystal:
			return TextDisplay.LabelForItem(ItemType.PurifiedWater);
		case SupportStructureMaterial.EarthCrystal:
			return TextDisplay.LabelForItem(ItemType.PurifiedEarth);
		case SupportStructureMaterial.AirCrystal:
			return TextDisplay.LabelForItem(ItemType.PurifiedAir);
		default:
			return TextDisplay.Text("StructureMaterial" + mat.ToString());
		}
	}

	public static string LabelForSupportModel(SupportStructureModel model)
	{
		return TextDisplay.Text("StructureModel" + model.ToString());
	}

	public static string DefaultLabelForStructureType(StructureType t)
	{
		if (t == StructureType.StoneParapet)
		{
			return TextDisplay.Text("StructureStoneParapet");
		}
		ScriptableStructureDef structureDefDefault = Data.GetStructureDefDefault(t);
		if (structureDefDefault.supportStructureMaterial != SupportStructureMaterial.None || structureDefDefault.supportStructureModel != SupportStructureModel.None)
		{
			// English and the invariant culture read material then model, for example "Wood" + " "
			// + model text. Every other language shows model first with the material in brackets,
			// for example model text + " [Wood]".
			if (UserLanguage.DefaultEnglish == LocalizationManager.Instance.currentLanguage || LocalizationManager.Instance.currentLanguage == UserLanguage.InvariantCulture)
			{
				return string.Format("{0} {1}", TextDisplay.LabelForSupportMaterial(structureDefDefault.supportStructureMaterial), TextDisplay.LabelForSupportModel(structureDefDefault.supportStructureModel));
			}
			return string.Format("{0} [{1}]", TextDisplay.LabelForSupportModel(structureDefDefault.supportStructureModel), TextDisplay.LabelForSupportMaterial(structureDefDefault.supportStructureMaterial));
		}
		else
		{
			return TextDisplay.Text("Structure" + t.ToString());
		}
	}

	public static string Minutes(int minutes)
	{
		return TextDisplay.FormattedString("FormattedMinutes", TextDisplay.LocalizedNumber(minutes, true));
	}

	/// <summary>
	/// Removes only the ordinary space character; tabs and other spacing characters are left in
	/// place.
	/// </summary>
	public static string Trimmed(string s)
	{
		return s.Replace(" ", "");
	}

	public static string ShortPercent(float f)
	{
		return TextDisplay.Percent(f).Replace(" ", "");
	}

	/// <summary>
	/// P0 multiplies by 100 and rounds to a whole number, so 0.256 gives 26 with the culture's
	/// percent sign and spacing. ShortPercent strips ordinary spaces from that result.
	/// </summary>
	public static string Percent(float f)
	{
		return string.Format(LocalizationManager.Instance.cultureInfo, "{0:P0}", f);
	}

	/// <summary>
	/// The "PerSecond" translation is used as the format string, with the rate from FormatDecimal
	/// in place of {0}, for example 2.5 becomes the per-second text around "2.5".
	/// </summary>
	public static string WorkUnitsPerSecondString(float f)
	{
		string formattedRate = TextDisplay.FormatDecimal(f);
		return string.Format(TextDisplay.Text("PerSecond"), formattedRate);
	}

	/// <summary>
	/// Always starts with "+ ", even for negative values, so -2 gives "+ -2". Whole numbers go
	/// through compressed LocalizedNumber. Values with one decimal use the custom ".0" format,
	/// which writes no leading zero, so 0.5 gives "+ .5". Other values use ".00", so 0.25 gives "+
	/// .25".
	/// </summary>
	public static string SignedModifier(float value)
	{
		if (TextDisplay.stringBuilderMultiplier == null)
		{
			TextDisplay.stringBuilderMultiplier = new StringBuilder();
		}
		else
		{
			TextDisplay.stringBuilderMultiplier.Clear();
		}
		TextDisplay.stringBuilderMultiplier.Append("+ ");
		if (value % 1f < 0.0001f)
		{
			TextDisplay.stringBuilderMultiplier.Append(TextDisplay.LocalizedNumber(Mathf.RoundToInt(value), true));
		}
		else if (value * 10f % 1f < 0.0001f)
		{
			TextDisplay.stringBuilderMultiplier.Append(string.Format(LocalizationManager.Instance.cultureInfo, "{0:.0}", value));
		}
		else
		{
			TextDisplay.stringBuilderMultiplier.Append(string.Format(LocalizationManager.Instance.cultureInfo, "{0:.00}", value));
		}
		return TextDisplay.stringBuilderMultiplier.ToString();
	}

	/// <summary>
	/// Negative values keep Percent's own sign and spacing. Zero and positive values get "+ " in
	/// front of the percent text with its spaces removed, so 0.1 gives "+ 10%".
	/// </summary>
	public static string SignedPercentSpaced(float f)
	{
		if (f < 0f)
		{
			return TextDisplay.Percent(f);
		}
		return "+ " + TextDisplay.Percent(f).Replace(" ", "");
	}

	/// <summary>
	/// Same sign rule without the space after the plus: 0.1 gives "+10 %" or "+10%" depending on
	/// isShort and the culture. Zero counts as positive and gets a plus sign.
	/// </summary>
	public static string SignedPercent(float f, bool isShort = false)
	{
		if (isShort)
		{
			if (f < 0f)
			{
				return TextDisplay.ShortPercent(f);
			}
			return "+" + TextDisplay.ShortPercent(f);
		}
		else
		{
			if (f < 0f)
			{
				return TextDisplay.Percent(f);
			}
			return "+" + TextDisplay.Percent(f);
		}
	}

	public static string LabelForGuideCategory(GuideCategory t)
	{
		return TextDisplay.Text("GuideCategory" + t.ToString());
	}

	/// <summary>
	/// Highlights the category's hotkey letter inside its label. KeyCode.ToString gives the enum
	/// name, so only keys whose name appears in the upper-cased label, such as a single letter, can
	/// match. For label "Build" with key B the result is
	/// "&lt;b&gt;&lt;color=#aaeeaa&gt;B&lt;/color&gt;&lt;/b&gt;uild". Only the first occurrence is
	/// wrapped. Menu.Instance.buildMenu must exist whenever this is called.
	/// </summary>
	public static string HotkeyFormatted(BuildCategoryType t)
	{
		string label = TextDisplay.LabelForBuildCategoryType(t);
		if (Menu.Instance.buildMenu.buildCategoryHotkeys != null)
		{
			KeyCode keyCode = Menu.Instance.buildMenu.HotkeyForCategory(t);
			if (keyCode != KeyCode.None)
			{
				int hotkeyIndex = label.ToUpper().IndexOf(keyCode.ToString());
				if (hotkeyIndex >= 0)
				{
					// The closing tag is inserted first, at hotkeyIndex+1, so hotkeyIndex is still a valid
					// position for the opening tag.
					return label.Insert(hotkeyIndex + 1, "</color></b>").Insert(hotkeyIndex, "<b><color=#aaeeaa>");
				}
			}
		}
		return label;
	}

	public static string LabelForBuildCategoryType(BuildCategoryType t)
	{
		// Rail cars use a shared "RailCars" key instead of the category prefix.
		if (t == BuildCategoryType.RailCars)
		{
			return TextDisplay.Text("RailCars");
		}
		return TextDisplay.Text("BuildCategoryType" + t.ToString());
	}

	/// <summary>
	/// Additive boosts print as a signed amount through SignedModifier. Otherwise the amount is a
	/// fraction, so 0.25 prints as "+ 25%".
	/// </summary>
	public static string BoostString(float boostAmount, bool additive = true)
	{
		if (additive)
		{
			return TextDisplay.SignedModifier(boostAmount);
		}
		return TextDisplay.SignedPercentSpaced(boostAmount);
	}

	/// <summary>
	/// Returns an empty string, not null, when there is no translation for the structure.
	/// </summary>
	public static string DescriptionForStructure(StructureType s)
	{
		string key = "StructureDescription" + s.ToString();
		if (LocalizationManager.HasLocalizedValueForKey(key))
		{
			return TextDisplay.Text(key);
		}
		return string.Empty;
	}

	/// <summary>
	/// House delivery reuses the drop-off wording. Unlisted behaviours use the "BehaviorType"
	/// prefix, which gives the same keys as the explicit cases for the names that match it.
	/// </summary>
	public static string LabelForBehaviorType(BehaviorType t)
	{
		switch (t)
		{
		case BehaviorType.SupplyItem:
			return TextDisplay.Text("BehaviorTypeSupplyItem");
		case BehaviorType.HarvestItem:
			return TextDisplay.Text("BehaviorTypeHarvestItem");
		case BehaviorType.PickUpItem:
			return TextDisplay.Text("BehaviorTypePickUpItem");
		case BehaviorType.DropOffItem:
			return TextDisplay.Text("BehaviorTypeDropOffItem");
		case BehaviorType.HouseDeliver:
			return TextDisplay.Text("BehaviorTypeDropOffItem");
		case BehaviorType.MoveToPosition:
			return TextDisplay.Text("BehaviorTypeMoveToPosition");
		default:
			return TextDisplay.Text("BehaviorType" + t.ToString());
		}
	}

	/// <summary>
	/// Rule-set name for the building. DefaultLabelForBuilding is the key-based, cached label.
	/// </summary>
	public static string LabelForBuilding(BuildingType b)
	{
		return GameManager.Instance.ruleSet.DerivedNameForEntity(Building.ToId(b));
	}

	public static string LabelForConnectorOverflow(ConnectorOverflowBehavior overflow)
	{
		if (overflow == ConnectorOverflowBehavior.None)
		{
			return TextDisplay.Text("Default");
		}
		return TextDisplay.Text("ConnectorOverflow" + overflow.ToString());
	}

	public static string DescriptionForAlert(EntityAlertType t)
	{
		return TextDisplay.Text("EntityAlertDesc" + t.ToString());
	}

	/// <summary>
	/// NoRail is shown with NoPath's text. Missing research reuses the missing recipe message. The
	/// four special alert kinds give null, so those alerts have no label.
	/// </summary>
	public static string LabelForEntityAlert(EntityAlertType t)
	{
		if (t == EntityAlertType.NoRail)
		{
			t = EntityAlertType.NoPath;
		}
		switch (t)
		{
		case EntityAlertType.StarsReady:
			return TextDisplay.Text("RecipeCollectBonus");
		case EntityAlertType.NoRecipeAssigned:
			return TextDisplay.Text("MessageNoRecipeAssigned");
		case EntityAlertType.NoResearchAssigned:
			return TextDisplay.Text("MessageNoRecipeAssigned");
		case EntityAlertType.NewlyDiscovered:
		case EntityAlertType.SpecialMessageElixir:
		case EntityAlertType.ClickAlert:
        case EntityAlertType.SpecialMessageReactor:
            return null;
		default:
			return TextDisplay.Text("EntityAlertType" + t.ToString());
		}
	}

	/// <summary>
	/// The first lookup stores the localized label per building type and later calls return it
	/// without calling Text. The stored text stays until ClearLocalizationCache runs. The
	/// FancyFoods building uses the tavern key.
	/// </summary>
	public static string DefaultLabelForBuilding(BuildingType b)
	{
		string result;
		if (TextDisplay.CachedBuildingLabels.TryGetValue(b, out result))
		{
			return result;
		}
		string label;
		if (b == BuildingType.FancyFoods)
		{
			label = TextDisplay.Text("BuildingLabelTavern");
		}
		else
		{
			label = TextDisplay.Text("BuildingLabel" + b.ToString());
		}
		TextDisplay.CachedBuildingLabels[b] = label;
		return label;
	}

	public static string LabelForCraftProgressState(CraftProgressState progressState)
	{
		return TextDisplay.Text("CraftProgressState" + progressState.ToString());
	}

	/// <summary>
	/// MissingPlayerItems is shown as the generic cannot-afford reason, and every other result uses
	/// "CraftResult" + name.
	/// </summary>
	public static string LabelForCraftError(CraftResult result)
	{
		if (result == CraftResult.MissingPlayerItems)
		{
			return TextDisplay.LabelForInvalidReason(InvalidReason.CanNotAfford);
		}
		return TextDisplay.Text("CraftResult" + result.ToString());
	}

	public static string DescriptionForBuilding(BuildingType b)
	{
		string key = "BuildingDescription" + b.ToString();
		if (LocalizationManager.HasLocalizedValueForKey(key))
		{
			return TextDisplay.Text(key);
		}
		return string.Empty;
	}

	public static string LabelForMathOperator(MathOperator op)
	{
		return TextDisplay.Text("MathOperator" + op.ToString());
	}

	public static string DescriptionForMathOperator(MathOperator m)
	{
		string key = "MathOperatorDesc" + m.ToString();
		if (LocalizationManager.HasLocalizedValueForKey(key))
		{
			return TextDisplay.Text(key);
		}
		return string.Empty;
	}

	/// <summary>
	/// Load screens use the "LoadAccessType" prefix, while LabelForAccessType uses "AccessType" and
	/// gives None and Custom their shared generic words.
	/// </summary>
	public static string LabelForLoadAccessType(AccessType s)
	{
		return TextDisplay.Text("LoadAccessType" + s.ToString());
	}

	public static string LabelForAccessType(AccessType s)
	{
		if (s == AccessType.None)
		{
			return TextDisplay.Text("None");
		}
		if (s == AccessType.Custom)
		{
			return TextDisplay.Text("Custom");
		}
		return TextDisplay.Text("AccessType" + s.ToString());
	}

	/// <summary>
	/// The dedicated transport slot falls through to the ordinary WorkerTransport key. The fuel
	/// slot uses the fuel filter item's key-based label rather than its rule-set name.
	/// </summary>
	public static string LabelForSlotType(SlotType s)
	{
		if (s == SlotType.WorkerTransportDedicated)
		{
			s = SlotType.WorkerTransport;
		}
		else if (s == SlotType.Inactive)
		{
			return TextDisplay.Text("Inactive");
		}
		else if (s == SlotType.Fuel)
		{
			return TextDisplay.DefaultLabelForItem(ItemType.FilterFuel);
		}
		else if (s == SlotType.Booster)
		{
			return TextDisplay.Text("Boosters");
		}
		return TextDisplay.Text("SlotType" + s.ToString());
	}

	/// <summary>
	/// Names a conveyor such as a rail car or airship through its ItemConveyor entity id, with the
	/// item type's number as the id.
	/// </summary>
	public static string LabelForItemConveyor(ItemType t)
	{
		return GameManager.Instance.ruleSet.DerivedNameForEntity(new EntityId((int)t, EntityType.ItemConveyor));
	}

	public static string YesNo(bool value)
	{
		if (!value)
		{
			return TextDisplay.Text("No");
		}
		return TextDisplay.Text("Yes");
	}

	public static string LabelForItem(ItemType t)
	{
		// Worker units are named as item conveyors, the same entity type LabelForItemConveyor
		// uses. Every other item is named as an Item entity.
		if (Item.IsWorkerUnit(t))
		{
			return GameManager.Instance.ruleSet.DerivedNameForEntity(new EntityId((int)t, EntityType.ItemConveyor));
		}
		return GameManager.Instance.ruleSet.DerivedNameForEntity(new EntityId((int)t, EntityType.Item));
	}

	/// <summary>
	/// Empties all five caches so the next calls rebuild text with the current language and
	/// culture. It needs Init to have run first, since three of the dictionaries are null until
	/// then.
	/// </summary>
	public static void ClearLocalizationCache()
	{
		TextDisplay.ItemLookupKeys.Clear();
		TextDisplay.CachedFormattedStrings.Clear();
		TextDisplay.CachedFormattedInts.Clear();
		TextDisplay.CachedFormattedFloats.Clear();
		TextDisplay.CachedBuildingLabels.Clear();
	}

	/// <summary>
	/// The first call stores DefaultLabelForItem's result in ItemLookupKeys. Later calls pass the
	/// stored string through Text again before returning it.
	/// </summary>
	public static string CachedLabelForItem(ItemType t)
	{
		string key;
		if (TextDisplay.ItemLookupKeys.TryGetValue(t, out key))
		{
			return TextDisplay.Text(key);
		}
		key = TextDisplay.DefaultLabelForItem(t);
		TextDisplay.ItemLookupKeys[t] = key;
		return key;
	}

	public static string DefaultLabelForItem(ItemType t)
	{
		// Packages are labelled as their unpacked item inside the "FormatStringPackedItem" format,
		// so a crate of wood reads as that format around the wood label. The format is applied
		// with string.Format directly, not through FormattedString.
		if (Item.IsPackage(t))
		{
			t = Item.UnpackedItem(t);
			string unpackedLabel = TextDisplay.DefaultLabelForItem(t);
			return string.Format(TextDisplay.Text("FormatStringPackedItem"), unpackedLabel);
		}
		string key;
		switch (t)
		{
		// Knowledge items that unlock one thing borrow that thing's rule-set name, whether a
		// building, structure, conveyor or item.
		case ItemType.WaterPipe:
		case ItemType.KnowledgeFluidPipes:
			return TextDisplay.LabelForStructureType(StructureType.WaterPipe);
		case ItemType.KnowledgeBuildFireTemple:
			return TextDisplay.LabelForBuilding(BuildingType.FireTemple);
		case ItemType.KnowledgeBuildWaterTemple:
			return TextDisplay.LabelForBuilding(BuildingType.WaterTemple);
		case ItemType.KnowledgeBuildEarthTemple:
			return TextDisplay.LabelForBuilding(BuildingType.EarthTemple);
		case ItemType.KnowledgeBuildAirTemple:
			return TextDisplay.LabelForBuilding(BuildingType.AirTemple);
		case ItemType.KnowledgeBakery:
			return TextDisplay.LabelForBuilding(BuildingType.Bakery);
		case ItemType.KnowledgeFishery:
			return TextDisplay.LabelForBuilding(BuildingType.Fishery);
		case ItemType.KnowledgeTailor:
			return TextDisplay.LabelForBuilding(BuildingType.Tailor);
		case ItemType.KnowledgeMegaRecharger:
			return TextDisplay.LabelForBuilding(BuildingType.MegaRecharger);
		case ItemType.FilterNaturalResource:
			return TextDisplay.LabelForBuildCategoryType(BuildCategoryType.Resources);
		case ItemType.RailTilePowered:
			return TextDisplay.LabelForStructureType(StructureType.RailPowered);
		case ItemType.KnowledgeBeltWooden:
			return TextDisplay.LabelForStructureType(StructureType.ConveyorBeltWooden);
		case ItemType.KnowledgeChute:
			return TextDisplay.LabelForStructureType(StructureType.Chute);
		case ItemType.KnowledgeClothConveyorBelt:
			return TextDisplay.LabelForStructureType(StructureType.ConveyorBeltCloth);
		case ItemType.KnowledgeMetalConveyorBelt:
			return TextDisplay.LabelForStructureType(StructureType.ConveyorBelt);
		case ItemType.KnowledgeMagicConveyorBelt:
			return TextDisplay.LabelForStructureType(StructureType.ConveyorBeltMagic);
		case ItemType.KnowledgeMagicRail:
			return TextDisplay.LabelForStructureType(StructureType.RailMagic);
		case ItemType.KnowledgePoweredRail:
			return TextDisplay.LabelForStructureType(StructureType.RailPowered);
		case ItemType.KnowledgeSteamTrainEngine:
			return TextDisplay.LabelForItemConveyor(ItemType.SteamTrainEngine);
		case ItemType.KnowledgeSteamEngine:
			return TextDisplay.LabelForBuilding(BuildingType.PowerGear);
		case ItemType.KnowledgeAirship:
			return TextDisplay.LabelForItemConveyor(ItemType.Airship);
		case ItemType.KnowledgeCaravan:
			return TextDisplay.LabelForItemConveyor(ItemType.Caravan);
		case ItemType.KnowledgeCargoBoat:
			return TextDisplay.LabelForItemConveyor(ItemType.CargoBoat);
		case ItemType.KnowledgeHarvesterDrill:
			return TextDisplay.LabelForItemConveyor(ItemType.Harvester);
		case ItemType.KnowledgeTechLab:
			return TextDisplay.LabelForBuilding(BuildingType.TechLab);
		case ItemType.KnowledgeMagicLab:
			return TextDisplay.LabelForBuilding(BuildingType.MagicLab);
		case ItemType.KnowledgeManaBrick:
			return TextDisplay.LabelForItem(ItemType.EnchantedIronPlate);
		case ItemType.KnowledgeIndustryTomeIntermediate:
			return TextDisplay.LabelForItem(ItemType.ResearchTomeIndustry2);
		case ItemType.KnowledgeIndustryTomeAdvanced:
			return TextDisplay.LabelForItem(ItemType.ResearchTomeIndustry3);
		case ItemType.KnowledgeNatureTomeIntermediate:
			return TextDisplay.LabelForItem(ItemType.ResearchTomeNature2);
		case ItemType.KnowledgeNatureTomeAdvanced:
			return TextDisplay.LabelForItem(ItemType.ResearchTomeNature3);
		case ItemType.KnowledgeMagicTomeIntermediate:
			return TextDisplay.LabelForItem(ItemType.ResearchTomeMagic2);
		case ItemType.KnowledgeMagicTomeAdvanced:
			return TextDisplay.LabelForItem(ItemType.ResearchTomeMagic3);
		case ItemType.KnowledgeFireTomeBasic:
			return TextDisplay.LabelForItem(ItemType.ResearchTomeFire1);
		case ItemType.KnowledgeFireTomeIntermediate:
			return TextDisplay.LabelForItem(ItemType.ResearchTomeFire2);
		case ItemType.KnowledgeFireTomeAdvanced:
			return TextDisplay.LabelForItem(ItemType.ResearchTomeFire3);
		case ItemType.KnowledgeWaterTomeBasic:
			return TextDisplay.LabelForItem(ItemType.ResearchTomeWater1);
		case ItemType.KnowledgeWaterTomeIntermediate:
			return TextDisplay.LabelForItem(ItemType.ResearchTomeWater2);
		case ItemType.KnowledgeWaterTomeAdvanced:
			return TextDisplay.LabelForItem(ItemType.ResearchTomeWater3);
		case ItemType.KnowledgeEarthTomeBasic:
			return TextDisplay.LabelForItem(ItemType.ResearchTomeEarth1);
		case ItemType.KnowledgeEarthTomeIntermediate:
			return TextDisplay.LabelForItem(ItemType.ResearchTomeEarth2);
		case ItemType.KnowledgeEarthTomeAdvanced:
			return TextDisplay.LabelForItem(ItemType.ResearchTomeEarth3);
		case ItemType.KnowledgeAirTomeBasic:
			return TextDisplay.LabelForItem(ItemType.ResearchTomeAir1);
		case ItemType.KnowledgeAirTomeIntermediate:
			return TextDisplay.LabelForItem(ItemType.ResearchTomeAir2);
		case ItemType.KnowledgeAirTomeAdvanced:
			return TextDisplay.LabelForItem(ItemType.ResearchTomeAir3);
		case ItemType.KnowledgeAirshipDock:
			return TextDisplay.LabelForBuilding(BuildingType.AirshipDock);
		case ItemType.UtilityCompleteOmniTempleConstruction:
			return TextDisplay.Text("RecipeCompleteConstruction");
		case ItemType.Invalid:
			return TextDisplay.Text("ItemLabelNothing");
		case ItemType.UtilityAffinity:
			return TextDisplay.Text("Affinity");
		// Levelled knowledge and research tomes join a base word with the level text, for example
		// the "ResearchTomeFire" text for tome level 2 becomes that word, a space, and the level 2
		// abbreviation.
		case ItemType.KnowledgeCivics1:
			return TextDisplay.FormattedLevelAbbreviation(TextDisplay.Text("Civics"), 1);
		case ItemType.KnowledgeCivics2:
			return TextDisplay.FormattedLevelAbbreviation(TextDisplay.Text("Civics"), 2);
		case ItemType.KnowledgeCivics3:
			return TextDisplay.FormattedLevelAbbreviation(TextDisplay.Text("Civics"), 3);
		case ItemType.KnowledgeCivics4:
			return TextDisplay.FormattedLevelAbbreviation(TextDisplay.Text("Civics"), 4);
		case ItemType.KnowledgeCivics5:
			return TextDisplay.FormattedLevelAbbreviation(TextDisplay.Text("Civics"), 5);
		case ItemType.KnowledgeHouseMax1:
			return TextDisplay.FormattedLevelAbbreviation(TextDisplay.Text("ItemLabelKnowledgeHouseMax"), 1);
		case ItemType.KnowledgeHouseMax2:
			return TextDisplay.FormattedLevelAbbreviation(TextDisplay.Text("ItemLabelKnowledgeHouseMax"), 2);
		case ItemType.KnowledgeHouseMax3:
			return TextDisplay.FormattedLevelAbbreviation(TextDisplay.Text("ItemLabelKnowledgeHouseMax"), 3);
		case ItemType.KnowledgeHouseMax4:
			return TextDisplay.FormattedLevelAbbreviation(TextDisplay.Text("ItemLabelKnowledgeHouseMax"), 4);
		case ItemType.KnowledgeHouseMax5:
			return TextDisplay.FormattedLevelAbbreviation(TextDisplay.Text("ItemLabelKnowledgeHouseMax"), 5);
		case ItemType.KnowledgeHouseMax6:
			return TextDisplay.FormattedLevelAbbreviation(TextDisplay.Text("ItemLabelKnowledgeHouseMax"), 6);
		case ItemType.KnowledgeHouseMax7:
			return TextDisplay.FormattedLevelAbbreviation(TextDisplay.Text("ItemLabelKnowledgeHouseMax"), 7);
		case ItemType.KnowledgeHouseMax8:
			return TextDisplay.FormattedLevelAbbreviation(TextDisplay.Text("ItemLabelKnowledgeHouseMax"), 8);
		case ItemType.KnowledgeHouseMax9:
			return TextDisplay.FormattedLevelAbbreviation(TextDisplay.Text("ItemLabelKnowledgeHouseMax"), 9);
		case ItemType.ResearchTomeIndustry1:
			return TextDisplay.FormattedLevelAbbreviation(TextDisplay.Text("ResearchTomeIndustry"), 1);
		case ItemType.ResearchTomeIndustry2:
			return TextDisplay.FormattedLevelAbbreviation(TextDisplay.Text("ResearchTomeIndustry"), 2);
		case ItemType.ResearchTomeIndustry3:
			return TextDisplay.FormattedLevelAbbreviation(TextDisplay.Text("ResearchTomeIndustry"), 3);
		case ItemType.ResearchTomeNature1:
			return TextDisplay.FormattedLevelAbbreviation(TextDisplay.Text("ResearchTomeNature"), 1);
		case ItemType.ResearchTomeNature2:
			return TextDisplay.FormattedLevelAbbreviation(TextDisplay.Text("ResearchTomeNature"), 2);
		case ItemType.ResearchTomeNature3:
			return TextDisplay.FormattedLevelAbbreviation(TextDisplay.Text("ResearchTomeNature"), 3);
		case ItemType.ResearchTomeMagic1:
			return TextDisplay.FormattedLevelAbbreviation(TextDisplay.Text("ResearchTomeMagic"), 1);
		case ItemType.ResearchTomeMagic2:
			return TextDisplay.FormattedLevelAbbreviation(TextDisplay.Text("ResearchTomeMagic"), 2);
		case ItemType.ResearchTomeMagic3:
			return TextDisplay.FormattedLevelAbbreviation(TextDisplay.Text("ResearchTomeMagic"), 3);
		case ItemType.ResearchTomeFire1:
			return TextDisplay.FormattedLevelAbbreviation(TextDisplay.Text("ResearchTomeFire"), 1);
		case ItemType.ResearchTomeFire2:
			return TextDisplay.FormattedLevelAbbreviation(TextDisplay.Text("ResearchTomeFire"), 2);
		case ItemType.ResearchTomeFire3:
			return TextDisplay.FormattedLevelAbbreviation(TextDisplay.Text("ResearchTomeFire"), 3);
		case ItemType.ResearchTomeWater1:
			return TextDisplay.FormattedLevelAbbreviation(TextDisplay.Text("ResearchTomeWater"), 1);
		case ItemType.ResearchTomeWater2:
			return TextDisplay.FormattedLevelAbbreviation(TextDisplay.Text("ResearchTomeWater"), 2);
		case ItemType.ResearchTomeWater3:
			return TextDisplay.FormattedLevelAbbreviation(TextDisplay.Text("ResearchTomeWater"), 3);
		case ItemType.ResearchTomeEarth1:
			return TextDisplay.FormattedLevelAbbreviation(TextDisplay.Text("ResearchTomeEarth"), 1);
		case ItemType.ResearchTomeEarth2:
			return TextDisplay.FormattedLevelAbbreviation(TextDisplay.Text("ResearchTomeEarth"), 2);
		case ItemType.ResearchTomeEarth3:
			return TextDisplay.FormattedLevelAbbreviation(TextDisplay.Text("ResearchTomeEarth"), 3);
		case ItemType.ResearchTomeAir1:
			return TextDisplay.FormattedLevelAbbreviation(TextDisplay.Text("ResearchTomeAir"), 1);
		case ItemType.ResearchTomeAir2:
			return TextDisplay.FormattedLevelAbbreviation(TextDisplay.Text("ResearchTomeAir"), 2);
		case ItemType.ResearchTomeAir3:
			return TextDisplay.FormattedLevelAbbreviation(TextDisplay.Text("ResearchTomeAir"), 3);
		// Purification and booster knowledge items show the name of the utility power or boost
		// they grant.
		case ItemType.KnowledgeFirePurification:
			return TextDisplay.LabelForItem(ItemType.UtilityElementalFirePower);
		case ItemType.KnowledgeWaterPurification:
			return TextDisplay.LabelForItem(ItemType.UtilityElementalWaterPower);
		case ItemType.KnowledgeEarthPurification:
			return TextDisplay.LabelForItem(ItemType.UtilityElementalEarthPower);
		case ItemType.KnowledgeAirPurification:
			return TextDisplay.LabelForItem(ItemType.UtilityElementalAirPower);
		case ItemType.KnowledgeFireBooster:
			return TextDisplay.LabelForItem(ItemType.UtilityElementalFireBoost);
		case ItemType.KnowledgeWaterBooster:
			return TextDisplay.LabelForItem(ItemType.UtilityElementalWaterBoost);
		case ItemType.KnowledgeEarthBooster:
			return TextDisplay.LabelForItem(ItemType.UtilityElementalEarthBoost);
		case ItemType.KnowledgeAirBooster:
			return TextDisplay.LabelForItem(ItemType.UtilityElementalAirBoost);
		case ItemType.KnowledgeCoinBoosters:
			return TextDisplay.Text("CoinBoosters");
		case ItemType.FilterMarketKnowledge:
			return TextDisplay.Text("TownSpecialtyKnowledge");
		case ItemType.FilterMarketFancyFood:
			return TextDisplay.Text("ItemLabelFilterCategorySpecialtyGourmet");
		case ItemType.FilterResearchGeneral:
			return TextDisplay.Text("ItemLabelFilterCategoryBook");
		case ItemType.FilterResearchIndustry:
			return TextDisplay.Text("ResearchTomeIndustry");
		case ItemType.FilterResearchMedicine:
			return TextDisplay.Text("ResearchTomeNature");
		case ItemType.FilterResearchMagic:
			return TextDisplay.Text("ResearchTomeMagic");
		case ItemType.FilterResearchFire:
			return TextDisplay.Text("ResearchTomeFire");
		case ItemType.FilterResearchWater:
			return TextDisplay.Text("ResearchTomeWater");
		case ItemType.FilterResearchEarth:
			return TextDisplay.Text("ResearchTomeEarth");
		case ItemType.FilterResearchAir:
			return TextDisplay.Text("ResearchTomeAir");
		case ItemType.ConveyorBeltWooden:
			return TextDisplay.LabelForStructureType(StructureType.ConveyorBeltWooden);
		case ItemType.RailTileWood:
			return TextDisplay.LabelForStructureType(StructureType.RailWooden);
		case ItemType.RailTileMagic:
			return TextDisplay.LabelForStructureType(StructureType.RailMagic);
		case ItemType.RailTile:
			return TextDisplay.LabelForStructureType(StructureType.Rail);
		case ItemType.UtilityExperiencePoint:
			return TextDisplay.Text("ExperiencePoints");
		case ItemType.UtilityTechLevel:
			return TextDisplay.Text("TechLevel");
		case ItemType.UtilityPopulationLevel:
			return TextDisplay.Text("PopulationLevel");
		// The house liquids filter uses water's key-based label, not water's rule-set name.
		case ItemType.FilterCategoryHouseLiquids:
			return TextDisplay.DefaultLabelForItem(ItemType.Water);
		default:
			// Any other item uses "ItemLabel" + name, which NonLocalizedText or the bare key
			// covers when no translation exists.
			key = "ItemLabel" + t.ToString();
			return TextDisplay.Text(key);
		}
	}

	/// <summary>
	/// Several headers borrow labels of the item, structure, category, tool or action the tip is
	/// about, so they follow renames. The two special messages return null, so they show without a
	/// header.
	/// </summary>
	public static string HeaderForProTip(ProTip t)
	{
		switch (t)
		{
		case ProTip.Welcome:
			return TextDisplay.Text("WelcomeHeader");
		case ProTip.SteamPower:
			return TextDisplay.GetLabel(ItemType.KnowledgeSteamPower);
		case ProTip.Farming:
			return TextDisplay.GetLabel(ItemType.KnowledgeFarming);
		case ProTip.ManaTransmission:
			return TextDisplay.GetLabel(ItemType.KnowledgeMagicTransmission);
		case ProTip.ManaPower:
			return TextDisplay.GetLabel(ItemType.KnowledgeManaPower);
		case ProTip.Chutes:
			return TextDisplay.GetLabel(StructureType.Chute);
		case ProTip.Logistics:
			return TextDisplay.GetLabel(ItemType.KnowledgeLogicIntermediate);
		case ProTip.Rails:
			return TextDisplay.GetLabel(ItemType.KnowledgeRailway);
		case ProTip.RailStops:
			return TextDisplay.LabelForBuildCategoryType(BuildCategoryType.RailControl);
		case ProTip.MoveTool:
			return TextDisplay.LabelForCursorTool(CursorTool.Move);
		case ProTip.RotateTool:
			return TextDisplay.LabelForGameAction("PlayerActionObjectRotate");
		case ProTip.CopyCursor:
			return TextDisplay.LabelForGameAction("PlayerActionCopyCursorHighlight");
		case ProTip.ItemFilter:
			return TextDisplay.Text("ItemFilter");
		case ProTip.HouseCapacity:
			return TextDisplay.Text("PopulationCap");
		case ProTip.Campaign1_IntroMessage1:
			return TextDisplay.FormattedString("FormattedCampaignLevel", TextDisplay.LocalizedNumber(1, true));
        case ProTip.SpecialMessageElixirTrades:
        case ProTip.SpecialMessageReactor:
            return null;
		default:
			return TextDisplay.Text("ProTipHeader" + t.ToString());
		}
	}

	/// <summary>
	/// Picks a text key per tip; three tips return their text at once. The rest may insert the
	/// player's current input bindings, so every tip that gets past the switch reads
	/// CustomCursor.Instance.userInput, which must exist then.
	/// </summary>
	public static string TextForProTip(ProTip t)
	{
		string key;
		switch (t)
		{
		case ProTip.Welcome:
			key = "WelcomeMessage";
			break;
		case ProTip.SteamPower:
			key = "TutorialPopupSteamGenerator";
			break;
		case ProTip.Farming:
			key = "TutorialPopupFarming";
			break;
		case ProTip.ManaTransmission:
			key = "TutorialPopupManaTransmission";
			break;
		case ProTip.ManaPower:
			key = "TutorialPopupManaPower";
			break;
		case ProTip.Chutes:
			key = "TutorialPopupChutes";
			break;
		case ProTip.Belts:
			key = "TutorialPopupConveyorBelts";
			break;
		case ProTip.Logistics:
			key = "TutorialPopupLogisticBlocks";
			break;
		case ProTip.Rails:
			key = "TutorialPopupRails";
			break;
		case ProTip.WorkerDrag:
			key = "TutorialPopupWorkerDragCommand";
			break;
		case ProTip.Campaign1_IntroMessage1:
			return TextDisplay.Text("Campaign1_IntroMessage1");
		case ProTip.SpecialMessageElixirTrades:
			return TextDisplay.Text("MessageElixirTrades");
		case ProTip.SpecialMessageReactor:
			return TextDisplay.Text("MessageReactor");
		default:
			key = "ProTip" + t.ToString();
			break;
		}
		// RotateTool, ClearChutes, SelectHotbarPresets and CopyCursor are not switch cases, so
		// their keys are "ProTip" + name. Their translations must have placeholders for the
		// binding labels passed below: one, one, four ({0} to {3}) and one.
		GameActionSet activeActionSet = CustomCursor.Instance.userInput.activeActionSet;
		if (t == ProTip.RotateTool)
		{
			return TextDisplay.FormattedString(key, GameActionSet.LabelForActionBinding(activeActionSet.ObjectRotate));
		}
		if (t == ProTip.ClearChutes)
		{
			return TextDisplay.FormattedString(key, GameActionSet.LabelForActionBinding(activeActionSet.TogglePickUpItemCursor));
		}
		if (t == ProTip.SelectHotbarPresets)
		{
			return TextDisplay.FormattedString(key, new string[]
			{
				GameActionSet.LabelForActionBinding(activeActionSet.ActivateHotbarGroup1),
				GameActionSet.LabelForActionBinding(activeActionSet.ActivateHotbarGroup2),
				GameActionSet.LabelForActionBinding(activeActionSet.ActivateHotbarGroup3),
				GameActionSet.LabelForActionBinding(activeActionSet.ActivateHotbarGroup4)
			});
		}
		if (t == ProTip.CopyCursor)
		{
			return TextDisplay.FormattedString(key, GameActionSet.LabelForActionBinding(activeActionSet.PipetteTool));
		}
		return TextDisplay.Text(key);
	}

	public static string LabelForNaturalResource(NaturalResource t)
	{
		return GameManager.Instance.ruleSet.DerivedNameForEntity(EntityId.FromNaturalResource(t));
	}

	/// <summary>
	/// Converts the item to its natural resource first, so both overloads end at the same rule-set
	/// name.
	/// </summary>
	public static string LabelForNaturalResource(ItemType t)
	{
		return TextDisplay.LabelForNaturalResource(Item.NaturalResourceFromItem(t));
	}

	public static string DefaultLabelForNaturalResource(NaturalResource t)
	{
		return TextDisplay.DefaultLabelForNaturalResource(Item.ItemFromNaturalResource(t));
	}

	/// <summary>
	/// Exactly ten resource items, wood, four gems, two fruits, coal, iron ore and gold, have their
	/// own "ResourceLabel" keys. Every other item shows its rule-set item name.
	/// </summary>
	public static string DefaultLabelForNaturalResource(ItemType t)
	{
		if (t != ItemType.Wood && t != ItemType.GemRed && t != ItemType.GemYellow && t != ItemType.GemAqua && t != ItemType.GemPurple && t != ItemType.Apple && t != ItemType.Pear && t != ItemType.Coal && t != ItemType.IronOre && t != ItemType.Gold)
		{
			return TextDisplay.LabelForItem(t);
		}
		return TextDisplay.Text("ResourceLabel" + t.ToString());
	}

	/// <summary>
	/// The water, fertilizer and pickaxe actions reuse the descriptions of their matching utility
	/// items. Every other action gives null.
	/// </summary>
	public static string DescriptionForFarmingAction(FarmingAction f)
	{
		switch (f)
		{
		case FarmingAction.ApplyWater:
			return TextDisplay.DescriptionForItem(ItemType.UtilityApplyWater);
		case FarmingAction.ApplyFertilizer:
			return TextDisplay.DescriptionForItem(ItemType.UtilityApplyFertilizer);
		case FarmingAction.ApplyPickaxe:
			return TextDisplay.DescriptionForItem(ItemType.UtilityApplyPickaxe);
		default:
			return null;
		}
	}

	/// <summary>
	/// Combines the work units label with a signed boost inserted into the "PerSecond" format. For
	/// example 0.5 goes through SignedModifier as "+ .5" and is placed into that format after the
	/// label and a space.
	/// </summary>
	public static string WorkUnitsBoostTooltip(float amount)
	{
		string workUnitsLabel = TextDisplay.LabelForItem(ItemType.UtilityWorkUnits);
		string boostText = TextDisplay.FormattedString("PerSecond", TextDisplay.BoostString(amount, true));
		return workUnitsLabel + " " + boostText;
	}

	public static string DescriptionForItem(ItemType t)
	{
		// Default physical items return null before the switch, so no case below applies to them.
		if (Item.IsDefaultPhysicalItem(t, false))
		{
			return null;
		}
		switch (t)
		{
		// All currencies and research points share one description, and the gem, shard, purified
		// and depleted crystal families each share one.
		case ItemType.Gold:
		case ItemType.RedCoin:
		case ItemType.BlueCoin:
		case ItemType.PurpleCoin:
		case ItemType.ResearchPointsGeneral:
		case ItemType.ResearchPointsIndustry:
		case ItemType.ResearchPointsNature:
		case ItemType.ResearchPointsMagic:
		case ItemType.ResearchPointsFire:
		case ItemType.ResearchPointsWater:
		case ItemType.ResearchPointsEarth:
		case ItemType.ResearchPointsAir:
			return TextDisplay.Text("ItemDescriptionCurrency");
		case ItemType.GemRed:
		case ItemType.GemYellow:
		case ItemType.GemAqua:
		case ItemType.GemPurple:
			return TextDisplay.Text("ItemDescriptionElementalOre");
		case ItemType.FireShard:
		case ItemType.WaterShard:
		case ItemType.EarthShard:
		case ItemType.AirShard:
			return TextDisplay.Text("ItemDescriptionShard");
		case ItemType.PurifiedFire:
		case ItemType.PurifiedWater:
		case ItemType.PurifiedEarth:
		case ItemType.PurifiedAir:
			return TextDisplay.Text("ItemDescriptionPurifiedCrystal");
		case ItemType.DepletedFire:
		case ItemType.DepletedWater:
		case ItemType.DepletedEarth:
		case ItemType.DepletedAir:
			return TextDisplay.Text("ItemDescriptionDepletedCrystal");
		// Booster upgrades describe their speed gain from the rate held in Data or the rule set,
		// through WorkUnitsBoostTooltip. Grain mill and pasture upgrades use a fixed 0.5.
		case ItemType.UpgradeAddFireBooster:
		case ItemType.UpgradeAddWaterBooster:
		case ItemType.UpgradeAddAirBooster:
		case ItemType.UpgradeAddEarthBooster:
		case ItemType.UtilityElementalFireBoost:
		case ItemType.UtilityElementalWaterBoost:
		case ItemType.UtilityElementalEarthBoost:
		case ItemType.UtilityElementalAirBoost:
			return TextDisplay.WorkUnitsBoostTooltip(Data.ElementalBoosterBonusRate);
		case ItemType.UpgradeAddSteamBooster:
		case ItemType.UtilitySteamBoost:
			return TextDisplay.WorkUnitsBoostTooltip(Data.SteamBoosterBonusRate);
		case ItemType.UpgradeAddYellowCoinBooster:
			return TextDisplay.WorkUnitsBoostTooltip(Data.YellowCoinBoosterBonusRate);
		case ItemType.UpgradeAddRedCoinBooster:
			return TextDisplay.WorkUnitsBoostTooltip(Data.RedCoinBoosterBonusRate);
		case ItemType.UpgradeAddBlueCoinBooster:
			return TextDisplay.WorkUnitsBoostTooltip(Data.BlueCoinBoosterBonusRate);
		case ItemType.UpgradeAddPurpleCoinBooster:
			return TextDisplay.WorkUnitsBoostTooltip(Data.PurpleCoinBoosterBonusRate);
		case ItemType.GrainMillUpgrade:
			return TextDisplay.WorkUnitsBoostTooltip(0.5f);
		case ItemType.PastureUpgrade:
			return TextDisplay.WorkUnitsBoostTooltip(0.5f);
		case ItemType.HouseUpgrade:
			// HouseUpgrade inserts 10 percent into its translation. Speed research below inserts
			// 25 or 50 percent, or the move speed bonus held in Data.
			return TextDisplay.FormattedString("ItemDescriptionHouseUpgrade", TextDisplay.Percent(0.1f));
		case ItemType.UpgradeOmnistoneBonus:
			return TextDisplay.WorkUnitsBoostTooltip(GameManager.Instance.BonusPerOmnistoneLevel());
		case ItemType.BaseUpgrade:
			return TextDisplay.Text("ItemDescriptionBaseUpgrade");
		case ItemType.BarnUpgrade:
			return TextDisplay.Text("ItemDescriptionBarnUpgrade");
		case ItemType.KnowledgeGlobalSpeed:
			return TextDisplay.FormattedString("ItemDescription" + t.ToString(), TextDisplay.Percent(0.25f));
		case ItemType.KnowledgeOmniTempleSpeed:
		case ItemType.KnowledgeFireTempleSpeed:
		case ItemType.KnowledgeWaterTempleSpeed:
		case ItemType.KnowledgeEarthTempleSpeed:
		case ItemType.KnowledgeAirTempleSpeed:
		case ItemType.KnowledgeFireShrineSpeed:
		case ItemType.KnowledgeWaterShrineSpeed:
		case ItemType.KnowledgeEarthShrineSpeed:
		case ItemType.KnowledgeAirShrineSpeed:
		case ItemType.KnowledgeRechargerSpeed:
			return TextDisplay.FormattedString("ItemDescription" + t.ToString(), TextDisplay.Percent(0.5f));
		case ItemType.KnowledgeManaPipeSpeed:
			return TextDisplay.FormattedString("ItemDescription" + t.ToString(), TextDisplay.Percent(Data.ManaMoveSpeedBonus));
		case ItemType.KnowledgeOmniPipeSpeed:
			return TextDisplay.FormattedString("ItemDescription" + t.ToString(), TextDisplay.Percent(Data.OmniPipeMoveSpeedBonus));
		case ItemType.KnowledgeBeltSpeed:
			return TextDisplay.FormattedString("ItemDescription" + t.ToString(), TextDisplay.Percent(Data.BeltMoveSpeedBonus));
		case ItemType.KnowledgeHouseMax:
			return TextDisplay.FormattedString("ItemDescription" + t.ToString(), TextDisplay.LocalizedNumber(Data.HouseMaxResearchBonus, true));
		case ItemType.RailTilePowered:
			return TextDisplay.DescriptionForStructure(StructureType.RailPowered);
		case ItemType.WaterPipe:
			return TextDisplay.DescriptionForStructure(StructureType.WaterPipe);
		// Null means the item has no description at all, while the default branch gives an empty
		// string for a missing translation. Water and Fertilizer get null here.
		case ItemType.Invalid:
			return TextDisplay.Text("ItemDescriptionNothing");
		case ItemType.Water:
		case ItemType.Fertilizer:
			return null;
		default:
		{
			string key = "ItemDescription" + t.ToString();
			if (LocalizationManager.HasLocalizedValueForKey(key))
			{
				return TextDisplay.Text(key);
			}
			return string.Empty;
		}
		}
	}

	/// <summary>
	/// Built-in files are labelled as presets. ExportMethod.LocalFiles reuses this label, so
	/// exporting and loading local files share one word.
	/// </summary>
	public static string LabelForFileSource(FileSource sourceMethod)
	{
		if (sourceMethod == FileSource.BuiltIn)
		{
			return TextDisplay.Text("Preset");
		}
		return TextDisplay.Text("FileSource" + sourceMethod.ToString());
	}

	public static string LabelForExportMethod(ExportMethod exportMethod)
	{
		if (exportMethod == ExportMethod.LocalFiles)
		{
			return TextDisplay.LabelForFileSource(FileSource.LocalFiles);
		}
		return TextDisplay.Text("ExportMethod" + exportMethod.ToString());
	}

	/// <summary>
	/// Six file types reuse the matching create-game property labels. Save files, map generation
	/// settings and unlisted types use "FileType" + name.
	/// </summary>
	public static string LabelForFileType(FileType fileType)
	{
		switch (fileType)
		{
		case FileType.Scenario:
			return TextDisplay.GetLabelForCreateGameProperty(CreateGameProperty.Scenario);
		case FileType.Biome:
			return TextDisplay.GetLabelForCreateGameProperty(CreateGameProperty.Biome);
		case FileType.StartingMap:
			return TextDisplay.GetLabelForCreateGameProperty(CreateGameProperty.StartingMap);
		case FileType.RuleSet:
			return TextDisplay.GetLabelForCreateGameProperty(CreateGameProperty.RuleSet);
		case FileType.StartState:
			return TextDisplay.GetLabelForCreateGameProperty(CreateGameProperty.StartState);
		case FileType.VictoryConditions:
			return TextDisplay.GetLabelForCreateGameProperty(CreateGameProperty.VictoryConditions);
		case FileType.SaveFile:
		case FileType.MapGenSettings:
		default:
			return TextDisplay.Text("FileType" + fileType.ToString());
		}
	}

	public static string LabelForSortMode(FileSortMethod sortMethod)
	{
		return TextDisplay.Text("FileSortMethod" + sortMethod.ToString());
	}

	/// <summary>
	/// Forestry, Mining and Farming show the rule-set names of their knowledge items. None uses the
	/// generic word and the rest use KeyTownSpecialty, which is "TownSpecialty", plus the name.
	/// </summary>
	public static string LabelForTownSpecialty(TownSpecialty specialty)
	{
		if (specialty == TownSpecialty.None)
		{
			return TextDisplay.Text("None");
		}
		if (specialty == TownSpecialty.Forestry)
		{
			return TextDisplay.LabelForItem(ItemType.KnowledgeForestry);
		}
		if (specialty == TownSpecialty.Mining)
		{
			return TextDisplay.LabelForItem(ItemType.KnowledgeMining);
		}
		if (specialty == TownSpecialty.Farming)
		{
			return TextDisplay.LabelForItem(ItemType.KnowledgeFarming);
		}
		return TextDisplay.Text(TextDisplay.KeyTownSpecialty + specialty.ToString());
	}

	/// <summary>
	/// None gives null. Commerce gets "TownSpecialtyDesc" + "Commerce". Every other specialty gets
	/// the text of the bare "TownSpecialtyDesc" key.
	/// </summary>
	public static string DescriptionForTownSpecialty(TownSpecialty specialty)
	{
		if (specialty != TownSpecialty.None)
		{
			if (specialty == TownSpecialty.Commerce)
			{
				return TextDisplay.Text(TextDisplay.KeyTownSpecialtyDesc + specialty.ToString());
			}
			return TextDisplay.Text(TextDisplay.KeyTownSpecialtyDesc);
		}
		else
		{
			return null;
		}
	}

	/// <summary>
	/// Modes with a fixed key or a borrowed category or tool label come first. The view, selection,
	/// move and alt-cursor modes listed at the end take their text from
	/// UserInput.TextForActionMode. Every other mode uses "PlayerActionMode" + name.
	/// </summary>
	public static string LabelForPlayerActionMode(PlayerActionMode mode)
	{
		if (mode == PlayerActionMode.Build)
		{
			return TextDisplay.Text("Build");
		}
		if (mode == PlayerActionMode.QuickBuild)
		{
			return TextDisplay.Text("QuickBuild");
		}
		if (mode == PlayerActionMode.IncreaseCursorToolSize)
		{
			return TextDisplay.Text("PlayerActionIncreaseToolSize");
		}
		if (mode == PlayerActionMode.DecreaseCursorToolSize)
		{
			return TextDisplay.Text("PlayerActionDecreaseToolSize");
		}
		if (mode == PlayerActionMode.NewResearchAvailable)
		{
			return TextDisplay.Text("UnlockNotificationNewResearch");
		}
		if (mode == PlayerActionMode.ShowTutorial)
		{
			return TextDisplay.Text("Tutorial");
		}
		if (mode == PlayerActionMode.Tools)
		{
			return TextDisplay.LabelForBuildCategoryType(BuildCategoryType.Tools);
		}
		if (mode == PlayerActionMode.PickUpItem)
		{
			return TextDisplay.LabelForCursorTool(CursorTool.PickUpItem);
		}
		if (mode == PlayerActionMode.VictoryConditions)
		{
			return TextDisplay.Text("PlayerActionVictoryConditionsMenu");
		}
		if (mode == PlayerActionMode.Remove)
		{
			return TextDisplay.LabelForCursorTool(CursorTool.RemoveBlockFilter);
		}
		if (mode == PlayerActionMode.Status)
		{
			return TextDisplay.Text("Status");
		}
		if (mode == PlayerActionMode.ShowTutorial)
		{
			return TextDisplay.Text("Tutorial");
		}
		if (mode != PlayerActionMode.ToggleGridView && mode != PlayerActionMode.ViewSteam && mode != PlayerActionMode.ViewWater && mode != PlayerActionMode.ViewMana && mode != PlayerActionMode.ViewOmni && mode != PlayerActionMode.ViewMining && mode != PlayerActionMode.ViewGrid && mode != PlayerActionMode.Move && mode != PlayerActionMode.ColumnSelect && mode != PlayerActionMode.BlockSelect && mode != PlayerActionMode.RemoveResource && mode != PlayerActionMode.AltCursor && mode != PlayerActionMode.AltCursorReverse)
		{
			return TextDisplay.Text("PlayerActionMode" + mode.ToString());
		}
		return UserInput.TextForActionMode(mode);
	}

	/// <summary>
	/// Puts the level text before the item label, the reverse of FormattedLevelAbbreviation(string,
	/// int). The level goes through plain ToString, not LocalizedNumber.
	/// </summary>
	public static string LabelForLeveledKnowledge(ItemType knowledgeType, int level)
	{
		string levelText = TextDisplay.FormattedString("FormattedLevelAbbreviation", level.ToString());
		return string.Format("{0} {1}", levelText, TextDisplay.LabelForItem(knowledgeType));
	}

	/// <summary>
	/// A null recipe gives the fixed English "No Recipe". Attaching a rail car is labelled with
	/// "Add" and the first output's conveyor name. If that recipe has no outputs the loop body
	/// never runs and the rule-set name is used.
	/// </summary>
	public static string LabelForRecipe(Recipe recipe)
	{
		if (recipe == null)
		{
			return "No Recipe";
		}
		if (recipe.type == RecipeType.AttachRailCar)
		{
			foreach (ItemCount itemCount in recipe.cachedOutput)
			{
				return TextDisplay.Text("Add") + " " + TextDisplay.LabelForItemConveyor(itemCount.itemType);
			}
		}
		return GameManager.Instance.ruleSet.DerivedNameForEntity(EntityId.FromRecipe(recipe.type));
	}

	/// <summary>
	/// Checks run in this order: override key, trade, research, generic categories, market recipe
	/// types, then the "Recipe" + type key. The override key is also prefixed with "Recipe", so an
	/// override "Foo" looks up "RecipeFoo".
	/// </summary>
	public static string DefaultLabelForRecipe(Recipe recipe)
	{
		if (recipe == null)
		{
			return "No Recipe";
		}
		if (recipe.overrideLocalizationKey != null)
		{
			return TextDisplay.Text("Recipe" + recipe.overrideLocalizationKey);
		}
		if (recipe.category == RecipeCategory.Trade)
		{
			return TextDisplay.Text("RecipeTrade");
		}
		if (recipe.category == RecipeCategory.Research)
		{
			// A research recipe is named after its first output, so research and the knowledge
			// item it grants show the same name. A research recipe with no outputs shows the fixed
			// English "No Research Output".
			if (recipe.cachedOutput.Count > 0)
			{
				return TextDisplay.LabelForItem(recipe.cachedOutput[0].itemType);
			}
			return "No Research Output";
		}
		else
		{
			if (recipe.category == RecipeCategory.DefaultItem || recipe.category == RecipeCategory.Upgrade || recipe.category == RecipeCategory.ProductionBooster || recipe.category == RecipeCategory.ProductionUpgrade || recipe.category == RecipeCategory.InventoryIncrease || recipe.category == RecipeCategory.Trigger || recipe.category == RecipeCategory.Agent || recipe.category == RecipeCategory.Utility)
			{
				return recipe.GenericLabel();
			}
			// Buying and all selling recipes at markets share one "RecipeSellGoods" label.
			if (recipe.type == RecipeType.BuyGoods || recipe.type == RecipeType.SellFoodMarketGoods || recipe.type == RecipeType.SellGeneralStoreGoods || recipe.type == RecipeType.SellMedicinalGoods || recipe.type == RecipeType.SellSpecialtyGoods || recipe.type == RecipeType.SellOmniTempleSpareItems)
			{
				return TextDisplay.Text("RecipeSellGoods");
			}
			return TextDisplay.Text("Recipe" + recipe.type.ToString());
		}
	}

	public static string LabelForRecipeType(RecipeType r)
	{
		return GameManager.Instance.ruleSet.DerivedNameForEntity(EntityId.FromRecipe(r));
	}

	/// <summary>
	/// A missing recipe is logged as an error, then passed on as null, so the label becomes "No
	/// Recipe" rather than an exception.
	/// </summary>
	public static string DefaultLabelForRecipeType(RecipeType r)
	{
		Recipe recipe = Crafting.GetRecipe(r);
		if (recipe == null)
		{
			Debug.LogError("Could not find recipe for " + r.ToString());
		}
		return TextDisplay.DefaultLabelForRecipe(recipe);
	}

	/// <summary>
	/// Produces three lines: booster name, cost and boost. Both values go into the "PerSecond"
	/// format. The cost is the raw float from string.Format, and the boost comes from
	/// SignedModifier, for example "+ 2". Each FormattedKeyValue returns a finished string, so the
	/// second call reusing the shared builder does not alter costLine.
	/// </summary>
	public static string CoinBoosterDetails(ItemType boosterType, float costPerSecond, float boostPerSecond)
	{
		string perSecondFormat = TextDisplay.Text("PerSecond");
		string boosterLabel = TextDisplay.LabelForItem(boosterType);
		string costText = string.Format(perSecondFormat, costPerSecond);
		string costLine = TextDisplay.FormattedKeyValue("Cost", costText);
		string boostText = string.Format(perSecondFormat, TextDisplay.SignedModifier(boostPerSecond));
		string boostLine = TextDisplay.FormattedKeyValue("ItemLabelUtilityWorkUnits", boostText);
		return string.Format("{0}\n{1}\n{2}", boosterLabel, costLine, boostLine);
	}

	public static string ResearchCompletionMessage(RecipeType researchRecipe)
	{
		return TextDisplay.FormattedKeyValue("MenuCompletedResearch", TextDisplay.LabelForRecipeType(researchRecipe));
	}

	/// <summary>
	/// Appends three ASCII dots to the localized text, not a single ellipsis character.
	/// </summary>
	public static string Ellipsis(string key)
	{
		return TextDisplay.Text(key) + "...";
	}

	/// <summary>
	/// Resolves a key in order: null gives an empty string, then the current language, then the
	/// English value wrapped in asterisks such as "*Build*", then NonLocalizedText. When
	/// debugLocalization is on, a key missing in the current language shows as "*N/A*" + key
	/// instead of falling back to English.
	/// </summary>
	public static string Text(string key)
	{
		if (key == null)
		{
			return string.Empty;
		}
		string localized = LocalizationManager.LocalizedValueForKey(key);
		if (localized == null)
		{
			if (TextDisplay.debugLocalization)
			{
				return "*N/A*" + key;
			}
			localized = LocalizationManager.EnglishValueForKey(key);
			if (localized == null)
			{
				// NonLocalizedText's result is returned as is, without the newline conversion or
				// debug prefix applied below. An unknown key therefore reaches the screen as the
				// key itself.
				return TextDisplay.NonLocalizedText(key);
			}
			localized = "*" + localized + "*";
		}
		// Turns the two-character sequence backslash-n into a real line break, but only in values
		// longer than 20 characters. A shorter value keeps the backslash and letter.
		if (localized.Length > 20)
		{
			localized = localized.Replace("\\n", "\n");
		}
		if (TextDisplay.debugLocalization)
		{
			// In debug mode every resolved value is prefixed with the language preference in
			// brackets, so mixed-language screens can be spotted.
			return "[" + Preferences.ValueForKey("PrefInterfaceKeyLanguage") + "]" + localized;
		}
		return localized;
	}

	/// <summary>
	/// Built-in English for keys that may lack a translation, mostly item, filter and logic
	/// operator descriptions. Text reaches it only after both the current language and English
	/// lookups give null. Any other key is returned unchanged.
	/// </summary>
	public static string NonLocalizedText(string s)
	{
		switch (s)
		{
		case "ItemDescriptionFilterAnything":
			return "Any item can be used for this ingredient";
		case "ItemDescriptionFilterCrushable":
			return "Mana Stones that contain various Elemental shards";
		case "ItemDescriptionFilterCrushResult":
			return "Extracts mana shards from ore";
		case "ItemDescriptionFilterChargedElement":
			return "A purified mana crystal containing all of its charge";
		case "ItemDescriptionFilterDepletedElement":
			return "A purified mana crystal that has been depleted of its charge";
		case "ItemDescriptionFilterFuel":
			return "Any burnable item (wood, coal)";
		case "ItemDescriptionFilterPackable":
			return "4 of the same item";
		case "ItemDescriptionFilterPackage":
			return "A crate containing 4 of the same items, can be Unpacked into component items";
		case "ItemDescriptionFilterPurifiedElement":
			return "Any item in purified elemental form";
		case "ItemDescriptionFilterRollable":
			return "Can be deposited into a Chute";
		case "ItemDescriptionFilterSellable":
			return "Can be sold at Market";
		case "ItemDescriptionFilterFarmOutput":
			return "Randomly harvests agricultural products from surrounding resources";
		case "ItemDescriptionFilterForesterOutput":
			return "Randomly harvests Wood from surrounding trees";
		case "ItemDescriptionFilterMineOutput":
			return "Randomly harvests Stone and Ore from surrounding tiles";
		case "ItemDescriptionUtilityPopulationSize":
			return "Population Capacity provided by Houses";
		case "ItemDescriptionUtilityHappiness":
			return "Minimum Happiness required to activate";
		case "ItemDescriptionUtilitySellToHouses":
			return "Sells any goods item to nearby house with highest demand.";
		case "ItemDescriptionUtilityHouseGoods":
			return "Goods that can be sold to houses";
		case "ItemDescriptionUtilityProductionTime":
			return "The base production time (in seconds) that a recipe will take to complete. The actual time can be modified by upgrades, happiness, number of workers, and various other conditions.";
		case "ItemDescriptionUtilityApplyWater":
			return "Adds Water to nearby Farm Tiles, which speeds regrowth of crops";
		case "ItemDescriptionUtilityApplyFertilizer":
			return "Adds Fertilizer to nearby Farm Tiles, which speeds regrowth of crops";
		case "ItemDescriptionUtilityManaPower":
			return "Power provided from Mana Crystals transmitted through Mana Pipes";
		case "ItemDescriptionUtilityElementalFirePower":
			return "Power provided from Fire Crystals transmitted through Mana Pipes";
		case "ItemDescriptionUtilityElementalWaterPower":
			return "Power provided from Water Crystals transmitted through Mana Pipes";
		case "ItemDescriptionUtilityElementalEarthPower":
			return "Power provided from Earth Crystals transmitted through Mana Pipes";
		case "ItemDescriptionUtilityElementalAirPower":
			return "Power provided from Air Crystals transmitted through Mana Pipes";
		case "ItemDescriptionUtilityElementalFireBoost":
			return "Grants additional production boost when charged with transmitted Fire crystals";
		case "ItemDescriptionUtilityElementalWaterBoost":
			return "Grants additional production boost when charged with transmitted Water crystals";
		case "ItemDescriptionUtilityElementalEarthBoost":
			return "Grants additional production boost when charged with transmitted Earth crystals";
		case "ItemDescriptionUtilityElementalAirBoost":
			return "Grants additional production boost when charged with transmitted Air crystals";
		case "ItemDescriptionUtilityRegenerateResources":
			return "Regenerates the supply of a nearby natural resource like minerals or ores";
		case "ItemDescriptionUtilityManaPipeItem":
			return "A Purified mana crystal is sent into Mana Pipes where it can be used for Mana Power, then returned via Mana Receivers";
		case "ItemDescriptionUpgradeAddFireBooster":
			return "Allows you to boost production speed using transmitted Fire Crystals";
		case "ItemDescriptionUpgradeAddWaterBooster":
			return "Allows you to boost production speed using transmitted Water Crystals";
		case "ItemDescriptionUpgradeAddEarthBooster":
			return "Allows you to boost production speed using transmitted Earth Crystals";
		case "ItemDescriptionUpgradeAddAirBooster":
			return "Allows you to boost production speed using transmitted Air Crystals";
		case "ItemDescriptionFilterSchoolKnowledge":
			return "Items that can preserve learned knowledge, a critical ingredient in all research recipes.";
		case "ItemDescriptionFilterHouseFood":
			return "Category of consumer goods that can be eaten, a basic requirement for all houses.";
		case "ItemDescriptionFilterHouseShelter":
			return "Category of consumer goods that provide structural support & repair.";
		case "ItemDescriptionFilterHouseClothing":
			return "Category of consumer goods that can be worn for warmth or protection.";
		case "ItemDescriptionFilterHouseMedicine":
			return "Category of consumer goods that have a restorative benefit.";
		case "ItemDescriptionFilterHouseLuxury":
			return "Category of consumer goods that have magical properties. Only required by advanced houses.";
		case "ItemDescriptionFilterMarketFood":
			return "Items that can be eaten for nutrition";
		case "ItemDescriptionFilterMarketGeneralGoods":
			return "General household supplies";
		case "ItemDescriptionFilterMarketHospital":
			return "Healing items";
		case "ItemDescriptionFilterMarketSpecialtyGoods":
			return "Items for luxury or entertainment";
		case "ItemDescriptionFilterCategoryFoodGrain":
			return "Food produced from wheat";
		case "ItemDescriptionFilterCategoryFoodMeat":
			return "Animal products";
		case "ItemDescriptionFilterCategoryFoodVeggies":
			return "An assortment of fruit and vegetables";
		case "ItemDescriptionFilterCategoryFoodDelicacies":
			return "Dairy & Delicacies";
		case "ItemDescriptionFilterCategoryGeneralHardware":
			return "Materials";
		case "ItemDescriptionFilterCategoryGeneralClothing":
			return "Clothing";
		case "ItemDescriptionFilterCategoryGeneralTools":
			return "Items that assist in various worker tasks";
		case "ItemDescriptionFilterCategoryGeneralGadgets":
			return "Items that help automate the transport of goods";
		case "ItemDescriptionFilterCategoryMedicineWearable":
			return "Items that can be worn to aid healing";
		case "ItemDescriptionFilterCategoryMedicineConsumable":
			return "Medicine that can be eaten or drank";
		case "ItemDescriptionFilterCategoryMedicineSalve":
			return "Medicine that can be applied to the skin";
		case "ItemDescriptionFilterCategoryMedicineMagic":
			return "Items to maintain good luck";
		case "ItemDescriptionFilterCategorySpecialtyGadgets":
			return "Gadgets";
		case "ItemDescriptionFilterCategorySpecialtyMagic":
			return "Magic";
		case "ItemDescriptionFilterCategorySpecialtyJewelry":
			return "Jewelry";
		case "ItemDescriptionKnowledgeFirePurification":
			return "Unlocks powerful magical technology and valuable items that use Purified Fire Crystals";
		case "ItemDescriptionKnowledgeWaterPurification":
			return "Unlocks powerful magical technology and valuable items that use Purified Water Crystals";
		case "ItemDescriptionKnowledgeEarthPurification":
			return "Unlocks powerful magical technology and valuable items that use Purified Earth Crystals";
		case "ItemDescriptionKnowledgeAirPurification":
			return "Unlocks powerful magical technology and valuable items that use Purified Air Crystals";
		case "ItemDescriptionKnowledgeElementalismAdvanced":
			return "Unlocks a Mana Reactor to combine purified Elemental crystals into powerful Omnistones";
		case "ItemDescriptionKnowledgeBakery":
			return "Unlocks Bakery for prodicing more valuable goods for sale";
		case "ItemDescriptionKnowledgeBoatbuilding":
			return "Unlocks fishing boats that can travel on water surfaces and harvest lots of Fish";
		case "ItemDescriptionKnowledgeFarming":
			return "Unlocks Farm to automatically produce grain";
		case "ItemDescriptionKnowledgeForestry":
			return "Unlocks Forester to automatically produce Wood";
		case "ItemDescriptionKnowledgeStone":
			return "Unlocks Mason to produce Stone Bricks";
		case "ItemDescriptionKnowledgeMetalwork":
			return "Unlocks Forge to process Iron Ore into more useful materials";
		case "ItemDescriptionKnowledgeRailway":
			return "Unlocks railways and minecart production for high-capacity transport";
		case "ItemDescriptionKnowledgeWood":
			return "Unlocks Workshop and Garage for high-capacity wagons.";
		case "ItemDescriptionKnowledgeMining":
			return "Allows the player to construct Mines that automatically produce a varity of stones and ores";
		case "ItemDescriptionKnowledgeMarket":
			return "Unlocks Market for selling products for Gold";
		case "ItemDescriptionKnowledgePasture":
			return "Unlocks Pasture for producing animal products and fertilizer";
		case "ItemDescriptionKnowledgeWaterPower":
			return "Unlocks water wheels and drive shafts to speed production";
		case "ItemDescriptionKnowledgeMana":
			return "Unlocks Logic research and Mana Forge";
		case "ItemDescriptionKnowledgeMedicine":
			return "Unlocks the ability to farm Herbs and produce valuable Medicinal recipes";
		case "ItemDescriptionKnowledgeSteamPower":
			return "Unlocks Steam engines and pipes to speed production and transport";
		case "ItemDescriptionKnowledgeSpellDestroy":
			return "Destroys tree, rock, or other natural resource block";
		case "ItemDescriptionKnowledgeSpellGrowTree":
			return "Creates a new tree at specified location";
		case "ItemDescriptionKnowledgeMagicPower":
			return "Unlocks magic power and mana pipes to speed production";
		case "ItemDescriptionKnowledgeMagicTransmission":
			return "Allows you to send Purified Mana through overhead pipes to enhance buildings and enchant valuable items";
		case "ItemDescriptionKnowledgeMachinery":
			return "Unlocks machine shop for conveyor belts and auto-harvesters";
		case "ItemDescriptionKnowledgeElementalism":
			return "Unlocks crusher to extract Mana Ores from elemental stones";
		case "ItemDescriptionKnowledgeLogicBasic":
			return "Unlocks one-way blocks and conveyor belts";
		case "ItemDescriptionKnowledgeLogicIntermediate":
			return "Unlocks blocks that can shift and sort items on belts and chutes";
		case "ItemDescriptionKnowledgeLogic":
			return "Unlocks sensors to automatically control gates and switches";
		case "ItemDescriptionKnowledgeGrainProcessing":
			return "Unlocks Grain Mill for producing Flour, and Farming research to create Grain";
		case "ItemDescriptionKnowledgeWoodwork":
			return "Unlocks Workshop for producing Wagons that can carry multiple items";
		case "ItemDescriptionKnowledgeStonework":
			return "Unlocks Stone Mason for producing Roads and supplying Houses";
		case "ItemDescriptionUtilityDisappearedItem":
			return "The item will disappear from the game.";
		case "MathOperatorDescAdd":
			return "Adds input and set value together";
		case "MathOperatorDescSubtract":
			return "Subtracts set value from input value";
		case "MathOperatorDescMultiply":
			return "Multiplies input and set value together";
		case "MathOperatorDescDivide":
			return "Divides input value by set value";
		case "MathOperatorDescEquals":
			return "Outputs true/false based on input value matching set value";
		case "MathOperatorDescNotEquals":
			return "Outputs true/false based on whether input value is different than set value";
		case "MathOperatorDescGreaterThan":
			return "Outputs true/false based on input value being greater than the set value";
		case "MathOperatorDescGreaterEqualThan":
			return "Outputs true/false based on input value being greater than or equal to the set value";
		case "MathOperatorDescLesserThan":
			return "Outputs true/false based on input value being less than the set value";
		case "MathOperatorDescLesserEqualThan":
			return "Outputs true/false based on input value being less than or equal to the set value";
		case "MathOperatorDescModulo":
			return "Returns the remainder of input value divided by set value";
		}
		return s;
	}

	/// <summary>
	/// When true, Text marks keys missing in the current language with "*N/A*" and prefixes every
	/// found value with the language preference.
	/// </summary>
	public static bool debugLocalization = false;

	/// <summary>
	/// Created in Init and shared by the number formatters, FormattedKeyValue(string, string),
	/// SetFractionalInt(Wide) and ReusableStringBuilder. Each user clears it first, so text left in
	/// it by one method is lost at the next use.
	/// </summary>
	private static StringBuilder _stringBuilder;

	/// <summary>
	/// Created on first use by FormattedMultiplier or SignedModifier and shared only by those two.
	/// </summary>
	private static StringBuilder stringBuilderMultiplier;

	/// <summary>
	/// Keyed by the count rounded down to its display step, for example 12300 for 12345, and holds
	/// only suffixed strings for counts of 1000 or more.
	/// </summary>
	private static Dictionary<int, string> CachedFormattedStrings;

	/// <summary>
	/// Keyed by the exact int, or by the value cut to three significant digits for compressed
	/// magnitudes of 10000 and up. Created with the class, so it exists before Init.
	/// </summary>
	private static readonly Dictionary<double, string> CachedFormattedInts = new Dictionary<double, string>(1000);

	/// <summary>
	/// Keyed by the float as a double, cut to 3 or 4 significant digits when compressed. Like
	/// CachedFormattedInts it exists before Init.
	/// </summary>
	private static readonly Dictionary<double, string> CachedFormattedFloats = new Dictionary<double, string>(1000);

	/// <summary>
	/// Holds DefaultLabelForItem's output per item type, filled by CachedLabelForItem.
	/// </summary>
	private static Dictionary<ItemType, string> ItemLookupKeys;

	/// <summary>
	/// Holds DefaultLabelForBuilding's localized labels until ClearLocalizationCache empties it.
	/// </summary>
	private static Dictionary<BuildingType, string> CachedBuildingLabels;

	/// <summary>
	/// Key prefix for town specialty labels; the two fields after it are the description and
	/// tutorial-step prefixes.
	/// </summary>
	private static string KeyTownSpecialty = "TownSpecialty";

	private static string KeyTownSpecialtyDesc = "TownSpecialtyDesc";

	private static string KeyTutorialState = "TutorialState";
}
