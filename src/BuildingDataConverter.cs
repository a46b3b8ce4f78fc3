using System;
using System.Collections.Generic;
using FullSerializer;

/// <summary>
/// Writes building records as their set fields only (recipes, inventory, property table and
/// the rest), so fields left at their defaults take no room in a save.
/// </summary>
public class BuildingDataConverter : CustomConverter<BuildingData>
{
	public override object CreateInstance(fsData data, Type storageType)
	{
		return new BuildingData();
	}

	protected override fsResult DoSerialize(BuildingData model, Dictionary<string, fsData> serialized)
	{
		return SerializeFields(model, serialized);
	}

	protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref BuildingData model)
	{
		return DeserializeFields(data, model);
	}
}
