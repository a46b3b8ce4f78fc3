/*
 * Converts StructureData to a compact dictionary and back, using keys "t" (type), "f" (facing) and
 * "id" (target) plus the PropertyList properties.
 */
using FullSerializer;
using System;
using System.Collections.Generic;

public class StructureDataConverter : CustomConverter<StructureData> {
	public override object CreateInstance(fsData data, Type storageType) {
		return new StructureData();
	}

	protected override fsResult DoSerialize(StructureData model, Dictionary<string, fsData> serialized) {
		serialized["t"] = new fsData((Int64)(Int32)model.structureType);
		serialized["f"] = new fsData((Int64)model.facingDir);

		// int.MaxValue marks no target, and no "id" key is written for it.
		if (model.targetID != int.MaxValue) {
			SerializeMember<int>(serialized, null, "id", model.targetID);
		}

		SerializeProperties(serialized, model.properties);

		return fsResult.Success;
	}


	protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref StructureData model) {
		var res = fsResult.Success;

		Int64 typeVal;
		DeserializeMember(data, null, "t", out typeVal);
		model.structureType = (StructureType)((int)typeVal);

		model.facingDir = (int)data["f"].AsInt64;

		DeserializeProperties(data, out model.properties);
		FlexData waterFsData;
		float waterAmt;
		// hasWater and hasFertilizer are derived on load from positive water and fertilizer
		// amounts; here they are only ever set to true, never cleared.
		if (model.properties != null && model.properties.TryGetValue("water", out waterFsData) && waterFsData.TryAsFloat(out waterAmt) && waterAmt > 0f) {
			model.SetBool("hasWater", true);
		}
		FlexData fertFsData;
		float fertAmt;
		if (model.properties != null && model.properties.TryGetValue("fertilizer", out fertFsData) && fertFsData.TryAsFloat(out fertAmt) && fertAmt > 0f) {
			model.SetBool("hasFertilizer", true);
		}

		// A missing id and an id of 0 both map to int.MaxValue, the no-target value that
		// DoSerialize leaves out.
		if (data.ContainsKey("id")) {
			DeserializeMember(data, null, "id", out model.targetID);
			if (model.targetID == 0) {
				model.targetID = Int32.MaxValue;
				return res;
			}
		} else {
			model.targetID = Int32.MaxValue;
			return res;
		}

		return res;
	}
}
