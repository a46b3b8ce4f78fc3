/*
 * Converts RuleSet objects to and from FullSerializer dictionaries. DoSerialize writes two flags
 * only when they are true, then an optional localization key, an override list and every global
 * rule whose property has a key. DoDeserialize reads these back in a fixed order and stops at the
 * first failed result. Global rules are read through TryDeserializeGlobalProperty for a fixed set
 * of properties, and the stored value type comes from the JSON value kind. Overrides load from the
 * "overrides" list, or, when that is missing, from a "structureOverrides" list of Key/Value
 * records.
 */
using FullSerializer;
using System;
using System.Collections.Generic;
using UnityEngine;

public class RuleSetConverter : CustomConverter<RuleSet> {

	public override Type ModelType { get { return typeof(RuleSet); } }

	/// <summary>
	/// Returns an empty RuleSet; DoDeserialize then fills it and creates globalRules itself when it
	/// is null.
	/// </summary>
	public override object CreateInstance(fsData data, Type storageType) {
		return new RuleSet();
	}

	protected override fsResult DoSerialize(RuleSet sourceRuleSet, Dictionary<string, fsData> serialized) {
		// A false flag writes no key at all.
		if (sourceRuleSet.creativeMode) {
			serialized["creativeMode"] = new fsData(sourceRuleSet.creativeMode);
		}
		if (sourceRuleSet.infiniteMarkets) {
			serialized["infiniteMarkets"] = new fsData(sourceRuleSet.infiniteMarkets);
		}

		NullSafeSerialize<string>(serialized, "localizationKey", sourceRuleSet.localizationKey);

		// Each override is written as a self-contained object in a list and the dictionary key is
		// not stored beside it, so the override's own entityId has to carry that key.
		if (sourceRuleSet.overrides != null) {
			List<fsData> overrideList = new List<fsData>();
			serialized["overrides"] = new fsData(overrideList);
			foreach (KeyValuePair<EntityId, EntityOverride> kvp in sourceRuleSet.overrides) {
				EntityOverride entityOverride = kvp.Value;
				// Loading files each override under its own entityId, so an override with no
				// entity type gets its dictionary key copied in before it is written.
				if (entityOverride.entityId.type == EntityType.None) {
					entityOverride.entityId = kvp.Key;
					Debug.LogWarning("Tried serializing buildingOverride with no entity type");
				}
				fsData serializedOverride = fsData.Null;
				Serializer.TrySerialize<EntityOverride>(entityOverride, out serializedOverride);
				overrideList.Add(serializedOverride);
			}
		}


		if (sourceRuleSet.globalRules != null) {
			// Each rule is written under the key KeyForProperty gives. Properties without a key,
			// and values that are not PropertyItem of int, float or bool, are skipped without
			// error.
			foreach (KeyValuePair<CreateGameProperty, object> kvp in sourceRuleSet.globalRules) {
				string key = RuleSet.KeyForProperty(kvp.Key);
				if (key == null) {
					continue;
				}

				var intModifier = kvp.Value as PropertyItem<int>;
				if (intModifier != null) {
					NullSafeSerializeProperty<int>(serialized, key, intModifier);
					continue;
				}

				var floatModifier = kvp.Value as PropertyItem<float>;
				if (floatModifier != null) {
					NullSafeSerializeProperty<float>(serialized, key, floatModifier);
					continue;
				}

				var boolModifier = kvp.Value as PropertyItem<bool>;
				if (boolModifier != null) {
					NullSafeSerializeProperty<bool>(serialized, key, boolModifier);
					continue;
				}

			}
		}
		return fsResult.Success;
	}

	private void DebugPrintData(Dictionary<string, fsData> data) {
		foreach (var kvp in data) {
			if (kvp.Value.IsList) {
				DebugPrintData(kvp.Value.AsList);
			} else if (kvp.Value.IsDictionary) {
				DebugPrintData(kvp.Value.AsDictionary);
			}
		}
	}

	private void DebugPrintData(List<fsData> data) {
		foreach (var fsData in data) {
			if (fsData.IsList) {
				DebugPrintData(fsData.AsList);
			} else if (fsData.IsDictionary) {
				DebugPrintData(fsData.AsDictionary);
			}
		}
	}

	/// <summary>
	/// Always returns Success: a property without a key, an absent entry, or a value that is not a
	/// double, integer or bool leaves globalRules unchanged. The JSON value kind picks the stored
	/// type, so 1.5 becomes PropertyItem&lt;float&gt;(1.5f) and 3 becomes
	/// PropertyItem&lt;int&gt;(3).
	/// </summary>
	private fsResult TryDeserializeGlobalProperty(CreateGameProperty property, Dictionary<string, fsData> data, RuleSet model) {
		string key = RuleSet.KeyForProperty(property);
		if (key == null) {
			return fsResult.Success;
		}
		// Uses the same comparer as the dictionary DoDeserialize creates.
		if (model.globalRules == null) {
			model.globalRules = new Dictionary<CreateGameProperty, object>(new CreateGamePropertyComparer());
		}
		fsData deserialized;
		if (data.TryGetValue(key, out deserialized)) {
			if (deserialized.IsDouble) {
				var floatModifier = new PropertyItem<float>((float)deserialized.AsDouble);
				model.globalRules[property] = floatModifier;
				return fsResult.Success;
			}
			if (deserialized.IsInt64) {
				var intModifier = new PropertyItem<int>((int)deserialized.AsInt64);
				model.globalRules[property] = intModifier;
				return fsResult.Success;
			}
			if (deserialized.IsBool) {
				var boolModifier = new PropertyItem<bool>(deserialized.AsBool);
				model.globalRules[property] = boolModifier;
				return fsResult.Success;
			}
		}

		return fsResult.Success;
	}

	/// <summary>
	/// Each step adds its result to res and returns at the first failure, so any later fields stay
	/// as CreateInstance left them.
	/// </summary>
	protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref RuleSet model) {
		fsResult res = fsResult.Success;
		if (model.globalRules == null) {
			model.globalRules = new Dictionary<CreateGameProperty, object>(new CreateGamePropertyComparer());
		}

		fsData deserialized;

		bool modeValue;
		res += NullSafeDeserialize<bool>(data, "creativeMode", out modeValue);
		if (res.Failed) { return res; }
		model.creativeMode = modeValue;

		res += NullSafeDeserialize<bool>(data, "infiniteMarkets", out model.infiniteMarkets);
		if (res.Failed) { return res; }

		res += NullSafeDeserialize<string>(data, "localizationKey", out model.localizationKey);
		if (res.Failed) { return res; }

		// Only these thirteen properties are read back; a global rule saved under any other key is
		// ignored on load.
		res += TryDeserializeGlobalProperty(CreateGameProperty.AllowStorageMoving, data, model);
		if (res.Failed) { return res; }

		res += TryDeserializeGlobalProperty(CreateGameProperty.MinecartsUseGravity, data, model);
		if (res.Failed) { return res; }

		res += TryDeserializeGlobalProperty(CreateGameProperty.AllowOreProspecting, data, model);
		if (res.Failed) { return res; }

		res += TryDeserializeGlobalProperty(CreateGameProperty.MinecartInventoryRestricted, data, model);
		if (res.Failed) { return res; }

		res += TryDeserializeGlobalProperty(CreateGameProperty.OverallProductionMultiplier, data, model);
		if (res.Failed) { return res; }

		res += TryDeserializeGlobalProperty(CreateGameProperty.ResearchCostMultiplier, data, model);
		if (res.Failed) { return res; }

		res += TryDeserializeGlobalProperty(CreateGameProperty.ResearchSpeedMultiplier, data, model);
		if (res.Failed) { return res; }

		res += TryDeserializeGlobalProperty(CreateGameProperty.HappinessDecayMultiplier, data, model);
		if (res.Failed) { return res; }

		res += TryDeserializeGlobalProperty(CreateGameProperty.ConsumptionSpeedMultiplier, data, model);
		if (res.Failed) { return res; }

		res += TryDeserializeGlobalProperty(CreateGameProperty.MaxBaseLevel, data, model);
		if (res.Failed) { return res; }

		res += TryDeserializeGlobalProperty(CreateGameProperty.MaxHouseLevel, data, model);
		if (res.Failed) { return res; }

		res += TryDeserializeGlobalProperty(CreateGameProperty.MaxTechLevel, data, model);
		if (res.Failed) { return res; }

		res += TryDeserializeGlobalProperty(CreateGameProperty.MaxPopulationLevel, data, model);
		if (res.Failed) { return res; }

		// This is the current format, a list of serialized EntityOverride objects filed under
		// their own entityId. A later entry with the same id replaces an earlier one, and entries
		// that are not dictionaries are skipped.
		if (data.TryGetValue("overrides", out deserialized) && deserialized.IsList) {
			model.overrides = new Dictionary<EntityId, EntityOverride>();
			foreach (fsData entityOverride in deserialized.AsList) {
				if (entityOverride.IsDictionary) {
					var model1 = new EntityOverride();
					Serializer.TryDeserialize(entityOverride, ref model1);
					model.overrides[model1.entityId] = model1;
				}
			}
		} else if (data.TryGetValue("structureOverrides", out deserialized) && deserialized.IsList) {
			model.overrides = new Dictionary<EntityId, EntityOverride>();
			foreach (fsData entityOverride in deserialized.AsList) {
				if (!entityOverride.IsDictionary) {
					Debug.LogError("Expected dictionary in structureOverrides list");
					continue;
				}

				var dict = entityOverride.AsDictionary;
				fsData entityIdKey;
				if (!dict.TryGetValue("Key", out entityIdKey)) {
					Debug.LogError("Did not find fsData for Key");
					continue;
				}
				if (!entityIdKey.IsDictionary) {
					Debug.LogError("Expected dictionary as Key");
					continue;
				}
				var entityIdDict = entityIdKey.AsDictionary;
				var intId = (int)entityIdDict["intId"].AsInt64;
				var typeString = entityIdDict["type"].AsString;
				EntityType type;
				// The entity type is stored by name, and a name that Data.TryParse cannot read
				// drops the entry.
				if (!Data.TryParse<EntityType>(typeString, out type)) {
					Debug.LogError("Unable to parse type " + typeString);
					continue;
				}
				EntityId entityId = new EntityId(intId, type);
				fsData valueElement;
				if (!dict.TryGetValue("Value", out valueElement)) {
					Debug.LogError("Did not find Value data");
					continue;
				}
				if (!valueElement.IsDictionary) {
					Debug.LogError("Value data is not dictionary");
					continue;
				}
				var dataObject = valueElement.AsDictionary;
				var model1 = new EntityOverride();
				// The override is filed before its fields are read, so an entry whose Value has no
				// enabled or cost still yields a default override.
				model.overrides[entityId] = model1;

				fsData enabledElement;
				// enabled is set only from a bool; any other value is logged and leaves it unset.
				if (dataObject.TryGetValue("enabled", out enabledElement)) {
					if (enabledElement.IsBool) {
						model1.enabled = new PropertyItem<bool>(enabledElement.AsBool);
					} else {
						Debug.LogWarning("Enabled value existed, but was not bool!");
					}
				}

				NullSafeDeserialize<ItemList>(dataObject, "cost", out model1.cost);
			}
		}

		return res;
	}
}
