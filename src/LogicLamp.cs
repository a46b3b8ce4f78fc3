/// <summary>
/// A lamp block: it lights while its bool value is true. LogicBlockComponent gives it the lit
/// material.
/// </summary>
public class LogicLamp : LogicBlockEntity
{
    protected override LogicStructure CreateLogicStructure()
    {
        LogicStructure s = new LogicStructure(this);
        s.AddPropertyBool();
        return s;
    }
}
