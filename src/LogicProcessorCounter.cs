/// <summary>
/// Counter: floatValue is the count. Increment, Decrement and Sum change it and send the new
/// count. A loop value above 0 wraps the count into 0 .. loop - 1, so with loop 3 the counts run
/// 1, 2, 0, 1.
/// </summary>
public class LogicProcessorCounter : LogicStructure
{
    public PropertyItem<float> loop;

    public LogicProcessorCounter(Structure entity) : base(entity)
    {
        AddPropertyActiveState();
        AddPropertyFloat();
        loop = new PropertyItem<float>();
        loop.onChangedDelegate += OnLogicPropertyChanged;
    }

    /// <summary>
    /// Wraps the count into the range 0 up to loop, bringing negatives back up. With loop 3, a
    /// count of 3 maps to 0 and -1 maps to 2. A fractional loop such as 2.5 maps 3 to 0.5. A loop
    /// of 0 or less leaves the count unbounded.
    /// </summary>
    public float Wrap(float count)
    {
        float l = loop.value;
        if (l <= 0f)
        {
            return count;
        }
        count %= l;
        if (count < 0f)
        {
            count += l;
        }
        return count;
    }

    void Count(float change)
    {
        // The new count is wrapped before it is stored and sent.
        floatValue.ChangeValue(Wrap(floatValue.value + change));
        SendOutput(floatValue.value);
    }

    public override void ReceiveMessage(LogicMessageType messageType, float valueToProcess)
    {
        switch (messageType)
        {
            case LogicMessageType.Increment:
                Count(1f);
                break;
            case LogicMessageType.Decrement:
                Count(-1f);
                break;
            case LogicMessageType.Sum:
            // A processed value is added to the count, so negative values count down.
            case LogicMessageType.ProcessValue:
                Count(valueToProcess);
                break;
            case LogicMessageType.Reset:
                // Reset sends 0 without wrapping, which is already in range for any loop.
                floatValue.ChangeValue(0f);
                SendOutput(0f);
                break;
            case LogicMessageType.SetValue:
                // SetValue wraps and stores the value but sends nothing.
                floatValue.ChangeValue(Wrap(valueToProcess));
                break;
            case LogicMessageType.SetLoopValue:
                loop.ChangeValue(valueToProcess);
                // The count is rewrapped for the new loop: a count of 5 becomes 2 when the loop is
                // set to 3.
                floatValue.ChangeValue(Wrap(floatValue.value));
                break;
            default:
                base.ReceiveMessage(messageType, valueToProcess);
                break;
        }
    }

    public override void GetData(StructureData d)
    {
        base.GetData(d);
        d.SetFloat(nameof(loop), loop.value);
    }

    public override void LoadFromData(StructureData data)
    {
        // The loop is set before base.LoadFromData runs; PasteData sets it after base.PasteData.
        loop.InitializeValue(data.GetFloat(nameof(loop)));
        base.LoadFromData(data);
    }

    public override void PasteData(StructureData data)
    {
        base.PasteData(data);
        loop.InitializeValue(data.GetFloat(nameof(loop)));
    }
}
