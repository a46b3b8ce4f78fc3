/// <summary>
/// Boolean gate or inverter block. Structure.LoadDef gives it its processor by type and links
/// the gate type to UpdateLogicTypeDisplay.
/// </summary>
public class LogicGate : LogicBlockEntity
{
    /// <summary>
    /// Shows the gate type's icon on the block.
    /// </summary>
    public void UpdateLogicTypeDisplay()
    {
        ShowLogicType();
        OnPropertyChanged();
    }

    void ShowLogicType()
    {
        LogicBlockComponent component = logicBlockComponent;
        if (component == null || component.typeSprite == null)
        {
            return;
        }
        if (logicStructure is LogicProcessorBooleanFunctions processor)
        {
            component.typeSprite.sprite = IconManager.SpriteForLogic(processor.logicGateType.value);
        }
        else if (logicStructure is LogicProcessorInverter)
        {
            component.typeSprite.sprite = IconManager.SpriteForLogic(LogicGateType.Not);
        }
    }

    public override void UpdateDisplay()
    {
        ShowLogicType();
        base.UpdateDisplay();
    }
}
