/// <summary>
/// A gate laid over a path. It is open while its logic value is true; a closed gate marks its
/// node Blocked (see Block.CurrentNavModifier), so the node's metadata is recalculated whenever
/// the value flips.
/// </summary>
public class PathGate : Structure
{
    private bool lastOpenState = true;

    public override void AwakeEntity()
    {
        base.AwakeEntity();
        if (logicStructure == null)
        {
            // A new gate stands open.
            LogicStructure s = new LogicStructure();
            s.AddPropertyActiveState();
            s.AddPropertyBool();
            s.boolValue.InitializeValue(true);
            InitLogic(s);
        }
    }

    public override void UpdateSimulation()
    {
        base.UpdateSimulation();
        TestGateState();
    }

    public override void UpdateDisplay()
    {
        base.UpdateDisplay();
        TestGateState();
    }

    private void TestGateState()
    {
        if (logicStructure == null || block == null)
            return;

        bool isOpen = logicStructure.currentBoolValue;
        if (isOpen == lastOpenState)
            return;

        lastOpenState = isOpen;
        BlockManager.Instance.TryQueueMetadata(block.Position);
    }
}
