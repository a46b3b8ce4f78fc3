/// <summary>
/// A logic block that watches one path node, its own or one at an offset from it, and reports the
/// movers there. It registers itself on the watched node so the node can call it.
/// </summary>
public class SensorStructure : LogicBlockEntity
{
    public readonly PropertyItem<GridPos> sensorOffset;
    public NavData linkedNode;

    public SensorStructure()
    {
        sensorOffset = new PropertyItem<GridPos>(GridPos.Zero);
        sensorOffset.onChangedDelegate += OnSensorOffsetChanged;
    }

    void OnSensorOffsetChanged()
    {
        LinkToSensedNode();
        OnPropertyChanged();
    }

    public GridPos SensedPosition()
    {
        return block.Position.Offset(sensorOffset.value);
    }

    public void SetOffset(GridPos offset)
    {
        sensorOffset.ChangeValue(offset);
    }

    /// <summary>
    /// Points the sensor at a world grid position.
    /// </summary>
    public void SetOffsetFromWorld(GridPos worldPos)
    {
        GridPos origin = block.Position;
        SetOffset(new GridPos(worldPos.x - origin.x, worldPos.y - origin.y, worldPos.z - origin.z));
    }

    /// <summary>
    /// Moves the registration to the node now watched.
    /// </summary>
    public void LinkToSensedNode()
    {
        if (block == null)
        {
            return;
        }
        NavData node = NavManager.Instance.GetData(SensedPosition());
        if (node == linkedNode)
        {
            return;
        }
        linkedNode?.RemoveSensor(this);
        linkedNode = node;
        linkedNode?.AddSensor(this);
    }

    public override void ScanConnections()
    {
        base.ScanConnections();
        LinkToSensedNode();
    }

    /// <summary>
    /// Runs after the nav update of the sensor's block, which may have replaced the watched node
    /// and so dropped the registration.
    /// </summary>
    public override void CalcNeighborPathConnections()
    {
        base.CalcNeighborPathConnections();
        LinkToSensedNode();
    }

    public override void FinalizeLoadFromData()
    {
        base.FinalizeLoadFromData();
        LinkToSensedNode();
    }

    public override void RemoveFromGame(bool updateMetadata)
    {
        linkedNode?.RemoveSensor(this);
        linkedNode = null;
        base.RemoveFromGame(updateMetadata);
    }

    public override void GetData(StructureData d)
    {
        base.GetData(d);
        if (!sensorOffset.value.Matches(GridPos.Zero))
        {
            d.SetPosition("sensorOffset", sensorOffset.value);
        }
    }

    protected override void LoadFromData(StructureData data)
    {
        base.LoadFromData(data);
        if (data.HasProperty("sensorOffset"))
        {
            sensorOffset.InitializeValue(data.PosForProperty("sensorOffset"));
        }
    }
}
