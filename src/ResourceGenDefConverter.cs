/*
 * Serializes a ResourceGenDef for FullSerializer by writing the shared base fields through
 * helpers, plus the item type as an integer under "item" and secondaryThreshold under "t2".
 * Deserialization reads these back into the empty definition supplied by CreateInstance.
 */
using System.Collections.Generic;

using FullSerializer;
using UnityEngine;

public class ResourceGenDefConverter : CustomConverter<ResourceGenDef>
{
    public override object CreateInstance(fsData data, System.Type storageType)
    {
        return new ResourceGenDef();
    }

    protected override fsResult DoSerialize(
        ResourceGenDef model,
        Dictionary<string, fsData> serialized)
    {
        SerializeResourceGenBase(model, serialized);
        serialized["item"] = new fsData((int)model.itemType);
        serialized["t2"] = new fsData(model.secondaryThreshold);
        return fsResult.Success;
    }

    protected override fsResult DoDeserialize(
        Dictionary<string, fsData> data,
        ref ResourceGenDef model)
    {
        var result = fsResult.Success;

        // The item type is applied only when the key is present and holds an integer; otherwise
        // the fresh instance keeps its default item type.
        if (data.TryGetValue("item", out var raw) && raw.IsInt64)
        {
            model.itemType = (ItemType)raw.AsInt64;
        }

        DeserializeResourceGenBase(data, model);
        DeserializeMember(data, null, "t2", out model.secondaryThreshold);

        return result;
    }
}
