/// <summary>
/// Gate function: passes processed values on while open and holds them back while closed.
/// </summary>
public class LogicProcessorGate : LogicStructure
{
    /// <summary>
    /// Open by default; while it is closed, ProcessValue drops values.
    /// </summary>
    public PropertyItem<bool> isGateOpen;

    public LogicProcessorGate(Structure entity) : base(entity)
    {
        AddPropertyActiveState();
        isGateOpen = new PropertyItem<bool>(true);
        isGateOpen.onChangedDelegate += OnLogicPropertyChanged;
    }

    /// <summary>
    /// Reports the open state as both the bool value and the displayed state, rather than a stored
    /// output.
    /// </summary>
    public override bool currentBoolValue => isGateOpen.value;

    public override bool DisplayedState()
    {
        return isGateOpen.value;
    }

    public override void ReceiveMessage(LogicMessageType messageType, float valueToProcess)
    {
        switch (messageType)
        {
            case LogicMessageType.ProcessValue:
                if (isGateOpen.value)
                {
                    // The value is passed on unchanged.
                    SendOutput(valueToProcess);
                }
                break;
            case LogicMessageType.SetGateState:
            case LogicMessageType.SetValue:
                // IsTrue decides the new state, so one set message can either open or close the
                // gate.
                isGateOpen.ChangeValue(IsTrue(valueToProcess));
                break;
            case LogicMessageType.Toggle:
                // Toggle flips the state and sends nothing.
                isGateOpen.ChangeValue(!isGateOpen.value);
                break;
            default:
                base.ReceiveMessage(messageType, valueToProcess);
                break;
        }
    }

    public override void GetData(StructureData d)
    {
        base.GetData(d);
        // Open is the default, so only a closed gate is written.
        if (!isGateOpen.value)
        {
            d.SetBool("isGateClosed", true);
        }
    }

    public override void LoadFromData(StructureData data)
    {
        // The saved closed flag is inverted into the open state before base.LoadFromData runs;
        // PasteData does the same after base.PasteData.
        isGateOpen.InitializeValue(!data.GetBool("isGateClosed"));
        base.LoadFromData(data);
    }

    public override void PasteData(StructureData data)
    {
        base.PasteData(data);
        isGateOpen.InitializeValue(!data.GetBool("isGateClosed"));
    }
}
