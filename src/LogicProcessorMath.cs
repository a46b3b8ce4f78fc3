/*
 * Keeps two operands and an operator as properties and holds the result in floatValue. The
 * constructor subscribes Recalculate to the change delegates of all three properties, so changing
 * any of them through ChangeValue recomputes the result. Messages therefore change an operand and
 * then send floatValue as it stands. Saving writes the operands and the operator name; loading or
 * pasting restores them and sets floatValue directly from Calculate.
 */
using UnityEngine;

/// <summary>
/// Math function: the result (floatValue) is the operator applied to the left and right values.
/// Comparisons give 1 or 0; a division or modulo by 0 gives 0. Set messages store an operand and
/// recompute; process messages also send the result.
/// </summary>
public class LogicProcessorMath : LogicStructure
{
    public PropertyItem<float> leftHandValue;
    public PropertyItem<float> rightHandValue;
    public PropertyItem<MathOperator> mathOperator;

    public LogicProcessorMath(Structure entity) : base(entity)
    {
        AddPropertyActiveState();
        AddPropertyFloat();
        leftHandValue = new PropertyItem<float>();
        rightHandValue = new PropertyItem<float>();
        mathOperator = new PropertyItem<MathOperator>(MathOperator.Add);
        leftHandValue.onChangedDelegate += Recalculate;
        rightHandValue.onChangedDelegate += Recalculate;
        mathOperator.onChangedDelegate += Recalculate;
    }

    /// <summary>
    /// Worked cases: Subtract 7, 2 gives 5; Modulo 7, 3 gives 1; Divide 7, 0 gives 0; GreaterThan
    /// 2, 2 gives 0, while GreaterEqualThan gives 1. An unlisted operator returns the left value.
    /// </summary>
    public static float Calculate(MathOperator op, float left, float right)
    {
        switch (op)
        {
            case MathOperator.Add:
                return left + right;
            case MathOperator.Subtract:
                return left - right;
            case MathOperator.Multiply:
                return left * right;
            case MathOperator.Divide:
                return right == 0f ? 0f : left / right;
            case MathOperator.Modulo:
                return right == 0f ? 0f : left % right;
            case MathOperator.Equals:
                // Approximate equality, so values that differ only by float rounding count as
                // equal.
                return Mathf.Approximately(left, right) ? 1f : 0f;
            case MathOperator.NotEquals:
                return Mathf.Approximately(left, right) ? 0f : 1f;
            case MathOperator.GreaterThan:
                return left > right ? 1f : 0f;
            case MathOperator.GreaterEqualThan:
                return left >= right ? 1f : 0f;
            case MathOperator.LesserThan:
                return left < right ? 1f : 0f;
            case MathOperator.LesserEqualThan:
                return left <= right ? 1f : 0f;
            default:
                return left;
        }
    }

    void Recalculate()
    {
        floatValue.ChangeValue(Calculate(mathOperator.value, leftHandValue.value, rightHandValue.value));
    }

    public override void ReceiveMessage(LogicMessageType messageType, float valueToProcess)
    {
        switch (messageType)
        {
            case LogicMessageType.SetLeftValue:
                // Set messages recompute through the change delegate but send nothing.
                leftHandValue.ChangeValue(valueToProcess);
                break;
            case LogicMessageType.SetRightValue:
                rightHandValue.ChangeValue(valueToProcess);
                break;
            case LogicMessageType.ProcessValue:
            case LogicMessageType.ProcessLeftValue:
                leftHandValue.ChangeValue(valueToProcess);
                // No explicit Recalculate here: the value sent is floatValue as left by the left
                // operand's change handler.
                SendOutput(floatValue.value);
                break;
            case LogicMessageType.ProcessRightValue:
                rightHandValue.ChangeValue(valueToProcess);
                SendOutput(floatValue.value);
                break;
            case LogicMessageType.Evaluate:
            case LogicMessageType.TriggerOutput:
                // Evaluate and TriggerOutput recompute explicitly before sending, so they send a
                // current result even when no operand changed.
                Recalculate();
                SendOutput(floatValue.value);
                break;
            case LogicMessageType.Reset:
                // Operands are reset with InitializeValue and the result is then recomputed
                // explicitly; nothing is sent.
                leftHandValue.InitializeValue(0f);
                rightHandValue.InitializeValue(0f);
                Recalculate();
                break;
            case LogicMessageType.SetValue:
                // The result follows the operands, so a set value goes to the left one.
                leftHandValue.ChangeValue(valueToProcess);
                break;
            default:
                base.ReceiveMessage(messageType, valueToProcess);
                break;
        }
    }

    public override void GetData(StructureData d)
    {
        base.GetData(d);
        d.SetFloat(nameof(leftHandValue), leftHandValue.value);
        d.SetFloat(nameof(rightHandValue), rightHandValue.value);
        d.SetProperty(nameof(mathOperator), mathOperator.value.ToString());
    }

    public override void LoadFromData(StructureData data)
    {
        // Settings are restored after base.LoadFromData, so the result computed in LoadSettings is
        // the last value written to floatValue.
        base.LoadFromData(data);
        LoadSettings(data);
    }

    public override void PasteData(StructureData data)
    {
        base.PasteData(data);
        LoadSettings(data);
    }

    void LoadSettings(StructureData data)
    {
        leftHandValue.InitializeValue(data.GetFloat(nameof(leftHandValue)));
        rightHandValue.InitializeValue(data.GetFloat(nameof(rightHandValue)));
        mathOperator.TryInitEnumFromProperty(data.StringProperty(nameof(mathOperator)));
        // The result is computed directly from the restored settings rather than through
        // Recalculate.
        floatValue.InitializeValue(Calculate(mathOperator.value, leftHandValue.value, rightHandValue.value));
    }
}
