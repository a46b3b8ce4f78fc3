using System.Collections.Generic;

/// <summary>
/// A rail that stores rotational power handed to it by a linked power gear building. Structure
/// LoadDef creates its progress values.
/// </summary>
public class PoweredRail : AgentPath
{
    public Dictionary<ItemType, ProgressValue> progressValues;
    public ProgressValue rotationalPowerProgress;

    public override void GetData(StructureData d)
    {
        base.GetData(d);
        if (rotationalPowerProgress != null && rotationalPowerProgress.currentValue > 0)
        {
            d.SetFloat("rotationalPower", rotationalPowerProgress.currentValue);
        }
    }

    protected override void LoadFromData(StructureData data)
    {
        base.LoadFromData(data);
        if (rotationalPowerProgress != null && data.TryGetFloat("rotationalPower", out float power))
        {
            rotationalPowerProgress.InitializeValue(power);
        }
    }
}
