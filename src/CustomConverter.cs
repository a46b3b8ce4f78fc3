using System;
using System.Collections.Generic;
using System.Reflection;
using FullSerializer;
using UnityEngine;

/// <summary>
/// Base of the game's converters: a direct converter for one model type, with helpers that leave
/// out null values when writing and leave the target at its default when a key is absent.
/// </summary>
public abstract class CustomConverter<T> : fsDirectConverter<T>
{
	/// <summary>
	/// Null values are not written, so an absent key reads back as null or default.
	/// </summary>
	protected fsResult NullSafeSerialize<TValue>(Dictionary<string, fsData> serialized, string key, TValue value)
	{
		if (value == null)
		{
			return fsResult.Success;
		}
		return SerializeMember(serialized, null, key, value);
	}

	/// <summary>
	/// A missing key or a null value gives default and succeeds.
	/// </summary>
	protected fsResult NullSafeDeserialize<TValue>(Dictionary<string, fsData> data, string key, out TValue value)
	{
		if (!data.TryGetValue(key, out fsData memberData) || memberData == null || memberData.IsNull)
		{
			value = default(TValue);
			return fsResult.Success;
		}
		return DeserializeMember(data, null, key, out value);
	}

	/// <summary>
	/// Writes only the property's value; a null property writes nothing.
	/// </summary>
	protected fsResult NullSafeSerializeProperty<TValue>(Dictionary<string, fsData> serialized, string key, PropertyItem<TValue> property)
	{
		if (property == null)
		{
			return fsResult.Success;
		}
		return NullSafeSerialize(serialized, key, property.value);
	}

	/// <summary>
	/// A missing key leaves the property null, so "not set" stays distinct from a default value.
	/// </summary>
	protected fsResult NullSafeDeserializeProperty<TValue>(Dictionary<string, fsData> data, string key, out PropertyItem<TValue> property)
	{
		property = null;
		if (!data.TryGetValue(key, out fsData memberData) || memberData == null || memberData.IsNull)
		{
			return fsResult.Success;
		}
		fsResult result = DeserializeMember(data, null, key, out TValue value);
		if (result.Succeeded)
		{
			property = new PropertyItem<TValue>(value);
		}
		return result;
	}

	/// <summary>
	/// Property tables are written under "p"; an empty or missing table writes nothing.
	/// </summary>
	protected void SerializeProperties(Dictionary<string, fsData> serialized, Dictionary<string, FlexData> properties)
	{
		if (properties == null || properties.Count == 0)
		{
			return;
		}
		var table = new Dictionary<string, fsData>();
		foreach (KeyValuePair<string, FlexData> property in properties)
		{
			if (property.Value != null)
			{
				table[property.Key] = property.Value.Serialized();
			}
		}
		serialized["p"] = new fsData(table);
	}

	/// <summary>
	/// Reads "p", or the older "properties" key; a missing table gives null, as PropertyList
	/// expects.
	/// </summary>
	protected void DeserializeProperties(Dictionary<string, fsData> data, out Dictionary<string, FlexData> properties)
	{
		properties = null;
		if (!data.TryGetValue("p", out fsData table) && !data.TryGetValue("properties", out table))
		{
			return;
		}
		if (table.IsDictionary)
		{
			properties = new Dictionary<string, FlexData>();
			foreach (KeyValuePair<string, fsData> entry in table.AsDictionary)
			{
				properties[entry.Key] = FlexData.Deserialized(entry.Value);
			}
		}
		else if (table.IsList)
		{
			// Older saves hold a list of key and value pairs.
			properties = new Dictionary<string, FlexData>();
			foreach (fsData entry in table.AsList)
			{
				if (entry.IsDictionary && entry.AsDictionary.TryGetValue("key", out fsData key) && key.IsString)
				{
					entry.AsDictionary.TryGetValue("value", out fsData value);
					properties[key.AsString] = FlexData.Deserialized(value ?? fsData.Null);
				}
			}
		}
	}

	/// <summary>
	/// Writes the fields shared by resource definitions and generated resource data. The item is
	/// written as its int value.
	/// </summary>
	protected void SerializeResourceGenBase(ResourceGenBase model, Dictionary<string, fsData> serialized)
	{
		serialized["item"] = new fsData((long)model.itemType);
		serialized["capacity"] = new fsData(model.capacity);
		serialized["density"] = new fsData(model.density);
		serialized["inverseThreshold"] = new fsData(model.inverseThreshold);
		if (model.affinityOnly)
		{
			serialized["affinityOnly"] = new fsData(true);
		}
		serialized["scale"] = new fsData(model.scale);
		serialized["secondaryScale"] = new fsData(model.secondaryScale);
		serialized["minDistanceFromBase"] = new fsData(model.minDistanceFromBase);
		serialized["patchSize"] = new fsData(model.patchSize);
		serialized["minMapAmount"] = new fsData(model.minMapAmount);
		serialized["yield"] = new fsData(model.yield);
		if (model.terrainAdjustments != null && model.terrainAdjustments.Count > 0)
		{
			var adjustments = new Dictionary<string, fsData>();
			foreach (KeyValuePair<TerrainType, float> adjustment in model.terrainAdjustments)
			{
				adjustments[adjustment.Key.ToString()] = new fsData(adjustment.Value);
			}
			serialized["terrainAdjustments"] = new fsData(adjustments);
		}
	}

	/// <summary>
	/// Reads the shared fields; the item is left to the caller, which knows the forms it accepts.
	/// Absent keys keep the model's values.
	/// </summary>
	protected void DeserializeResourceGenBase(Dictionary<string, fsData> data, ResourceGenBase model)
	{
		TryReadInt(data, "capacity", ref model.capacity);
		TryReadInt(data, "density", ref model.density);
		TryReadInt(data, "inverseThreshold", ref model.inverseThreshold);
		if (data.TryGetValue("affinityOnly", out fsData affinityOnly) && affinityOnly.TryAsBool(out bool isAffinityOnly))
		{
			model.affinityOnly = isAffinityOnly;
		}
		TryReadFloat(data, "scale", ref model.scale);
		TryReadFloat(data, "secondaryScale", ref model.secondaryScale);
		TryReadInt(data, "minDistanceFromBase", ref model.minDistanceFromBase);
		TryReadInt(data, "patchSize", ref model.patchSize);
		TryReadInt(data, "minMapAmount", ref model.minMapAmount);
		TryReadInt(data, "yield", ref model.yield);
		if (data.TryGetValue("terrainAdjustments", out fsData adjustments) && adjustments.IsDictionary)
		{
			foreach (KeyValuePair<string, fsData> adjustment in adjustments.AsDictionary)
			{
				if (Enum.TryParse(adjustment.Key, out TerrainType terrainType) && adjustment.Value.TryAsFloat(out float amount))
				{
					model.AddAdjustment(terrainType, amount);
				}
			}
		}
	}

	static void TryReadInt(Dictionary<string, fsData> data, string key, ref int target)
	{
		if (data.TryGetValue(key, out fsData value))
		{
			if (value.TryAsInt(out int intValue))
			{
				target = intValue;
			}
			else if (value.TryAsFloat(out float floatValue))
			{
				target = (int)Math.Round(floatValue);
			}
		}
	}

	static void TryReadFloat(Dictionary<string, fsData> data, string key, ref float target)
	{
		if (data.TryGetValue(key, out fsData value) && value.TryAsFloat(out float floatValue))
		{
			target = floatValue;
		}
	}

	/// <summary>
	/// Writes the model's serialized fields (public or [SerializeField], not [NonSerialized]) under
	/// their names, leaving out fields that hold null or the value a new record starts with, so
	/// most records stay small.
	/// </summary>
	protected fsResult SerializeFields(object model, Dictionary<string, fsData> serialized)
	{
		fsResult result = fsResult.Success;
		object fresh = FreshInstance(model.GetType());
		foreach (FieldInfo field in SerializedFields(model.GetType()))
		{
			object value = field.GetValue(model);
			if (value == null || IsStartingValue(field, value, fresh))
			{
				continue;
			}
			result += Serializer.TrySerialize(field.FieldType, value, out fsData fieldData);
			serialized[field.Name] = fieldData;
		}
		return result;
	}

	/// <summary>
	/// Reads back what SerializeFields wrote; a field whose key is absent keeps its value.
	/// </summary>
	protected fsResult DeserializeFields(Dictionary<string, fsData> data, object model)
	{
		fsResult result = fsResult.Success;
		foreach (FieldInfo field in SerializedFields(model.GetType()))
		{
			if (!data.TryGetValue(field.Name, out fsData fieldData))
			{
				continue;
			}
			object value = null;
			fsResult fieldResult = Serializer.TryDeserialize(fieldData, field.FieldType, ref value);
			result += fieldResult;
			if (fieldResult.Succeeded && (value != null || !field.FieldType.IsValueType))
			{
				field.SetValue(model, value);
			}
		}
		return result;
	}

	static IEnumerable<FieldInfo> SerializedFields(Type type)
	{
		foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
		{
			if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), true))
			{
				continue;
			}
			if (field.IsPublic || field.IsDefined(typeof(SerializeField), true))
			{
				yield return field;
			}
		}
	}

	static readonly Dictionary<Type, object> freshInstances = new Dictionary<Type, object>();

	/// <summary>
	/// A record as its constructor leaves it, made once per type; null for a type without a
	/// constructor that takes no arguments.
	/// </summary>
	static object FreshInstance(Type type)
	{
		lock (freshInstances)
		{
			if (!freshInstances.TryGetValue(type, out object fresh))
			{
				fresh = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(type, true) : null;
				freshInstances[type] = fresh;
			}
			return fresh;
		}
	}

	/// <summary>
	/// Only plain values (numbers, enums, strings, bools) are compared; a collection is always
	/// written when present.
	/// </summary>
	static bool IsStartingValue(FieldInfo field, object value, object fresh)
	{
		Type type = field.FieldType;
		if (!type.IsPrimitive && !type.IsEnum && type != typeof(string))
		{
			return false;
		}
		object startingValue = fresh != null ? field.GetValue(fresh) : (type.IsValueType ? Activator.CreateInstance(type) : null);
		return value.Equals(startingValue);
	}
}
