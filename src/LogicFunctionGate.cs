/// <summary>
/// Gate block that lets values through while open; its logic is a LogicProcessorGate.
/// </summary>
public class LogicFunctionGate : LogicBlockEntity
{
    public LogicProcessorGate gateLogicProcessor;

    protected override LogicStructure CreateLogicStructure()
    {
        gateLogicProcessor = new LogicProcessorGate(this);
        return gateLogicProcessor;
    }
}
