/// <summary>
/// Timer block; its logic is a LogicProcessorTimer, counted down on each simulation step.
/// </summary>
public class LogicFunctionTimer : LogicBlockEntity
{
    public LogicProcessorTimer timerLogicProcessor;

    protected override LogicStructure CreateLogicStructure()
    {
        timerLogicProcessor = new LogicProcessorTimer();
        timerLogicProcessor.entity = this;
        return timerLogicProcessor;
    }

    public override void UpdateSimulation()
    {
        timerLogicProcessor.UpdateTimer();
    }

    public override void UpdateDisplay()
    {
        base.UpdateDisplay();
        LogicBlockComponent component = logicBlockComponent;
        if (component != null)
        {
            component.UpdateDisplay(overlayLayer, timerLogicProcessor.isRunning.value);
        }
    }
}
