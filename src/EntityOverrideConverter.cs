/*
 * Converts an EntityOverride to and from FullSerializer data: the entity id and type name, each
 * fixed override field under its own key, every rules entry under the key RuleSet.KeyForProperty
 * gives it, and the icon as a base64 string under "image". Reading rebuilds the same fields and
 * then fills the rules from a fixed list of properties in a set order, stopping at the first step
 * that fails.
 */
using System;
using System.Collections.Generic;
using FullSerializer;
using UnityEngine;

public class EntityOverrideConverter : CustomConverter<EntityOverride>
{
	public override Type ModelType => typeof(EntityOverride);

	public override object CreateInstance(fsData data, Type storageType)
	{
		return new EntityOverride();
	}

	protected override fsResult DoSerialize(EntityOverride instance, Dictionary<string, fsData> serialized)
	{
		EntityId entityId = instance.entityId;
		// The id goes out as a long and the type as its enum name; DoDeserialize parses that name
		// back with Data.TryParse.
		serialized["id"] = new fsData((long)entityId.intId);
		serialized["type"] = new fsData(entityId.type.ToString());
		NullSafeSerializeProperty(serialized, "enabled", instance.enabled);
		NullSafeSerialize(serialized, "name", instance.name);
		NullSafeSerialize(serialized, "cost", instance.cost);
		NullSafeSerialize(serialized, "inputs", instance.inputs);
		NullSafeSerialize(serialized, "outputs", instance.outputs);
		NullSafeSerialize(serialized, "sellValue", instance.sellValue);
		NullSafeSerializeProperty(serialized, "productionTime", instance.productionTime);
		NullSafeSerialize(serialized, "recipes", instance.recipes);
		// Each rule becomes a top-level key beside the fixed fields, so rule keys share one
		// namespace with "id", "name" and the rest.
		if (instance.rules != null)
		{
			foreach (KeyValuePair<CreateGameProperty, object> rule in instance.rules)
			{
				TrySerializeEntityProperty(serialized, rule.Key, rule.Value);
			}
		}
		if (instance.iconTextureBytes != null)
		{
			// Base64 keeps the encoded image bytes inside a JSON string.
			string model = Convert.ToBase64String(instance.iconTextureBytes);
			SerializeMember(serialized, null, "image", model);
		}
		return fsResult.Success;
	}

	protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref EntityOverride model)
	{
		fsResult success = fsResult.Success;
		NullSafeDeserialize(data, "id", out int id);
		NullSafeDeserialize(data, "type", out string typeName);
		// An unknown type name fails the whole read before any other field is set.
		if (!Data.TryParse<EntityType>(typeName, out var entityType))
		{
			Debug.LogError("Unable to parse entity type " + typeName);
			return fsResult.Fail("Unable to parse entity type " + typeName);
		}
		model.entityId = new EntityId(id, entityType);
		NullSafeDeserializeProperty(data, "enabled", out model.enabled);
		NullSafeDeserialize(data, "name", out model.name);
		NullSafeDeserialize(data, "cost", out model.cost);
		NullSafeDeserialize(data, "inputs", out model.inputs);
		NullSafeDeserialize(data, "outputs", out model.outputs);
		NullSafeDeserialize(data, "sellValue", out model.sellValue);
		NullSafeDeserializeProperty(data, "productionTime", out model.productionTime);
		NullSafeDeserialize(data, "recipes", out model.recipes);
		// Only the properties named in these steps come back into rules. Each result is added to
		// success so its messages are kept; a failed step returns at once, leaving later rules and
		// the image unread.
		fsResult stepResult = success += TryDeserializeEntityProperty(CreateGameProperty.ObjectPropertyMaxCountPerTechLevel, data, model);
		if (stepResult.Failed)
		{
			return success;
		}
		stepResult = success += TryDeserializeEntityProperty(CreateGameProperty.ObjectPropertyMaxCountPerHappinessLevel, data, model);
		if (stepResult.Failed)
		{
			return success;
		}
		stepResult = success += TryDeserializeEntityProperty(CreateGameProperty.ObjectPropertyMaxCountPerResearchLevel, data, model);
		if (stepResult.Failed)
		{
			return success;
		}
		stepResult = success += TryDeserializeEntityProperty(CreateGameProperty.ObjectPropertyPopulationProvided, data, model);
		if (stepResult.Failed)
		{
			return success;
		}
		stepResult = success += TryDeserializeEntityProperty(CreateGameProperty.ObjectPropertyXpValue, data, model);
		if (stepResult.Failed)
		{
			return success;
		}
		stepResult = success += TryDeserializeEntityProperty(CreateGameProperty.ObjectPropertyHappinessDuration, data, model);
		if (stepResult.Failed)
		{
			return success;
		}
		stepResult = success += TryDeserializeEntityProperty(CreateGameProperty.ObjectPropertyConsumptionTime, data, model);
		if (stepResult.Failed)
		{
			return success;
		}
		stepResult = success += TryDeserializeEntityProperty(CreateGameProperty.ObjectPropertyNaturalResourceInput, data, model);
		if (stepResult.Failed)
		{
			return success;
		}
		stepResult = success += TryDeserializeEntityProperty(CreateGameProperty.ObjectPropertyCategory, data, model);
		if (stepResult.Failed)
		{
			return success;
		}
		stepResult = success += TryDeserializeEntityProperty(CreateGameProperty.ObjectPropertyMaxWorkers, data, model);
		if (stepResult.Failed)
		{
			return success;
		}
		stepResult = success += TryDeserializeEntityProperty(CreateGameProperty.ObjectPropertyTier, data, model);
		if (stepResult.Failed)
		{
			return success;
		}
		stepResult = success += TryDeserializeEntityProperty(CreateGameProperty.ObjectPropertyWorkerBonus, data, model);
		if (stepResult.Failed)
		{
			return success;
		}
		stepResult = success += TryDeserializeEntityProperty(CreateGameProperty.ObjectPropertyPreserveDepleted, data, model);
		if (stepResult.Failed)
		{
			return success;
		}
		stepResult = success += TryDeserializeEntityProperty(CreateGameProperty.ObjectPropertyInventorySlotCapacity, data, model);
		if (stepResult.Failed)
		{
			return success;
		}
		// Categories may be stored by item name; TryDeserializeEntityItem turns them into ints.
		stepResult = success += TryDeserializeEntityItem(CreateGameProperty.ObjectPropertySatisfactionCategory, data, model);
		if (stepResult.Failed)
		{
			return success;
		}
		stepResult = success += TryDeserializeEntityItem(CreateGameProperty.ObjectPropertySellCategory, data, model);
		if (stepResult.Failed)
		{
			return success;
		}
		// The image is optional; Convert.FromBase64String throws a FormatException on a malformed
		// string rather than returning a failed result.
		if (data.ContainsKey("image"))
		{
			DeserializeMember(data, null, "image", out string imageString);
			byte[] iconTextureBytes = Convert.FromBase64String(imageString);
			model.iconTextureBytes = iconTextureBytes;
		}
		return success;
	}

	/// <summary>
	/// A string value is parsed as an ItemType and stored as its int, matching how the numeric path
	/// stores it; a name that does not parse is skipped yet still succeeds. Non-string values go
	/// through TryDeserializeEntityProperty.
	/// </summary>
	private fsResult TryDeserializeEntityItem(CreateGameProperty property, Dictionary<string, fsData> data, EntityOverride model)
	{
		if (data.TryGetValue(RuleSet.KeyForProperty(property), out var value) && value.IsString)
		{
			if (Data.TryParse<ItemType>(value.AsString, out var itemType))
			{
				if (model.rules == null)
				{
					model.rules = new Dictionary<CreateGameProperty, object>(new CreateGamePropertyComparer());
				}
				model.rules[property] = (int)itemType;
			}
			return fsResult.Success;
		}
		return TryDeserializeEntityProperty(property, data, model);
	}

	/// <summary>
	/// Properties with no key are not written. The int and float checks send boxed numbers to the
	/// typed overloads instead of the object one.
	/// </summary>
	private fsResult TrySerializeEntityProperty(Dictionary<string, fsData> serialized, CreateGameProperty property, object obj)
	{
		string key = RuleSet.KeyForProperty(property);
		if (key != null)
		{
			if (obj is int intValue)
			{
				NullSafeSerialize(serialized, key, intValue);
			}
			else if (obj is float floatValue)
			{
				NullSafeSerialize(serialized, key, floatValue);
			}
			else
			{
				NullSafeSerialize(serialized, key, obj);
			}
		}
		return fsResult.Success;
	}

	/// <summary>
	/// Creates rules only when the key is present. A double becomes a float and an Int64 an int,
	/// e.g. 2.5 is stored as 2.5f and 4 as 4, so values match the boxed types
	/// TrySerializeEntityProperty checks for; anything else is read as an object. Returns success
	/// in every path.
	/// </summary>
	private fsResult TryDeserializeEntityProperty(CreateGameProperty property, Dictionary<string, fsData> data, EntityOverride model)
	{
		string key = RuleSet.KeyForProperty(property);
		if (key == null)
		{
			return fsResult.Success;
		}
		if (data.TryGetValue(key, out var value))
		{
			if (model.rules == null)
			{
				model.rules = new Dictionary<CreateGameProperty, object>(new CreateGamePropertyComparer());
			}
			if (value.IsDouble)
			{
				model.rules[property] = (float)value.AsDouble;
			}
			else if (value.IsInt64)
			{
				model.rules[property] = (int)value.AsInt64;
			}
			else
			{
				NullSafeDeserialize(data, key, out object ruleValue);
				model.rules[property] = ruleValue;
			}
		}
		return fsResult.Success;
	}
}
