/// <summary>
/// Logic gate: keeps a left and a right input as true or false and outputs the gate function of
/// the two, as 1 or 0. Set messages only store an input; process messages store it and send the
/// result.
/// </summary>
public class LogicProcessorBooleanFunctions : LogicStructure
{
    public PropertyItem<LogicGateType> logicGateType;
    /// <summary>
    /// Inputs are stored as true or false through IsTrue. Only true inputs are saved, and loading
    /// reads them back.
    /// </summary>
    bool leftValue;
    bool rightValue;

    public LogicProcessorBooleanFunctions(Structure entity) : base(entity)
    {
        AddPropertyActiveState();
        AddPropertyBool();
        logicGateType = new PropertyItem<LogicGateType>(LogicGateType.And);
        logicGateType.onChangedDelegate += OnGateTypeChanged;
        // Both inputs start false, so And gives false while Nand, Nor and Xnor give true.
        boolValue.InitializeValue(Evaluate());
    }

    void OnGateTypeChanged()
    {
        boolValue.InitializeValue(Evaluate());
        OnLogicPropertyChanged();
    }

    /// <summary>
    /// Pure gate function: Xor with left true and right false gives true, and Xnor gives false for
    /// the same inputs. An unlisted gate type gives false.
    /// </summary>
    public static bool Evaluate(LogicGateType type, bool left, bool right)
    {
        switch (type)
        {
            case LogicGateType.And:
                return left && right;
            case LogicGateType.Or:
                return left || right;
            case LogicGateType.Not:
                // Not has one input: the left one.
                return !left;
            case LogicGateType.Nand:
                return !(left && right);
            case LogicGateType.Nor:
                return !(left || right);
            case LogicGateType.Xor:
                return left != right;
            case LogicGateType.Xnor:
                return left == right;
            default:
                return false;
        }
    }

    public bool Evaluate()
    {
        return Evaluate(logicGateType.value, leftValue, rightValue);
    }

    /// <summary>
    /// boolValue is updated before sending, so the displayed state and the output, 1 or 0, agree.
    /// </summary>
    void SendResult()
    {
        boolValue.ChangeValue(Evaluate());
        SendOutput(boolValue.value ? 1f : 0f);
    }

    public override void ReceiveMessage(LogicMessageType messageType, float valueToProcess)
    {
        switch (messageType)
        {
            case LogicMessageType.SetLeftValue:
                // Set messages update boolValue but send nothing; a later Evaluate or
                // TriggerOutput message sends the result.
                leftValue = IsTrue(valueToProcess);
                boolValue.ChangeValue(Evaluate());
                break;
            case LogicMessageType.SetRightValue:
                rightValue = IsTrue(valueToProcess);
                boolValue.ChangeValue(Evaluate());
                break;
            // A plain process value goes to the left input, which is the only input Not uses.
            case LogicMessageType.ProcessValue:
            case LogicMessageType.ProcessLeftValue:
                leftValue = IsTrue(valueToProcess);
                SendResult();
                break;
            case LogicMessageType.ProcessRightValue:
                rightValue = IsTrue(valueToProcess);
                SendResult();
                break;
            case LogicMessageType.Evaluate:
            case LogicMessageType.TriggerOutput:
                SendResult();
                break;
            // Reset clears both inputs and recomputes without sending, so the result is that of a
            // fresh gate.
            case LogicMessageType.Reset:
                leftValue = false;
                rightValue = false;
                boolValue.ChangeValue(Evaluate());
                break;
            default:
                base.ReceiveMessage(messageType, valueToProcess);
                break;
        }
    }

    public override void GetData(StructureData d)
    {
        base.GetData(d);
        d.SetProperty(nameof(logicGateType), logicGateType.value.ToString());
        // False inputs leave no key in the data.
        if (leftValue)
        {
            d.SetBool(nameof(leftValue), true);
        }
        if (rightValue)
        {
            d.SetBool(nameof(rightValue), true);
        }
    }

    public override void LoadFromData(StructureData data)
    {
        // The gate type and inputs are set before base.LoadFromData runs.
        logicGateType.TryInitEnumFromProperty(data.StringProperty(nameof(logicGateType)));
        leftValue = data.GetBool(nameof(leftValue));
        rightValue = data.GetBool(nameof(rightValue));
        base.LoadFromData(data);
    }

    public override void PasteData(StructureData data)
    {
        base.PasteData(data);
        // Pasting copies only the gate type, not the stored inputs.
        logicGateType.TryInitEnumFromProperty(data.StringProperty(nameof(logicGateType)));
    }
}
