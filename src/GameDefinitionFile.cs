using System;
using System.Collections.Generic;
using System.IO;
using FullSerializer;
using UnityEngine;

/// <summary>
/// The shape of the content file: every definition the game starts from, with enum values written
/// by name and item counts as name to count objects. Data reads it once and keeps the defaults.
/// </summary>
[System.Serializable]
public class GameDefinitionFile
{
	public string test;

	public List<StructureDef> structureDefinitions;
	public List<BuildingDef> buildingDefinitions;
	public List<Recipe> recipeDefinitions;
	public List<AgentDefinition> agentDefinitions;
	public List<HouseSellData> sellDefinitions;
	public List<NaturalResourceDef> naturalResourceDefinitions;
	public Dictionary<CursorTool, ItemList> cursorToolCosts;
	// the cursor tools the build menu's Tools category lists
	public List<CursorTool> cursorTools;
	public Dictionary<FarmingAction, ItemList> farmingActionCosts;
	public Dictionary<RecipeType, List<ItemList>> upgradeLevels;

	// filter item to the items and filters it holds
	public Dictionary<ItemType, List<ItemType>> filters;
	public List<ItemType> logicSelectableFilters;
	// satisfaction category to the most happiness it gives at each house level
	public Dictionary<ItemType, int[]> satisfactionCategories;
	// market type to the sell categories it supplies
	public Dictionary<BuildingType, List<ItemType>> marketCategories;
	public List<HappinessRange> happinessRewards;
	public int[] slotCapacityPerBaseLevel;
	public float[] specialtyDoublingChancePerLevel;
	public List<ItemType> civicsResearch;
	public List<BuildCategoryType> buildCategories;
	public Dictionary<StructureType, List<LogicMessageType>> logicMessageTypes;
	public Dictionary<StructureType, List<LogicOutputFunction>> logicOutputFunctions;
	public List<StructureType> permanentlyDisabledStructures;

	// presets
	public List<ResourceGenDef> resourceGenDefinitions;
	public List<ResourceConfig> resourceConfigurations;
	public List<Biome> biomes;
	public Dictionary<StartState, StartConditions> startConditions;
	public Dictionary<VictoryConditionsPreset, VictoryConditions> victoryConditions;
	public Dictionary<RuleSetPreset, RuleSet> ruleSets;
	public Dictionary<MapGenSettingsPreset, MapGenSettings> mapGenSettings;
	public List<VictoryConditions> techLevelConditions;
	public List<VictoryConditions> housingLevelConditions;
	public List<ScenarioEntry> scenarios;

	/// <summary>
	/// A built-in scenario as the content file names it: presets by name and a resource
	/// configuration by index.
	/// </summary>
	[System.Serializable]
	public class ScenarioEntry
	{
		public string localizationKey;
		public string description;
		public StartState startState;
		public RuleSetPreset ruleSet;
		public VictoryConditionsPreset victoryConditions;
		public MapGenSettingsPreset mapGenSettings;
		public int resourceConfig;
	}

	/// <summary>
	/// Item counts in the content file are objects of item names to counts, e.g. {"Wood": 2}.
	/// </summary>
	public class ContentItemListConverter : fsDirectConverter
	{
		public override Type ModelType => typeof(ItemList);

		public override object CreateInstance(fsData data, Type storageType)
		{
			return new ItemList();
		}

		public override fsResult TrySerialize(object instance, out fsData serialized, Type storageType)
		{
			Dictionary<string, fsData> dict = new Dictionary<string, fsData>();
			foreach (KeyValuePair<ItemType, int> kvp in ((ItemList)instance).items)
			{
				dict[kvp.Key.ToString()] = new fsData((long)kvp.Value);
			}
			serialized = new fsData(dict);
			return fsResult.Success;
		}

		public override fsResult TryDeserialize(fsData data, ref object instance, Type storageType)
		{
			if (!data.IsDictionary)
			{
				return fsResult.Fail("Item counts must be an object of item names to counts: " + data);
			}
			ItemList list = (ItemList)instance;
			foreach (KeyValuePair<string, fsData> kvp in data.AsDictionary)
			{
				ItemType t;
				if (!Enum.TryParse(kvp.Key, out t))
				{
					return fsResult.Fail("Unknown item " + kvp.Key);
				}
				list.AddItem(t, (int)kvp.Value.AsInt64);
			}
			return fsResult.Success;
		}
	}

	/// <summary>
	/// Writes the current state out to the given path on the file system.
	/// </summary>
	public void WriteToPath(string path)
	{
		// JsonUtility writes only serializable public fields, with enums as numbers; ReadContent
		// reads the named form.
		string text = JsonUtility.ToJson(this, prettyPrint: true);
		File.WriteAllText(path, text);
	}

	/// <summary>
	/// Returns null when the file does not exist. A file that exists but has bad contents still
	/// reaches JsonUtility.
	/// </summary>
	public static GameDefinitionFile ReadFromPath(string path)
	{
		if (File.Exists(path))
		{
			return JsonUtility.FromJson<GameDefinitionFile>(File.ReadAllText(path));
		}
		return null;
	}

	/// <summary>
	/// Reads the content file with enum names and named item counts. Returns null, with the reason
	/// logged, when the file is missing or does not parse.
	/// </summary>
	public static GameDefinitionFile ReadContent(string path)
	{
		if (!File.Exists(path))
		{
			Debug.LogError("Content file not found: " + path);
			return null;
		}
		fsData data;
		fsResult parse = fsJsonParser.Parse(File.ReadAllText(path), out data);
		if (parse.Failed)
		{
			Debug.LogError("Content file " + path + " does not parse: " + parse.FormattedMessages);
			return null;
		}
		fsSerializer serializer = new fsSerializer();
		serializer.AddConverter(new ContentItemListConverter());
		GameDefinitionFile file = null;
		fsResult result = serializer.TryDeserialize(data, ref file);
		if (result.Failed)
		{
			Debug.LogError("Content file " + path + " does not read: " + result.FormattedMessages);
			return null;
		}
		return file;
	}
}
