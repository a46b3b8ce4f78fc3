/// <summary>
/// Counter block; its logic is a LogicProcessorCounter.
/// </summary>
public class LogicFunctionCounter : LogicBlockEntity
{
    public LogicProcessorCounter counterLogicProcessor;

    protected override LogicStructure CreateLogicStructure()
    {
        counterLogicProcessor = new LogicProcessorCounter(this);
        return counterLogicProcessor;
    }
}
