using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The logic side of a structure: the values it holds, the links it sends messages along
/// (linkedStructures) and the links that send to it (parentLinks). Messages are queued on
/// LogicManager and delivered through ReceiveMessage.
/// </summary>
public class LogicStructure
{
    public Structure entity;
    public readonly List<LogicLink> linkedStructures = new List<LogicLink>();
    public readonly List<LogicLink> parentLinks = new List<LogicLink>();

    /// <summary>
    /// Null for logic that cannot be switched off; such logic always counts as active.
    /// </summary>
    public PropertyItem<bool> activeState;
    public PropertyItem<bool> boolValue;
    public PropertyItem<float> floatValue;

    public bool isBeingRemoved;

    static DynamicPool<LogicTransmissionEffect> transmissionEffectPool;

    public bool isActive => activeState == null || activeState.value;

    public virtual bool currentBoolValue => boolValue != null && boolValue.value;

    public LogicStructure()
    {
    }

    public LogicStructure(Structure entity)
    {
        this.entity = entity;
    }

    public void AddPropertyFloat()
    {
        floatValue = new PropertyItem<float>();
        floatValue.onChangedDelegate += OnLogicPropertyChanged;
    }

    public void AddPropertyBool()
    {
        boolValue = new PropertyItem<bool>();
        boolValue.onChangedDelegate += OnLogicPropertyChanged;
    }

    /// <summary>
    /// New logic starts active.
    /// </summary>
    public void AddPropertyActiveState()
    {
        activeState = new PropertyItem<bool>(true);
        activeState.onChangedDelegate += OnLogicPropertyChanged;
    }

    /// <summary>
    /// A signal tag text is a list of tags split by commas; the list gets them trimmed, once each,
    /// without empty entries.
    /// </summary>
    public static void ReadSignalTags(string text, List<string> tags)
    {
        tags.Clear();
        if (string.IsNullOrEmpty(text))
        {
            return;
        }
        foreach (string part in text.Split(','))
        {
            string tag = part.Trim();
            if (tag.Length > 0 && !tags.Contains(tag))
            {
                tags.Add(tag);
            }
        }
    }

    public static bool IsTrue(float value)
    {
        return value != 0f;
    }

    public void OnLogicPropertyChanged()
    {
        entity?.OnPropertyChanged();
    }

    public void UpdateDisplay()
    {
        entity?.UpdateDisplay();
    }

    #region Messages

    /// <summary>
    /// The base handling shared by every logic structure; processors override it for their own
    /// messages and pass the rest here.
    /// </summary>
    public virtual void ReceiveMessage(LogicMessageType messageType, float valueToProcess)
    {
        switch (messageType)
        {
            case LogicMessageType.SetActiveState:
                activeState?.ChangeValue(IsTrue(valueToProcess));
                break;
            case LogicMessageType.SetValue:
                floatValue?.ChangeValue(valueToProcess);
                boolValue?.ChangeValue(IsTrue(valueToProcess));
                break;
            case LogicMessageType.Toggle:
                if (boolValue != null)
                {
                    boolValue.ChangeValue(!boolValue.value);
                    SendOutput(currentBoolValue ? 1f : 0f);
                }
                break;
            case LogicMessageType.Increment:
                floatValue?.ChangeValue(floatValue.value + 1f);
                break;
            case LogicMessageType.Decrement:
                floatValue?.ChangeValue(floatValue.value - 1f);
                break;
            case LogicMessageType.Sum:
                floatValue?.ChangeValue(floatValue.value + valueToProcess);
                break;
            case LogicMessageType.Reset:
                floatValue?.ChangeValue(0f);
                boolValue?.ChangeValue(false);
                break;
            case LogicMessageType.ProcessValue:
                // Without a function of its own, a structure takes the value as its state (when
                // it holds one) and passes it on.
                boolValue?.ChangeValue(IsTrue(valueToProcess));
                SendOutput(valueToProcess);
                break;
            case LogicMessageType.TriggerOutput:
            case LogicMessageType.Evaluate:
                SendOutput(CurrentOutputValue());
                break;
        }
    }

    /// <summary>
    /// The stored value sent on a trigger: the float value, else the bool value as 1 or 0.
    /// </summary>
    public virtual float CurrentOutputValue()
    {
        if (floatValue != null)
        {
            return floatValue.value;
        }
        return currentBoolValue ? 1f : 0f;
    }

    /// <summary>
    /// Queues the value along every link set to Direct or OnValueProcessed. Inactive logic sends
    /// nothing.
    /// </summary>
    public void SendOutput(float value)
    {
        if (!isActive)
        {
            return;
        }
        foreach (LogicLink l in linkedStructures)
        {
            if (l.outputFunction == LogicOutputFunction.Direct || l.outputFunction == LogicOutputFunction.OnValueProcessed)
            {
                if (l.cachedTarget != null)
                {
                    LogicManager.Push(new LogicMessage(l.cachedTarget, l.messageType, value));
                    AnimateTransmissionTo(l.cachedTarget);
                }
            }
        }
    }

    /// <summary>
    /// A click with control held: a switch flips, anything else sends its current value.
    /// </summary>
    public void ManuallyActivate()
    {
        if (boolValue != null)
        {
            LogicManager.Push(new LogicMessage(this, LogicMessageType.Toggle, 0f));
        }
        else
        {
            LogicManager.Push(new LogicMessage(this, LogicMessageType.TriggerOutput, 0f));
        }
        SoundManager.PlayInterfaceSoundEffect(SoundEffectType.ActivateSwitch);
    }

    /// <summary>
    /// Every message but the placeholder ones may be sent.
    /// </summary>
    public virtual bool IsMessageTypeAllowedOutput(LogicMessageType messageType)
    {
        return messageType != LogicMessageType.None && messageType != LogicMessageType.RelatedStructureMissing;
    }

    /// <summary>
    /// The first message the target accepts and the source may send, or None when the pair has
    /// none in common.
    /// </summary>
    public static LogicMessageType DefaultLogicMessage(LogicStructure source, LogicStructure target)
    {
        if (source == null || target == null || target.entity == null)
        {
            return LogicMessageType.None;
        }
        if (Data.Instance.logicMessageTypes.TryGetValue(target.entity.AsEntityId(), out List<LogicMessageType> values))
        {
            foreach (LogicMessageType value in values)
            {
                if (value != LogicMessageType.RelatedStructureMissing && source.IsMessageTypeAllowedOutput(value))
                {
                    return value;
                }
            }
        }
        return LogicMessageType.None;
    }

    /// <summary>
    /// The first output function listed for the entity, or Direct when it lists none.
    /// </summary>
    public LogicOutputFunction DefaultOutputFunction()
    {
        if (entity != null && Data.Instance.logicOutputFunctions.TryGetValue(entity.AsEntityId(), out List<LogicOutputFunction> values))
        {
            if (values.Count > 0)
            {
                return values[0];
            }
        }
        return LogicOutputFunction.Direct;
    }

    #endregion

    #region Links

    /// <summary>
    /// Adds a link to the target; a null target adds an unconnected link for the player to aim
    /// later.
    /// </summary>
    public LogicLink LinkStructure(LogicStructure target)
    {
        int targetId = TargetManager.Unassigned;
        if (target?.entity != null)
        {
            targetId = target.entity.GetTargetId();
        }
        LogicLink link = new LogicLink(targetId, DefaultOutputFunction(), DefaultLogicMessage(this, target));
        link.cachedSource = this;
        link.cachedTarget = target;
        linkedStructures.Add(link);
        target?.parentLinks.Add(link);
        OnLinksChanged();
        return link;
    }

    public bool IsLinkedToOther(LogicStructure other)
    {
        foreach (LogicLink l in linkedStructures)
        {
            if (l.cachedTarget == other)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Removes one outgoing link; with alsoOtherSide it leaves the target's parent links too.
    /// </summary>
    public void UnlinkChild(LogicLink link, bool alsoOtherSide)
    {
        linkedStructures.Remove(link);
        if (alsoOtherSide && link.cachedTarget != null)
        {
            link.cachedTarget.parentLinks.Remove(link);
            link.cachedTarget.OnLinksChanged();
        }
        OnLinksChanged();
    }

    /// <summary>
    /// Removes one incoming link; with alsoOtherSide it leaves the source's links too.
    /// </summary>
    public void UnlinkParent(LogicLink link, bool alsoOtherSide)
    {
        parentLinks.Remove(link);
        if (alsoOtherSide && link.cachedSource != null)
        {
            link.cachedSource.linkedStructures.Remove(link);
            link.cachedSource.OnLinksChanged();
        }
        OnLinksChanged();
    }

    public void RemoveTargetFromChildren(LogicStructure target)
    {
        for (int i = linkedStructures.Count - 1; i >= 0; i--)
        {
            if (linkedStructures[i].cachedTarget == target)
            {
                UnlinkChild(linkedStructures[i], true);
            }
        }
    }

    void OnLinksChanged()
    {
        if (entity != null && GameManager.Instance != null)
        {
            GameManager.Instance.isSaveFileStale = true;
        }
        if (TileHighlightManager.Instance != null)
        {
            TileHighlightManager.Instance.areStaticHighlightsStale = true;
        }
    }

    /// <summary>
    /// Asks for targets while the structure still has a link without one.
    /// </summary>
    public bool ShouldHighlightTargets()
    {
        foreach (LogicLink l in linkedStructures)
        {
            if (l.cachedTarget == null)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The on or off state a logic block shows: its bool value, else whether it is active.
    /// </summary>
    public virtual bool DisplayedState()
    {
        if (boolValue != null)
        {
            return boolValue.value;
        }
        return isActive;
    }

    public GridPos LogicLinkPosition()
    {
        return entity.block.Position;
    }

    /// <summary>
    /// A short beam from this structure to the target, drawn only while either end is visible.
    /// </summary>
    public void AnimateTransmissionTo(LogicStructure target)
    {
        if (target?.entity == null || entity == null)
        {
            return;
        }
        if (!entity.isVisible && !target.entity.isVisible)
        {
            return;
        }
        if (transmissionEffectPool == null)
        {
            if (PrefabManager.Instance == null || PrefabManager.Instance.logicTransmissionEffect == null)
            {
                return;
            }
            transmissionEffectPool = new DynamicPool<LogicTransmissionEffect>(PrefabManager.Instance.logicTransmissionEffect, 4, null);
        }
        LogicTransmissionEffect effect = transmissionEffectPool.PooledObject();
        effect.sourcePool = transmissionEffectPool;
        effect.AnimateFrom(LogicLinkPosition().WorldVector, target.LogicLinkPosition().WorldVector, ColorManager.logicMessageColor);
    }

    #endregion

    #region Saving

    public virtual void GetData(StructureData d)
    {
        if (activeState != null && !activeState.value)
        {
            d.SetBool("inactive", true);
        }
        if (boolValue != null && boolValue.value)
        {
            d.SetBool(nameof(boolValue), true);
        }
        if (floatValue != null)
        {
            d.SetFloat(nameof(floatValue), floatValue.value);
        }
        d.SetLogicLinkArray(nameof(linkedStructures), linkedStructures);
    }

    /// <summary>
    /// Links are read with their target IDs only; FinalizeLoadFromData resolves them once every
    /// structure exists.
    /// </summary>
    public virtual void LoadFromData(StructureData data)
    {
        activeState?.InitializeValue(!data.GetBool("inactive"));
        boolValue?.InitializeValue(data.GetBool(nameof(boolValue)));
        floatValue?.InitializeValue(data.GetFloat(nameof(floatValue)));
        linkedStructures.Clear();
        data.GetLogicLinkArray(nameof(linkedStructures), linkedStructures);
        foreach (LogicLink l in linkedStructures)
        {
            l.cachedSource = this;
        }
    }

    /// <summary>
    /// Pasting copies the settings only; the links of a pasted group are loaded through
    /// LoadFromData.
    /// </summary>
    public virtual void PasteData(StructureData data)
    {
        activeState?.InitializeValue(!data.GetBool("inactive"));
        boolValue?.InitializeValue(data.GetBool(nameof(boolValue)));
        floatValue?.InitializeValue(data.GetFloat(nameof(floatValue)));
    }

    public void FinalizeLoadFromData()
    {
        foreach (LogicLink l in linkedStructures)
        {
            l.cachedSource = this;
            l.ResolveTarget();
        }
    }

    /// <summary>
    /// Drops every link in and out, so no structure keeps sending to this one.
    /// </summary>
    public void RemoveNonEntityFromGame()
    {
        isBeingRemoved = true;
        foreach (LogicLink l in linkedStructures)
        {
            l.cachedTarget?.parentLinks.Remove(l);
        }
        linkedStructures.Clear();
        foreach (LogicLink l in parentLinks)
        {
            l.cachedSource?.linkedStructures.Remove(l);
        }
        parentLinks.Clear();
    }

    #endregion
}
