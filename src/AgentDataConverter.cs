using System;
using System.Collections.Generic;
using FullSerializer;

/// <summary>
/// Writes agent records as their set fields only (behaviours, inventory, property table and
/// the rest), so fields left at their defaults take no room in a save.
/// </summary>
public class AgentDataConverter : CustomConverter<AgentData>
{
	public override object CreateInstance(fsData data, Type storageType)
	{
		return new AgentData();
	}

	protected override fsResult DoSerialize(AgentData model, Dictionary<string, fsData> serialized)
	{
		return SerializeFields(model, serialized);
	}

	protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref AgentData model)
	{
		return DeserializeFields(data, model);
	}
}
