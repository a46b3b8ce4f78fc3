/*
 * Defines Unity asset definitions for structures, render meshes and mesh materials, plain data
 * holders for satisfaction categories and sales, a Scenario that builds its sub-settings from
 * presets, and the RuleSet that layers edited values over built-in defaults. RuleSet keeps two
 * stores: per-entity EntityOverride objects keyed by EntityId, and global rules held as boxed
 * PropertyItem values keyed by CreateGameProperty. Each Derived* method checks the matching
 * override first, then a default table on Data.Instance, then a hard-coded constant, and logs an
 * error where no default exists. The DisplayValueFor* methods feed those derived values into
 * TextDisplay to produce UI labels.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;

// SCRIPTABLE DEFS

[CreateAssetMenu(fileName = "Structure Def", menuName = "New Structure Def")]
public class ScriptableStructureDef : ScriptableObject {
	/// <summary>
	/// Serialized fields edited on the asset; the class has no logic of its own, so each field's
	/// meaning comes from the code that reads the asset.
	/// </summary>
	public string type;
	public bool enabled;
	public bool isDirectionAgnostic;
	public bool requiresTerrainBase;
	public StructureCategory category;
	public GroundFillState fillState;
	public AnchorPattern anchorPattern;
	public AnchorPattern externalAnchorPattern;
	public StructureOverlayLayer overlayLayer;
	public StructureEquivalenceLayer equivalenceLayer;
	public NavPathType navTypeForCenter;
	public NavPathType navTypeForTop;
	public WaterPermeability waterPermeability;
	public TerrainType terrainTextureOverwrite;
	public SupportStructureMaterial supportStructureMaterial;
	public SupportStructureModel supportStructureModel;
	public GameObject prefab;
	public Sprite icon;
}

/// <summary>
/// CreateAssetMenu adds this type to the Unity editor's Create menu under the given name, with the
/// given default file name.
/// </summary>
[CreateAssetMenu(fileName = "Render Def", menuName = "New Render Def")]
public class ScriptableRenderDef : ScriptableObject {
	public Mesh mesh;
	public Material material;
	public MeshInstancer instancer;
}

[CreateAssetMenu(fileName = "Mesh Def", menuName = "New Mesh Def")]
public class ScriptableMeshDef : ScriptableObject {
	public Mesh mesh;
	public Texture2D texture;
	public float metallic;
	public float smoothness;
	public float wind;
}

/// <summary>
/// Has no CreateAssetMenu attribute, so it is not offered in the editor's Create menu; it wraps a
/// single TerrainGenBlend so that value can live in an asset.
/// </summary>
public class ScriptableTerrainGenBlend : ScriptableObject {
	public TerrainGenBlend Value;
}

// SAVED PROPERTIES STATES

public class SatisfactionCategory {
	public ItemType satisfactionCategoryType;
	/// <summary>
	/// readonly fixes only the set reference; items can still be added or removed. Membership uses
	/// ItemEqualityComparer rather than default equality.
	/// </summary>
	public readonly HashSet<ItemType> componentItems;
	/// <summary>
	/// Not set by the constructor, so it stays null until assigned.
	/// </summary>
	public int[] maxHappiness;

	public SatisfactionCategory(ItemType categoryType) {
		satisfactionCategoryType = categoryType;
		componentItems = new HashSet<ItemType>(new ItemEqualityComparer());
	}
}

/// <summary>
/// The constructor fills every field except itemType, which keeps its enum default until set
/// separately.
/// </summary>
public class SaleData {
	public ItemType itemType;
	public ItemType currencyType;
	public int currencyAmount;
	public ItemType sellCategory;
	public float categoryFulfillment;
	public float consumptionTime;
	public int marketTier;

	public SaleData(ItemType currencyType, int currencyAmount, ItemType sellCategory, float categoryFulfillment, float consumptionTime, int inMarketTier) {
		this.currencyType = currencyType;
		this.currencyAmount = currencyAmount;
		this.sellCategory = sellCategory;
		this.categoryFulfillment = categoryFulfillment;
		this.consumptionTime = consumptionTime;
		marketTier = inMarketTier;
	}
}

// RULES AND SCENARIO

public class Scenario {
	public string localizationKey;
	public string description;

	public MapGenSettings mapGenSettings;
	public StartState startState;
	public StartConditions startConditions;
	public RuleSet ruleSet;
	public ResourceConfig resourceConfig;
	public VictoryConditions victoryConditions;
	
	/// <summary>
	/// Only startState gets a default; every other setting stays null until assigned or loaded
	/// through one of the Load*Preset methods.
	/// </summary>
	public Scenario() {
		startState = StartState.Default;
	}

	/// <summary>
	/// Each loader first builds a new settings object using the preset's int value as its id, then
	/// calls LoadPreset on it, so any earlier settings object is replaced rather than edited.
	/// </summary>
	public void LoadMapGenSettingsPreset(MapGenSettingsPreset preset) {
		mapGenSettings = new MapGenSettings((int)preset);
		mapGenSettings.LoadPreset(preset);
	}

	public void LoadStartConditionsPreset(StartState preset) {
		startConditions = new StartConditions((int)preset);
		startConditions.LoadPreset(preset);
	}

	public void LoadVictoryConditionsPreset(VictoryConditionsPreset preset) {
		victoryConditions = new VictoryConditions((int)preset);
		victoryConditions.LoadPreset(preset);
	}
}

/// <summary>
/// The id is 0 after Reset, -1 after SetAsCustom, and a preset's int value when loaded from
/// Data.Instance.ruleSets, which is keyed that way.
/// </summary>
public class RuleSet {
	/// <summary>
	/// NonSerialized means serializers that honor the attribute skip this field; LoadFromData
	/// copies it explicitly.
	/// </summary>
	[System.NonSerialized] public int id;
	/// <summary>
	/// Plain flags that count as modified global rules in IsGlobalRuleModified even though they
	/// live outside globalRules.
	/// </summary>
	public bool creativeMode;
	public bool infiniteMarkets;
	public string localizationKey;
	/// <summary>
	/// Not touched by Reset or LoadFromData.
	/// </summary>
	public string derivedFileName;
	public Dictionary<CreateGameProperty, object> globalRules; // globally-applying behaviors for things like transit
	public Dictionary<EntityId, EntityOverride> overrides; // saved behaviors for specific building types/items

	/// <summary>
	/// Leaves both dictionaries null. The read helpers with null checks cope with that, but
	/// GetNextId, GetCurrentOverride, GetOrCreateOverride and several Derived* methods index
	/// overrides directly, so they rely on it having been created first.
	/// </summary>
	public RuleSet() {

	}

	public RuleSet(int id) {
		this.id = id;
		overrides = new Dictionary<EntityId, EntityOverride>();
		// globalRules compares keys with CreateGamePropertyComparer; overrides uses the default
		// equality of EntityId.
		globalRules = new Dictionary<CreateGameProperty, object>(new CreateGamePropertyComparer());
	}

	/// <summary>
	/// Clears the dictionaries in place instead of replacing them, so other holders of the same
	/// dictionary also see them empty.
	/// </summary>
	public void Reset() {
		id = 0;
		creativeMode = false;
		infiniteMarkets = false;
		localizationKey = null;
		if (globalRules != null) {
			globalRules.Clear();
		}

		if (overrides != null) {
			overrides.Clear();
		}
	}

	public void Reset(EntityId idToReset) {
		if (overrides != null) {
			overrides.Remove(idToReset);
		}
	}

	/// <summary>
	/// Probes ids of the given type starting at 1000000 and returns the first one not already in
	/// overrides. For example, if 1000000 and 1000001 are taken, it returns 1000002. Requires
	/// overrides to be non-null.
	/// </summary>
	public EntityId GetNextId(EntityType type) {
		int idVal = 1000000;
		while (true) {
			EntityId testId = new EntityId(idVal, type);
			if (!overrides.ContainsKey(testId)) {
				return testId;
			}
			idVal++;
		}
	}

	/// <summary>
	/// Reverts the property on that entity's override if one exists, and also removes the same key
	/// from the global rules whether or not the entity had an override.
	/// </summary>
	public void Reset(EntityId idToReset, CreateGameProperty propertyToReset) {
		EntityOverride entityOverride;
		if ((overrides != null) && (overrides.TryGetValue(idToReset, out entityOverride))) {
			entityOverride.ResetPropertyToDefault(propertyToReset);
		}
		if (globalRules != null) {
			globalRules.Remove(propertyToReset);
		}
	}

	public void Reset(CreateGameProperty propertyToReset) {

	}

	/// <summary>
	/// Drops the whole override for every id listed under the category in
	/// Crafting.displayCategories. A missing category or a null list changes nothing.
	/// </summary>
	public void Reset(BuildCategoryType buildCategory) {
		if (overrides == null) {
			return;
		}
		List<EntityId> idsInCategory;
		if ((Crafting.displayCategories.TryGetValue(buildCategory, out idsInCategory)) && (idsInCategory != null)) {
			foreach (EntityId inCategory in idsInCategory) {
				overrides.Remove(inCategory);
			}
		}
	}

	public bool IsGlobalRuleModified() {
		// Goes through GetGlobalRules, so this check can create an empty global rules dictionary
		// as a side effect.
		return (creativeMode || infiniteMarkets || (GetGlobalRules().Count > 0));
	}

	public void ResetGlobalRules() {
		creativeMode = false;
		infiniteMarkets = false;
		if (globalRules != null) {
			globalRules.Clear();
		}
	}

	/// <summary>
	/// True as soon as any override key has this type, even if that override holds no changed
	/// values.
	/// </summary>
	public bool IsEntityTypeModified(EntityType testType) {
		if (overrides == null) {
			return false;
		}
		foreach (KeyValuePair<EntityId, EntityOverride> kvp in overrides) {
			if (kvp.Key.type == testType) {
				return true;
			}
		}
		return false;
	}

	public bool IsEntityModified(EntityId entityId) {
		return ((overrides != null) && (overrides.ContainsKey(entityId)));
	}

	/// <summary>
	/// Needs both an override for the entity and that override reporting the property as modified.
	/// </summary>
	public bool IsEntityModified(EntityId entityId, CreateGameProperty property) {
		if (overrides == null) {
			return false;
		}
		EntityOverride entityOverride;
		return ((overrides.TryGetValue(entityId, out entityOverride)) && (entityOverride.IsPropertyModified(property)));
	}

	/// <summary>
	/// Returns false when the category is unknown or none of its ids has an override; overrides is
	/// null-checked per id.
	/// </summary>
	public bool IsItemInDisplayCategoryModified(BuildCategoryType buildCategoryType) {
		List<EntityId> idsInCategory;
		if ((Crafting.displayCategories.TryGetValue(buildCategoryType, out idsInCategory)) && (idsInCategory != null)) {
			foreach (EntityId inCategory in idsInCategory) {
				if ((overrides != null) && (overrides.ContainsKey(inCategory))) {
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Lazily creates the dictionary with the same comparer the int constructor uses, so setters
	/// and LoadFromData never write into a null dictionary.
	/// </summary>
	Dictionary<CreateGameProperty, object> GetGlobalRules() {
		if (globalRules == null) {
			globalRules = new Dictionary<CreateGameProperty, object>(new CreateGamePropertyComparer());
		}
		return globalRules;
	}

	/// <summary>
	/// Calls Reset first so keys left over from earlier state do not survive alongside the copied
	/// ones. derivedFileName is not copied.
	/// </summary>
	public void LoadFromData(RuleSet other) {
		Reset();
		id = other.id;
		creativeMode = other.creativeMode;
		infiniteMarkets = other.infiniteMarkets;
		localizationKey = other.localizationKey;
		if (other.globalRules != null) {
			Dictionary<CreateGameProperty, object> localGlobalRules = GetGlobalRules();
			// Only PropertyItem<int> and PropertyItem<float> values are copied, each through
			// GameUtility.DeepCopyProperty. An entry holding any other type, including
			// PropertyItem<bool>, is not carried over.
			foreach (KeyValuePair<CreateGameProperty, object> kvp in other.globalRules) {
				PropertyItem <int> intItem = kvp.Value as PropertyItem<int>;
				if (intItem != null) {
					localGlobalRules[kvp.Key] = GameUtility.DeepCopyProperty(intItem);
				} else {
					PropertyItem<float> floatItem = kvp.Value as PropertyItem<float>;
					if (floatItem != null) {
						localGlobalRules[kvp.Key] = GameUtility.DeepCopyProperty(floatItem);
					}
				}
			}
		}
		if (other.overrides != null) {
			if (overrides == null) {
				overrides = new Dictionary<EntityId, EntityOverride>();
			}
			foreach (KeyValuePair<EntityId, EntityOverride> kvp in other.overrides) {
				// Each override goes through FileManager.DeepCopy rather than being stored by
				// reference, and it replaces any entry with the same key.
				overrides[kvp.Key] = FileManager.DeepCopy(kvp.Value);
			}
		}
	}
	
	/// <summary>
	/// An unknown preset leaves this rule set exactly as it was, since Reset only runs inside
	/// LoadFromData.
	/// </summary>
	public void LoadPreset(RuleSetPreset preset) {
		RuleSet presetRuleSet;
		if (Data.Instance.ruleSets.TryGetValue((int)preset, out presetRuleSet)) {
			LoadFromData(presetRuleSet);
		}
	}

	/// <summary>
	/// Returns a FileManager.DeepCopy of this whole rule set rather than this instance.
	/// </summary>
	public RuleSet GetData() {
		RuleSet copyRuleSet = FileManager.DeepCopy(this);
		return copyRuleSet;
	}

	public void SetAsCustom() {
		id = -1;
	}

	/// <summary>
	/// Creates the override if it is absent, so any set, even one that restores a default value,
	/// leaves an entry that IsEntityModified will report.
	/// </summary>
	public void SetEntityRule(EntityId id, CreateGameProperty p, object nextValue) {
		EntityOverride entityOverride = GetOrCreateOverride(id);
		entityOverride.SetEntityRule(p, nextValue);
	}

	/// <summary>
	/// Returns null when there is no override, no rules dictionary, or no entry for the property.
	/// The Derived* callers then type-test the result with is or as.
	/// </summary>
	public object GetEntityRule(EntityId id, CreateGameProperty p) {
		EntityOverride entityOverride = GetCurrentOverride(id);
		if (entityOverride == null) {
			return null;
		}
		if (entityOverride.rules == null) {
			return null;
		}
		object val;
		if (entityOverride.rules.TryGetValue(p, out val)) {
			return val;
		}
		return null;
	}

	/// <summary>
	/// An existing float item is updated in place through InitializeValue, so holders of that
	/// object see the change. If the key is missing, or holds a non-float (GetGlobalFloat logs an
	/// error and returns null), a new float item is stored under the key instead.
	/// </summary>
	public void SetGlobalFloat(CreateGameProperty p, float nextValue) {
		PropertyItem<float> floatItem = GetGlobalFloat(p);
		if (floatItem != null) {
			floatItem.InitializeValue(nextValue);
		} else {
			GetGlobalRules()[p] = new PropertyItem<float>(nextValue);
		}
	}

	public void SetGlobalInt(CreateGameProperty p, int nextValue) {
		PropertyItem<int> intItem = GetGlobalInt(p);
		if (intItem != null) {
			intItem.InitializeValue(nextValue);
		} else {
			GetGlobalRules()[p] = new PropertyItem<int>(nextValue);
		}
	}

	/// <summary>
	/// A missing key returns null quietly. A key holding another type logs an error and also
	/// returns null.
	/// </summary>
	public PropertyItem<float> GetGlobalFloat(CreateGameProperty p) {
		if (globalRules == null) {
			return null;
		}
		object val;
		if (globalRules.TryGetValue(p, out val)) {
			PropertyItem<float> floatItem = val as PropertyItem<float>;
			if (floatItem != null) {
				return floatItem;
			} else {
				Debug.LogError("Tried to retrieve non-float multiplier " + p.ToString());
			}
		}
		return null;
	}

	/// <summary>
	/// Also accepts an int item: a value of 1 gives true and anything else, such as 0 or 2, gives
	/// false. That converted item is a new object, so changing it does not alter the stored rule.
	/// </summary>
	public PropertyItem<bool> GetGlobalBool(CreateGameProperty p) {
		if (globalRules == null) {
			return null;
		}
		object val;
		if (globalRules.TryGetValue(p, out val)) {
			PropertyItem<bool> boolItem = val as PropertyItem<bool>;
			if (boolItem != null) {
				return boolItem;
			}
			PropertyItem<int> intItem = val as PropertyItem<int>;
			if (intItem != null) {
				return new PropertyItem<bool>(intItem.value == 1);
			}
			Debug.LogError("Tried to retrieve non-bool property" + p.ToString());
		}
		return null;
	}

	public PropertyItem<int> GetGlobalInt(CreateGameProperty p) {
		if (globalRules == null) {
			return null;
		}
		object val;
		if (globalRules.TryGetValue(p, out val)) {
			PropertyItem<int> intItem = val as PropertyItem<int>;
			if (intItem != null) {
				return intItem;
			} else {
				Debug.LogError("Tried to retrieve non-int property" + p.ToString());
			}
		}
		return null;
	}

	/// <summary>
	/// The override counts only if its rule value is a boxed bool; otherwise the value comes from
	/// Data.Instance.DefaultEntityBool.
	/// </summary>
	public bool DerivedEntityBool(EntityId entityId, CreateGameProperty property) {
		EntityOverride entityOverride;
		object val;
		if ((overrides.TryGetValue(entityId, out entityOverride)) && (entityOverride.TryGetEntityRule(property, out val)) && (val is bool)) {
			bool boolVal = (bool)val;
			return boolVal;
		}
		return Data.Instance.DefaultEntityBool(entityId, property);
	}

	/// <summary>
	/// Reads the override's dedicated enabled field rather than its rules dictionary; when that is
	/// null, the static Data.IsEnabledDefault decides.
	/// </summary>
	public bool DerivedEnabledState(EntityId entityId) {
		EntityOverride entityOverride;
		if ((overrides.TryGetValue(entityId, out entityOverride)) && (entityOverride.enabled != null)) {
			return entityOverride.enabled.value;
		}
		return Data.IsEnabledDefault(entityId);
	}

	// multipliers here
	public float DerivedMultiplier(CreateGameProperty p) {
		// With no float stored the multiplier is 1f, meaning no change; with 0.5f stored, 0.5f is
		// returned.
		PropertyItem<float> globalFloat = GetGlobalFloat(p);
		if (globalFloat != null) {
			return globalFloat.value;
		}
		return 1f;
	}

	/// <summary>
	/// Resolution order is an int rule on the override, then for Tier the default recipe's
	/// tradeLevel (or 1), then for MaxWorkers on a building the default maxWorkerCount (or 1). Any
	/// other case, including MaxWorkers on a non-building, logs an error and returns 0.
	/// </summary>
	public int DerivedEntityInt(EntityId entityId, CreateGameProperty property) {
		object val = GetEntityRule(entityId, property);
		if (val is int) {
			int intVal = (int)val;
			return intVal;
		}
		RecipeType rRecipeType;
		Recipe rRecipe;
		if (property == CreateGameProperty.ObjectPropertyTier) {
			// default to default recipe def tradeLevel if none set
			if ((entityId.TryAsRecipe(out rRecipeType)) && (Data.Instance.defaultRecipeDefs.TryGetValue(rRecipeType, out rRecipe))) {
				return rRecipe.tradeLevel;
			}
			return 1;
		}
		BuildingType bBuildingType;
		if ((property == CreateGameProperty.ObjectPropertyMaxWorkers) && (entityId.TryAsBuilding(out bBuildingType))) {
			BuildingDef bDef;
			if (Data.Instance.defaultBuildingDefs.TryGetValue(bBuildingType, out bDef)) {
				return bDef.maxWorkerCount;
			}
			return 1;
		}
		Debug.LogError("No default specified for property " + property.ToString());
		return 0;
	}

	/// <summary>
	/// Bonus values are whole percents. For example, the fallback of 25 is shown by
	/// DisplayValueForEntityOverride as Percent(0.25).
	/// </summary>
	public int DerivedWorkerBonus(EntityId entityId) {
		object val = GetEntityRule(entityId, CreateGameProperty.ObjectPropertyWorkerBonus);
		if (val is int) {
			int intVal = (int)val;
			return intVal;
		}
		BuildingType bBuildingType;
		BuildingDef bDef;
		if ((entityId.TryAsBuilding(out bBuildingType)) && (Data.Instance.defaultBuildingDefs.TryGetValue(bBuildingType, out bDef))) {
			return bDef.bonusPerWorker;
		}
		// otherwise use standard default
		return 25;
	}

	/// <summary>
	/// Uses the override's productionTime field, then the default recipe's craftingTime. A
	/// non-recipe, or a recipe with no default def, logs an error and returns 0.
	/// </summary>
	public float DerivedProductionTime(EntityId entityId) {
		EntityOverride entityOverride;
		if ((overrides.TryGetValue(entityId, out entityOverride)) && (entityOverride.productionTime != null)) {
			return entityOverride.productionTime.value;
		}
		RecipeType rType;
		Recipe recipeDef;
		// don't check for rule set default first; if you want a global bonus to productivity use global multipliers
		if ((entityId.TryAsRecipe(out rType)) && (Data.Instance.defaultRecipeDefs.TryGetValue(rType, out recipeDef))) {
			return recipeDef.craftingTime;
		}
		Debug.LogError("No default production time for " + entityId.ToString());
		return 0f;
	}

	/// <summary>
	/// Only a boxed float rule counts; an int stored here is ignored. Without one, the value comes
	/// from the item's houseSellData entry, or 0 when the item has none.
	/// </summary>
	public float DerivedHappinessDuration(EntityId entityId) {
		object val = GetEntityRule(entityId, CreateGameProperty.ObjectPropertyHappinessDuration);
		if (val is float) {
			float floatVal = (float)val;
			return floatVal;
		}
		ItemType iType;
		HouseSellData sellData;
		if ((entityId.TryAsItem(out iType)) && (Data.Instance.houseSellData.TryGetValue(iType, out sellData))) {
			return sellData.happinessDuration;
		}
		return 0f;
	}

	/// <summary>
	/// Same order as happiness duration: a float rule, then the houseSellData entry, then 0.
	/// </summary>
	public float DerivedConsumptionTime(EntityId entityId) {
		object val = GetEntityRule(entityId, CreateGameProperty.ObjectPropertyConsumptionTime);
		if (val is float) {
			float floatVal = (float)val;
			return floatVal;
		}
		ItemType iType;
		HouseSellData sellData;
		if ((entityId.TryAsItem(out iType)) && (Data.Instance.houseSellData.TryGetValue(iType, out sellData))) {
			return sellData.consumptionDuration;
		}
		return 0f;
	}

	/// <summary>
	/// Categories are stored as ints in the rules and cast back to ItemType; without a rule or sell
	/// data the result is ItemType.None.
	/// </summary>
	public ItemType DerivedSellCategory(EntityId entityId) {
		object val = GetEntityRule(entityId, CreateGameProperty.ObjectPropertySellCategory);
		if (val is int) {
			int intVal = (int)val;
			return (ItemType)intVal;
		}
		ItemType iType;
		HouseSellData sellData;
		if ((entityId.TryAsItem(out iType)) && (Data.Instance.houseSellData.TryGetValue(iType, out sellData))) {
			return sellData.marketFilter;
		}
		return ItemType.None;
	}

	/// <summary>
	/// Same pattern as the sell category, but reads satisfactionCategory from the sell data.
	/// </summary>
	public ItemType DerivedSatisfactionCategory(EntityId entityId) {
		object val = GetEntityRule(entityId, CreateGameProperty.ObjectPropertySatisfactionCategory);
		if (val is int) {
			int intVal = (int)val;
			return (ItemType)intVal;
		}
		ItemType iType;
		HouseSellData sellData;
		if ((entityId.TryAsItem(out iType)) && (Data.Instance.houseSellData.TryGetValue(iType, out sellData))) {
			return sellData.satisfactionCategory;
		}
		return ItemType.None;
	}

	/// <summary>
	/// The rule must be an ItemList; otherwise the default recipe's externallyRequiredResources is
	/// used, and anything that is not a recipe gets null.
	/// </summary>
	public ItemList DerivedExternallyRequiredResource(EntityId entityId) {
		ItemList itemListVal = GetEntityRule(entityId, CreateGameProperty.ObjectPropertyNaturalResourceInput) as ItemList;
		if (itemListVal != null) {
			return itemListVal;
		}
		RecipeType rType;
		Recipe recipeDef;
		// don't check for rule set default first; if you want a global bonus to productivity use global multipliers
		if ((entityId.TryAsRecipe(out rType)) && (Data.Instance.defaultRecipeDefs.TryGetValue(rType, out recipeDef))) {
			return recipeDef.externallyRequiredResources;
		}
		return null;
	}

	public int DerivedXpValue(EntityId entityId) {
		object val = GetEntityRule(entityId, CreateGameProperty.ObjectPropertyXpValue);
		if (val is int) {
			int intVal = (int)val;
			return intVal;
		}
		ItemType iType;
		HouseSellData sellData;
		if ((entityId.TryAsItem(out iType)) && (Data.Instance.houseSellData.TryGetValue(iType, out sellData))) {
			return sellData.xpValue;
		}
		return 0;
	}

	/// <summary>
	/// The default is built fresh on each call as a one-entry list of coinType with goldValue. For
	/// example, goldValue 5 gives coinType:5. An override's sellValue list is returned as-is.
	/// </summary>
	public ItemList DerivedSellValue(EntityId entityId) {
		EntityOverride entityOverride;
		if ((overrides.TryGetValue(entityId, out entityOverride)) && (entityOverride.sellValue != null)) {
			return entityOverride.sellValue;
		}
		ItemType iType;
		HouseSellData sellData;
		if ((entityId.TryAsItem(out iType)) && (Data.Instance.houseSellData.TryGetValue(iType, out sellData))) {
			ItemList singleItem = GameUtility.GetFreshItemList();
			singleItem.AddItem(sellData.coinType, sellData.goldValue);
			return singleItem;
		}
		return null;
	}

	/// <summary>
	/// TerraformingMode and MinecartInventoryRestricted default to true, and the other three listed
	/// properties to false. Any other property logs an error and returns false.
	/// </summary>
	public static bool DefaultGlobalBool(CreateGameProperty property) {
		switch (property) {
			case CreateGameProperty.TerraformingMode:
			case CreateGameProperty.MinecartInventoryRestricted:
				return true;
			case CreateGameProperty.MinecartsUseGravity:
			case CreateGameProperty.AllowStorageMoving:
			case CreateGameProperty.AllowOreProspecting:
				return false;
		}
		Debug.LogError("No default specified for property " + property.ToString());
		return false;
	}

	/// <summary>
	/// The global rule wins when present, otherwise DefaultGlobalBool applies; GetGlobalBool has
	/// already turned a stored int into a bool item.
	/// </summary>
	public bool DerivedGlobalBool(CreateGameProperty property) {
		object val = GetGlobalBool(property);
		PropertyItem<bool> boolRule = val as PropertyItem<bool>;
		if (boolRule != null) {
			return boolRule.value;
		}
		PropertyItem<int> intRule = val as PropertyItem<int>;
		if (intRule != null) {
			return (intRule.value == 1);
		}
		return DefaultGlobalBool(property);
	}

	/// <summary>
	/// Without a stored int, the max base, house and tech levels fall back to 10 and the max
	/// population level to Data.MaxPopulationLevel. Any other property logs an error and returns 0.
	/// </summary>
	public int DerivedGlobalInt(CreateGameProperty property) {
		PropertyItem<int> intItem = GetGlobalInt(property) as PropertyItem<int>;
		if (intItem != null) {
			return intItem.value;
		}
		if (property == CreateGameProperty.MaxBaseLevel) {
			return 10;
		}
		if (property == CreateGameProperty.MaxHouseLevel) {
			return 10;
		}
		if (property == CreateGameProperty.MaxTechLevel) {
			return 10;
		}
		if (property == CreateGameProperty.MaxPopulationLevel) {
			return Data.MaxPopulationLevel;
		}
		Debug.LogError("No default specified for property " + property.ToString());
		return 0;
	}

	/// <summary>
	/// Takes the property before the entity id, the reverse of DerivedEntityInt. A non-building id
	/// logs an error, while a building with an unlisted property or no default def returns null
	/// without logging.
	/// </summary>
	public int[] DerivedEntityIntArray(CreateGameProperty property, EntityId entityId) {
		int[] intArrayVal = GetEntityRule(entityId, property) as int[];
		if (intArrayVal != null) {
			return intArrayVal;
		}
		BuildingType bType;
		if (entityId.TryAsBuilding(out bType)) {
			if (property == CreateGameProperty.ObjectPropertyMaxCountPerTechLevel) {
				BuildingDef bDef;
				if (Data.Instance.defaultBuildingDefs.TryGetValue(bType, out bDef)) {
					return bDef.maxCountPerTechLevel;
				}
			}
			else if (property == CreateGameProperty.ObjectPropertyMaxCountPerHappinessLevel) {
				BuildingDef bDef;
				if (Data.Instance.defaultBuildingDefs.TryGetValue(bType, out bDef)) {
					return bDef.maxCountPerHappinessLevel;
				}
			} else if (property == CreateGameProperty.ObjectPropertyMaxCountPerResearchLevel) {
				BuildingDef bDef;
				if (Data.Instance.defaultBuildingDefs.TryGetValue(bType, out bDef)) {
					return bDef.maxCountPerResearchLevel;
				}
			}
			else if (property == CreateGameProperty.ObjectPropertyPopulationProvided) {
				BuildingDef bDef;
				if (Data.Instance.defaultBuildingDefs.TryGetValue(bType, out bDef)) {
					return bDef.populationProvided;
				}
			}
		} else {
			Debug.LogError("No method specified for deriving max count of type " + entityId.type.ToString());
		}
		return null;
	}

	/// <summary>
	/// A name set on the override wins; otherwise each entity type has its own TextDisplay label
	/// lookup. An unlisted type logs an error and falls back to the id's ToString.
	/// </summary>
	public string DerivedNameForEntity(EntityId entityId) {
		EntityOverride entityOverride;
		if ((overrides.TryGetValue(entityId, out entityOverride)) && (entityOverride.name != null)) {
			return entityOverride.name;
		}
		switch (entityId.type) {
			case EntityType.Building: return TextDisplay.DefaultLabelForBuilding(entityId.AsBuilding);
			case EntityType.Recipe: return TextDisplay.DefaultLabelForRecipeType(entityId.AsRecipe);
			case EntityType.Structure: return TextDisplay.DefaultLabelForStructureType(entityId.AsStructure);
			case EntityType.Item: return TextDisplay.CachedLabelForItem(entityId.AsItem);
			case EntityType.CursorTool: return TextDisplay.LabelForCursorTool(entityId.AsCursorTool);
			case EntityType.FarmingAction: return TextDisplay.LabelForFarmingAction(entityId.AsFarmingAction);
			case EntityType.ItemConveyor: return TextDisplay.CachedLabelForItem(entityId.AsItemConveyor);
			case EntityType.NaturalResource: return TextDisplay.DefaultLabelForNaturalResource(entityId.AsNaturalResource);
			case EntityType.PlayerAction: return TextDisplay.LabelForPlayerActionMode(entityId.AsPlayerAction);
			case EntityType.TownSpecialty: return TextDisplay.LabelForTownSpecialty(entityId.AsTownSpecialty);
			case EntityType.AccessType: return TextDisplay.LabelForAccessType(entityId.AsAccessType);
			case EntityType.Terrain: return TextDisplay.LabelForTerrainType(entityId.AsTerrain);
		}
		Debug.LogError("No name lookup provided for entity " + entityId.ToString());
		return entityId.ToString();
	}

	/// <summary>
	/// Appends to the caller's list without clearing it. An override recipe list, stored as ints,
	/// replaces the defaults entirely, so an empty override list adds nothing.
	/// </summary>
	public void DerivedRecipesForBuilding(BuildingType b, List<RecipeType> targetList) {
		EntityId bId = Building.ToId(b);
		EntityOverride entityOverride;
		List<RecipeType> defaultRecipeTypes;
		if ((overrides.TryGetValue(bId, out entityOverride)) && (entityOverride.recipes != null)) {
			foreach (int recipeTypeInt in entityOverride.recipes) {
				targetList.Add((RecipeType)recipeTypeInt);
			}
		} else if (Data.Instance.defaultBuildingRecipes.TryGetValue(b, out defaultRecipeTypes)) {
			foreach (RecipeType defaultType in defaultRecipeTypes) {
				targetList.Add(defaultType);
			}
		}
	}

	/// <summary>
	/// Returns null when absent and never creates an entry, unlike GetOrCreateOverride.
	/// </summary>
	public EntityOverride GetCurrentOverride(EntityId entityId) {
		EntityOverride entityOverride;
		if (overrides.TryGetValue(entityId, out entityOverride)) {
			return entityOverride;
		}
		return null;
	}

	// overrides are added if not present
	public EntityOverride GetOrCreateOverride(EntityId entityId) {
		EntityOverride entityOverride;
		if (!overrides.TryGetValue(entityId, out entityOverride)) {
			entityOverride = new EntityOverride(entityId);
			overrides[entityId] = entityOverride;
		}
		return entityOverride;
	}

	/// <summary>
	/// The first input change on a recipe seeds the override with the default recipe's inputs, so
	/// later AddItem calls build on the defaults rather than an empty list. That seeding indexes
	/// defaultRecipeDefs directly, so r needs a default def.
	/// </summary>
	public void AddRecipeInput(RecipeType r, ItemType t, int count) {
		EntityOverride entityOverride = GetOrCreateOverride(EntityId.FromRecipe(r));
		if (entityOverride.inputs == null) {
			entityOverride.inputs = new ItemList();
			// preload default and then just add to it
			entityOverride.inputs.AddList(Data.Instance.defaultRecipeDefs[r].inputs);
		}
		entityOverride.inputs.AddItem(t, count);
	}

	/// <summary>
	/// Maps properties to fixed string keys that need not match the enum names, such as "maxCount"
	/// and "autoRegrow"; changing a key changes the name used for that property. Unlisted
	/// properties log an error and return null.
	/// </summary>
	public static string KeyForProperty(CreateGameProperty p) {
		switch (p) {
			// start state
			case CreateGameProperty.TerraformingMode: return "terraformingMode";
			case CreateGameProperty.MinecartsUseGravity: return "minecartsUseGravity";
			case CreateGameProperty.AllowOreProspecting: return "allowOreProspecting";
			case CreateGameProperty.MinecartInventoryRestricted: return "minecartInventoryRestricted";
			case CreateGameProperty.AllowStorageMoving: return "allowStorageMoving";
			// rule set parameters
			case CreateGameProperty.OverallProductionMultiplier: return "overallProductionMultiplier";
			case CreateGameProperty.ResearchSpeedMultiplier: return "researchSpeedMultiplier";
			case CreateGameProperty.ResearchCostMultiplier: return "researchCostMultiplier";
			case CreateGameProperty.HappinessDecayMultiplier: return "happinessDecayMultiplier";
			case CreateGameProperty.ConsumptionSpeedMultiplier: return "consumptionSpeedMultiplier";
			// attributes to objects
			case CreateGameProperty.ObjectPropertyHappinessDuration: return "happinessDuration";
			case CreateGameProperty.ObjectPropertyXpValue: return "xpValue";
			case CreateGameProperty.ObjectPropertyConsumptionTime: return "consumptionTime";
			case CreateGameProperty.ObjectPropertyNaturalResourceInput: return "naturalResourceInput";
			case CreateGameProperty.ObjectPropertySatisfactionCategory: return "satisfactionCategory";
			case CreateGameProperty.ObjectPropertySellCategory: return "sellCategory";
			case CreateGameProperty.ObjectPropertyMaxCountPerTechLevel: return "maxCount";
			case CreateGameProperty.ObjectPropertyMaxCountPerHappinessLevel: return "maxCountPerHappinessLevel";
			case CreateGameProperty.ObjectPropertyMaxCountPerResearchLevel: return "maxCountPerResearchLevel";
			case CreateGameProperty.ObjectPropertyPopulationProvided: return "populationProvided";
			case CreateGameProperty.ObjectPropertyMaxWorkers: return "maxWorkers";
			case CreateGameProperty.ObjectPropertyCategory: return "category";
			case CreateGameProperty.ObjectPropertyTier: return "tier";
			case CreateGameProperty.ObjectPropertyWorkerBonus: return "bonusPerWorker";
			// victory conditions
			case CreateGameProperty.VictoryConditions: return "victoryConditions";
			case CreateGameProperty.MaxBaseLevel: return "maxBaseLevel";
			case CreateGameProperty.MaxHouseLevel: return "maxHouseLevel";
			case CreateGameProperty.MaxTechLevel: return "maxTechLevel";
			case CreateGameProperty.MaxPopulationLevel: return "maxPopulationLevel";
			case CreateGameProperty.ObjectPropertyPreserveDepleted: return "autoRegrow";
			case CreateGameProperty.ObjectPropertyInventorySlotCapacity: return "invSlotCapacity";
		}
		Debug.LogError("No key specified for global property " + p.ToString());
		return null;
	}

	/// <summary>
	/// Enable and Disable both create an override if needed, so toggling back to the default state
	/// still leaves an entry.
	/// </summary>
	public void Disable(EntityId id) {
		EntityOverride entityValue = GetOrCreateOverride(id);
		entityValue.Disable();
	}

	public void Enable(EntityId id) {
		EntityOverride entityValue = GetOrCreateOverride(id);
		entityValue.Enable();
	}

	/// <summary>
	/// "&gt;&gt;&gt;" stands in for values that do not fit a single label, such as multi-entry
	/// lists and the cost, input, output, recipe and icon properties. Properties not listed return
	/// null.
	/// </summary>
	public string DisplayValueForEntityOverride(EntityId id, CreateGameProperty p) {
		switch (p) {
			case CreateGameProperty.ObjectPropertyEnabled: return TextDisplay.Text(DerivedEnabledState(id) ? "On" : "Off");
			case CreateGameProperty.ObjectPropertyPreserveDepleted: return TextDisplay.Text(DerivedEntityBool(id, p) ? "On" : "Off");
			case CreateGameProperty.ObjectPropertyNaturalResourceInput:
				ItemList naturalResourceInput = DerivedExternallyRequiredResource(id);
				// A null or empty resource list shows "None"; a single entry shows that resource's
				// label.
				if ((naturalResourceInput == null) || (naturalResourceInput.items.Count == 0)) {
					return TextDisplay.Text("None");
				}
				if (naturalResourceInput.items.Count == 1) {
					// The loop only reads the sole entry of a one-item collection and returns on
					// its first pass.
					foreach (KeyValuePair<ItemType, int> kvp in naturalResourceInput.items) {
						return TextDisplay.LabelForNaturalResource(kvp.Key);
					}
				}
				return ">>>";
			case CreateGameProperty.ObjectPropertySellValue:
				ItemList sellValue = DerivedSellValue(id);
				// Unlike the resource case, an empty sell list is not treated as "None" and falls
				// through to ">>>".
				if (sellValue == null) {
					return TextDisplay.Text("None");
				}
				if (sellValue.items.Count == 1) {
					foreach (KeyValuePair<ItemType, int> kvp in sellValue.items) {
						return TextDisplay.LabelForItem(kvp.Key) + ":" + TextDisplay.LocalizedNumber(kvp.Value, true);
					}
				}
				return ">>>";
			case CreateGameProperty.ObjectPropertySellCategory: return TextDisplay.LabelForItem(DerivedSellCategory(id));
			case CreateGameProperty.ObjectPropertySatisfactionCategory: return TextDisplay.LabelForItem(DerivedSatisfactionCategory(id));
			case CreateGameProperty.ObjectPropertyConsumptionTime: return TextDisplay.LocalizedNumber(DerivedConsumptionTime(id), false) + TextDisplay.Text("TimeSecondsAbbreviation");
			case CreateGameProperty.ObjectPropertyHappinessDuration: return TextDisplay.LocalizedNumber(DerivedHappinessDuration(id), false) + TextDisplay.Text("TimeSecondsAbbreviation");
			case CreateGameProperty.ObjectPropertyXpValue: return TextDisplay.LocalizedNumber(DerivedXpValue(id), false);
			case CreateGameProperty.ObjectPropertyName: return DerivedNameForEntity(id);
			case CreateGameProperty.ObjectPropertyProductionTime: return TextDisplay.LabelForProductionTime(DerivedProductionTime(id));
			case CreateGameProperty.ObjectPropertyMaxWorkers:
			case CreateGameProperty.ObjectPropertyTier:
				return TextDisplay.LocalizedNumber(DerivedEntityInt(id, p), false);
			case CreateGameProperty.ObjectPropertyWorkerBonus:
				// Stored as a whole percent, so a bonus of 25 becomes 0.25 before formatting.
				return TextDisplay.Percent(DerivedWorkerBonus(id) * 0.01f);
			case CreateGameProperty.ObjectPropertyMaxCountPerTechLevel:
			case CreateGameProperty.ObjectPropertyMaxCountPerHappinessLevel:
			case CreateGameProperty.ObjectPropertyMaxCountPerResearchLevel:
			case CreateGameProperty.ObjectPropertyPopulationProvided:
				int[] arrayVal = DerivedEntityIntArray(p, id);
				// Null or empty arrays show "None", a single element shows that number, and longer
				// arrays show ">>>".
				if ((arrayVal == null) || (arrayVal.Length == 0)) {
					return TextDisplay.Text("None");
				}
				if (arrayVal.Length == 1) {
					return TextDisplay.LocalizedNumber(arrayVal[0], false);
				}
				return ">>>";
			case CreateGameProperty.ObjectPropertyCost:
			case CreateGameProperty.ObjectPropertyInput:
			case CreateGameProperty.ObjectPropertyOutput:
			case CreateGameProperty.ObjectPropertyPotentialRecipes:
			case CreateGameProperty.ObjectPropertyIcon:
				return ">>>";
		}
		return null;
	}

	/// <summary>
	/// Multipliers are formatted as percents of DerivedMultiplier, so an unset one shows
	/// Percent(1f). Level caps are shown as numbers, and unlisted properties return null.
	/// </summary>
	public string DisplayValueForGlobal(CreateGameProperty p) {
		switch (p) {
			case CreateGameProperty.CreativeMode: return TextDisplay.LabelForBoolActiveState(creativeMode);
			case CreateGameProperty.InfiniteMarkets: return TextDisplay.LabelForBoolActiveState(infiniteMarkets);
			case CreateGameProperty.OverallProductionMultiplier:
			case CreateGameProperty.ResearchSpeedMultiplier:
			case CreateGameProperty.ResearchCostMultiplier:
			case CreateGameProperty.HappinessDecayMultiplier:
			case CreateGameProperty.ConsumptionSpeedMultiplier:
				return TextDisplay.Percent(DerivedMultiplier(p));
			case CreateGameProperty.MaxBaseLevel:
			case CreateGameProperty.MaxHouseLevel:
			case CreateGameProperty.MaxTechLevel:
			case CreateGameProperty.MaxPopulationLevel:
				return TextDisplay.LocalizedNumber(DerivedGlobalInt(p), true);
		}
		return null;
	}
}
