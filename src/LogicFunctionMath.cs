/// <summary>
/// Math block; its logic is a LogicProcessorMath.
/// </summary>
public class LogicFunctionMath : LogicBlockEntity
{
    public LogicProcessorMath mathProcessor;

    protected override LogicStructure CreateLogicStructure()
    {
        mathProcessor = new LogicProcessorMath(this);
        return mathProcessor;
    }
}
