using System.Collections.Generic;

/// <summary>
/// One connection from a source logic structure to a target: when the source's output function
/// fires, the target receives messageType with the source's value. Only targetId is saved; the
/// cached ends are resolved after loading.
/// </summary>
public class LogicLink
{
    public int targetId;
    public LogicOutputFunction outputFunction;
    public LogicMessageType messageType;

    public LogicStructure cachedSource;
    public LogicStructure cachedTarget;

    public LogicLink(int targetId, LogicOutputFunction outputFunction, LogicMessageType messageType)
    {
        this.targetId = targetId;
        this.outputFunction = outputFunction;
        this.messageType = messageType;
    }

    public bool HasSourceEntity()
    {
        return cachedSource != null && cachedSource.entity != null;
    }

    public bool HasTargetEntity()
    {
        return cachedTarget != null && cachedTarget.entity != null;
    }

    /// <summary>
    /// Looks the target up by its ID and joins this link to its parent links. An ID that names
    /// nothing with logic leaves the link unconnected.
    /// </summary>
    public void ResolveTarget()
    {
        cachedTarget = null;
        if (targetId == TargetManager.Unassigned)
        {
            return;
        }
        Structure s = TargetManager.Get(targetId) as Structure;
        if (s?.logicStructure != null)
        {
            cachedTarget = s.logicStructure;
            if (!cachedTarget.parentLinks.Contains(this))
            {
                cachedTarget.parentLinks.Add(this);
            }
        }
    }

    /// <summary>
    /// The message must be one the target accepts and the source may send.
    /// </summary>
    public bool IsCurrentMessageValid()
    {
        if (!HasTargetEntity() || messageType == LogicMessageType.None)
        {
            return false;
        }
        if (cachedSource != null && !cachedSource.IsMessageTypeAllowedOutput(messageType))
        {
            return false;
        }
        if (Data.Instance.logicMessageTypes.TryGetValue(cachedTarget.entity.AsEntityId(), out List<LogicMessageType> values))
        {
            return values.Contains(messageType);
        }
        return false;
    }

    /// <summary>
    /// Value messages use the number sent, set messages store it, and triggers ignore it (the
    /// action panel sends them with 0).
    /// </summary>
    public static LogicMessageCategory CategoryForMessage(LogicMessageType messageType)
    {
        switch (messageType)
        {
            case LogicMessageType.ProcessValue:
            case LogicMessageType.ProcessLeftValue:
            case LogicMessageType.ProcessRightValue:
            case LogicMessageType.Sum:
            case LogicMessageType.Delay:
                return LogicMessageCategory.Value;
            case LogicMessageType.SetActiveState:
            case LogicMessageType.SetValue:
            case LogicMessageType.SetLeftValue:
            case LogicMessageType.SetRightValue:
            case LogicMessageType.SetGateState:
            case LogicMessageType.SetTimerDuration:
            case LogicMessageType.SetTimeElapsed:
            case LogicMessageType.SetTimerState:
            case LogicMessageType.SetLoopValue:
            case LogicMessageType.SetRepeat:
                return LogicMessageCategory.Set;
            case LogicMessageType.TriggerOutput:
            case LogicMessageType.Increment:
            case LogicMessageType.Decrement:
            case LogicMessageType.Reset:
            case LogicMessageType.Toggle:
            case LogicMessageType.Evaluate:
            case LogicMessageType.StartTimer:
            case LogicMessageType.StopTimer:
                return LogicMessageCategory.Trigger;
            default:
                return LogicMessageCategory.None;
        }
    }
}
