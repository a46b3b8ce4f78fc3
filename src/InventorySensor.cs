/// <summary>
/// Sensor that counts what a passing unit carries, its attached cars included, and hands the count
/// to its logic as a value to process. Only items matching its filter are counted.
/// </summary>
public class InventorySensor : SensorStructure
{
    public readonly EntityFilterList itemFilter;

    public InventorySensor()
    {
        itemFilter = new EntityFilterList(OnItemFilterChanged);
    }

    public void EvalForInventoryAssess(ItemConveyor agent)
    {
        int count = agent.RecursiveItemCount(itemFilter);
        logicStructure?.ReceiveMessage(LogicMessageType.ProcessValue, count);
    }

    /// <summary>
    /// The building at the sensor's offset, or null.
    /// </summary>
    public Building LinkedBuilding()
    {
        Block target = BlockManager.Instance.GetBlock(block.Position.Offset(sensorOffset.value));
        return target?.GetBuilding();
    }

    public override void GetData(StructureData d)
    {
        base.GetData(d);
        d.SetEntityFilterList("itemFilter", itemFilter);
    }

    protected override void LoadFromData(StructureData data)
    {
        base.LoadFromData(data);
        data.GetEntityFilterList("itemFilter", itemFilter);
    }
}
