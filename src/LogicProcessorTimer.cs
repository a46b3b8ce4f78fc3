/*
 * A logic structure that counts down game time while running. When the countdown expires, it sends
 * its stored float value along links set to Direct, OnValueProcessed or OnTimerCompleted, then
 * either reloads the countdown or stops. Links set to OnTimerStateChanged are sent 1 or 0 through
 * the isRunning change handler. Incoming messages adjust the duration, repeat flag, running state
 * and elapsed time. UpdateTimer advances the countdown only when something calls it. Outgoing
 * messages go onto the LogicManager stack and are delivered when that stack is processed.
 */
using UnityEngine;

public class LogicProcessorTimer : LogicStructure
{
    public PropertyItem<float> maxTime;
    public PropertyItem<bool> repeat;
    public PropertyItem<bool> isRunning;
    /// <summary>
    /// Game time left before the timer fires. Start and Delay set it to maxTime.value.
    /// </summary>
    float timerCountdown = 0;

    /// <summary>
    /// Changes to maxTime and repeat only report a property change. A change to isRunning also
    /// notifies the state-change links through OnTimerStateChanged.
    /// </summary>
    public LogicProcessorTimer()
    {
        AddPropertyFloat();
        maxTime = new PropertyItem<float>();
        repeat = new PropertyItem<bool>();
        isRunning = new PropertyItem<bool>();
        isRunning.onChangedDelegate += OnTimerStateChanged;
        maxTime.onChangedDelegate += OnLogicPropertyChanged;
        repeat.onChangedDelegate += OnLogicPropertyChanged;
    }

    public void UpdateTimer()
    {
        if (!isRunning.value)
        {
            return;
        }

        timerCountdown -= TimeManager.deltaGameTime;
        if (timerCountdown <= 0)
        {
            if (repeat.value)
            {
                // Adding keeps any overshoot, so repeats do not drift. For example, a countdown of
                // -0.1 with maxTime 2 becomes 1.9.
                timerCountdown += maxTime.value;
            }
            else
            {
                timerCountdown = 0;
                isRunning.ChangeValue(false);
            }
            foreach (LogicLink l in linkedStructures)
            {
                if (l.outputFunction == LogicOutputFunction.Direct
                    || l.outputFunction == LogicOutputFunction.OnValueProcessed
                    || l.outputFunction == LogicOutputFunction.OnTimerCompleted)
                {
                    if (l.cachedTarget != null)
                    {
                        // The value sent is floatValue, which holds whatever the last Delay
                        // message stored, not a time value.
                        LogicManager.Push(new LogicMessage(l.cachedTarget, l.messageType, floatValue.value));
                        AnimateTransmissionTo(l.cachedTarget);
                    }
                }
            }
            UpdateDisplay();
        }
    }

    public void OnTimerStateChanged()
    {
        foreach (LogicLink l in linkedStructures)
        {
            if (l.outputFunction == LogicOutputFunction.OnTimerStateChanged)
            {
                if (l.cachedTarget != null)
                {
                    // Sends 1 while the timer is running and 0 once it has stopped.
                    LogicManager.Push(new LogicMessage(l.cachedTarget, l.messageType, isRunning.value ? 1 : 0));
                    AnimateTransmissionTo(l.cachedTarget);
                }
            }
        }

        OnLogicPropertyChanged();
    }

    public void StartTimer()
    {
        timerCountdown = maxTime.value;
        isRunning.ChangeValue(true);
        UpdateDisplay();
    }

    public override void ReceiveMessage(LogicMessageType messageType, float valueToProcess)
    {
        switch (messageType)
        {
            case LogicMessageType.SetTimerDuration:
                maxTime.ChangeValue(valueToProcess);
                break;
            case LogicMessageType.SetRepeat:
                repeat.ChangeValue(IsTrue(valueToProcess));
                break;
            // Stores the incoming value and restarts the countdown, so the value is forwarded only
            // after maxTime has passed.
            case LogicMessageType.Delay:
                floatValue.InitializeValue(valueToProcess);
                timerCountdown = maxTime.value;
                isRunning.ChangeValue(true);
                UpdateDisplay();
                break;
            case LogicMessageType.StartTimer:
                StartTimer();
                break;
            case LogicMessageType.SetTimerState:
                isRunning.ChangeValue(IsTrue(valueToProcess));
                break;
            // Reset and StopTimer act the same way: they stop the timer and clear the remaining
            // time.
            case LogicMessageType.Reset:
            case LogicMessageType.StopTimer:
                isRunning.ChangeValue(false);
                timerCountdown = 0;
                UpdateDisplay();
                break;
            case LogicMessageType.SetTimeElapsed:
                // For example, with maxTime 10, a value of 3 leaves 7. A value of 12 is clamped to
                // 0, so a running timer fires on its next update.
                timerCountdown = maxTime.value - valueToProcess;
                if (timerCountdown < 0) { timerCountdown = 0; }
                break;
            default:
                base.ReceiveMessage(messageType, valueToProcess);
                break;
        }
    }

    public override void GetData(StructureData d)
    {
        base.GetData(d);
        // isRunning and repeat are written only when true, so a false value leaves no entry in the
        // data.
        if (isRunning.value)
        {
            d.SetBool(nameof(isRunning), isRunning.value);
        }
        d.SetFloat(nameof(maxTime), maxTime.value);
        d.SetFloat(nameof(timerCountdown), timerCountdown);
        if (repeat.value)
        {
            d.SetBool(nameof(repeat), repeat.value);
        }
    }

    public override void LoadFromData(StructureData data)
    {
        isRunning.InitializeValue(data.GetBool(nameof(isRunning)));
        maxTime.InitializeValue(data.GetFloat(nameof(maxTime)));
        timerCountdown = data.GetFloat(nameof(timerCountdown));
        repeat.InitializeValue(data.GetBool(nameof(repeat)));
        // The base data loads after this timer's own fields.
        base.LoadFromData(data);
    }

    public override void PasteData(StructureData data)
    {
        // A paste copies only the duration and repeat settings on top of the base data; the
        // running state and countdown are not copied.
        base.PasteData(data);
        maxTime.InitializeValue(data.GetFloat(nameof(maxTime)));
        repeat.InitializeValue(data.GetBool(nameof(repeat)));
    }
}
