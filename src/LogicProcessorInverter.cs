/// <summary>
/// Inverter: sends 1 for a value of 0 and 0 for anything else.
/// </summary>
public class LogicProcessorInverter : LogicStructure
{
    public LogicProcessorInverter(Structure entity) : base(entity)
    {
        AddPropertyActiveState();
        AddPropertyBool();
        // With no input yet the input counts as false, so the inverter starts on.
        boolValue.InitializeValue(true);
    }

    public override void ReceiveMessage(LogicMessageType messageType, float valueToProcess)
    {
        switch (messageType)
        {
            case LogicMessageType.ProcessValue:
                boolValue.ChangeValue(!IsTrue(valueToProcess));
                SendOutput(boolValue.value ? 1f : 0f);
                break;
            case LogicMessageType.SetValue:
                boolValue.ChangeValue(!IsTrue(valueToProcess));
                break;
            default:
                base.ReceiveMessage(messageType, valueToProcess);
                break;
        }
    }
}
