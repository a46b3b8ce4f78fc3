/// <summary>
/// Number block: holds a value the player sets and sends it when triggered.
/// </summary>
public class LogicFunctionNumber : LogicBlockEntity
{
    protected override LogicStructure CreateLogicStructure()
    {
        LogicStructure s = new LogicStructure(this);
        s.AddPropertyFloat();
        return s;
    }
}
