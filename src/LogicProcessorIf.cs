/*
 * Filters processed values against the stored floatValue: a match is forwarded unchanged and
 * anything else is discarded. Every other message goes to the base class.
 */
using UnityEngine;

/// <summary>
/// If: passes a processed value on only when it equals the set value.
/// </summary>
public class LogicProcessorIf : LogicStructure
{
    public LogicProcessorIf(Structure entity) : base(entity)
    {
        AddPropertyActiveState();
        AddPropertyFloat();
    }

    public bool Matches(float value)
    {
        // Uses approximate float equality: with the set value 5, an input of 5 passes and 4.9 does
        // not.
        return Mathf.Approximately(value, floatValue.value);
    }

    public override void ReceiveMessage(LogicMessageType messageType, float valueToProcess)
    {
        switch (messageType)
        {
            case LogicMessageType.ProcessValue:
                if (Matches(valueToProcess))
                {
                    SendOutput(valueToProcess);
                }
                break;
            default:
                base.ReceiveMessage(messageType, valueToProcess);
                break;
        }
    }
}
