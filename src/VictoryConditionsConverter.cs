using System;
using System.Collections.Generic;
using FullSerializer;

/// <summary>
/// Writes victory conditions as their set fields only (each requirement list), so fields left at
/// their defaults take no room in a save.
/// </summary>
public class VictoryConditionsConverter : CustomConverter<VictoryConditions>
{
	public override object CreateInstance(fsData data, Type storageType)
	{
		return new VictoryConditions();
	}

	protected override fsResult DoSerialize(VictoryConditions model, Dictionary<string, fsData> serialized)
	{
		return SerializeFields(model, serialized);
	}

	protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref VictoryConditions model)
	{
		return DeserializeFields(data, model);
	}
}
